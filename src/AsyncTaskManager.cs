/*
 * Generic Unity component that runs AsyncTaskHandler jobs as coroutines with a cap on how many run
 * at once. AddToTaskQueue starts a handler at once when a slot is free and queues it otherwise;
 * every frame Update drops handlers whose finished flag is set and starts at most one queued
 * handler. Task ids come from taskIndex, which increases on every submission, and cancellation
 * either stops a running coroutine or marks a queued id so it is skipped when dequeued. InitProps
 * must have run, normally from Awake, before any other member is used.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class AsyncTaskManager<T> : MonoBehaviour where T : AsyncTaskHandler
{
    /// <summary>
    /// Handlers whose coroutine has been started and that have not yet been removed as finished or
    /// cancelled.
    /// </summary>
    protected List<T> taskHandlerList;
    protected Queue<T> waitingTaskQueue;
    /// <summary>
    /// Ids cancelled while possibly still queued; an entry is consumed when the matching handler is
    /// dequeued.
    /// </summary>
    protected List<int> cancelTaskIdList;

    private bool isInitProps;
    private int runningTaskMaxNum;
    /// <summary>
    /// Id for the next submission; valid ids are 0 to taskIndex - 1.
    /// </summary>
    protected int taskIndex;
    protected int taskTimeout;

    void Awake()
    {
        if (!isInitProps)
        {
            InitProps();
        }
    }

    void Update()
    {
        // Guards against frames before InitProps, when the collections may still be null.
        if (!isInitProps) return;
        if (taskHandlerList.Count > 0)
        {
            for (int i = 0; i < taskHandlerList.Count; i++)
            {
                if (taskHandlerList[i].IsTaskFinished == true)
                {
                    taskHandlerList.Remove(taskHandlerList[i]);
                }
            }
        }

        // Only one queued task is started per frame, even if several slots are free.
        if (taskHandlerList.Count < runningTaskMaxNum && waitingTaskQueue.Count > 0)
        {
            T queueHandler = GetNotCanceledWaitingTaskHandler();
            if (queueHandler != null)
            {
                queueHandler.currectTask = StartCoroutine(queueHandler.DoTask());
                taskHandlerList.Add(queueHandler);
            }
        }
    }


    /// <summary>
    /// Precondition: the queue is non-empty, since Dequeue throws otherwise. With queue [4, 5] and
    /// 4 cancelled, 4 is discarded and its mark removed, and 5 is returned; null means every
    /// remaining handler was cancelled.
    /// </summary>
    private T GetNotCanceledWaitingTaskHandler()
    {
        T handler = waitingTaskQueue.Dequeue();
        while (cancelTaskIdList.Contains(handler.SId))
        {
            cancelTaskIdList.Remove(handler.SId);
            if (waitingTaskQueue.Count <= 0)
            {
                return null;
            }
            handler = waitingTaskQueue.Dequeue();

        }
        return handler;
    }

    /// <summary>
    /// initial properties
    /// </summary>
    protected virtual void InitProps()
    {
        taskIndex = 0;
        // Keeps a value already set through SetRunningTaskMaxNum, else defaults to 3; the timeout
        // likewise defaults to 60 seconds.
        runningTaskMaxNum = (runningTaskMaxNum <= 0) ? 3 : runningTaskMaxNum;
        taskTimeout = (taskTimeout <= 0) ? 60 : taskTimeout;
        

        if (taskHandlerList == null) taskHandlerList = new List<T>();
        else taskHandlerList.Clear();

        if (waitingTaskQueue == null) waitingTaskQueue = new Queue<T>();
        else waitingTaskQueue.Clear();

        if (cancelTaskIdList == null) cancelTaskIdList = new List<int>();
        else cancelTaskIdList.Clear();

        isInitProps = true;
    }
    

    protected T GetHandler()
    {
        // T needs a public parameterless constructor, or Activator.CreateInstance throws.
        return (T)Activator.CreateInstance(typeof(T));
    }

    protected void AddToTaskQueue(T hnd)
    {
        if (taskHandlerList.Count < runningTaskMaxNum)
        {
            hnd.currectTask = StartCoroutine(hnd.DoTask()); ;
            taskHandlerList.Add(hnd);
        }
        else
        {
            waitingTaskQueue.Enqueue(hnd);
        }
        // Incremented in both branches, so callers read taskIndex before calling to learn the new
        // task's id.
        taskIndex++;
    }

    #region public function
    /// <summary>
    /// set the number of the task which can run at the same time
    /// </summary>
    /// <param name="val"></param>
    public void SetRunningTaskMaxNum(int val)
    {
        if (val <= 0)
        {
            Debug.LogError("Max number cannot be smaller than 0");
            return;
        }
        runningTaskMaxNum = val;
    }
    /// <summary>
    /// set the timeout to all task
    /// </summary>
    /// <param name="sec"></param>
    public void SetTaskTimeout(int sec)
    {
        if (sec <= 0)
        {
            Debug.LogError("Timeout cannot be smaller than 0");
            return;
        }
        taskTimeout = sec;
    }
    /// <summary>
    /// Cancel a specified task
    /// </summary>
    /// <param name="id"></param>
    public void CancelTask(int id)
    {
        if (id >= taskIndex || id < 0)
        {
            Debug.LogError("Canceling a invalid id");
            return;
        }

        // Recorded even for running tasks; a queued handler with this id is skipped later in
        // GetNotCanceledWaitingTaskHandler.
        cancelTaskIdList.Add(id);

        foreach (T obj in taskHandlerList)
        {
            if (obj.SId == id)
            {
                CancelCoroutineTask(obj);
                obj.CancelTask();
                taskHandlerList.Remove(obj);
                // Leaving the loop right after Remove is required, since continuing a foreach over
                // a modified List throws.
                break;
            }
        }
    }
    /// <summary>
    /// Cancel all task
    /// </summary>
    public void CancelAllTask()
    {
        // Queued handlers are dropped without CancelTask being called on them.
        waitingTaskQueue.Clear();

        foreach (T obj in taskHandlerList)
        {
            CancelCoroutineTask(obj);
            obj.CancelTask();
        }

        taskHandlerList.Clear();
        cancelTaskIdList.Clear();
    }

    private void CancelCoroutineTask(T hnd)
    {
        if (hnd.currectTask != null)
        {
            StopCoroutine(hnd.currectTask);
            hnd.currectTask = null;
        }
    }

    /// <summary>
    /// Check the task is start running or not
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public bool IsTaskStarting(int id)
    {
        // Searches only running handlers, so a queued or already removed id returns false.
        foreach (T obj in taskHandlerList)
        {
            if (obj.SId == id)
            {
                return obj.IsTaskStarting;
            }
        }
        return false;
    }
    /// <summary>
    /// Check the task is finished or not 
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public bool IsTaskFinished(int id)
    {
        if (id >= taskIndex || id < 0)
        {
            Debug.LogError("Checking a invalid id");
            return false;
        }

        foreach (T obj in taskHandlerList)
        {
            if (obj.SId == id)
            {
                return obj.IsTaskFinished;
            }
        }

        foreach (T obj in waitingTaskQueue)
        {
            if (obj.SId == id)
            {
                return obj.IsTaskFinished;
            }
        }
        // An id in range found in neither collection is treated as finished, which covers
        // completed tasks already removed and cancelled ones.
        return true;
    }
    /// <summary>
    /// Check the task is running or not.
    /// 
    /// true : the task is waiting for running
    /// 
    /// false: the task is running or finished or canceled
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public bool IsWaitingToStart(int id)
    {
        foreach (T obj in waitingTaskQueue)
        {
            if (obj.SId == id)
            {
                return true;
            }
        }
        return false;
    }
    #endregion

}
