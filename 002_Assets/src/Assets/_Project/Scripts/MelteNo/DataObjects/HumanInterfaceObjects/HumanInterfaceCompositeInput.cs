using System;
using System.Collections.Generic;
using Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects.DataTypes;
using UnityEngine;

namespace Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects
{
    /// <summary>
    /// Base for inputs built from other inputs. Sorting compares only InputMapping, not position.
    /// </summary>
    public abstract class HumanInterfaceCompositeInput : IHumanInterfaceObjectComposite, IComparable<HumanInterfaceCompositeInput>
    {
        /// <summary>
        /// Orientation of the <see cref="HumanInterfaceCompositeInput"/>
        /// This is just data so it's easy to visualize the component in database
        /// </summary>
        public float Orientation { get; }
        
        /// <summary>
        /// Position of the <see cref="HumanInterfaceCompositeInput"/>
        /// This is just data so it's easy to visualize the component in database
        /// </summary>
        public Vector3 Position { get; }

        /// <summary>
        /// Parent <see cref="IHumanInterfaceObject"/> for the composite input, if it has any
        /// Some composite inputs might have internal composite input
        /// </summary>
        public IHumanInterfaceObject Parent { get; private set; }

        /// <summary>
        /// Parent <see cref="IHumanInterfaceObjectComposite"/> of the composite input, if it has any
        /// Some composite inputs might have internal composite input
        /// </summary>
        public IHumanInterfaceObjectComposite ParentComposite { get; private set; }
        
        /// <summary>
        /// Mapping of the input to know what type it is and it's index in that type
        /// </summary>
        public SimDeviceInputMapping InputMapping { get; }
        
        /// <summary>
        /// List of <see cref="HIO_LED"/> which are linked to this <see cref="HumanInterfaceCompositeInput"/>
        /// If the LED has multiple colors for different states of this composite input, then currently the LED will only
        /// reference the last <see cref="HumanInterfaceCompositeInput"/> that references it
        /// </summary>
        public List<HIO_LED> HIO_LEDs { get; }
        
        /// <summary>
        /// The color we'll set to when the logic connected to this composite input sets the input to a default value
        /// This could also be use when there are no different colors specified by the logic on how the LED should look
        /// </summary>
        public Color ColorDefault { get; protected set; } = Color.black;

        /// <summary>
        /// Only the constructor writes this, so the scale stays fixed for the object's lifetime.
        /// </summary>
        private float _LEDLuminosityScale = 1;
        
        /// <summary>
        /// LED luminosity scale, lowers intensity of the LEDs
        /// </summary>
        public float LEDLuminosityScale
        {
            get => _LEDLuminosityScale;
            private set => _LEDLuminosityScale = value;
        }
        
        /// <summary>
        /// Should we recursively set the LED luminosity when setting LED on this parent
        /// When true, on LED update, it will also update luminosity of all LEDs
        /// If false, presumably some other configuration logic is updating the luminosity on LEDs 
        /// </summary>
        public bool SetLEDLuminosityScale { get; private set; }

        protected HumanInterfaceCompositeInput(float orientation, Vector3 position, SimDeviceInputMapping inputMapping,
            float ledLuminosityScale, bool setLedLuminosityScale, List<HIO_LED> hioLeds = null)
        {
            Orientation = orientation;
            Position = position;
            InputMapping = inputMapping;
            LEDLuminosityScale = ledLuminosityScale;
            SetLEDLuminosityScale = setLedLuminosityScale;
            // A null list becomes an empty one, so HIO_LEDs is never null. A list that is passed
            // in is kept by reference.
            HIO_LEDs = hioLeds ?? new List<HIO_LED>();

            // Luminosity is pushed only to the LEDs present now. LEDs added to HIO_LEDs later keep
            // whatever scale they had.
            if (setLedLuminosityScale)
                foreach (HIO_LED hio_LED in HIO_LEDs)
                    hio_LED.SetLuminosityScale(LEDLuminosityScale);
        }
        
        /// <summary>
        /// Set the parent of this composite input
        /// </summary>
        public void SetParentComposite(IHumanInterfaceObjectComposite parentComposite)
        {
            ParentComposite = parentComposite;
            // Sets both parent references. Calling SetParent alone leaves ParentComposite as it
            // was, so the two can differ.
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
        /// Sorting method, by default sorts by <see cref="InputMapping"/> whose order is location in the <see cref="SimDeviceDefinition"/>
        /// Our location on the other hand is dependent on unity transform positions
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public int CompareTo(HumanInterfaceCompositeInput other)
        {
            // Equal mappings compare as 0, and List.Sort is not stable, so their relative order
            // after sorting is not kept.
            return InputMapping.CompareTo(other.InputMapping);
        }

        /// <summary>
        /// Composite inputs has to refresh its own state based on parent
        /// </summary>
        public abstract void RefreshCompositeInput();

        /// <summary>
        /// Set all the children the input has as having this parent
        /// </summary>
        public abstract void SetParentOnHIOs();

        /// <summary>
        /// Get the current color for the composite input
        /// This is used when LED is linked to multiple inputs, so LED can get the current color from the input
        /// </summary>
        public abstract Color GetCurrentColor(HIO_LED led);
    }
}
