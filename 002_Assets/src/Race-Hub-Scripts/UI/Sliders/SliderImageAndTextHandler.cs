/*
 * At Start, shows the text and hides the image if the text is non-empty; otherwise it shows the
 * image and hides the text.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class SliderImageAndTextHandler : MonoBehaviour
{
    public TextMeshProUGUI sliderText;
    public Image sliderImage;

    private void Start()
    {
        if (sliderText.text != "")
        {
            sliderText.gameObject.SetActive(true);
            sliderImage.gameObject.SetActive(false);
        }
        else
        {
            sliderText.gameObject.SetActive(false);
            sliderImage.gameObject.SetActive(true);
        }
    }
}
