// Stand-in for Unity's uGUI layout and canvas parts (UnityEngine.UI: LayoutElement, LayoutGroup and its
// Horizontal/Vertical/Grid kinds, ContentSizeFitter, LayoutRebuilder, ScrollRect, CanvasScaler, GraphicRaycaster).
// They keep their settings; there is no layout pass, so rebuilding changes nothing; the raycaster hit-tests the
// graphics' rectangles.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class LayoutElement : UIBehaviour
    {
        public bool ignoreLayout { get; set; }
        public float minWidth { get; set; } = -1;
        public float minHeight { get; set; } = -1;
        public float preferredWidth { get; set; } = -1;
        public float preferredHeight { get; set; } = -1;
    }

    public abstract class LayoutGroup : UIBehaviour
    {
        [SerializeField] protected RectOffset m_Padding = new RectOffset();
        public RectOffset padding { get => m_Padding; set => m_Padding = value; }
        public TextAnchor childAlignment { get; set; }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }
        public bool childForceExpandWidth { get; set; } = true;
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class GridLayoutGroup : LayoutGroup
    {
        public Vector2 spacing { get; set; }
        public int constraintCount { get; set; } = 2;
    }

    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode { Unconstrained = 0, MinSize = 1, PreferredSize = 2 }

        public FitMode horizontalFit { get; set; }
        public FitMode verticalFit { get; set; }
    }

    public static class LayoutRebuilder
    {
        /// <summary>
        /// Does nothing in this stub, unlike Unity, which recalculates and applies the layout of
        /// the given root and its children at once.
        /// </summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }

    public class ScrollRect : UIBehaviour
    {
        [SerializeField] private RectTransform m_Content;
        private Vector2 m_NormalizedPosition = new Vector2(0, 1);

        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }

        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();
        public RectTransform content { get => m_Content; set => m_Content = value; }
        /// <summary>
        /// Only the clamped value is stored and reported to onValueChanged. The content rect is
        /// never moved, whereas setting this in Unity shifts the content.
        /// </summary>
        public Vector2 normalizedPosition
        {
            get => m_NormalizedPosition;
            set
            {
                var clamped = new Vector2(Mathf.Clamp01(value.x), Mathf.Clamp01(value.y));
                if (clamped == m_NormalizedPosition) return;
                m_NormalizedPosition = clamped;
                onValueChanged.Invoke(clamped);
            }
        }
        public float verticalNormalizedPosition
        {
            get => m_NormalizedPosition.y;
            set => normalizedPosition = new Vector2(m_NormalizedPosition.x, value);
        }
    }

    public class CanvasScaler : UIBehaviour
    {
        public Vector2 referenceResolution { get; set; } = new Vector2(800, 600);
    }

    public class GraphicRaycaster : BaseRaycaster
    {
        /// <summary>The raycast-target graphics of its canvas whose rectangle holds the pointer, topmost (drawn last) first.</summary>
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            var graphics = GetComponentsInChildren<Graphic>();
            for (var i = graphics.Length - 1; i >= 0; i--)
            {
                var g = graphics[i];
                if (!g.raycastTarget || !g.isActiveAndEnabled || g.rectTransform == null) continue;
                if (RectTransformUtility.RectangleContainsScreenPoint(g.rectTransform, eventData.position))
                    resultAppendList.Add(new RaycastResult { gameObject = g.gameObject });
            }
        }
    }
}
