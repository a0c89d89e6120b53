/*
 * Holds one device kind's bootloader-mode ids, its firmware identifier enums, its firmware start
 * address and the path strings that mark it incompatible. The fields are readonly, but the array
 * and lists they point to can still change. Copy therefore uses DeepCopier to return a clone that
 * shares none of them.
 */
using System;
using System.Collections.Generic;
using DeepCopy;
using Race_Hub_Scripts.MelteNo.DataObjects;

namespace Race_Hub_Scripts.MelteNo.Manager
{
    public record BootloaderDeviceInfo
    {
        public BootloaderDeviceInfo(DataObjects.PidVidHolder[] ids, List<Enum> identifiers, ulong addressFirmwareStart, List<string> incompatiblePathIdentifierStrings)
        {
            BootloaderIds = ids;
            Identifiers = identifiers;
            AddressFirmwareStart = addressFirmwareStart;
            IncompatiblePathIdentifierStrings = incompatiblePathIdentifierStrings;
        }
        
        public BootloaderDeviceInfo Copy()
        {
            return DeepCopier.Copy(this);
        }
        
        public readonly PidVidHolder[] BootloaderIds;
        public readonly List<Enum> Identifiers;
        public readonly ulong AddressFirmwareStart;
        public readonly List<string> IncompatiblePathIdentifierStrings;
    }
}
