/*
 * Shows Blockly print output in an on-screen scrolling text panel. While the runner is Running,
 * one pending entry per frame is popped from DebugPrintBroker, timestamped and queued. The whole
 * queue is then re-joined into the label, dropping the oldest entries to stay within the character
 * cap. Stopping discards entries still waiting in the broker and halts fetching, and the clear
 * button empties only what is already shown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UBlockly;
using UBlockly.UGUI;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

public class LogConsolView : UToolbox.MonoSingleton<LogConsolView>
{
    public Text debugLabel;
    public ScrollRect scrollRect;
    public Button btnClear;

    Queue<string> logQueue = new Queue<string>();
    /// <summary>
    /// Cap on the joined text, which counts the newline added after each entry.
    /// </summary>
    private int maxLogCharactors = 10000;
    private bool isFetching = false;
    private DebugPrintBroker logger => DebugPrintBroker.Instance;

    public int CurrentLogLength
    {
        get
        {
            return this.debugLabel.text.Length;
        }
    }

    void Awake()
    {
        this.btnClear.onClick.AddListener(() =>
        {
            this.Reset();
        });

        AddListener();
    }

    void AddListener()
    {
        Observable
            .EveryUpdate()
            .Subscribe(_ =>
            {
                // At most one entry is popped per frame, so a burst of logs drains over several
                // frames.
                if (logger.HasLog() && isFetching)
                {
                    var log = GetCurrentTime() + " " + logger.PopLog();
                    this.logQueue.Enqueue(log);

                    var allLogStr = LoggerToStr();
                    // Oldest entries go first. With 9,990 characters shown and a new 30-character
                    // line, front entries are dropped until the total is at most 10,000. A single
                    // entry longer than the cap empties the queue and leaves an empty label.
                    while (allLogStr.Length > this.maxLogCharactors)
                    {
                        logQueue.Dequeue();
                        allLogStr = LoggerToStr();
                    }

                    UpdateText(allLogStr);
                }
            })
            .AddTo(this);

        // Scrolls to the bottom each time the panel turns from hidden to shown, because UpdateText
        // only scrolls while the panel is active.
        Observable.EveryEndOfFrame()
            .Select(_ => this.gameObject.activeInHierarchy)
            .DistinctUntilChanged()
            .Where(isShow => isShow == true)
            .Subscribe(_ => AutoSetScrollDown())
            .AddTo(this);

        // 观测 BlocklyUI Running
        BlocklyUI.runnerState.Subscribe(state =>
        {
            switch (state)
            {
                case BlocklyRunnerState.Stop:
                    ClearPreviousLogHistory();
                    this.isFetching = false;
                    break;

                case BlocklyRunnerState.Running:
                    this.isFetching = true;
                    break;
            }
        }).AddTo(this);
    }

    string LoggerToStr()
    {
        return logQueue.Aggregate<string, string>("", (total, newValue) => total + newValue + "\n");
    }

    // public function to show text in UI
    public void UpdateText(string msg)
    {
        debugLabel.text = msg;

        if (this.gameObject.activeInHierarchy)
        {
            // A coroutine can only start on an active object, hence the check; the scroll waits
            // until the end of the frame in which the text changed.
            StartCoroutine(DelayToScrollToBottom());
        }
    }

    void ClearPreviousLogHistory()
    {
        DebugPrintBroker.Instance.Clear();
    }

    private IEnumerator DelayToScrollToBottom()
    {
        yield return new WaitForEndOfFrame();

        AutoSetScrollDown();
    }

    private void AutoSetScrollDown()
    {
        this.scrollRect.verticalNormalizedPosition = 0;
    }

    string GetCurrentTime()
    {
        return "[" + System.DateTime.Now.ToString("HH:mm:ss") + "]";
    }

    public void SetVisible(bool flag)
    {
        this.gameObject.SetActive(flag);
    }

    /// <summary>
    /// Handles the state the same way as the runnerState subscription, for callers that push the
    /// state directly.
    /// </summary>
    public void UpdateBlocklyRunnerStatus(BlocklyRunnerState args)
    {
        switch (args)
        {
            case BlocklyRunnerState.Stop:
                this.ClearPreviousLogHistory();
                this.isFetching = false;
                break;

            case BlocklyRunnerState.Running:
                this.isFetching = true;
                break;
        }
    }

    /// <summary>
    /// Leaves the broker's pending entries alone, so they still appear once fetching resumes.
    /// </summary>
    public void Reset()
    {
        this.logQueue.Clear();
        this.debugLabel.text = "";
    }
}
