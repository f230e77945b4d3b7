// Stand-in for the Unity engine (UnityEngine.Video): VideoPlayer holds its settings and state and
// hands the decoding of a url that is a file on to the system's ffprobe and ffmpeg (Debian's
// package, which .ci/run installs). Prepare learns the video's size and frame count; setting frame,
// Play and Pause put the frame it is on into the target texture. Playback does not move on from
// that frame. A url that is not a file, or one ffprobe can't read, is reported on a later frame
// through errorReceived, as the engine does for a url it can't play.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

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
        private bool preparing;
        // The video's own frame, made by Prepare; null until then.
        private RenderTexture m_Texture;
        private ulong m_FrameCount;
        private double m_FrameRate;
        private long m_Frame = -1;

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

        public Texture texture
        {
            get { return m_Texture; }
        }

        public bool isPrepared
        {
            get { return m_Texture != null; }
        }

        public bool isPlaying
        {
            get { return false; }
        }

        public long frame
        {
            get { return m_Frame; }
            set
            {
                m_Frame = value;
                Draw();
            }
        }

        public ulong frameCount
        {
            get { return m_FrameCount; }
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

        // ffprobe reads the size, frame rate and frame count on a worker thread; the answer comes
        // on a later frame, once however often Prepare and Play were called before it.
        public void Prepare()
        {
            if (preparing || isPrepared)
            {
                return;
            }
            preparing = true;
            string path = url;
            Task.Run(() =>
            {
                string error = "not a file";
                string[] info = new string[0];
                if (File.Exists(path))
                {
                    // One line: width,height,rate numerator/denominator,frame count.
                    byte[] output = Run(out error, "ffprobe", "-v", "error", "-select_streams", "v:0", "-count_packets",
                        "-show_entries", "stream=width,height,r_frame_rate,nb_read_packets", "-of", "csv=p=0", path);
                    info = output == null ? info : Encoding.ASCII.GetString(output).Trim().Split(',', '/');
                }
                FramePump.Post(() => Prepared(path, info, error));
            });
        }

        private void Prepared(string path, string[] info, string error)
        {
            preparing = false;
            if (this == null)
            {
                return;
            }
            double[] values = info.Select(v => double.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : 0d).ToArray();
            if (values.Length != 5 || values.Contains(0d))
            {
                errorReceived?.Invoke(this, "VideoPlayer cannot play url " + path + ": " + (error.Trim().Length > 0 ? error.Trim() : "no video in it"));
                return;
            }
            m_Texture = new RenderTexture((int)values[0], (int)values[1], 0);
            m_FrameRate = values[2] / values[3];
            m_FrameCount = (ulong)values[4];
            prepareCompleted?.Invoke(this);
        }

        // As the engine does, Play prepares a player that is not prepared yet.
        public void Play()
        {
            if (!isPrepared)
            {
                Prepare();
                return;
            }
            Draw();
        }

        public void Pause()
        {
            Draw();
        }

        public void Stop()
        {
            time = 0d;
            m_Frame = -1;
        }

        public void SetDirectAudioVolume(ushort trackIndex, float volume)
        {
            this.volume = volume;
        }

        public float GetDirectAudioVolume(ushort trackIndex)
        {
            return volume;
        }

        // ffmpeg decodes the frame it is on (the first before any) at the target texture's size on a
        // worker thread; the pixels land in the target texture on a later frame. The seek goes a
        // quarter of a frame before the frame's time, so rounding can't land on the next one.
        private void Draw()
        {
            RenderTexture target = targetTexture;
            if (!isPrepared || target == null)
            {
                return;
            }
            double seconds = Math.Max(Math.Min(m_Frame, (long)m_FrameCount - 1) - 0.25, 0d) / m_FrameRate;
            string path = url;
            Task.Run(() =>
            {
                string error;
                byte[] rgba = Run(out error, "ffmpeg", "-nostdin", "-v", "error", "-ss", seconds.ToString("0.######", CultureInfo.InvariantCulture),
                    "-i", path, "-frames:v", "1", "-s", target.width + "x" + target.height, "-pix_fmt", "rgba", "-f", "rawvideo", "-");
                if (rgba == null || rgba.Length < target.width * target.height * 4)
                {
                    return;
                }
                // ffmpeg gives the top row first; the render texture keeps the bottom row first.
                Color[] pixels = new Color[target.width * target.height];
                for (int y = 0; y < target.height; y++)
                {
                    for (int x = 0; x < target.width; x++)
                    {
                        int o = ((target.height - 1 - y) * target.width + x) * 4;
                        pixels[y * target.width + x] = new Color32(rgba[o], rgba[o + 1], rgba[o + 2], rgba[o + 3]);
                    }
                }
                FramePump.Post(() => target.Pixels = pixels);
            });
        }

        // Runs the tool and gives what it wrote, or null (with its error text) when it failed.
        private static byte[] Run(out string error, string tool, params string[] arguments)
        {
            ProcessStartInfo start = new ProcessStartInfo(tool)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            foreach (string argument in arguments)
            {
                start.ArgumentList.Add(argument);
            }
            using (Process process = Process.Start(start))
            using (MemoryStream output = new MemoryStream())
            {
                Task<string> errorText = process.StandardError.ReadToEndAsync();
                process.StandardOutput.BaseStream.CopyTo(output);
                process.WaitForExit();
                error = errorText.Result;
                return process.ExitCode == 0 ? output.ToArray() : null;
            }
        }
    }
}
