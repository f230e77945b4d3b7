using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;

/// <summary>
/// File and folder helpers, and the folders where the program keeps its working files. The
/// working folders are made on first use.
/// </summary>
public static class FileTools
{
    public static async Task<byte[]> ReadFile(string path)
    {
        return await File.ReadAllBytesAsync(path);
    }

    /// <summary>
    /// Writes the bytes, replacing any file at the path; the folder must exist. False (and the
    /// reason logged) when the file could not be written.
    /// </summary>
    public static bool WriteFile(byte[] data, string path)
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, data);
            return true;
        }
        catch (Exception e)
        {
            Debug.LogError("FileTools.WriteFile " + path + ": " + e.Message);
            return false;
        }
    }

    public static string ReadTextFile(string path)
    {
        return File.ReadAllText(path, Encoding.UTF8);
    }

    public static string ReadTextFile(string path, Encoding encoding)
    {
        return File.ReadAllText(path, encoding);
    }

    public static void WriteTextFile(string content, Encoding encoding, string path)
    {
        File.WriteAllText(path, content, encoding);
    }

    public static bool IsFileExist(string path)
    {
        return File.Exists(path);
    }

    public static bool IsDirectoryExist(string path)
    {
        return Directory.Exists(path);
    }

    public static void CreateDirectory(string path)
    {
        Directory.CreateDirectory(path);
    }

    /// <summary>
    /// Nothing happens when there is no file at the path.
    /// </summary>
    public static void DeleteFile(string path)
    {
        File.Delete(path);
    }

    /// <summary>
    /// True while another stream holds the file open; false for a free or missing file.
    /// </summary>
    public static bool IsFileUsing(string path)
    {
        if (!File.Exists(path))
        {
            return false;
        }
        try
        {
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
            }
            return false;
        }
        catch (IOException)
        {
            return true;
        }
    }

    /// <summary>
    /// The last part of a URL's path, unescaped and without the query: for
    /// "https://host/Users/u1/Resource/a%20b.png?x=1" it is "a b.png".
    /// </summary>
    public static string GetFileNameFromURL(this string url)
    {
        Uri uri;
        if (Uri.TryCreate(url, UriKind.Absolute, out uri))
        {
            return Path.GetFileName(uri.LocalPath);
        }
        string path = url.Split('?')[0];
        return Uri.UnescapeDataString(path.Substring(path.LastIndexOf('/') + 1));
    }

    /// <summary>
    /// Writes the texture as a PNG named by a new GUID and the suffix (e.g. "_headPic.png") in the
    /// folder, and returns the file.
    /// </summary>
    public static FileInfo CreatePNGFromTex(Texture2D tex, string suffix, string directory)
    {
        string path = Path.Combine(directory, Guid.NewGuid().ToString("N") + suffix);
        WriteFile(tex.EncodeToPNG(), path);
        return new FileInfo(path);
    }

    /// <summary>
    /// Where files are prepared before they are uploaded.
    /// </summary>
    public static string GetGeneralUploadDirectory()
    {
        return GetWorkingDirectory("Upload");
    }

    /// <summary>
    /// Where models are converted and their snapshots made.
    /// </summary>
    public static string GetGeneralModelDirectory()
    {
        return GetWorkingDirectory("Model");
    }

    /// <summary>
    /// Where generated files (scene logic XML, ...) are kept until uploaded.
    /// </summary>
    public static string GetCacheFilesLocation()
    {
        return GetWorkingDirectory("Cache");
    }

    /// <summary>
    /// Ends with the separator, as the uploads join it to the file name (localFilePath + fileName).
    /// </summary>
    private static string GetWorkingDirectory(string name)
    {
        string path = Path.Combine(Application.temporaryCachePath, name) + Path.DirectorySeparatorChar;
        Directory.CreateDirectory(path);
        return path;
    }
}
