/*
 * Inspector half of a quiz editing pair. Setup must run first, because it stores the left panel
 * and hands it the inspector window. SynObject clears the existing editors and takes the first
 * selected object as target. If that object has a Quiz component, it instantiates prefabEditor[0]
 * under root and passes its QuestionEditor to the left panel, which builds its own matching
 * editor.
 */
using Engine;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI.Extensions;

// Handles quiz settings/properties in the inspector
public class ExtentInspector : MonoBehaviour
{
    public ExtentLeftPanel extentLeftPanel;
    public List<GameObject> prefabEditor = new List<GameObject>();

    // For quiz
    public GameObject root;
    public GameObject target;

    // Links inspector with left panel scripts
    public void Setup(ExtentLeftPanel _extentLeftPanel, InspectorWindow inspectorWindow)
    {
        extentLeftPanel = _extentLeftPanel;
        extentLeftPanel.inspectorWindow = inspectorWindow;
    }

    public void SynObject()
    {
        CleanEditor();
        // With nothing selected, target stays null after CleanEditor and no editor is built.
        if (EngineSelection.Objects.Count > 0)
        {
            GetTargetObj(EngineSelection.Objects[0]);
            if (target.GetComponent<Quiz>() != null)
            {
                CreateQuizEditor();
                return;
            }
        }
    }

    public void GetTargetObj(GameObject obj)
    {
        target = obj;
    }

    public void CleanEditor()
    {
        foreach (CanFoldEditor editor in gameObject.GetComponentsInChildren<CanFoldEditor>())
        {
            Destroy(editor.gameObject);
        }
        target = null;
    }

    public void CreateQuizEditor()
    {
        target.SetActive(true);
        // prefabEditor[0] must carry a QuestionEditor, whose Setup runs before the left panel
        // receives it.
        GameObject eb1 = Instantiate(prefabEditor[0]);
        eb1.GetComponent<QuestionEditor>().Setup();
        extentLeftPanel.CreateQuizEditor(eb1.GetComponent<QuestionEditor>());
        eb1.transform.SetParent(root.transform, false);
    }
}
