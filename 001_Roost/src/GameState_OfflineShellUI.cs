using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Roost;
using Debug = Roost.Debug;

/// <summary>
/// Base for menu states that draw through one PanelController; subclasses supply the panel through
/// InitializeUI or replace CreatePanelController.
/// </summary>
public abstract class GameState_OfflineShellUI : GameState
{
	private PanelController m_panelController = null;

	protected GameState_OfflineShellUI() : base()
	{
	}

	public override void Initialize(GameState previousGameState)
	{
		base.Initialize(previousGameState);
		
		// Instantiate a panel controller that is in charge of drawing the UI for the current state.
		m_panelController = CreatePanelController();
		Debug.Assert(null != m_panelController);
		// The controller is created and initialized before RunState starts, so subclass coroutines
		// can rely on the UI being present.
		m_panelController.Initialize();
		
		// Start the coroutine that runs any state logic beyond the UI.
		m_coroutineKeeper.StartCoroutine(RunState());
	}

	public override void Update()
	{
		Debug.Assert(null != m_panelController);

		m_panelController.Update();
	}

	public override void OnEndState(GameState nextGameState)
	{
		// Null check because OnEndState may run even when Initialize did not finish creating the
		// controller.
		if (m_panelController != null)
		{
			m_panelController.CleanUp();
		}
		
		base.OnEndState (nextGameState);
	}

	private IEnumerator RunStateWapper()
	{
		// Allow the child to have a coroutine doing stuff during its context (beyond UI)
		yield return m_coroutineKeeper.StartCoroutine(RunState());
	}

	protected abstract Panel InitializeUI();
	
	/// <summary>
	/// The default builds the controller from InitializeUI; overriding this means InitializeUI is
	/// never called by the base class.
	/// </summary>
	protected virtual PanelController CreatePanelController()
	{
		return new PanelController(InitializeUI());
	}
	
	protected virtual IEnumerator RunState()
	{
		yield break;
	}
}
