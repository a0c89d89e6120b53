using System;

/// <summary>
/// This abstract class is used to declare that something can use colorResources to update a certain thing with
/// </summary>
[Serializable]
public abstract class ColorResource
{
    /// <summary>
    /// Applies colors according to the applicable ColorSytleName Class.
    /// </summary>
    public abstract bool ApplyColor();
}
