using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A curve from a time (or a value) to 0..1. The input is first brought into 0..1 over normalizationRangeMin..Max
/// when normalizeTweenTime is set, then scaled by timeScale, then shaped by the tween; invertTween mirrors the result.
/// </summary>
[Serializable]
public abstract class TweenBase
{
    private static readonly Dictionary<TweenType, Type> TweenObjectTypes = new Dictionary<TweenType, Type>
    {
        { TweenType.LINEAR, typeof(TweenLinear) },
        { TweenType.EXPONENTIAL, typeof(TweenExponential) },
        { TweenType.LOGARITHMIC, typeof(TweenLogarithmic) },
        { TweenType.SIGMOID, typeof(TweenSigmoid) },
        { TweenType.BLINK, typeof(TweenBlink) },
    };

    public float normalizationRangeMin = 0f;
    public float normalizationRangeMax = 1f;
    public bool normalizeTweenTime;
    public float timeScale = 1f;
    public bool invertTween;

    public float TweenValue(float tweenTime)
    {
        if (normalizeTweenTime)
            tweenTime = NormalizationUtil.GetNormalizedValue(tweenTime, normalizationRangeMin, normalizationRangeMax);
        float value = Shape(tweenTime * timeScale);
        return invertTween ? 1f - value : value;
    }

    protected abstract float Shape(float time);

    public virtual void ResetInternalTimes()
    {
    }

    public static Type GetTweenObjectType(TweenType tweenType)
    {
        return TweenObjectTypes.TryGetValue(tweenType, out Type type) ? type : null;
    }

    public static TweenBase CreateNewTween(TweenType tweenType)
    {
        Type type = GetTweenObjectType(tweenType);
        return type == null ? null : (TweenBase)Activator.CreateInstance(type);
    }
}
