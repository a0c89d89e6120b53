using MyBox;
using System;
using UnityEngine;

/// <summary>
/// Handles what identifiers, what interaction and what type etc, a control is sending and receiving
/// </summary>
[Serializable]
public class ControlWrapperInfo
{
    [SearchableEnum] public UIIdentifier identifier;
    [SearchableEnum] public UIHandlerInteraction interaction;
    [SearchableEnum] public UIHandlerType type;

    //used to disambiguate same identifier listening to the same interaction like setValue.
    //Showing up as double color swap, since it's Value and Value. Both are setValue. Now we can set value like object background and object border...
    public Type valueType;

    /// <summary>
    /// Full constructor with all parameters. This will not match any other interaction and will be a bit more specific.
    /// </summary>
    /// <param name="identifier"> This will always be compared </param>
    /// <param name="interaction"> If 'All' it will match with all interactions </param>
    /// <param name="type"> If 'All' it will match with all types </param>
    public ControlWrapperInfo(UIIdentifier identifier, UIHandlerInteraction interaction, UIHandlerType type, Type valueType = null)
    {
        this.identifier = identifier;
        this.interaction = interaction;
        this.type = type;
        this.valueType = valueType;
    }

    /// <summary>
    /// Constructor to easier match with identifier and type. This will potentially match way more than the full constructor.
    /// </summary>
    /// <param name="identifier"> This will always be compared </param>
    /// <param name="valueType"> One out of many way of specifying what this control is supposed to do. Good for extra specificity. </param>
    public ControlWrapperInfo(UIIdentifier identifier, Type valueType)
    {
        this.identifier = identifier;
        interaction = UIHandlerInteraction.All;
        type = UIHandlerType.All;
        this.valueType = valueType;
    }

    /// <summary>
    /// Constructor to only match with identifier. This will potentially match way more than the full constructor.
    /// </summary>
    /// <param name="identifier"> This will always be compared </param>
    public ControlWrapperInfo(UIIdentifier identifier)
    {
        this.identifier = identifier;
        interaction = UIHandlerInteraction.All;
        type = UIHandlerType.All;
        valueType = null;
    }

    /// <summary>
    /// 'All' and a null valueType act as wildcards, so an info built only from an identifier
    /// matches every info with that identifier.
    /// </summary>
    public virtual bool Equals(ControlWrapperInfo other)
    {
        if (other == null) return false;

        var equalNames = EqualsWithoutValueTypes(other);

        // Compares exact Type identity, so a subclass does not match its base type. A null on
        // either side matches any type.
        var equalTypesOrAny = (valueType == other.valueType ||
                               valueType == null ||
                               other.valueType == null);

        return equalNames && equalTypesOrAny;
    }

    /// <summary>
    /// Determines whether an identifier, interaction and UIHandlerType is equal to another, disregarding the valueType
    /// </summary>
    /// <param name="other"> The UIIdentifier, UIhandlerInteraction and UIHandlerType to compare </param>
    /// <returns> If identifiers, interaction and UIHandlerType are equal or any is 'all' return true, else return false </returns>
    public virtual bool EqualsWithoutValueTypes(ControlWrapperInfo other)
    {
        if (other == null) return false;
        
        var equalNames = identifier == other.identifier;
        // 'All' on either side matches any interaction, so the comparison works the same in both
        // directions.
        var equalNamesOrAny = interaction == other.interaction || interaction == UIHandlerInteraction.All || other.interaction == UIHandlerInteraction.All;
        var equalTypesOrAny = type == other.type || type == UIHandlerType.All || other.type == UIHandlerType.All;
        
        return equalNames && equalNamesOrAny && equalTypesOrAny;
    }

    /// <summary>
    /// valueType is left out of this text.
    /// </summary>
    public override string ToString()
    {
        return $"identifier: {identifier.ToString()}, interaction: {interaction.ToString()}, type: {type.ToString()}";
    }

    public override int GetHashCode()
    {
        // valueType is left out, so infos that differ only in valueType share a hash.
        return HashCode.Combine((int)identifier, (int)interaction, (int)type);
    }
}
