using System;
using UnityEngine;

// This file contains the classes which contain colors or colorstyles.

// A colorstyle is a color with an accompanying name(enum) stored into it

// You can configure colorstyles in the Tempo Studio game object only.

// You are able to use over the top colors when styling displays with the colorstyledisplays by specificying colors

//Classes vs structs: https://stackoverflow.com/questions/13049/are-structs-more-efficient-than-objects-in-c-sharp

/// <summary>
/// This class contains a color and a reference of a  ColorStyleNames to color with.
/// If you add more colors you MUST use the colorpaletteutil button on the Tempo Studio objet to 
/// add new variables to the enum and csv parsed data
/// </summary>
[Serializable]
public class ColorStyle
{
    /// <summary>
    /// Lookups stop at the first entry with a given style, so each style name should appear once
    /// per array.
    /// </summary>
    public Color color;
    public ColorStyleNames colorStyle;
}

/// <summary>
/// This class contains a color and a reference of a  ColorStyleNamesDisplay to color with.
/// If you add more colors you MUST use the colorpaletteutil button to add new variables to the enum and csv parsed data
/// </summary>
[Serializable]
public class ColorStyleDisplay
{
    public Color color;
    public ColorStyleNamesDisplay colorStyle;
}

//Allow the same ColorStyles to work over each other
//ie. Primary3 is a color, and primary green is a style that applies a green color over primary3
[Serializable]
public class ColorStyleOffset
{
    /// <summary>
    /// These are per-channel multipliers. Left at their zero defaults, they turn any colour they
    /// are applied to into transparent black.
    /// </summary>
    public float r = 0f;
    public float g = 0f;
    public float b = 0f;
    public float a = 0f;
    public ColorStyleOffsets colorStyleOffset;

    /// <summary>
    /// Returned as a Vector4 so it can be multiplied component-wise into a Color.
    /// </summary>
    public Vector4 colorOffset()
    {
        return new Vector4(r, g, b, a);
    }
}
