/*
 * Each frame sets every listed slider to a random value, from 0 to 1, or from -1 to 1 for center
 * sliders; with checkRangeSanity, Start widens each bound by one so out-of-range values reach
 * SetSliderValue's checks.
 */
using UnityEngine;

public class SliderUsageTest : MonoBehaviour
{
    public SliderHandler[] sliders;
    private float sliderMax = 1f;
    private float sliderMinFromCenter = -1f;
    public bool checkRangeSanity = false;
    private float sliderMin = 0;

    private void Start()
    {
        if (checkRangeSanity)
        {
            sliderMin--;
            sliderMax++;
            sliderMinFromCenter--;
        }
    }

    private void Update()
    {
        foreach (var slider in sliders)
        {
            if(!slider.slideFromCenter)
                slider.SetSliderValue(Random.Range(sliderMin, sliderMax));
            else
            {
                slider.SetSliderValue(Random.Range(sliderMinFromCenter, sliderMax));
            }
            
            
        }
    }
}
