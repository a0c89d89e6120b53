/*
 * Identifies the title and text strings of the virtual button box help dialog.
 */
namespace UI.Localization
{
    public enum LSIdentifier
    {
        VirtualButtonBoxHelpDialogTitle,
        VirtualButtonBoxHelpDialogText
    }
}
