/*
 * Rounds a float to the nearest multiple of a step, with halfway values going up: val 7 with
 * factor 5 gives 5, and val 8 gives 10.
 */
namespace Race_Hub_Scripts.Utils
{
    public static class RoundingUtil
    {
        public static float RoundWithFactor(float val, float factor)
        {
	        float result;

	        //find out the floating point's remainder
	        var remain = val % factor;
	        // The remainder carries the sign of val, so for negative input it is never at least
	        // factor/2 and the value moves toward zero: -8 with factor 5 gives -5. A factor of 0
	        // makes remain NaN and the result NaN.
	        if (remain < factor / 2)
	        {
		        result = val - remain;
	        }
	        else
	        {
		        result = val + (factor - remain);
            }
            
            return result;
        }
    }
}
