using System.Collections;
using Roost;
using UnityEngine;
using UnityEngine.UI;
using Debug = Roost.Debug;

/// <summary>
/// Title state: shows a logo on black, waits, blurs the camera, makes sure a menu level is loaded,
/// then calls m_onPlay.
/// </summary>
public class GameState_Title : GameState_OfflineShellUI
{
	private readonly System.Action m_onPlay;
	
	private LoadingScreen m_loadingScreen = null;

	public GameState_Title(System.Action onPlay) : base()
	{
		Debug.Assert(null != onPlay);
		
		m_onPlay = onPlay;
	}

	protected override Panel InitializeUI()
	{
		m_loadingScreen = UIManager.Instance.CreatePanel<LoadingScreen>(UIManager.Instance.PanelPrefabs.LoadingScreen);
		Debug.Assert(null != m_loadingScreen);

		m_loadingScreen.Title.text = string.Empty;
		m_loadingScreen.Tip.text = string.Empty;
		
		m_loadingScreen.BlackBackground.gameObject.SetActive(true);
		m_loadingScreen.ImageBackground.gameObject.SetActive(false);
		
		m_loadingScreen.Logo.gameObject.SetActive(true);
		
		// Do not enable spinner.
		m_loadingScreen.Spinner.SetActive(false);

		return m_loadingScreen;
	}

	protected override IEnumerator RunState()
	{
		// Wait until the next draw frame where all the old scene's stuff has been destroyed.
		yield return new WaitForEndOfFrame();

		// Keeps the logo on screen for 2.5 seconds before continuing.
		yield return new WaitForSeconds(2.5f);
		
		// Blur out the background.
		GameManager.Instance.PlayerCamera.DepthOfField.enabled = true;
		
		LevelDefinition levelDefinition = ApplicationManager.Instance.GetCurrentLevelDefinition();
		// A missing or unplayable current level is swapped for a random menu level; a playable one
		// is kept as the backdrop.
		if (null == levelDefinition || !levelDefinition.IsPlayable)
		{
			// Load new random level
			ApplicationManager.Instance.LoadLevel(ApplicationManager.Instance.GetRandomMenuLevelDefinition());

			// Wait a couple of frames for all onDestroys to complete and for the new scene to start,
			//  so the client can specify the correct state.
			yield return new WaitForEndOfFrame();
			// Two end-of-frame waits: one for old objects to be destroyed and one for the new
			// scene to start before m_onPlay runs.
			yield return new WaitForEndOfFrame();
		}

		// Only proceed once the scene is up and running.
		Debug.Assert(null != m_onPlay);
		m_onPlay();

		yield break;
	}
}
