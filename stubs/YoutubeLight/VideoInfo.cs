// Stand-in for YoutubeLight (the "YouTube Video Player" asset): the VideoInfo class beside the
// enums that src/YoutubeLight/VideoInfo.cs holds (those enums live in src/, out of reach of
// this assembly, so a format is described here by its code alone).
using System.Collections.Generic;
using System.Linq;

namespace YoutubeLight
{
    /// <summary>
    /// One stream format of a video: its YouTube format code (itag) and, once extracted, the URL
    /// it downloads from.
    /// </summary>
    public class VideoInfo
    {
        /// <summary>
        /// The format codes whose kind is known: the muxed flash/3gp/mp4/webm formats, the adaptive
        /// mp4 and webm video-only formats, and the adaptive audio-only formats.
        /// </summary>
        public static IEnumerable<VideoInfo> Defaults = new int[]
        {
            5, 6, 17, 18, 22, 34, 35, 36, 37, 38, 43, 44, 45, 46,
            133, 134, 135, 136, 137, 138, 160, 264, 266, 298, 299,
            242, 243, 244, 247, 248, 271, 278, 302, 303, 308, 313, 315,
            139, 140, 141, 171, 172, 249, 250, 251,
        }.Select(code => new VideoInfo(code)).ToList();

        public VideoInfo(int formatCode)
        {
            FormatCode = formatCode;
        }

        /// <summary>
        /// Copies the format; the URL, title and decryption flag are set by the caller.
        /// </summary>
        public VideoInfo(VideoInfo info)
            : this(info.FormatCode)
        {
        }

        public int FormatCode { get; private set; }

        public string DownloadUrl { get; set; }

        public string Title { get; set; }

        public bool RequiresDecryption { get; set; }
    }
}
