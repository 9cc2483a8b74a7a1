using UnityEngine;

using System.Collections;
using System.Collections.Generic;
using System.Linq;

// GateAction
//
// Completes when a number of other triggered actions complete
// 
// This exists because we can only hook up UnityActions that take no arguments
// which excludes the Unity TriggeredEvent which takes a string argument.
//
public class GateAction : LevelLoadedAction
{
    [SerializeField]
    private bool m_andGate = true;

    [SerializeField]
    private TriggeredAction[] m_actions = new TriggeredAction[0];

    protected override void OnActivated()
    {
        StartCoroutine( WaitForCompletion() );
    }

    private IEnumerator WaitForCompletion()
    {
        while( true )
        {
            // Null entries are dropped on each poll. If every entry is null, the AND gate passes
            // at once and the OR gate never passes.
            IEnumerable<TriggeredAction> actions = m_actions.Where( action => action != null );
            if( m_andGate )
            {
                if( actions.All( action => action.IsComplete() ) )
                    break;
            }

            if( !m_andGate )
            {
                if( actions.Any( action => action.IsComplete() ) )
                    break;
            }

            yield return new WaitForEndOfFrame();
        }

        Complete();
    }
}
