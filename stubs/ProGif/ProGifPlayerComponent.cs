// Stand-in for Pro GIF (SWAN DEV): ProGifPlayerComponent, the player that reads a GIF, decodes
// its frames (SkiaSharp's codec) over the next frames and shows them in turn on a UI Image or
// RawImage.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using SkiaSharp;
using UnityEngine;
using UnityEngine.UI;

public class ProGifPlayerComponent : MonoBehaviour
{
    public enum PlayerState
    {
        /// <summary>
        /// Nothing shown yet: the GIF is still loading, or failed to.
        /// </summary>
        none,
        STATE_PLAYING,
        /// <summary>
        /// Paused: the shown frame stays until Resume.
        /// </summary>
        stop,
    }

    /// <summary>
    /// One decoded frame: its texture and how long it stays on screen.
    /// </summary>
    public class GifTexture
    {
        Sprite sprite;

        internal GifTexture(Texture2D texture, float delay)
        {
            texture2D = texture;
            this.delay = delay;
        }

        public Texture2D texture2D { get; private set; }

        /// <summary>
        /// Seconds this frame is shown.
        /// </summary>
        public float delay { get; private set; }

        public Texture2D GetTexture2D()
        {
            return texture2D;
        }

        /// <summary>
        /// A sprite over the whole frame, pivot in the middle, 100 pixels per unit; made once.
        /// </summary>
        public Sprite GetSprite()
        {
            if (sprite == null)
            {
                sprite = Sprite.Create(texture2D, new Rect(0, 0, texture2D.width, texture2D.height), new Vector2(0.5f, 0.5f), 100f);
            }
            return sprite;
        }
    }

    /// <summary>
    /// What the first-frame callback gets: the GIF's size and its first frame.
    /// </summary>
    public class FirstGifFrame
    {
        internal FirstGifFrame(GifTexture gifTexture, int width, int height)
        {
            this.gifTexture = gifTexture;
            this.width = width;
            this.height = height;
        }

        public GifTexture gifTexture { get; private set; }
        public int width { get; private set; }
        public int height { get; private set; }
    }

    /// <summary>
    /// What the decode-complete callback gets: every frame, in order.
    /// </summary>
    public class DecodedResult
    {
        internal DecodedResult(List<GifTexture> gifTextures)
        {
            this.gifTextures = gifTextures;
        }

        public List<GifTexture> gifTextures { get; private set; }
    }

    enum Phase { Idle, Loading, Decoding, Decoded, Failed }

    // A GIF frame of 0 or 1 hundredths of a second is shown for 0.1 s, as browsers do.
    const float MinimumDelay = 0.02f;
    const float ShortDelayReplacement = 0.1f;
    // Decoding time per frame of the player loop, so a long GIF doesn't stall the frame.
    const double DecodeBudgetMs = 15;

    static readonly HttpClient http = new HttpClient();

    internal string playerId;
    internal Action<FirstGifFrame> onFirstFrame;
    internal Action onFailed;
    internal Action<DecodedResult> onDecodeComplete;
    Action<float> onLoading;
    bool loadingReportPending;

    Image targetImage;
    RawImage targetRawImage;
    Phase phase = Phase.Idle;
    Task<byte[]> loadTask;
    SKCodec codec;
    SKCodecFrameInfo[] frameInfos;
    SKImageInfo imageInfo;
    readonly List<byte[]> framePixels = new List<byte[]>();
    readonly List<GifTexture> frames = new List<GifTexture>();
    float frameTime;
    int shownIndex = -1;
    int nextIndex;
    bool jumped;

    /// <summary>
    /// The path or URL being played.
    /// </summary>
    public string loadPath { get; private set; }

    public PlayerState State { get; private set; } = PlayerState.none;

    /// <summary>
    /// The number of frames of the GIF, known once it is read.
    /// </summary>
    public int totalFrame { get; private set; }

    /// <summary>
    /// The index (from 0) of the next frame to show. Setting it shows that frame on the next
    /// update of a playing player; once a frame is shown this reads one past it, which is the
    /// shown frame's number counted from 1.
    /// </summary>
    public int spriteIndex
    {
        get { return nextIndex; }
        set
        {
            nextIndex = value;
            jumped = true;
        }
    }

    /// <summary>
    /// Playback loops over the frames StartShift to EndShift (both included, and never past the
    /// last frame).
    /// </summary>
    public int StartShift { get; set; }

    public int EndShift { get; set; }

    public void Pause()
    {
        if (State == PlayerState.STATE_PLAYING)
        {
            State = PlayerState.stop;
        }
    }

    public void Resume()
    {
        if (State == PlayerState.stop)
        {
            State = PlayerState.STATE_PLAYING;
        }
    }

    internal void SetLoadingCallback(Action<float> callback)
    {
        onLoading = callback;
        loadingReportPending = callback != null;
    }

    internal void Play(string path, Image image, RawImage rawImage, bool shouldSaveFromWeb)
    {
        loadPath = path;
        targetImage = image;
        targetRawImage = rawImage;
        phase = Phase.Loading;
        loadTask = ReadBytes(path, shouldSaveFromWeb);
    }

    static async Task<byte[]> ReadBytes(string path, bool shouldSaveFromWeb)
    {
        if (path.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || path.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
        {
            byte[] bytes = await http.GetByteArrayAsync(path);
            if (shouldSaveFromWeb)
            {
                File.WriteAllBytes(Path.Combine(Application.persistentDataPath, Path.GetFileName(new Uri(path).AbsolutePath)), bytes);
            }
            return bytes;
        }
        if (path.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
        {
            path = new Uri(path).LocalPath;
        }
        return await File.ReadAllBytesAsync(path);
    }

    void Update()
    {
        switch (phase)
        {
            case Phase.Loading:
                if (loadTask.IsCompleted)
                {
                    StartDecoding();
                }
                return;
            case Phase.Decoding:
                DecodeSome();
                break;
            case Phase.Decoded:
                if (loadingReportPending)
                {
                    loadingReportPending = false;
                    onLoading?.Invoke(1f);
                }
                break;
            default:
                return;
        }

        if (State == PlayerState.STATE_PLAYING)
        {
            Advance(Time.deltaTime);
        }
    }

    void StartDecoding()
    {
        if (loadTask.IsFaulted || loadTask.IsCanceled)
        {
            Fail(loadTask.Exception == null ? "cancelled" : loadTask.Exception.GetBaseException().Message);
            return;
        }

        codec = SKCodec.Create(new SKMemoryStream(loadTask.Result));
        loadTask = null;
        if (codec == null)
        {
            Fail("not an image");
            return;
        }

        frameInfos = codec.FrameInfo;
        totalFrame = Math.Max(1, codec.FrameCount);
        imageInfo = new SKImageInfo(codec.Info.Width, codec.Info.Height, SKColorType.Rgba8888, SKAlphaType.Unpremul);
        StartShift = 0;
        EndShift = totalFrame;

        if (!DecodeFrame(0))
        {
            Fail("the first frame can't be decoded");
            return;
        }

        phase = Phase.Decoding;
        State = PlayerState.STATE_PLAYING;
        ShowFrame(0);
        onFirstFrame?.Invoke(new FirstGifFrame(frames[0], imageInfo.Width, imageInfo.Height));
    }

    void DecodeSome()
    {
        Stopwatch watch = Stopwatch.StartNew();
        while (frames.Count < totalFrame && watch.Elapsed.TotalMilliseconds < DecodeBudgetMs)
        {
            if (!DecodeFrame(frames.Count))
            {
                // A broken frame ends the GIF there: the frames before it still play.
                totalFrame = frames.Count;
                EndShift = Math.Min(EndShift, totalFrame);
                break;
            }
        }

        loadingReportPending = false;
        onLoading?.Invoke((float)frames.Count / totalFrame);

        if (frames.Count >= totalFrame)
        {
            phase = Phase.Decoded;
            codec.Dispose();
            codec = null;
            framePixels.Clear();
            onDecodeComplete?.Invoke(new DecodedResult(new List<GifTexture>(frames)));
        }
    }

    /// <summary>
    /// Decodes frame index into a texture. A frame that only paints over an earlier one starts
    /// from that frame's pixels, as the codec asks.
    /// </summary>
    bool DecodeFrame(int index)
    {
        byte[] pixels = new byte[imageInfo.BytesSize];
        int priorFrame = -1;
        float delay = 0f;
        if (frameInfos != null && index < frameInfos.Length)
        {
            priorFrame = frameInfos[index].RequiredFrame;
            delay = frameInfos[index].Duration / 1000f;
            if (priorFrame >= 0 && priorFrame < framePixels.Count)
            {
                Buffer.BlockCopy(framePixels[priorFrame], 0, pixels, 0, pixels.Length);
            }
            else
            {
                priorFrame = -1;
            }
        }

        GCHandle handle = GCHandle.Alloc(pixels, GCHandleType.Pinned);
        SKCodecResult result;
        try
        {
            result = codec.GetPixels(imageInfo, handle.AddrOfPinnedObject(), new SKCodecOptions(index, priorFrame));
        }
        finally
        {
            handle.Free();
        }
        if (result != SKCodecResult.Success && result != SKCodecResult.IncompleteInput)
        {
            return false;
        }

        framePixels.Add(pixels);
        frames.Add(new GifTexture(ToTexture(pixels, imageInfo.Width, imageInfo.Height), delay < MinimumDelay ? ShortDelayReplacement : delay));
        return true;
    }

    /// <summary>
    /// The codec's rows run top to bottom, a texture's bottom to top.
    /// </summary>
    static Texture2D ToTexture(byte[] pixels, int width, int height)
    {
        Color32[] colors = new Color32[width * height];
        for (int y = 0; y < height; y++)
        {
            int source = (height - 1 - y) * width * 4;
            int target = y * width;
            for (int x = 0; x < width; x++, source += 4)
            {
                colors[target + x] = new Color32(pixels[source], pixels[source + 1], pixels[source + 2], pixels[source + 3]);
            }
        }
        Texture2D texture = new Texture2D(width, height, TextureFormat.RGBA32, false);
        texture.SetPixels32(colors);
        texture.Apply();
        return texture;
    }

    /// <summary>
    /// Shows the frame spriteIndex names at once when it was set, else the next one each time
    /// the shown frame's delay has passed, wrapping from the end of the range back to StartShift.
    /// A frame not decoded yet holds the playhead.
    /// </summary>
    void Advance(float elapsed)
    {
        frameTime += elapsed;
        while (jumped || frameTime >= frames[shownIndex].delay)
        {
            int last = Math.Min(EndShift, totalFrame - 1);
            int next = Math.Max(0, nextIndex > last ? Math.Min(StartShift, last) : nextIndex);
            if (next >= frames.Count)
            {
                return;
            }
            frameTime = jumped ? 0f : frameTime - frames[shownIndex].delay;
            ShowFrame(next);
        }
    }

    void ShowFrame(int index)
    {
        shownIndex = index;
        nextIndex = index + 1;
        jumped = false;
        if (targetImage != null)
        {
            targetImage.sprite = frames[index].GetSprite();
        }
        if (targetRawImage != null)
        {
            targetRawImage.texture = frames[index].texture2D;
        }
    }

    void Fail(string reason)
    {
        phase = Phase.Failed;
        codec?.Dispose();
        codec = null;
        UnityEngine.Debug.LogWarning("GIF " + loadPath + " can't be played: " + reason);
        onFailed?.Invoke();
    }

    internal void Clear()
    {
        phase = Phase.Idle;
        State = PlayerState.none;
        codec?.Dispose();
        codec = null;
        framePixels.Clear();
    }

    void OnDestroy()
    {
        codec?.Dispose();
        codec = null;
    }
}
