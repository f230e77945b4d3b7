/*
 * View lifecycle for a module: setup, create, switch by type, update from JSON, dispose.
 */
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using HotKey;

public interface ModuleView
{
    void SetupModule();
    void CreateView();
    void SwitchView(int type);
    void UpdateView(JObject jObject);
    void DisposeView();
}
