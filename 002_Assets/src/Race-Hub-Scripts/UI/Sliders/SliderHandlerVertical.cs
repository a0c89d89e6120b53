/*
 * Holds a slider handler and a text label; no behavior.
 */
using UnityEngine;
using TMPro;

public class SliderHandlerVertical : MonoBehaviour
{
    public SliderHandler slider;
    public TextMeshProUGUI text;
}
