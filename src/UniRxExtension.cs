using System;
using UniRx;
using UnityEngine;

public static class UniRxExtension
{
    /// <summary>
    /// Shows the component's object while the latest value of the stream is true.
    /// </summary>
    public static IDisposable SubscribeToShow(this IObservable<bool> source, Component component)
    {
        return source.Subscribe(component.gameObject.SetActive);
    }
}
