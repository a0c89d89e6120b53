using UnityEngine;

public enum UIHandlerInteraction{
    //Almost all interaction types require full handling
    All,
    //Simple interaction types behave as sliders with single reaction to full press
    Press,
    /// <summary>
    /// Press is 1 and Drag 2; new members go after selectColor to keep these numbers.
    /// </summary>
    Drag,
    DragEnd,
    selectIndex,
    setString,
    setTexture,
    selectColor, //7
    //100 is for special cases and has very limited handling
    None = 100,
}
