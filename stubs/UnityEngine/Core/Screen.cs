// Stand-in for the Unity engine (UnityEngine): Screen, Resolution, FullScreenMode and Cursor. The window
// is not real: the values are held (1920x1080 unless the host sets a resolution).
using System;

namespace UnityEngine
{
    public enum FullScreenMode
    {
        ExclusiveFullScreen = 0,
        FullScreenWindow = 1,
        MaximizedWindow = 2,
        Windowed = 3
    }

    public struct Resolution
    {
        public int width { get; set; }

        public int height { get; set; }

        public int refreshRate { get; set; }

        public override string ToString()
        {
            return width + " x " + height + " @ " + refreshRate + "Hz";
        }
    }

    public static class Screen
    {
        private static int screenWidth = 1920;
        private static int screenHeight = 1080;
        private static FullScreenMode mode = FullScreenMode.Windowed;

        public static int width
        {
            get { return screenWidth; }
        }

        public static int height
        {
            get { return screenHeight; }
        }

        public static float dpi { get; set; } = 96f;

        public static bool fullScreen
        {
            get { return mode == FullScreenMode.ExclusiveFullScreen || mode == FullScreenMode.FullScreenWindow; }
            set { mode = value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed; }
        }

        public static FullScreenMode fullScreenMode
        {
            get { return mode; }
            set { mode = value; }
        }

        public static Resolution currentResolution
        {
            get { return new Resolution { width = 1920, height = 1080, refreshRate = 60 }; }
        }

        public static Resolution[] resolutions
        {
            get
            {
                return new[]
                {
                    new Resolution { width = 1280, height = 720, refreshRate = 60 },
                    new Resolution { width = 1600, height = 900, refreshRate = 60 },
                    new Resolution { width = 1920, height = 1080, refreshRate = 60 }
                };
            }
        }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            SetResolution(width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);
        }

        /// <summary>
        /// This stub changes width and height at once, while Unity switches the resolution only
        /// when the current frame is finished. currentResolution stays 1920x1080 whatever is set
        /// here.
        /// </summary>
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            screenWidth = width;
            screenHeight = height;
            mode = fullscreenMode;
        }
    }

    public enum CursorMode
    {
        Auto = 0,
        ForceSoftware = 1
    }

    public enum CursorLockMode
    {
        None = 0,
        Locked = 1,
        Confined = 2
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;

        public static CursorLockMode lockState { get; set; }

        // For the host (not a Unity API): the texture last given to SetCursor.
        public static Texture2D CurrentTexture { get; private set; }

        /// <summary>
        /// This stub ignores hotspot and cursorMode and only keeps the texture, while Unity uses
        /// the hotspot as the cursor's click point.
        /// </summary>
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
            CurrentTexture = texture;
        }
    }
}
