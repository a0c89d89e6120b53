// Stands in for Modern UI Pack's UI Gradient effect (namespace Michsky.UI.ModernUIPack): a component that tints a UI graphic with a gradient.
using UnityEngine;

namespace Michsky.UI.ModernUIPack
{
    public class UIGradient : MonoBehaviour
    {
        public Gradient EffectGradient = new Gradient();
    }
}
