/*
 * Derives a hat direction either from a single HID hat or from a set of directional buttons.
 * HatType chooses both the source that RefreshCompositeInput reads and the objects that
 * SetParentOnHIOs links to this composite. In button mode, the orientations of pressed buttons are
 * averaged and turned into a direction.
 */
using System.Collections.Generic;
using MyBox;
using Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects.DataTypes;
using Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects.HumanInterfaceInputs;
using Race_Hub_Scripts.Utils;
using UnityEngine;

namespace Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects
{
    public class HIO_Hat : HumanInterfaceCompositeInput
    {
        public HIO_HIDHat Hat { get; }
        public List<HIO_HIDButton> HatButtons { get; }
        public HIOHatType HatType { get; }
        public HatDirectionType HatDirection { get; private set; }

        public HIO_Hat(float orientation, Vector3 position, SimDeviceInputMapping inputMapping, HIO_HIDHat hat, 
            HIOHatType hatType, List<HIO_HIDButton> hatButtons) : 
            base(orientation, position, inputMapping, 1, true, null)
        {
            Hat = hat;
            HatType = hatType;
            HatButtons = hatButtons;
        }

        public override void RefreshCompositeInput()
        {
            switch (HatType)
            {
                case HIOHatType.HIDHat:
                    HatDirection = Hat.HatDirection;
                    break;
                case HIOHatType.HIDButtons:
                    List<float> angles = new();
                    // Only the first two pressed buttons in list order count; a third pressed
                    // button is ignored.
                    foreach (var hatButton in HatButtons)
                    {
                        if (!hatButton.Pressed)
                        {
                            continue;
                        }
                        angles.Add(hatButton.Orientation);
                        if (angles.Count == 2)
                        {
                            break;
                        }
                    }
                    // No pressed button means the hat is centred, and this also avoids dividing by
                    // zero below.
                    if (angles.Count == 0)
                    {
                        HatDirection = HatDirectionType.None;
                        break;
                    }

                    float angleAverage = 0;
                    foreach (var angle in angles)
                    {
                        angleAverage += angle;
                    }

                    // Two pressed buttons at orientations 0 and 90 give an average of 45, which is
                    // passed to DirectionUtil.AngleToHatDirection; a single button passes its own
                    // orientation.
                    angleAverage /= angles.Count;
                    HatDirection = DirectionUtil.AngleToHatDirection(angleAverage);
                    break;
            }
        }

        public override void SetParentOnHIOs()
        {
            switch (HatType)
            {
                case HIOHatType.HIDHat:
                    Hat.SetParentComposite(this);
                    break;
                case HIOHatType.HIDButtons:
                    foreach (var hatButton in HatButtons)
                    {
                        hatButton.SetParentComposite(this);
                    }
                    break;
            }
        }

        public override Color GetCurrentColor(HIO_LED led)
        {
            return Color.black;
        }
    }
}
