/*
 * Converts an FBX file to a binary glTF (.glb) by running a bundled FBX2glTF shell script through
 * /bin/bash, blocking until it exits, and reports the outcome through one callback call. On
 * success the .glb is renamed to a random name inside OutputPath and the callback receives that
 * path plus the original base name. On a converter failure or a non-FBX input, the callback
 * receives empty paths and an error text. The uuid is handed to the callback unchanged.
 */
using UnityEngine;
using System;
using System.Diagnostics;
using System.IO;

public class FbxToGltf
{
    public delegate void OnFbxToGltfCallBack(string OutputFilePatch, string OutputFileName, string Error, string uuid = "");

    public static void FbxToGltfSetUp(string StreamingAssetsPath, string InputFilePath, string OutputPath, OnFbxToGltfCallBack Callback, string uuid = "")
    {
        if (TypeCheck.IsFBX(InputFilePath))
        {
            string FileName = Path.GetFileNameWithoutExtension(InputFilePath);
            string FileDirectory = Path.GetDirectoryName(InputFilePath);

            string Arguments = null;
            string EnginePath = null;

            Process p = new Process();

            EnginePath = $"\"{StreamingAssetsPath}{Path.DirectorySeparatorChar.ToString()}FBX2glTF-Mac{Path.DirectorySeparatorChar.ToString()}FBX2glTF-Mac.sh\"";
            Arguments = $"{EnginePath} --binary --input {QuoteArgument(InputFilePath)} --output {QuoteArgument(OutputPath + Path.DirectorySeparatorChar.ToString() + FileName)}";

            p.StartInfo.FileName = "/bin/bash";
            p.StartInfo.Arguments = Arguments;
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.RedirectStandardInput = true;
            p.StartInfo.RedirectStandardOutput = true;
            p.StartInfo.RedirectStandardError = true;
            p.StartInfo.CreateNoWindow = true;
            p.Start();
            // stderr is read asynchronously while stdout is read to the end, so neither redirected
            // pipe can fill up and stall the child process.
            var errorRead = p.StandardError.ReadToEndAsync();
            p.StandardOutput.ReadToEnd();
            errorRead.Wait();
            p.WaitForExit();
            int exitCode = p.ExitCode;
            p.Close();

            // A .fbm folder next to the input is removed whatever the exit code.
            if (Directory.Exists($"{FileDirectory}{Path.DirectorySeparatorChar.ToString()}{FileName}.fbm"))
            {
                Directory.Delete($"{FileDirectory}{Path.DirectorySeparatorChar.ToString()}{FileName}.fbm", true);
            }

            if (exitCode == 0)
            {

                //Mask Guid file name
                string MaskFileName = Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N");
                string GltfOutputPatch = OutputPath + Path.DirectorySeparatorChar.ToString() + MaskFileName + ".glb";
                string GltfOutputName = FileName;
                // Expects the converter to have written OutputPath/FileName.glb; File.Move throws
                // if it is absent or the target exists.
                File.Move(OutputPath + Path.DirectorySeparatorChar.ToString() + FileName + ".glb", GltfOutputPatch);

                Callback(GltfOutputPatch, GltfOutputName, "", uuid);
            }
            else
            {
                Callback("", "", "Fail !", uuid);
            }
        }
        else
        {
            Callback("", "", "File is not fbx type or file does not exist !", uuid);
        }
    }

    static string QuoteArgument(string value)
    {
        // Wraps in double quotes and escapes backslashes and quotes for bash, so a b\c becomes "a
        // b\\c".
        return "\"" + value.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
    }
}
