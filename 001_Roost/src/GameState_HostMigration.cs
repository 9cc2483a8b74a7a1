/*
 * Loads the level again after the host leaves, showing a notice on the loading screen for five
 * seconds first when one exists, and then running the normal GameState_Load load.
 */
using System.Collections;
using UnityEngine;
using Photon;

public class GameState_HostMigration : GameState_Load
{
	public GameState_HostMigration()
	{
	}

	protected override IEnumerator Load()
	{
        if (m_loadingScreen != null)
        {
            m_loadingScreen.Title.text = "PREVIOUS HOST DISCONNECTED\nTRANSFERRING CONTROL TO NEW HOST\nPLEASE WAIT";
            yield return new WaitForSeconds(5f);
        }
        
		// The base load runs through this state's keeper, and waiting on it keeps this coroutine
		// alive until the load finishes.
		yield return m_coroutineKeeper.StartCoroutine(base.Load());
	}
}
