/*
 * Singleton Unity component that queues Amazon S3 uploads and deletes as AmazonS3Handler tasks
 * through AsyncTaskManager, and also offers awaitable variants that call a handler directly.
 * Region choices are kept as a local enum and converted to the SDK's RegionEndpoint when a client
 * or credentials object is built. One IAmazonS3 client is created lazily and shared by every
 * handler; it targets either the chosen region or a custom service URL from ValvovexServer.
 */
using System;
using Amazon;
using Amazon.Runtime;
using UnityEngine;
using System.Threading.Tasks;
using Amazon.CognitoIdentity;
using Amazon.S3;

public class AmazonS3 : AsyncTaskManager<AmazonS3Handler>, ICloudService
{
    /// <summary>
    /// Kept as a plain enum so the region can be stored in serialized public fields;
    /// RegionEnumToRegionEndpoint converts each member.
    /// </summary>
    public enum AmazonRegionEndpoint
    {
        SAEast1,
        APNortheast1,
        APNortheast2,
        APSouth1,
        APSoutheast1,
        APSoutheast2,
        USGovCloudWest1,
        CNNorth1,
        CNNorthWest1,
        CACentral1,
        USEast1,
        USEast2,
        USWest1,
        USWest2,
        EUWest1,
        EUWest2,
        EUWest3,
        EUCentral1,
    }

    public static AmazonS3 Instance { get; private set; }

    private IAmazonS3 _client;
    private AWSCredentials _credentials;

    /// <summary>
    /// Only read when building Credentials; region is the one used for the S3 client.
    /// </summary>
    public AmazonRegionEndpoint cognitoIdentityRegion = AmazonRegionEndpoint.APSoutheast1;
    public AmazonRegionEndpoint region = AmazonRegionEndpoint.APSoutheast1;
    public string identityPoolId = "";
    public string bucketName = "";
    /// <summary>
    /// Passed straight to the S3 client constructor in both the region branch and the custom-URL
    /// branch.
    /// </summary>
    public string accessKeyID = "";
    public string secretAccessKey = "";


    private AmazonS3() { }

    /// <summary>
    /// Called from the base Awake; keeps the first instance and destroys the GameObject of any
    /// duplicate.
    /// </summary>
    protected override void InitProps()
    {
        base.InitProps();
        if (Instance == null)
        {
            Instance = this;
        }
        else if (Instance != this)
        {
            Destroy(gameObject);
        }
    }


    public int UploadFile(string localFilePath, string serverFilePath, string fileName, Action<string> callback, Action<int> progressCallback)
    {
        // Captured before AddToTaskQueue increments taskIndex, so it matches the handler's SId and
        // can be passed to CancelUploadFileComment.
        int sid = taskIndex;
        AmazonS3Handler handler = GetHandler();
        handler.SetUploadConfig(
            sId: sid,
            bucketName: bucketName,
            region: RegionEnumToRegionEndpoint(region),
            localFilePath: localFilePath,
            serverFilePath: serverFilePath,
            fileName: fileName,
            client: Client,
            callback,
            progressCallback
            );
        handler.SetTimeout(taskTimeout);
        AddToTaskQueue(handler);

        return sid;
    }
    public int DeleteFile( string fullFilePath,  Action<string> callback)
    {
        int sid = taskIndex;
        AmazonS3Handler handler = GetHandler();
        handler.SetDeleteConfig(
            sId:sid,
            bucketName: bucketName,
            fullFilePath: fullFilePath,
            client: Client,
            callback);
        handler.SetTimeout(taskTimeout);
        AddToTaskQueue(handler);
        return sid;
    }

    /// <summary>
    /// Bypasses the task queue: the fresh handler is never added to the manager's lists, so it is
    /// not counted against the concurrency limit and has no id to cancel.
    /// </summary>
    public async Task<string> UploadFileAsync(string localFilePath, string serverFilePath, string fileName)
    {
        return await GetHandler().UpdateAsync(
            bucketName, 
            RegionEnumToRegionEndpoint(region),
            localFilePath, 
            serverFilePath, 
            fileName, 
            Client);
    }
    public async Task<string> DeleteFileAsync(string fullFilePath)
    {
        return await GetHandler().DeleteAsync(
            bucketName,
            fullFilePath,
            Client);
    }
    /// <summary>
    /// Just forwards to CancelTask, so any valid id works, including delete tasks.
    /// </summary>
    public void CancelUploadFileComment(int sid)
    {
        
        CancelTask(sid);
    }


    #region private funct

    /// <summary>
    /// Cognito credentials for identityPoolId, created once in cognitoIdentityRegion and then
    /// cached.
    /// </summary>
    private AWSCredentials Credentials
    {
        get
        {
            if (_credentials == null)
            {
                _credentials = new CognitoAWSCredentials(identityPoolId, RegionEnumToRegionEndpoint(cognitoIdentityRegion));
            }
            return _credentials;
        }
    }

    private IAmazonS3 Client
    {
        get
        {
            if (_client == null)
            {
                // A null ValvovexServer.Url selects the SDK endpoint for region; otherwise
                // requests go to that URL with path-style addressing, putting the bucket in the
                // path rather than the host name. The result is cached, so later field changes are
                // ignored.
                _client = ValvovexServer.Url == null ? new AmazonS3Client(accessKeyID, secretAccessKey, RegionEnumToRegionEndpoint(region))
                    : new AmazonS3Client(accessKeyID, secretAccessKey, new AmazonS3Config { ServiceURL = ValvovexServer.Url, ForcePathStyle = true });
            }
            return _client;
        }
    }

    /// <summary>
    /// Maps each enum member to the RegionEndpoint of the same name.
    /// </summary>
    private RegionEndpoint RegionEnumToRegionEndpoint(AmazonRegionEndpoint enumRegion)
    {
        switch (enumRegion)
        {
            case AmazonRegionEndpoint.SAEast1:
                return RegionEndpoint.SAEast1;

            case AmazonRegionEndpoint.APNortheast1:
                return RegionEndpoint.APNortheast1;

            case AmazonRegionEndpoint.APNortheast2:
                return RegionEndpoint.APNortheast2;

            case AmazonRegionEndpoint.APSouth1:
                return RegionEndpoint.APSouth1;

            case AmazonRegionEndpoint.APSoutheast1:
                return RegionEndpoint.APSoutheast1;

            case AmazonRegionEndpoint.APSoutheast2:
                return RegionEndpoint.APSoutheast2;

            case AmazonRegionEndpoint.USGovCloudWest1:
                return RegionEndpoint.USGovCloudWest1;

            case AmazonRegionEndpoint.CNNorth1:
                return RegionEndpoint.CNNorth1;

            case AmazonRegionEndpoint.CNNorthWest1:
                return RegionEndpoint.CNNorthWest1;

            case AmazonRegionEndpoint.CACentral1:
                return RegionEndpoint.CACentral1;

            case AmazonRegionEndpoint.USEast1:
                return RegionEndpoint.USEast1;

            case AmazonRegionEndpoint.USEast2:
                return RegionEndpoint.USEast2;

            case AmazonRegionEndpoint.USWest1:
                return RegionEndpoint.USWest1;

            case AmazonRegionEndpoint.USWest2:
                return RegionEndpoint.USWest2;

            case AmazonRegionEndpoint.EUWest1:
                return RegionEndpoint.EUWest1;

            case AmazonRegionEndpoint.EUWest2:
                return RegionEndpoint.EUWest2;

            case AmazonRegionEndpoint.EUWest3:
                return RegionEndpoint.EUWest3;

            case AmazonRegionEndpoint.EUCentral1:
                return RegionEndpoint.EUCentral1;

            // Reached only for values outside the enum, such as a cast integer, which fall back to
            // SAEast1.
            default:
                return RegionEndpoint.SAEast1;
        }
    }

    #endregion

    /// <summary>
    /// Destroys only this component; its GameObject stays.
    /// </summary>
    public void Dispose()
    {
        Destroy(this);
    }
}
