using Engine;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI.Extensions;

// Left panel counterpart of the extent inspector.
public class ExtentLeftPanel : MonoBehaviour
{
    public InspectorWindow inspectorWindow;
    public GameObject root;
    public List<GameObject> prefabEditor = new List<GameObject>();

    /// <summary>
    /// Clears up panel
    /// </summary>
    public void CleanEditor()
    {
        foreach (CanFoldEditor editor in gameObject.GetComponentsInChildren<CanFoldEditor>())
        {
            Destroy(editor.gameObject);
        }
    }

    /// <summary>
    /// Creates panel for selected quiz 
    /// </summary>
    public void CreateQuizEditor(QuestionEditor editor)
    {
        // Clears any earlier quiz panels so only one order editor exists at a time.
        CleanEditor();
        // prefabEditor[0] must carry a QuizOrderEditor. The inspectorWindow set in
        // ExtentInspector.Setup is passed on to it.
        GameObject eb1 = Instantiate(prefabEditor[0]);
        eb1.GetComponent<QuizOrderEditor>().Setup(editor, inspectorWindow);
        eb1.transform.SetParent(root.transform, false);
    }
}
