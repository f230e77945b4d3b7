/*
 * Holds the current state. SetState disposes the previous one, unloads unused assets and collects
 * garbage before swapping. The next UpdateState call runs StateInit once, and later calls run
 * StateUpdate.
 */
using UnityEngine;

public class StateMachine
{
    public enum State
    {
        InitState = 0,
        LoginState = 1,
        HomeState = 2,
        EditState = 3,
    };

    public StateBase nowState;
    bool isInit = false;

    /// <summary>
    /// The stateName enum only feeds the log line; stateBase is what becomes current.
    /// </summary>
    public void SetState(StateBase stateBase, State stateName)
    {
        LogFile.Instance.WriteLog("載入場景: " + stateName.ToString(), true);
        isInit = false;
        if (nowState != null)
        {
            nowState.StateDispose();
            Resources.UnloadUnusedAssets();
            System.GC.Collect();
        }
        nowState = stateBase;
    }

    public void UpdateState()
    {
        if (nowState != null && isInit == false)
        {
            isInit = true;
            nowState.StateInit();
        }
        else if (nowState != null)
        {
            nowState.StateUpdate();
        }
    }
}
