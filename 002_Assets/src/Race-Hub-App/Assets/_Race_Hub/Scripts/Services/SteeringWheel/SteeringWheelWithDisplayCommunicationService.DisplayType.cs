/*
 * Writes a display type to the wheel and records it on the wheel's display only after the device
 * confirms; on failure it logs an error and keeps the old recorded type.
 */
using Race_Hub_Scripts.MelteNo.Devices.Display;
using Race_Hub_Scripts.MelteNo.Devices.SteeringWheel;

namespace Race_Hub_Scripts.Services.SteeringWheel
{
    /// <summary>
    /// Write of the display type of a wheel's display (group 102, beside the factory mode read of group 103).
    /// </summary>
    public partial class SteeringWheelWithDisplayCommunicationService
    {
        private unsafe void SetDisplayType(DisplayTypeType displayType)
        {
            USB_COMMAND_HEADER_TYPE collection = new USB_COMMAND_HEADER_TYPE
            {
                UsbCollection = 0x02,
                UsbGroupCommand = 102
            };
            // The enum value goes into the first data byte as the payload.
            collection.Data[0] = (byte)displayType;

            var buffer = StructUtil.Serialize(collection, deviceUsbCommunicator.UBufferSize);

            var bRecvBuffer = deviceUsbCommunicator.SendDataWithReturn(buffer, uint.MaxValue, 5, 100);

            // A missing reply, or one whose first byte is not the collection 0x02 that was sent,
            // counts as failure.
            if (bRecvBuffer == null || bRecvBuffer[0] != 0x02)
            {
                ErrorInformer.AddErrorMessage("SetDisplayType - Could not set the display type of " +
                                              _steeringWheel.GetDeviceName());
                return;
            }

            _steeringWheel.WheelDisplay.DisplayType = displayType;
        }
    }
}
