using Optimization;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Spins this object about world up by horizontal drag. Dragging one full screen width turns it 360
/// degrees.
/// </summary>
public class Rotate3DRender : MonoBehaviour {
  //The screen width and the point we pressed, to get a percentage of the screen width, and to know how much to rotate
  private float ScreenWidth;
  private Vector3 PressPoint;

  //The rotation of the wheel when we first pressed
  private Quaternion startRotation;

  //How much we want to rotate the wheel
  private float offsetRotation = 0;

  public RectTransform MousePanel;
  public bool mousePressedinsideZone;
  private bool firstFrameDone;

  void Start()
  {
    StartCoroutine(RTT3DCameraUtil.Render1Frame());
    ScreenWidth = Screen.width;
    // Marks Start as done, so OnEnable renders a frame only on re-enables. The first OnEnable runs
    // before Start.
    firstFrameDone = true;
  }
  
  public void PointerClicked()
  {
    mousePressedinsideZone = true;
    PressPoint = Input.mousePosition;
    startRotation = transform.rotation;
    // The render camera stays on during the drag. It is keyed by this instance so the matching
    // disable releases it.
    RTT3DCameraUtil.EnableRTT3DCamera(GetInstanceID());
  }

  public void PointerUp()
  {
    mousePressedinsideZone = false;
    RTT3DCameraUtil.DisableRTT3DCamera(GetInstanceID());
  }

  public void PointerRotationCheck()
  {
    //The physical checking for mouse button in the aspect of RTT Camera rendering is inefficient, 
    //however it's cheap to perform, so no issue
    if (Input.GetMouseButton(0))
    {
      float differenceInRotationX = (Input.mousePosition - PressPoint).x;
      // Example: ScreenWidth 1920 and a 480 px drag to the right give 90, applied as -90 about Y
      // relative to the press rotation.
      offsetRotation = (differenceInRotationX / ScreenWidth) * 360;
      transform.rotation = startRotation * Quaternion.Euler(Vector3.up * -offsetRotation);
    }
  }

  private void OnEnable() {
    if (firstFrameDone) {
      StartCoroutine(RTT3DCameraUtil.Render1Frame());
    }
  }

  private void OnDisable() {
    
    // Also released on disable and destroy, so losing the object mid-drag still frees the camera.
    RTT3DCameraUtil.DisableRTT3DCamera(GetInstanceID());
  }

  private void OnDestroy()
  {
    RTT3DCameraUtil.DisableRTT3DCamera(GetInstanceID());
  }
}
