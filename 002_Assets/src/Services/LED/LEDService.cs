/*
 * Drives the device LEDs by wrapping work in actions that are handed to a
 * DeviceUsbCommunicatorAsync through AddToQueue or SendAllLeds. Pedals get a single RGB color,
 * which can be set and read back. The per-LED path copies a prepared buffer from LedMediatorPedals
 * into device.Leds and then sends those colors in chunks of 64-byte packets. The chunk size
 * ledsPerPacket is fixed in the constructor and is shared by every packet that
 * SetArgbColorsSequential builds.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using Mediators.LedRendering;
using Race_Hub_Scripts.MelteNo.Devices.Pedals;
using UnityEngine;
using TMPro;
using Race_Hub_Scripts.Services.Helpers;
using Race_Hub_Scripts.Utils;
using Race_Hub_Scripts.Services.Analog;
using System.Drawing.Imaging;
using Humanizer.Bytes;
using MyBox;
using Race_Hub_Scripts.MelteNo;
using Race_Hub_Scripts.MelteNo.Devices.SteeringWheel;
using Race_Hub_Scripts.MelteNo.DataObjects.DeviceLeds;
using Race_Hub_Scripts.MelteNo.Devices.Wheel;
using Color = System.Drawing.Color;

namespace Race_Hub_Scripts.Services.LED
{
    public partial class LEDService
    {
        private readonly Race_Hub_Scripts.Services.DeviceCommunication.DeviceUsbCommunicatorAsync deviceUsbCommunicator;
        private readonly Race_Hub_Scripts.MelteNo.Devices.RenroTorDevice device;
        private Race_Hub_Scripts.MelteNo.SimDeviceType deviceType;

        private const int LedHeaderSize = 2;
        /// <summary>
        /// The default of 19 fills a packet to 5 + 19 * 3 = 62 bytes, which fits the 64-byte buffer
        /// in SetArgbColorsSequential.
        /// </summary>
        private readonly int ledsPerPacket = 19;

        public LEDService(Race_Hub_Scripts.Services.DeviceCommunication.DeviceUsbCommunicatorAsync deviceUsbCommunicator, Race_Hub_Scripts.MelteNo.Devices.RenroTorDevice device)
        {
            this.deviceUsbCommunicator = deviceUsbCommunicator;
            this.device = device;
            this.deviceType = device.GetSupportedDeviceType();

            if (device.UsbConnectionType == SimDeviceUsbConnectionType.HiCan)
            {
                int structSize = Marshal.SizeOf<COLOR_LED_STRUCT_NO_INTENSITY_TYPE>();
                int dataLength = deviceUsbCommunicator.PayloadSize - LedHeaderSize;
                // For HiCan the chunk size comes from the payload: for example, a 64-byte payload
                // and a 3-byte struct give (64 - 2) / 3 = 20 LEDs, with integer division dropping
                // any remainder.
                ledsPerPacket = dataLength / structSize;
            }
        }

        public void SetRGB(Color color, bool compensateColor = true, bool onlySaveRGB = false)
        {
            deviceUsbCommunicator.AddToQueue(() =>
            {
                // A pedal whose layout has no LEDs sends nothing and keeps its stored RGB.
                if (deviceType == SimDeviceType.Pedal && ((RenroTorPedal)device).ActualMechLayout.LedLayout == PedalLedLayoutType.LedLayoutNone) return;

                // Converts the color to a Unity color, maps it through GetLEDColor and converts it
                // back, so the color that is sent and stored is the compensated one.
                if (compensateColor)
                {
                    var unityColor = ConverterUtil.ConvertSystemColorToUnityColor(color);
                    unityColor = UtilsGeneric.ColorUnityColorToLEDConversionUtil.GetLEDColor(unityColor);
                    color = ConverterUtil.ConvertUnityColorToSystemColor(unityColor);
                }

                if (deviceType == SimDeviceType.Pedal)
                {
                    // Only pedals get a package sent and their RGB property updated. The
                    // onlySaveRGB flag is passed to the package as byte 1 or 0.
                    var data = LEDUtilPIC.CreateSetRGBDataPackage(color, onlySaveRGB ? (byte) 1 : (byte) 0);
                    var result = deviceUsbCommunicator.SendDataWithReturn(data);

                    if (deviceType == SimDeviceType.Pedal)
                    {
                        ((RenroTorPedal)device).RGB = color;
                    }
                }
            });
        }

        public void GetRGB()
        {
            deviceUsbCommunicator.AddToQueue(() =>
            {
                if (deviceType == SimDeviceType.Pedal && ((RenroTorPedal)device).ActualMechLayout.LedLayout == PedalLedLayoutType.LedLayoutNone) return;

                var data = LEDUtilPIC.CreateGetRGBBrightnessDataPackage();
                var result = deviceUsbCommunicator.SendDataWithReturn(data);
                // Reads red, green and blue from reply bytes 2, 3 and 4, skipping the first two
                // bytes.
                var color = Color.FromArgb(result[2], result[3], result[4]);

                device.RGB = color;
            });
        }

        /// <summary>
        /// Excecutes an action, whose purpose is to set the color of the LEDs.
        /// This method is used to improve latency - Do not use if latency is not a concern.
        /// </summary>
        /// <param name="useReplacementQueue"></param>
        public void SetAllLedsWithAction(bool useReplacementQueue = true)
        {
            Action action = () =>
            {
                if (deviceType == SimDeviceType.Pedal)
                {
                    SetArgbColorsSequential();
                }
                else
                {
                    SetColorOnHandbrakeShifter();
                }
            };

            if (useReplacementQueue)
            {
                deviceUsbCommunicator.SendAllLeds(action);
            }
            else
            {
                deviceUsbCommunicator.AddToQueue(action);
            }
        }

        private void SetArgbColorsSequential()
        {
            int totalLeds = device.Leds.Count;
            int currentIndex = 0;

            byte[] data = new byte[64];
            data[0] = 0x02; // Header byte 1
            data[1] = 0x14; // Header byte 2

            // The LEDs from the mediator buffer are copied by index into device.Leds, so the
            // buffer must not hold more entries than the device list.
            var prereserveInLedBuffer = LedMediatorPedals.GetBufferForTransmission();
            var leds = prereserveInLedBuffer.GetBuffer();

            for (int i = 0; i < leds.Count; i++)
            {
                var led = leds[i];
                device.Leds[i] = led;
            }

            // Splits the LEDs into chunks of ledsPerPacket. For example, 45 LEDs with 19 per
            // packet give packets of 19 LEDs at index 0, 19 at index 19 and 7 at index 38.
            while (currentIndex < totalLeds)
            {
                int ledsToSend = totalLeds - currentIndex;
                int ledsInPacket = ledsToSend >= ledsPerPacket ? ledsPerPacket : ledsToSend;
                // The start index goes into data[3] and data[4] as a big-endian 16-bit value. The
                // count in data[2] must fit in one byte.
                data[2] = (byte)(ledsInPacket & 0xFF); // Number of LEDs to set. The hardware will not split the leds, if n+x > maxLeds, but instead through an error.
                data[3] = (byte)(currentIndex >> 8);
                data[4] = (byte)(currentIndex & 0xFF);

                // performance heavy - could be rectified by simply using unity's color object.
                for (int i = 0; i < ledsInPacket; i++)
                {
                    // LED i of this chunk takes bytes 5 + 3i to 7 + 3i in R, G, B order, after the
                    // same GetLEDColor compensation that SetRGB uses.
                    var color = ConverterUtil.ConvertUnityColorToSystemColor(UtilsGeneric.ColorUnityColorToLEDConversionUtil.GetLEDColor(device.Leds[i + currentIndex].Color));
                    data[5 + (i * 3)] = color.R;
                    data[6 + (i * 3)] = color.G;
                    data[7 + (i * 3)] = color.B;
                }

                // Send data - stop on failure

                if (!deviceUsbCommunicator.SendDataNoRead(data))
                {
                    ErrorInformer.AddMessageWithTrace("Pedal LED colors were not set successfully - breaking..", Environment.StackTrace);
                    // The isBeingTransmitted flag of the reserved buffer is cleared on both the
                    // failure path and the normal path, so the buffer is released either way.
                    prereserveInLedBuffer.isBeingTransmitted = false;
                    break;
                }

                currentIndex += ledsInPacket;
            }

            prereserveInLedBuffer.isBeingTransmitted = false;
        }
    }
}
