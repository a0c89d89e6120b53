using System;
using UnityEngine;

[Serializable]
public class TweenSigmoid : TweenBase
{
    public float steepness = 10f;

    //Logistic curve around 0.5, stretched so that 0 gives 0 and 1 gives 1
    protected override float Shape(float time)
    {
        float low = Logistic(0f);
        float high = Logistic(1f);
        return (Logistic(Mathf.Clamp01(time)) - low) / (high - low);
    }

    private float Logistic(float t) => 1f / (1f + Mathf.Exp(-steepness * (t - 0.5f)));
}
