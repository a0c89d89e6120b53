// Stand-in for Unity's archive file API (Unity.IO.Archive). The program imports the namespace and calls nothing of it.
namespace Unity.IO.Archive
{
    internal static class ArchiveFileInterface { }
}
