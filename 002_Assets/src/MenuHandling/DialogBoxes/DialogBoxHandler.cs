/*
 * Shows the game's pop-up notifications and modal dialog boxes, built piece by piece through
 * DialogBoxBuilder and its uiBuilder. Notifications go into a static concurrent queue stamped with
 * the UTC enqueue time. Update on the singleton instance takes out at most one per frame and drops
 * entries older than queueMaxWaitTimeSeconds. Modal dialogs are built straight away in a fixed
 * order: frame, content, button frame, buttons, Enter/Escape shortcuts and destroy-on-click
 * actions, then the frame goes to DialogBoxManager.AddDialogBoxToQueue with a priority.
 * SpawnConfirmationDialogAsync only sets static fields, and the next Update builds the dialog from
 * them.
 */
using Race_Hub_Scripts.Services;
using ServicesAndManagers;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace MenuHandling.DialogBoxes
{
	/// <summary>
	/// Singleton component that holds the serialized spawn locations. The static spawn methods
	/// reach those locations through Instance, so an instance must exist before any notification is
	/// spawned.
	/// </summary>
	public class DialogBoxHandler : SingletonMonoBehaviour<DialogBoxHandler>
	{
		[SerializeField]
		private GameObject dialogBoxNotification;

		[SerializeField]
		private GameObject dialogBoxConfirmation;

		[SerializeField]
		private GameObject dialogBoxUserAsk;

		[SerializeField]
		private GameObject dialogBoxWarningUserAsk;

		[SerializeField]
		private GameObject dialogBoxEnterText;

		/// <summary>
		/// Parent for every notification frame. SpawnNotificationDialog spawns into it and
		/// force-rebuilds its layout after adding each one.
		/// </summary>
		[SerializeField]
		public RectTransform dialogBoxNotificationSpawnLocation;

		/// <summary>
		/// Exposed through GetDialogBoxConfirmationSpawnLocation. The dialog spawn methods in this
		/// class do not read it themselves.
		/// </summary>
		[SerializeField]
		public RectTransform dialogBoxConfirmationSpawnLocation;

		public string testTitle;

		public string testContent;

		[SerializeField]
		private Sprite dialogBorder;

		/// <summary>
		/// Static, so it is shared by every caller and outlives instances. Each entry carries the
		/// arguments for SpawnNotificationDialog plus the DateTime.UtcNow value taken when it was
		/// enqueued, which Update uses to discard stale entries.
		/// </summary>
		private static ConcurrentQueue<(string dialogText, float dialogTime, Sprite icon, ColorStyleNames color, bool leftAligned, DateTime timestamp)> _notificationQueue = new ConcurrentQueue<(string dialogText, float dialogTime, Sprite icon, ColorStyleNames color, bool leftAligned, DateTime timestamp)>();

		/// <summary>
		/// Age limit for queued notifications. Example: an entry enqueued at t=10s is still shown
		/// when dequeued at t=15s (10+5 &gt;= 15), but is silently dropped if dequeued at t=15.2s.
		/// </summary>
		private int queueMaxWaitTimeSeconds = 5;

		/// <summary>
		/// Handoff fields written by SpawnConfirmationDialogAsync and read by Update. The flag
		/// marks a pending request, and the title and text are its content.
		/// </summary>
		private static bool spawnUserConfirmationDialog = false;

		private static string userConfirmationDialogTitle = "";

		private static string userConfirmationDialogText = "";

		/// <summary>
		/// Callback for the pending async confirmation. It receives the spawned frame, or null if
		/// the spawn returned early.
		/// </summary>
		private static Action<UIBuilderFrame> newDialogFrameAction = null;

		private void Update()
		{
			// While graphics updates are switched off, nothing is dequeued or spawned. Queued
			// notifications keep ageing and may expire, and a pending async confirmation waits
			// until updates resume.
			if (Optimization.GraphicsOptimization.graphicsUpdateNotNeeded)
			{
				return;
			}
			// Only one entry is taken per frame, so a burst of N notifications appears over N
			// frames. The later ones risk passing the 5-second limit before their turn.
			if (_notificationQueue.Count != 0)
			{
				_notificationQueue.TryDequeue(out var result);
				// Compares against UtcNow, matching the UtcNow stamp taken at enqueue time. An
				// expired entry is already removed by the dequeue above, so it is lost rather than
				// retried.
				if (result.timestamp + TimeSpan.FromSeconds(queueMaxWaitTimeSeconds) >= DateTime.UtcNow)
				{
					SpawnNotificationDialog(result.dialogText, result.dialogTime, result.icon, result.color, result.leftAligned);
				}
			}
			if (spawnUserConfirmationDialog)
			{
				// The flag is cleared before spawning, so the request is handled exactly once. A
				// new request made during the spawn is picked up on the next frame.
				spawnUserConfirmationDialog = false;
				// Always uses the plain "Ok" button, no ok action, and the ConfirmationDialog
				// priority, whatever the async caller wanted otherwise.
				UIBuilderFrame uIBuilderFrame = SpawnConfirmationDialog(userConfirmationDialogTitle, userConfirmationDialogText, "Ok", null, DialogBoxQueuePriority.ConfirmationDialog);
				newDialogFrameAction?.Invoke(uIBuilderFrame);
			}
		}

		public static RectTransform GetDialogBoxNotificationSpawnLocation()
		{
			return SingletonMonoBehaviour<DialogBoxHandler>.Instance.dialogBoxNotificationSpawnLocation;
		}

		public static RectTransform GetDialogBoxConfirmationSpawnLocation()
		{
			return SingletonMonoBehaviour<DialogBoxHandler>.Instance.dialogBoxConfirmationSpawnLocation;
		}

		/// <summary>
		/// The default colour here (BORDERSURFACE) is the one that actually applies to queued
		/// notifications. Update always passes the stored colour on, so SpawnNotificationDialog's
		/// own default is not used on this path. A dialogTime of 0 later becomes a 3-second
		/// lifetime.
		/// </summary>
		public static void AddToNotificationQueue(string dialogText, float dialogTime = 0f, Sprite icon = null, ColorStyleNames color = ColorStyleNames.BORDERSURFACE, bool leftAligned = false)
		{
			_notificationQueue.Enqueue((dialogText, dialogTime, icon, color, leftAligned, DateTime.UtcNow));
		}

		/// <summary>
		/// Error preset. The sprite is read from UIBuilderSerializedVars at enqueue time, so that
		/// singleton must already exist when this is called.
		/// </summary>
		public static void AddToNotificationQueueError(string dialogText, float dialogTime = 0f, bool leftAligned = false)
		{
			_notificationQueue.Enqueue((dialogText, dialogTime, SingletonMonoBehaviour<UIBuilderSerializedVars>.Instance.defaultErrorSprite, ColorStyleNames.INFOERRORSEVERE, leftAligned, DateTime.UtcNow));
		}

		/// <summary>
		/// Alert preset. Same pattern as the error preset, with the alert sprite and the
		/// INFOERRORMINOR colour.
		/// </summary>
		public static void AddToNotificationQueueAlert(string dialogText, float dialogTime = 0f, bool leftAligned = false)
		{
			_notificationQueue.Enqueue((dialogText, dialogTime, SingletonMonoBehaviour<UIBuilderSerializedVars>.Instance.defaultAlertSprite, ColorStyleNames.INFOERRORMINOR, leftAligned, DateTime.UtcNow));
		}

		/// <summary>
		/// Success preset, using the confirm sprite and the INFOCONFIRMATION colour.
		/// </summary>
		public static void AddToNotificationQueueSuccess(string dialogText, float dialogTime = 0f, bool leftAligned = false)
		{
			_notificationQueue.Enqueue((dialogText, dialogTime, SingletonMonoBehaviour<UIBuilderSerializedVars>.Instance.defaultConfirmSprite, ColorStyleNames.INFOCONFIRMATION, leftAligned, DateTime.UtcNow));
		}

		/// <summary>
		/// Builds one notification under the spawn location: a 350-wide vertical master frame that
		/// sizes to its content and removes itself after its lifetime or when clicked. Inside it, a
		/// horizontal row holds a 32-wide spacer and the text, and a separate icon frame outside
		/// the layout is placed over that spacer.
		/// </summary>
		private static void SpawnNotificationDialog(string dialogText, float dialogTime = 0f, Sprite icon = null, ColorStyleNames color = ColorStyleNames.BORDERSUBTLE, bool leftAligned = false)
		{
			// Outside play mode nothing is built, and the queued entry has already been consumed.
			if (!Application.isPlaying)
			{
				return;
			}
			RectTransform masterFrame = DialogBoxBuilder.uiBuilder.SpawnMasterFrame(SingletonMonoBehaviour<DialogBoxHandler>.Instance.dialogBoxNotificationSpawnLocation, 0, 0, 350, UIBuilderLayoutGroup.Vertical, "");
			UIBuilderFrame component = masterFrame.GetComponent<UIBuilderFrame>();
			component.SetContentSizeConstraints(ContentSizeFitter.FitMode.PreferredSize, ContentSizeFitter.FitMode.PreferredSize);
			// The whole frame becomes a button, so clicking anywhere on the notification destroys
			// it before its lifetime ends.
			masterFrame.gameObject.AddComponent<Button>().onClick.AddListener(delegate
			{
				UnityEngine.Object.Destroy(masterFrame.gameObject);
			});
			// The cast relies on the master frame having been spawned with
			// UIBuilderLayoutGroup.Vertical above.
			VerticalLayoutGroup verticalLayoutGroup = (VerticalLayoutGroup)component.GetLayoutGroup();
			verticalLayoutGroup.padding = new RectOffset(16, 16, 16, 16);
			verticalLayoutGroup.childForceExpandWidth = false;
			// Non-positive durations fall back to 3 seconds. Example: 0 or -1 gives 3s, and 5
			// gives 5s.
			if (dialogTime > 0f)
			{
				component.SetLifetimeSeconds(dialogTime);
			}
			else
			{
				component.SetLifetimeSeconds(3f);
			}
			// The frame is anchored on one side of the spawn location and pivoted on the opposite
			// side, and leftAligned swaps which sides are used.
			if (leftAligned)
			{
				component.SetAnchor(UIBuilderAnchorX.Right, UIBuilderAnchorY.Center);
				component.SetPivot(UIBuilderPivotX.Left, UIBuilderPivotY.Center);
			}
			else
			{
				component.SetAnchor(UIBuilderAnchorX.Left, UIBuilderAnchorY.Center);
				component.SetPivot(UIBuilderPivotX.Right, UIBuilderPivotY.Center);
			}
			DialogBoxBuilder.uiBuilder.AddShadow(null, 0.9f);
			DialogBoxBuilder.uiBuilder.AddBorderFrame(color, SingletonMonoBehaviour<UIBuilderSerializedVars>.Instance.defaultGradientBorder);
			// The horizontal frame holds the spacer and the text. The second content frame holds
			// only the icon.
			UIBuilderFrame pParentFrame = DialogBoxBuilder.uiBuilder.AddContentFrameHorizontal();
			UIBuilderFrame pParentFrame2 = DialogBoxBuilder.uiBuilder.AddContentFrame();
			DialogBoxBuilder.uiBuilder.AddSpacerFrame(32, pParentFrame);
			// Taken out of the layout so it can be positioned by hand. At x=16, level with the
			// 16-unit left padding, the 16-size icon sits on top of the 32-wide spacer instead of
			// pushing the text.
			pParentFrame2.SetIgnoreLayoutState(true);
			pParentFrame2.SetAnchor(UIBuilderAnchorX.Left, UIBuilderAnchorY.Center);
			pParentFrame2.SetPivot(UIBuilderPivotX.Left, UIBuilderPivotY.Center);
			pParentFrame2.SetPos(16, 0);
			Sprite sprite;
			// A null icon, which is the default for AddToNotificationQueue entries, falls back to
			// the info sprite.
			if (icon == null)
			{
				sprite = SingletonMonoBehaviour<UIBuilderSerializedVars>.Instance.defaultInfoSprite;
			}
			else
			{
				sprite = icon;
			}
			TextMeshProUGUI obj = DialogBoxBuilder.uiBuilder.AddText(pParentFrame, dialogText, TextBaseType.M, ColorStyleNames.TEXTNORMAL);
			obj.alignment = TextAlignmentOptions.MidlineLeft;
			RectTransform component2 = obj.gameObject.GetComponent<RectTransform>();
			// Fixes the text width at 330 and keeps the current height, which the preferred-size
			// fitting then works from.
			component2.sizeDelta = new Vector2(330f, component2.sizeDelta.y);
			Graphic obj2 = DialogBoxBuilder.uiBuilder.AddImage(pParentFrame2, sprite, 16, true);
			obj2.rectTransform.pivot = new Vector2(0f, 0.5f);
			// The icon is tinted with the same style colour as the border, so both reflect the
			// notification type.
			obj2.color = ColorStyleUtil.GetColorFromStyle(color, ColorStyleOffsets.NONE);
			obj2.rectTransform.localPosition = Vector3.zero;
			// Rebuilds the layout immediately so the content size fitters and layout groups size
			// the new frame now, not at the next layout pass.
			LayoutRebuilder.ForceRebuildLayoutImmediate(SingletonMonoBehaviour<DialogBoxHandler>.Instance.dialogBoxNotificationSpawnLocation);
		}

		/// <summary>
		/// Single-button dialog, 416 wide. The button runs okAction (which may be null) and
		/// destroys the frame. Enter and keypad Enter press it. The frame is then handed to
		/// DialogBoxManager with the given priority and returned so callers can add to it.
		/// </summary>
		public static UIBuilderFrame SpawnConfirmationDialog(string title, string text, string buttonText = "Ok", Action okAction = null, DialogBoxQueuePriority priority = DialogBoxQueuePriority.Default)
		{
			if (!Application.isPlaying)
			{
				return null;
			}
			UIBuilderFrame uIBuilderFrame = DialogBoxBuilder.SpawnDefaultFrame(416, title);
			DialogBoxBuilder.SpawnHeader(title);
			DialogBoxBuilder.SpawnSpacer();
			DialogBoxBuilder.SpawnText(text);
			DialogBoxBuilder.SpawnSpacer();
			Button button = DialogBoxBuilder.AddButtonActive(DialogBoxBuilder.SpawnButtonFrame(), buttonText, okAction);
			KeyboardShortcutManager.PressButtonWithKey(button, Keyboard.current.enterKey);
			KeyboardShortcutManager.PressButtonWithKey(button, Keyboard.current.numpadEnterKey);
			DialogBoxBuilder.AddDestroyActionToButton(button, uIBuilderFrame.gameObject);
			ServicesAndManagers.DialogBoxManager.AddDialogBoxToQueue(uIBuilderFrame, priority);
			return uIBuilderFrame;
		}

		/// <summary>
		/// Promotional dialog with a logo, texts and a checkbox. Both buttons first store the
		/// checkbox state in saveSetting. Cancel then runs cancelAction. OK opens link through
		/// LaunchURLUtil and then runs okAction. Escape maps to cancel, Enter to OK, and both
		/// buttons destroy the frame.
		/// </summary>
		public static UIBuilderFrame SpawnVoucherDialog(Sprite logo, string title, string header, string text, string link, LocalizedString toggleText, RaceHubSettingsBool saveSetting, string buttonCancelText = "cancel", string buttonOkText = "Ok", Action cancelAction = null, Action okAction = null, DialogBoxQueuePriority priority = DialogBoxQueuePriority.Default)
		{
			if (!Application.isPlaying)
			{
				return null;
			}
			UIBuilderFrame uIBuilderFrame = SpawnWarningUserAskDialogFrame(title);
			DialogBoxBuilder.SpawnImage(logo);
			DialogBoxBuilder.SpawnSpacer(8);
			DialogBoxBuilder.SpawnTitle(title);
			DialogBoxBuilder.SpawnHeader(header);
			DialogBoxBuilder.SpawnText(text, TextBaseType.XS);
			DialogBoxBuilder.SpawnSpacer(16);
			// The checkbox frame is spawned with no toggle callback, and its ToggleButtonHandler
			// is kept so the state can be read when a button is clicked.
			ToggleButtonHandler toggleButtonHandler = DialogBoxBuilder.SpawnCheckBox(null, toggleText, toggleText).GetComponentInChildren<ToggleButtonHandler>();
			UIBuilderFrame uIBuilderFrame2 = DialogBoxBuilder.SpawnButtonFrame();
			Button button = DialogBoxBuilder.AddButtonText(uIBuilderFrame2, buttonCancelText, delegate
			{
				SavePreferences();
				cancelAction?.Invoke();
			});
			Button button2 = DialogBoxBuilder.AddButtonActive(uIBuilderFrame2, buttonOkText, delegate
			{
				SavePreferences();
				LaunchURLUtil.LaunchURL(link);
				okAction?.Invoke();
			});
			KeyboardShortcutManager.PressButtonWithKey(button2, Keyboard.current.enterKey);
			KeyboardShortcutManager.PressButtonWithKey(button2, Keyboard.current.numpadEnterKey);
			KeyboardShortcutManager.PressButtonWithKey(button, Keyboard.current.escapeKey);
			DialogBoxBuilder.AddDestroyActionToButton(button2, uIBuilderFrame.gameObject);
			DialogBoxBuilder.AddDestroyActionToButton(button, uIBuilderFrame.gameObject);
			ServicesAndManagers.DialogBoxManager.AddDialogBoxToQueue(uIBuilderFrame, priority);
			return uIBuilderFrame;
			// Local function placed after the return. It captures toggleButtonHandler and
			// saveSetting, so it reads the checkbox state at click time, not at build time.
			void SavePreferences()
			{
				SettingsManager.SetBoolSetting(saveSetting, toggleButtonHandler.GetButtonState());
			}
		}

		/// <summary>
		/// Single-button dialog in the wider warning frame, with title, header and small text. The
		/// button has no action of its own. Enter, keypad Enter and Escape all press it, so every
		/// keyboard dismissal simply closes the frame.
		/// </summary>
		public static UIBuilderFrame SpawnConfirmationDialogWithHeader(string title, string header, string text, string buttonText = "Ok", DialogBoxQueuePriority priority = DialogBoxQueuePriority.Default)
		{
			if (!Application.isPlaying)
			{
				return null;
			}
			UIBuilderFrame uIBuilderFrame = SpawnWarningUserAskDialogFrame(title);
			DialogBoxBuilder.SpawnTitle(title);
			DialogBoxBuilder.SpawnHeader(header);
			DialogBoxBuilder.SpawnText(text, TextBaseType.XS);
			DialogBoxBuilder.SpawnSpacer();
			Button button = DialogBoxBuilder.AddButtonActive(DialogBoxBuilder.SpawnButtonFrame(), buttonText, null);
			KeyboardShortcutManager.PressButtonWithKey(button, Keyboard.current.enterKey);
			KeyboardShortcutManager.PressButtonWithKey(button, Keyboard.current.numpadEnterKey);
			KeyboardShortcutManager.PressButtonWithKey(button, Keyboard.current.escapeKey);
			DialogBoxBuilder.AddDestroyActionToButton(button, uIBuilderFrame.gameObject);
			DialogBoxBuilder.AddDestroyActionToButton(button, uIBuilderFrame.gameObject);
			ServicesAndManagers.DialogBoxManager.AddDialogBoxToQueue(uIBuilderFrame, priority);
			return uIBuilderFrame;
		}

		/// <summary>
		/// Like the header variant, plus a checkbox. The button writes the checkbox state to
		/// saveSetting before running okAction. Escape also presses that button, so the state is
		/// saved however the dialog is closed.
		/// </summary>
		public static UIBuilderFrame SpawnSaveShowAgainConfirmationDialog(string title, string header, string text, LocalizedString toggleText, RaceHubSettingsBool saveSetting, string buttonText = "Ok", Action okAction = null, DialogBoxQueuePriority priority = DialogBoxQueuePriority.Default)
		{
			if (!Application.isPlaying)
			{
				return null;
			}
			UIBuilderFrame uIBuilderFrame = SpawnWarningUserAskDialogFrame(title);
			DialogBoxBuilder.SpawnTitle(title);
			DialogBoxBuilder.SpawnHeader(header);
			DialogBoxBuilder.SpawnText(text, TextBaseType.XS);
			DialogBoxBuilder.SpawnSpacer();
			ToggleButtonHandler toggleButtonHandler = DialogBoxBuilder.SpawnCheckBox(null, toggleText, toggleText).GetComponentInChildren<ToggleButtonHandler>();
			Button button = DialogBoxBuilder.AddButtonActive(DialogBoxBuilder.SpawnButtonFrame(), buttonText, delegate
			{
				SettingsManager.SetBoolSetting(saveSetting, toggleButtonHandler.GetButtonState());
				okAction?.Invoke();
			});
			KeyboardShortcutManager.PressButtonWithKey(button, Keyboard.current.enterKey);
			KeyboardShortcutManager.PressButtonWithKey(button, Keyboard.current.numpadEnterKey);
			KeyboardShortcutManager.PressButtonWithKey(button, Keyboard.current.escapeKey);
			DialogBoxBuilder.AddDestroyActionToButton(button, uIBuilderFrame.gameObject);
			DialogBoxBuilder.AddDestroyActionToButton(button, uIBuilderFrame.gameObject);
			ServicesAndManagers.DialogBoxManager.AddDialogBoxToQueue(uIBuilderFrame, priority);
			return uIBuilderFrame;
		}

		/// <summary>
		/// Confirmation dialog whose elements are listed inside a scroll frame of scrollViewHeight.
		/// beforeText and afterText are added only when not "", each followed by a spacer.
		/// beforeText uses the XS size while afterText uses the default size.
		/// </summary>
		public static UIBuilderFrame SpawnNumberedListConfirmationDialog(string title, List<string> elements, string beforeText = "", string afterText = "", bool numbered = true, string buttonText = "Ok", Action okAction = null, int scrollViewHeight = 192, DialogBoxQueuePriority priority = DialogBoxQueuePriority.Default)
		{
			if (!Application.isPlaying)
			{
				return null;
			}
			UIBuilderFrame uIBuilderFrame = DialogBoxBuilder.SpawnDefaultFrame(416, title);
			DialogBoxBuilder.SpawnHeader(title);
			DialogBoxBuilder.SpawnSpacer();
			if (beforeText != "")
			{
				DialogBoxBuilder.SpawnText(beforeText, TextBaseType.XS);
				DialogBoxBuilder.SpawnSpacer();
			}
			var (pParentFrame, _) = DialogBoxBuilder.SpawnScrollFrame(scrollViewHeight);
			DialogBoxBuilder.SpawnText(elements, 5, numbered, pParentFrame);
			DialogBoxBuilder.SpawnSpacer();
			if (afterText != "")
			{
				DialogBoxBuilder.SpawnText(afterText);
				DialogBoxBuilder.SpawnSpacer();
			}
			Button button = DialogBoxBuilder.AddButtonActive(DialogBoxBuilder.SpawnButtonFrame(), buttonText, okAction);
			KeyboardShortcutManager.PressButtonWithKey(button, Keyboard.current.enterKey);
			KeyboardShortcutManager.PressButtonWithKey(button, Keyboard.current.numpadEnterKey);
			DialogBoxBuilder.AddDestroyActionToButton(button, uIBuilderFrame.gameObject);
			ServicesAndManagers.DialogBoxManager.AddDialogBoxToQueue(uIBuilderFrame, priority);
			return uIBuilderFrame;
		}

		/// <summary>
		/// Localized overload: resolves each string and forwards it to the string version. A null
		/// buttonText falls back to the literal "Ok". title and text are resolved directly, so they
		/// must be non-null.
		/// </summary>
		public static UIBuilderFrame SpawnConfirmationDialog(LocalizedString title, LocalizedString text, LocalizedString buttonText = null, Action okAction = null, DialogBoxQueuePriority priority = DialogBoxQueuePriority.Default)
		{
			return (buttonText != null) ? SpawnConfirmationDialog(title.GetLocalizedString(), text.GetLocalizedString(), buttonText.GetLocalizedString(), okAction, priority) : SpawnConfirmationDialog(title.GetLocalizedString(), text.GetLocalizedString(), "Ok", okAction, priority);
		}

		/// <summary>
		/// Two-button question dialog, 488 wide. Cancel runs noAction and is bound to Escape. Yes
		/// runs yesAction and is bound to Enter and keypad Enter. Both destroy the frame. The
		/// scrollable bullet list is added only when bulletPoints has at least one entry.
		/// </summary>
		public static UIBuilderFrame SpawnUserAskDialog(string title, string text, Action yesAction, LocalizedString buttonYesText, LocalizedString buttonCancelText, Action noAction = null, List<string> bulletPoints = null, bool numbered = true, int scrollViewHeight = 256, DialogBoxQueuePriority priority = DialogBoxQueuePriority.Default)
		{
			if (!Application.isPlaying)
			{
				return null;
			}
			UIBuilderFrame uIBuilderFrame = DialogBoxBuilder.SpawnDefaultFrame(488, title);
			DialogBoxBuilder.SpawnHeader(title);
			DialogBoxBuilder.SpawnText(text);
			if (bulletPoints != null && bulletPoints.Count > 0)
			{
				// Only the list text goes into the scroll frame. The spacer between them is added
				// to the dialog's current frame.
				var (pParentFrame, _) = DialogBoxBuilder.SpawnScrollFrame(scrollViewHeight);
				DialogBoxBuilder.SpawnSpacer();
				DialogBoxBuilder.SpawnText(bulletPoints, 5, numbered, pParentFrame);
			}
			DialogBoxBuilder.SpawnSpacer();
			UIBuilderFrame pParentFrame2 = DialogBoxBuilder.SpawnButtonFrame();
			Button button = DialogBoxBuilder.AddButtonText(pParentFrame2, buttonCancelText.GetLocalizedString(), noAction);
			Button button2 = DialogBoxBuilder.AddButtonActive(pParentFrame2, buttonYesText.GetLocalizedString(), yesAction);
			KeyboardShortcutManager.PressButtonWithKey(button2, Keyboard.current.enterKey);
			KeyboardShortcutManager.PressButtonWithKey(button2, Keyboard.current.numpadEnterKey);
			KeyboardShortcutManager.PressButtonWithKey(button, Keyboard.current.escapeKey);
			DialogBoxBuilder.AddDestroyActionToButton(button2, uIBuilderFrame.gameObject);
			DialogBoxBuilder.AddDestroyActionToButton(button, uIBuilderFrame.gameObject);
			ServicesAndManagers.DialogBoxManager.AddDialogBoxToQueue(uIBuilderFrame, priority);
			return uIBuilderFrame;
		}

		/// <summary>
		/// Localized overload that wraps both delegates in lambdas that check for null, so the
		/// inner method always gets non-null actions. When yesButtonDelegate is null an error with
		/// a trace is logged, and the dialog is still spawned with a yes button that does nothing.
		/// The scroll height is fixed at 256.
		/// </summary>
		public static UIBuilderFrame SpawnUserAskDialog(LocalizedString titleText, LocalizedString dialogText, LocalizedString buttonOkText = null, LocalizedString buttonCancelText = null, Action yesButtonDelegate = null, Action noButtonDelegate = null, List<string> bulletPoints = null, bool numbered = true, DialogBoxQueuePriority priority = DialogBoxQueuePriority.Default)
		{
			if (!Application.isPlaying)
			{
				return null;
			}
			if (yesButtonDelegate == null)
			{
				ErrorInformer.AddErrorWithTrace("No delegate provided for user ask dialog. The dialog won't be spawned without a delegate.");
			}
			return SpawnUserAskDialog(titleText.GetLocalizedString(), dialogText.GetLocalizedString(), delegate
			{
				if (yesButtonDelegate != null)
				{
					yesButtonDelegate();
				}
			}, buttonOkText, buttonCancelText, delegate
			{
				if (noButtonDelegate != null)
				{
					noButtonDelegate();
				}
			}, bulletPoints, numbered, 256, priority);
		}

		/// <summary>
		/// Warning dialog whose Accept button stays disabled until the user has scrolled the
		/// content to the bottom. The checkbox reports its state through checkBoxAction
		/// independently of the buttons. Cancel is bound to Escape, Accept to Enter and keypad
		/// Enter, and both destroy the frame. Nothing is returned.
		/// </summary>
		public static void SpawnWarningUserAskDialog(Action acceptButtonActionYes, Action acceptButtonActionNo, Action<bool> checkBoxAction, LocalizedString title, LocalizedString subTitle, LocalizedString contentTitle, LocalizedString contentText, LocalizedString checkBoxText, DialogBoxQueuePriority priority = DialogBoxQueuePriority.Default)
		{
			if (!Application.isPlaying)
			{
				return;
			}
			UIBuilderFrame pParentFrame = SpawnWarningUserAskDialogFrame(title.GetLocalizedString());
			DialogBoxBuilder.SpawnTitle(title.GetLocalizedString());
			DialogBoxBuilder.SpawnHeader(subTitle.GetLocalizedString());
			DialogBoxBuilder.SpawnSpacer(8);
			var (pParentFrame2, scrollRect) = DialogBoxBuilder.SpawnScrollFrame(384);
			string localizedString = contentTitle.GetLocalizedString();
			// The content title is added only when its resolved text has some non-whitespace
			// characters. The content text itself is always added.
			if (!string.IsNullOrWhiteSpace(localizedString))
			{
				DialogBoxBuilder.SpawnText(localizedString, TextBaseType.S, pParentFrame2);
			}
			DialogBoxBuilder.SpawnText(contentText.GetLocalizedString(), TextBaseType.XS, pParentFrame2);
			DialogBoxBuilder.SpawnSpacer(16);
			DialogBoxBuilder.SpawnCheckBox(checkBoxAction, checkBoxText, checkBoxText);
			DialogBoxBuilder.SpawnSpacer(16);
			UIBuilderFrame uIBuilderFrame = DialogBoxBuilder.SpawnButtonFrame();
			Button pButton = DialogBoxBuilder.AddButtonText(uIBuilderFrame, SingletonMonoBehaviour<UIBuilderSerializedVars>.Instance.defaultCancelText.GetLocalizedString(), delegate
			{
				acceptButtonActionNo();
			});
			Button buttonAccept = DialogBoxBuilder.AddButtonActive(uIBuilderFrame, SingletonMonoBehaviour<UIBuilderSerializedVars>.Instance.defaultAcceptText.GetLocalizedString(), delegate
			{
				acceptButtonActionYes();
			});
			KeyboardShortcutManager.PressButtonWithKey(buttonAccept, Keyboard.current.enterKey);
			KeyboardShortcutManager.PressButtonWithKey(buttonAccept, Keyboard.current.numpadEnterKey);
			KeyboardShortcutManager.PressButtonWithKey(pButton, Keyboard.current.escapeKey);
			// Starts disabled. The listener below only ever turns it on, so once enabled it stays
			// enabled.
			buttonAccept.interactable = false;
			scrollRect.onValueChanged.AddListener(delegate(Vector2 pos)
			{
				// A ScrollRect's normalized y position of 0 means the bottom, so values at or
				// below 0.001 count as scrolled to the end.
				if (pos.y <= 0.001f && !buttonAccept.interactable)
				{
					buttonAccept.interactable = true;
				}
			});
			DialogBoxBuilder.AddDestroyActionToButton(buttonAccept, pParentFrame.gameObject);
			DialogBoxBuilder.AddDestroyActionToButton(pButton, pParentFrame.gameObject);
			ServicesAndManagers.DialogBoxManager.AddDialogBoxToQueue(pParentFrame, priority);
		}

		/// <summary>
		/// Warning dialog whose Accept button is enabled only while the checkbox is ticked.
		/// Unticking disables it again. The Cancel button exists only when allowCancelButton is
		/// true. Without it, Escape is not bound, and accepting is the only way to close the dialog
		/// from its buttons.
		/// </summary>
		public static void SpawnWarningUserAskForceCheckBoxDialog(Action acceptButtonActionYes, Action acceptButtonActionNo, Action<bool> checkBoxAction, LocalizedString title, LocalizedString subTitle, LocalizedString contentTitle, LocalizedString contentText, LocalizedString checkBoxText, bool allowCancelButton = false, DialogBoxQueuePriority priority = DialogBoxQueuePriority.Default)
		{
			if (!Application.isPlaying)
			{
				return;
			}
			UIBuilderFrame pParentFrame = SpawnWarningUserAskDialogFrame(title.GetLocalizedString());
			DialogBoxBuilder.SpawnTitle(title.GetLocalizedString());
			DialogBoxBuilder.SpawnHeader(subTitle.GetLocalizedString());
			DialogBoxBuilder.SpawnSpacer(8);
			var (pParentFrame2, _) = DialogBoxBuilder.SpawnScrollFrame(300);
			string localizedString = contentTitle.GetLocalizedString();
			if (!string.IsNullOrWhiteSpace(localizedString))
			{
				DialogBoxBuilder.SpawnText(localizedString, TextBaseType.S, pParentFrame2);
			}
			DialogBoxBuilder.SpawnText(contentText.GetLocalizedString(), TextBaseType.XS, pParentFrame2);
			DialogBoxBuilder.SpawnSpacer(16);
			// The checkbox is built directly with uiBuilder inside a horizontal subframe so its
			// ToggleButtonHandler is available. Its initial false state matches Accept starting
			// disabled.
			UIBuilderFrame pParentFrame3 = DialogBoxBuilder.uiBuilder.SpawnSubFrame(UIBuilderLayoutGroup.Horizontal, "SubFrame");
			ToggleButtonHandler toggleButtonHandler = DialogBoxBuilder.uiBuilder.AddCheckBox(pParentFrame3, checkBoxText, checkBoxText, false);
			DialogBoxBuilder.SpawnSpacer(8);
			UIBuilderFrame uIBuilderFrame = DialogBoxBuilder.SpawnButtonFrame();
			if (allowCancelButton)
			{
				Button button = DialogBoxBuilder.AddButtonText(uIBuilderFrame, SingletonMonoBehaviour<UIBuilderSerializedVars>.Instance.defaultCancelText.GetLocalizedString(), acceptButtonActionNo);
				KeyboardShortcutManager.PressButtonWithKey(button, Keyboard.current.escapeKey);
				DialogBoxBuilder.AddDestroyActionToButton(button, pParentFrame.gameObject);
			}
			Button buttonAccept = DialogBoxBuilder.AddButtonActive(uIBuilderFrame, SingletonMonoBehaviour<UIBuilderSerializedVars>.Instance.defaultAcceptText.GetLocalizedString(), acceptButtonActionYes);
			KeyboardShortcutManager.PressButtonWithKey(buttonAccept, Keyboard.current.enterKey);
			KeyboardShortcutManager.PressButtonWithKey(buttonAccept, Keyboard.current.numpadEnterKey);
			buttonAccept.interactable = false;
			// Each toggle change mirrors the state onto Accept and then forwards it to
			// checkBoxAction, if one was given.
			toggleButtonHandler.AddToToggleButtonDelegate(delegate(bool state)
			{
				buttonAccept.interactable = state;
				checkBoxAction?.Invoke(state);
			});
			DialogBoxBuilder.AddDestroyActionToButton(buttonAccept, pParentFrame.gameObject);
			ServicesAndManagers.DialogBoxManager.AddDialogBoxToQueue(pParentFrame, priority);
		}

		/// <summary>
		/// Shared 552-wide frame for the warning-style dialogs. The padding is 32 left, 32 right,
		/// 32 top and 24 bottom. It has no play-mode check, so callers do that first.
		/// </summary>
		private static UIBuilderFrame SpawnWarningUserAskDialogFrame(string frameName = "")
		{
			UIBuilderFrame uIBuilderFrame = DialogBoxBuilder.SpawnDefaultFrame(552, frameName);
			uIBuilderFrame.GetLayoutGroup().padding = new RectOffset(32, 32, 32, 24);
			return uIBuilderFrame;
		}

		/// <summary>
		/// Plain unnamed frame for callers that build their own content. It has no play-mode check.
		/// </summary>
		public static UIBuilderFrame SpawnDefaultDialogFrame(int width = 416)
		{
			return DialogBoxBuilder.SpawnDefaultFrame(width, "");
		}

		/// <summary>
		/// Single-line text-entry dialog, 400 wide. Accept passes inputField.text as it is at click
		/// time to acceptButtonAction. Cancel runs cancelButtonAction if given. Both destroy the
		/// frame. Enter and keypad Enter accept, and Escape cancels.
		/// </summary>
		public static UIBuilderFrame SpawnTextEnterDialog(string dialogText, Action<string> acceptButtonAction, string textFieldDefaultText = "", Action cancelButtonAction = null, int characterLimit = 0, TMP_InputField.ContentType inputFieldContentType = TMP_InputField.ContentType.Standard, DialogBoxQueuePriority priority = DialogBoxQueuePriority.Default)
		{
			if (!Application.isPlaying)
			{
				return null;
			}
			UIBuilderFrame uIBuilderFrame = DialogBoxBuilder.SpawnDefaultFrame(400, "");
			DialogBoxBuilder.SpawnText(dialogText);
			DialogBoxBuilder.SpawnSpacer(8);
			TMP_InputField inputField = DialogBoxBuilder.SpawnInputField(textFieldDefaultText, inputFieldContentType);
			// TMP_InputField treats a character limit of 0 as unlimited, which is the default
			// here.
			inputField.characterLimit = characterLimit;
			// Focus is set once more after a delay by the coroutine, in addition to the immediate
			// Select below.
			CoroutineHandler.StartCoroutineExternalWithAction(CO_FocusInputField(inputField));
			DialogBoxBuilder.SpawnSpacer(16);
			UIBuilderFrame uIBuilderFrame2 = DialogBoxBuilder.SpawnButtonFrame();
			Button button = DialogBoxBuilder.AddButtonText(uIBuilderFrame2, SingletonMonoBehaviour<UIBuilderSerializedVars>.Instance.defaultCancelText.GetLocalizedString(), delegate
			{
				if (cancelButtonAction != null)
				{
					cancelButtonAction();
				}
			});
			Button button2 = DialogBoxBuilder.AddButtonActive(uIBuilderFrame2, SingletonMonoBehaviour<UIBuilderSerializedVars>.Instance.defaultAcceptText.GetLocalizedString(), delegate
			{
				if (acceptButtonAction != null)
				{
					acceptButtonAction(inputField.text);
				}
			});
			DialogBoxBuilder.AddDestroyActionToButton(button2, uIBuilderFrame.gameObject);
			DialogBoxBuilder.AddDestroyActionToButton(button, uIBuilderFrame.gameObject);
			inputField.Select();
			KeyboardShortcutManager.PressButtonWithKey(button2, Keyboard.current.enterKey);
			KeyboardShortcutManager.PressButtonWithKey(button2, Keyboard.current.numpadEnterKey);
			KeyboardShortcutManager.PressButtonWithKey(button, Keyboard.current.escapeKey);
			ServicesAndManagers.DialogBoxManager.AddDialogBoxToQueue(uIBuilderFrame, priority);
			return uIBuilderFrame;
		}

		/// <summary>
		/// The two yields defer selection and activation of the field by two frames, so they run
		/// after the spawning call has returned and the dialog has been queued.
		/// </summary>
		private static System.Collections.IEnumerator CO_FocusInputField(TMP_InputField inputField)
		{
			yield return null;
			yield return null;
			EventSystem.current.SetSelectedGameObject(inputField.gameObject);
			inputField.Select();
			inputField.ActivateInputField();
		}

		/// <summary>
		/// Safe to call where the dialog must not be built directly: it only records the request,
		/// and the next Update that is not skipped builds it. Several calls before that Update
		/// collapse into one dialog carrying the last title, text and callback, because each call
		/// overwrites the fields.
		/// </summary>
		public static void SpawnConfirmationDialogAsync(string titleText, string dialogText, Action<UIBuilderFrame> frameSpawnedAction = null)
		{
			spawnUserConfirmationDialog = true;
			userConfirmationDialogTitle = titleText;
			userConfirmationDialogText = dialogText;
			// Reset on every call, so a callback from an earlier request is never run for this
			// one.
			newDialogFrameAction = null;
			if (frameSpawnedAction != null)
			{
				newDialogFrameAction = frameSpawnedAction;
			}
		}
	}
}
