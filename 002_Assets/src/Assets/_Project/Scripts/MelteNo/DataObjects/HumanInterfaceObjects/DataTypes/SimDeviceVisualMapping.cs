using System;
using MyBox;

namespace Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects.DataTypes
{
    /// <summary>
    /// Mapping of a visual on the sim device, by its type and its index in that type
    /// </summary>
    [Serializable]
    public record SimDeviceVisualMapping : IComparable<SimDeviceVisualMapping>
    {
        public SimDeviceVisualType VisualType;

        /// <summary>
        /// Hidden in the inspector while VisualType is LEDButton, but it still takes part in
        /// sorting and record equality, so a leftover value there still matters.
        /// </summary>
        [ConditionalField("VisualType", true, SimDeviceVisualType.LEDButton)]
        public int Index;

        public SimDeviceVisualMapping(SimDeviceVisualType visualType, int index)
        {
            VisualType = visualType;
            Index = index;
        }

        /// <summary>
        /// Sorts by <see cref="VisualType"/> first, then by <see cref="Index"/>
        /// </summary>
        public int CompareTo(SimDeviceVisualMapping other)
        {
            if (ReferenceEquals(this, other))
                return 0;

            if (ReferenceEquals(other, null))
                return 1;

            // Visual type decides first; Index only orders visuals of the same type.
            int visualTypeComparison = VisualType.CompareTo(other.VisualType);
            if (visualTypeComparison != 0)
                return visualTypeComparison;

            return Index.CompareTo(other.Index);
        }
    }
}
