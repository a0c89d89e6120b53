using System;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;
using UnityEngine;

public partial class SimHubDataHandler
{
    // Opens the map shared with SimHub under mmfName (created when SimHub has not made it yet), sized to
    // SimHubMmfMeta, and takes the pointers to its buffers; where the platform has no named maps it stays closed.
    void OpenMemoryMappedFileAndGetPointers()
    {
        try
        {
            _mmf = MemoryMappedFile.CreateOrOpen(mmfName, Marshal.SizeOf(typeof(SimHubMmfMeta)));
            GetPointerAndBufferOffsets();
            // Set last, so it is raised only once both the map and its buffer pointers exist. Any
            // exception skips it and closes the map.
            MemoryMappedFileOpen = true;
        }
        catch (Exception e)
        {
            Debug.LogWarning("SimHub memory mapped file not opened: " + e.Message);
            CloseMmf();
        }
    }
}
