// Stand-in for StandaloneFileBrowser (SFB): ExtensionFilter and the open/save panels. The OS dialog is
// the host's: a panel answers with the paths a driver or test has set through AnswerNextPanelWith,
// and with nothing (cancel) otherwise.
using System;

namespace SFB
{
    public struct ExtensionFilter
    {
        public string Name;
        public string[] Extensions;

        public ExtensionFilter(string filterName, params string[] filterExtensions)
        {
            Name = filterName;
            Extensions = filterExtensions;
        }
    }

    public class StandaloneFileBrowser
    {
        static readonly object gate = new object();
        static string[] nextAnswer;

        /// <summary>
        /// Not part of SFB: the paths the next panel answers with, as if the user had picked them
        /// (a save panel takes the first). Used once; a panel with none set answers as cancelled.
        /// </summary>
        public static void AnswerNextPanelWith(params string[] paths)
        {
            lock (gate)
            {
                nextAnswer = paths;
            }
        }

        static string[] TakeAnswer()
        {
            lock (gate)
            {
                var answer = nextAnswer ?? new string[0];
                nextAnswer = null;
                return answer;
            }
        }

        /// <summary>The picked files; an empty array when cancelled.</summary>
        public static string[] OpenFilePanel(string title, string directory, ExtensionFilter[] extensions, bool multiselect)
        {
            var answer = TakeAnswer();
            return multiselect || answer.Length <= 1 ? answer : new[] { answer[0] };
        }

        /// <summary>The picked folders; an empty array when cancelled.</summary>
        public static string[] OpenFolderPanel(string title, string directory, bool multiselect)
        {
            var answer = TakeAnswer();
            return multiselect || answer.Length <= 1 ? answer : new[] { answer[0] };
        }

        /// <summary>The path to save to; an empty string when cancelled.</summary>
        public static string SaveFilePanel(string title, string directory, string defaultName, ExtensionFilter[] extensions)
        {
            var answer = TakeAnswer();
            return answer.Length == 0 ? string.Empty : answer[0];
        }

        public static void OpenFilePanelAsync(string title, string directory, ExtensionFilter[] extensions, bool multiselect, Action<string[]> cb)
        {
            cb.Invoke(OpenFilePanel(title, directory, extensions, multiselect));
        }

        public static void OpenFolderPanelAsync(string title, string directory, bool multiselect, Action<string[]> cb)
        {
            cb.Invoke(OpenFolderPanel(title, directory, multiselect));
        }

        public static void SaveFilePanelAsync(string title, string directory, string defaultName, ExtensionFilter[] extensions, Action<string> cb)
        {
            cb.Invoke(SaveFilePanel(title, directory, defaultName, extensions));
        }
    }
}
