/*
 * Runs an external target-training program on an image file in a background thread and hands its
 * standard output and error text back on the Unity main thread. BuildTarget checks that both the
 * program and the image exist, reporting any failure at once through the callback; the program's
 * path comes from the first SettingData record. Otherwise ProcessStart runs the program and queues
 * the callback through UnityMainThreadDispatcher.
 */
using System;
using System.Text;
using System.Threading;
using System.Diagnostics;
using Garmetor.Data;


public class TargetTrainer
{
    public delegate void CommandCallbackEvent(string msg, string error);
    public event CommandCallbackEvent OnCommandCallback;
    private Process process;
    private Thread thread;

    public void BuildTarget(string targetImagePath, CommandCallbackEvent callback)
    {
        // Plain assignment replaces every earlier subscriber, and the field is only read when the
        // queued action runs. A second call before the first finishes therefore sends both results
        // to the newest callback.
        OnCommandCallback = callback;

        // Expects at least one settings record, with a SettingData as its first entry.
        SettingData setting = DataStorage.Instance.SettingData.GetAllData()[0] as SettingData;
        if (!FileTools.IsFileExist(setting.Target_trainer_path))
        {
            string errorMsg = "TargetTrainer not exist, path: " + setting.Target_trainer_path;
            if (callback != null) callback("", errorMsg);
        }
        else
        {
            if (!FileTools.IsFileExist(targetImagePath))
            {
                string errorMsg = "Target image not exist, path: " + targetImagePath;
                if (callback != null) callback("", errorMsg);
            }
            else
            {
                thread = new Thread(() => { ProcessStart(targetImagePath, setting.Target_trainer_path); });
                // A background thread does not keep the application alive while the program runs.
                thread.IsBackground = true;
                thread.Start();
            }
        }
    }

    private void ProcessStart(string targetImagePath, string softwarePath)
    {
        ProcessStartInfo psi = new ProcessStartInfo();
        psi.CreateNoWindow = true;
        psi.WindowStyle = ProcessWindowStyle.Hidden;
        psi.UseShellExecute = false;
        psi.RedirectStandardInput = true;
        psi.RedirectStandardOutput = true;
        psi.RedirectStandardError = true;
        psi.FileName = softwarePath;
        psi.WorkingDirectory = System.IO.Path.GetDirectoryName(softwarePath);
        psi.StandardOutputEncoding = Encoding.UTF8;
        psi.StandardErrorEncoding = Encoding.UTF8;

        // The whole path is wrapped in quotes, with inner quotes escaped, so a path with spaces
        // stays one argument; null becomes an empty quoted argument.
        psi.Arguments = "\"" + (targetImagePath ?? "").Replace("\"", "\\\"") + "\"";

        string outputMsg = "";
        string outputErrorMsg = "";
        process = new Process();
        try
        {
            process.StartInfo = psi;
            process.Start();
            // Standard error is drained asynchronously while standard output is read to the end,
            // so neither pipe can fill and stall the program; Result then waits for the error
            // text.
            var errorReadTask = process.StandardError.ReadToEndAsync();
            outputMsg = process.StandardOutput.ReadToEnd();
            outputErrorMsg = errorReadTask.Result;
        }
        catch (Exception e)
        {
            // A start failure is reported as error text, with the output left empty.
            outputErrorMsg = e.Message;
        }
        finally
        {
            process.Close();
        }

        // The callback is queued to the dispatcher so it runs on the Unity main thread instead of
        // this worker thread.
        UnityMainThreadDispatcher.Instance().Enqueue(() =>
        {
            if (OnCommandCallback != null)
            {
                OnCommandCallback(outputMsg, outputErrorMsg);
            }
        });
    }
}
