/*
 * Returns true when any argument is true; an empty call returns false.
 */
using System.Linq;

namespace Race_Hub_Scripts.Utils
{
    public static class BoolUtil
    {
        public static bool IsAnyTrue(params bool[] booleans)
        {
            return booleans.Any(b => b);
        }
    }
}
