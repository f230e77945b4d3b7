/*
 * Copies inputString to the system clipboard when copybtn is clicked; UpdateInputString changes
 * what the next click copies, and a null or empty string leaves the clipboard unchanged.
 */
using UnityEngine;
using UnityEngine.UI;

public class CopyUrlToClipboard : MonoBehaviour
{
    public string inputString;
    public Button copybtn;
    void Start()
    {
        copybtn.onClick.AddListener(() =>
        {
            if (!string.IsNullOrEmpty(inputString))
            {
                GUIUtility.systemCopyBuffer = inputString;
            }
        });
    }

    public void UpdateInputString(string _inputString)
    {
        inputString = _inputString;
    }
}
