// Stand-in for the Unity engine (UnityEngine): AudioClip (samples held for real), AudioSource (keeps
// its state and its play position running with Time.time; plays no sound), AudioListener, AudioType.
using System;

namespace UnityEngine
{
    public enum AudioType
    {
        UNKNOWN = 0,
        MPEG = 13,
        OGGVORBIS = 14,
        WAV = 20
    }

    public class AudioClip : Object
    {
        private float[] data;

        // The samples are interleaved: lengthSamples frames of `channels` values each.
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            AudioClip clip = new AudioClip();
            clip.name = name;
            clip.samples = lengthSamples;
            clip.channels = channels;
            clip.frequency = frequency;
            clip.data = new float[lengthSamples * channels];
            return clip;
        }

        public int samples { get; private set; }

        public int channels { get; private set; }

        public int frequency { get; private set; }

        public float length
        {
            get { return frequency > 0 ? (float)samples / frequency : 0f; }
        }

        // offsetSamples counts frames; the copy wraps round the end of the clip.
        public bool SetData(float[] values, int offsetSamples)
        {
            int start = offsetSamples * channels;
            for (int i = 0; i < values.Length; i++)
            {
                data[(start + i) % data.Length] = values[i];
            }
            return true;
        }

        public bool GetData(float[] values, int offsetSamples)
        {
            int start = offsetSamples * channels;
            for (int i = 0; i < values.Length; i++)
            {
                values[i] = data[(start + i) % data.Length];
            }
            return true;
        }
    }

    public class AudioSource : Behaviour
    {
        private float startTime;
        private float startClock;
        private bool running;

        public AudioClip clip { get; set; }

        public bool loop { get; set; }

        public float volume { get; set; } = 1f;

        public bool playOnAwake { get; set; } = true;

        public bool isPlaying
        {
            get
            {
                Settle();
                return running;
            }
        }

        // The play position in seconds; it runs with Time.time while playing and, without loop,
        // the source stops and rewinds at the clip's end.
        public float time
        {
            get
            {
                Settle();
                float t = running ? startTime + (Time.time - startClock) : startTime;
                return loop && ClipLength > 0f ? t % ClipLength : t;
            }
            set
            {
                startTime = value;
                startClock = Time.time;
            }
        }

        private float ClipLength
        {
            get { return clip != null ? clip.length : 0f; }
        }

        private void Settle()
        {
            if (running && !loop && startTime + (Time.time - startClock) >= ClipLength)
            {
                running = false;
                startTime = 0f;
            }
        }

        // Plays from the current position (where Pause left it, or where time was set); a source
        // that plays already starts again from the beginning.
        public void Play()
        {
            if (clip == null)
            {
                return;
            }
            if (running)
            {
                startTime = 0f;
            }
            startClock = Time.time;
            running = true;
        }

        public void Pause()
        {
            startTime = time;
            running = false;
        }

        public void Stop()
        {
            running = false;
            startTime = 0f;
        }

        internal override void OnActivated()
        {
            if (playOnAwake && enabled)
            {
                Play();
            }
        }

        internal override void OnDeactivated()
        {
            Stop();
        }

        internal override void OnEnabledChanged(bool value)
        {
            if (value && playOnAwake && gameObject.activeInHierarchy)
            {
                Play();
            }
            else if (!value)
            {
                Stop();
            }
        }
    }

    public class AudioListener : Behaviour
    {
    }
}

// `using UnityEngine.Audio;` stands in some scripts; nothing of it is used.
namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
    }
}
