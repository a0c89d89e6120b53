/*
 * Wraps the USB HID link to a wheelbase. Each public ...WithAction method wraps a private worker
 * in a lambda and hands it to the DAO command queue, or to AddToUniqueReplacementQueue under a
 * command key; the Directly and Synchronously variants run the worker on the caller's thread
 * instead. A worker builds a packet, serializes it to bufferSize and sends it; when a reply is
 * needed, it checks that byte 0 is 2 and that the command byte at index 2 matches, then
 * deserializes the reply into the RenroTorWheelbase object. Many workers finish with
 * RequestStatusUpdate on the same queue slot so that a fresh status reply is parsed after the
 * change. LED output pulls colors from LedMediatorWheelbase, paces frames toward a target frame
 * time and spreads each frame over several packets; SetFrameTimeTargetAndBufferSize must run first
 * because it creates the timing history that this pacing reads.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Mediators.LedRendering;
using MenuHandling.DialogBoxes;
using Race_Hub_Scripts.Services.Analog;
using Race_Hub_Scripts.Services.DeviceCommunication;
using Race_Hub_Scripts.Services.DeviceCommunication.DataObjects;
using Race_Hub_Scripts.MelteNo;
using Race_Hub_Scripts.MelteNo.DataObjects;
using Race_Hub_Scripts.MelteNo.DataObjects.DeviceLeds;
using Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase;
using Race_Hub_Scripts.MelteNo.Devices.SteeringWheel;
using Race_Hub_Scripts.MelteNo.Devices.Wheelbase;
using Race_Hub_Scripts.Utils;
using UnityEngine;
using UtilsGeneric;
using Debug = UnityEngine.Debug;

// ReSharper disable PossibleLossOfFraction

namespace Race_Hub_Scripts.Services.Wheelbase
{
    // This class allows access to the Device and a subset of its functions
    // This class handles packet creation and data deserialization
    // This class should not be used to access other functions of the device and to handle logic
    public partial class WheelbaseCommunicationService : ICommunicationService, IDisposable
    {
        /// <summary>
        /// Slots reserved per strip when the total LED count is computed; the total is this value
        /// times LedStripCount whatever LedStripLength is, so 6 strips give 156 slots.
        /// </summary>
        private const int maxStripLength = 26;
        /// <summary>
        /// LEDs carried by one packet in the 8-bit color format; 156 slots need Math.Ceiling(156 /
        /// 18) = 9 packets.
        /// </summary>
        private const int ledCountPerPacket = 18;
        /// <summary>
        /// LEDs per packet in the 16-bit RGB555 format; 156 slots need Math.Ceiling(156 / 27) = 6
        /// packets.
        /// </summary>
        private const int ledCountPerPacket16Bit = 27;
        /// <summary>
        /// Number of device records read from one CAN reply payload; it also sizes canDeviceInfos
        /// and the pid map.
        /// </summary>
        private const int canDeviceCount = 7;
        /// <summary>
        /// Set to null by Dispose; wrappers that call it with ?. queue nothing after that.
        /// </summary>
        private DeviceUsbCommunicatorHidV2 DAO;
        private readonly CanDeviceInfoShort[] canDeviceInfos = new CanDeviceInfoShort[canDeviceCount];
        /// <summary>
        /// Scratch map from pid to holder, used only while GetConnectedCanDevices reorders the
        /// wheelbase's holder list and emptied at the end of each call.
        /// </summary>
        private readonly Dictionary<int, CanPidVidHolder> dictCanPidVidHolders = new(canDeviceCount);

        private RenroTorWheelbase _wheelbase;
        /// <summary>
        /// Packet length read once from the wheelbase in the constructor and passed to every
        /// Serialize call here except the LED packets, which use DAO.UBufferSize.
        /// </summary>
        private readonly uint bufferSize;
        private readonly ConcurrentDictionary<WheelbaseHardwareSettings, uint> _hardwareSettingsDict;
        /// <summary>
        /// Last button report. X starts at 32768, the value ReadHidInput compares the wheelbase's
        /// latest report against while the device is not operational; the read-thread callback and
        /// ReadHidInput both write this field.
        /// </summary>
        private WheelbaseHidButtonReport wheelbaseReport = new() {X = 32768};
        private SteeringWheelGamepadHidSingle wheelReport;
        private PedalGamepadHid pedalReport;
        private HandbrakeGamepadHid handbrakeReport;
        private ShifterGamepadHid shifterReport;
        /// <summary>
        /// 8-bit colors for the current LED frame, rebuilt on each 8-bit SendLedSequence call.
        /// </summary>
        private System.Drawing.Color[] colors;
        private int totalWaitTime;
        private long totalElapsedTransmissionTime;
        /// <summary>
        /// Restarted at the start of each LED frame; its elapsed time is the time spent that
        /// GetWaitTimeUntilNextPacket subtracts from the frame budget.
        /// </summary>
        private Stopwatch _stopwatchSendLedSequence = new();
        private Stopwatch _stopwatchSendLedSequenceTransmissionTimes = new();
        /// <summary>
        /// Per-packet timing records indexed by packet number within one frame, so they have room
        /// for ten packets per frame.
        /// </summary>
        private int[] waitTimes = new int[10];
        private long[] totalTimesAtEachPacketAfterTransmission = new long[10];
        private long[] transmissionTimesForEachPacket = new long[10];
        private long[] totalTimesForEachPacket = new long[10];
        /// <summary>
        /// Reused 16-bit LED packet; its headers and sequence are overwritten for every packet
        /// sent.
        /// </summary>
        private WheelbaseSetLedSequencePacket16Bit _packet;
        /// <summary>
        /// RGB555 colors for the 16-bit path, resized in SendLedSequence whenever the length
        /// differs from the wheelbase's LED count.
        /// </summary>
        private ushort[] colors555 = new ushort[168];
        /// <summary>
        /// Ring buffer of recent LED frame durations in ms. It stays null until
        /// SetFrameTimeTargetAndBufferSize runs, and SendLedLightSequenceByStrip averages it
        /// unconditionally, so that setup call has to come first.
        /// </summary>
        private long[] _previousTransmissionTimes;
        private double _previousTransmissionTimesAverage;
        private double _transmissionTimeDifference;
        private int _previousTransmissionTimesIndex;
        /// <summary>
        /// Duration of the previous LED frame, measured from the stopwatch restart to the end of
        /// SendLedSequence.
        /// </summary>
        private long _ledTransmissionTimeLast;
        private LedColorBuffer _colorBufferForTransmit = new(new List<SimDeviceLed>());
        private readonly Stopwatch _stopwatchLeds = new();
        private readonly Stopwatch _stopwatchLedsTimeBetweenCalls = new();
        /// <summary>
        /// Per-frame budget in ms for spreading LED packets: 90% of the frame time target,
        /// truncated to whole milliseconds.
        /// </summary>
        private long _safeTotalTransmissionTime;
        /// <summary>
        /// Target LED frame period in ms; 16.66 gives about 60 frames per second.
        /// </summary>
        private float _frameTimeTarget = 16.66f;
        /// <summary>
        /// Capacity for six strips of maxStripLength colors.
        /// </summary>
        private readonly List<Color> _colorsCompensated = new(6 * maxStripLength);
        /// <summary>
        /// Byte pattern given to the validation factory to recognise the CAN device list reply.
        /// </summary>
        private readonly byte[] getCanDeviceInfosValidationArr = {108, 51, 7};
        /// <summary>
        /// When true, SendLedLightSequenceByStrip counts frames and logs the count once per second.
        /// </summary>
        public bool logFps = false;
        private DateTime timeLastSecondStart;
        private int _countThisSec;

        /// <summary>
        /// Keeps the communicator, the wheelbase model and the shared hardware-settings map, reads
        /// the packet size from the wheelbase, fills canDeviceInfos with fresh structs and
        /// registers HidSecondaryValidationFunc with the read thread.
        /// </summary>
        public WheelbaseCommunicationService(
            DeviceUsbCommunicatorHidV2 DAO,
            RenroTorWheelbase wheelbase,
            ConcurrentDictionary<WheelbaseHardwareSettings, uint> hardwareSettingsDict
        )
        {
            this.DAO = DAO;
            _wheelbase = wheelbase;
            _hardwareSettingsDict = hardwareSettingsDict;
            bufferSize = wheelbase.GetBufferSize();

            for (var index = 0; index < canDeviceInfos.Length; index++)
                canDeviceInfos[index] = new CanDeviceInfoShort();

            // From this call on, the callback can run on the read thread at any time, reading
            // _wheelbase and writing wheelbaseReport.
            DAO.AddSecondaryValidationFuncToReadThread(HidSecondaryValidationFunc);
        }

        /// <summary>
        /// Runs for buffers handled by the read thread. When byte 1 is 4 and the wheelbase is
        /// operational, it deserializes the button report from offset 2 into wheelbaseReport and
        /// parses it, so button state updates without a queued ReadHidInput; any other buffer is
        /// ignored.
        /// </summary>
        private void HidSecondaryValidationFunc(CommunicationThread thread)
        {
            if (thread.Buffer[1] == 4)
            {
                // Reports that arrive while the device is not operational are dropped, and
                // wheelbaseReport keeps its previous value.
                if (_wheelbase.SystemStatus != WheelbaseSystemStatus.operational) return;
                StructUtil.DeserializeBlittable(thread.Buffer, ref wheelbaseReport, 2);
                ParseHidButtonReport();
            }
        }

        /// <summary>
        /// Queues requests for status, calvelin status and the profile store header, each allowed 5
        /// retries; then the full profile read when needed, and finally the hardware settings. The
        /// queue runs them in that order.
        /// </summary>
        public void GetDeviceInfoAndStatus()
        {
            RequestStatusUpdateWithAction(5);

            RequestCalvelinStatusUpdateWithAction(5);

            GetProfileStoreHeaderWithAction(5);

            // If the device has one or more profiles, get them all
            if (_wheelbase?.latestPacket.Item1.numberofprofiles > 0)
            {
                // Profiles are emptied now, before the queued read refills them, and
                // GettingAllProfiles stays raised for that whole time.
                _wheelbase.GettingAllProfiles = true;
                _wheelbase.Profiles.Clear();
                GetAllProfilesWithAction();
            }

            GetHardwareSettingsWithAction();
        }

        /// <summary>
        /// Queues a generic command packet. A retries value of 0 counts as 1, so at least one send
        /// is made, and sending stops at the first success; a final failure only logs an error and
        /// the caller receives no result.
        /// </summary>
        public void SendUsbCommandWithAction(WheelbaseUsbCommand command, ushort value = 0, ushort value2 = 0, int retries = 0)
        {
            retries = retries == 0 ? 1 : retries;
            // command, value and value2 are captured by the lambda, so the packet is built when
            // the queue runs the action, not when this method is called.
            DAO?.AddToQueue(() =>
            {
                var packet = new WheelbaseCommandPacket
                {
                    reportID = (byte) WheelbaseReportIDs.outgoing,
                    command = (byte) command,
                    value = value,
                    value2 = value2
                };

                var success = false;
                for (var i = 0; i < retries; i++)
                {
                    success = DAO.SendDataNoRead(packet.Serialize(bufferSize));

                    if (success) break;
                }

                if (!success) ErrorInformer.AddErrorMessage("WheelbaseCommunicationService.SendUsbCommand - Failed to send USB Command");
            });
        }

        /// <summary>
        /// Puts any action on the same queue, where it runs in order with the device commands.
        /// </summary>
        public void AddDummyCommandToQueue(Action action)
        {
            DAO?.AddToQueue(action);
        }

        /// <summary>
        /// Queued variant; the Directly variants below run the same send on the calling thread,
        /// outside the queue order.
        /// </summary>
        public void EnterBootloaderWithAction(bool unlockSerial = false)
        {
            DAO?.AddToQueue(() =>
            {
                EnterBootloader(unlockSerial);
            });
        }

        public void EnterBootloaderDirectly(bool unlockSerial)
        {
            EnterBootloader(unlockSerial);
        }

        public void EnterBootloaderDirectly()
        {
            EnterBootloader();
        }

        /// <summary>
        /// Sends the bootloader command without reading a reply. A successful send clears the
        /// wheelbase's connected flag; a failed one only logs a message with the stack trace.
        /// </summary>
        private void EnterBootloader(bool unlockSerial = false)
        {
            var outData = new WheelbaseCommandPacket
            {
                reportID = (byte)WheelbaseReportIDs.outgoing,
                command = (byte)WheelbaseUsbCommand.bootloader,
                value = 0,
                value2 = 0
            }.Serialize(bufferSize);
            // With unlockSerial set, bytes 2 and 3 of the serialized buffer are overwritten with
            // 99 and 98 after serialization.
            if (unlockSerial)
            {
                outData[2] = 99;
                outData[3] = 98;
            }

            if (DAO.SendDataNoRead(outData))
            {
                _wheelbase.connected = false;
                return;
            }

            ErrorInformer.AddMessageWithTrace("WheelbaseCommunicationService.EnterBootloader - Failed to send USB Command", Environment.StackTrace);
        }

        public void ChangeRegisterValueWithAction(WheelbaseSMPRegisters register, int value)
        {
            DAO?.AddToQueue(() =>
            {
                ChangeRegisterValue(register, value);
            });
        }

        /// <summary>
        /// Writes only the first element of the address and value arrays, so each packet sets one
        /// register; failure is logged and not returned to the caller.
        /// </summary>
        private void ChangeRegisterValue(WheelbaseSMPRegisters register, int value)
        {
            var data = new WheelbaseSetSettingsDataPacket
            {
                reportID = (byte)WheelbaseReportIDs.outgoing,
                command = (byte)WheelbaseUsbCommand.set_settings,
                addrs = new FixedArray32<ushort>
                {
                    FixedElementField = (ushort) register
                },
                values = new FixedArray32<int>
                {
                    FixedElementField = value
                },
            }.Serialize(bufferSize);

            if (!DAO.SendDataNoRead(data, 5)) ErrorInformer.AddErrorWithTrace("WheelbaseCommunicationService.ChangeRegisterValue - failed");
        }

        /// <summary>
        /// Queues a save command with the same retry rule as SendUsbCommandWithAction (0 means one
        /// attempt). callBack is invoked with the outcome from inside the queued action, so it runs
        /// after all earlier queued commands and on whatever thread executes the queue.
        /// </summary>
        public void RequestSettingsSaveWithAction(Action<bool> callBack, uint retries = 0)
        {
            retries = retries == 0 ? 1u : retries;
            DAO?.AddToQueue(() =>
            {
                var packet = new WheelbaseCommandPacket
                {
                    reportID = (byte)WheelbaseReportIDs.outgoing,
                    command = (byte)WheelbaseUsbCommand.save,
                    value = 0,
                    value2 = 0
                };

                var success = false;
                for (var i = 0; i < retries; i++)
                {
                    success = DAO.SendDataNoRead(packet.Serialize(bufferSize));

                    if (success) break;
                }

                if (!success) ErrorInformer.AddMessageWithTrace("WheelbaseCommunicationService.RequestSettingsSaveWithAction - Failed to send USB Command", Environment.StackTrace);

                callBack(success);
            });
        }

        /// <summary>
        /// With useReplacementQueue the request goes to AddToUniqueReplacementQueue under the
        /// GetStatus key; otherwise it is appended to the normal queue.
        /// </summary>
        public void RequestStatusUpdateWithAction(uint retries = 0, bool useReplacementQueue = false, int timeout = 100)
        {
            if (useReplacementQueue)
            {
                DAO?.AddToUniqueReplacementQueue(UniqueReplacementQueueCommand.GetStatus,
                    () => RequestStatusUpdate(retries, timeout));
            }
            else
            {
                DAO?.AddToQueue(() => RequestStatusUpdate(retries, timeout));
            }
        }

        /// <summary>
        /// Runs the request immediately on the calling thread instead of through the queue.
        /// </summary>
        public void RequestStatusUpdateSynchronously(uint retries = 0, int timeout = 100)
        {
            RequestStatusUpdate(retries, timeout);
        }

        /// <summary>
        /// Sends a status command and parses the first valid reply into the wheelbase with the
        /// current time. Up to retries attempts are made (0 counts as 1), and each attempt also
        /// passes retries and timeout on to SendDataWithReturn. An error is logged only when no
        /// attempt produced a parsed reply.
        /// </summary>
        private void RequestStatusUpdate(uint retries = 0, int timeout = 100)
        {
            retries = retries == 0 ? 1u : retries;
            var packet = new WheelbaseCommandPacket
            {
                reportID = (byte)WheelbaseReportIDs.outgoing,
                command = (byte)WheelbaseUsbCommand.status
            }.Serialize(bufferSize);

            for (var i = 0; i < retries; i++)
            {
                var result = DAO.SendDataWithReturn(packet,
                    FuncUtil.CreateUsbValidationFunc(WheelbaseReportIDs.incoming,
                        WheelbaseUsbCommand.reply_status), retries, timeout);

                // A null result, or a byte 0 other than 2, counts as a failed attempt and moves to
                // the next one without logging.
                if (result == null || result[0] != 2) continue;

                // Check if the report was actually the input report
                var commandStatus = result[2];
                // Byte 2 carries the reply command; a different command is logged and the request
                // is retried.
                if (commandStatus != (byte)WheelbaseUsbCommand.reply_status)
                {
                    ErrorInformer.AddErrorMessage(
                        $"Failed to get status reply. Returned command value was {commandStatus}");
                    continue;
                }

                // An exception during deserializing or parsing is logged, and the next attempt is
                // made instead of leaving the loop.
                try
                {
                    var packetData = result.Deserialize<WheelbaseStatusReplyPacket>();
                    _wheelbase.ParseStatusReplyPacket((packetData, DateTime.Now));
                }
                catch (Exception e)
                {
                    ErrorInformer.AddException(e);
                    continue;
                }

                // Returns right after the first parsed reply, so the failure message below is
                // skipped.
                return;
            }

            ErrorInformer.AddErrorMessage("Failed to get " + _wheelbase.GetDeviceName() + "status reply after retries");
        }

        public void RequestCalvelinStatusUpdateWithAction(uint retries = 0)
        {
            DAO?.AddToQueue(() => RequestCalvelinStatusUpdate(retries));
        }

        /// <summary>
        /// Same attempt loop as RequestStatusUpdate, but for the calvelin status and with no
        /// timeout argument. When every attempt fails the loop just ends, with no final error
        /// message.
        /// </summary>
        private void RequestCalvelinStatusUpdate(uint retries = 0)
        {
            retries = retries == 0 ? 1u : retries;
            var packet = new WheelbaseCommandPacket
            {
                reportID = (byte)WheelbaseReportIDs.outgoing,
                command = (byte)WheelbaseUsbCommand.get_calvelin_status
            }.Serialize(bufferSize);

            for (var i = 0; i < retries; i++)
            {
                var result = DAO.SendDataWithReturn(packet,
                    FuncUtil.CreateUsbValidationFunc(WheelbaseReportIDs.incoming,
                        WheelbaseUsbCommand.reply_calvelin_status), retries);
                if (result == null || result[0] != 2) continue;

                // Check if the report was actually the input report
                var commandStatus = result[2];
                if (commandStatus != (byte)WheelbaseUsbCommand.reply_calvelin_status)
                {
                    ErrorInformer.AddErrorMessage(
                        $"Failed to get calvelin status reply. Returned command value was {commandStatus}");
                    continue;
                }

                try
                {
                    var packetData = result.Deserialize<WheelbaseCalvelin_StatusReplyPacket>();
                    _wheelbase.ParseCalvelinStatusReplyPacket(packetData);
                }
                catch (Exception e)
                {
                    ErrorInformer.AddException(e);
                    continue;
                }

                break;
            }
        }

        /// <summary>
        /// Same queue choice as RequestStatusUpdateWithAction, under the GetInput key.
        /// </summary>
        public void ReadHidInputWithAction(bool useReplacementQueue = false)
        {
            void Action()
            {
                ReadHidInput();
            }

            if (useReplacementQueue)
            {
                DAO?.AddToUniqueReplacementQueue(UniqueReplacementQueueCommand.GetInput, Action);
            }
            else
            {
                DAO?.AddToQueue(Action);
            }
        }

        // Use only when LoadInputsFromPeripherals is not running
        public void ReadHidInputDirectly()
        {
            ReadHidInput();
        }

        /// <summary>
        /// Reads one button report from the device and parses it. While the device is not
        /// operational no read is made: latestInputReport is replaced by the cached
        /// wheelbaseReport, stamped with the current time, but only while its X still equals 32768,
        /// the value wheelbaseReport starts with.
        /// </summary>
        private void ReadHidInput()
        {
            if (_wheelbase.SystemStatus != WheelbaseSystemStatus.operational)
            {
                if (_wheelbase.latestInputReport.Item1.X != 32768)
                    return;
                _wheelbase.latestInputReport = (wheelbaseReport, DateTime.Now);
                return;
            }

            var data = DAO.ReadDataWithLoopAndRetries(WheelbaseReportIDs.hid_button);

            if (data[0] != 2 && data[1] != (byte)WheelbaseReportIDs.hid_button) return;
            // The report body is read from offset 2, the same offset HidSecondaryValidationFunc
            // uses.
            wheelbaseReport = data.Deserialize<WheelbaseHidButtonReport>(2);

            ParseHidButtonReport();
        }

        /// <summary>
        /// Reads every hardware setting, converts their bitfields and requests status inside one
        /// queued action, so the three steps run back to back in this order.
        /// </summary>
        public void GetHardwareSettingsWithAction()
        {
            DAO?.AddToQueue(() =>
            {
                GetAllHardwareSettings();
                _wheelbase.ParseHardwareSettingsBitfields();
                RequestStatusUpdate();
            });
        }

        public void SendAllHardwareSettingsWithAction()
        {
            DAO?.AddToQueue(() =>
            {
                SendAllHardwareSettings();
            });
        }

        /// <summary>
        /// GetAllProfiles is called without an override, so it expects the profile count from the
        /// last status; a fresh status request follows.
        /// </summary>
        public void GetAllProfilesWithAction()
        {
            DAO?.AddToQueue(() =>
            {
                GetAllProfiles();
                RequestStatusUpdate();
            });
        }

        /// <summary>
        /// Reads every profile into _wheelbase.Profiles, keyed by ProfileIndexFw. The expected
        /// count is profileCountOverride when it is not -1, otherwise numberofprofiles from the
        /// last status. Reading repeats while fewer profiles are held than that count or than
        /// defaultProfilesCount, for at most three full rounds, and each profile gets up to three
        /// GetProfileData attempts with a 0.1 s queue halt after each null result.
        /// </summary>
        private void GetAllProfiles(int profileCountOverride = -1)
        {
            bool ProfilesCountTooLow()
            {
                var profileCount = _wheelbase.Profiles.Count;
                // Example: with numberofprofiles 5, defaultProfilesCount 2 and 4 profiles read,
                // this returns true and another round runs.
                return profileCountOverride == -1 ? (profileCount < _wheelbase.latestPacket.Item1.numberofprofiles || 
                                                     profileCount < _wheelbase.latestPacket.Item1.defaultProfilesCount) : 
                    (profileCount < profileCountOverride || profileCount < _wheelbase.latestPacket.Item1.defaultProfilesCount);
            }
            
            // A negative override falls back to the status count; an override of 4 reads indices 0
            // to 3.
            var numberofprofiles = profileCountOverride < 0 ? 
                _wheelbase.latestPacket.Item1.numberofprofiles : (ushort)profileCountOverride;
            var retries = 0;
            
            _wheelbase.GettingAllProfiles = true;
            ErrorInformer.AddMessage("Getting all wheelbase profiles");
            // Clearing before the loop means profiles from an earlier read never count toward the
            // expected total.
            _wheelbase.Profiles.Clear();
            while (ProfilesCountTooLow() && retries < 3)
            {
                for (ushort i = 0; i < numberofprofiles; i++)
                {
                    for (var j = 0; j < 3; j++)
                    {
                        var profile = GetProfileData(i);
                        if (profile == null)
                        {
                            DAO.HaltQueueExecutionForTime(0.1f);
                            continue;
                        }

                        // Assigning by key means a profile returned again in a later round
                        // replaces its entry instead of adding a second one.
                        _wheelbase.Profiles[profile.ProfileIndexFw] = profile;
                        break;
                    }
                }

                if (ProfilesCountTooLow())
                {
                    // The message always quotes numberofprofiles, even when an override set the
                    // expected count.
                    ErrorInformer.AddErrorWithTrace($"Getting wheelbase profiles returned the incorrect amount of profiles | count: {_wheelbase.Profiles.Count}, should be {_wheelbase.latestPacket.Item1.numberofprofiles}");
                    retries++;
                }
            }
            
            // retries reaches 3 only when the third round still came up short. The device instance
            // is then discarded, but the method still goes on to the CAN check and clears
            // GettingAllProfiles.
            if (retries == 3)
            {
                ErrorInformer.AddErrorMessage("Getting wheelbase profile count still not correct after retries - discarding");
                _wheelbase.DiscardDeviceInstance();
            }

            // Xbox profiles are read only when the wheelbase reports CAN support.
            if (_wheelbase.SupportedFeatures[WheelbaseFeatureType.CANSupport]) GetXboxProfiles();
            _wheelbase.GettingAllProfiles = false;
        }

        public void GetXboxProfilesWithAction()
        {
            DAO.AddToQueue(GetXboxProfiles);
        }

        /// <summary>
        /// Reads the nine profiles at firmware indices 91 to 99, each with up to three attempts and
        /// a 0.1 s halt after a null result, and adds each one to Profiles under its
        /// ProfileIndexFw. The user-profile counts elsewhere in this class leave out indices from
        /// 91 up.
        /// </summary>
        private void GetXboxProfiles()
        {
            ErrorInformer.AddMessage("Getting Xbox profiles");
            for (var i = 0; i < 9; i++)
            {
                for (var j = 0; j < 3; j++)
                {
                    var profile = GetProfileData((ushort)(91 + i));
                    if (profile == null)
                    {
                        DAO.HaltQueueExecutionForTime(0.1f);
                        continue;
                    }

                    _wheelbase.Profiles.Add(profile.ProfileIndexFw, profile);
                    break;
                }
            }
        }

        /// <summary>
        /// Sends one profile and, when triggerEvent is set, raises the wheelbase's profile-changed
        /// event with the same index after the send.
        /// </summary>
        public void SendProfileWithAction(int profileIndex, bool triggerEvent = false)
        {
            DAO?.AddToQueue(() =>
            {
                SendProfile(profileIndex);
                if (triggerEvent) _wheelbase.OnProfileChangedEvent(profileIndex);
            });
        }

        /// <summary>
        /// The status request after the change lets the wheelbase pick up the new active profile
        /// from a fresh reply.
        /// </summary>
        public void SetActiveProfileWithAction(int profileIndex)
        {
            DAO?.AddToQueue(() =>
            {
                SetActiveProfile(profileIndex);
                RequestStatusUpdate();
            });
        }

        /// <summary>
        /// Sends the active-profile command with the index cast to ushort; the returned value
        /// reports only whether the send worked, not a confirmation from the device.
        /// </summary>
        private bool SetActiveProfile(int profileIndex)
        {
            var packet = new WheelbaseCommandPacket
            {
                reportID = (byte)WheelbaseReportIDs.outgoing,
                command = (byte)WheelbaseUsbCommand.activeprofile,
                value = (ushort)profileIndex
            }.Serialize(bufferSize);

            var success = DAO.SendDataNoRead(packet);
            if (!success) ErrorInformer.AddErrorMessage("WheelbaseCommunicationService.SetActiveProfile - Unsuccessful data transmission. byte store was not sent");

            return success;
        }

        public void SetNumberOfProfilesWithAction(int numberOfProfiles)
        {
            DAO?.AddToQueue(() =>
            {
                SetNumberOfProfiles(numberOfProfiles);
                RequestStatusUpdate();
            });
        }

        /// <summary>
        /// Counts below 1 are raised to 1, so both 0 and -3 send 1.
        /// </summary>
        private bool SetNumberOfProfiles(int numberOfProfiles)
        {
            numberOfProfiles = numberOfProfiles < 1 ? 1 : numberOfProfiles;
            var packet = new WheelbaseCommandPacket
            {
                reportID = (byte)WheelbaseReportIDs.outgoing,
                command = (byte)WheelbaseUsbCommand.numberofprofiles,
                value = (ushort)numberOfProfiles
            }.Serialize(bufferSize);

            var success = DAO.SendDataNoRead(packet);
            if (!success) ErrorInformer.AddErrorMessage("WheelbaseCommunicationService.SetNumberOfProfiles - Unsuccessful data transmission. New number of profiles was not sent");

            return success;
        }

        public void SetDefaultProfileWithAction(int profileIndex)
        {
            DAO?.AddToQueue(() =>
            {
                SetDefaultProfile(profileIndex);
                RequestStatusUpdate();
            });
        }

        /// <summary>
        /// Indices outside 0 to numberofprofiles - 1, taken from the last status, fall back to 0;
        /// with 5 profiles, both 7 and -1 send 0.
        /// </summary>
        private bool SetDefaultProfile(int profileIndex)
        {
            profileIndex = profileIndex < _wheelbase.latestPacket.Item1.numberofprofiles && profileIndex >= 0 ? profileIndex : 0;
            var packet = new WheelbaseCommandPacket
            {
                reportID = (byte)WheelbaseReportIDs.outgoing,
                command = (byte)WheelbaseUsbCommand.defaultprofile,
                value = (ushort)profileIndex
            }.Serialize(bufferSize);

            var success = DAO.SendDataNoRead(packet);
            if (!success) ErrorInformer.AddErrorMessage("WheelbaseCommunicationService.SetNumberOfProfiles - Unsuccessful data transmission. New number of profiles was not sent");

            return success;
        }

        /// <summary>
        /// Adds a user profile at the next free firmware index, counting as user profiles those
        /// with ProfileIndexFw below 91. With 3 of them, the new profile gets index 3 and is sent
        /// as profile 3, the count is set to 4 and profile 3 becomes active; then, when
        /// getAllProfiles is set, the list is re-read expecting 4, and a status update follows.
        /// </summary>
        public void AddProfileWithAction(WheelbaseProfile profileToAdd, bool triggerEvent = true, bool getAllProfiles = true)
        {
            DAO?.AddToQueue(() =>
            {
                var currentUserProfileCount = _wheelbase.Profiles.Count(x => x.Value.ProfileIndexFw < 91);
                profileToAdd.SetProfileIndexFw((ushort)currentUserProfileCount);
                _wheelbase.Profiles.Add(profileToAdd.ProfileIndexFw, profileToAdd);

                var numberOfProfiles = currentUserProfileCount + 1;
                SendProfile(numberOfProfiles - 1);
                SetNumberOfProfiles(numberOfProfiles);
                SetActiveProfile(numberOfProfiles - 1);
                if (getAllProfiles) GetAllProfiles(numberOfProfiles);
                RequestStatusUpdate();
            
                // The event carries CurrentProfile as it stands after the status update.
                if (triggerEvent) _wheelbase.OnProfileChangedEvent(_wheelbase.CurrentProfile);
            });
        }

        /// <summary>
        /// Runs the delete and, only when it returned true, refreshes status and raises the
        /// profile-changed event.
        /// </summary>
        public void DeleteProfileWithAction(int profileIndex)
        {
            DAO?.AddToQueue(() =>
            {
                if (!DeleteProfile(profileIndex)) return;

                RequestStatusUpdate();
                _wheelbase.OnProfileChangedEvent(_wheelbase.CurrentProfile);
            });
        }

        /// <summary>
        /// Deletes a user profile on the device by passing each later profile down to the slot
        /// below, then lowering the profile count and re-reading the list. It returns false without
        /// sending anything for indices that are negative, 91 or above, at or past the user profile
        /// count, or below defaultProfilesCount.
        /// </summary>
        private bool DeleteProfile(int profileIndex)
        {
            if (profileIndex >= 91 || profileIndex < 0)
            {
                ErrorInformer.AddErrorWithTrace($"WheelbaseCommunicationService.DeleteProfile - profile index out of range - index was {profileIndex}");
                return false;
            }

            var numberOfUserProfiles = _wheelbase.Profiles.Count(x => x.Value.ProfileIndexFw < 91);
            if (profileIndex >= numberOfUserProfiles)
            {
                ErrorInformer.AddMessageWithTrace($"Index too large. Received index = {profileIndex} | Max index = {numberOfUserProfiles - 1}", Environment.StackTrace);
                return false;
            }

            var defaultProfileCount = _wheelbase.latestPacket.Item1.defaultProfilesCount;
            if (profileIndex < defaultProfileCount)
            {
                ErrorInformer.AddMessageWithTrace($"Index points to read-only profile. Received index = {profileIndex} | Read-only profiles are located below index {defaultProfileCount}", Environment.StackTrace);
                return false;
            }

            // Example: 5 user profiles, 2 defaults, delete index 2. The loop calls SendProfile(3,
            // 2) and then SendProfile(4, 3); if 3 was the default or the active profile, that role
            // moves to 2. The count is then set to 4 and four profiles are read back.
            if (profileIndex != numberOfUserProfiles - 1)
                for (var i = profileIndex; i < numberOfUserProfiles - 1; i++)
                {
                    var j = i + 1;

                    SendProfile(j, i);

                    // Only a default that points at the slot being moved is followed.
                    // SetDefaultProfile still checks against the old count from the last status,
                    // so the lower index passes its range check.
                    if (_wheelbase.latestPacket.Item1.defaultProfileIndex == j)
                        if (!SetDefaultProfile(i))
                        {
                            ErrorInformer.AddErrorMessage("WheelbaseCommunicationService.DeleteProfile - Failed to set default profile. Disposing device");
                            // A failed default update disposes the wheelbase and ends the loop,
                            // but the count update and the re-read below still run.
                            _wheelbase.Dispose();
                            break;
                        }

                    if (_wheelbase.CurrentProfile == j) SetActiveProfile(i);
                }
            else SetActiveProfile(profileIndex - 1);

            SetNumberOfProfiles(numberOfUserProfiles - 1);
            // Passing the new count as an override makes GetAllProfiles expect it instead of the
            // stale numberofprofiles.
            GetAllProfiles(numberOfUserProfiles - 1);
            return true;
        }

        public void ActivateHighTorqueWithAction()
        {
            DAO?.AddToQueue(() =>
            {
                ActivateHighTorque();
            });
        }

        /// <summary>
        /// Turns on high-torque mode through a challenge and response. It writes address 6071 with
        /// value2 107, then polls with command 152 until a reply with command byte 153 arrives. It
        /// derives an answer from that reply's first value and writes it back to address 6071 until
        /// the HIGH_TORQUE_MODE_BIT status bit is set or five attempts have been made.
        /// </summary>
        private void ActivateHighTorque(bool disableStandby = false)
        {
            ErrorInformer.AddMessage($"Activating {_wheelbase.GetDeviceName()}'s High Force Feedback mode");
            var data = CreateWheelbaseSetSettingsDataPacket(new List<int> {6071});
            data.value2 = 107;
            var sendDataSuccessful = DAO.SendDataNoRead(data.Serialize(bufferSize), 5);
            Thread.Sleep(10);
            if (!sendDataSuccessful)
            {
                ErrorInformer.AddErrorWithTrace("WheelbaseCommunicationService.ActivateHighTorque - Sending start_read_drive_params command failed");
                return;
            }

            var packet = new WheelbaseCommandPacket
            {
                reportID = (byte) WheelbaseReportIDs.outgoing,
                command = 152
            };

            var receivedHidData = new byte[bufferSize + 1];
            // Up to five polls, stopping at the first reply whose byte 0 is 2 and byte 2 is 153;
            // the check after the loop rejects the last reply when none matched.
            for (var i = 0; i < 5; i++)
            {
                receivedHidData = DAO.SendDataWithReturn(packet.Serialize(bufferSize), WheelbaseReportIDs.wheelbase_smp_read, 5u);
                if (receivedHidData[0]==2 && receivedHidData[2] == 153)
                {
                    break;
                }
            }
            
            if (receivedHidData[0]!=2 || receivedHidData[2] != 153)
            {
                ErrorInformer.AddErrorWithTrace("WheelbaseCommunicationService.ActivateHighTorque - Activate High Force Feedback command failed during read of parameters" + $"\nExpected {153} but got {receivedHidData[2]}");
                return;
            }

            // The reply is read from offset 1 and reused as the outgoing packet, so only its
            // headers, first address and first value are rewritten below; all other fields keep
            // the content of the reply.
            data = receivedHidData.Deserialize<WheelbaseSetSettingsDataPacket>(1);
            var response = CalculateHighTorqueChallengeAnswer((uint)data.values.FixedElementField);
            data.reportID = (byte)WheelbaseReportIDs.outgoing;
            data.command = (byte)WheelbaseUsbCommand.set_settings;
            data.value2 = 107;
            data.addrs.FixedElementField = 6071;
            data.values.FixedElementField = (int)response;

            // resend the challenge response until the device reports high torque mode as active, for a limited number of attempts
            var status = _wheelbase[WheelbaseSimucubeStatusBits.HIGH_TORQUE_MODE_BIT].Status;
            // When the status bit is already set, no response is sent at all. Each attempt waits
            // 100 ms and then requests a fresh status, so the bit reflects the device rather than
            // an older reading.
            for (var attempt = 0; !status && attempt < 5; attempt++)
            {
                sendDataSuccessful = DAO.SendDataNoRead(data.Serialize(bufferSize), 5);
                Thread.Sleep(100);
                RequestStatusUpdate(5, 100);

                status = _wheelbase[WheelbaseSimucubeStatusBits.HIGH_TORQUE_MODE_BIT].Status;
                // A failed send is logged but still uses up one of the five attempts.
                if (!sendDataSuccessful) ErrorInformer.AddErrorWithTrace("WheelbaseCommunicationService.ActivateHighTorque - Sending Challenge response failed");
            }
        }

        public void PlaySoundWithAction(WheelbaseSoundEffectId soundEffectId)
        {
            DAO?.AddToQueue(() => {
                PlaySound(soundEffectId);
            });
        }

        /// <summary>
        /// Plays a sound by writing the effect id as the first value to address 6070 in a
        /// set_settings packet.
        /// </summary>
        private void PlaySound(WheelbaseSoundEffectId soundEffectId)
        {
            var data = new WheelbaseSetSettingsDataPacket
            {
                reportID = (byte)WheelbaseReportIDs.outgoing,
                command = (byte)WheelbaseUsbCommand.set_settings,
                addrs = new FixedArray32<ushort>
                {
                    FixedElementField = 6070
                },
                values = new FixedArray32<int>
                {
                    FixedElementField = (int) soundEffectId
                },
            }.Serialize(bufferSize);
            if (!DAO.SendDataNoRead(data, 5)) ErrorInformer.AddErrorWithTrace("WheelbaseCommunicationService.PlaySound - failed");
        }

        /// <summary>
        /// The status refresh after the disable lets the high-torque status bit update.
        /// </summary>
        public void DisableHighTorqueModeWithAction()
        {
            DAO?.AddToQueue(() =>
            {
                DisableHighTorqueMode();
                RequestStatusUpdate();
            });
        }

        /// <summary>
        /// Writes address 6071 with value2 107 and the values left at their default, using the same
        /// address and value2 that ActivateHighTorque writes.
        /// </summary>
        private void DisableHighTorqueMode()
        {
            ErrorInformer.AddMessage($"Deactivating {_wheelbase.GetDeviceName()}'s High Force Feedback mode");
            var data = new WheelbaseSetSettingsDataPacket
            {
                reportID = (byte)WheelbaseReportIDs.outgoing,
                command = (byte)WheelbaseUsbCommand.set_settings,
                value2 = 107,
                addrs = new FixedArray32<ushort>
                {
                    FixedElementField = 6071
                },
            }.Serialize(bufferSize);
            if (!DAO.SendDataNoRead(data)) ErrorInformer.AddErrorWithTrace("WheelbaseCommunicationService.DisableHighTorqueMode - Sending disable High Force Feedback command failed");
        }

        /// <summary>
        /// Maps a 32-bit challenge to its answer in two rounds. Each round XORs four terms built
        /// from the current value with fixed constants, products and a left shift, all wrapping
        /// modulo 2^32 inside unchecked; a zero result becomes 1, and then only the low 29 bits are
        /// kept.
        /// </summary>
        private static uint CalculateHighTorqueChallengeAnswer(uint challenge)
        {
            var res = challenge;
            res = unchecked(((res ^ 0x87E95D6u) & uint.MaxValue) ^
                            ((res * 23734u) & uint.MaxValue) ^
                            (((res * 8564u + 16482u) & uint.MaxValue) ^ 0x123ACD4u) ^
                            (((res * 7u) << 14) & uint.MaxValue));
            res = unchecked(((res ^ 0x61F337A7u) & uint.MaxValue) ^
                            ((res * 782u) & uint.MaxValue) ^
                            (((res * 11234u + 4427u) & uint.MaxValue) ^ 0x82D5F6Eu) ^
                            (((res * 8u) << 15) & uint.MaxValue));
            // The zero check comes before the 29-bit mask, so a value such as 0x20000000 passes it
            // and still returns 0.
            if (res == 0)
                res = 1;

            return res & 0x1FFFFFFF;
        }

        /// <summary>
        /// Queues SetAllLeds with one color, under the SetAllLeds key when the replacement queue is
        /// requested.
        /// </summary>
        public void SetLedColorWithAction(Color color, bool UseReplacementQueue = false)
        {
            if (UseReplacementQueue)
            {
                DAO?.AddToUniqueReplacementQueue(UniqueReplacementQueueCommand.SetAllLeds, () => SetAllLeds(color));
            }
            else
            {
                DAO?.AddToQueue(() => SetAllLeds(color));
            }
        }

        public void GetAllLedsWithAction()
        {
            DAO?.AddToQueue(() => {
                GetAllLeds();
            });
        }

        /// <summary>
        /// A retries value of 0 becomes 1 here and again inside GetProfileStoreHeader.
        /// </summary>
        public void GetProfileStoreHeaderWithAction(uint retries = 0)
        {
            retries = retries == 0 ? 1u : retries;
            DAO?.AddToQueue(() => {
                GetProfileStoreHeader(retries);
            });
        }

        /// <summary>
        /// Requests the profile store header. It stores the header on the wheelbase only when byte
        /// 0 casts to CommunicationResult.Success and the deserialized command is
        /// requestprofileheaderdata; otherwise it logs and the previous header stays.
        /// </summary>
        private void GetProfileStoreHeader(uint retries = 0)
        {
            retries = retries == 0 ? 1u : retries;
            var outData = new WheelbaseSetSettingsDataPacket
            {
                reportID = (byte)WheelbaseReportIDs.outgoing,
                command = (byte)WheelbaseUsbCommand.get_profile_header
            }.Serialize(bufferSize);

            var inData = DAO.SendDataWithReturn(outData, FuncUtil.CreateUsbValidationFunc(WheelbaseReportIDs.incoming, WheelbaseUsbCommand.requestprofileheaderdata), retries);

            var commResult = (CommunicationResult)inData[0];
            if (commResult != CommunicationResult.Success)
            {
                ErrorInformer.AddErrorWithTrace($"Getting profile store header for wheelbase failed. Com result: {commResult}");
                return;
            }
            
            var packetData = inData.Deserialize<WheelbaseProfileStoreHeaderPacket>();
            if (packetData.command != (byte) WheelbaseUsbCommand.requestprofileheaderdata)
            {
                ErrorInformer.AddErrorWithTrace($"Getting profile store header for wheelbase failed. returned command: {(WheelbaseUsbCommand) packetData.command}");
                return;
            }

            _wheelbase.ProfileStoreHeader = packetData.profileHeader;
        }

        public void Set360HzStateWithAction(bool state)
        {
            DAO?.AddToQueue(() => {
                Set360HzState(state);
            });
        }

        /// <summary>
        /// Sends the requested state as byte value1, then reads status on this thread and compares
        /// the COMPATIBLE_360 bit with the request. A mismatch shows a user notification as well as
        /// logging. The check runs even after a failed send, so a failed send whose bit differs
        /// from the request also notifies the user.
        /// </summary>
        private void Set360HzState(bool state)
        {
            var outData = new WheelbaseSetSettingsDataPacket
            {
                reportID = (byte)WheelbaseReportIDs.outgoing,
                command = (byte)WheelbaseUsbCommand.set_360_state,
                value1 = Convert.ToByte(state)
            }.Serialize(bufferSize);

            if (!DAO.SendDataNoRead(outData)) ErrorInformer.AddErrorWithTrace("Unsuccessful in changing 360hz state on wheelbase.");

            // Verify new state
            RequestStatusUpdate();
            if (_wheelbase[WheelbaseSimucubeStatusBits2.COMPATIBLE_360].Status != state)
            {
                DialogBoxHandler.AddToNotificationQueueError("360hz mode not saved correctly. Please restart wheelbase. Contact support if error persists.");
                ErrorInformer.AddErrorWithTrace("360hz mode not saved correctly.");
            }
        }

        /// <summary>
        /// LED frames go through DAO.SendAllLeds on the replacement path and onto the normal queue
        /// otherwise; either way SendLedLightSequenceByStrip does the pacing and the sending.
        /// </summary>
        public void SendAllLedsWithAction(bool useReplacementQueue = false, bool use16BitColors = false)
        {
            if (useReplacementQueue)
            {
                DAO?.SendAllLeds(() => SendLedLightSequenceByStrip(use16BitColors));
            }
            else
            {
                DAO?.AddToQueue(() => SendLedLightSequenceByStrip(use16BitColors));
            }
        }

        /// <summary>
        /// Splits one frame of colors into packets and sends them in order, sleeping between
        /// packets so the frame spreads over _safeTotalTransmissionTime. The strip and LED indices
        /// are passed by ref so each packet builder continues where the previous packet stopped; a
        /// failed packet logs its number and the rest of the frame is dropped.
        /// </summary>
        private void SendLedSequence(List<Color> colorsCompensated, bool use16BitColors = false)
        {
            if (_wheelbase.Leds.Count == 0)
            {
                ErrorInformer.AddErrorMessage(
                    "No Leds defined on this wheelbase: " + _wheelbase.GetDeviceName() + " | Can't send LED sequence");
                return;
            }

            // The total uses maxStripLength for every strip, not LedStripLength, so each strip
            // takes 26 slots in the packet stream.
            var ledCountTotal = maxStripLength * _wheelbase.LedStripCount;
            var deviceLedIndex = 0;
            var currentStripIndex = 0;
            var deviceStripLength = _wheelbase.LedStripLength;
            var firstWheelbaseLed = (WheelbaseLed) _wheelbase.Leds[0];

            var ledPerPacket = use16BitColors ? ledCountPerPacket16Bit : ledCountPerPacket;
            // Dividing as float before Math.Ceiling counts a partial last packet: 156 / 18 = 8.67
            // gives 9.
            var packagesToBeSent = (int) Math.Ceiling(ledCountTotal / (float) ledPerPacket);
            // The 8-bit path allocates a new color array each frame, while the 16-bit path
            // converts into colors555 in place.
            if (!use16BitColors) colors = colorsCompensated.Select(ConverterUtil.ConvertUnityColorToSystemColor).ToArray();
            else
            {
                if (colors555.Length != _wheelbase.Leds.Count) colors555 = new ushort[_wheelbase.Leds.Count];
                ConverterUtil.ConvertUnityColorArrToRgb555Arr(colorsCompensated, colors555);
            }

            _stopwatchSendLedSequence.Restart();
            for (var i = 0; i < packagesToBeSent; i++)
            {
                _stopwatchSendLedSequenceTransmissionTimes.Restart();
                bool successfulDataTransmission;
                if (!use16BitColors)
                {
                    successfulDataTransmission =
                        BuildAndSendLedSequencePacket(colors, ledCountTotal, i, firstWheelbaseLed, deviceStripLength,
                            packagesToBeSent, ref currentStripIndex, ref deviceLedIndex);
                }
                else
                {
                    successfulDataTransmission = BuildAndSendLedSequencePacket16Bit(colors555, ledCountTotal, i,
                        firstWheelbaseLed, deviceStripLength,
                        packagesToBeSent, ref currentStripIndex, ref deviceLedIndex);
                }

                transmissionTimesForEachPacket[i] = _stopwatchSendLedSequenceTransmissionTimes.ElapsedMilliseconds;
                if (successfulDataTransmission)
                {
                    // Waits are computed only after a successful send, from the frame stopwatch's
                    // elapsed time so far.
                    var waitTime =
                        GetWaitTimeUntilNextPacket(i, packagesToBeSent, _stopwatchSendLedSequence.ElapsedMilliseconds);
                    waitTimes[i] = waitTime;
                    totalTimesAtEachPacketAfterTransmission[i] = _stopwatchSendLedSequence.ElapsedMilliseconds;
                    if (waitTime > 0) Thread.Sleep(waitTime);
                }
                else
                {
                    ErrorInformer.AddErrorMessage($"Wheelbase - Failed to send LED sequence packet {i}");
                    return;
                }
            }
        }

        /// <summary>
        /// Turns cumulative per-packet timestamps into per-packet durations, so [3, 7, 12] becomes
        /// [3, 4, 5]. It also takes the frame's total elapsed time and the sum of the whole
        /// waitTimes array.
        /// </summary>
        private void CalculateTotalLedTransmissionTimes(int packagesToBeSent)
        {
            totalTimesForEachPacket[0] = totalTimesAtEachPacketAfterTransmission[0];
            for (var i = 1; i < packagesToBeSent; i++)
            {
                totalTimesForEachPacket[i] = totalTimesAtEachPacketAfterTransmission[i] -
                                             totalTimesAtEachPacketAfterTransmission[i - 1];
            }

            totalElapsedTransmissionTime = _stopwatchSendLedSequence.ElapsedMilliseconds;
            totalWaitTime = waitTimes.Sum();
        }

        /// <summary>
        ///     Get the equalized the amount of time in which to send the rest of the packets. The - 1 at the end is to compensate for timing errors
        /// </summary>
        /// <param name="index"> The index of the current packet </param>
        /// <param name="packagesToBeSent"> Total amount of packets required to transmit the led buffer. Is constant for the duration of the method call </param>
        /// <param name="timeSpentSoFar"> The amount of time which has been spent transmitting and idling so far this frame </param>
        private int GetWaitTimeUntilNextPacket(int index, int packagesToBeSent, long timeSpentSoFar)
        {
            // Get the amount of packets remaining to be sent this frame
            var packetsRemaining = packagesToBeSent - index;

            // Budget left in ms; with a 14 ms budget and 3 ms spent, 11 remain.
            var timeRemaining = _safeTotalTransmissionTime - timeSpentSoFar;
            // Only an exact zero returns early; a negative remainder is clamped to 0 below.
            if (timeRemaining == 0) return 0;
            // Integer division spreads the rest evenly: 11 ms over 4 remaining packets gives 11 /
            // 4 - 1 = 1 ms, clamped to between 0 and the budget.
            return (int)Math.Clamp(timeRemaining / packetsRemaining - 1, 0, _safeTotalTransmissionTime);
        }

        /// <summary>
        /// Builds an 8-bit LED packet (value1 2) for packet i through SetLedSequencePacket and
        /// sends it. A packet whose sequence has refreshLeds set to 1 is sent with a wait for a
        /// set_all_leds reply and succeeds only on a Success result; other packets are sent without
        /// reading.
        /// </summary>
        private bool BuildAndSendLedSequencePacket(IReadOnlyList<System.Drawing.Color> colors, int ledCountTotal, int i,
            WheelbaseLed firstWheelbaseLed
            , int deviceStripLength, int packagesToBeSent, ref int deviceLedIndex, ref int currentStripIndex)
        {
            var packet = new WheelbaseSetLedSequencePacket
            {
                reportID = (byte) WheelbaseReportIDs.outgoing,
                command = (byte) WheelbaseUsbCommand.set_led_sequence,
                value1 = 2
            };
            
            packet.ledLightSequence = SetLedSequencePacket(colors, ledCountTotal, i, firstWheelbaseLed,
                deviceStripLength,
                packagesToBeSent, ref currentStripIndex, ref deviceLedIndex);
            var outData = packet.Serialize(DAO.UBufferSize);
            
            // If we are to refresh the leds, send to lightup packet and wait for response before returning
            if (packet.ledLightSequence.refreshLeds == 1)
            {
                var commResult = (CommunicationResult) DAO.SendDataWithReturn(outData,
                    FuncUtil.CreateUsbValidationFunc(WheelbaseReportIDs.incoming,
                        WheelbaseUsbCommand.set_all_leds))[0];
                if (commResult == CommunicationResult.Success) return true;
                ErrorInformer.AddErrorMessage($"Wheelbase - Didn't get response after sending last LED packet. Com result: {commResult}");
                return false;
            }
            if (DAO.SendDataNoRead(outData)) return true;
            
            ErrorInformer.AddErrorMessage("Wheelbase - Failed to send LED sequence");
            return false;
        }
        
        /// <summary>
        /// 16-bit counterpart (value1 3), built in the reused _packet. Its refreshing packet waits
        /// for a reply_status reply instead and, on success, parses that reply as a status update
        /// stamped with the current time, so each completed LED frame also refreshes the wheelbase
        /// status. A null reply, a result other than Success, or another command all return false.
        /// </summary>
        private bool BuildAndSendLedSequencePacket16Bit(ushort[] colorsShifted, int ledCountTotal, int i,
                WheelbaseLed firstWheelbaseLed
                , int deviceStripLength, int packagesToBeSent, ref int deviceLedIndex, ref int currentStripIndex)
        {
            _packet.reportID = (byte) WheelbaseReportIDs.outgoing;
            _packet.command = (byte) WheelbaseUsbCommand.set_led_sequence;
            _packet.value1 = 3;
            _packet.ledLightSequence = SetLedSequencePacket16Bit(colorsShifted, ledCountTotal, i, firstWheelbaseLed,
                deviceStripLength,
                packagesToBeSent, ref currentStripIndex, ref deviceLedIndex);
            var outData = _packet.Serialize(DAO.UBufferSize);
            
            // If we are to refresh the leds, send to lightup packet and wait for response before returning
            if (_packet.ledLightSequence.refreshLeds == 1)
            {
                var returnBuffer = DAO.SendDataWithReturn(outData,
                    FuncUtil.CreateUsbValidationFunc(WheelbaseReportIDs.incoming,
                        WheelbaseUsbCommand.reply_status));
                if (returnBuffer == null)
                {
                    ErrorInformer.AddErrorMessage(
                        "Wheelbase - Didn't get response after sending last LED packet. Return buffer was null");
                    return false;
                }
                
                var commResult = (CommunicationResult) returnBuffer[0];
                var returnCommand = (WheelbaseUsbCommand) returnBuffer[2];
                if (commResult == CommunicationResult.Success && returnCommand == WheelbaseUsbCommand.reply_status)
                {
                    var packetData = returnBuffer.Deserialize<WheelbaseStatusReplyPacket>();
                    _wheelbase.ParseStatusReplyPacket((packetData, DateTime.Now));    
                    return true;
                }
                ErrorInformer.AddErrorMessage($"Wheelbase - Didn't get response after sending last LED packet. Com result: {commResult}");
                return false;
            }
            if (DAO.SendDataNoRead(outData)) return true;
            
            ErrorInformer.AddErrorMessage("Wheelbase - Failed to send LED sequence");
            return false;
        }

        /// <summary>
        /// Resets LED pacing for a new frame target. The history gets (int)(1000 / target) entries
        /// of 13 ms (60 for 16.66), the budget becomes (long)(target * 0.9) (14 for 16.66), and the
        /// transmit buffer is rebuilt from the wheelbase's current LEDs.
        /// </summary>
        public void SetFrameTimeTargetAndBufferSize(float frameTimeTarget)
        {
            _frameTimeTarget = frameTimeTarget;
            _previousTransmissionTimes = Enumerable.Repeat(13L, (int) (1000 / _frameTimeTarget)).ToArray();
            _previousTransmissionTimesAverage = 0;
            _transmissionTimeDifference = 0;
            _previousTransmissionTimesIndex = 0;
            _ledTransmissionTimeLast = 0;
            _safeTotalTransmissionTime = (long) (frameTimeTarget * 0.9f);
            _colorBufferForTransmit = new LedColorBuffer(_wheelbase?.Leds);
        }
        
        /// <summary>
        /// Sends one LED frame at a steady rate. It averages recent frame durations, treats how far
        /// the last frame ran past that average as extra delay, and sleeps for whatever is left of
        /// the frame target. It then copies the mediator's buffer into the wheelbase LEDs and sends
        /// them.
        /// </summary>
        private void SendLedLightSequenceByStrip(bool use16BitColors = false)
        {
            if (!_stopwatchLeds.IsRunning) _stopwatchLeds.Start();
            
            _previousTransmissionTimesAverage = _previousTransmissionTimes.Average();
            // Example: an average of 13 and a last frame of 16 give a difference of 3; a last
            // frame below the average gives 0.
            _transmissionTimeDifference =
                Math.Clamp(_ledTransmissionTimeLast - _previousTransmissionTimesAverage, 0, double.MaxValue);
            // If difference is larger than 50% and the buffer doesn't have free indexes to add to, use the previous value
            if (_previousTransmissionTimes[_previousTransmissionTimesIndex] == 0 ||
                _transmissionTimeDifference < _previousTransmissionTimesAverage * 1.5f)
            {
                // With an average of 13, a last frame of 40 ms gives a difference of 27, which is
                // not below 19.5, so it stays out of the history unless the current slot holds 0;
                // the index wraps to 0 at the end of the array.
                _previousTransmissionTimes[_previousTransmissionTimesIndex] = _ledTransmissionTimeLast;
                _previousTransmissionTimesIndex++;
                if (_previousTransmissionTimesIndex >= _previousTransmissionTimes.Length)
                    _previousTransmissionTimesIndex = 0;
            }

            // Time since the previous frame started, plus the overrun estimate.
            var totalDelay = _stopwatchLeds.ElapsedMilliseconds + _transmissionTimeDifference;
            
            if (totalDelay < _frameTimeTarget)
            {
                // Example: target 16.66, 10 ms elapsed and no overrun give 6.66, truncated to a 6
                // ms sleep.
                var sleepTime = (long) Math.Clamp(_frameTimeTarget - totalDelay, 0, _frameTimeTarget);
                if (sleepTime > 0) Thread.Sleep((int) sleepTime);
            }

            // Restarted after the sleep, so _ledTransmissionTimeLast measures only the copy and
            // send work, not the wait.
            _stopwatchLeds.Restart();

            var rawBuffer = LedMediatorWheelbase.GetBufferForTransmission();
            _colorBufferForTransmit.CopyColorsFromBuffer(rawBuffer);
            // isBeingTransmitted is cleared as soon as the copy is made, before any packet is
            // sent.
            rawBuffer.isBeingTransmitted = false;
            _colorsCompensated.Clear();
            
            var buffer = _colorBufferForTransmit.GetBuffer();
            for (var i = 0; i < buffer.Count; i++)
            {
                var simDeviceLed = buffer[i];
                // LEDs are written back to the wheelbase by position, so the buffer cannot hold
                // more entries than _wheelbase.Leds.
                _wheelbase.Leds[i] = simDeviceLed;
                _colorsCompensated.Add(simDeviceLed.Color.GetLEDColor());
            }
            
            SendLedSequence(_colorsCompensated, use16BitColors);
            _ledTransmissionTimeLast = _stopwatchLeds.ElapsedMilliseconds;
            
            // Testing Framerate
            if (timeLastSecondStart == default(DateTime))
                timeLastSecondStart = DateTime.Now;
            // Frames are counted only while logFps is set, but timeLastSecondStart is set on the
            // first frame either way.
            if (logFps)
            {
                _countThisSec++;
                if ((DateTime.Now - timeLastSecondStart).TotalSeconds < 1) return;
                ErrorInformer.AddMessage($"Wheelbase LED FPS: {_countThisSec}");
                timeLastSecondStart = DateTime.Now;
                _countThisSec = 0;
            }
        }

        /// <summary>
        /// Queues GetSmpRegisters for the register list, under the GetSmpRegister key when the
        /// replacement queue is requested.
        /// </summary>
        public void GetSmpRegistersWithAction(List<int> registersToReadList, bool useReplacementQueue = false)
        {
            if (useReplacementQueue)
            {
                DAO?.AddToUniqueReplacementQueue(UniqueReplacementQueueCommand.GetSmpRegister,
                    () => GetSmpRegisters(registersToReadList));
            }
            else
            {
                DAO?.AddToQueue(() => GetSmpRegisters(registersToReadList));
            }
        }

        /// <summary>
        /// Requests the listed registers, then polls with command 152 up to five times, 5 ms apart.
        /// Polling stops at a reply whose byte 0 is 2, whose command byte is 153 and whose
        /// addresses match the request in order. Returns null when the request send fails or the
        /// last reply fails the byte checks; otherwise returns the last deserialized packet.
        /// </summary>
        private unsafe WheelbaseSetSettingsDataPacket? ReadWheelbaseSetSettingsDataPacket(List<int> registersToReadList)
        {
            var data = CreateWheelbaseSetSettingsDataPacket(registersToReadList);
            if (!DAO.SendDataNoRead(data.Serialize(bufferSize)))
            {
                ErrorInformer.AddErrorWithTrace("WheelbaseCommunicationService.GetSMPRegisters - Sending start_read_drive_params command failed");
                return null;
            }

            var packet = new WheelbaseCommandPacket
            {
                reportID = (byte) WheelbaseReportIDs.outgoing,
                command = 152
            };

            var receivedHidData = new byte[bufferSize + 1];
            for (var i = 0; i < 5; i++)
            {
                Thread.Sleep(5);
                receivedHidData = DAO.SendDataWithReturn(packet.Serialize(bufferSize), WheelbaseReportIDs.wheelbase_smp_read, 5u);
                data = receivedHidData.Deserialize<WheelbaseSetSettingsDataPacket>(1);
                // Addresses are compared on every poll, and the result only decides whether
                // polling stops early.
                var validRegisters = ValidateReturnedSmpRegisters(registersToReadList, &data.addrs.FixedElementField);
                
                if (receivedHidData[0]==2 && receivedHidData[2] == 153 && validRegisters)
                {
                    break;
                }
            }
            
            if (receivedHidData[0]!=2 || receivedHidData[2] != 153)
            {
                ErrorInformer.AddErrorWithTrace($"WheelbaseCommunicationService.GetSMPRegisters - Get SMP Registers command failed during read of parameters\nExpected {153} but got {receivedHidData[2]}");
                return null;
            }

            return data;
        }

        /// <summary>
        /// Returns true when each requested register equals the received address at the same
        /// position, and true for an empty list; only as many received entries are read as the list
        /// holds.
        /// </summary>
        private unsafe bool ValidateReturnedSmpRegisters(List<int> registersToReadList,
            ushort* receivedRegisters)
        {
            return !registersToReadList
                .Where((t, i) => t != receivedRegisters[i])
                .Any();
        }
        
        /// <summary>
        /// Same queue choice as the other wrappers, under the GetConnectedDevices key.
        /// </summary>
        public void GetConnectedCanDevicesWithAction(bool useReplacementQueue = false)
        {
            void Action()
            {
                GetConnectedCanDevices();
            }
            
            if (useReplacementQueue)
            {
                DAO.AddToUniqueReplacementQueue(UniqueReplacementQueueCommand.GetConnectedDevices, Action);
            }
            else
            {
                DAO?.AddToQueue(Action);
            }
        }
        
        // To be used when LoadInputsFromPeripherals is not running
        public void GetConnectedCanDevicesSynchronously()
        {
            GetConnectedCanDevices();
        }

        /// <summary>
        /// Requests all CAN devices and copies seven CanDeviceInfoShort records from the reply
        /// payload. Then, under the wheelbase's holder lock, it rebuilds CanPidVidHolders to list
        /// one holder per reported nonzero pid, in reply order. Any failed check before the copy
        /// returns early and leaves canDeviceInfos and the holder list unchanged.
        /// </summary>
        private unsafe void GetConnectedCanDevices()
        {
            var packet = new WheelbaseCanCommandPacket
            {
                reportID = WheelbaseReportIDs.outgoing, 
                command = WheelbaseUsbCommand.can_device_comm,
                canCommand = WheelbaseCanCommand.CAN_HID_CMD_GET_ALL_DEV
            };
            packet.payload.FixedElementField = 0;
            var data = DAO.SendDataWithReturn(packet.Serialize(bufferSize),
                FuncUtil.CreateUsbValidationFunc(getCanDeviceInfosValidationArr), 5u, 100);
            
            if (data == null) return;
            if (data[0] != 2) return;
            
            var reply = data.Deserialize<WheelbaseCanCommandPacket>();
            if (reply.command != WheelbaseUsbCommand.can_device_comm_reply) return;
            if (reply.canCommand != WheelbaseCanCommand.CAN_HID_CMD_GET_ALL_DEV) return;
            
            // Reads the start of the fixed payload as seven records, so the payload must be at
            // least seven records long.
            var span = new Span<CanDeviceInfoShort>((CanDeviceInfoShort*)(&reply.payload.FixedElementField), canDeviceCount);
            span.CopyTo(canDeviceInfos);

            lock (_wheelbase.CanPidVidHoldersLock)
            {
                for (var index = 0; index < canDeviceInfos.Length; index++)
                {
                    var canDeviceInfo = canDeviceInfos[index];
                    // A pid of 0 marks an empty slot; a pid that is already held keeps its
                    // existing holder.
                    if (canDeviceInfo.pid == 0 || _wheelbase.CanPidVidHolders.Any(holder => holder.Pid == canDeviceInfo.pid))
                        continue;
                    // New holders get Vid 9267 before SetData fills in the rest from the record.
                    var temp = new CanPidVidHolder {Vid = 9267};
                    temp.SetData(canDeviceInfo);
                    if (index < _wheelbase.CanPidVidHolders.Count)
                        _wheelbase.CanPidVidHolders.Insert(index, temp);
                    else
                        _wheelbase.CanPidVidHolders.Add(temp);
                }
                
                // Example: holders [A, B] and reply pids [B, C, 0, ...]. C is inserted at index 1,
                // giving [A, C, B]; the map takes all three, and the list is rebuilt as [B, C],
                // leaving out A because it is no longer reported.
                foreach (var canPidVidHolder in _wheelbase.CanPidVidHolders)
                    dictCanPidVidHolders.Add(canPidVidHolder.Pid, canPidVidHolder);
                _wheelbase.CanPidVidHolders.Clear();
                foreach (var deviceInfo in canDeviceInfos)
                {
                    if (deviceInfo.pid != 0 && dictCanPidVidHolders.TryGetValue(deviceInfo.pid, out var holder))
                        _wheelbase.CanPidVidHolders.Add(holder);
                }

                // Emptied so the next call starts with an empty map.
                dictCanPidVidHolders.Clear();
            }
        }

        /// <summary>
        /// Drops the communicator and wheelbase references; the wrappers that use DAO?. then queue
        /// nothing.
        /// </summary>
        public void Dispose()
        {
            DAO = null;
            _wheelbase = null;
            GC.SuppressFinalize(this);
        }
    }
}
