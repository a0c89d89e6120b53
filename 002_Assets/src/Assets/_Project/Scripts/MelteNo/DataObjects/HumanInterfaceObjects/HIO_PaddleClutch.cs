using Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects.DataTypes;
using Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects.HumanInterfaceInputs;
using UnityEngine;

namespace Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects
{
    public class HIO_PaddleClutch : HIO_Paddle
    {
        /// <summary>
        /// The defaults are in step: 0.75 norm matches 75 raw, since raw is hundredths of the norm
        /// value.
        /// </summary>
        public float BitePointNorm { get; private set; } = 0.75f;

        public int BitePointRaw { get; private set; } = 75;

        public HIO_PaddleClutch(float orientation, Vector3 position, SimDeviceInputMapping inputMapping, HIO_HIDAxis axis, HIO_HIDButton button) : base(orientation, position, inputMapping, axis, button)
        {
        }

        /// <summary>
        /// Set the bite point of the clutch. Channels using it can update their bite point based on this
        /// </summary>
        /// <param name="bitePointNorm"></param>
        public void SetBitePointNorm(float bitePointNorm)
        {
            BitePointNorm = bitePointNorm;
            // Rounds half up for non-negative input. Example: 0.756 gives 75.6 + 0.5 = 76.1,
            // stored as 76. There is no change check here, unlike SetBitePointRaw.
            BitePointRaw = (int)(BitePointNorm * 100 + 0.5f);
        }

        /// <summary>
        /// Set the bite point from a raw value
        /// </summary>
        /// <param name="bitePointRaw"></param>
        public bool SetBitePointRaw(int bitePointRaw)
        {
            // The change check is on the raw value only. When it is equal, this returns false and
            // the norm is left as it is.
            if (bitePointRaw == BitePointRaw)
                return false;

            BitePointRaw = bitePointRaw;
            BitePointNorm = BitePointRaw / 100f;
            return true;
        }
    }
}
