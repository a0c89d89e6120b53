using System;
using UnityEngine;

[Serializable]
public class TweenLogarithmic : TweenBase
{
    //log10(1 + 9t): 0 at 0, 1 at 1, rising fast first
    protected override float Shape(float time) => Mathf.Log10(1f + 9f * Mathf.Clamp01(time));
}
