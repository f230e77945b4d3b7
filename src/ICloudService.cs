/*
 * File upload and delete in two styles: callback methods that return an int, and Task-based
 * methods returning a string.
 */
using System;
using Garmetor;
using System.Threading.Tasks;

public interface ICloudService
{
    int UploadFile(string localFilePath, string serverFilePath, string fileName, Action<string> callback, Action<int> progressCallback);
    int DeleteFile(string fileUrl, Action<string> callback);
    Task<string> UploadFileAsync(string localFilePath, string serverFilePath, string fileName);
    Task<string> DeleteFileAsync(string fileUrl);
    void Dispose();
}
