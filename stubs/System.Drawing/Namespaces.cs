// Stand-in for the namespaces System.Drawing.Imaging and System.Drawing.Text of System.Drawing.Common (GDI+,
// Windows only): program files name them in using directives but use none of their types. A namespace is seen
// from another assembly only through a type in it, so each holds one that nothing uses.
namespace System.Drawing.Imaging
{
    internal static class NamespaceMarker { }
}

namespace System.Drawing.Text
{
    internal static class NamespaceMarker { }
}
