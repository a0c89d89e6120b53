/*
 * Drives one on-screen notification: its state changes, played as tween playlists, and its text,
 * tint and sprites. Awake runs Setup, which prepares each playlist and wires the END and ALTEND
 * playlists to callbacks that remove this notification from MediatorDisplayLayout's active list.
 * Awake then assigns an ID from a counter shared by all instances. Play records the new state,
 * registers the notification as active, restarts the matching playlist and stops all others. The
 * initial, idle and resume helpers skip the call when already in that state. PlayDemo chains a
 * separate list of playlists end to end.
 */
using System.Collections.Generic;
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.MelteNo.XML;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.UI;
using Display;
using MyBox;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using GameDataWrapper = Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;

public class DisplayLayoutNotificationHandler : DisplayLayout
{
	[SerializeField] private List<Graphic> graphics;
	[SerializeField] private List<Graphic> graphicsNonTint;
	[SerializeField] private List<TextMeshProUGUI> textDataNames;
	[SerializeField] private List<TextMeshProUGUI> textDataValues;
	/// <summary>
	/// Public because DisplayNotificationHandler reads it to decide whether an ended notification
	/// should replay.
	/// </summary>
	public LayoutNotificationStates currentState = LayoutNotificationStates.NONE;
	[SerializeField] private LayoutNotificationStates initialState = LayoutNotificationStates.NONE;
	[SerializeField] private LayoutNotificationStates idleState = LayoutNotificationStates.NONE;
	[SerializeField] private LayoutNotificationStates resumeState = LayoutNotificationStates.NONE;

	/// <summary>
	/// Maps each state to the playlist played on entering it. A state can have more than one entry,
	/// and all of them play.
	/// </summary>
	[SerializeField]
	private List<SerializableKeyValuePair<LayoutNotificationStates, TweenPlaylistScripter>>
		tweenPlaylistScripters;

	[SerializeField] private List<GraphicsAutoColorBrightness> autoBrightness;
	public int priority = 100;
	[SerializeField] private string notificationID;
	/// <summary>
	/// Static, so it is shared by every instance. Each Awake takes the next number, which gives
	/// each notification a distinct string ID within a run.
	/// </summary>
	private static int nextID = 0;
	private Coroutine topTextRoutine;
	private Coroutine centerTextRoutine;

	public DisplayNotificationType type { get; private set; }

	private void Awake()
	{
		Setup();
		notificationID = nextID.ToString();
		nextID++;
	}

	private void Start()
	{
		// The initial state is played only when one is configured. With NONE, the notification
		// waits for an explicit Play.
		if (initialState != LayoutNotificationStates.NONE)
		{
			PlayInitialState();
		}
	}

	public virtual void Setup()
	{
		foreach (var keyValuePair in tweenPlaylistScripters)
		{
			if (keyValuePair == null)
			{
				continue;
			}

			// Each playlist is set up before its end callbacks are attached.
			keyValuePair.Value.Setup();
			if (keyValuePair.Key == LayoutNotificationStates.END)
			{
				// When the END playlist finishes, this notification is removed from the mediator's
				// active list.
				keyValuePair.Value.SetEndPlaybackAction(EndPlaybackAction);
			}

			if (keyValuePair.Key == LayoutNotificationStates.ALTEND)
			{
				keyValuePair.Value.SetAltEndPlayBackAction(AltEndPlayBackAction);
			}
		}
	}

	public void PlayInitialState()
	{
		// The early return keeps repeated calls from restarting a playlist that is already
		// running.
		if (currentState == initialState)
		{
			return;
		}

		Play(initialState);
	}

	public void PlayIdleState()
	{
		if (currentState == idleState)
		{
			return;
		}

		Play(idleState);
	}

	public void PlayResumeState()
	{
		if (currentState == resumeState)
		{
			return;
		}

		Play(resumeState);
	}

	/// <summary>
	/// Looks up the display name and current value for the identifier, then shows them through the
	/// string overload.
	/// </summary>
	public void SetNotificationText(GameDataWrapper.GameDataIdentifier identifier)
	{
		string notificationDataName =
			GameDataMediator.GetGameDataIdentifierHumanFriendlyNameAsString(identifier);
		string notificationDataValue =
			GameDataMediator.GetGameDataString(identifier, DictEnums.DEFAULT);

		SetNotificationText(notificationDataName, notificationDataValue);
	}

	/// <summary>
	/// Function that checks and processes the given dataName string and that dataValue string to display the objects.
	/// Leave the dataValue string empty if you don't want any value in there 
	/// </summary>
	public void SetNotificationText(string dataName, string dataValue = "")
	{
		// Check for dataName existence and set if everything is correct
		foreach (TextMeshProUGUI notificationName in textDataNames)
		{
			// An empty name hides every name label instead of showing blank text.
			if (dataName.IsNullOrEmpty())
			{
				notificationName.gameObject.SetActive(false);
			}
			else
			{
				notificationName.gameObject.SetActive(true);
				notificationName.text = dataName;
			}
		}

		// Check for dataValue existence and set if everything is correct
		foreach (TextMeshProUGUI notificationValue in textDataValues)
		{
			// An empty value hides the value labels, so a name-only notification shows no value
			// field.
			if (dataValue.IsNullOrEmpty())
			{
				notificationValue.gameObject.SetActive(false);
			}
			else
			{
				notificationValue.gameObject.SetActive(true);
				notificationValue.text = dataValue;
			}
		}
	}

	/// <summary>
	/// Tints only the tinted graphics list and pushes the color to the auto-brightness helpers.
	/// Graphics in graphicsNonTint keep their own color.
	/// </summary>
	public void SetColor(Color color)
	{
		foreach (Graphic graphic in graphics)
		{
			if (graphic == null)
			{
				continue;
			}

			graphic.color = color;
		}

		foreach (var autoBright in autoBrightness)
		{
			if (autoBright == null)
			{
				continue;
			}

			autoBright.UpdateAutoColor(color);
		}
	}

	public void SetSprite(Sprite sprite)
	{
		if (sprite == null)
		{
			return;
		}

		foreach (Graphic graphic in graphics)
		{
			Image image = graphic as Image;
			if (image == null)
			{
				continue;
			}

			// Only images with no sprite assigned receive the sprite, through overrideSprite.
			// Sprites set in the editor are left in place.
			if (image.sprite == null)
			{
				image.overrideSprite = sprite;
			}
		}
	}

	public void SetNonTintedSprite(Sprite sprite)
	{
		if (sprite == null)
		{
			return;
		}

		foreach (Graphic graphic in graphicsNonTint)
		{
			Image image = graphic as Image;
			if (image == null)
			{
				continue;
			}

			if (image.sprite == null)
			{
				image.overrideSprite = sprite;
				// White leaves the sprite's own colors untouched.
				image.color = Color.white;
			}
		}
	}

	public void Play(LayoutNotificationStates state, bool forcePlay = false)
	{
		bool playListExists = false;

		// forcePlay restarts the current state from the beginning. Without it, asking for the same
		// state does nothing.
		if (currentState == state && !forcePlay)
		{
			return;
		}

		currentState = state;

		// Registration happens on every Play, before the playlists are switched.
		MediatorDisplayLayout.AddToCurrentlyActiveNotifications(this);

		foreach (var keyValuePair in tweenPlaylistScripters)
		{
			if (state == keyValuePair.Key)
			{
				keyValuePair.Value.PlayFromBeginning();
				playListExists = true;
			}
			else
			{
				// Playlists of every other state are stopped, so only the entered state's
				// playlists run.
				keyValuePair.Value.Stop();
			}
		}

		if (!playListExists)
		{
			// The state has already changed by this point, so a missing playlist leaves the
			// notification in the new state with nothing playing.
			ErrorInformer.AddErrorMessage("Couldn't find display notification playlist for state " + state +
			                              ". Did you forget to add it?");
		}
	}

	private void EndPlaybackAction()
	{
		MediatorDisplayLayout.RemoveFromCurrentlyActiveNotifications(this);
	}

	private void AltEndPlayBackAction()
	{
		MediatorDisplayLayout.RemoveFromCurrentlyActiveNotifications(this);
	}

	/// <summary>
	/// Playlists played one after another by PlayDemo, separate from the per-state playlists.
	/// </summary>
	[SerializeField] private List<TweenPlaylist> demo;

	public void PlayDemo()
	{
		if (demo.Count == 0)
		{
			ErrorInformer.AddErrorMessage(
				"Can't build and play display notification demo. Does the list contain empty entries? Or is it not populated?");
			return;
		}

		// Every entry is validated before anything is changed, so a null entry aborts the demo
		// with no side effects.
		for (int i = 0; i < demo.Count; i++)
		{
			if (demo[i] == null)
			{
				ErrorInformer.AddErrorMessage(
					"Can't build and play display notification demo. Does the list contain empty entries? Or is it not populated?");
				return;
			}
		}

		foreach (var keyValuePair in tweenPlaylistScripters)
		{
			// Turns off end-of-playback actions on every state playlist before the demo runs;
			// nothing shown here turns them back on.
			keyValuePair.Value.playEndPlaybackActions = false;
		}

		// Links each demo playlist's end to the next one's Play. With three entries, 0 starts 1
		// and 1 starts 2; the last entry gets no action here.
		for (int i = 1; i < demo.Count; i++)
		{
			demo[i - 1].SetEndPlaybackAction(demo[i].Play);
		}

		demo[0].Play();
	}

	/// <summary>
	/// Unlike SetNotificationText, this writes the text without showing or hiding any label, even
	/// when a string is empty.
	/// </summary>
	public void SetText(string dataName, string dataValue)
	{
		foreach (TextMeshProUGUI textMeshProUGUI in textDataNames)
		{
			textMeshProUGUI.text = dataName;
		}

		foreach (TextMeshProUGUI textMeshProUGUI in textDataValues)
		{
			textMeshProUGUI.text = dataValue;
		}
	}
}
