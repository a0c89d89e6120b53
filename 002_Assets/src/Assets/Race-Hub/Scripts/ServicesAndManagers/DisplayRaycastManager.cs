using System.Collections.Generic;
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.MelteNo.XML;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ServicesAndManagers
{
public class DisplayRaycastManager: SingletonMonoBehaviour<DisplayRaycastManager>
{
	[SerializeField] private GraphicRaycaster raycaster;
	[SerializeField] private RectTransform canvas;
	[SerializeField] private Camera camera;
	
	private List<ControlWrapperInfo> currentlyPressedInfos = new();

	
	private void Start()
	{
		MediatorDisplayTouch.SubscribeToTouchInput(gesture=>
			OnTouchInput(gesture.Key, gesture.Value)
		);
	}
	
	/// <summary>
	/// input is a fraction of the canvas size measured from the top-left. With pivot (0.5, 0.5),
	/// input (0.5, 0.5) ends at local (0, 0), the centre. Input (0, 0) ends at (-W/2, H/2), the
	/// top-left corner.
	/// </summary>
	private static void OnTouchInput(DisplayLayoutTouchGesture gesture, Vector2 input)
	{
		var pointerData = new PointerEventData(EventSystem.current);
		
		//convert from percentage relative to top left of canvas, to position relative to top left of canvas
		var topLeftRelative = new Vector2(
			SingletonMonoBehaviour<DisplayRaycastManager>.Instance.canvas.rect.width * input.x, 
			SingletonMonoBehaviour<DisplayRaycastManager>.Instance.canvas.rect.height * input.y
		);
		//inverse translate points, so they are centerd around the center of the canvas instead
		Vector2 localTouchPosition = topLeftRelative + new Vector2(
				-(SingletonMonoBehaviour<DisplayRaycastManager>.Instance.canvas.rect.width * SingletonMonoBehaviour<DisplayRaycastManager>.Instance.canvas.pivot.x),
				SingletonMonoBehaviour<DisplayRaycastManager>.Instance.canvas.rect.height * SingletonMonoBehaviour<DisplayRaycastManager>.Instance.canvas.pivot.y);
		
		//flip the y axis to get points relative to bottom left of canvas
		localTouchPosition.y = SingletonMonoBehaviour<DisplayRaycastManager>.Instance.canvas.rect.height - localTouchPosition.y; 
		
		//global position of the touch relative to the canvas
		Vector3 worldTouchPosition = SingletonMonoBehaviour<DisplayRaycastManager>.Instance.canvas.TransformPoint(localTouchPosition);
		
		//screen position of the touch relative to the specified camera
		Vector2 localScreenPosition = SingletonMonoBehaviour<DisplayRaycastManager>.Instance.camera.WorldToScreenPoint(worldTouchPosition);
		
		pointerData.position = localScreenPosition;
		List<RaycastResult> results = new List<RaycastResult>();
		SingletonMonoBehaviour<DisplayRaycastManager>.Instance.raycaster.Raycast(pointerData, results);
		// deal with container elements, such as strip rails, search results for first button wrapper
		if (results.Count > 0)
		{
			ButtonWrapper? wrapper = null;
			// Takes the first ButtonWrapper in raycaster result order, so hits on containers
			// without one are skipped.
			foreach (var result in results)
			{
				if (result.gameObject.TryGetComponent(out ButtonWrapper buttonWrapper))
				{
					wrapper = buttonWrapper;
					break;
				}
			}
			// deal with button being pressed
			if (wrapper != null)
			{
				var info = wrapper.GetControlWrapperInfo();
				// Press is used for both press and release. The published true or false value
				// tells them apart.
				info.interaction = UIHandlerInteraction.Press;

				switch (gesture)
				{
					// Only press publishes at the hit point. Any other gesture over a button does
					// nothing here.
					case DisplayLayoutTouchGesture.press:
						UIBus.PublishUserInteractionWithValue(info, true);
						SingletonMonoBehaviour<DisplayRaycastManager>.Instance.currentlyPressedInfos.Add(info);
						ErrorInformer.AddMessage("Display Raycast Manager: Pressed! " + wrapper.gameObject.name);
						break;
				}
			}
		}
		// deal with releasing the buttons pressed
		if (gesture == DisplayLayoutTouchGesture.release)
		{
			foreach (var info in SingletonMonoBehaviour<DisplayRaycastManager>.Instance.currentlyPressedInfos)
			{
				UIBus.PublishUserInteractionWithValue(info, false);
			}
			SingletonMonoBehaviour<DisplayRaycastManager>.Instance.currentlyPressedInfos.Clear();
			ErrorInformer.AddMessage("Display Raycast Manager: Release!");
		}
	}
}
}
