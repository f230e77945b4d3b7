/*
 * Base state for a task run by AsyncTaskManager: subclasses override DoTask and set the started
 * and finished flags, which the manager polls.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

public class AsyncTaskHandler
{
    protected int sId;
    private bool isTaskStarting;
    private bool isTaskFinished;
    private bool isCancelTask;
    protected int timeout;

    /// <summary>
    /// Handle from StartCoroutine, kept so the manager can stop the coroutine on cancel.
    /// </summary>
    public Coroutine currectTask;

    public int SId
    {
        get { return sId; }
    }

    public bool IsTaskStarting
    {
        get { return isTaskStarting; }
    }
    public bool IsTaskFinished
    {
        get { return isTaskFinished; }
    }
    public bool IsCancelTask
    {
        get { return isCancelTask; }
    }

    public virtual IEnumerator DoTask()
    {
        yield return null;
    }

    public virtual void StartTask()
    {
        isTaskStarting = true;
    }

    public virtual void CancelTask()
    {
        isCancelTask = true;
    }
    public virtual void EndTask()
    {
        isTaskFinished = true;
    }
    /// <summary>
    /// Ignored with an error once StartTask has run, so the timeout must be set before the task
    /// begins.
    /// </summary>
    public void SetTimeout(int sec)
    {
        if (isTaskStarting)
        {
            Debug.LogError("Cannot set timeout after start task");
            return;
        }
        timeout = sec;
    }
}
