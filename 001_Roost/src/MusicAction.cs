using UnityEngine;

// MusicAction
//
// Sets the music for the next encounter
//
public class MusicAction : TriggeredAction
{
    [SerializeField] private MusicTrack m_music;

    protected override void OnActivated()
    {
        if( m_music != null )
        {
            GameManager.Instance.PlayMusic( m_music );
        }

        Complete();
    }
}
