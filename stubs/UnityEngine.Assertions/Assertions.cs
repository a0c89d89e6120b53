// Stand-in for Unity's assertions (UnityEngine.Assertions, .Must). The program imports them and names Assert
// in a using alias, but calls none of their members.
namespace UnityEngine.Assertions
{
    public static class Assert { }
}

namespace UnityEngine.Assertions.Must
{
    internal static class MustExtensions { }
}
