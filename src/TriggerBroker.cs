/*
 * Holds one shared set of click, gyro and time triggers, created on first access to Instance.
 * BehaviourFactory registers events on these triggers, and the Invoke and Cancel methods pass
 * input on to them.
 */
using Behaviour;
using UnityEngine;

public class TriggerBroker
{
    static TriggerBroker instance;
    public static TriggerBroker Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new TriggerBroker();
            }

            return instance;
        }
        private set { }
    }

    public TriggerClick clickTrigger = new TriggerClick();
    public TriggerGyro gyroTrigger = new TriggerGyro();
    public TriggerTime timeTrigger = new TriggerTime();

    /// <summary>
    /// Replaces all three triggers with new ones, which drops every registered event.
    /// </summary>
    public void Reset()
    {
        clickTrigger = new TriggerClick();
        gyroTrigger = new TriggerGyro();
        timeTrigger = new TriggerTime();
    }

    /// <summary>
    /// Each forwarder passes its input on only when the matching trigger field is not null.
    /// </summary>
    public void InvokeTime(int time)
    {
        if (timeTrigger != null)
        {
            timeTrigger.OnTime(time);
        }
    }
    public void InvokeGyro(Quaternion rotation)
    {
        if (gyroTrigger != null)
        {
            gyroTrigger.OnGyro(rotation);
        }
    }
    public void InvokeClick(string objID)
    {
        if (clickTrigger != null)
        {
            clickTrigger.OnClick(objID);
        }
    }

    public void CancelClick(string objID)
    {
        if (clickTrigger != null)
        {
            clickTrigger.OnCancel(objID);
        }
    }
}
