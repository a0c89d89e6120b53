/*
 * Tracks pointer hover on one UI object through EventSystem enter and exit callbacks. It also
 * raises static events shared by all instances, so listeners hear hover changes from any instance
 * without knowing which one.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class MouseHoverOverUI : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public static event Action OnAnyMouseEnter;
    public static event Action OnAnyMouseExit;
    
    private bool isMouseOver;
    
    public bool IsMouseOver()
    {
        return isMouseOver;
    }
    public void OnPointerEnter(PointerEventData eventData)
    {
        isMouseOver = true;
        OnAnyMouseEnter?.Invoke();
    }
    public void OnPointerExit(PointerEventData eventData)
    {
        isMouseOver = false;
        OnAnyMouseExit?.Invoke();
    }
}
