using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Video;

namespace Optimization
{
    /// <summary>
    /// The video players of the UI, paused while the window is out of focus and played again when it comes back.
    /// </summary>
    public class VideoPlayerUtil : MonoBehaviour
    {
        public static VideoPlayerUtil instance;
        [SerializeField] private List<VideoPlayer> videoPlayers = new List<VideoPlayer>();

        public bool IsPlaying { get; private set; } = true;

        private void Awake()
        {
            instance = this;
        }

        public void VideoPlay()
        {
            SetPlaying(true);
        }

        public void VideoPause()
        {
            SetPlaying(false);
        }

        private void SetPlaying(bool playing)
        {
            IsPlaying = playing;
            foreach (var videoPlayer in videoPlayers)
            {
                if (videoPlayer != null)
                    videoPlayer.enabled = playing;
            }
        }
    }
}
