/*
 * Holds inspector references to one sector's display elements (label, time and delta texts, colour
 * elements, invalid icon, fade script) plus its sector number.
 */
using Display;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

public class SectorPrefabHandler : MonoBehaviour
{
    [SerializeField] public TextMeshProUGUI descriptor;
    [SerializeField] public DisplayLayoutElementText sectorTime;
    [SerializeField] public DisplayLayoutElementText sectorDelta;
    [SerializeField] public DisplayLayoutElementColor elementColor;
    [SerializeField] public DisplayLayoutElementColor deltaElementColor;
    [SerializeField] public DisplayLayoutElementActiveState invalidIcon;
    [SerializeField] public FadeUpImage fadeScript;
    public int sectorNumber;
}
