/*
 * Acts as the root of one device's human-interface tree and the entry point for raw HID reports.
 * The constructor sorts its children by runtime type into composite, visual and input lists, and
 * has each composite link its own sub-objects. It then attaches parentless children to the device
 * and fills the typed lists. SetHIDInputs pushes report values into the raw HID objects. Only when
 * something changed does it refresh every composite input, so composite state always derives from
 * a complete report.
 */
using System.Collections.Generic;
using MyBox;
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects.HumanInterfaceInputs;
using Race_Hub_Scripts.MelteNo.Devices;
using Race_Hub_Scripts.Utils;
using UnityEngine;

namespace Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects
{
    public class HIO_Device : IHumanInterfaceObject
    {
        public float Orientation { get; }
        public Vector3 Position { get; }
        /// <summary>
        /// A device is always a root: Parent is fixed to null and SetParent only reports an error.
        /// </summary>
        public IHumanInterfaceObject Parent => null;

        public void SetParent(IHumanInterfaceObject parent)
        {
            ErrorInformer.AddErrorMessage("HIO devices can't have parents");
        }

        public RenroTorDevice Device { get; private set; }
        public Vector3 Size { get; }

        public List<IHumanInterfaceObject> Children { get; }
        public List<HIO_HIDButton> HIDButtons { get; private set; } = new();
        public List<HIO_HIDAxis> HIDAxes { get; private set; } = new();
        public List<HIO_HIDHat> HIDHats { get; private set; } = new();
        public List<HIO_LED> LEDs { get; private set; } = new();
        public List<HIO_Display> Displays { get; private set; } = new();
        public List<IHumanInterfaceObjectComposite> Composites { get; private set; } = new();
        public List<HumanInterfaceCompositeInput> CompositeInputs { get; private set; } = new();
        public List<HumanInterfaceCompositeVisual> CompositeVisuals { get; private set; } = new();
        public List<HIO_Button> Buttons { get; private set; } = new();
        public List<HIO_VirtualButton> VirtualButtons { get; private set; } = new();
        public List<HIO_Hat> Hats { get; private set; } = new();
        public List<HIO_Encoder> Encoders { get; private set; } = new();
        public List<HIO_AbsoluteEncoder> AbsoluteEncoders { get; private set; } = new();
        public List<HIO_Paddle> Paddles { get; private set; } = new();
        public List<HIO_PaddleClutch> Clutches { get; private set; } = new();
        public List<HIO_RockerSwitch> RockerSwitches { get; private set; } = new();
        public List<HIO_KinkySwitch> KinkySwitches { get; private set; } = new();
        public List<HIO_RPMLED> LEDsRPM { get; private set; } = new();
        public List<HIO_FlagLED> LEDsFlag { get; private set; } = new();

        public HIO_Device(float orientation, Vector3 position, Vector3 size, List<IHumanInterfaceObject> children)
        {
            Orientation = orientation;
            Position = position;
            Size = size;
            Children = children;
            FillHIOLists();
        }

        public void SetRenroTorDevice(RenroTorDevice device)
        {
            Device = device;
        }

        /// <summary>
        /// A child may land in several lists; for example, a composite input is added both to
        /// Composites and to CompositeInputs.
        /// </summary>
        private void FillHIOLists()
        {
            var typeComposite = typeof(IHumanInterfaceObjectComposite);
            var typeVisual = typeof(HumanInterfaceCompositeVisual);
            var typeInput = typeof(HumanInterfaceCompositeInput);
            foreach (var child in Children)
            {
                var childType = child.GetType();
                if (typeComposite.IsAssignableFrom(childType))
                {
                    var composite = (IHumanInterfaceObjectComposite)child;
                    Composites.Add(composite);
                    // Each composite links its own buttons, axes or LEDs to itself as soon as it
                    // is found.
                    composite.SetParentOnHIOs();
                }

                if (typeVisual.IsAssignableFrom(childType))
                {
                    var visual = (HumanInterfaceCompositeVisual)child;
                    CompositeVisuals.Add(visual);
                }

                if (typeInput.IsAssignableFrom(childType))
                {
                    var input = (HumanInterfaceCompositeInput)child;
                    CompositeInputs.Add(input);
                }
            }
            // after the composites are added to the hio device children hierarchy, set its parents
            foreach (var child in Children)
            {
                // Children that already have a parent keep it; only parentless ones are attached
                // to the device.
                if (child.Parent == null)
                {
                    child.SetParent(this);
                }
            }
            ReflectionUtil.FillListPropertiesFromListOfChildren(this, Children, true);
            // Numbering runs after the reflection fill, so each LED's internal index is its
            // position in LEDs: 0, 1, 2 and so on.
            for (var index = 0; index < LEDs.Count; index++)
            {
                LEDs[index].SetIndexInternal(index);
            }
        }

        /// <summary>
        /// Each raw object reads the report entry at its mapped index. An index beyond the list is
        /// skipped rather than read; with 8 buttons, index 7 is read and index 8 is ignored. The
        /// method returns true when at least one raw value reported a change.
        /// </summary>
        public bool SetHIDInputs(List<bool> buttons, List<int> axes, 
            List<int> hats)
        {
            var changed = false;
            foreach (var hioButton in HIDButtons)
            {
                var index = hioButton.HIDMapping.Index;
                if (buttons.Count - 1 >= index && hioButton.SetPressed(buttons[index]))
                {
                    changed = true;
                }
            }
            foreach (var hioAxis in HIDAxes)
            {
                var index = hioAxis.HIDMapping.Index;
                if (axes.Count - 1 >= index && hioAxis.SetValueRaw(axes[index]))
                {
                    changed = true;
                }
            }
            foreach (var hioHat in HIDHats)
            {
                var index = hioHat.HIDMapping.Index;
                if (hats.Count - 1 >= index && hioHat.SetHatDirection(hats[index]))
                {
                    changed = true;
                }
            }
            // An unchanged report leaves composite state as it was and skips the refresh work.
            if (!changed)
            {
                return false;
            }
            // after all hid's are set, refresh the hats and the buttons
            foreach (var compositeInput in CompositeInputs)
            {
                compositeInput.RefreshCompositeInput();
            }
            return true;
        }
    }
}
