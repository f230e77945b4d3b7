/*
 * A MonoBehaviour whose Setup stores a setup and a dispose callback, and whose Dispose fires the
 * dispose callback and then destroys its parent object.
 */
using System;
using UnityEngine;

public class BasicUI : MonoBehaviour
{
    public Action<BasicMediator> OnSetupComplete;
    public Action OnDisposeComplete;

    public virtual void Setup(Action<BasicMediator> OnSetup, Action OnDispose)
    {
        // The handlers are added with +=, so calling Setup twice makes each handler run twice.
        OnSetupComplete += OnSetup;
        OnDisposeComplete += OnDispose;
    }

    public virtual void Dispose()
    {
        OnDisposeComplete?.Invoke();
        // This destroys the parent GameObject, which takes this component with it, so the UI must
        // sit under a parent.
        Destroy(transform.parent.gameObject);
    }
}
