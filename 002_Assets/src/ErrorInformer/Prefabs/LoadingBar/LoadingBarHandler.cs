/*
 * Shows loading progress by scaling a bar image's width from 0 to 1. With the test flag on, Update
 * raises a value each frame and wraps it back to zero after 1.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadingBarHandler : MonoBehaviour
{
    [SerializeField]
    private Image loadingBar;
    [SerializeField]
    private bool testEnable;
    
    private float testValue;

    private void Update()
    {
        if (testEnable)
        {
            // At 0.005 per frame a full sweep takes about 200 frames.
            testValue += 0.005f;
            if (testValue > 1)
                testValue = 0f;
            SetLoadingBarValueNormalized(testValue);
        }
    }

    public void SetLoadingBarValueNormalized(float normalizedValue)
    {
        // Only the X scale changes, so the bar's pivot decides which edge stays fixed while it
        // fills.
        loadingBar.rectTransform.localScale = new Vector3(normalizedValue, 1, 1);
    }
}
