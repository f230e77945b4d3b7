/*
 * Drives a test screen whose buttons import models, export them as GLB and preview transparency.
 * FBX files go through FbxToGltf, while GLB files go straight to GLTFComponent.LoadGLTF. Each
 * successful load becomes the current obj and is added to objs. Export and transparency act on
 * obj, and the clean button destroys everything in objs and clears obj. The preview field keeps
 * one PolyModelPreview for the current obj and is rebuilt whenever obj changes.
 */
using GLTF;
using GLTF.Schema;
using Garmetor.UI;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityGLTF;

public class gltfTest : MonoBehaviour
{
    /// <summary>
    /// Whether the current preview's model is transparent; reset whenever a new PolyModelPreview is
    /// made.
    /// </summary>
    private bool transparent = false;
    private GameObject previewObj;
    public List<GameObject> objs;
    public GameObject obj;
    [SerializeField]
    public Button uploadFbxBtn;
    [SerializeField]
    public Button saveGLBBtn;
    [SerializeField]
    public Button uploadBtn;
    [SerializeField]
    public Button displayBtn;
    [SerializeField]
    public Button cleanBtn;
    [SerializeField]
    public Button transparentModel;
    public PolyModelPreview preview;
    gLTF2glbConvertor convertor;
    void Start()
    {
        uploadFbxBtn.onClick.AddListener(OpenFileFbxBrowser);
        saveGLBBtn.onClick.AddListener(OpenSaveGLBBrowser);
        uploadBtn.onClick.AddListener(OpenFileBrowser);
        displayBtn.onClick.AddListener(OpenGLBFileBrowser);
        transparentModel.onClick.AddListener(TransparentModel);

        objs = new List<GameObject>();
        // Destroys every loaded model, then starts a new list and clears obj, so export and
        // transparency no longer act on a destroyed object.
        cleanBtn.onClick.AddListener(() =>
            {
                for (int i = 0; i < objs.Count; i++)
                {
                    Destroy(objs[i]);
                }
                objs = new List<GameObject>();
                obj = null;
            }
        ); ;
    }

    private void OpenFileFbxBrowser()
    {
        FileBrowser browser = new FileBrowser(null, false, "Select Folder", "");
        FileBrowser.CorrectEvent correctEvent = LoadToScene;
        browser.OpenFilePanel(correctEvent, null, null);
    }

    private void LoadToScene(string[] paths)
    {
        // Only the first selected file is used; its folder is passed to the converter along with
        // the streaming assets path, and the converted output is then loaded.
        FbxToGltf.FbxToGltfSetUp(Application.streamingAssetsPath + "", paths[0], System.IO.Path.GetDirectoryName(paths[0])
            , async (OutputFilePatch, OutputFileName, Error, Uuid) =>
            {
                string name = System.IO.Path.GetFileNameWithoutExtension(OutputFilePatch);
                string url = $"{OutputFilePatch}";
                bool animation = true;
                // The loader receives this local, not the class field, so the toggle state is
                // unaffected.
                bool transparent = false;
                await GLTFComponent.LoadGLTF(name, url, animation, transparent,
                    (GameObject callbackObj, string errorMsg) =>
                    {
                        if (string.IsNullOrEmpty(errorMsg) && callbackObj != null)
                        {
                            this.obj = callbackObj;
                            objs.Add(callbackObj);
                            // The object takes the FBX file's name, not the converted output's
                            // name.
                            callbackObj.name = System.IO.Path.GetFileNameWithoutExtension(paths[0]);
                        }
                        else
                        {
                            Debug.Log(" Error : " + errorMsg);
                        }

                    });

            }, "");



    }
    void OpenFileBrowser()
    {
        FileBrowser browser = new FileBrowser(null, false, "Select Folder", "");
        FileBrowser.CorrectEvent correctEvent = DownloadIcon;

        browser.OpenFolderPanel(correctEvent, null, null);
    }

    void DownloadIcon(string[] paths)
    {
        // Passes the chosen folder paths to gLTF2glbConvertor. The completion callback does
        // nothing, so the result is not loaded into the scene.
        convertor = new gLTF2glbConvertor();

        convertor.ConvertToGLB(paths, (url) =>
            {
            });
    }


    void OpenSaveGLBBrowser()
    {
        // No dialog opens until a model has been loaded, since SavetoGLB exports obj.
        if (obj != null)
        {
            FileBrowser browser = new FileBrowser(null, false, "Select Folder", "");
            FileBrowser.CorrectEvent correctEvent = SavetoGLB;

            browser.OpenFolderPanel(correctEvent, null, null);
        }
    }

    void SavetoGLB(string[] paths)
    {
        ExportOptions exportOptions = new ExportOptions();
        // The exporter takes obj's whole hierarchy. The file goes into the first chosen folder and
        // is named after obj.
        GLTFSceneExporter exporter = new GLTFSceneExporter(new Transform[] { obj.transform }, exportOptions);
        if (!string.IsNullOrEmpty(paths[0]))
        {
            exporter.SaveGLB(paths[0], obj.name);
        }
    }

    private void TransparentModel()
    {
        if(obj!= null)
        {
            // The first press, or a press after obj has changed, builds a fresh PolyModelPreview
            // with its own empty material map.
            if (preview == null || previewObj != obj)
            {
                preview = new PolyModelPreview(obj);
                previewObj = obj;
                transparent = false;
            }

            // Each press alternates between the two calls, starting with TransparentModel.
            if (!transparent)
            {
                preview.TransparentModel();
                transparent = true;
            }
            else
            {
                preview.RestoreModel();
                transparent = false;
            }
        }

    }
    void OpenGLBFileBrowser()
    {
        FileBrowser browser = new FileBrowser(null, false, "Select Folder", "");
        FileBrowser.CorrectEvent correctEvent =DisplayGLB;

        browser.OpenFilePanel(correctEvent, null, null);
    }

    async void DisplayGLB(string[] paths)
    {
        // Loads the chosen file directly, with animation on and transparency off, matching the FBX
        // path after conversion.
        await GLTFComponent.LoadGLTF(
            System.IO.Path.GetFileNameWithoutExtension(paths[0]), paths[0], true, false,
            (GameObject callbackObj, string errorMsg) =>
            {
                if (string.IsNullOrEmpty(errorMsg) && callbackObj != null)
                {
                    this.obj = callbackObj;
                    callbackObj.name = System.IO.Path.GetFileNameWithoutExtension(paths[0]);
                    objs.Add(callbackObj);
                }
                else
                {
                    Debug.Log(" Error : " + errorMsg);
                }
            });
    }
}
