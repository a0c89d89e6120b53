/*
 * Once at start, writes the display mediator's string for the configured unit setting into the
 * assigned text, or into one on the same object; without either, nothing is shown.
 */
using TMPro;
using UnityEngine;

namespace Display
{
    public class DisplayUnitStringHandler : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI text;
        [SerializeField] private Profile.DisplayDefaultSettings unit;

        private void Start()
        {
            if (text == null)
            {
                text = GetComponent<TextMeshProUGUI>();
                if (text == null)
                    return;
            }
            
            text.text = MediatorDisplayLayout.GetCurrentStringForUnit(unit);
        }
    }
}
