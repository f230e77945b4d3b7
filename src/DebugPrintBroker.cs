using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Collects the log messages of the program (Application.logMessageReceived) for the logic
/// editor's console, which takes them one at a time while a program runs.
/// </summary>
public class DebugPrintBroker
{
    private static DebugPrintBroker instance;

    public static DebugPrintBroker Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new DebugPrintBroker();
            }
            return instance;
        }
    }

    /// <summary>
    /// Older messages are dropped beyond this many, as nobody may be taking them.
    /// </summary>
    private const int MaxLogs = 1000;

    private readonly Queue<string> logs = new Queue<string>();

    private DebugPrintBroker()
    {
        Application.logMessageReceived += OnLogMessage;
    }

    private void OnLogMessage(string condition, string stackTrace, LogType type)
    {
        lock (logs)
        {
            logs.Enqueue(condition);
            if (logs.Count > MaxLogs)
            {
                logs.Dequeue();
            }
        }
    }

    public bool HasLog()
    {
        lock (logs)
        {
            return logs.Count > 0;
        }
    }

    /// <summary>
    /// The oldest message not yet taken; null when there is none.
    /// </summary>
    public string PopLog()
    {
        lock (logs)
        {
            return logs.Count > 0 ? logs.Dequeue() : null;
        }
    }

    public void Clear()
    {
        lock (logs)
        {
            logs.Clear();
        }
    }
}
