using System;

/// <summary>
/// A tween chosen by its type in the inspector.
/// </summary>
[Serializable]
public class Tween
{
    public TweenType tweenType = TweenType.LINEAR;
    private TweenBase _tween;

    public float TweenValue(float time)
    {
        _tween ??= TweenBase.CreateNewTween(tweenType);
        return _tween == null ? time : _tween.TweenValue(time);
    }

    public void ResetInternalTimes()
    {
        _tween?.ResetInternalTimes();
    }
}
