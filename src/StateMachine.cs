/*
 * A minimal integer-keyed state machine. changeState only queues a state. runStates promotes the
 * queued state, calls its handler with a first-frame flag, and applies any change the handler
 * queued so the next call starts the new state. The value -1 means "none" and cannot be used as a
 * state id.
 */
using UnityEngine;
using System.Collections.Generic;

public class StateMachine 
{
    public delegate void stateHandler(bool bFirstFrame);

    protected int miNextState;
    protected int miCurState;
    protected bool mbFirstFrame;

    private Dictionary<int, stateHandler> mStateHandlers = new Dictionary<int, stateHandler>();

    public StateMachine()
    {
        miNextState = -1;
        miCurState = -1;
        mbFirstFrame = false;
    }

    public void registerStateHandler( int state, stateHandler fn )
    {
        mStateHandlers[state] = fn;
    }

    /// <summary>
    /// Compares only with the current state, not with one already queued; without the flag,
    /// re-entering the current state restarts it with a first frame.
    /// </summary>
    public void changeState(int newState, bool bIgnoreIfAlreadyInState)
    {
        if (bIgnoreIfAlreadyInState && newState == miCurState)
        {
            return;
        }
        changeState(newState);
    }

    public void changeState( int newState )
    {
        miNextState = newState;
    }

    public int currentState()
    {
        return miCurState;
    }

    public void runStates()
    {
        if (miNextState != -1)
        {
            mbFirstFrame = true;
            miCurState = miNextState;
            miNextState = -1;
        }

        if (miCurState != -1)
        {
            // Indexing throws for an unregistered state, so every state passed to changeState
            // needs a handler.
            stateHandler curState = mStateHandlers[miCurState];
            if (curState != null)
            {
                curState.Invoke(mbFirstFrame);
            }

            mbFirstFrame = false;

            //If someone changed the state during the above state loop repeat it for this loop/frame
            if( miNextState != -1 )
            {
                mbFirstFrame = true;
                miCurState = miNextState;
                miNextState = -1;
            }

        }
    }
}
