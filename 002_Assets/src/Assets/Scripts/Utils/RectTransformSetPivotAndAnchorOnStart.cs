/*
 * In Awake, records the RectTransform's current width and height, then applies the inspector
 * anchors and pivot and writes the old size into sizeDelta.
 */
using UnityEngine;

public class RectTransformSetPivotAndAnchorOnStart : MonoBehaviour {
  [SerializeField] private RectTransform rect;
  [SerializeField] private Vector2 newAnchorMin;
  [SerializeField] private Vector2 newAnchorMax;
  [SerializeField] private Vector2 newPivot;

  private float oldWidth;
  private float oldHeight;
  
  void Awake() {
    GetTransformInformation();
    SetPivotAndSize(newAnchorMin, newAnchorMax, newPivot, oldWidth, oldHeight);
  }

  private void SetPivotAndSize(Vector2 anchorMin, Vector2 anchorMax ,Vector2 pivot, float width, float height)
  {
    rect.anchorMin = anchorMin;
    rect.anchorMax = anchorMax;
    rect.pivot = pivot;
    // sizeDelta equals the rect's size only when the anchors coincide; with stretched anchors
    // these values act as extra margins instead.
    rect.sizeDelta = new Vector2(width, height);
  }

  private void GetTransformInformation() {
    if (rect == null) {
      rect = GetComponent<RectTransform>();
    }

    if (rect == null) {
      return;
    }

    if (oldWidth == 0 && oldHeight == 0) {
      oldWidth = rect.rect.width;
      oldHeight = rect.rect.height;
    }
  }
}
