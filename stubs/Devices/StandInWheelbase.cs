// Stand-in for a wheelbase: answers the commands of the outgoing report that the program's
// WheelbaseCommunicationService sends (status with its motor faults, hardware status with firmware versions and serial
// number, profile store header, profiles in parts, drive parameters, settings, LED colour and sequences, each LED's colour shown),
// decoded and answered with the program's wheelbase packets.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase;
using Race_Hub_Scripts.MelteNo.Devices.SteeringWheel;

namespace RaceHub.Stubs.Devices
{
    public class StandInWheelbase : StandInDevice
    {
        private const int ProfileNameLength = 24;
        private const int ByteStorePartLength = WheelbaseProfile.ByteStoreSize / 2;

        public FW_VERSION_STRUCT_UINT FirmwareVersion = new FW_VERSION_STRUCT_UINT { MAJOR = 1, MINOR = 21, BUILD = 240 }; // the program supports 1.21.233 on
        public FW_VERSION_STRUCT_UINT BootloaderVersion = new FW_VERSION_STRUCT_UINT { MAJOR = 1, MINOR = 1, BUILD = 0 };
        public string Serial = "WB00054321";
        public ushort ActiveProfile;
        public ushort DefaultProfile;
        public byte DefaultProfilesCount = 2;
        public uint StatusBits;
        public uint MotorFaults; // the WheelbaseMotorFaultBits that the status reports, one bit a fault
        public (byte r, byte g, byte b) LedColor = (255, 123, 0);
        public readonly Dictionary<ushort, int> Parameters = new Dictionary<ushort, int>();
        public readonly List<(string name, int[] settings, byte[] byteStore)> Profiles = new List<(string, int[], byte[])>();
        public readonly List<byte[]> LedSequences = new List<byte[]>();
        private ushort[] _addressesToRead = Array.Empty<ushort>();

        /// <summary>A wheelbase without HID collections (by default a Forte wheelbase), with two read-only profiles and one of the user.</summary>
        public StandInWheelbase(int vid = 9267, int pid = 62209) : base(vid, pid)
        {
            AddHidInterface(0);
            int settingsCount = Enum.GetValues(typeof(WheelbaseProfileSettings)).Length;
            foreach (string name in new[] { "Default", "Comfort", "My profile" })
            {
                Profiles.Add((name, new int[settingsCount], new byte[WheelbaseProfile.ByteStoreSize]));
            }
        }

        protected override unsafe void HandleReport(DeviceInterface deviceInterface, byte[] report)
        {
            if (report.Length < 2 || report[0] != (byte)WheelbaseReportIDs.outgoing) return;
            var command = Read<WheelbaseCommandPacket>(report);
            switch ((WheelbaseUsbCommand)command.command)
            {
                case WheelbaseUsbCommand.status:
                    deviceInterface.Send(Reply((byte)WheelbaseReportIDs.incoming, new WheelbaseStatusReplyPacket
                    {
                        reportID = (byte)WheelbaseReportIDs.incoming, command = (byte)WheelbaseUsbCommand.reply_status,
                        SimuCubeStatus = (byte)WheelbaseSystemStatus.operational, simucubeStatusBits = StatusBits, motorfaults = MotorFaults,
                        activeProfileIndex = ActiveProfile, defaultProfileIndex = DefaultProfile,
                        numberofprofiles = (ushort)Profiles.Count, defaultProfilesCount = DefaultProfilesCount
                    }));
                    break;
                case WheelbaseUsbCommand.get_calvelin_status:
                    var hardware = new WheelbaseCalvelin_StatusReplyPacket
                    {
                        reportID = (byte)WheelbaseReportIDs.incoming, command = (byte)WheelbaseUsbCommand.reply_calvelin_status,
                        firmwareVersion = FirmwareVersion, bootloaderVersion = BootloaderVersion
                    };
                    byte[] serial = Encoding.ASCII.GetBytes(Serial);
                    for (int i = 0; i < 10 && i < serial.Length; i++) hardware.serialNumber[i] = serial[i];
                    deviceInterface.Send(Reply((byte)WheelbaseReportIDs.incoming, hardware));
                    break;
                case WheelbaseUsbCommand.get_profile_header:
                    deviceInterface.Send(Reply((byte)WheelbaseReportIDs.incoming, new WheelbaseProfileStoreHeaderPacket
                    {
                        reportID = (byte)WheelbaseReportIDs.incoming, command = (byte)WheelbaseUsbCommand.requestprofileheaderdata,
                        profileHeader = new WheelbaseProfileStoreHeader { structversion_major = 1, structversion_minor = 0 }
                    }));
                    break;
                case WheelbaseUsbCommand.get_profile:
                    if (command.value < Profiles.Count)
                    {
                        deviceInterface.Send(Reply((byte)WheelbaseReportIDs.incoming, ProfilePart(command.value, (byte)command.value2)));
                    }

                    break;
                case WheelbaseUsbCommand.set_profile:
                    StoreProfilePart(Read<WheelbaseProfileDataPacket>(report));
                    break;
                case WheelbaseUsbCommand.numberofprofiles:
                    while (Profiles.Count > Math.Max((int)command.value, 1)) Profiles.RemoveAt(Profiles.Count - 1);
                    break;
                case WheelbaseUsbCommand.activeprofile:
                    ActiveProfile = command.value;
                    break;
                case WheelbaseUsbCommand.defaultprofile:
                    DefaultProfile = command.value;
                    break;
                case WheelbaseUsbCommand.set_settings:
                    var settings = Read<WheelbaseSetSettingsDataPacket>(report);
                    for (int i = 0; i < Math.Max(1, (int)settings.value1) && i < 8; i++) Parameters[settings.addrs[i]] = settings.values[i];
                    break;
                case WheelbaseUsbCommand.start_read_drive_params:
                    var request = Read<WheelbaseSetSettingsDataPacket>(report);
                    _addressesToRead = Enumerable.Range(0, Math.Max(1, (int)request.value1)).Select(i => request.addrs[i]).ToArray();
                    break;
                case WheelbaseUsbCommand.read_drive_params:
                    var values = new WheelbaseSetSettingsDataPacket
                    {
                        reportID = (byte)WheelbaseReportIDs.wheelbase_smp_read, command = (byte)WheelbaseUsbCommand.reply_drive_params,
                        value1 = (byte)_addressesToRead.Length
                    };
                    for (int i = 0; i < _addressesToRead.Length && i < 8; i++)
                    {
                        values.addrs[i] = _addressesToRead[i];
                        values.values[i] = Parameters.TryGetValue(_addressesToRead[i], out int value) ? value : 0;
                    }

                    deviceInterface.Send(Reply((byte)WheelbaseReportIDs.wheelbase_smp_read, values));
                    break;
                case WheelbaseUsbCommand.set_all_leds:
                    LedColor = ((byte)(command.value >> 8), (byte)command.value, (byte)command.value2);
                    ShowLed(0, LedColor.r, LedColor.g, LedColor.b);
                    break;
                case WheelbaseUsbCommand.get_all_leds:
                    deviceInterface.Send(Reply((byte)WheelbaseReportIDs.incoming, new WheelbaseCommandPacket
                    {
                        reportID = (byte)WheelbaseReportIDs.incoming, command = (byte)WheelbaseUsbCommand.reply_all_leds,
                        value = (ushort)((LedColor.r << 8) | LedColor.g), value2 = LedColor.b
                    }));
                    break;
                case WheelbaseUsbCommand.set_led_sequence:
                    lock (LedSequences) LedSequences.Add(report);
                    var sequence = Read<WheelbaseSetLedSequencePacket>(report);
                    // 8-bit colours (value1 2): R, G, B a LED from the first LED's index; 16-bit ones are kept as received
                    for (int i = 0; sequence.value1 == 2 && i < sequence.ledLightSequence.ledCount && i < 18; i++)
                    {
                        byte* colors = sequence.ledLightSequence.colors;
                        ShowLed(sequence.ledLightSequence.firstLedIndex + i, colors[3 * i], colors[3 * i + 1], colors[3 * i + 2]);
                    }

                    if (sequence.ledLightSequence.refreshLeds == 1)
                    {
                        deviceInterface.Send(Reply((byte)WheelbaseReportIDs.incoming, new WheelbaseCommandPacket
                        {
                            reportID = (byte)WheelbaseReportIDs.incoming, command = (byte)WheelbaseUsbCommand.set_all_leds
                        }));
                    }

                    break;
            }
        }

        private unsafe WheelbaseProfileDataPacket ProfilePart(ushort index, byte part)
        {
            var packet = new WheelbaseProfileDataPacket
            {
                reportID = (byte)WheelbaseReportIDs.incoming, command = (byte)WheelbaseUsbCommand.reply_profile,
                profileIndex = index, part = part
            };
            var data = new Span<byte>(packet.data, 56);
            var profile = Profiles[index];
            if (part == 0)
            {
                byte[] name = Encoding.ASCII.GetBytes(profile.name);
                name.AsSpan(0, Math.Min(name.Length, ProfileNameLength)).CopyTo(data);
                for (int i = 0; i < profile.settings.Length; i++) BitConverter.TryWriteBytes(data.Slice(ProfileNameLength + 4 * i, 4), profile.settings[i]);
            }
            else
            {
                profile.byteStore.AsSpan((part - 1) * ByteStorePartLength, ByteStorePartLength).CopyTo(data);
            }

            return packet;
        }

        private unsafe void StoreProfilePart(WheelbaseProfileDataPacket packet)
        {
            while (Profiles.Count <= packet.profileIndex)
            {
                Profiles.Add((string.Empty, new int[Profiles[0].settings.Length], new byte[WheelbaseProfile.ByteStoreSize]));
            }

            var profile = Profiles[packet.profileIndex];
            var data = new Span<byte>(packet.data, 56);
            if (packet.part == 0)
            {
                profile.name = Encoding.ASCII.GetString(data.Slice(0, ProfileNameLength)).TrimEnd('\0');
                for (int i = 0; i < profile.settings.Length; i++) profile.settings[i] = BitConverter.ToInt32(data.Slice(ProfileNameLength + 4 * i, 4));
                Profiles[packet.profileIndex] = profile;
            }
            else
            {
                data.Slice(0, ByteStorePartLength).CopyTo(profile.byteStore.AsSpan((packet.part - 1) * ByteStorePartLength));
            }
        }
    }
}
