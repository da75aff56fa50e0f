// Stand-in for the Unity engine's video playback (UnityEngine.Video), so the game's scripts run outside the engine; with no decoder, a player runs a clock over its clip's length and raises its events, and shows nothing.

namespace UnityEngine.Video
{
    public enum VideoSource { VideoClip = 0, Url = 1 }

    public class VideoClip : Object
    {
        public VideoClip() { }
        public VideoClip(string name, double length) { this.name = name; this.length = length; }

        public double length { get; set; }
    }

    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);

        public event EventHandler prepareCompleted;
        public event EventHandler started;
        public event EventHandler loopPointReached;
        public event ErrorEventHandler errorReceived;

        VideoClip m_Clip;
        string m_Url = string.Empty;
        bool m_Playing, m_Paused, m_Prepared, m_StartPending, m_PreparePending;

        public VideoSource source { get; set; } = VideoSource.VideoClip;
        public bool playOnAwake { get; set; } = true;
        public bool isLooping { get; set; }
        public float playbackSpeed { get; set; } = 1f;
        public double time { get; set; }

        public VideoClip clip
        {
            get => m_Clip;
            set { if (!ReferenceEquals(m_Clip, value)) { Halt(); m_Clip = value; } }
        }

        public bool isPlaying => m_Playing && !m_Paused;
        public double length => source == VideoSource.VideoClip && m_Clip != null ? m_Clip.length : 0.0;

        void Halt()
        {
            m_Playing = m_Paused = m_Prepared = m_StartPending = m_PreparePending = false;
            time = 0.0;
        }

        // A clip can be prepared; a URL cannot, since there is no decoder to open it.
        bool CanPrepare()
        {
            if (source == VideoSource.VideoClip) return m_Clip != null;
            if (!string.IsNullOrEmpty(m_Url)) errorReceived?.Invoke(this, "VideoPlayer cannot play url " + m_Url + ": no video decoder is available.");
            return false;
        }


        public void Play()
        {
            if (m_Paused) { m_Paused = false; return; }
            if (m_Playing) return;
            if (!m_Prepared)
            {
                if (!CanPrepare()) return;
                m_Prepared = true;
                m_PreparePending = true;
            }
            m_Playing = true;
            m_StartPending = true;
        }

        public void Pause()
        {
            if (!m_Playing && !CanPrepare()) return;
            if (!m_Playing) { m_Prepared = true; m_Playing = true; }
            m_Paused = true;
        }

        public void Stop() => Halt();

        // Events are raised on the frame after the call that caused them, as the engine's are.
        void Update()
        {
            if (m_PreparePending) { m_PreparePending = false; prepareCompleted?.Invoke(this); }
            if (!m_Playing || m_Paused) return;
            if (m_StartPending) { m_StartPending = false; started?.Invoke(this); }
            else time += Time.deltaTime * playbackSpeed;

            if (time >= length)
            {
                if (isLooping) time = length > 0.0 ? time % length : 0.0;
                else
                {
                    time = length;
                    m_Playing = false;
                }
                loopPointReached?.Invoke(this);
            }
        }

        void OnEnable()
        {
            if (playOnAwake && !m_Playing) Play();
        }

        void OnDisable() => Halt();
    }
}
