/*
 * Hides the pedal model each time this debug panel is enabled.
 */
using UnityEngine;

public class PanelPedalDebugHandler : MonoBehaviour
{
    [SerializeField] private ModelHandlerPedals pedalModelHandler;

    private void OnEnable()
    {
        pedalModelHandler.PedalModelSetActive(false);
    }
}
