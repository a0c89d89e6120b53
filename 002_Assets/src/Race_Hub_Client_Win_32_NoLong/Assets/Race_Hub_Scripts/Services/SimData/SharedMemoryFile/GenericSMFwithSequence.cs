/*
 * Reads a byte block from an existing named shared-memory section and uses a 64-bit sequence
 * counter stored inside the block to detect torn reads. The counter is read before and after the
 * copy. A read is accepted only when the counter is even, not below a minimum, and unchanged
 * across the copy. Opening is tried in the constructor and retried lazily from isOpen and
 * ReadFile_2_Buffer, except after the section has proved too small to hold the counter.
 */
using System;
using System.IO.MemoryMappedFiles;
using System.Threading;



namespace Assets.Race_Hub_Scripts.Services.SimData.SharedMemoryFile
{
    public class GenericSMFwithSequence : IDisposable
    {
        private bool initialized;
        /// <summary>
        /// Set when the section is too small for the counter. It blocks further open attempts until
        /// Dispose clears it.
        /// </summary>
        private bool dontTryAgain;
        private int maxRetries = 20;

        private MemoryMappedFile mmf;
        private MemoryMappedViewAccessor accessor;
        private string smName;
        private int offsetSeqNumber;
        /// <summary>
        /// Counter values below this mean there is no usable data yet, and reads return null at
        /// once instead of retrying.
        /// </summary>
        private ulong lowestSeqNumberRetry;
        private int retries;
        private byte[] readBuffer; 


        public GenericSMFwithSequence(string name, int offsetSequenceNumber, ulong lowestSequenceNumForRetry = 1)
        {
            smName = name;
            offsetSeqNumber = offsetSequenceNumber;
            lowestSeqNumberRetry = lowestSequenceNumForRetry;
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
            // A negative offset can never be read, so opening is skipped entirely.
            if (dontTryAgain || offsetSeqNumber < 0)
                return;

            try
            {
                mmf = MemoryMappedFile.OpenExisting(smName);
                accessor = mmf.CreateViewAccessor();

                // The counter is a ulong, so all 8 of its bytes must fit. For example, offset 12
                // needs a capacity of at least 20.
                if (offsetSeqNumber + 8 > accessor.Capacity)
                {
                    dontTryAgain = true;
                    accessor?.Dispose();
                    mmf?.Dispose();
                    return;
                }
                initialized = true;
            }
            catch
            { 
                initialized = false;
            }
        }

        public void Dispose()
        {
            dontTryAgain = false;
            if (!initialized)
            { return; }

            initialized = false;
            accessor?.Dispose();
            mmf?.Dispose();
            accessor = null;
            mmf = null;
        }



        /// <summary>
        /// Always reads from position 0; the counter's offset only locates the sequence number
        /// inside that range. The returned array is the reused readBuffer.
        /// </summary>
        public byte[] ReadFile_2_Buffer(int byteLength)
        {
            if (initialized == false)
            {
                if (!this.isOpen())
                {
                    return null;
                }
            }

            if (accessor.Capacity < byteLength || byteLength <= 0)
            {
                return null;
            }

            if (readBuffer == null || readBuffer.Length != byteLength)
            {
                readBuffer = new byte[byteLength];
            }

            retries = maxRetries;
            while(retries > 0)
            {
                ulong seq_number_before = accessor.ReadUInt64(offsetSeqNumber);
                if(seq_number_before < lowestSeqNumberRetry)
                {
                    return null;
                }
                // An odd counter is treated as a write in progress: the method waits about 1 ms
                // and retries without copying.
                if (seq_number_before % 2 != 0)
                {
                    Thread.Sleep(1);
                    this.retries--;
                    continue;
                }

                int bytes_read = accessor.ReadArray(0, readBuffer, 0, byteLength);
                // A changed counter means the block was modified during the copy, so the copy is
                // discarded and retried. After 20 failed attempts the method returns null.
                ulong seq_number_after = accessor.ReadUInt64(offsetSeqNumber);
                if (seq_number_before != seq_number_after)
                {
                    Thread.Sleep(1);
                    this.retries--;
                    continue;
                }

                if (bytes_read != byteLength)
                { return null; }

                return readBuffer;
            }

            return null;

        }
    }
}
