/*
 * Enums for video quality, video and audio formats, and adaptive stream kinds. VideoQuallity
 * values are explicit, so (int)VideoQuallity.HD is 720.
 */
namespace YoutubeLight

{
    public enum VideoQuallity
    {
        LOW = 360,
        HD = 720,
        FULLHD = 1080,
        UHD1440 = 1440,
        UHD2160 = 2160,
        UHD4320 = 4320
    }

    public enum VideoType
    {
        Mobile,
        Flash,
        Mp4,
        WebM,

        Unknown
    }

    public enum AudioType
    {
        Aac,
        Mp3,
        Vorbis,

        Unknown
    }

    public enum AdaptiveType
    {
        None,
        Audio,
        Video
    }
}
