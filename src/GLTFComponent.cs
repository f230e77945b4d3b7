/*
 * Loads glTF files through UnityGLTF's GLTFSceneImporter and reports the resulting scene object or
 * an error to the caller's callback. The public Load looks up or creates a GameObjectCacheData for
 * the res_id. The private Load builds and runs an importer. WaitGLTFSceneImporter then names the
 * result, disposes the importer and calls back. A single static ImportOptions, created in Awake,
 * serves every load; its ExternalDataLoader is set per load and cleared afterward.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;
using UnityGLTF;
using UnityGLTF.Loader;
using System.Collections.Generic;
using Debug = UnityEngine.Debug;

public class GLTFComponent : MonoBehaviour
{

    public static Dictionary<string, GameObjectCacheData> gameObjectDictionary = new Dictionary<string, GameObjectCacheData>();

    public delegate void OnGLTFCallBack(GameObject GltfObject, string Error);

    /// <summary>
    /// The Instance setter discards its value; instance is assigned only in Awake.
    /// </summary>
    static GLTFComponent instance = null;
    public static GLTFComponent Instance
    {
        get
        {
            return instance;
        }
        set
        {

        }
    }

    /// <summary>
    /// Static, so one retry count is shared by all loads.
    /// </summary>
    static int numRetries = 0;
    static ImportOptions importOptions;

    public Action<string, long> animationMemonry;
    public GLTFAnimationMemoryCatcher gLTFAnimationMemoryCatcher;

    void Awake()
    {
        // A second component finds Instance already set and destroys itself, so only the first one
        // gets a GLTFAnimationMemoryCatcher.
        if (Instance != null)
        {
            Destroy(this);
        }
        else
        {
            instance = this;

            gLTFAnimationMemoryCatcher = new GLTFAnimationMemoryCatcher();
        }

        if (importOptions == null)
        {
            importOptions = new ImportOptions { AsyncCoroutineHelper = gameObject.AddComponent<AsyncCoroutineHelper>(), ExternalDataLoader = null };
        }
    }

    /// <summary>
    /// Loads a glTF binary file (.glb)
    /// </summary>
    /// <param name="GLTFUri">The URI to load from.May reference a local file or a web address to download</param>
    public static async Task LoadGLTF(string res_id, string GLTFUri, bool recenter, bool texCompress, OnGLTFCallBack GLTFCallBack, string CustomShaderName = null, bool IsMultithreaded = false, int TimeOutSecond = 60 ,int RetryCount = 10)
    {
        await Load(res_id, GLTFUri, recenter, texCompress, GLTFCallBack, CustomShaderName, IsMultithreaded, TimeOutSecond, RetryCount);
    }
    /// <summary>
    /// Task version of Load
    /// </summary>
    public static async Task Load(string res_id, string GLTFUri, bool recenter, bool texCompress, OnGLTFCallBack GLTFCallBack, string CustomShaderName = null, bool IsMultithreaded = false, int TimeOutSecond = 60 ,int RetryCount = 10)
    {
        try
        {
            GameObjectCacheData cacheData = new GameObjectCacheData();
            // An existing entry is reused and its refCount raised. Otherwise the new object starts
            // at refCount 1 and is stored only in the callback below, once the import ends,
            // whether it succeeded or failed.
            if (gameObjectDictionary.ContainsKey(res_id))
            {
                cacheData = gameObjectDictionary[res_id];
                cacheData.refCount++;
            }
            
            await WaitGLTFSceneImporter(
                res_id,
                Load(res_id, GLTFUri, cacheData, recenter, texCompress, IsMultithreaded, CustomShaderName),
                GLTFUri,
                TimeOutSecond,
                (gltfObject, error) => {
                    if (!gameObjectDictionary.ContainsKey(res_id))
                    {
                        cacheData.resourceIndex = res_id;
                        gameObjectDictionary.Add(res_id, cacheData);
                    }
                    GLTFCallBack.Invoke(gltfObject, error);
                });
        }
        catch (HttpRequestException)
        {
            // With RetryCount 10, a failure seen while numRetries is 0 through 9 waits
            // TimeOutSecond seconds (60 gives 60000 ms) and retries; a failure at 10 rethrows.
            if (numRetries++ >= RetryCount)
            {
                throw;
            }
            Debug.LogWarning("Load failed, retrying");
            await Task.Delay(TimeOutSecond * 1000);
            await Load(res_id, GLTFUri, recenter, texCompress, GLTFCallBack, CustomShaderName, IsMultithreaded, TimeOutSecond, RetryCount);
        }
    }

    private static async Task WaitGLTFSceneImporter(
        string res_id,
        Task<GLTFSceneImporter> task,
        string GLTFUri,
        int timeout,
        OnGLTFCallBack gltfcallback)
    {
        GLTFSceneImporter sceneImporter = await task;
        if (sceneImporter.CreatedObject != null)
        {
            // The created object is named after the file, so models/chair.glb becomes chair; the
            // callback itself receives LastLoadedScene.
            sceneImporter.CreatedObject.name = Path.GetFileNameWithoutExtension(GLTFUri);
            GameObject result = sceneImporter.LastLoadedScene;

            //清理sceneImporter
            sceneImporter?.Dispose();
            sceneImporter = null;
            importOptions.ExternalDataLoader = null;

            // By this point the importer is disposed and the shared loader cleared; an empty error
            // string marks success.
            gltfcallback(result, "");
        }
        else
        {


            //清理sceneImporter
            sceneImporter?.Dispose();
            sceneImporter = null;
            importOptions.ExternalDataLoader = null;

            // A null CreatedObject, including one left by an exception swallowed in the private
            // Load, produces this fixed error.
            gltfcallback(null, "GLTF Loading Failed");
        }
        task.Dispose();
    }

    private static async Task<GLTFSceneImporter> Load(string res_id, string gltfUri, GameObjectCacheData gameobjectCache, bool recenter, bool texCompress, bool isMultithreaded, string customShaderName)
    {
        GLTFSceneImporter sceneImporter = null;
        string dirPath = URIHelper.GetDirectoryName(gltfUri);
        // This writes into the static importOptions, so it changes the loader seen by any other
        // load using those options.
        importOptions.ExternalDataLoader = new FileLoader(dirPath);
        try
        {
            sceneImporter = new GLTFSceneImporter(res_id, Path.GetFileName(gltfUri), importOptions, recenter, texCompress,gameobjectCache)
            {
                IsMultithreaded = isMultithreaded,
                CustomShaderName = customShaderName
            };

            // Exceptions from loading are logged rather than rethrown, and the importer is
            // returned anyway; callers detect failure by CreatedObject being null.
            try
            {
                await sceneImporter.LoadSceneAsync();
            }
            catch (OperationCanceledException e)
            {
                Debug.Log($"Canacl GLTF Loading : {e}");
            }
            catch (Exception e)
            {
                Debug.Log($"Exception while loading : {e}");
            }
            return sceneImporter;
        }
        finally
        {
            // sceneImporter is null here only when its constructor threw, so the shared loader is
            // cleared in that case alone.
            if (sceneImporter == null && importOptions.ExternalDataLoader != null)
            {
                sceneImporter?.Dispose();
                sceneImporter = null;
                importOptions.ExternalDataLoader = null;
            }
        }
    }
}
