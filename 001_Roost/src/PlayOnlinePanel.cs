/*
 * Holds four button references for the online play menu and adds no behavior to Panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayOnlinePanel : Panel 
{
	public Button QuickGameButton;
	public Button JoinNewGameButton;
	public Button PlayFriendsButton;
	public Button BackButton;
}
