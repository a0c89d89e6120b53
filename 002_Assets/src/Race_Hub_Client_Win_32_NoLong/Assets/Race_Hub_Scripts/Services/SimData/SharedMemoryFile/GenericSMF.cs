/*
 * Opens an existing named shared-memory section and reads a byte range from it. A read counts as
 * valid only when two back-to-back copies match byte for byte. Opening is lazy and retried: the
 * constructor tries once, and isOpen or ReadFile_2_Buffer try again while opening has failed.
 * Dispose releases the view and the mapping and marks the reader closed, so a later call reopens
 * it.
 */
using System;
using System.Collections;
using System.IO.MemoryMappedFiles;
using System.Threading;



namespace Assets.Race_Hub_Scripts.Services.SimData.SharedMemoryFile
{
    public class GenericSMF : IDisposable
    {
        /// <summary>
        /// True only after both the mapping and its view were created; every read checks it first.
        /// </summary>
        private bool initialized;

        private int maxRetries = 20;

        private MemoryMappedFile mmf;
        private MemoryMappedViewAccessor accessor;


        private string smName;
        private int retries;
        /// <summary>
        /// Both buffers are reused across calls and are reallocated only when the requested length
        /// changes.
        /// </summary>
        private byte[] readBuffer; 
        private byte[] compareBuffer; 


        public GenericSMF(string name)
        {
            smName = name;
            Open();
        }

        public bool isOpen()
        {
            if (!initialized)
            { Open(); }
            return initialized;
        }


        private void Open()
        {
            try
            {
                mmf = MemoryMappedFile.OpenExisting(smName);
                accessor = mmf.CreateViewAccessor();

                initialized = true;
            }
            catch
            { 
                initialized = false;
            }
        }

        public void Dispose()
        {
            if (!initialized)
            { return; }

            initialized = false;
            accessor?.Dispose();
            mmf?.Dispose();
            accessor = null;
            mmf = null;
        }



        /// <summary>
        /// With fullCapacity the whole view is read from position 0, ignoring the given length and
        /// offset. The returned array is readBuffer itself, so the next call overwrites it.
        /// </summary>
        public byte[] ReadFile_2_Buffer(int byteLength, int readFromPostion = 0, bool fullCapacity = false)
        {
            if (!initialized)
            {
                if (!this.isOpen())
                {
                    return null;
                }
            }

            if (fullCapacity)
            {
                byteLength = (int)accessor.Capacity;
                readFromPostion = 0;
            }

            // Rejects ranges past the end of the view and non-positive lengths. For example,
            // capacity 100, position 90 and length 20 give 110 > 100, so the method returns null.
            if (accessor.Capacity < readFromPostion + byteLength || byteLength <= 0)
            {
                return null;
            }

            if (readBuffer == null || readBuffer.Length != byteLength)
            {
                readBuffer = new byte[byteLength];
            }

            if (compareBuffer == null || compareBuffer.Length != byteLength)
            {
                compareBuffer = new byte[byteLength];
            }

            retries = maxRetries;
            while(retries > 0)
            {
                int bytes_read = accessor.ReadArray(readFromPostion, readBuffer, 0, byteLength);
                if (bytes_read != byteLength)
                { return null; }

                int bytes_read2 = accessor.ReadArray(readFromPostion, compareBuffer, 0, byteLength);
                if (bytes_read2 != byteLength)
                { return null; }

                // Matching copies are taken as a stable snapshot. Otherwise the method waits about
                // 1 ms and tries again, up to 20 attempts, before giving up with null.
                if (StructuralComparisons.StructuralEqualityComparer.Equals(readBuffer, compareBuffer))
                {
                    return readBuffer;
                }

                Thread.Sleep(1);
                this.retries--;
            }

            return null;

        }
    }
}
