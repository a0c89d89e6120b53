/*
 * Builds up to seven LED colour commands for a wheelbase. WheelbaseLedLightDataContainer collects,
 * for each slot, a 32-bit LED mask, a 6-bit strip mask and a colour. GetLedLightDataArray packs
 * these into WheelbaseLedLightData values, and the struct container copies the seven results into
 * fixed fields so the whole block has one sequential, unpadded layout.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using Race_Hub_Scripts.Services;

namespace Race_Hub_Scripts.MelteNo.Devices.Wheelbase
{
    /// <summary>
    /// With Pack = 1, each WheelbaseLedLightData takes 8 bytes (a 4-byte uint plus four bytes), so
    /// the seven fields take 56 bytes in order.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct WheelbaseLedLightDataStructContainer
    {
        public WheelbaseLedLightData LedLightData0;
        public WheelbaseLedLightData LedLightData1;
        public WheelbaseLedLightData LedLightData2;
        public WheelbaseLedLightData LedLightData3;
        public WheelbaseLedLightData LedLightData4;
        public WheelbaseLedLightData LedLightData5;
        public WheelbaseLedLightData LedLightData6;

        public WheelbaseLedLightDataStructContainer(WheelbaseLedLightDataContainer container)
        {
            // GetLedLightDataArray always returns seven entries, so indexes 0 to 6 are filled.
            var wheelbaseLedLightDatas = container.GetLedLightDataArray();
            LedLightData0 = wheelbaseLedLightDatas[0];
            LedLightData1 = wheelbaseLedLightDatas[1];
            LedLightData2 = wheelbaseLedLightDatas[2];
            LedLightData3 = wheelbaseLedLightDatas[3];
            LedLightData4 = wheelbaseLedLightDatas[4];
            LedLightData5 = wheelbaseLedLightDatas[5];
            LedLightData6 = wheelbaseLedLightDatas[6];
        }
    }

    public class WheelbaseLedLightDataContainer
    {
        /// <summary>
        /// GetLedLightDataArray returns this array by reference and rewrites it on each call.
        /// </summary>
        private WheelbaseLedLightData[] LedLightDataArr = new WheelbaseLedLightData[7];

        private BitArray[] ledSelections = new BitArray[7];
        private BitArray[] ledStripSelections = new BitArray[7];

        private Color[] colors = new Color[7];

        public WheelbaseLedLightDataContainer()
        {
            for (int i = 0; i < 7; i++)
            {
                ledSelections[i] = new BitArray(32, false);
                // Each slot has six strip bits, one per strip index from 0 to 5, and 32 LED bits.
                ledStripSelections[i] = new BitArray(6, false);
            }
        }

        public void SelectLed(int structIndex, int LedIndex, int stripIndex)
        {
            if (structIndex >= LedLightDataArr.Length)
            {
                ErrorInformer.AddErrorWithTrace("Incorrect struct index for Led light data");
                return;
            }
            // Selections only accumulate, because no method clears a bit. Only a structIndex of 7
            // or more is reported and skipped; a negative structIndex, an LedIndex outside 0 to 31
            // or a stripIndex outside 0 to 5 throws from the array or BitArray indexer.
            ledSelections[structIndex][LedIndex] = true;
            ledStripSelections[structIndex][stripIndex] = true;
        }

        public void SetColor(int structIndex, Color color)
        {
            if (structIndex >= LedLightDataArr.Length)
            {
                ErrorInformer.AddErrorWithTrace("Incorrect struct index for Led light data");
                return;
            }

            // A slot never given a colour keeps the default Color, which packs as 0, 0, 0.
            colors[structIndex] = color;
        }

        public WheelbaseLedLightData[] GetLedLightDataArray()
        {
            int[] ledSelectArr = new int[1];
            byte[] ledStripSelectArr = new byte[1];
            for (int i = 0; i < 7; i++)
            {
                // CopyTo puts bit i into bit i of the integer. For example, LEDs 0 and 3 give
                // ledSelect 9, and strip 5 alone gives ledStripSelect 32.
                ledSelections[i].CopyTo(ledSelectArr, 0);
                LedLightDataArr[i].ledSelect = (uint)ledSelectArr[0];
                ledStripSelections[i].CopyTo(ledStripSelectArr, 0);
                LedLightDataArr[i].ledStripSelect = ledStripSelectArr[0];

                // Only red, green and blue are copied; alpha is dropped.
                LedLightDataArr[i].r = colors[i].R;
                LedLightDataArr[i].g = colors[i].G;
                LedLightDataArr[i].b = colors[i].B;
            }
            
            return LedLightDataArr;
        }
    }
}
