using UnityEngine;

/// <summary>
/// Values are positional: inserting a style shifts every later value by one, wherever a value is
/// kept as a number.
/// </summary>
public enum ColorStyleNames{
    PRIMARY,          //color
    PRIMARYBACKGROUND,//color
    PRIMARYTRANSPARENT,
    SECONDARY,        //color
    SECONDARYBACKGROUND,//color
    SECONDARYTRANSPARENT,
    ACCENT,           //color
    ACCENTBACKGROUND, //color
    TEXTNORMAL,       //color
    TEXTHIGHLIGHT,    //color
    TEXTSUBTLE,       //color
    TEXTBLACK,        //color
    BORDERNORMAL,     //color
    BORDERSUBTLE,     //color
    BORDERBLACK,      //color
    BACKGROUND,       //color
    BACKGROUNDSECONDARY,
    BORDERSURFACE,    //material
    FULLTRANSPARENT,
    LEDDEFAULTORANGE, //color 
    SLIDERGRADIENTDARK, //color
    SLIDERGRADIENTLIGHT, //color
    BSTRANSPARENT,    //color
    INFONORMAL,       //color
    INFOERRORMINOR,   //color
    INFOERRORSEVERE,  //color
    INFOCONFIRMATION, //color
    BACKGROUNDFADE,
    HALFPRIMARY,
    INFOCONFIRMATIONFADE,
    /// <summary>
    /// NONE stays 999 however many styles are added before it.
    /// </summary>
    NONE = 999
}
