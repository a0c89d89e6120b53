/// <summary>
/// The pedal page's extras menu: import or export a profile, or update the firmware of the current pedals.
/// </summary>
public partial class MediatorPedalsMaster
{
  private void DropdownClicked(int index)
  {
    switch ((PedalContextButtons)index)
    {
      case PedalContextButtons.PedalContextImport:
        OnButtonImportProfile();
        break;
      case PedalContextButtons.PedalContextExport:
        OnButtonExportProfile();
        break;
      case PedalContextButtons.PedalContextFirmwareStatus:
        UpdateFirmwareOnCurrentPedals();
        break;
    }
  }
}
