using UnityEngine;

//Helps to override custom events for input handlers
public enum UIHandlerType{
    //Catch all, if attached to element, will be allowed to use all overrides in else if tree
    All,
    //Could be used for set delay for press overrides... Something
    Button,//1
    Toggle,//2
    Slider,//3
    /// <summary>
    /// indexSelector is 4, textureInput 6 and ColorInput 7; append new types at the end.
    /// </summary>
    indexSelector,
    stringInput,//5
    textureInput,
    ColorInput,
}
