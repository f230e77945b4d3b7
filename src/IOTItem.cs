/*
 * Owns the view for one IOT module: Setup stores the module, creates its IOTExt and builds the
 * view through SwitchModule, and the other methods forward to that view, doing nothing when none
 * exists.
 */
using Engine;
using Garmetor.Module;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class IOTItem : MonoBehaviour
{
    public IOT module;
    IOTExt iOTExt;
    ModuleView moduleView;

    public void Setup(IOT iot)
    {
        module = iot;

        iOTExt = new IOTExt();
        iOTExt.Setup(module);

        SwitchModule();
    }

    public void SwitchModule()
    {
        // Disposing before replacing keeps only one view built by this item.
        if (moduleView != null)
            moduleView.DisposeView();
        moduleView = null;

        // Only brand 0 creates a view. With any other brand there is no view, and the calls on it
        // are skipped.
        if (module.brandType == 0)
        {
            moduleView = new PriroNiaView(iOTExt, module.sensorType, transform);
        }

        moduleView?.SetupModule();
        moduleView?.CreateView();
    }

    void CreateView()
    {
        moduleView?.CreateView();
    }

    public void SwitchView()
    {
        moduleView?.SwitchView(module.sensorType);
    }

    public void UpdateView(JObject jObject)
    {
        moduleView?.UpdateView(jObject);
    }

    public void DisposeView()
    {
        moduleView?.DisposeView();
    }

    /// <summary>
    /// Relies on Setup having created iOTExt.
    /// </summary>
    public virtual void OnDestroy()
    {
        iOTExt.DisposeTouch();
    }
}
