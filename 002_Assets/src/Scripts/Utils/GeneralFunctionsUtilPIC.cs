/*
 * Builds byte command packages for a device. Each package starts with generalPrefix, then a
 * command code, then any arguments. The public methods only choose the bytes and pass them to
 * CreateCommandPackage, which copies them into a new array; nothing is sent from here.
 */
namespace Race_Hub_Scripts.Utils
{
    public static class GeneralFunctionsUtilPIC
    {
        /// <summary>
        /// Prefix and command codes share one byte space. firmwareVersion has the same value as
        /// generalPrefix, so GetFirmwareVersion yields {2, 2}.
        /// </summary>
        private const byte generalPrefix = 2;
        private const byte firmwareVersion = 2;
        private const byte reboot = 3;
        private const byte saveCurrentValues = 6;
        private const byte getPeripheralAttachmentState = 66;
        private const byte setDefaults = 102;
        private const byte getDefaults = 103;
        private const byte getChipSerial = 105;
        private const byte setProductSerial = 112;

        private static byte[] CreateCommandPackage(params byte[] commands)
        {
            // Returns null for no bytes. Each public method passes at least two bytes, so only
            // SetProductSerial can return null, and only when its input has the wrong length.
            if (commands == null || commands.Length == 0) return null;
            var package = new byte[commands.Length];

            for (int i = 0; i < commands.Length; i++)
            {
                package[i] = commands[i];
            }

            return package;
        }
        
        public static byte[] GetFirmwareVersion()
        {
            return CreateCommandPackage(
                generalPrefix,
                firmwareVersion
            );
        }

        public static byte[] RebootDevice()
        {
            return CreateCommandPackage(
                generalPrefix,
                reboot
            );
        }
        
        public static byte[] GetPeripheralAttatchmentStateDataPacakge()
        {
            return CreateCommandPackage(
                generalPrefix,
                getPeripheralAttachmentState
            );
        }

        public static byte[] SaveAllSettingsDataPackage()
        {
            return CreateCommandPackage(
                generalPrefix,
                saveCurrentValues
            );
        }
        
        public static byte[] SetFactoryDefaults(byte deviceDefaultType)
        {
            // The third byte is passed through from the caller unchanged.
            return CreateCommandPackage(
                generalPrefix,
                setDefaults,
                deviceDefaultType
            );
        }

        public static byte[] GetFactoryDefaults()
        {
            return CreateCommandPackage(
                generalPrefix, 
                getDefaults
            );
        }

        public static byte[] GetChipSerial() {
            return CreateCommandPackage(
                generalPrefix,
                getChipSerial
            );
        }

        public static byte[] SetProductSerial(byte[] values) {
            // Exactly 10 serial bytes are required; any other length returns null, and a null
            // array throws. A valid call yields 13 bytes: the prefix, setProductSerial,
            // sub-command 1, then the 10 values.
            if (values.Length != 10) return null;
            return CreateCommandPackage(
                generalPrefix,
                setProductSerial, 1,
                values[0], values[1], values[2], values[3], values[4], 
                values[5], values[6], values[7], values[8], values[9]);
        }

        /// <summary>
        /// Uses the same setProductSerial code as SetProductSerial, but with sub-command 2 and no
        /// values, giving a 3-byte package.
        /// </summary>
        public static byte[] GetProductSerial() {
            return CreateCommandPackage(
                generalPrefix,
                setProductSerial, 2
            );
        }
    }
}
