/*
 * Inspector for one point of a Bezier cell group. It shows the point's index, moves the selection
 * to a neighbouring point with undo, and deletes the point. It also sets the group's edit mode,
 * where add and delete turn click selection off and move turns it on. Start returns early when
 * nothing is selected; otherwise it finds the cell and its group, subscribes UpdateUI to the
 * group's cell-update event and collects followers on the same curve. Holding left Command
 * switches to add mode for a while, and releasing it restores the saved mode. OnDestroy resets the
 * group to move mode and unsubscribes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using Engine;
using static Engine.EngineSelection;

public class CurveCellEditor : CanFoldEditor
{
    public List<BezierFollower> bezierFollowers;

    private EngineBezierCellGroup engineBezierCellGroup;
    private EngineBezierCell cell;

    public Toggle addToggle;
    public Toggle deleteToggle;
    public Toggle moveToggle;
    public InputField cellInputField;
    public Button lastPointBtn;
    public Button nextPointBtn;
    public Button deletePointBtn;
    /// <summary>
    /// Position of the point in its group, refreshed when the group changes and before each step,
    /// and used by the step buttons.
    /// </summary>
    int index;

    protected override void Start()
    {
        base.Start();
        if (Objects[0] == null)
            return;
        GetTargetObj();
        UpdateUI();
        AssignAction();
    }

    private void GetTargetObj()
    {
        bezierFollowers = new List<BezierFollower>();
        cell = Objects[0].GetComponent<EngineBezierCell>();
        engineBezierCellGroup = cell.group;
        // IndexOf gives -1 when the cell is not in the group.
        index = engineBezierCellGroup.cells.IndexOf(cell);
        engineBezierCellGroup.OnCellUpdate += UpdateUI;
        // Collects every scene object whose BezierFollower follows this group's curve.
        foreach (var item in EngineObject.objects)
        {
            if (item.GetComponent<BezierFollower>() != null && item.GetComponent<BezierFollower>().bezierCurve == engineBezierCellGroup.bezierCurve)
                bezierFollowers.Add(item.GetComponent<BezierFollower>());
        }
    }

    private void UpdateUI()
    {
        index = engineBezierCellGroup.cells.IndexOf(cell);
        cellInputField.text = index.ToString();
        // Uses the current index, so the text and the buttons agree after edits.
        lastPointBtn.enabled = index > 0;
        // With 4 cells, index 0 disables the previous button and index 3 disables the next button.
        nextPointBtn.enabled = index < engineBezierCellGroup.cells.Count - 1;
    }

    private void AssignAction()
    {
        addToggle.onValueChanged.AddListener(value =>
        {
            if (value)
            {
                engineBezierCellGroup.modifyType = EngineBezierCellGroup.ModifyType.Add;
                // Add and delete both turn click selection off, and move turns it back on.
                ClickSelect.allowClick = false;
            }
        });
        deleteToggle.onValueChanged.AddListener(value =>
        {
            if (value)
            {
                engineBezierCellGroup.modifyType = EngineBezierCellGroup.ModifyType.Delete;
                ClickSelect.allowClick = false;
            }
        });
        moveToggle.onValueChanged.AddListener(value =>
        {
            if (value)
            {
                engineBezierCellGroup.modifyType = EngineBezierCellGroup.ModifyType.Move;
                ClickSelect.allowClick = true;
            }
        });
        lastPointBtn.onClick.AddListener(() =>
        {
            index = engineBezierCellGroup.cells.IndexOf(cell);
            if (index <= 0)
                return;
            // Copies the selection and swaps this cell for the previous one, keeping any other
            // selected objects. For example, index 2 selects cells[1]. The selection change is
            // recorded for undo before it is assigned.
            List<GameObject> gameObjects = new List<GameObject>(Objects);
            gameObjects.Remove(cell.gameObject);
            gameObjects.Add(engineBezierCellGroup.cells[index - 1].gameObject);
            if (Objects != gameObjects)
                EngineUndoHelper.RecordSelection(Objects, gameObjects);
            Objects = gameObjects;
        });
        nextPointBtn.onClick.AddListener(() =>
        {
            index = engineBezierCellGroup.cells.IndexOf(cell);
            // Returns when the cell is not in the group or is the last one.
            if (index < 0 || index >= engineBezierCellGroup.cells.Count - 1)
                return;
            List<GameObject> gameObjects = new List<GameObject>(Objects);
            gameObjects.Remove(cell.gameObject);
            gameObjects.Add(engineBezierCellGroup.cells[index + 1].gameObject);
            if (Objects != gameObjects)
                EngineUndoHelper.RecordSelection(Objects, gameObjects);
            Objects = gameObjects;
        });
        deletePointBtn.onClick.AddListener(() =>
        {
            engineBezierCellGroup.DelCell(cell);
        });
    }

    private void Update()
    {
        // On press the current mode is saved in tempModifyType and the add toggle is turned on,
        // which runs its listener and sets add mode.
        if (Input.GetKeyDown(KeyCode.LeftCommand))
        {
            engineBezierCellGroup.tempModifyType = engineBezierCellGroup.modifyType;
            addToggle.isOn = true;
            ClickSelect.allowClick = false;
        }
        if (Input.GetKeyUp(KeyCode.LeftCommand))
        {
            // On release the saved mode's toggle is turned back on. allowClick is also set
            // directly, because setting a toggle that is already on does not raise its event.
            switch (engineBezierCellGroup.tempModifyType)
            {
                case EngineBezierCellGroup.ModifyType.Add:
                    addToggle.isOn = true;
                    ClickSelect.allowClick = false;
                    break;
                case EngineBezierCellGroup.ModifyType.Delete:
                    deleteToggle.isOn = true;
                    ClickSelect.allowClick = false;
                    break;
                case EngineBezierCellGroup.ModifyType.Move:
                    moveToggle.isOn = true;
                    ClickSelect.allowClick = true;
                    break;
            }
        }
    }

    private void OnDestroy()
    {
        base.OnDestroy();
        if (engineBezierCellGroup != null)
        {
            // Leaves the group in move mode with clicks allowed, so no edit mode outlives the
            // panel.
            engineBezierCellGroup.modifyType = EngineBezierCellGroup.ModifyType.Move;
            ClickSelect.allowClick = true;
            engineBezierCellGroup.OnCellUpdate -= UpdateUI;
        }
    }
}
