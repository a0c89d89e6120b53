using MyBox;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Must use if list of matches should be accessible in the editor
/// </summary>
/// <typeparam name="T"></typeparam>
[Serializable]
public class UIIdentifierMatches<T>
{
    [SerializeField] private List<UIIdentifierMatchType<T>> matches = new();

    private ActionListWithT<T> subscriptions = new();
    private bool initialized;

    /// <summary>
    /// All entries subscribe to the bus lazily, on the first Subscribe call. Entries added to
    /// matches after that point are never subscribed.
    /// </summary>
    private void Init()
    {
        HandleSubscriptions();
    }

    private void HandleSubscriptions()
    {
        foreach (var uiIdentifierMatch in matches) uiIdentifierMatch.Subscribe(RunSubscriptions);
    }

    /// <summary>
    /// Each entry is subscribed to the bus only once, however many actions are added.
    /// </summary>
    public void Subscribe(Action<T> action)
    {
        if (!initialized)
        {
            Init();
            initialized = true;
        }

        subscriptions.AddAction(action);
    }

    private void RunSubscriptions(T value)
    {
        subscriptions.RunActions(value);
    }
}

/// <summary>
/// Used to define matches in inspector. Very useful for defining why a certain action has to happen in certain cases. Drag out the subscriptions to the correct functions!
/// </summary>
/// <typeparam name="T"></typeparam>
[Serializable]
public class UIIdentifierMatchType<T>
{
    [SerializeField] [SearchableEnum] public UIIdentifier identifier;
    [SerializeField] [SearchableEnum] public UIHandlerInteraction interaction;
    [SerializeField] [SearchableEnum] public UIHandlerType type;
    [SerializeField] public T match;

    private ActionListWithT<T> subscriptions = new();
    private bool initialized;

    public void Init()
    {
        HandleSubscriptions();
    }

    private void HandleSubscriptions()
    {
        // When the interaction fires, every subscriber receives this entry's match value.
        UIBus.SubscribeToUserInteraction(() => { subscriptions.RunActions(match); }, identifier, interaction, type);
    }

    /// <summary>
    /// The bus subscription is created lazily here, on the first Subscribe; later calls only add
    /// actions.
    /// </summary>
    public void Subscribe(Action<T> action)
    {
        if (!initialized)
        {
            Init();
            initialized = true;
        }

        subscriptions.AddAction(action);
    }
}
