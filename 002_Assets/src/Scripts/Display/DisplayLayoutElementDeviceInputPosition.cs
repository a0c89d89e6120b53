/*
 * Moves an object between its starting world position and a target transform, in proportion to the
 * input. Setup records the starting position once, at Start. Each InputUpdated call maps the input
 * through the selected tween to a factor t and places the object at the interpolated point.
 */
using UnityEngine;

public class DisplayLayoutElementDeviceInputPosition : DisplayLayoutElementDeviceInputBase
{
    [SerializeField] private GameObject positionObject; //what object will receive the change in transform
    [SerializeField] private Transform positionTarget;
    [SerializeField] private TweenType positionChangeMethod;
    [SerializeField] private TweenLinear tweenLinear;
    [SerializeField] private TweenExponential tweenExponential;
    [SerializeField] private TweenSigmoid tweenSigmoid;
    private Vector3 currentPos;
    private Vector3 initialPostiton;

    /// <summary>
    /// Not assigned in this class; the tween used is chosen per call from positionChangeMethod.
    /// </summary>
    private TweenBase tween;

    protected override void InputUpdated(float input)
    {
        currentPos = GetTweenPosition(input);
        positionObject.transform.position = currentPos;
    }

    private Vector3 GetTweenPosition(float tweenTime)
    {
        var t = 0f;
        switch (positionChangeMethod)
        {
            case TweenType.NONE:
                // NONE returns the object's current position, so InputUpdated leaves the object
                // where it is.
                return positionObject.transform.position;
            case TweenType.LINEAR:
                t = tweenLinear.TweenValue(tweenTime);
                break;
            case TweenType.EXPONENTIAL:
                t = tweenExponential.TweenValue(tweenTime);
                break;
            case TweenType.SIGMOID:
                t = tweenSigmoid.TweenValue(tweenTime);
                break;
        }

        // Vector3.Slerp clamps t to 0–1 and blends the direction spherically and the length
        // linearly, so the path curves about the world origin rather than running straight. An
        // enum value that no case matches leaves t at 0, which gives the initial position.
        return Vector3.Slerp(initialPostiton, positionTarget.position, t);
    }

    protected override void Setup()
    {
        // Falls back to this component's own GameObject when no object is assigned.
        if (positionObject == null)
        {
            positionObject = gameObject;
            if (positionObject == null)
            {
                Debug.LogError("DisplayLayoutElementRotate- No rotation element found, disabling gameObject");
                gameObject.SetActive(false);
                return;
            }
        }

        // Captured once, so later moves are always measured from where the object stood at Start.
        initialPostiton = positionObject.transform.position;
    }
}
