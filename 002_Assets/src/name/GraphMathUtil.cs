/*
 * Rewrites a list of floats in place so it runs from its first to its last value along a straight,
 * power-curved or root-curved path, and returns that same list. Only the two end values are read;
 * every entry between them is overwritten, and a type not handled below leaves the list untouched.
 */
using System.Collections.Generic;
using UnityEngine;

namespace UtilsGeneric
{
    public static class GraphMathUtil
    {
        public static List<float> CalculateGraphMath(List<float> values, GraphMathType type, float customGamma = 2.0f)
        {
            if (values.Count == 0)
            {
                // Only logs; execution continues, and indexing the empty list below throws
                // ArgumentOutOfRangeException.
                Debug.LogError("Trying to do graph math on an empty list. This is not allowed.");
            }

            switch (type)
            {
                case GraphMathType.Linear:
                    values = CalculateLinearLeftToRightValues(values);
                    break;
                case GraphMathType.Exponential:
                    values = CalculateExponentialLeftToRightValues(values, customGamma);
                    break;
                case GraphMathType.ExponentialInverse:
                    values = CalculateExponentialNegativeLeftToRightValues(values, customGamma);
                    break;
            }

            return values;
        }

        private static List<float> CalculateLinearLeftToRightValues(List<float> values)
        {
            float lastPos = values[values.Count - 1];
            float firstPos = values[0];
            
            // get values for all intermediate dots (at least one) in between first and last dot
            for (int i = 0; i < values.Count; i++)
            {
                // Position as a share of the span: four values 0, x, x, 9 become 0, 3, 6, 9.
                float progressToNextPoint = (float)i / (values.Count - 1);
            
                values[i] = Mathf.Lerp(firstPos, lastPos, progressToNextPoint);
            }
            
            return values;
        }
        
        private static List<float> CalculateExponentialLeftToRightValues(List<float> values, float gamma)
        {
            float lastPos = values[values.Count - 1];
            float firstPos = values[0];
            
            for (int i = 0; i < values.Count; i++)
            {
                float progressToNextPoint = (float)i / (values.Count - 1);
                // Squaring with the default gamma 2 turns the same four values into 0, 1, 4, 9,
                // slow then fast.
                progressToNextPoint = Mathf.Pow(progressToNextPoint, gamma);

                values[i] = Mathf.Lerp(firstPos, lastPos, progressToNextPoint);
            }
            
            return values;
        }
        
        private static List<float> CalculateExponentialNegativeLeftToRightValues(List<float> values, float gamma)
        {
            float lastPos = values[values.Count - 1];
            float firstPos = values[0];
            
            for (int i = 0; i < values.Count; i++)
            {
                float progressToNextPoint = (float)i / (values.Count - 1);
                // Raising to 1/gamma bends the other way: with gamma 2, values 0, x, x, 9 become
                // about 0, 5.2, 7.3, 9.
                progressToNextPoint = Mathf.Pow(progressToNextPoint, Mathf.Pow(gamma, -1));
            
                values[i] = Mathf.Lerp(firstPos, lastPos, progressToNextPoint);
            }
            
            return values;
        }
    }
}
