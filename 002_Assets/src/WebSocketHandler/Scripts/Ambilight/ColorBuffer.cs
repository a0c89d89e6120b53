/*
 * ColorBuffer builds a new array of its own, filled by passing each element of the given data
 * through DeepCopier.Copy. It also carries a slot index, a transmission flag and a frame counter,
 * which DoubleBuffer and its callers read and set.
 */
namespace Mediators.Display
{
		public class ColorBuffer<T>  
		{
				T[] _colors;
				public bool isBeingTransmitted;
				public readonly int index; 
				public uint FrameCount;
				public ColorBuffer(T[] bufferData, int bufferIndex)
				{
						_colors = new T[bufferData.Length];
						for (int i = 0; i < bufferData.Length; i++)
						{
								T rawColorData = bufferData[i];
								_colors[i] = DeepCopy.DeepCopier.Copy(rawColorData);
						}
						index = bufferIndex;
				}

				public void SetColorInfo(int index, T colorData)
				{
				
						// An out-of-range index is reported through ErrorInformer, and the buffer
						// is left unchanged.
						if (index < 0 || index >= _colors.Length)
						{
							Race_Hub_Scripts.Services.ErrorInformer.AddErrorWithTrace($"Incorrect index {index}, for color buffer with count {_colors.Length}", null);
							return;
						}
						
						_colors[index] = colorData;
				}
        
				/// <summary>
				/// Returns the internal array itself, so writes to it change this buffer.
				/// </summary>
				public T[] GetBuffer()
				{
						return _colors;
				}
		}
}
