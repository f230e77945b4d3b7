/*
 * Shows the login page as a state. The view is created from its resource path on StateInit and
 * hands its mediator back through the first Setup callback into basicMediator; it is disposed when
 * the state ends.
 */
using UnityEngine;

public class LoginState : StateBase
{
    LoginView view;
    public LoginState(StateMachine stateMachine) : base(stateMachine)
    {
        StateName = "LoginState";
    }

    public override void StateInit()
    {
        base.StateInit();

        view = UICreator.Instance.CreateView("Page/LoginPage/LoginPage") as LoginView;

        view.Setup(_mediator =>
        {
            basicMediator = _mediator;
        },
        () =>
        {
        }
        );
    }


    public override void StateUpdate()
    {
        base.StateUpdate();
    }

    public override void StateDispose()
    {
        view.Dispose();
        base.StateDispose();
    }
}
