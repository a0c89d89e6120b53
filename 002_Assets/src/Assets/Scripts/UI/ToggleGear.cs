using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    /// <summary>
    /// One gear of the shifter view: its toggle shows whether the shifter is in that gear.
    /// </summary>
    public class ToggleGear : MonoBehaviour
    {
        [SerializeField] private Toggle toggle;

        public void SetGearState(bool state)
        {
            toggle.SetIsOnWithoutNotify(state);
        }
    }
}
