using UnityEngine;

/// <summary>
/// Layout transition styles: none, instant in or out, or sliding in or out.
/// </summary>
public enum DisplayLayoutBaseAnimation{
    None,
    InstantOut,
    InstantIn,
    SlideIn,
    SlideOut,
}
