using System;
using Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects.DataTypes;
using UnityEngine;

namespace Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects
{
    public abstract class HumanInterfaceInput : IHumanInterfaceObject, IComparable<HumanInterfaceInput>
    {
        /// <summary>
        /// Orientation of the <see cref="HumanInterfaceInput"/>
        /// This is just data so it's easy to visualize the component in database
        /// </summary>
        public float Orientation { get; }
        
        /// <summary>
        /// Position of the <see cref="HumanInterfaceInput"/>
        /// This is just data so it's easy to visualize the component in database
        /// </summary>
        public Vector3 Position { get; }

        /// <summary>
        /// Parent <see cref="IHumanInterfaceObject"/> the input might have
        /// </summary>
        public IHumanInterfaceObject Parent { get; private set; }

        /// <summary>
        /// Parent <see cref="HumanInterfaceCompositeInput"/> the input might have
        /// </summary>
        public HumanInterfaceCompositeInput ParentInput { get; private set; }

        /// <summary>
        /// Mapping of the input to know what type it is and it's index in that type
        /// </summary>
        public HIDInputMapping HIDMapping { get; }
        
        /// <summary>
        /// Index of the input, given to it from parent <see cref="HumanInterfaceCompositeInput"/>
        /// This index is the hardware index based on how the devices connect to the USB bus
        /// This is not its final place in the <see cref="SimDefinitionResource"/>, which is sorted by HIDMapping position
        /// This index value is usually used for telemetry generation
        /// </summary>
        public int CompositeIndex { get; }

        /// <summary>
        /// HIDMapping and CompositeIndex are fixed at construction; only the parents can change
        /// later.
        /// </summary>
        protected HumanInterfaceInput(float orientation, Vector3 position, HIDInputMapping hidMapping, int compositeIndex)
        {
            Orientation = orientation;
            Position = position;
            HIDMapping = hidMapping;
            CompositeIndex = compositeIndex;
        }

        /// <summary>
        /// Set the parent of this input
        /// </summary>
        public void SetParentComposite(HumanInterfaceCompositeInput compositeInput)
        {
            ParentInput = compositeInput;
            // After this, both parent references point at the same composite. SetParent alone
            // leaves ParentInput unchanged.
            SetParent(ParentInput);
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
        /// Sorting method, by default sorts by <see cref="HIDMapping"/> whose order is location on the HID device
        /// If we have an HID on our specific builds we'll use that order for input, but for sims we order
        /// based on our location, which is dependent on unity transform positions
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public int CompareTo(HumanInterfaceInput other)
        {
            // Sorts by HIDMapping only, never by CompositeIndex, so sorted order and
            // CompositeIndex order can differ.
            return HIDMapping.CompareTo(other.HIDMapping);
        }
    }
}
