/*
 * Base for panels that can collapse. A fold toggle shows or hides the listed objects and then
 * calls an overridable hook. On destroy the panel drops its toggle listeners and removes its own
 * game object from a shared list. Subclasses must call base.Start to get the toggle wired.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Engine;
using static Engine.EngineSelection;


public class CanFoldEditor : MonoBehaviour
{
    public Toggle foldToggle;
    public GameObject[] hideWhenCollapse;

    public List<GameObject> removeMeFromActiveEditorWhenDestroyed;

    private void OnFoldToggleValueChanged(bool b)
    {
        // Null entries are skipped. The toggle turned on shows the objects, turned off hides them.
        foreach (var gob in hideWhenCollapse)
        {
            if (gob != null)
                gob.SetActive(b);
        }
        FoldToggle(b);
    }

    /// <summary>
    /// Empty hook that runs after visibility has been updated.
    /// </summary>
    protected virtual void FoldToggle(bool b)
    {
    }

    protected virtual void Start()
    {
        if (foldToggle != null)
        {
            foldToggle.onValueChanged.AddListener(OnFoldToggleValueChanged);
        }
    }


    protected void OnDestroy()
    {
        if (foldToggle != null)
        {
            // This removes every runtime listener on the toggle, not only the one added in Start.
            foldToggle.onValueChanged.RemoveAllListeners();
        }
        removeMeFromActiveEditorWhenDestroyed.Remove(gameObject);
    }
}
