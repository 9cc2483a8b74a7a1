/*
 * Asset listing music tracks, with title and lobby tracks as fields.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Databases/MusicDatabase")]
public class MusicDatabase : ObjectDatabase<MusicTrack>
{
	// Specific music definitions

	public MusicTrack TitleMusic;

	public MusicTrack LobbyMusic;
}
