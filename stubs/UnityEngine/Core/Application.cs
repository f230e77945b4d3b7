// Stand-in for the Unity engine (UnityEngine): Application (data folders on disk, OpenURL, Quit with
// wantsToQuit/quitting, log events, platform and version) and RuntimePlatform.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16,
        WebGLPlayer = 17
    }

    public enum SystemLanguage
    {
        ChineseTraditional = 41,
        ChineseSimplified = 40,
        English = 10,
        Japanese = 22,
        Unknown = 43
    }

    public enum NetworkReachability
    {
        NotReachable = 0,
        ReachableViaCarrierDataNetwork = 1,
        ReachableViaLocalAreaNetwork = 2
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        private static string baseFolder;

        public static event LogCallback logMessageReceived;

        public static event LogCallback logMessageReceivedThreaded;

        public static event Func<bool> wantsToQuit;

        public static event Action quitting;

        public static event Action<bool> focusChanged;

        // For the stand-ins and the host (not a Unity API): the last URL given to OpenURL.
        public static string LastOpenedUrl { get; private set; }

        private static string Folder(string sub)
        {
            if (baseFolder == null)
            {
                string env = Environment.GetEnvironmentVariable("VALVOVEX_DATA");
                baseFolder = string.IsNullOrEmpty(env) ? Path.Combine(Path.GetTempPath(), "valvovex-data") : env;
            }
            string path = Path.Combine(baseFolder, sub);
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// Unity picks a per-platform folder from the company and product names; here this path,
        /// cache and dataPath are all subfolders of the VALVOVEX_DATA folder, or of a folder in the
        /// system temp folder when that variable is unset or empty, and each is created on read.
        /// </summary>
        public static string persistentDataPath
        {
            get { return Folder("persistent"); }
        }

        public static string temporaryCachePath
        {
            get { return Folder("cache"); }
        }

        // The StreamingAssets folder the build ships beside the program (src/StreamingAssets).
        public static string streamingAssetsPath
        {
            get
            {
                string path = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string dataPath
        {
            get { return Folder("data"); }
        }

        public static string consoleLogPath
        {
            get { return Path.Combine(Folder("persistent"), "Player.log"); }
        }

        public static bool isPlaying
        {
            get { return true; }
        }

        public static bool isEditor
        {
            get { return false; }
        }

        /// <summary>
        /// Always true in this stub, even after SetFocus(false), unlike Unity, where it follows
        /// whether the player has focus.
        /// </summary>
        public static bool isFocused
        {
            get { return true; }
        }

        public static bool isMobilePlatform
        {
            get { return false; }
        }

        public static bool runInBackground { get; set; }

        public static int targetFrameRate { get; set; } = -1;

        /// <summary>
        /// The program is a Mac build (its Mac scripts, os "osx", installer_osx), so the stand-in
        /// plays the Mac player whatever machine it runs on.
        /// </summary>
        public static RuntimePlatform platform
        {
            get { return RuntimePlatform.OSXPlayer; }
        }

        public static string version { get; set; } = "3.5.4.0";

        public static string productName { get; set; } = "Valvovex";

        public static string companyName { get; set; } = "Valvovex";

        public static string identifier { get; set; } = "com.valvovex.editor";

        public static string unityVersion
        {
            get { return "2021.3.0f1"; }
        }

        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;

        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        /// <summary>
        /// Only records and logs the URL in this stub, unlike Unity, which opens it in the system's
        /// browser or handler.
        /// </summary>
        public static void OpenURL(string url)
        {
            LastOpenedUrl = url;
            Debug.Log("Application.OpenURL: " + url);
        }

        public static void Quit()
        {
            Quit(0);
        }

        // True while the wantsToQuit handlers are asked: a Quit called from one of them joins the quit
        // being asked about, as in Unity, where a quit request is only taken up once.
        private static bool askingToQuit;

        /// <summary>
        /// The exit code is ignored and the process keeps running in this stub, unlike a Unity
        /// player, which ends; here a quit only sets PlayerLoop.QuitRequested and raises
        /// OnApplicationQuit and quitting.
        /// </summary>
        public static void Quit(int exitCode)
        {
            if (askingToQuit)
            {
                return;
            }
            if (wantsToQuit != null)
            {
                askingToQuit = true;
                try
                {
                    foreach (Func<bool> handler in wantsToQuit.GetInvocationList())
                    {
                        bool allowed = true;
                        try
                        {
                            allowed = handler();
                        }
                        catch (Exception e)
                        {
                            Debug.LogException(e);
                        }
                        if (!allowed)
                        {
                            return;
                        }
                    }
                }
                finally
                {
                    askingToQuit = false;
                }
            }
            if (PlayerLoop.QuitRequested)
            {
                return;
            }
            PlayerLoop.QuitRequested = true;
            PlayerLoop.Broadcast("OnApplicationQuit", null, false);
            if (quitting != null)
            {
                try
                {
                    quitting();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        // For the host and tests (not a Unity API): the window gains or loses focus; raises focusChanged,
        // OnApplicationFocus and, when not running in background, OnApplicationPause.
        public static void SetFocus(bool focus)
        {
            if (focusChanged != null)
            {
                focusChanged(focus);
            }
            PlayerLoop.Broadcast("OnApplicationFocus", focus, true);
            if (!runInBackground)
            {
                PlayerLoop.Broadcast("OnApplicationPause", !focus, true);
            }
        }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            LogCallback threaded = logMessageReceivedThreaded;
            if (threaded != null)
            {
                threaded(condition, stackTrace, type);
            }
            LogCallback handler = logMessageReceived;
            if (handler == null)
            {
                return;
            }
            if (FramePump.IsPumpThread)
            {
                CallLogHandler(handler, condition, stackTrace, type);
            }
            else
            {
                FramePump.Post(() => CallLogHandler(handler, condition, stackTrace, type));
            }
        }

        private static void CallLogHandler(LogCallback handler, string condition, string stackTrace, LogType type)
        {
            try
            {
                handler(condition, stackTrace, type);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("[Exception in logMessageReceived] " + e);
            }
        }
    }
}
