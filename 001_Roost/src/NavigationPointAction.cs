/*
 * Triggered action that, depending on m_state, either starts a navigation point system and
 * completes once it goes inactive, or deactivates it and completes at once. If no system is
 * assigned, it logs an error and completes anyway.
 */
using UnityEngine;

using System.Collections;
using System.Collections.Generic;


// NavigationPointAction
//
// Turns a navigation point system on and waits for it to finish, or turns it off
//
public class NavigationPointAction : TriggeredAction
{
    [SerializeField]
    private NavigationPointSystem m_navigationPointSystem;

    [SerializeField]
    private bool m_state = true;

    protected override void OnActivated()
    {
        if(m_navigationPointSystem != null )
        {
            if( m_state )
            {
                StartCoroutine( WaitForNavigationSystem() );
            }
            else
            {
                m_navigationPointSystem.Deactivate();
                Complete();
            }
        }
        else
        {
            Debug.LogError( "No navigation point system hooked up to NavigationPointAction " + gameObject.name );
            Complete();
        }
    }

    private IEnumerator WaitForNavigationSystem()
    {
        Roost.Debug.Assert( m_navigationPointSystem != null );
        // Activating a system that is already active would trip this assert as well as the one in
        // Activate.
        Roost.Debug.Assert( m_navigationPointSystem.Active == false );
        
        m_navigationPointSystem.Activate();

        // Polled each frame; Active is cleared when every player finishes or when Deactivate is
        // called elsewhere.
        while( m_navigationPointSystem.Active == true )
        {
            yield return new WaitForEndOfFrame();
        }

        Complete();
    }
}
