/*
 * Base for the page states: keeps the owning StateMachine and the page mediator, and offers empty
 * virtual init, update and dispose hooks that StateMachine calls.
 */
using UnityEngine;

public class StateBase
{
    public BasicMediator basicMediator;
    protected StateMachine stateMachine;

    public StateBase(StateMachine stateMachine)
    {
        this.stateMachine = stateMachine;
    }

    public string StateName { get => stateName; set => stateName = value; }

    string stateName = "SatusBase";

    public virtual void StateInit()
    {

    }
    public virtual void StateUpdate()
    {

    }
    public virtual void StateDispose()
    {

    }
}
