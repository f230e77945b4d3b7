/*
 * Shows the init page as a state. The view is created from its resource path on StateInit and
 * hands its mediator back through the first Setup callback into basicMediator; it is disposed when
 * the state ends.
 */
using UnityEngine;

public class InitState : StateBase
{
    InitView view;
    public InitState(StateMachine stateMachine) : base(stateMachine)
    {
        StateName = "InitState";
    }

    public override void StateInit()
    {
        base.StateInit();

        view = UICreator.Instance.CreateView("Page/InitPage/InitPage") as InitView;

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
