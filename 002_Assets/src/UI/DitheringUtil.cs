/*
 * Converts a width-by-height grid of Unity colors into 16-bit values with 5 bits per channel,
 * adding ordered dithering from a 4x4 Bayer threshold matrix. The static constructor builds the
 * matrix once; OrderedDithering then reads one threshold per pixel and writes the packed result to
 * the same row-major index, x + width * y, in the output array.
 */
using Unity.Collections;
using UnityEngine;

namespace UtilsGeneric
{
    /**
     * Originally a port from Javascript.
     * This is a static utility class that can colors by having a dither effect over it. This is separated, because it is nice to have different dither effects some day.
     */
    public static class DitheringUtil
    {
        const int MaxVal5Bit = (1 << 5) - 1;
        const int BayerMatrixAxisLength = 1 << 2;

        private static readonly int[,] Matrix;

        static DitheringUtil ()
        {
            Matrix = new int[BayerMatrixAxisLength,BayerMatrixAxisLength];
            
            // Each pass grows the filled square: n=1 gives the 2x2 corner 0,3 / 2,1 (indexed
            // [x,y]); n=2 multiplies those by 4 and fills the other three quadrants with +1, +3
            // and +2, so each of 0 to 15 appears once.
            for (int n = 1; n < BayerMatrixAxisLength; n <<= 1) 
                for (int y = 0; y < n; ++y)
                    for (int x = 0; x < n; ++x)
                    {
                        Matrix[x, y] <<= 2;
                        Matrix[x + n, y + n] = Matrix[x, y] + 1;
                        Matrix[x + n, y] = Matrix[x, y] + 3;
                        Matrix[x, y + n] = Matrix[x, y] + 2;
                    }

            for (int y = 0; y < BayerMatrixAxisLength; ++y)
            {
                for (int x = 0; x < BayerMatrixAxisLength; ++x)
                {
                    // Doubling stretches 0..15 to the even values 0..30, so that divided by 32
                    // below the offset spans 0 to 0.9375 of one 5-bit step.
                    Matrix[x,y] *= 2;
                }
            }
        }

        public static void OrderedDithering(
            NativeArray<Color> colors,
            int width, int height,
            ushort[] convertedColors,
            bool colorOutput = false)
        {
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int bayerMatrixValue = Matrix[y % 4, x % 4];
                    int convertedColorsIndex = x + width * y;
                    Color c = colors[convertedColorsIndex];
                    
                    float r = c.r * (MaxVal5Bit);
                    float g = c.g * (MaxVal5Bit);
                    float b = c.b * (MaxVal5Bit);
                    
                    // Worked example: red 0.5 scales to 15.5; threshold 0 keeps it at 15 after
                    // truncation, while threshold 30 adds 0.9375 for 16.4375, which truncates to
                    // 16, so neighbouring pixels alternate between the two levels.
                    float offset = bayerMatrixValue / (float)(MaxVal5Bit + 1);
                    var rbit = (ushort)((r + offset) > MaxVal5Bit ? MaxVal5Bit : r + offset);
                    var gbit = (ushort)((g + offset) > MaxVal5Bit ? MaxVal5Bit : g + offset);
                    var bbit = (ushort)((b + offset) > MaxVal5Bit ? MaxVal5Bit : b + offset);
                    
                    // Red sits in bits 0 to 4, green in bits 6 to 10 and blue in bits 11 to 15;
                    // bit 5 stays zero.
                    convertedColors[convertedColorsIndex] = (ushort)(
                       (bbit << 11) |(gbit << 6) | (rbit)
                    );
                }
            }
        }    
    }
}
