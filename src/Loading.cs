/*
 * Keeps at most one loading popup through a lazily created singleton. Show and ShowSimple replace
 * any current popup with a new one and turn hot keys off. Modify updates the current popup, and
 * Remove destroys it and turns hot keys back on.
 */
using UnityEngine.SceneManagement;
using UnityEngine.Networking;
using UnityEngine;

public class Loading
{
    private static Loading instance;

    public static Loading Instance
    {
        get
        {
            if (instance == null){
                instance = new Loading();
            }
            return instance;
        }
    }
    private LoadingPopup loadingPopup;

    public void ShowSimple()
    {
        // Removes the old popup first so repeated calls never stack popups; the hot-key reset that
        // Remove does is undone a few lines later.
        if (loadingPopup != null)
        {
            Remove();
        }
        loadingPopup = UICreator.Instance.CreateView("Popup/LoadingPopup", 9, true) as LoadingPopup;
        loadingPopup.SetupSimple();
        HotKey.HotKeyReader.Instance.allowHotKey = false;
    }


    public void Show(float endProgress = 0, string describe = "", float speed = 0)
    {
        if (loadingPopup != null)
        {
            Remove();
        }
        loadingPopup = UICreator.Instance.CreateView("Popup/LoadingPopup", 9, true) as LoadingPopup;
        loadingPopup.Setup(endProgress, describe, speed);
        HotKey.HotKeyReader.Instance.allowHotKey = false;
    }

    public void Modify(float progress = 0, string describe = "", float speed = 0)
    {
        if (loadingPopup != null)
        {
            // A popup whose local x has moved is put back at the local origin before it is
            // updated.
            if(loadingPopup.transform.localPosition.x != 0)
            {
                loadingPopup.transform.localPosition = new Vector3(0, 0, 0);
            }

            loadingPopup.Modify(progress, describe, speed);
        }
    }

    public void Remove()
    {
        if (loadingPopup != null)
        {
            // Destroys the popup's parent object, which takes the popup with it.
            GameObject.Destroy(loadingPopup.transform.parent.gameObject);
            loadingPopup = null;
        }
        // This runs even when there is no popup, so Remove always turns hot keys back on.
        HotKey.HotKeyReader.Instance.allowHotKey = true;
    }
}
