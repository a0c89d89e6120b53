/*
 * Serializable holder for the image, sprite and label lists a list-mode button drives.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ButtonWrapperDataLists
{
    [SerializeField] public List<ImageWrapper> _buttonImages;
    [SerializeField] public List<Sprite> _buttonSprites;
    [SerializeField] public List<LabelWrapper> _labels;
}
