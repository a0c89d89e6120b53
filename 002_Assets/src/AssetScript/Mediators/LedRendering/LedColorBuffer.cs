using System;
using System.Collections.Generic;
using DeepCopy;
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.MelteNo.DataObjects;
using Race_Hub_Scripts.MelteNo.DataObjects.DeviceLeds;
using Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects;
using UnityEngine;

// ReSharper disable All

namespace Mediators.LedRendering
{
    /// <summary>
    /// One buffer of LED entries. Each buffer owns its own entries, so writes to it never reach the
    /// list it was built from.
    /// </summary>
    [Serializable]
    public class LedColorBuffer
    {
        List<SimDeviceLed> _colors;
        public bool        isBeingTransmitted;

        public LedColorBuffer(List<SimDeviceLed> deviceLeds)
        {
            _colors = new List<SimDeviceLed>();
            // A null list gives an empty buffer; every later index then fails the range check and
            // is logged.
            if (deviceLeds == null)
                return;
            for (int i = 0; i < deviceLeds.Count; i++)
            {
                SimDeviceLed sourceLed = deviceLeds[i];
                // Each buffer needs its own instances. LedColorDoubleBuffer builds both sides from
                // the same list, and shared entries would make writes to one side show in the
                // other.
                _colors.Add(DeepCopier.Copy(sourceLed));
            }
        }

        public LedColorBuffer(List<HIO_LED> deviceLeds)
        {
            _colors = new List<SimDeviceLed>();
            if (deviceLeds == null)
                return;
            for (int i = 0; i < deviceLeds.Count; i++)
            {
                // A new entry per LED, for the same reason as the copy in the other constructor.
                SimDeviceLed newLed = new SimDeviceLed(deviceLeds[i]);
                _colors.Add(newLed);
            }
        }

        /// <summary>
        /// Sets color information for specific index within LED color buffer
        /// </summary>
        /// <param name="index">Index within the colorBuffer</param>
        /// <param name="color">The color information</param>
        /// <param name="priorityLevel">The priority over other colors.</param>
        public void SetColorInfo(int index, Color color, int priorityLevel)
        {
            //Skip over anything trying to set an index out of range of the buffer
            if (index < 0 || index >= _colors.Count)
            {
                ErrorInformer.AddErrorWithTrace($"Incorrect index {index}, for led color buffer with count {_colors.Count}", null);
                return;
            }

            _colors[index].Color         = color;
            _colors[index].ColorPriority = priorityLevel;
        }

        /// <summary>
        /// Gets the priority of the color for a specific index
        /// </summary>
        /// <param name="index">Index within the colorBuffer</param>
        public int GetLedColorPriority(int index)
        {
            //Skip over anything trying to set an index out of range of the buffer
            if (index < 0 || index >= _colors.Count)
            {
                ErrorInformer.AddErrorWithTrace($"Incorrect index {index}, for led color buffer with count {_colors.Count}", null);
                // An out-of-range index is logged and reports int.MaxValue instead of throwing.
                return int.MaxValue;
            }

            return _colors[index].ColorPriority;
        }

        public List<SimDeviceLed> GetBuffer()
        {
            // This is the live list. Changes made through it change this buffer.
            return _colors;
        }

        public int GetBufferSize()
        {
            return _colors.Count;
        }

        public void CopyColorsFromBuffer(LedColorBuffer buffer)
        {
            List<SimDeviceLed> otherSimDeviceLeds = buffer.GetBuffer();
            // Copies only as many entries as both buffers have. For example, with 10 here and 6 in
            // the other buffer, entries 6 to 9 keep their old values. SetData updates the existing
            // entries, so references taken through GetBuffer stay valid.
            for (int i = 0; i < _colors.Count; i++)
            {
                if (i >= otherSimDeviceLeds.Count)
                    break;
                _colors[i].SetData(otherSimDeviceLeds[i]);
            }
        }
    }
}
