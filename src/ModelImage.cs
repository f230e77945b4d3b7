/*
 * Turns a model file into a glb or glTF file plus a PNG snapshot, and reports all three files
 * through one callback. Run subscribes the callback and starts TakModelGLTF, which copies the
 * source under a random name and converts it by extension: .glb is simply copied again, .stl goes
 * through StlToGltf and .fbx through FbxToGltf on a background thread. Each branch ends by setting
 * isGltfDown, which WaitForTransferDown polls once a second. Once it is set, the result is loaded
 * with GLTFComponent, photographed by ObjectImageCamera, written to the temporary cache and handed
 * to OnCallback. DeleteCopyFile removes the copied source, the converted file and the snapshot
 * afterwards.
 */
using System.IO;
using System.Threading.Tasks;
using UnityEngine;
using System.Threading;
using System;

public class ModelImage
{
    string modelPath;
    FileInfo gltfFileInfo;
    FileInfo fbxFileInfo;
    string gltfFileName;
    string inputFilePatch; // 接收glb/fbx的源檔路徑
    string outputFilePatch; // 轉檔輸出後的路徑
    string snapshotFilePatch;
    string errorMsg;
    bool isGltfDown;

    public ModelImage(string modelPath)
    {
        this.modelPath = modelPath;
    }

    public void Run(CallbackEvent callback)
    {
        this.OnCallback += callback;
        TakModelGLTF(modelPath);
    }

    // 透過FDG轉gltf
    public void TakModelGLTF(string path)
    {
        // 取得需要操作的資料夾
        string folderPath = FileTools.GetGeneralModelDirectory();

        // 複製用來轉檔的原檔，避免取得的源不完整所造成後續狀況
        string uid = Guid.NewGuid().ToString("N");
        inputFilePatch = Path.Combine(folderPath, uid + Path.GetExtension(path));
        // Working on a copy named by a fresh GUID keeps the converters off the caller's file; the
        // same uid is passed on to the FBX converter.
        File.Copy(path, inputFilePatch);

        string extesion = GetFileExtension(path).ToLower();
        if (extesion == ".glb")
        {
            // A glb needs no conversion, so a second copy under a longer random name serves as the
            // output, and the wait ends on its first check.
            string copyFilePatch = folderPath + Path.DirectorySeparatorChar + Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N") + ".glb";
            File.Copy(inputFilePatch, copyFilePatch);
            outputFilePatch = copyFilePatch;
            isGltfDown = true;
        }
        else if (extesion == ".stl")
        {
            StlToGltf.StlToGltfSetUp(inputFilePatch, folderPath, (string outputFilePath, string error) =>
            {
                errorMsg = error;
                outputFilePatch = outputFilePath;
                isGltfDown = true;
            });
        }
        else if (extesion == ".fbx")
        {
            // The FBX converter reports from this background thread, so errorMsg, outputFilePatch
            // and isGltfDown are the only link back to the polling loop.
            Thread t = new Thread(() =>
            {
                FbxToGltf.FbxToGltfSetUp(Application.streamingAssetsPath, inputFilePatch, folderPath, (string OutputFilePatch, string OutputFileName, string Error, string Uuid) =>
                {
                    errorMsg = Error;
                    outputFilePatch = OutputFilePatch;
                    isGltfDown = true;
                }, uid);
            });
            t.IsBackground = true;
            t.Start();
        }
        WaitForTransferDown();
    }

    public string GetFileExtension(string ex)
    {
        return Path.GetExtension(ex);
    }

    /// <summary>
    /// Polls by awaiting a one-second delay and calling itself again. A non-empty errorMsg reports
    /// failure with all three files null; otherwise the flag and error are reset after result
    /// handling has started.
    /// </summary>
    private async void WaitForTransferDown()
    {
        if (!isGltfDown)
        {
            await Task.Delay(1000);
            WaitForTransferDown();
        }
        else
        {
            if (!string.IsNullOrEmpty(errorMsg))
            {
                OnCallback(null, null, null, errorMsg);
            }
            else
            {
                TakeResult();
                errorMsg = null;
                isGltfDown = false;
            }
        }
    }

    void TakeResult()
    {
        gltfFileInfo = new FileInfo(outputFilePatch);
        fbxFileInfo = new FileInfo(inputFilePatch);
        var get = gltfFileInfo.Name.Split('.');
        // Takes the text before the first dot, so "ab12.glb" gives "ab12"; the snapshot is then
        // written as "ab12_snapshot.png".
        gltfFileName = get[0];
        TakeModelObj(outputFilePatch);
    }

    // 取得模型大頭貼
    private async void TakeModelObj(string path)
    {
        await GLTFComponent.LoadGLTF(path, path, true, false, (GameObject callbackObj, string errorMsg) =>
        {
            if (string.IsNullOrEmpty(errorMsg) && callbackObj != null)
            {
                TakeSnapshot(callbackObj);
            }
            else
            {
                OnCallback(null, null, null , "Resource/FailedReadModel");
            }
        });
    }

    // 拍照
    public void TakeSnapshot(GameObject obj)
    {
        // The snapshot camera is found by GameObject name, so the scene must contain an object
        // called ObjectImageCamera.
        Texture snapshotTex = GameObject.Find("ObjectImageCamera").GetComponent<Engine.ObjectImageSnapshot>().TakeObjectSnapshot(obj);
        if (snapshotTex != null)
        {
            ImageFactory.FitSizeTo(snapshotTex as Texture2D, CurrentSettingData.resource_snapshot_size_value);

            Texture2D restore = snapshotTex as Texture2D;
            byte[] imageBytes = (snapshotTex as Texture2D).EncodeToPNG();

            FileInfo fileInfo = new FileInfo(Application.temporaryCachePath + "/Model/" + gltfFileName + "_snapshot.png");
            FileTools.WriteFile(imageBytes, fileInfo.FullName);
            // The snapshot texture and the loaded model are destroyed before the callback fires,
            // so callers receive only files.
            GameObject.DestroyImmediate(restore);
            // 抓模型圖寫入完成後，刪除模型
            GameObject.Destroy(obj);
            snapshotFilePatch = fileInfo.FullName;
            OnCallback?.Invoke(gltfFileInfo, fbxFileInfo, fileInfo, null);
        }
        else
        {
            OnCallback?.Invoke(null, null, null , "Resource/FailedTakeSnapshotForModel");
        }
    }

    // 刪除複製的原檔
    public void DeleteCopyFile()
    {
        // Removes the working copy, the converted output and the snapshot together, using the
        // paths stored by the last run.
        File.Delete(inputFilePatch);
        File.Delete(outputFilePatch);
        File.Delete(snapshotFilePatch);
    }

    public delegate void CallbackEvent(FileInfo resFileInfo, FileInfo originResFileInfo, FileInfo snapshotFileInfo, string error);
    public event CallbackEvent OnCallback;

    private Garmetor.Data.SettingData CurrentSettingData
    {
        get
        {
            return DataStorage.Instance.SettingData.GetAllData()[0] as Garmetor.Data.SettingData;
        }
    }
}
