/*
 * Builds the edit page the first time the state machine runs this state. It keeps the mediator
 * that the view hands to its Setup callback in basicMediator, and disposes the view before the
 * base cleanup.
 */
using UnityEngine;

public class EditState : StateBase
{
    public EditView view;
    public EditState(StateMachine stateMachine) : base(stateMachine)
    {
        StateName = "EditState";
    }
    public override void StateInit()
    {
        base.StateInit();

        view = UICreator.Instance.CreateView("Page/EditPage/EditPage") as EditView;

        view.Setup(_mediator =>
        {
            basicMediator = _mediator;
        },
        () =>
        {
        }
        );
    }

    public override void StateDispose()
    {
        view.Dispose();
        base.StateDispose();
    }
}
