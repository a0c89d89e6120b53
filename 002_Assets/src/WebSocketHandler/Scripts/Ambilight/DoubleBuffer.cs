/*
 * Keeps two ColorBuffers built from the same data. _bufferSelect picks the one being written, and
 * the other one is read for transmission. GetBufferForTransmission marks that other buffer as
 * being transmitted, and nothing in this class clears the flag. A swap succeeds only after the
 * caller has reset it.
 */
using System.Collections.Generic;


namespace Mediators.Display
{
		public class DoubleBuffer<T>    
		{
				List<ColorBuffer<T>> _buffers;
				private ColorBuffer<T> _bufferBeingWrittenTo;
				private bool _bufferSelect;
				public DoubleBuffer(T[] obj)
				{
						_buffers = new List<ColorBuffer<T>>()
						{
								new ColorBuffer<T>(obj, 0),
								new ColorBuffer<T>(obj, 1)
						};
						_bufferBeingWrittenTo = GetBuffer(_bufferSelect);
				}

				/// <summary>
				/// Swap buffer when next buffer is available.
				/// If not available, write buffer remains the same.
				/// </summary>
				public void SwapBuffer()
				{
						
						ColorBuffer<T> nextBuffer = GetBuffer(!_bufferSelect);
						if (!nextBuffer.isBeingTransmitted) _bufferSelect = !_bufferSelect;
						// Example: writing buffer 0, swap. If buffer 1 is not flagged, the
						// selection flips and buffer 1 becomes the write buffer. If buffer 1 is
						// flagged, writing stays on buffer 0.
						_bufferBeingWrittenTo = nextBuffer.isBeingTransmitted ? GetBuffer(_bufferSelect) : nextBuffer;
				}

				ColorBuffer<T> GetBuffer(bool bufferSelector)
				{
						return bufferSelector ? _buffers[1] : _buffers[0];
				}

				public ColorBuffer<T> GetBuffer()
				{
						return _bufferBeingWrittenTo;
				}

				/// <summary>
				/// Puts the given buffer into the current write slot without changing its index
				/// field.
				/// </summary>
				public void SetBuffer(ColorBuffer<T> buffer)
				{
						if(_bufferSelect) _buffers[1] = buffer;
						else _buffers[0] = buffer;
						_bufferBeingWrittenTo = buffer;
				}
				
				public ColorBuffer<T> GetBufferForTransmission()
				{
						ColorBuffer<T> buffer = GetBuffer(!_bufferSelect);
						buffer.isBeingTransmitted = true;
						return buffer;
				}

				public uint GetFrameCountFromAvailableBuffer()
				{
						// Reads the same buffer that GetBufferForTransmission returns, but does
						// not set its transmission flag.
						var buffer = GetBuffer(!_bufferSelect);
						return buffer.FrameCount;
				}

		}
}
