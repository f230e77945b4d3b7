// The host's part: what Unity does with the program's main scene. It creates the scene's objects
// with the program's own classes (the script root with MainMono, the singletons the scene holds and
// the transfer list's widgets, an EventSystem), as the scene file would.
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using I2.Loc;

public static class MainScene
{
    /// <summary>
    /// Creates the scene's objects and returns the script root; MainMono starts on the next frame.
    /// </summary>
    public static GameObject Load()
    {
        new GameObject("EventSystem").AddComponent<EventSystem>().gameObject.AddComponent<StandaloneInputModule>();
        UnityMainThreadDispatcher.Instance();

        GameObject scripts = new GameObject("Scripts");
        Add<HyperComment>(scripts);
        Add<NetworkAgentJson>(scripts);
        Add<APISender>(scripts);
        Add<CloudService>(scripts);
        Add<DownloadManager>(scripts);
        Add<GLTFComponent>(scripts);
        Add<MemoryRecorder>(scripts);
        Add<RaycastHelper>(scripts);
        Add<TextToModel>(scripts);
        Add<HotKey.HotKeyReader>(scripts);
        AddTransferList(scripts);
        Add<MainMono>(scripts);
        return scripts;
    }

    private static T Add<T>(GameObject parent) where T : Component
    {
        GameObject go = new GameObject(typeof(T).Name);
        go.transform.SetParent(parent.transform);
        return go.AddComponent<T>();
    }

    // The transfer list of uploads and downloads, with the widgets its fields name.
    private static void AddTransferList(GameObject parent)
    {
        DownloadManagerController controller = Add<DownloadManagerController>(parent);
        FillWidgets(controller);
        controller.root.AddComponent<ContentSizeFitter>();
        controller.loadingProgressText.gameObject.AddComponent<Localize>();
        controller.loadingProgressText.gameObject.AddComponent<LocalizationParamsManager>();
        controller.root.SetActive(false);

        GameObject template = new GameObject("DownloadItem");
        template.SetActive(false);
        template.transform.SetParent(controller.transform);
        DownloadItem item = template.AddComponent<DownloadItem>();
        FillWidgets(item);
        // Blank placeholders for the row's nine type icons.
        item.iconSprites = new Sprite[9];
        for (int i = 0; i < item.iconSprites.Length; i++)
        {
            item.iconSprites[i] = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
        }
        item.localizeDynamicToolTip = template.AddComponent<LocalizeDynamicToolTip>();
        item.localizeDynamicToolTip.tooltipChild = template.AddComponent<Garmetor.UI.TooltipChild>();
        controller.downloadItem = template;
    }

    /// <summary>
    /// Gives each empty widget field of a view a child object holding that widget.
    /// </summary>
    public static void FillWidgets(Component view)
    {
        foreach (FieldInfo field in view.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
        {
            if (field.GetValue(view) as Object != null || field.FieldType.Assembly != typeof(Component).Assembly)
            {
                continue;
            }
            if (field.FieldType == typeof(GameObject))
            {
                // A view's parts are UI objects, each with its RectTransform.
                GameObject child = new GameObject(field.Name, typeof(RectTransform));
                child.transform.SetParent(view.transform);
                field.SetValue(view, child);
            }
            else if (typeof(Component).IsAssignableFrom(field.FieldType) && !field.FieldType.IsAbstract)
            {
                GameObject child = new GameObject(field.Name, typeof(RectTransform));
                child.transform.SetParent(view.transform);
                field.SetValue(view, field.FieldType == typeof(Transform) || field.FieldType == typeof(RectTransform)
                    ? child.GetComponent(field.FieldType) : child.AddComponent(field.FieldType));
            }
        }
    }
}
