/// <summary>
/// Runs the home page as a state. StateInit creates the view from its resource path and stores the
/// mediator the view passes to its Setup callback; StateDispose disposes that view before the base
/// cleanup.
/// </summary>
public class HomeState : StateBase
{
    HomeView view;
    public HomeState(StateMachine stateMachine) : base(stateMachine)
    {
        StateName = "HomeState";
    }

    public override void StateInit()
    {
        base.StateInit();

        view = UICreator.Instance.CreateView("Page/HomePage/HomePage") as HomeView;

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
