/*
 * Instantiates one tooltip panel at Start, hidden under this object, and exposes it through a
 * static field shared by every caller. With several holders the last to start wins, and before any
 * has started GetToolTipInstance returns null.
 */
using UnityEngine;
using Race_Hub_Scripts.Services;


public class ToolTipHolder : MonoBehaviour
{
    public ToolTipHandler toolTipPrefab;
    private static ToolTipHandler toolTipPrefabInstance;

    void Start()
    {
        InstantiateTooltip();
    }

    public static ToolTipHandler GetToolTipInstance()
    {
        return toolTipPrefabInstance;
    }

    private void InstantiateTooltip()
    {
        if (toolTipPrefab)
        {
            toolTipPrefabInstance = Instantiate(toolTipPrefab, transform, true);
            toolTipPrefabInstance.gameObject.SetActive(false);
        }
        else
        {
            ErrorInformer.AddErrorMessage("ToolTipPrefab is not set!");
        }
    }
    public static void HideTooltip()
    {
        toolTipPrefabInstance.gameObject.SetActive(false);
    }

}
