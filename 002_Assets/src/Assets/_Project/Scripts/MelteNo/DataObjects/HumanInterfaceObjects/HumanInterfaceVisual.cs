using System;
using Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects.DataTypes;
using UnityEngine;

namespace Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects
{
    public abstract class HumanInterfaceVisual : IHumanInterfaceObject, IComparable<HumanInterfaceVisual>
    {
        /// <summary>
        /// Orientation of the <see cref="HumanInterfaceVisual"/>
        /// This is just data so it's easy to visualize the component in database
        /// </summary>
        public float Orientation { get; }
        
        /// <summary>
        /// Position of the <see cref="HumanInterfaceVisual"/>
        /// This is just data so it's easy to visualize the component in database
        /// </summary>
        public Vector3 Position { get; }

        /// <summary>
        /// Parent <see cref="IHumanInterfaceObject"/> for the composite input, if it has any
        /// </summary>
        public IHumanInterfaceObject Parent { get; private set; }
        
        /// <summary>
        /// Parent <see cref="IHumanInterfaceObjectComposite"/> of the composite visual, if it has any
        /// </summary>
        public IHumanInterfaceObjectComposite ParentComposite { get; private set; }
        
        /// <summary>
        /// Index of the visual, given to it from parent <see cref="HumanInterfaceCompositeVisual"/>
        /// This index is the hardware index based on how the devices connect to the USB bus
        /// This is not its final place in the <see cref="SimDefinitionResource"/>, which is sorted by HIDMapping position
        /// This index value is usually used for telemetry generation
        /// </summary>
        public int Index { get; }
        
        /// <summary>
        /// Index of the HID mapped inputs/outputs bellow this visual
        /// </summary>
        public int IndexInternal { get; private set; }

        /// <summary>
        /// IndexInternal stays 0 until SetIndexInternal is called.
        /// </summary>
        public HumanInterfaceVisual(float orientation, Vector3 position, int index)
        {
            Orientation = orientation;
            Position = position;
            Index = index;
        }

        /// <summary>
        /// Set the parent of this visual
        /// </summary>
        public void SetParentComposite(IHumanInterfaceObjectComposite compositeInput)
        {
            ParentComposite = compositeInput;
            // Both parent references point at the same object after this; SetParent alone leaves
            // ParentComposite unchanged.
            SetParent(ParentComposite);
        }

        /// <summary>
        /// Set the parent, should only be used initially from specific flows
        /// This wrapper is here to document where we knowingly set the value as a first point of interest
        /// </summary>
        public void SetParent(IHumanInterfaceObject parent)
        {
            Parent = parent;
        }

        /// <summary>
        /// Set the index of the internal wrapped LED which is mapped by <see cref="HIO_Display"/>
        /// This way we provide triple index referencing, for example: Button 0, ButtonLED 3, ButtonLED 4
        ///
        /// ButtonLED 3 is index 0 of them mapped to <see cref="HIO_Display"/> index 0
        /// Technically <see cref="Index"/> is 0 and <see cref="IndexInternal"/> is 3
        ///
        /// We also get Interior LED 5 <see cref="HIO_Display"/> index 1, because <see cref="HIO_RPMLED"/> uses
        /// the same display for telemetry, we get triple referencing again
        /// </summary>
        /// <param name="index"></param>
        public void SetIndexInternal(int index)
        {
            // No range or duplicate check; the value is stored as given.
            IndexInternal = index;
        }
        
        /// <summary>
        /// Sorting method, by default sorts by <see cref="Index"/>
        /// If we have a device with a telemetry display on our specific builds we'll use that order for visuals
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public int CompareTo(HumanInterfaceVisual other)
        {
            // Sorts by Index only. IndexInternal and position play no part, and equal indices keep
            // no guaranteed order.
            return Index.CompareTo(other.Index);
        }
    }
}
