/*
 * Recognises a swipe in one configured direction. The touch path inside the window is split into
 * consecutive segments, and their directions are averaged, weighted by segment length. The gesture
 * fires when that mean direction lies within angleThreshold degrees of angle and the path speed
 * exceeds velocityThreshold.
 */
using Race_Hub_Scripts.MelteNo.XML;
using ServicesAndManagers;
using System;
using UnityEngine;

[Serializable]
public class DisplayTouchBehaviorSwipe : DisplayTouchBehaviorBase
{
    #region Serialized Fields

    [SerializeField] private float velocityThreshold = 1f;
    [SerializeField] private float angle = 0f;
    [SerializeField] private float angleThreshold = 15f;
    [SerializeField] private float currentVelocity;
    [SerializeField] private float currentAngle;

    #endregion

    #region Private Fields

    private float rawDistance;
    private float time;
    private float totalTime;
    private float rawAngle;
    #endregion

    #region Methods

    protected override bool HandleIncomingTouch()
    {
        currentVelocity = 0f;
        currentAngle = 0f;
        rawDistance = 0f;
        time = 0f;
        totalTime = 0f;
        rawAngle = 0f;

        if (temporalTouchPositions == null || temporalTouchPositions.Count < 2)
            return false;

        SerializableKeyValuePair<(Vector2, TouchInputType), DateTime> firstTouchPosition = temporalTouchPositions[0];
        SerializableKeyValuePair<(Vector2, TouchInputType), DateTime> lastTouchPosition = temporalTouchPositions[temporalTouchPositions.Count - 1];
        // Time span from the oldest to the newest sample; a zero span cannot yield a velocity, so
        // it is rejected.
        totalTime = (float)(firstTouchPosition.Value - lastTouchPosition.Value).TotalSeconds;
        if (totalTime <= 0)
            return false;

        float totalDistance = 0f;
        float weightedSinX = 0f;
        float weightedCosY = 0f;

        for (int i = 1; i < temporalTouchPositions.Count; i++)
        {
            var older = temporalTouchPositions[i - 1];
            var newer = temporalTouchPositions[i];

            // Entry i-1 is the later sample, so this vector points in the direction the finger
            // travelled.
            Vector2 movement = older.Key.Item1 - newer.Key.Item1;
            rawDistance = movement.magnitude;
            time = (float)(older.Value - newer.Value).TotalSeconds;

            if (time <= 0 || rawDistance <= 0)
                continue;

            // Summing sine and cosine times length gives a length-weighted mean direction. Short
            // jitter segments barely sway the result, and angles either side of 0/360 average
            // correctly instead of meeting at 180.
            float segmentAngle = GetClockwiseAngleFromUp(movement) * Mathf.Deg2Rad;

            weightedSinX += Mathf.Sin(segmentAngle) * rawDistance;
            weightedCosY += Mathf.Cos(segmentAngle) * rawDistance;
            totalDistance += rawDistance;
        }

        if (totalDistance <= 0f)
            return false;

        // Speed is total path length over the window span, not straight-line displacement, so a
        // curved path counts its full length.
        currentVelocity = totalDistance / totalTime;
        currentAngle = NormalizeAngle(Mathf.Atan2(weightedSinX, weightedCosY) * Mathf.Rad2Deg);
        rawAngle = currentAngle;

        float positiveAngle = NormalizeAngle(angle);
        float clampedAngleThreshold = Mathf.Clamp(angleThreshold, 0f, 180f);

        // need to be within the angle threshold of the configured angle to trigger
        if (Mathf.Abs(Mathf.DeltaAngle(positiveAngle, currentAngle)) > clampedAngleThreshold)
            return false;

        return currentVelocity > velocityThreshold;
    }

    private static float GetClockwiseAngleFromUp(Vector2 movement)
    {
        // Zero degrees is movement toward negative y, increasing clockwise. For example, (1,0)
        // gives 90, (0,1) gives 180 and (-1,0) gives 270.
        return NormalizeAngle(Mathf.Atan2(movement.x, -movement.y) * Mathf.Rad2Deg);
    }

    private static float NormalizeAngle(float value)
    {
        value %= 360f;
        if (value < 0f)
            value += 360f;
        return value;
    }
    #endregion
}
