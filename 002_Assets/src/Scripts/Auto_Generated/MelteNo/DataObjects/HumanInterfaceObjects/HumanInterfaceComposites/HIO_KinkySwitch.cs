/*
 * Combines a middle button, an encoder and a hat into one control. On refresh it refreshes the
 * encoder and hat first and then copies their results, so its flags always match its parts in the
 * same pass.
 */
using Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects.DataTypes;
using Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects.HumanInterfaceInputs;
using UnityEngine;

namespace Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects
{
    public class HIO_KinkySwitch : HumanInterfaceCompositeInput
    {
        public HIO_HIDButton ButtonMiddle { get; }
        public HIO_Encoder Encoder { get; }
        public HIO_Hat Hat { get; }
        public HatDirectionType HatDirection { get; private set; }
        public bool PulsedMinus { get; private set; }
        public bool PulsedPlus { get; private set; }
        public bool PressedMiddle { get; private set; }

        public HIO_KinkySwitch(float orientation, Vector3 position, SimDeviceInputMapping inputMapping, 
            HIO_HIDButton buttonMiddle, HIO_Encoder encoder, HIO_Hat hat) : 
            base(orientation, position, inputMapping, 1, true, null)
        {
            ButtonMiddle = buttonMiddle;
            Encoder = encoder;
            Hat = hat;
            // The encoder and hat are linked to this switch at construction, before any
            // SetParentOnHIOs call.
            Encoder.SetParentComposite(this);
            Hat.SetParentComposite(this);
        }

        public override void RefreshCompositeInput()
        {
            // Each part must be refreshed before its values are copied; otherwise the switch would
            // report the previous refresh's state.
            Hat.RefreshCompositeInput();
            HatDirection = Hat.HatDirection;
            Encoder.RefreshCompositeInput();
            PulsedMinus = Encoder.PulsedMinus;
            PulsedPlus = Encoder.PulsedPlus;
            PressedMiddle = ButtonMiddle.Pressed;
        }

        public override void SetParentOnHIOs()
        {
            ButtonMiddle.SetParentComposite(this);
            Encoder.SetParentOnHIOs();
            Hat.SetParentComposite(this);
        }

        public override Color GetCurrentColor(HIO_LED led)
        {
            return Color.black;
        }
    }
}
