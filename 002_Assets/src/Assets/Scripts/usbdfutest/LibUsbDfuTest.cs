/*
 * Firmware download test driven from the Inspector. Ticking doTest makes Update open a file dialog
 * for one .bin file and then run DfuTest on a thread-pool task. DfuTest opens the first USB device
 * matching the given ids, loads the whole file as one memory segment at StartAddressWheelbase,
 * downloads it, runs the manifest step and closes the device. Progress and errors are reported
 * through ErrorInformer.
 */
using System;
using System.ComponentModel;
using LibUsbDfu;
using LibUsbDotNet;
using Race_Hub_Scripts.Services;
using SFB;
using UnityEngine;
using DeviceProgramming;
using DeviceProgramming.Memory;
using System.IO;
using System.Threading.Tasks;

public class LibUsbDfuTest : MonoBehaviour
{
    public bool     doTest;
    private const ulong StartAddressWheelbase        = 0x90000000L;
    public string       defaultPath                  = "";
    private string[]    selectedFiles;

    // Update is called once per frame
    void Update()
    {
        if (doTest)
        {
            // Cleared first, so one tick runs one test.
            doTest = false;
            selectedFiles = StandaloneFileBrowser.OpenFilePanel("Select FW", defaultPath, "bin", false);
            Task.Run(() =>
            {
                DfuTest();
            });
        }
    }

    private void DfuTest()
    {
        Device dev;
        try
        {
            dev = Device.OpenFirst(UsbDevice.AllDevices, 0x2433, 0xb300);
        }
        catch (Exception e)
        {
            ErrorInformer.AddErrorMessage("Didn't find wheelbase in dfu mode");
            ErrorInformer.AddException(e);
            return;
        }

        string[] arrFile = selectedFiles;

        // A cancelled dialog returns no files, and then nothing is downloaded.
        if (arrFile == null || arrFile.Length == 0)
            return;

        byte[] data         = File.ReadAllBytes(arrFile[0]);
        Segment segment     = new DeviceProgramming.Memory.Segment(startAddress: StartAddressWheelbase, data: data);
        RawMemory memory    = new RawMemory();

        memory.TryAddSegment(segment);

        dev.DownloadProgressChanged += OnDownloadFileProgress;

        dev.DownloadFirmware(memory);
        dev.Manifest();
        dev.Close();
        dev.Dispose();
    }

    public void OnDownloadFileProgress(object sender, ProgressChangedEventArgs eventArgs)
    {
        ErrorInformer.AddErrorMessage($"Download Progress: {eventArgs.ProgressPercentage}");
    }
}
