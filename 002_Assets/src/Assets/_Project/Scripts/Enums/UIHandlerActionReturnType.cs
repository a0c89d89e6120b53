using UnityEngine;

//Support types for T value
public enum UIHandlerActionReturnType {
    /// <summary>
    /// None is 0, the default when no value type is set.
    /// </summary>
    None,
    Bool,
    Int,
    Float,
    String,
    Color,
}
