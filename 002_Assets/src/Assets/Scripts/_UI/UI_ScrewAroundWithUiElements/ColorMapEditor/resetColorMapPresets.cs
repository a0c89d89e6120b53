/*
 * Sets the image color of three preset buttons to opaque white, which shows each button's sprite
 * untinted.
 */
using UnityEngine;
using UnityEngine.UI;

public class resetColorMapPresets : MonoBehaviour
{
    public Button presetbtn1;
    public Button presetbtn2;
    public Button presetbtn3;

    public void resetColor()
    {
      presetbtn1.image.color = new Color(1f, 1f, 1f, 1f);
      presetbtn2.image.color = new Color(1f, 1f, 1f, 1f);
      presetbtn3.image.color = new Color(1f, 1f, 1f, 1f);
    }
}
