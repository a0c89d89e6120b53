/*
 * Passes the time through unchanged, only clamped to 0..1.
 */
using System;
using UnityEngine;

[Serializable]
public class TweenLinear : TweenBase
{
    protected override float Shape(float time) => Mathf.Clamp01(time);
}
