/// <summary>
/// The wheelbase page's extras menu: import a profile as new or as override, export it, download presets, or update the firmware.
/// </summary>
public partial class WheelbaseDataMediator
{
    /// <summary>
    /// The menu item index is cast straight to WheelbaseContextButtons, so item order must match
    /// the enum's; an index outside the enum falls through and does nothing.
    /// </summary>
    private void DropdownClicked(int index)
    {
        switch ((WheelbaseContextButtons)index)
        {
            case WheelbaseContextButtons.WheelbaseContextImport:
                OnButtonAddProfileAsNew();
                break;
            case WheelbaseContextButtons.WheelbaseContextImportAsOverride:
                OnButtonAddProfileAsOverride();
                break;
            case WheelbaseContextButtons.WheelbaseContextExport:
                OnButtonExportProfile();
                break;
            case WheelbaseContextButtons.WheelbaseContextDownloadPreset:
                OnButtonDownloadPresets();
                break;
            case WheelbaseContextButtons.WheelbaseContextFirmwareStatus:
                UpdateFirmwareOnCurrentWheelbase();
                break;
        }
    }
}
