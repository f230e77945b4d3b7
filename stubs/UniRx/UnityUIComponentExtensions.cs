// Stand-in for UniRx (UniRx): the uGUI extensions the project calls (Button clicks and InputField text
// as streams, a bool stream driving Selectable.interactable).
using System;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UniRx
{
    public static class UnityUIComponentExtensions
    {
        /// <summary>One Unit for each click of the button.</summary>
        public static IObservable<Unit> OnClickAsObservable(this Button button)
        {
            return Observable.Create<Unit>(observer =>
            {
                UnityAction handler = () => observer.OnNext(Unit.Default);
                button.onClick.AddListener(handler);
                return Disposable.Create(() => button.onClick.RemoveListener(handler));
            });
        }

        /// <summary>The current text first, then each change of it.</summary>
        public static IObservable<string> OnValueChangedAsObservable(this InputField inputField)
        {
            return Observable.Create<string>(observer =>
            {
                UnityAction<string> handler = observer.OnNext;
                observer.OnNext(inputField.text);
                inputField.onValueChanged.AddListener(handler);
                return Disposable.Create(() => inputField.onValueChanged.RemoveListener(handler));
            });
        }

        public static IDisposable SubscribeToInteractable(this IObservable<bool> source, Selectable selectable)
        {
            return source.Subscribe(x => selectable.interactable = x);
        }
    }
}
