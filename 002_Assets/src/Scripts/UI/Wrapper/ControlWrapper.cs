using System;
using MyBox;
using UnityEngine;

/// <summary>
/// A control wrapper with its identifier and handler type: gets its states from the UIBus under that identifier and
/// publishes the user's interactions with it.
/// </summary>
public abstract class ControlWrapper : ControlWrapperBase
{
    [SearchableEnum] [SerializeField] private UIIdentifier identifier;
    [SerializeField] private UIHandlerType handlerType = UIHandlerType.All;

    protected ActionListWithT<bool> selectedStateChangedActions = new ActionListWithT<bool>();

    public UIIdentifier Identifier
    {
        get => identifier;
        set => identifier = value;
    }

    public override ControlWrapperInfo GetControlWrapperInfo()
    {
        return new ControlWrapperInfo(identifier, UIHandlerInteraction.All, handlerType);
    }

    public virtual bool GetSelectedState() => false;

    public void AddSelectedStateChangedAction(Action<bool> action)
    {
        selectedStateChangedActions.AddAction(action);
    }

    protected void PublishUserInteraction(UIHandlerInteraction interaction)
    {
        UIBus.PublishUserInteraction(new ControlWrapperInfo(identifier, interaction, handlerType));
    }

    protected void PublishUserInteractionWithValue<T>(UIHandlerInteraction interaction, T value)
    {
        UIBus.PublishUserInteractionWithValue(new ControlWrapperInfo(identifier, interaction, handlerType, typeof(T)), value);
    }
}
