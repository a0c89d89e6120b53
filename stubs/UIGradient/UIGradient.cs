// Stands in for the UI Gradient effect asset: a component that tints a UI graphic with a gradient.
using UnityEngine;

public class UIGradient : MonoBehaviour
{
    public Gradient EffectGradient = new Gradient();
}
