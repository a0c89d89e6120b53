namespace Mediators.Handbrake
{
    /// <summary>
    /// The handbrake page's extras menu: update the firmware of the current handbrake.
    /// </summary>
    public partial class MediatorHandbrakeMaster
    {
        private void DropdownClicked(int index)
        {
            switch ((HandbrakeContextButtons)index)
            {
                case HandbrakeContextButtons.HandbrakeContextFirmwareStatus:
                    UpdateFirmwareOnCurrentBrakes();
                    break;
            }
        }
    }
}
