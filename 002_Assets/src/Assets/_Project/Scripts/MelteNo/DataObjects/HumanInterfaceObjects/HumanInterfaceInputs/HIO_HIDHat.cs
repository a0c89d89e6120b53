using Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects.DataTypes;
using UnityEngine;

namespace Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects.HumanInterfaceInputs
{
    public class HIO_HIDHat : HumanInterfaceInput
    {
        /// <summary>
        /// Enum of the HID hat state
        /// </summary>
        public HatDirectionType HatDirection { get; private set; }
        
        /// <summary>
        /// Raw hat direction value, mostly just to directly compare with HID values
        /// </summary>
        public int HatDirectionRaw { get; private set; }

        public HIO_HIDHat(float orientation, Vector3 position, int hidMappingIndex, int compositeIndex) : base(orientation, position, new HIDInputMapping(HIDInputType.Hat, hidMappingIndex), compositeIndex)
        {
        }

        /// <summary>
        /// Set the hat direction state
        /// </summary>
        public bool SetHatDirection(HatDirectionType direction)
        {
            // Compares the enum, so the raw value is rewritten only on a real change and always
            // matches the enum.
            if (direction == HatDirection)
                return false;
            
            HatDirection = direction;
            HatDirectionRaw = (int)direction;
            return true;
        }
        
        /// <summary>
        /// Set the hat direction state
        /// Overload for the value being an int, this will convert direction to enum when called
        /// </summary>
        public bool SetHatDirection(int directionValue)
        {
            // Undefined values are dropped and also return false, so callers cannot tell a
            // rejected value from an unchanged one.
            if (!System.Enum.IsDefined(typeof(HatDirectionType), directionValue))
                return false;
            
            return SetHatDirection((HatDirectionType)directionValue);
        }
    }
}
