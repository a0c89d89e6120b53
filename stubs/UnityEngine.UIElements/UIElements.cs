// Stand-in for Unity's UI Toolkit (UnityEngine.UIElements). The program only names its Button in a using
// alias and never uses it; nothing of UI Toolkit is called.
namespace UnityEngine.UIElements
{
    public class Button { }
}
