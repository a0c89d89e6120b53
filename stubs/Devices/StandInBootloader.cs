// Stand-in for a device in its bootloader: a WinUSB device with the bootloader's ids, found by the program
// through the WinUSB device list, that takes a firmware by DfuSe download (the control requests of the LibUsbDfu
// stand-in): the address pointer, the data blocks written from it, and the manifestation, on which it leaves the
// bootloader and starts the firmware written (or, with no device to start, comes back as itself). A pedal bootloader
// with no pedals behind it (pedals with no firmware yet) comes back as itself until it has taken a firmware, then leaves
// as pedals running it.
using System;
using System.Collections.Generic;
using System.Linq;
using LibUsbDfu;
using Race_Hub_Scripts.MelteNo.Devices.SteeringWheel;

namespace RaceHub.Stubs.Devices
{
    public class StandInBootloader : StandInDevice
    {
        private readonly Action<byte[]> _start;
        private readonly SortedDictionary<ulong, byte> _memory = new SortedDictionary<ulong, byte>();
        private ulong _addressPointer;

        /// <summary>The firmware written by the last manifested download, from the lowest address written.</summary>
        public byte[] Firmware { get; private set; }

        /// <summary>The address the last manifested firmware starts at.</summary>
        public ulong FirmwareAddress { get; private set; }

        /// <summary>A bootloader that, after a download, starts the firmware written with start (none: it stays a bootloader).</summary>
        public StandInBootloader(int vid, int pid, Action<byte[]> start = null) : base(vid, pid)
        {
            _start = start;
            AddWinUsbInterface().ReportReceived = OnRequest;
        }

        /// <summary>A pedal bootloader (the pedals' bootloader ids) with no pedals behind it: once it has taken a firmware, it
        /// leaves as pedals of the given serial running that firmware's version, as the pedals' own bootloader does.</summary>
        public StandInBootloader(string pedalSerial) : this(9267, 45312)
        {
            _start = firmware =>
            {
                if (firmware == null) Folder.Plug(this);
                else Folder.Plug(new StandInPedals { Serial = pedalSerial, FirmwareVersion = Read<FW_VERSION_STRUCT>(firmware) });
            };
        }

        private void OnRequest(DeviceInterface deviceInterface, byte[] request)
        {
            lock (ReceivedReports) ReceivedReports.Add(request);
            if (request.Length < 3 || request[0] != Device.DfuDownload) return;
            int block = request[1] | request[2] << 8;
            int length = request.Length - 3;
            if (block == 0 && length == 5 && request[3] == Device.SetAddressPointer)
            {
                _addressPointer = BitConverter.ToUInt32(request, 4);
            }
            else if (block >= 2)
            {
                ulong address = _addressPointer + (ulong)((block - 2) * Device.TransferSize);
                for (int i = 0; i < length; i++) _memory[address + (ulong)i] = request[3 + i];
            }
            else if (block == 0 && length == 0)
            {
                Manifest();
            }
        }

        /// <summary>Leaves the bootloader: unplugs, then starts the firmware written or comes back as itself.</summary>
        private void Manifest()
        {
            if (_memory.Count > 0)
            {
                // from the lowest address written to the highest; what was not written reads as erased flash
                FirmwareAddress = _memory.Keys.First();
                Firmware = new byte[_memory.Keys.Last() - FirmwareAddress + 1];
                Array.Fill(Firmware, (byte)0xFF);
                foreach (var written in _memory) Firmware[written.Key - FirmwareAddress] = written.Value;
                _memory.Clear();
            }

            Console.WriteLine($"device stand-in: {GetType().Name} {Vid:X4}:{Pid:X4} firmware of {Firmware?.Length ?? 0} bytes at 0x{FirmwareAddress:X8}, leaving the bootloader");
            DeviceFolder folder = Folder;
            folder.Unplug(this);
            if (_start != null) _start(Firmware);
            else folder.Plug(this);
        }

        protected override void HandleReport(DeviceInterface deviceInterface, byte[] report)
        {
        }
    }
}
