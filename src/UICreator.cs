using UnityEngine;

/// <summary>
/// Makes the program's pages and popups. A view is a prefab under Resources (e.g.
/// "Page/HomePage/HomePage", "Popup/AlarmPopup") whose root holds a BasicUI. Each view is made in
/// a container of its own under uiRoot, a canvas sorted by the view's layer (ViewLayer); the
/// container is named after the first folder of the path and the view after the prefab, so
/// uiRoot.Find("Popup/ExternalResourcePopup") finds an open popup, and BasicUI.Dispose removes a
/// view with its container.
/// </summary>
public class UICreator : MonoBehaviour
{
    public static UICreator Instance { get; private set; }

    /// <summary>
    /// The root canvas of every view.
    /// </summary>
    public Transform uiRoot;

    /// <summary>
    /// The external resource window once made; it is kept (hidden) between uses.
    /// </summary>
    public Transform externalResourceRoot;

    private void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Makes the root canvas under this object.
    /// </summary>
    public void SetUp()
    {
        Instance = this;
        GameObject root = new GameObject("UIRoot", typeof(RectTransform));
        Canvas canvas = root.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        root.transform.SetParent(transform, false);
        uiRoot = root.transform;
    }

    /// <summary>
    /// Loads the view prefab at the Resources path, makes it on the layer and gives back its view.
    /// With overrideSorting the view's canvas is drawn by its layer wherever it sits in the
    /// hierarchy; without, it is drawn in hierarchy order, which also follows the layers. With no
    /// prefab at the path it logs a warning and gives null.
    /// </summary>
    public BasicUI CreateView(string path, int layer = ViewLayer.PageLayer, bool overrideSorting = false)
    {
        GameObject prefab = Resources.Load<GameObject>(path);
        if (prefab == null)
        {
            Debug.LogWarning("UICreator: no view prefab at Resources/" + path);
            return null;
        }

        GameObject container = new GameObject(ContainerName(path), typeof(RectTransform));
        Canvas canvas = container.AddComponent<Canvas>();
        canvas.overrideSorting = overrideSorting;
        canvas.sortingOrder = layer;
        int siblingIndex = SiblingIndexFor(layer);
        container.transform.SetParent(uiRoot, false);
        container.transform.SetSiblingIndex(siblingIndex);

        GameObject view = Instantiate(prefab, container.transform, false);
        view.name = prefab.name;
        return view.GetComponent<BasicUI>();
    }

    /// <summary>
    /// The same as CreateView; the type argument names the class that opens the view (e.g.
    /// PopupView), and the view comes back as a BasicUI for the caller to cast.
    /// </summary>
    public BasicUI CreateView<TOpener>(string path, int layer = ViewLayer.PageLayer, bool overrideSorting = false)
    {
        return CreateView(path, layer, overrideSorting);
    }

    private static string ContainerName(string path)
    {
        int slash = path.IndexOf('/');
        return slash < 0 ? path : path.Substring(0, slash);
    }

    /// <summary>
    /// After every container on the same or a lower layer, so a new view comes above the views of
    /// its layer and below those of higher layers.
    /// </summary>
    private int SiblingIndexFor(int layer)
    {
        int index = 0;
        for (int i = 0; i < uiRoot.childCount; i++)
        {
            Canvas other = uiRoot.GetChild(i).GetComponent<Canvas>();
            if (other != null && other.sortingOrder <= layer)
            {
                index = i + 1;
            }
        }
        return index;
    }
}
