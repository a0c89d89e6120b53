using UnityEngine;

//This will be used in future for unifying list of buttons on device
public enum UIIDIdentifiers{
    /// <summary>
    /// None is 0, the default for an unset identifier.
    /// </summary>
    None,
    TopMenuButton,//1
    LeftMenuButton,//2
    RadioButton,//3
    DropdownMenuItem,//4
    SliderPip,//5
    CalibrationSlider,//6
    CalibrationFill,//7
}
