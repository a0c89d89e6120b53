// Stand-in for Ookii.Dialogs, the Windows common dialogs library. The program imports the namespace and calls nothing of it.
namespace Ookii.Dialogs
{
    internal class VistaOpenFileDialog { }
}
