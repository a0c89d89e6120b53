// Stand-in for Modern UI Pack (namespace Michsky.UI.ModernUIPack): its UIGradient effect, which tints a graphic
// with a gradient. Nothing is drawn here; the effect keeps its gradient.
using UnityEngine;
using UnityEngine.EventSystems;

namespace Michsky.UI.ModernUIPack
{
    public class UIGradient : UIBehaviour
    {
        [SerializeField] private Gradient _effectGradient = new Gradient();

        public Gradient EffectGradient { get => _effectGradient; set => _effectGradient = value; }
    }
}
