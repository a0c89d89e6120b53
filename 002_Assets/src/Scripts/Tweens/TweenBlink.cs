using System;
using UnityEngine;

[Serializable]
public class TweenBlink : TweenBase
{
    //On in the first half of each whole step of time, off in the second
    protected override float Shape(float time) => Mathf.FloorToInt(time * 2f) % 2 == 0 ? 1f : 0f;
}
