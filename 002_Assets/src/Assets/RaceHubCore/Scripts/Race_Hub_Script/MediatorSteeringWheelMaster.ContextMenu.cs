/// <summary>
/// The steering wheel page's extras menu: import or export settings, or update the firmware of the current wheel.
/// </summary>
public partial class MediatorSteeringWheelMaster
{
    void DropdownClicked(int index)
    {
        switch ((SteeringWheelContextButtons)index)
        {
            case SteeringWheelContextButtons.SteeringWheelContextImport:
                ImportSettings();
                break;
            case SteeringWheelContextButtons.SteeringWheelContextExport:
                ExportCurrentSettings();
                break;
            case SteeringWheelContextButtons.SteeringWheelContextFirmwareStatus:
                UpdateFirmwareOnCurrentSteeringWheel();
                break;
        }
    }
}
