/*
 * Lets a click on the tooltip overlay reach the element underneath. On pointer down it turns off
 * the overlay's raycast target and raycasts the parent canvas at the pointer. It then sends a
 * click to the first click handler on or above the top hit, logging each step. The raycast target
 * is restored on every exit path.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Race_Hub_Scripts.Services;
using System.Collections.Generic;



public class ToolTipInstantiatorClickEvent : ToolTipInstantiator, IPointerDownHandler
{
    public void OnPointerDown(PointerEventData eventData)
    {
        toolTipInstantiatorImage.raycastTarget = false; // disable ray cast target to allow click on button under
        ErrorInformer.AddMessage(gameObject.name + " Was Clicked.");
        // Requires a Canvas among the parents, and the raycaster must sit on that canvas's object.
        GraphicRaycaster graphycRayCast = gameObject.GetComponentInParent<Canvas>().gameObject.GetComponent<GraphicRaycaster>();
        if (graphycRayCast == null)
        {
            ErrorInformer.AddMessage("Couldn't find canvas raycaster. Click event failed.");
            toolTipInstantiatorImage.raycastTarget = true;
            return;
        }
        List<RaycastResult> rayCastResults = new List<RaycastResult>();
        graphycRayCast.Raycast(eventData, rayCastResults);

        if (rayCastResults.Count == 0)
        {
            ErrorInformer.AddMessage("Couldn't find result. Click event failed.");
            toolTipInstantiatorImage.raycastTarget = true;
            return;
        }
        // Only the top result and its nearest click handler receive the click.
        IPointerClickHandler[] resultHandler = rayCastResults[0].gameObject.GetComponentsInParent<IPointerClickHandler>();
        if (resultHandler.Length == 0)
        {
            ErrorInformer.AddMessage("Couldn't find resulthandler. Click event failed.");
            toolTipInstantiatorImage.raycastTarget = true;
            return;
        }
        ExecuteEvents.pointerClickHandler(resultHandler[0], eventData);
        ErrorInformer.AddMessage("Raycast hit object: " + rayCastResults[0].gameObject.name + " - With event button: " + eventData.button.ToString());
        toolTipInstantiatorImage.raycastTarget = true;
    }
}
