/*
 * Keeps one cloud storage backend as a component on its own GameObject and forwards upload and
 * delete calls to it. Awake registers the first instance as the singleton. SetServiceType disposes
 * and destroys the current backend, adds and configures the new one from SettingData constants,
 * and then picks it up through GetComponent<ICloudService>(). SetUp or SetServiceType has to run
 * before any forwarding method, because those call straight through the cloudService field.
 */
using System.Threading.Tasks;
using UnityEngine;
using Amazon;

public class CloudService : MonoBehaviour
{
    public static CloudService Instance
    {
        get { return instance; }
    }
    
    public enum CloudServiceType
    {
        Fake,
        S3,
        OSS,
    }

    public CloudServiceType serverType = CloudServiceType.S3;

    private ICloudService cloudService;

    private static CloudService instance;

    private void Awake()
    {
        // A second CloudService destroys only its own component, leaving the GameObject and the
        // registered instance in place.
        if (instance != null)
        {
            Destroy(this);
            return;
        }

        instance = this;
    }

    public void SetUp()
    {
        SetServiceType(CloudServiceType.S3);
    }
    
    public void SetServiceType(CloudServiceType type)
    {
        // serverType starts as S3, so the first SetUp still goes through because cloudService is
        // null; later calls with the current type do nothing.
        if (type == Instance.serverType && cloudService != null)
        {
            return;
        }
        
        if (cloudService != null)
        {
            cloudService.Dispose();
            var oldComponent = cloudService as Component;
            // DestroyImmediate removes the old backend at once, so the GetComponent call below
            // cannot pick it up again.
            if (oldComponent != null) DestroyImmediate(oldComponent);
            cloudService = null;
        }

        if (type == CloudServiceType.S3)
        {
            serverType = type;
            
            gameObject.AddComponent<AmazonS3>();
            AmazonS3.Instance.identityPoolId = Garmetor.Data.SettingData.S3_IDENTITY_POOL_ID;
            AmazonS3.Instance.cognitoIdentityRegion = Garmetor.Data.SettingData.S3_COGNITO_IDENTITY_REGION;
            AmazonS3.Instance.region = Garmetor.Data.SettingData.S3_REGION;
            AmazonS3.Instance.bucketName = Garmetor.Data.SettingData.S3_BUCKET_NAME;
            AmazonS3.Instance.accessKeyID = Garmetor.Data.SettingData.ACCESS_KEY_ID;
            AmazonS3.Instance.secretAccessKey = Garmetor.Data.SettingData.SECRET_ACCESS_KEY;
        }
        else if (type == CloudServiceType.OSS)
        {
            serverType = type;
            
            gameObject.AddComponent<AlibabaOSS>();
            AlibabaOSS.Instance.endpoint = Garmetor.Data.SettingData.OSS_ENDPOINT;
            AlibabaOSS.Instance.access_key_id = Garmetor.Data.SettingData.OSS_ACCESS_KEY_ID;
            AlibabaOSS.Instance.access_key_secret = Garmetor.Data.SettingData.OSS_ACCESS_KEY_SECRET;
            AlibabaOSS.Instance.bucketName = Garmetor.Data.SettingData.OSS_BUCKET_NAME;
        }

        // Fake adds no component, so this may return null or a backend component that was already
        // on the GameObject.
        cloudService = GetComponent<ICloudService>();
    }

    public void UploadFile(string localFilePath, string serverFilePath, string fileName, System.Action<string> callback, System.Action<int> progressCallback)
    {
        // Throws NullReferenceException when no backend is set, for example before SetUp, or after
        // choosing Fake when no backend component is on the GameObject.
        cloudService.UploadFile(localFilePath, serverFilePath, fileName, callback, progressCallback);
    }

    public void DeleteFile(string fileUrl, System.Action<string> callback)
    {
        cloudService.DeleteFile(fileUrl, callback);
    }

    public async Task<string> UploadFileAsync(string localFilePath, string serverFilePath, string fileName)
    {
        return await cloudService.UploadFileAsync(localFilePath, serverFilePath, fileName);
    }
    
    public async Task<string> DeleteFileAsync(string fileUrl)
    {
        return await cloudService.DeleteFileAsync(fileUrl);
    }
}
