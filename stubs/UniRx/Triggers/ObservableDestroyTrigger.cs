// Stand-in for UniRx (UniRx.Triggers): ObservableDestroyTrigger, the component through which AddTo
// disposes subscriptions when its GameObject is destroyed.
using System;
using UnityEngine;

namespace UniRx.Triggers
{
    public class ObservableDestroyTrigger : MonoBehaviour
    {
        readonly CompositeDisposable disposablesOnDestroy = new CompositeDisposable();

        public void AddDisposableOnDestroy(IDisposable disposable)
        {
            disposablesOnDestroy.Add(disposable);
        }

        void OnDestroy()
        {
            disposablesOnDestroy.Dispose();
        }
    }
}
