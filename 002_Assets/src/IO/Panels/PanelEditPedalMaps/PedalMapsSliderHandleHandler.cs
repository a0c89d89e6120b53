/*
 * Animates a RectTransform's uniform scale toward a larger or a smaller target. ScaleUp and
 * ScaleDown only set the direction and start the animation; Update then eases the scale each frame
 * and snaps it to the target once it is close enough.
 */
using UnityEngine;

public class PedalMapsSliderHandleHandler : MonoBehaviour
{
    public float scaleUpScale;
    public float scaleDownScale;
    public float scaleFactor = 0.05f;
    public float scaleClosenessBeforeStopping = 0.01f;

    public RectTransform transformToScale;

    private bool scaleDirection;
    private bool scaleActive;
    private Vector3 scaleUpScaleVector;
    private Vector3 scaleDownScaleVector;

    private void Start()
    {
        // The target vectors are built once here, so changing scaleUpScale or scaleDownScale later
        // has no effect.
        scaleUpScaleVector = new Vector3(scaleUpScale, scaleUpScale, scaleUpScale);
        scaleDownScaleVector = new Vector3(scaleDownScale, scaleDownScale, scaleDownScale);
    }

    public void ScaleUp()
    {
        scaleDirection = true;
        scaleActive = true;
    }
    public void ScaleDown()
    {
        scaleDirection = false;
        scaleActive = true;
    }

    void Update()
    {
        if (scaleActive)
        {
            if (scaleDirection)
            {
                // With a uniform current scale, both vectors lie on one diagonal and Slerp moves
                // the size 5% of the remaining gap each frame. Going from 1 to 1.2, the first
                // frame gives 1.01. The speed depends on frame rate.
                transformToScale.localScale = Vector3.Slerp(transformToScale.localScale, scaleUpScaleVector, scaleFactor);
                // Only X is checked. With a target of 1.2 and closeness of 0.01, it stops once X
                // passes 1.19 and snaps to 1.2.
                if (transformToScale.localScale.x > scaleUpScale - scaleClosenessBeforeStopping)
                {
                    scaleActive = false;
                    transformToScale.localScale = scaleUpScaleVector;
                }
            }
            else
            {
                transformToScale.localScale = Vector3.Slerp(transformToScale.localScale, scaleDownScaleVector, scaleFactor);
                if (transformToScale.localScale.x < scaleDownScale + scaleClosenessBeforeStopping)
                {
                    scaleActive = false;
                    transformToScale.localScale = scaleDownScaleVector;
                }
            }
        }
    }
}
