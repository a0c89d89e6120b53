using UnityEngine;

/// <summary>
/// Slider handle shapes: standard, square, or arrows pointing one way or both ways.
/// </summary>
public enum SliderHandleType{
    STANDARD,
    SQUARE,
    ARROWUPORLEFT,
    ARROWDOWNORRIGHT,
    ARROWBOTH
}
