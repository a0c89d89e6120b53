using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Exists for designers to add the color style combination with monobehaviour in the editor
/// </summary>
/// <typeparam name="T"></typeparam>
public class ColorStyleWithOffset<T> : MonoBehaviour where T : Enum
{
    public T colorStyle;
    public ColorStyleOffsets colorStyleOffset;

    /// <summary>
    /// Pairs the style with its offset so both travel together. An offset of NONE means no scaling.
    /// </summary>
    public KeyValuePair<T, ColorStyleOffsets> GetStyle()
    {
        return new KeyValuePair<T, ColorStyleOffsets>(colorStyle, colorStyleOffset);
    }
}
