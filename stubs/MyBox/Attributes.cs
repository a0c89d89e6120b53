// Stand-in for MyBox's inspector attributes (ConditionalField, SearchableEnum, ReadOnly, ButtonMethod). They only
// steer Unity's inspector; here they are plain attributes that keep what they were given.
using System;
using UnityEngine;

namespace MyBox
{
    [AttributeUsage(AttributeTargets.Field)]
    public class ConditionalFieldAttribute : PropertyAttribute
    {
        public string[] FieldsToCheck { get; }
        public bool[] Inverse { get; }
        public object[] CompareValues { get; }
        public bool UseMethod { get; }

        public ConditionalFieldAttribute(string fieldToCheck, bool inverse = false, params object[] compareValues)
        {
            FieldsToCheck = new[] { fieldToCheck };
            Inverse = new[] { inverse };
            CompareValues = compareValues;
        }

        public ConditionalFieldAttribute(string[] fieldToCheck, bool[] inverse = null, params object[] compare)
        {
            FieldsToCheck = fieldToCheck;
            Inverse = inverse;
            CompareValues = compare;
        }

        public ConditionalFieldAttribute(bool useMethod, string method, bool inverse = false)
        {
            UseMethod = useMethod;
            FieldsToCheck = new[] { method };
            Inverse = new[] { inverse };
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SearchableEnumAttribute : PropertyAttribute { }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class ReadOnlyAttribute : PropertyAttribute { }

    public enum ButtonMethodDrawOrder { BeforeInspector, AfterInspector }

    [AttributeUsage(AttributeTargets.Method)]
    public class ButtonMethodAttribute : PropertyAttribute
    {
        public ButtonMethodDrawOrder DrawOrder { get; }

        public ButtonMethodAttribute(ButtonMethodDrawOrder drawOrder = ButtonMethodDrawOrder.AfterInspector)
        {
            DrawOrder = drawOrder;
        }
    }
}
