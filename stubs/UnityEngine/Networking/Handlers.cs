// Stand-in for the Unity engine (UnityEngine.Networking): the upload and download handlers of
// UnityWebRequest and the certificate handler. Every download handler keeps the received bytes
// (data, text); the texture, audio clip and asset bundle handlers make their content from them.
using System;
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
    public class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }

        public string contentType { get; set; }

        /// <summary>
        /// Does nothing in this stub, whereas Unity's upload handler releases its native object
        /// here.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data)
        {
            this.data = data;
        }
    }

    public class DownloadHandler : IDisposable
    {
        private readonly MemoryStream received = new MemoryStream();

        // The bytes received so far.
        public byte[] data
        {
            get
            {
                lock (received)
                {
                    return received.ToArray();
                }
            }
        }

        public string text
        {
            // Always decodes as UTF-8, whereas Unity's text takes the encoding from the charset in
            // the answer's Content-Type header and falls back to UTF-8.
            get { return Encoding.UTF8.GetString(data); }
        }

        // Called by UnityWebRequest on its transfer thread for each block of the answer's body.
        internal void ReceiveData(byte[] buffer, int length)
        {
            lock (received)
            {
                received.Write(buffer, 0, length);
            }
        }

        public void Dispose()
        {
        }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        private Texture2D content;

        // The image is decoded on first use, on the caller's thread.
        public Texture2D texture
        {
            get
            {
                if (content == null)
                {
                    content = new Texture2D(2, 2);
                    content.LoadImage(data);
                }
                return content;
            }
        }

        public static Texture2D GetContent(UnityWebRequest www)
        {
            return ((DownloadHandlerTexture)www.downloadHandler).texture;
        }
    }

    public sealed class DownloadHandlerAudioClip : DownloadHandler
    {
        private readonly string url;
        private AudioClip content;

        /// <summary>
        /// The audio type is ignored, so only WAV data gives samples, whereas Unity decodes the
        /// given type, such as MP3 or Ogg Vorbis.
        /// </summary>
        public DownloadHandlerAudioClip(string url, AudioType audioType)
        {
            this.url = url;
        }

        // A WAV answer gives a clip with its samples; other formats give a clip of the right name
        // that holds no samples.
        public AudioClip audioClip
        {
            get
            {
                if (content == null)
                {
                    content = WavReader.Read(Path.GetFileNameWithoutExtension(url), data);
                }
                return content;
            }
        }

        public static AudioClip GetContent(UnityWebRequest www)
        {
            return ((DownloadHandlerAudioClip)www.downloadHandler).audioClip;
        }
    }

    public sealed class DownloadHandlerAssetBundle : DownloadHandler
    {
        private AssetBundle content;

        // Bundles are built by the Unity editor; under the stand-in the bundle holds nothing.
        public AssetBundle assetBundle
        {
            get
            {
                if (content == null)
                {
                    content = new AssetBundle();
                }
                return content;
            }
        }

        public static AssetBundle GetContent(UnityWebRequest www)
        {
            return ((DownloadHandlerAssetBundle)www.downloadHandler).assetBundle;
        }
    }

    public class CertificateHandler : IDisposable
    {
        protected virtual bool ValidateCertificate(byte[] certificateData)
        {
            return false;
        }

        public void Dispose()
        {
        }
    }

    // Reads RIFF/WAVE PCM (8, 16, 24, 32-bit) and IEEE float (32-bit) data into an AudioClip.
    internal static class WavReader
    {
        public static AudioClip Read(string name, byte[] bytes)
        {
            if (bytes.Length < 12 || Encoding.ASCII.GetString(bytes, 0, 4) != "RIFF" ||
                Encoding.ASCII.GetString(bytes, 8, 4) != "WAVE")
            {
                return AudioClip.Create(name, 0, 1, 44100, false);
            }
            int format = 1;
            int channels = 1;
            int frequency = 44100;
            int bits = 16;
            int position = 12;
            while (position + 8 <= bytes.Length)
            {
                string chunk = Encoding.ASCII.GetString(bytes, position, 4);
                int size = BitConverter.ToInt32(bytes, position + 4);
                int start = position + 8;
                if (chunk == "fmt ")
                {
                    format = BitConverter.ToInt16(bytes, start);
                    channels = BitConverter.ToInt16(bytes, start + 2);
                    frequency = BitConverter.ToInt32(bytes, start + 4);
                    bits = BitConverter.ToInt16(bytes, start + 14);
                }
                else if (chunk == "data")
                {
                    int length = Math.Min(size, bytes.Length - start);
                    int bytesPerSample = bits / 8;
                    float[] samples = new float[length / bytesPerSample];
                    for (int i = 0; i < samples.Length; i++)
                    {
                        samples[i] = Sample(bytes, start + i * bytesPerSample, bits, format);
                    }
                    AudioClip clip = AudioClip.Create(name, samples.Length / channels, channels, frequency, false);
                    clip.SetData(samples, 0);
                    return clip;
                }
                position = start + size + (size & 1);
            }
            return AudioClip.Create(name, 0, channels, frequency, false);
        }

        private static float Sample(byte[] bytes, int offset, int bits, int format)
        {
            switch (bits)
            {
                case 8:
                    return (bytes[offset] - 128) / 128f;
                case 16:
                    return BitConverter.ToInt16(bytes, offset) / 32768f;
                case 24:
                    return ((bytes[offset] << 8 | bytes[offset + 1] << 16 | bytes[offset + 2] << 24) >> 8) / 8388608f;
                default:
                    return format == 3
                        ? BitConverter.ToSingle(bytes, offset)
                        : BitConverter.ToInt32(bytes, offset) / 2147483648f;
            }
        }
    }
}
