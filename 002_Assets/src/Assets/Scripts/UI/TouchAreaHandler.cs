/*
 * Holds inspector references to the top and bottom fade images and the left and right touch areas
 * with their labels; it has no behaviour.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class TouchAreaHandler : MonoBehaviour
    {
        [SerializeField] public Image backgroundFadeTop;
        [SerializeField] public Image backgroundFadeBottom;

        [SerializeField] public Image touchAreaLeft;
        [SerializeField] public TextMeshProUGUI touchAreaLeftText;
        [SerializeField] public Image touchAreaRight;
        [SerializeField] public TextMeshProUGUI touchAreaRightText;
    }
}
