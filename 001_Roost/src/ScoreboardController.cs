/*
 * Fills the scoreboard rows from game data each time Update is called. Valid players are ranked by
 * score, highest first. Every row is hidden and then shown again for the next ranked player whose
 * character is found by its Photon view ID, and the local player's row is highlighted.
 */
using System.Linq;
using Roost;

public class ScoreboardController
{
    readonly Scoreboard m_scoreboardOverlay;

    public ScoreboardController(Scoreboard scoreboardOverlay)
    {
        m_scoreboardOverlay = scoreboardOverlay;
    }

    public void Update(GameData data)
    {
        Debug.Assert(data != null);

        var rankedPlayers = data.Players.Where(player => player.ValidPlayer).OrderByDescending(player => player.Transient.Score).ToArray();

        int i = 0;
        int playerIndex = 0;
        for (; i < m_scoreboardOverlay.Entries.Length; ++i)
        {
            m_scoreboardOverlay.Entries[i].gameObject.SetActive(false);

            PlayerData playerData = null;
            PlayerCharacter character = null;
            // playerIndex moves on once per row, so a ranked player whose character is not found
            // leaves its row hidden instead of being skipped; rows beyond the ranked players stay
            // hidden.
            if (playerIndex < rankedPlayers.Length)
            {
                playerData = rankedPlayers[playerIndex];
                if (playerData != null)
                {
                    character = Util.GetComponentFromPhotonViewID<PlayerCharacter>(playerData.CharacterPhotonViewID);
                }
                ++playerIndex;
            }

            if (playerData != null && character != null)
            {
                Debug.Assert(m_scoreboardOverlay.Entries[i] != null);
                var entry = m_scoreboardOverlay.Entries[i];
                entry.gameObject.SetActive(true);
                entry.Highlight.SetActive(character == GameManager.Instance.LocalPlayer);
                entry.PlayerName.text = playerData.DisplayName;
                entry.CharacterPortrait.sprite = character.GetCharacterPortraitSprite();
                entry.Score.text = playerData.Transient.Score.ToString();
                entry.Kills.text = playerData.Transient.Kills.ToString();
                entry.Deaths.text = playerData.Transient.Deaths.ToString();
            }
        }
    }
}
