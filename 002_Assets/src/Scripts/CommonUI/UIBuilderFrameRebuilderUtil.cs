/*
 * Forces Unity's layout system to recalculate a builder frame's RectTransform immediately, so its
 * size is current before returning.
 */
using Race_Hub_Scripts.Services;
using ServicesAndManagers;
using UnityEngine;
using UnityEngine.UI;

public class UIBuilderFrameRebuilderUtil : SingletonMonoBehaviour<UIBuilderFrameRebuilderUtil>
{
    public static void RebuildFrame(UIBuilderFrame frame)
    {
        LayoutRebuilder.ForceRebuildLayoutImmediate(frame.gameObject.GetComponent<RectTransform>());
    }
}
