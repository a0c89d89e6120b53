// Stand-in for Unity's video module (UnityEngine.Video). The program keeps a VideoPlayer in a serialized
// field and calls none of its members.
namespace UnityEngine.Video
{
    public class VideoPlayer : Behaviour { }
}
