using System.Collections.Generic;
using UnityEngine;
using Race_Hub_Scripts.MelteNo.DataObjects;
using Race_Hub_Scripts.MelteNo.DataObjects.DeviceLeds;
using Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects;

// ReSharper disable All

namespace Mediators.LedRendering
{
    /// <summary>
    /// Used to write color data to a buffer that can be sent to the Led Mediator. This allows for double buffering. 
    /// </summary>
    public class LedColorDoubleBuffer
    {
        /// <summary>
        /// Always exactly two buffers: index 0 when _bufferSelect is false, index 1 when it is
        /// true.
        /// </summary>
        private List<LedColorBuffer> _buffers;

        private LedColorBuffer _bufferBeingWrittenTo;
        private bool           _bufferSelect;

        public LedColorDoubleBuffer(List<SimDeviceLed> deviceLeds)
        {
            _buffers = new List<LedColorBuffer>
            {
                new LedColorBuffer(deviceLeds),
                new LedColorBuffer(deviceLeds)
            };
            // _bufferSelect starts false, so writing starts on buffer 0 and buffer 1 is the
            // transmission side.
            _bufferBeingWrittenTo = GetBuffer(_bufferSelect);
        }

        public LedColorDoubleBuffer(List<HIO_LED> deviceLeds)
        {
            _buffers = new List<LedColorBuffer>
            {
                new LedColorBuffer(deviceLeds),
                new LedColorBuffer(deviceLeds)
            };
            _bufferBeingWrittenTo = GetBuffer(_bufferSelect);
        }

        /// <summary>
        /// Swaps to the other buffer unless it is currently being transmitted.
        /// </summary>
        public void SwapBuffer()
        {
            // The other side is flagged by GetBufferForTransmission. Writing moves onto it only
            // once that flag is cleared again. Until then, writing stays on the current side.
            LedColorBuffer sideToWrite = GetBuffer(!_bufferSelect);
            if (!sideToWrite.isBeingTransmitted)
                _bufferSelect = !_bufferSelect;
            // In both cases this ends up as GetBuffer(_bufferSelect).
            _bufferBeingWrittenTo = sideToWrite.isBeingTransmitted ? GetBuffer(_bufferSelect) : sideToWrite;
        }

        private LedColorBuffer GetBuffer(bool bufferSelector)
        {
            if (!bufferSelector)
                return _buffers[0];
            return _buffers[1];
        }

        #region Set and Get

        /// <summary>
        /// Sets the data for a colorBuffer based on the desired index and priority level.
        /// </summary>
        /// <param name="index">The index to write to.</param>
        /// <param name="color">The color to set.</param>
        /// <param name="priorityLevel">The priority level of the color to set.</param>
        public void SetColorInfo(int index, Color color, int priorityLevel)
        {
            _bufferBeingWrittenTo.SetColorInfo(index, color, priorityLevel);
        }

        /// <summary>
        /// Retrieves the color priority of the buffer at a given index
        /// </summary>
        /// <param name="index">The index to retrieve from.</param>
        /// <returns>An int representing the priority of the color buffer at a given index</returns>
        public int GetLedColorPriority(int index)
        {
            return _bufferBeingWrittenTo.GetLedColorPriority(index);
        }

        /// <summary>
        /// Gets a reference to the buffer currently being written to
        /// </summary>
        /// <returns>A reference to the buffer currently being written to</returns>
        public LedColorBuffer GetBuffer()
        {
            return _bufferBeingWrittenTo;
        }

        public void SetBuffer(LedColorBuffer buffer)
        {
            // Replaces only the slot currently being written to, so the transmission side is left
            // as it is.
            if (_bufferSelect)
                _buffers[1] = buffer;
            else
                _buffers[0] = buffer;
            _bufferBeingWrittenTo = buffer;
        }

        public LedColorBuffer GetBufferForTransmission()
        {
            // Transmission always takes the side not being written to. The flag stops SwapBuffer
            // from moving writing onto it.
            LedColorBuffer ledColorBuffer = GetBuffer(!_bufferSelect);
            ledColorBuffer.isBeingTransmitted = true;
            return ledColorBuffer;
        }

        #endregion
    }
}
