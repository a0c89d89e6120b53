/*
 * Serializable pairing of a handle type with its sprite; validate reports whether the stored type
 * equals the one requested.
 */
using UnityEngine;

[System.Serializable]
public class SliderHandle
{
    [SerializeField] private SliderHandleType handleType;
    [SerializeField] private Sprite handleSprite;

    public bool validate(SliderHandleType handleTypeValidate)
    {
        if (handleType == handleTypeValidate) return true;

        return false;
    }

    public Sprite GetSprite()
    {
        return handleSprite;
    }
}
