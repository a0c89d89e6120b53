/*
 * Shows and hides a loading overlay (the input locker) and its spinner, title, message text and
 * loading bar from any thread. Each public static setter acts directly when ThreadService reports
 * that the caller is on the main thread, and defers the change otherwise. Deferred visibility
 * changes are queued as a target state plus a function that fetches the object, and Update drains
 * that queue on the main thread. Message text and loading bar value are instead kept in a field
 * with a pending flag, so only the latest value before the next Update is applied.
 */
using System;
using System.Collections.Concurrent;
using MyBox;
using ServicesAndManagers;
using TMPro;
using UI;
using UnityEngine;
using UtilsGeneric;

public class InputLockerManager : SingletonMonoBehaviour<InputLockerManager>
{
    [SerializeField] private RandomStringInText messageText;

    [SerializeField] private TextMeshProUGUI title;

    [SerializeField] private LoadingBarHandler loadingBarHandler;

    [SerializeField] private GameObject spinner;

    [SerializeField] private GameObject inputLocker;

    /// <summary>
    /// Pending flag and value for the loading bar, set off the main thread and consumed once by
    /// Update; setMessageText and messageTextString work the same way for the message.
    /// </summary>
    private bool updateLoadingBarValue;

    private float loadingBarValueNew;

    private bool setMessageText;

    private string messageTextString;

    /// <summary>
    /// Filled by the Async helpers from any thread; ConcurrentQueue lets other threads enqueue
    /// while Update dequeues.
    /// </summary>
    private readonly ConcurrentQueue<GameObjectFetcherAndEnableState> _elementChangeQueue =
        new ConcurrentQueue<GameObjectFetcherAndEnableState>();

    private void Update()
    {
        // Drains every queued change in queue order, including any added while the loop is
        // running.
        while (_elementChangeQueue.Count != 0)
            if (_elementChangeQueue.TryDequeue(out var action))
            {
                var gameObjectToChange = GameObjectFetcherUtil.GetGameObject(action.FetcherFunc);
                // Hiding the locker itself goes through DisableInputLocker, so the overlay's parts
                // are reset just as on a direct call.
                if (gameObjectToChange == inputLocker && !action.Enabled)
                {
                    DisableInputLocker();
                }
                else
                {
                    gameObjectToChange.SetActive(action.Enabled);
                }
            }

        if (updateLoadingBarValue)
        {
            updateLoadingBarValue = false;
            SetLoadingBarValueNormalized(loadingBarValueNew);
        }

        if (setMessageText)
        {
            setMessageText = false;
            // A null text becomes an empty string here, unlike the direct path in
            // SetMessageTextString.
            messageText.text.text = messageTextString ?? string.Empty;
        }
    }

    public static void EnableInputLocker()
    {
        if (!ThreadService.IsCallerMainThread(true))
        {
            EnableInputLockerAsync();
            return;
        }

        Instance.inputLocker.SetActive(true);
    }


    private static void EnableInputLockerAsync()
    {
        // The lambda defers reading Instance.inputLocker until the entry is handled on the main
        // thread.
        Instance._elementChangeQueue.Enqueue(new GameObjectFetcherAndEnableState(true, () => Instance.inputLocker));
    }


    public static void DisableInputLocker()
    {
        if (!ThreadService.IsCallerMainThread(true))
        {
            DisableInputLockerAsync();
            return;
        }

        // Before hiding, the overlay is reset to its default layout for the next time it shows:
        // spinner, title and message visible, loading bar hidden.
        SetSpinnerEnable(true);
        SetTitleEnable(true);
        SetMessageTextEnable(true);
        SetLoadingBarEnable(false);

        Instance.inputLocker.SetActive(false);
    }

    private static void DisableInputLockerAsync()
    {
        Instance._elementChangeQueue.Enqueue(new GameObjectFetcherAndEnableState(false, () => Instance.inputLocker));
    }

    public static void SetMessageTextEnable(bool state)
    {
        if (!ThreadService.IsCallerMainThread(true))
        {
            SetMessageTextEnableAsync(state);
            return;
        }

        Instance.messageText.gameObject.SetActive(state);
    }


    protected static void SetMessageTextEnableAsync(bool state)
    {
        Instance._elementChangeQueue.Enqueue(
            new GameObjectFetcherAndEnableState(state, () => Instance.messageText.gameObject));
    }

    public static void SetMessageTextString(string text)
    {
        if (!ThreadService.IsCallerMainThread(true))
        {
            SetMessageTextStringAsync(text);
            return;
        }

        Instance.messageText.text.text = text;
    }

    private static void SetMessageTextStringAsync(string text)
    {
        Instance.messageTextString = text;
        Instance.setMessageText = true;
    }

    public static void SetTitleEnable(bool state)
    {
        if (!ThreadService.IsCallerMainThread(true))
        {
            SetTitleEnableAsync(state);
            return;
        }

        Instance.title.gameObject.SetActive(state);
    }

    private static void SetTitleEnableAsync(bool state)
    {
        Instance._elementChangeQueue.Enqueue(
            new GameObjectFetcherAndEnableState(state, () => Instance.title.gameObject));
    }

    public static void SetLoadingBarEnable(bool state)
    {
        if (!ThreadService.IsCallerMainThread(true))
        {
            SetLoadingBarEnableAsync(state);
            return;
        }

        Instance.loadingBarHandler.gameObject.SetActive(state);
    }

    private static void SetLoadingBarEnableAsync(bool state)
    {
        Instance._elementChangeQueue.Enqueue(
            new GameObjectFetcherAndEnableState(state, () => Instance.loadingBarHandler.gameObject));
    }

    public static void SetSpinnerEnable(bool state)
    {
        if (!ThreadService.IsCallerMainThread(true))
        {
            SetSpinnerEnableAsync(state);
            return;
        }

        Instance.spinner.SetActive(state);
    }

    private static void SetSpinnerEnableAsync(bool state)
    {
        Instance._elementChangeQueue.Enqueue(
            new GameObjectFetcherAndEnableState(state, () => Instance.spinner.gameObject));
    }

    public static void SetLoadingBarValueNormalized(float normalizedValue)
    {
        if (!ThreadService.IsCallerMainThread(true))
        {
            SetLoadingBarValueNormalizedAsync(normalizedValue);
            return;
        }

        Instance.loadingBarHandler.SetLoadingBarValueNormalized(normalizedValue);
    }

    private static void SetLoadingBarValueNormalizedAsync(float normalizedValue)
    {
        // Only the most recent value survives; earlier values set before the next Update are
        // overwritten.
        Instance.updateLoadingBarValue = true;
        Instance.loadingBarValueNew = normalizedValue;
    }


    public static bool IsInputLockerActive()
    {
        // Off the main thread this logs an error with the stack trace and returns false instead of
        // reading the object.
        if (!ThreadService.IsCallerMainThread(false))
        {
            Race_Hub_Scripts.Services.ErrorInformer.AddMessageWithTrace(
                "This method can only be called from the main thread!! Please call the async version instead",
                Environment.StackTrace);
            return false;
        }

        return Instance.inputLocker.activeSelf;
    }
}

/// <summary>
/// Pairs a target active state with a function that returns the GameObject to change; serves as the
/// queue entry for deferred visibility changes.
/// </summary>
public class GameObjectFetcherAndEnableState
{
    public bool Enabled { get; }

    public Func<GameObject> FetcherFunc { get; }

    public GameObjectFetcherAndEnableState(bool enabled, Func<GameObject> fetcherFunc)
    {
        Enabled = enabled;
        FetcherFunc = fetcherFunc;
    }
}
