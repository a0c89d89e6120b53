// Stand-in for the VoCore screen SDK (namespaces VoCore, VoCore.Logging). The program imports the namespaces
// and calls nothing of them.
namespace VoCore
{
    internal class Screen { }
}

namespace VoCore.Logging
{
    internal class Logger { }
}
