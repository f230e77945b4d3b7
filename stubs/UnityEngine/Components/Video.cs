// Stand-in for the Unity engine (UnityEngine.Video): VideoPlayer holds its settings and state; it
// has no decoder, so asking it to prepare or play a url reports, on the next frame, that it cannot
// play it (through errorReceived, as the engine does for a url it can't play).
using System;

namespace UnityEngine.Video
{
    public enum VideoSource
    {
        VideoClip = 0,
        Url = 1
    }

    public enum VideoRenderMode
    {
        RenderTexture = 2,
        MaterialOverride = 3,
        APIOnly = 4
    }

    public enum VideoAudioOutputMode
    {
        None = 0,
        Direct = 2
    }

    public enum VideoAspectRatio
    {
        NoScaling = 0,
        FitHorizontally = 2,
        FitInside = 3
    }

    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        public delegate void ErrorEventHandler(VideoPlayer source, string message);

        private float volume = 1f;
        private bool failing;

        public event EventHandler prepareCompleted;

        public event EventHandler loopPointReached;

        public event EventHandler seekCompleted;

        public event ErrorEventHandler errorReceived;

        public VideoSource source { get; set; } = VideoSource.VideoClip;

        public string url { get; set; }

        public VideoRenderMode renderMode { get; set; } = VideoRenderMode.MaterialOverride;

        public VideoAspectRatio aspectRatio { get; set; } = VideoAspectRatio.FitHorizontally;

        public VideoAudioOutputMode audioOutputMode { get; set; } = VideoAudioOutputMode.Direct;

        public RenderTexture targetTexture { get; set; }

        public bool playOnAwake { get; set; } = true;

        public bool waitForFirstFrame { get; set; } = true;

        public bool skipOnDrop { get; set; } = true;

        public bool isLooping { get; set; }

        // Nothing is ever decoded: no texture, no frames, no length.
        public Texture texture
        {
            get { return null; }
        }

        public bool isPrepared
        {
            get { return false; }
        }

        public bool isPlaying
        {
            get { return false; }
        }

        public long frame { get; set; } = -1;

        public ulong frameCount
        {
            get { return 0; }
        }

        public float frameRate
        {
            get { return 0f; }
        }

        public double time { get; set; }

        public double length
        {
            get { return 0d; }
        }

        public void Prepare()
        {
            Fail();
        }

        public void Play()
        {
            Fail();
        }

        public void Pause()
        {
        }

        public void Stop()
        {
            time = 0d;
            frame = -1;
        }

        public void SetDirectAudioVolume(ushort trackIndex, float volume)
        {
            this.volume = volume;
        }

        public float GetDirectAudioVolume(ushort trackIndex)
        {
            return volume;
        }

        // Reported once on the next frame, however often Prepare and Play were called before it.
        private void Fail()
        {
            if (failing)
            {
                return;
            }
            failing = true;
            string message = "VideoPlayer cannot play url " + url + ": the stand-in has no video decoder";
            FramePump.Post(() =>
            {
                failing = false;
                if (this != null)
                {
                    errorReceived?.Invoke(this, message);
                }
            });
        }
    }
}
