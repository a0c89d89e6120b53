/*
 * Copies the picker's picked colour onto this object's Image every frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShowColorResult : MonoBehaviour
{
    public ColorPicker cPicker;

    void Update()
    {
        GetComponent<Image>().color = cPicker.pickedColor;
    }
}
