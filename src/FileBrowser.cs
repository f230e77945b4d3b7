using System;
using System.IO;
using Garmetor.Data;
using SFB;

/// <summary>
/// The program's file dialog: opens the system's file, folder and save panels (StandaloneFileBrowser)
/// with the filters, title and start folder given at construction, and answers through three
/// callbacks: Correct with the chosen paths, Cancel when nothing was chosen, Error when the panel
/// failed. Any callback may be null.
/// </summary>
public class FileBrowser
{
    public delegate void CorrectEvent(string[] paths);
    public delegate void ErrorEvent(string errorMsg);
    public delegate void CancelEvent();

    /// <summary>
    /// The file types a panel offers; an SFB filter list converts to it, and null means all files.
    /// </summary>
    public class FileTypes
    {
        public ExtensionFilter[] filters;

        public FileTypes(ExtensionFilter[] filters)
        {
            this.filters = filters;
        }

        public static implicit operator FileTypes(ExtensionFilter[] filters)
        {
            return filters == null ? null : new FileTypes(filters);
        }
    }

    private ExtensionFilter[] filters;
    private bool multiselect;
    private string title;
    private string directory;

    /// <summary>
    /// A browser for the program's own project files (SettingData.EXTENSION_MAKARFILE).
    /// </summary>
    public FileBrowser() : this(SettingData.EXTENSION_MAKARFILE, false)
    {
    }

    public FileBrowser(FileTypes fileTypes, bool multiselect, string title = "", string directory = "")
    {
        this.filters = fileTypes == null ? null : fileTypes.filters;
        this.multiselect = multiselect;
        this.title = title;
        this.directory = directory;
    }

    public void OpenFilePanel(CorrectEvent correct, ErrorEvent error, CancelEvent cancel)
    {
        Answer(() => StandaloneFileBrowser.OpenFilePanel(title, directory, filters, multiselect), correct, error, cancel);
    }

    public void OpenFolderPanel(CorrectEvent correct, ErrorEvent error, CancelEvent cancel)
    {
        Answer(() => StandaloneFileBrowser.OpenFolderPanel(title, directory, multiselect), correct, error, cancel);
    }

    /// <summary>
    /// Correct gets one path. When the browser has filters and the chosen name has none of their
    /// extensions, the first extension is added.
    /// </summary>
    public void SaveFilePanel(CorrectEvent correct, ErrorEvent error, CancelEvent cancel, string defaultName)
    {
        Answer(() =>
        {
            string path = StandaloneFileBrowser.SaveFilePanel(title, directory, defaultName, filters);
            if (string.IsNullOrEmpty(path))
            {
                return new string[0];
            }
            return new string[] { WithExtension(path) };
        }, correct, error, cancel);
    }

    private void Answer(Func<string[]> panel, CorrectEvent correct, ErrorEvent error, CancelEvent cancel)
    {
        string[] paths;
        try
        {
            paths = panel();
        }
        catch (Exception e)
        {
            error?.Invoke(e.Message);
            return;
        }

        if (paths == null || paths.Length == 0 || string.IsNullOrEmpty(paths[0]))
        {
            cancel?.Invoke();
            return;
        }
        correct?.Invoke(paths);
    }

    private string WithExtension(string path)
    {
        if (filters == null || filters.Length == 0 || filters[0].Extensions == null || filters[0].Extensions.Length == 0)
        {
            return path;
        }
        string extension = Path.GetExtension(path).TrimStart('.').ToLower();
        foreach (ExtensionFilter filter in filters)
        {
            foreach (string item in filter.Extensions)
            {
                if (item.ToLower() == extension || item == "*")
                {
                    return path;
                }
            }
        }
        return path + "." + filters[0].Extensions[0];
    }
}
