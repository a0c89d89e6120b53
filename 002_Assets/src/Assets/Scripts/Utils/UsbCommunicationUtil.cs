using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.Services.DeviceCommunication;
using Race_Hub_Scripts.MelteNo.Devices;
using RaceHub.ScriptsBackend.Services.DeviceCommunication.DataObjects;

namespace Race_Hub_Scripts.Utils
{
    /// <summary>
    /// Helpers that check a device reply and, unless errors are suppressed, report a failure
    /// through ErrorInformer. ValidateReturnBuffer returns true when the reply is valid, but
    /// IsReturnInvalid returns true when it is not.
    /// </summary>
    public static class UsbCommunicationUtil
    {
        /// <summary>
        ///     Checks a Read result if it's valid or not. Shows an error message if not and suppressErrors is not set to true.
        ///     For most devices they will send the byte array where the first byte is the CommunicationResult and the second byte
        ///     the requested command that returns information.
        /// </summary>
        /// <param name="returnBuffer">The return from Read</param>
        /// <param name="device">The device that returned the data</param>
        /// <param name="suppressErrors">Whether to suppress the error messages</param>
        /// <param name="expectedReturnCommands">The commands the device should reply with</param>
        /// <returns>If it was valid or not</returns>
        public static bool ValidateReturnBuffer(byte[] returnBuffer, RenroTorDevice device, bool suppressErrors, params Enum[] expectedReturnCommands)
        {
            if (returnBuffer == null)
            {
                if (suppressErrors)
                {
                    return false;
                }

                // Frame 1 is the method that called this one, so its name shows in the message.
                // Adding a wrapper between them would change the name reported.
                string name = new StackTrace().GetFrame(1).GetMethod().Name;
                ErrorInformer.AddErrorWithTrace(device?.GetDeviceName() + " | Didn't get return message for " + name);
                return false;
            }

            // Any first byte other than 2 is a failure and is cast to CommunicationResult for the
            // message. An empty buffer throws here.
            if (returnBuffer[0] != 2)
            {
                if (suppressErrors)
                {
                    return false;
                }

                string name = new StackTrace().GetFrame(1).GetMethod().Name;
                ErrorInformer.AddErrorMessage(device?.GetDeviceName() + $" | Error with response during {name}: {(CommunicationResult) returnBuffer[0]}");
                return false;
            }

            // Convert.ToByte throws OverflowException for an enum value outside 0 to 255.
            byte[] expectedReturnCommandsBytes = expectedReturnCommands.Select(Convert.ToByte).ToArray();

            // Bytes 1 to n must match the expected commands in the same order. A buffer shorter
            // than 1 + n throws instead of returning false. With no expected commands, this check
            // is skipped.
            if (expectedReturnCommandsBytes.Length != 0 && !returnBuffer[1..(1 + expectedReturnCommands.Length)]
                                                            .SequenceEqual(expectedReturnCommandsBytes))
            {
                if (suppressErrors)
                {
                    return false;
                }

                string name = new StackTrace().GetFrame(1).GetMethod().Name;
                string stringFromEnums = EnumUtil.GetStringFromEnums(expectedReturnCommands);
                // If no text comes from the enums, the byte the device actually returned is shown
                // instead.
                if (stringFromEnums == string.Empty)
                {
                    stringFromEnums = returnBuffer[1].ToString();
                }

                ErrorInformer.AddErrorMessage(device?.GetDeviceName() + $" | Returned packet didn't have the correct command for {name}: {stringFromEnums}");
                return false;
            }

            return true;
        }

        /// <summary>
        ///     Checks a Read result if it's valid or not. Shows an error message if not and suppressErrors is not set to true.
        ///     Validates the UsbCommunicationResult or checks the first byte of the returned array to see if it was a Success or
        ///     not.
        /// </summary>
        /// <param name="comResult">The result from the Read or ReadWith... method</param>
        /// <param name="device">The device that returned the data</param>
        /// <param name="suppressErrors">Whether to suppress the error messages</param>
        /// <returns>If it was valid or not</returns>
        public static bool IsReturnInvalid(UsbCommunicationResult comResult, RenroTorDevice device, bool suppressErrors)
        {
            // The explicit bool conversion of the result decides success. A true value means the
            // reply is not invalid.
            if ((bool) comResult)
            {
                return false;
            }

            if (suppressErrors)
            {
                return true;
            }

            // When called from the overload below, frame 1 is that overload, so its name is
            // logged.
            string name = new StackTrace().GetFrame(1)?.GetMethod()?.Name;
            ErrorInformer.AddErrorMessage(device?.GetDeviceName() + $" | Error with communication during {name}: {comResult.CommunicationResult}");
            return true;
        }

        /// <summary>
        ///     Checks a Read result if it's valid or not. Shows an error message if not and suppressErrors is not set to true.
        ///     Validates the UsbCommunicationResult or checks the first byte of the returned array to see if it was a Success or
        ///     not.
        ///     For most devices they will send the resulting byte array where the first byte is the CommunicationResult and the
        ///     second byte the requested command that should be executed.
        /// </summary>
        /// <param name="comResult">The result from the Read or ReadWith... method</param>
        /// <param name="device">The device that returned the data</param>
        /// <param name="suppressErrors">Whether to suppress the error messages</param>
        /// <param name="expectedReturnCommands">The commands the device should reply with</param>
        /// <returns>If it was valid or not</returns>
        public static bool IsReturnInvalid(UsbCommunicationResult comResult, RenroTorDevice device, bool suppressErrors, params Enum[] expectedReturnCommands)
        {
            if (IsReturnInvalid(comResult, device, suppressErrors))
            {
                return true;
            }

            // Data is sliced with no null check, so a successful result must carry enough bytes
            // whenever commands are expected.
            if (!ValidateExpectedReturnCommands(comResult.Data, device, suppressErrors, expectedReturnCommands))
            {
                return true;
            }

            return !comResult;
        }

        /// <summary>
        /// Returns true when the reply matches, which is the opposite of IsReturnInvalid.
        /// </summary>
        private static bool ValidateExpectedReturnCommands(byte[] returnBuffer, RenroTorDevice device, bool suppressErrors, params Enum[] expectedReturnCommands)
        {
            byte[] expectedReturnCommandsBytes = expectedReturnCommands.Select(Convert.ToByte).ToArray();

            if (expectedReturnCommandsBytes.Length != 0 && !returnBuffer[1..(1 + expectedReturnCommands.Length)]
                                                                        .SequenceEqual(expectedReturnCommandsBytes))
            {
                if (suppressErrors)
                {
                    return false;
                }

                // Frame 1 here is the IsReturnInvalid overload, not its caller.
                string name = new StackTrace().GetFrame(1)?.GetMethod()?.Name;
                string stringFromEnums = EnumUtil.GetStringFromEnums(expectedReturnCommands);
                if (stringFromEnums == string.Empty)
                {
                    stringFromEnums = returnBuffer[1].ToString();
                }

                ErrorInformer.AddErrorMessage(device?.GetDeviceName() + $" | Returned packet didn't have the correct command for {name}: {stringFromEnums}");
                return false;
            }

            return true;
        }
    }
}
