/*
 * Raises the time, clamped to 0..1, to exponent: with 2, 0.5 gives 0.25.
 */
using System;
using UnityEngine;

[Serializable]
public class TweenExponential : TweenBase
{
    public float exponent = 2f;

    protected override float Shape(float time) => Mathf.Pow(Mathf.Clamp01(time), exponent);
}
