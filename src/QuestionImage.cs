/*
 * Uploads question images to cloud storage under a per-user folder and deletes them by URL,
 * reporting results through callbacks. Upload writes the texture as a JPEG to a uniquely named
 * temp file, uploads it to "Users/<userId>/Resource/", then deletes the temp file. Success passes
 * the URL, and failure passes a localization key. The callbacks are stored in fields, so each call
 * replaces those of the previous call on the same instance.
 */
using System;
using System.IO;
using Garmetor.Data;
using UnityEngine;
using UnityEngine.UI;

public class QuestionImage
{
    public Action<string> OnDelectSuccess;
    public Action<string> OnDelectError;

    public Action<string> OnSuccess;
    public Action<string> OnError;
    private string userId;

    public QuestionImage(string userId)
    {
        this.userId = userId;
    }

    /// <summary>
    /// 问题图片上传-完成回调Msg
    /// </summary>
    public void Upload(Texture2D questionImage, Action<string> _OnSuccess, Action<string> _OnError)
    {
        OnSuccess = _OnSuccess;
        OnError = _OnError;

        BuildImageFile(questionImage);
    }


    /// <summary>
    /// 问题图片删除
    /// </summary>
    /// <param name="_OnDelectSuccess"></param>
    public void Delect(string url, Action<string> _OnDelectSuccess, Action<string> _OnDelectError)
    {
        OnDelectSuccess = _OnDelectSuccess;
        OnDelectError = _OnDelectError;
        DeleteFileFromStorage(url);
    }
    #region

    private void BuildImageFile(Texture2D questionImage)
    {
        // Format "N" gives 32 hex digits without hyphens, which keeps temp names unique per
        // upload.
        string guid = Guid.NewGuid().ToString("N");
        FileInfo fileInfo = new FileInfo(Application.temporaryCachePath + "/Project/" + guid + "_quiz_snapshot.jpg");
        FileTools.WriteFile(questionImage.EncodeToJPG(), fileInfo.FullName);
        UploadFileToStorage(fileInfo);
    }

    /// <summary>
    /// 上传文件
    /// </summary>
    /// <param name="fileInfo">文件</param>
    private void UploadFileToStorage(FileInfo fileInfo)
    {
        // OnError receives the untranslated key "Msg/Networking/ErrorUploadResource", not the
        // translated text this error callback is given.
        UploadFile(fileInfo, SettingData.S3UserFolderType.Resource, (url) =>
        {
            OnSuccess(url);
        }, (error) =>
        {
            OnError("Msg/Networking/ErrorUploadResource");
        });
    }

    private void UploadFile(FileInfo fileInfo, SettingData.S3UserFolderType folderType, Action<string> successCallback, Action<string> errorCallback)
    {
        // Enum ToString gives the member name, so userId "u1" with Resource gives
        // "Users/u1/Resource/".
        string s3FolderPath = "Users/" + userId + "/" + folderType.ToString() + "/";;
        // An empty or null URL counts as failure. The temp file is deleted after either outcome,
        // and upload progress is ignored.
        CloudService.Instance.UploadFile(fileInfo.Directory.ToString(), s3FolderPath, fileInfo.Name, (url) =>
        {
            if (string.IsNullOrEmpty(url))
            {
                errorCallback(I2.Loc.LocalizationManager.GetTranslation("Msg/Networking/ErrorUploadResource"));
            }
            else
            {
                successCallback(url);
            }
            FileTools.DeleteFile(fileInfo.FullName);
        }, (persent) =>
        {
        });
    }

    private void DeleteFileFromStorage(string fileUrl)
    {
        // Only the exact reply "succeed" counts as success. Any other message reports the
        // delete-error key.
        CloudService.Instance.DeleteFile(fileUrl, (msg) =>
        {
            if (msg != "succeed")
            {
                OnDelectError("Msg/Networking/ErrorDeleteResource");
                return;
            }
            OnDelectSuccess("succeed");
        });
    }

    #endregion
}
