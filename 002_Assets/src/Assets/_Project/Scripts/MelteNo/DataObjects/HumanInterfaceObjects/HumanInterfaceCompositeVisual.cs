using System;
using System.Collections.Generic;
using Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects.DataTypes;
using UnityEngine;

namespace Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects
{
    /// <summary>
    /// Base for visuals that group LEDs. Unlike the input version, it has no luminosity handling.
    /// </summary>
    public abstract class HumanInterfaceCompositeVisual : IHumanInterfaceObjectComposite, IComparable<HumanInterfaceCompositeVisual>
    {
        /// <summary>
        /// Orientation of the <see cref="HumanInterfaceCompositeVisual"/>
        /// This is just data so it's easy to visualize the component in database
        /// </summary>
        public float Orientation { get; }
        
        /// <summary>
        /// Position of the <see cref="HumanInterfaceCompositeVisual"/>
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
        /// Mapping of the visual to know what type it is and its index in that type
        /// </summary>
        public SimDeviceVisualMapping VisualMapping { get; }
        
        /// <summary>
        /// List of <see cref="HIO_LED"/> which are linked to this <see cref="HumanInterfaceCompositeVisual"/>
        /// </summary>
        public List<HIO_LED> HIO_LEDs { get; }
        
        /// <summary>
        /// The color we'll set to when the logic connected to this composite input sets the visual to a default value
        /// This could also be use when there are no different colors specified by the logic on how the LED should look
        /// </summary>
        public Color ColorDefault { get; protected set; } = Color.black;

        protected HumanInterfaceCompositeVisual(float orientation, Vector3 position, SimDeviceVisualMapping visualMapping, List<HIO_LED> hioLeds)
        {
            Orientation = orientation;
            Position = position;
            VisualMapping = visualMapping;
            // A null list becomes an empty one, so HIO_LEDs is never null. A list that is passed
            // in is kept by reference.
            HIO_LEDs = hioLeds ?? new List<HIO_LED>();
        }
        
        /// <summary>
        /// Set the parent of this composite visual
        /// </summary>
        public void SetParentComposite(IHumanInterfaceObjectComposite parentComposite)
        {
            ParentComposite = parentComposite;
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
        /// Sorting method, by default sorts by <see cref="VisualMapping"/>
        /// </summary>
        public int CompareTo(HumanInterfaceCompositeVisual other)
        {
            // Equal mappings compare as 0, so their order after an unstable sort is not
            // guaranteed.
            return VisualMapping.CompareTo(other.VisualMapping);
        }

        /// <summary>
        /// Set all the children the visual has as having this parent
        /// </summary>
        public abstract void SetParentOnHIOs();
    }
}
