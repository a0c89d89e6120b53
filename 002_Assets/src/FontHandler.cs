/*
 * Serializable inspector entry that pairs a TextType with the font asset, font size and line
 * spacing given to labels of that type.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Settings;

[Serializable]
public class FontHandler
{
    [SerializeField]
    public TextType Type;
    [SerializeField] 
    public TMP_FontAsset font;
    [SerializeField] 
    public int fontSize;
    [SerializeField] 
    public int lineSpacing;
}
