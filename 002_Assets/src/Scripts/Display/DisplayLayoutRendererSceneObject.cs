/*
 * Lets a scene object carry a DisplayLayoutRenderer value.
 */
using UnityEngine;

public class DisplayLayoutRendererSceneObject : MonoBehaviour
{
    public DisplayLayoutRenderer displayLayoutRenderer;
}
