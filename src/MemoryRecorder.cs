/*
 * Estimates how much memory a loaded object hierarchy uses and keeps a running total over every
 * object measured. TryGetMemory adds up per-part estimates (sprite and material textures, meshes,
 * raw images, web views, lights, transforms, audio clips, plus an animation figure from
 * GLTFComponent). It stores the result in megabytes under the root object and raises
 * OnTotleMemoryChange with the sum of all stored values; RemoveMeneory drops an entry and raises
 * the new sum. The size helpers mostly work from fixed byte constants and per-format multipliers.
 * TryGetTrueSize instead asks the Profiler for each part and only logs the total.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Profiling;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MemoryRecorder : MonoBehaviour
{
    /// <summary>
    /// Assigned in Start, so Instance is null until this component's Start has run.
    /// </summary>
    private static MemoryRecorder instance;
    public static MemoryRecorder Instance
    {
        get
        {
            return instance;
        }
    }


    public Action<float> OnTotleMemoryChange;
    /// <summary>
    /// Maps each measured root object to its estimate in megabytes; the value passed to
    /// OnTotleMemoryChange is the sum of these entries.
    /// </summary>
    public Dictionary<GameObject, float> objMemoryDic = new Dictionary<GameObject , float>();
    private void Start()
    {
        instance = this;
        objMemoryDic = new Dictionary<GameObject, float>();
    }

    /// <summary>
    /// Every helper returns bytes, and the sum is converted to megabytes only when it is stored.
    /// </summary>
    public void TryGetMemory(string res_id, GameObject obj)
    {
        long memory = 0;
        // Dictionary.Add throws if obj is already a key, so an object must go through
        // RemoveMeneory before it can be measured again; the 0 placeholder is overwritten once
        // measuring ends.
        objMemoryDic.Add(obj, 0);
        //抓Tex
        memory += TryGetSpriteRendererSize(obj);

        //抓Material
        memory += TryGetMaterialSize( obj);

        //抓取Mesh skined：576
        memory += TryGetMeshRendererSize( obj);

        //抓取plane
        memory += TryGetRawImageSize(obj);

        //抓取WebView
        memory += TryGetWebview(obj);

        //light
        Light[] lightList = obj.GetComponentsInChildren<Light>();
        foreach (var item in lightList)
        {
            // Each light adds a flat 1331 bytes regardless of its type or settings.
            memory += 1331;
        }

        //track:704
        memory += 704 * obj.GetComponentsInChildren<Transform>().Length;
        //game object:608
        memory += 608 * obj.GetComponentsInChildren<Transform>().Length; 

        //audio source
        AudioSource[] audioSources = obj.GetComponentsInChildren<AudioSource>();
        foreach (var item in audioSources)
        {
            if(item.clip != null)
            {
                // Two bytes per sample per channel over the clip length: a stereo 44100 Hz clip of
                // 10 s gives 2 × 2 × 44100 × 10 = 1764000 bytes.
                memory += (int)(2 * item.clip.channels * item.clip.frequency * item.clip.length);
            }
        }

        memory += GLTFComponent.Instance.gLTFAnimationMemoryCatcher.TryGetMemoryRecord(res_id);

        // Bytes to megabytes, so 1048576 bytes is stored as 1.0.
        objMemoryDic[obj] = memory / 1024f / 1024;
        OnTotleMemoryChange?.Invoke(objMemoryDic.Sum(item => item.Value));
    }

    public void RemoveMeneory(GameObject obj)
    {
        // An unknown object is allowed here; the event still fires, carrying the unchanged total.
        if(objMemoryDic.ContainsKey(obj))
            objMemoryDic.Remove(obj);
        OnTotleMemoryChange?.Invoke(objMemoryDic.Sum(item => item.Value));
    }


    /// <summary>
    /// Sums GetTex2DMemorySize over every sprite texture in the hierarchy, and there is no list of
    /// textures already seen, so a texture is counted once per sprite that uses it.
    /// </summary>
    public long TryGetSpriteRendererSize(GameObject obj)
    {
        long memory = 0;
        SpriteRenderer[] spriteRenderer = obj.GetComponentsInChildren<SpriteRenderer>();
        foreach (var item in spriteRenderer)
        {
            if(item.sprite != null)
            {
                if(item.sprite.texture != null)
                {
                    memory += GetTex2DMemorySize(item.sprite.texture);
                }
            }
        }
        return memory;
    }

    /// <summary>
    /// Each distinct material counts a flat 8600 bytes plus every distinct non-null texture it
    /// references, sized by GetTexMemorySize. The two lists keep materials or textures shared by
    /// several renderers from being counted twice.
    /// </summary>
    public long TryGetMaterialSize(GameObject obj)
    {
        long memory = 0;
        List<Material> matList = new List<Material>();
        List<Texture> texList = new List<Texture>();
        Renderer[] rendererArr = obj.GetComponentsInChildren<Renderer>();
        foreach (var item in rendererArr)
        {
            foreach (var mat in item.sharedMaterials)
            {
                if (mat != null && !matList.Contains(mat))
                {
                    matList.Add(mat);
                    memory += 8600;
                    int[] texNames = mat.GetTexturePropertyNameIDs();
                    for (int i = 0; i < texNames.Length; i++)
                    {
                        Texture tex = mat.GetTexture(texNames[i]);
                        if (!texList.Contains(tex) && tex != null)
                        {
                            texList.Add(tex);
                            memory += GetTexMemorySize(tex);
                        }
                    }
                }
            }
        }
        return memory;
    }

    /// <summary>
    /// Skinned renderers add a fixed cost per bone: 640 bytes per bone (576 + 64), or 576 when
    /// there are no bones. Their meshes and the MeshFilter meshes then go into one list without
    /// duplicates, whose vertex data is estimated attribute by attribute.
    /// </summary>
    public long TryGetMeshRendererSize(GameObject obj)
    {
        long memory = 0;
        List<Mesh> meshList = new List<Mesh>();

        long SKMeshMemory = 0;
        SkinnedMeshRenderer[] skinnedMeshRenderers = obj.GetComponentsInChildren<SkinnedMeshRenderer>();
        foreach (var item in skinnedMeshRenderers)
        {
            if (item.bones.Length == 0)
                memory += 576;
            else
            {
                memory += 576 * item.bones.Length; //skinned:576
                memory += (64 * item.bones.Length);
            }

            if (!meshList.Contains(item.sharedMesh))
                meshList.Add(item.sharedMesh);
        }

        MeshFilter[] meshFilterArr = obj.GetComponentsInChildren<MeshFilter>();
        foreach (var item in meshFilterArr)
        {
            // Reading item.sharedMesh avoids creating a mesh instance, so filters that share a
            // mesh are counted once.
            if (item.sharedMesh != null && !meshList.Contains(item.sharedMesh))
                meshList.Add(item.sharedMesh);
        }


        /*環境物件Mesh*/
        foreach (var item in meshList)
        {
            // Bytes per vertex are 12 for positions and normals, 8 for each UV channel and 16 for
            // tangents and colors; 100 vertices with normals and one UV set give 1200 + 1200 + 800
            // = 3200.
            SKMeshMemory += item.vertices.Length * 12;

            if (item.normals != null)
                SKMeshMemory += item.normals.Length * 12;

            if (item.uv != null)
                SKMeshMemory += item.uv.Length * 8;

            if (item.uv2 != null)
                SKMeshMemory += item.uv2.Length * 8;

            if (item.uv3 != null)
                SKMeshMemory += item.uv3.Length * 8;

            if (item.uv4 != null)
                SKMeshMemory += item.uv4.Length * 8;

            if (item.uv5 != null)
                SKMeshMemory += item.uv5.Length * 8;

            if (item.uv6 != null)
                SKMeshMemory += item.uv6.Length * 8;

            if (item.uv7 != null)
                SKMeshMemory += item.uv7.Length * 8;

            if (item.uv8 != null)
                SKMeshMemory += item.uv8.Length * 8;

            if (item.tangents != null)
                SKMeshMemory += item.tangents.Length * 16;

            if (item.colors32 != null)
                SKMeshMemory += item.colors32.Length * 16;


            for (int i = 0; i < item.subMeshCount; i++)
            {
                // Adds the number of indices in each submesh, one unit per index.
                SKMeshMemory += item.GetIndices(i).Length;
            }
        }

        // In the example above, 3200 becomes 6400.
        SKMeshMemory *= 2;  //實際統計會偏低，故乘2
        if (SKMeshMemory != 0)
        {
            memory += SKMeshMemory;
        }
        return memory;
    }

    public long TryGetRawImageSize(GameObject obj)
    {
        long memory = 0;
        var rawImages = obj.GetComponentsInChildren<RawImage>();
        foreach (var tex in rawImages)
        {
            // RawImage textures use the generic 9.33333-per-pixel estimate whatever their format.
            memory += GetTexMemorySize(tex.mainTexture);
        }
        return memory;
    }


    public long TryGetWebview(GameObject obj)
    {
        long memory = 0;
        Vuplex.WebView.BaseWebViewPrefab[] webViews = obj.GetComponentsInChildren<Vuplex.WebView.BaseWebViewPrefab>();
        //有用到Webview，一個就要計算150mb
        foreach (var item in webViews)
        {
            // Adds a flat 157286400 bytes for each web view component, however much or little it
            // has loaded.
            memory += 150 * 1024 * 1024; //先算150mb
        }
        return memory;
    }

    /// <summary>
    /// Chooses a bytes-per-pixel multiplier by format and by whether the texture has more than one
    /// mip level. For a 256 × 256 RGBA32 texture, one level gives 65536 × 4 × 2 = 524288 bytes;
    /// with mipmaps it gives 65536 × 4 / 3 × 8, about 699050.
    /// </summary>
    public static long GetTex2DMemorySize(Texture2D tex2D)
    {
        long i = 0;

        // 获取贴图具体格式
        TextureFormat _format = tex2D.format;
        int mipMapCount = tex2D.mipmapCount;

        switch (_format)
        {
            case TextureFormat.RGB24: //3 byte
                // A mipmapCount of 1 means there is no mip chain; any other count takes the
                // second, larger factor.
                if (mipMapCount == 1)
                {
                    i = (long)(tex2D.height * tex2D.width * 7f);
                }
                else
                {
                    i = (long)(tex2D.height * tex2D.width * 9.33333f);
                }
                break;
            case TextureFormat.RGBAHalf:    //64 位浮點圖格式，R、G、B、A 四通道各佔 16 位。
            case TextureFormat.RGFloat:
                if (mipMapCount == 1)
                {
                    i = (long)(tex2D.height * tex2D.width * 8f * 2f);
                }
                else
                {
                    i = (long)(tex2D.height * tex2D.width * 8f / 3f * 8f);
                }
                break;
            case TextureFormat.RGBA32:
            case TextureFormat.ARGB32:
            case TextureFormat.BGRA32:
            case TextureFormat.RGHalf:
            case TextureFormat.RFloat:
                if (mipMapCount == 1)
                {
                    i = (long)(tex2D.height * tex2D.width * 4f * 2f);
                }
                else
                {
                    i = (long)(tex2D.height * tex2D.width * 4f / 3f * 8f);
                }
                break;
            case TextureFormat.ARGB4444:
            case TextureFormat.RGB565:
            case TextureFormat.R16:
            case TextureFormat.RGBA4444:
            case TextureFormat.RHalf:  //R 16bit float 
            case TextureFormat.RG16:
                if (mipMapCount == 1)
                {
                    i = (long)(tex2D.height * tex2D.width * 2f * 2f);
                }
                else
                {
                    i = (long)(tex2D.height * tex2D.width * 2f / 3f * 8f);
                }
                break;
            case TextureFormat.R8:
                if (mipMapCount == 1)
                {
                    i = (long)(tex2D.height * tex2D.width * 1f * 2f);
                }
                else
                {
                    i = (long)(tex2D.height * tex2D.width * 1f / 3f * 8f);
                }
                break;


            default:
                // Formats not listed fall back to the size the Profiler reports, with a warning
                // naming the format.
                Debug.LogWarning("不支援的圖片格式出現惹: " + _format);
                i = Profiler.GetRuntimeMemorySizeLong(tex2D);
                break;
        }

        return i;
    }


    /// <summary>
    /// Assumes 9.33333 bytes per pixel whatever the format or mip count, so a 512 × 512 texture
    /// comes to about 2.45 million bytes.
    /// </summary>
    public static long GetTexMemorySize(Texture tex)
    {
        long i = 0;
        i = (long)(tex.height * tex.width * 9.33333f);
        return i;
    }

    /// <summary>
    /// Measures the hierarchy with Profiler.GetRuntimeMemorySizeLong rather than fixed constants.
    /// Only the overall total reaches the caller, written to the log in megabytes; the per-category
    /// sums are kept in locals and not passed on.
    /// </summary>
    public static void TryGetTrueSize(GameObject obj)
    {
        long memory = 0;
        /*物件的資源抓取*/
        long trueTransformMemory = 0;
        long trueGameObjectMemory = 0;
        Transform[] transformList = obj.GetComponentsInChildren<Transform>();
        foreach (var item in transformList)
        {
            trueTransformMemory += Profiler.GetRuntimeMemorySizeLong(item);
            trueGameObjectMemory += Profiler.GetRuntimeMemorySizeLong(item.gameObject);
            memory += Profiler.GetRuntimeMemorySizeLong(item.gameObject);
            memory += Profiler.GetRuntimeMemorySizeLong(item);
        }

        Animation[] animations = obj.GetComponentsInChildren<Animation>();
        foreach (var item in animations)
        {
            memory += Profiler.GetRuntimeMemorySizeLong(item);
            memory += Profiler.GetRuntimeMemorySizeLong(item.clip);
        }


        MonoBehaviour[] monoBehaviours = obj.GetComponentsInChildren<MonoBehaviour>();
        long trueMonoBehaviourMemory = 0;
        foreach (var item in monoBehaviours)
        {
            trueMonoBehaviourMemory += Profiler.GetRuntimeMemorySizeLong(item);
            memory += Profiler.GetRuntimeMemorySizeLong(item);
        }

        List<Mesh> meshList = new List<Mesh>();
        long trueMeshMemory = 0;
        MeshFilter[] meshFilterArr = obj.GetComponentsInChildren<MeshFilter>();
        long trueMeshFilterMesh = 0;
        foreach (var item in meshFilterArr)
        {
            // MeshFilter.mesh gives each filter its own mesh instance in Unity, unlike sharedMesh
            // in TryGetMeshRendererSize. Here the list check therefore compares those instances.
            trueMeshFilterMesh += Profiler.GetRuntimeMemorySizeLong(item.mesh);
            memory += Profiler.GetRuntimeMemorySizeLong(item);
            if (!meshList.Contains(item.mesh))
            {
                meshList.Add(item.mesh);
                trueMeshMemory += Profiler.GetRuntimeMemorySizeLong(item);
                memory += Profiler.GetRuntimeMemorySizeLong(item.mesh);
            }
        }
        SkinnedMeshRenderer[] skinnedMeshRenderers = obj.GetComponentsInChildren<SkinnedMeshRenderer>();
        foreach (var item in skinnedMeshRenderers)
        {
            if (!meshList.Contains(item.sharedMesh))
            {
                meshList.Add(item.sharedMesh);
                trueMeshMemory += Profiler.GetRuntimeMemorySizeLong(item.sharedMesh);
                memory += Profiler.GetRuntimeMemorySizeLong(item.sharedMesh);
            }
        }

        AudioSource[] audioSources = obj.GetComponentsInChildren<AudioSource>();
        foreach (var item in audioSources)
        {
            memory += Profiler.GetRuntimeMemorySizeLong(item.clip);
        }

        List<Material> matList = new List<Material>();
        List<Texture> texList = new List<Texture>();
        Renderer[] rendererArr = obj.GetComponentsInChildren<Renderer>();
        long trueRenderMemory = 0;
        long trueRenderMat = 0;
        long trueDesTextureMemory = 0;
        foreach (var item in rendererArr)
        {
            trueRenderMemory += Profiler.GetRuntimeMemorySizeLong(item);
            memory += Profiler.GetRuntimeMemorySizeLong(item);
            // Renderer.materials likewise returns per-renderer material instances. Each one is
            // added to the total before the distinct-material check, which only limits how often
            // textures are counted.
            foreach (var mat in item.materials)
            {
                memory += Profiler.GetRuntimeMemorySizeLong(mat);
                trueRenderMat += Profiler.GetRuntimeMemorySizeLong(mat);
                if (!matList.Contains(mat))
                {
                    matList.Add(mat);
                    int[] texNames = mat.GetTexturePropertyNameIDs();
                    for (int i = 0; i < texNames.Length; i++)
                    {
                        var tex = mat.GetTexture(texNames[i]);
                        if (!texList.Contains(tex) && tex != null)
                        {
                            texList.Add(tex);
                            trueDesTextureMemory += Profiler.GetRuntimeMemorySizeLong(tex);
                            memory += Profiler.GetRuntimeMemorySizeLong(tex);
                        }
                    }
                }

            }
        }

        BoxCollider[] boxColliders = obj.GetComponentsInChildren<BoxCollider>();
        long trueColliderMemory = 0;
        foreach (var item in boxColliders)
        {
            trueColliderMemory += Profiler.GetRuntimeMemorySizeLong(item);
            memory += Profiler.GetRuntimeMemorySizeLong(item);

        }

        SpriteRenderer[] spriteRenderers = obj.GetComponentsInChildren<SpriteRenderer>();
        foreach (var item in spriteRenderers)
        {
            memory += Profiler.GetRuntimeMemorySizeLong(item.sprite.texture);
        }

        Debug.LogWarning((memory / 1024f / 1024).ToString() + " MB");
    }
}
