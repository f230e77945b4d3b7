/*
 * Shows the loading icon and runs the base setup, then creates an InitMediator, passes it to the
 * setup callback and starts its update check; Dispose releases the mediator before the base.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class InitView : BasicUI
{
    public RawImage loadingIcon;

    private InitMediator mediator;

    public override void Setup(Action<BasicMediator> OnSetup, Action OnDispose)
    {
        SwitchLoadingIcon(true);
        base.Setup(OnSetup, OnDispose);

        mediator = new InitMediator(this);
        OnSetupComplete.Invoke(mediator);
        mediator.CheckUpdate();
    }

    public void SwitchLoadingIcon(bool flag)
    {
        loadingIcon.gameObject.SetActive(flag);
    }

    public override void Dispose()
    {
        mediator.Dispose();
        base.Dispose();
    }
}
