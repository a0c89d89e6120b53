using System.Runtime.CompilerServices;
using UnityEngine;

namespace Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects
{
    public class HIO_LED : HumanInterfaceVisual
    {
        /// <summary>
        /// Color of the LED
        /// </summary>
        public Color Color
        {
            get
            {
                // Scaling applies only below 1, so values at or above 1 never brighten. Example:
                // white at 0.5 reads as (0.5, 0.5, 0.5, 0.5), alpha included; scale 0 reads as
                // black.
                if (LuminosityScale < 1)
                    return _color * LuminosityScale;

                return _color;
            }
            private set => _color = value;
        }

        /// <summary>
        /// Stored unscaled. Writing a value read from Color back through SetColor would scale it
        /// twice.
        /// </summary>
        private Color _color = Color.white;

        /// <summary>
        /// Scaling for the LED color, to lower the luminosity
        /// </summary>
        public float LuminosityScale { get; private set; }

        /// <summary>
        /// Will the LED state be transmitted with the default <see cref="SimDefinitionResource"/> transmission channel
        /// This could for example turn off gearshift button LED from transmission, if we also have default LED state channel
        /// </summary>
        public bool TransmitLed { get; private set; }

        public HIO_LED(float orientation, Vector3 position, int index, bool transmitLed, float luminosityScale) : base(orientation, position, index)
        {
            TransmitLed = transmitLed;
            LuminosityScale = luminosityScale;
        }

        /// <summary>
        /// Set LED color, this should be updated/overwritten when new values are known
        /// </summary>
        public void SetColor(Color color)
        {
            Color = color;
        }

        /// <summary>
        /// Will the LED state be transmitted with the default <see cref="SimDefinitionResource"/> transmission channel
        /// This could for example turn off gearshift button LED from transmission, if we also have default LED state channel
        /// </summary>
        public void SetTransmitLed(bool transmitLed)
        {
            TransmitLed = transmitLed;
        }

        /// <summary>
        /// Set the LED luminosity scale
        /// </summary>
        public void SetLuminosityScale(float luminosityScale)
        {
            LuminosityScale = luminosityScale;
        }
    }
}
