/*
 * Shows the objects in hideWhenCollapse while foldToggle is on and hides them while it is off.
 */
using UnityEngine;
using UnityEngine.UI;

public class FoldOption : MonoBehaviour {
    public Toggle foldToggle;
    public GameObject[] hideWhenCollapse;

    void OnFoldToggleValueChanged(bool b) {
        foreach (var item in hideWhenCollapse)
        {
            item.SetActive(b);
        }
    }

    protected virtual void Start() {
        if (foldToggle != null) {
            foldToggle.onValueChanged.AddListener(OnFoldToggleValueChanged);
        }
    }

    /// <summary>
    /// Clears every listener on the toggle, including any added elsewhere.
    /// </summary>
    void OnDestroy() {
        if (foldToggle != null) {
            foldToggle.onValueChanged.RemoveAllListeners();
        }
    }
}
