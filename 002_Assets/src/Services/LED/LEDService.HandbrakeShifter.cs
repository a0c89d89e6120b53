/*
 * Copies the LED colors rendered for the handbrake or the shifter into device.Leds, then sends
 * them to the device over USB packet by packet, passing each color through GetLEDColor first. The
 * mediator is chosen by deviceType: Handbrake uses the handbrake mediator, and any other type uses
 * the shifter one. When a buffer is present, its isBeingTransmitted flag is cleared at the end.
 */
using System;
using System.Collections.Generic;
using Mediators.LedRendering;
using Race_Hub_Scripts.MelteNo;
using Race_Hub_Scripts.MelteNo.DataObjects.DeviceLeds;
using Race_Hub_Scripts.MelteNo.Devices.SteeringWheel;
using Race_Hub_Scripts.Utils;

namespace Race_Hub_Scripts.Services.LED
{
    public partial class LEDService
    {
        //The colors the handbrake's or the shifter's LED mediator rendered: the LED header, then one color struct a LED,
        //as many LEDs a packet as the payload holds
        private void SetColorOnHandbrakeShifter()
        {
            LedColorBuffer buffer = deviceType == SimDeviceType.Handbrake
                ? LedMediatorHandbrake.GetBufferForTransmission()
                : LedMediatorShifter.GetBufferForTransmission();
            if (buffer == null)
                return;

            List<SimDeviceLed> leds = buffer.GetBuffer();
            // Only as many LEDs as both lists hold are copied and sent.
            int totalLeds = Math.Min(leds.Count, device.Leds.Count);
            for (int i = 0; i < totalLeds; i++)
                device.Leds[i] = leds[i];

            int currentIndex = 0;
            while (currentIndex < totalLeds)
            {
                // With 30 LEDs and ledsPerPacket 12, the packets carry 12, 12 and 6 colors.
                int ledsInPacket = Math.Min(ledsPerPacket, totalLeds - currentIndex);
                var colors = new COLOR_LED_STRUCT_NO_INTENSITY_TYPE[ledsInPacket];
                for (int i = 0; i < ledsInPacket; i++)
                    colors[i].SetColor(UtilsGeneric.ColorUnityColorToLEDConversionUtil.GetLEDColor(device.Leds[currentIndex + i].Color));

                var data = new List<byte> { 0x02, 0x14 };
                data.AddRange(StructUtil.Serialize(colors));
                if (!deviceUsbCommunicator.SendDataNoRead(data.ToArray()))
                {
                    ErrorInformer.AddMessageWithTrace($"{deviceType} LED colors were not set successfully - breaking..", Environment.StackTrace);
                    // A failed send skips the remaining packets, but break only leaves the loop,
                    // so the flag below is still cleared.
                    break;
                }

                currentIndex += ledsInPacket;
            }

            buffer.isBeingTransmitted = false;
        }
    }
}
