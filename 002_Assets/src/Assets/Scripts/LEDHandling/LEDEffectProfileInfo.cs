/*
 * Serializable holder of a default profile ID, Guid.Empty until set.
 */
using System;

namespace LEDHandling
{
    [Serializable]
    public class LEDEffectProfileInfo
    {
        public Guid defaultProfileID = Guid.Empty;
    }
}
