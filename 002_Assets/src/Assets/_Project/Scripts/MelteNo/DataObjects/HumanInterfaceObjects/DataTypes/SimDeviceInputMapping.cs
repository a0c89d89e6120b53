using System;

namespace Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects.DataTypes
{
    /// <summary>
    /// Mapping of an input on the sim device, by its type and its index in that type
    /// </summary>
    [Serializable]
    public record SimDeviceInputMapping : IComparable<SimDeviceInputMapping>
    {
        /// <summary>
        /// Sorting uses the numeric values of SimDeviceInputType, so reordering its members changes
        /// the order.
        /// </summary>
        public SimDeviceInputType InputType;
        public int Index;

        public SimDeviceInputMapping(SimDeviceInputType inputType, int index)
        {
            InputType = inputType;
            Index = index;
        }

        /// <summary>
        /// Sorts by <see cref="InputType"/> first, then by <see cref="Index"/>
        /// </summary>
        public int CompareTo(SimDeviceInputMapping other)
        {
            // The same instance is equal without comparing fields.
            if (ReferenceEquals(this, other))
                return 0;

            // A null mapping sorts before every mapping, so nulls come first in an ascending sort.
            if (ReferenceEquals(other, null))
                return 1;

            // Type decides first; Index only orders mappings of the same type.
            int inputTypeComparison = InputType.CompareTo(other.InputType);
            if (inputTypeComparison != 0)
                return inputTypeComparison;

            return Index.CompareTo(other.Index);
        }
    }
}
