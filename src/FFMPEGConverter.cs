/*
 * Converts media and image files by running helper shell scripts from a FFMPEG-Mac folder under
 * the given StreamingAssets path through /bin/bash. Each public method builds one command line of
 * ffmpeg-style options with a fresh GUID output name. Every method then follows the same steps:
 * quote and escape the paths, start the process, and block on its whole standard-error stream. The
 * outcome is decided by searching that text and finally by checking whether the output file
 * exists. Results go to an Action<bool, string> callback, except in WAVEncoderAsync, which returns
 * a path or a string starting with "Error - ".
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Threading.Tasks;

public class FFMPEGConverter
{
    /// <summary>
    /// Prefixes every backslash and double quote with a backslash so a path can sit inside the
    /// double quotes that wrap it in the argument string; for example a"b becomes a\"b. Null or
    /// empty input is returned unchanged.
    /// </summary>
    private static string EscapeArgument(string value)
    {
        if (string.IsNullOrEmpty(value)) return value;
        return value.Replace("\\", "\\\\").Replace("\"", "\\\"");
    }

    /// <summary>
    /// OutputFileDir must already end in a directory separator, because the GUID file name is
    /// appended to it directly, both in the command and in the existence check.
    /// </summary>
    public static void Mp4Encoder(string StreamingAssetsPath, string InputFilePath, string OutputFileDir, Action<bool, string> Callback)
    {
        // The "N" format gives 32 hex digits with no dashes, so each call writes a new file rather
        // than reusing an earlier name.
        string OutputFileName = System.Guid.NewGuid().ToString("N") + ".mp4";
        string CMDFilePath = "\"" + EscapeArgument(StreamingAssetsPath) + Path.DirectorySeparatorChar + "FFMPEG-Mac" + Path.DirectorySeparatorChar + "FFMPEG-Mac.sh\"";
        // bash runs the quoted script and passes everything after it as the script's arguments:
        // the input, MP4 output with H.264 video at the slow preset and main profile, AAC audio,
        // then the quoted output path.
        string CmdArgument = CMDFilePath + " -i \"" + EscapeArgument(InputFilePath) + "\" -f mp4 -vcodec libx264 -preset slow -profile:v main -acodec aac -strict -2 \"" + EscapeArgument(OutputFileDir) + OutputFileName + "\" -hide_banner";

        Process p = new Process();
        p.StartInfo.FileName = "/bin/bash";
        p.StartInfo.Arguments = CmdArgument;
        // UseShellExecute must be false for the standard streams to be redirected.
        p.StartInfo.UseShellExecute = false;
        p.StartInfo.RedirectStandardInput = true;
        p.StartInfo.RedirectStandardOutput = true;
        p.StartInfo.RedirectStandardError = true;
        p.StartInfo.CreateNoWindow = true;
        p.Start();
        // ReadToEnd returns only once the process closes its error stream, so this call blocks
        // until the conversion ends; this text is the only process output the outcome is judged
        // from.
        string result = p.StandardError.ReadToEnd();

        // With a null callback the conversion still runs, but no outcome is reported.
        if (Callback != null)
        {
            // The text checks run before the file check, so a matching failure phrase wins even if
            // an output file was produced.
            if (result.Contains("Conversion failed!"))
            {
                //轉檔失敗
                Callback(false, "Conversion Fail!");
                return;
            }
            if (result.Contains("No such file or directory"))
            {
                //查無輸入檔
                Callback(false, "Convertor can't not find file or directory");
                return;
            }

            // Without a matching phrase, success depends only on the output file existing;
            // otherwise the raw stderr text is passed back as the message.
            if (FileTools.IsFileExist(OutputFileDir + OutputFileName))
            {
                //轉檔成功
                Callback(true, OutputFileDir + OutputFileName);
            }
            else
            {
                Callback(false, result);
            }
        }
    }

    public static void Mp3Encoder(string StreamingAssetsPath, string InputFilePath, string OutputFileDir, Action<bool, string> Callback)
    {
        string OutputFileName = System.Guid.NewGuid().ToString("N") + ".mp3";
        string CMDFilePath = "\"" + EscapeArgument(StreamingAssetsPath) + Path.DirectorySeparatorChar + "FFMPEG-Mac" + Path.DirectorySeparatorChar + "FFMPEG-Mac2mp3.sh\"";

        // -vn drops any video stream, -ac 2 and -ar 44100 request stereo at 44100 Hz, and -f mp3
        // sets the output format.
        string CmdArgument = CMDFilePath + " -i \"" + EscapeArgument(InputFilePath) + "\" -vn -ac 2 -ar 44100 -f mp3 \"" + EscapeArgument(OutputFileDir) + OutputFileName + "\"";

        Process p = new Process();
        p.StartInfo.FileName = "/bin/bash";
        p.StartInfo.Arguments = CmdArgument;
        p.StartInfo.UseShellExecute = false;
        p.StartInfo.RedirectStandardInput = true;
        p.StartInfo.RedirectStandardOutput = true;
        p.StartInfo.RedirectStandardError = true;
        p.StartInfo.CreateNoWindow = true;
        p.Start();
        string result = p.StandardError.ReadToEnd();

        if (Callback != null)
        {
            // Same order of checks as in Mp4Encoder: the two stderr phrases first, then the file's
            // existence.
            if (result.Contains("Conversion failed!"))
            {
                //轉檔失敗
                Callback(false, "Conversion Fail!");
                return;
            }
            if (result.Contains("No such file or directory"))
            {
                //查無輸入檔
                Callback(false, "Convertor can't not find file or directory");
                return;
            }

            if (FileTools.IsFileExist(OutputFileDir + OutputFileName))
            {
                //轉檔成功
                Callback(true, OutputFileDir + OutputFileName);
            }
            else
            {
                Callback(false, result);
            }

        }
    }

    /// <summary>
    /// Runs the same conversion as WAVEncoder, but the result is the return value: the full output
    /// path on success, otherwise a string starting with "Error - ". Callers tell the cases apart
    /// by that prefix.
    /// </summary>
    public static async Task<string> WAVEncoderAsync(string StreamingAssetsPath, string InputFilePath, string OutputFileDir)
    {
        string OutputFileName = System.Guid.NewGuid().ToString("N") + ".wav";
        string CMDFilePath = "\"" + EscapeArgument(StreamingAssetsPath) + Path.DirectorySeparatorChar + "FFMPEG-Mac" + Path.DirectorySeparatorChar + "FFMPEG-Mac2wav.sh\"";

        string CmdArgument = CMDFilePath + " -i \"" + EscapeArgument(InputFilePath) + "\" -f wav \"" + EscapeArgument(OutputFileDir) + OutputFileName + "\"";

        Process p = new Process();
        p.StartInfo.FileName = "/bin/bash";
        p.StartInfo.Arguments = CmdArgument;
        p.StartInfo.UseShellExecute = false;
        p.StartInfo.RedirectStandardInput = true;
        p.StartInfo.RedirectStandardOutput = true;
        p.StartInfo.RedirectStandardError = true;
        p.StartInfo.CreateNoWindow = true;
        // Only the Start call runs on the thread pool; the ReadToEnd below still blocks whichever
        // thread the method continues on.
        await Task.Run(() => { return p.Start(); });
        string result = p.StandardError.ReadToEnd();

        if (result.Contains("Conversion failed!"))
        {
            //轉檔失敗
            return "Error - Conversion Fail!";
        }
        if (result.Contains("No such file or directory"))
        {
            //查無輸入檔
            return "Error - Convertor can't not find file or directory";
        }

        if (FileTools.IsFileExist(OutputFileDir + OutputFileName))
        {
            //轉檔成功
            return OutputFileDir + OutputFileName;
        }
        else
        {
            // When no output file exists, unrecognised stderr text is returned after the prefix.
            return "Error - " + result;
        }
    }

    /// <summary>
    /// Callback form of WAVEncoderAsync, with the same command and the same order of checks, run
    /// entirely on the calling thread.
    /// </summary>
    public static void WAVEncoder(string StreamingAssetsPath, string InputFilePath, string OutputFileDir, Action<bool, string> Callback)
    {
        string OutputFileName = System.Guid.NewGuid().ToString("N") + ".wav";
        string CMDFilePath = "\"" + EscapeArgument(StreamingAssetsPath) + Path.DirectorySeparatorChar + "FFMPEG-Mac" + Path.DirectorySeparatorChar + "FFMPEG-Mac2wav.sh\"";

        string CmdArgument = CMDFilePath + " -i \"" + EscapeArgument(InputFilePath) + "\" -f wav \"" + EscapeArgument(OutputFileDir) + OutputFileName + "\"";

        Process p = new Process();
        p.StartInfo.FileName = "/bin/bash";
        p.StartInfo.Arguments = CmdArgument;
        p.StartInfo.UseShellExecute = false;
        p.StartInfo.RedirectStandardInput = true;
        p.StartInfo.RedirectStandardOutput = true;
        p.StartInfo.RedirectStandardError = true;
        p.StartInfo.CreateNoWindow = true;
        p.Start();
        string result = p.StandardError.ReadToEnd();

        if (Callback != null)
        {
            if (result.Contains("Conversion failed!"))
            {
                //轉檔失敗
                Callback(false, "Conversion Fail!");
                return;
            }
            if (result.Contains("No such file or directory"))
            {
                //查無輸入檔
                Callback(false, "Convertor can't not find file or directory");
                return;
            }

            if (FileTools.IsFileExist(OutputFileDir + OutputFileName))
            {
                //轉檔成功
                Callback(true, OutputFileDir + OutputFileName);
            }
            else
            {
                Callback(false, result);
            }

        }
    }

    /// <summary>
    /// imageSize needs at least two elements, width then height; fewer throws
    /// IndexOutOfRangeException before any process starts.
    /// </summary>
    public static void JPGResizer(string StreamingAssetsPath, string InputFilePath, string OutputFileDir, int[] imageSize, Action<bool, string> Callback)
    {
        // The width is part of the name, so a 640 by 480 request yields "<32 hex digits>_640.jpg".
        string OutputFileName = System.Guid.NewGuid().ToString("N") + "_"+ imageSize[0] + ".jpg";
        string CMDFilePath = "\"" + EscapeArgument(StreamingAssetsPath) + Path.DirectorySeparatorChar + "FFMPEG-Mac" + Path.DirectorySeparatorChar + "FFMPEG-MacJPGResizer.sh\"";

        // -q:v 1 asks for the highest JPEG quality on ffmpeg's scale and -s sets the exact output
        // size, "640x480" for the example above. Keeping the aspect ratio is up to the numbers the
        // caller passes.
        string CmdArgument = CMDFilePath + " -i \"" + EscapeArgument(InputFilePath) + "\" -q:v 1 -s " + imageSize[0] + "x" + imageSize[1] + " \"" + EscapeArgument(OutputFileDir) + OutputFileName + "\"";

        Process p = new Process();
        p.StartInfo.FileName = "/bin/bash";
        p.StartInfo.Arguments = CmdArgument;
        p.StartInfo.UseShellExecute = false;
        p.StartInfo.RedirectStandardInput = true;
        p.StartInfo.RedirectStandardOutput = true;
        p.StartInfo.RedirectStandardError = true;
        p.StartInfo.CreateNoWindow = true;
        p.Start();
        string result = p.StandardError.ReadToEnd();

        if (Callback != null)
        {
            if (result.Contains("Conversion failed!"))
            {
                //轉檔失敗
                Callback(false, "Conversion Fail!");
                return;
            }
            if (result.Contains("No such file or directory"))
            {
                //查無輸入檔
                Callback(false, "Convertor can't not find file or directory");
                return;
            }

            // Unlike the other methods, success reports only the file name, not the directory plus
            // name, so callers must join it with OutputFileDir themselves.
            if (FileTools.IsFileExist(OutputFileDir + OutputFileName))
            {
                //轉檔成功
                Callback(true, OutputFileName);
            }
            else
            {
                Callback(false, result);
            }

        }
    }
}
