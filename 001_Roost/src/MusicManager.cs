/*
 * Plays the music track whose ID is in the application data, switching, crossfading and retiring
 * tracks each frame, and sets the mixer volumes from the player's settings. Each TrackPlayer owns
 * its own AudioSource on this object and a coroutine keeper that plays an optional intro and then
 * the main clip. When the desired track ID changes, the current player is stopped, with a fade or
 * at once, and a new one becomes primary, so several players can overlap during a fade. Players
 * that flag themselves as finished are cleaned up and dropped from the list in the same Update.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using Roost;
using Debug = Roost.Debug;

[PersistantSingleton]
public class MusicManager : Singleton_MonoBehaviour<MusicManager>
{
	/// <summary>
	/// Owns one AudioSource and plays one track; ShouldCleanUp becomes true after a fade or an
	/// immediate stop, and the manager then calls CleanUp.
	/// </summary>
	public class TrackPlayer
	{
		public TrackPlayer(AudioSource audioSource, MusicTrack track)
		{
			ShouldCleanUp = false;

			m_audioSource = audioSource;
			m_musicTrack = track;

			m_coroutineKeeper = CoroutineKeeper.Create();

			Debug.Assert(m_audioSource != null);
			Debug.Assert(m_musicTrack != null);

			m_coroutineKeeper.StartCoroutine(this.PlayTrack());
		}

		public bool ShouldCleanUp
		{
			get;
			private set;
		}

		public string TrackID
		{
			get { return m_musicTrack.ID; }
		}

		/// <summary>
		/// The fade factor scales the track's own volume; for example, a track volume of 0.8
		/// halfway through a fade plays at 0.4.
		/// </summary>
		public void Update()
		{
			m_audioSource.volume = m_fadeOutVolume * m_musicTrack.Volume;
		}

		/// <summary>
		/// With no fade the player is only flagged, so the sound stops when the manager calls
		/// CleanUp in the same Update.
		/// </summary>
		public void Stop(bool fadeOut)
		{
			if (fadeOut)
			{
				m_coroutineKeeper.StartCoroutine(this.FadeOut());
			}
			else
			{
				ShouldCleanUp = true;
			}
		}

		/// <summary>
		/// The main clip starts after a wait for the intro's length, and its loop flag comes from
		/// the track, so a non-looping track plays once and then goes silent without being cleaned
		/// up.
		/// </summary>
		private IEnumerator PlayTrack()
		{
			if (m_musicTrack.IntroClip != null)
			{
				m_audioSource.clip = m_musicTrack.IntroClip;
				m_audioSource.Play();
				yield return new WaitForSeconds(m_musicTrack.IntroClip.length);
			}

			m_audioSource.loop = m_musicTrack.Looping;
			m_audioSource.clip = m_musicTrack.MainClip;
			m_audioSource.Play();
		}

		/// <summary>
		/// The fade factor drops from 1 to 0 over kFadeTimeSeconds, and the player is flagged for
		/// cleanup only once the timer has elapsed.
		/// </summary>
		private IEnumerator FadeOut()
		{
			var fadeoutTimer = new Roost.Timer(kFadeTimeSeconds);

			while (!fadeoutTimer.HasElapsed)
			{
				m_fadeOutVolume = 1f - fadeoutTimer.Progress01;
				yield return new WaitForEndOfFrame();
			}

			ShouldCleanUp = true;
		}

		/// <summary>
		/// Destroys the AudioSource component and releases the keeper, which stops the intro wait
		/// or the fade; the player cannot be used again after this.
		/// </summary>
		public void CleanUp()
		{
			Debug.Assert(m_audioSource != null);
			Debug.Assert(m_coroutineKeeper != null);

			m_audioSource.enabled = false;
			GameObject.Destroy(m_audioSource);
			m_audioSource = null;

			m_coroutineKeeper.StopAllCoroutines();
			m_coroutineKeeper.Release();
			m_coroutineKeeper = null;
		}

		private AudioSource m_audioSource;
		private MusicTrack m_musicTrack;
		private Roost.CoroutineKeeper m_coroutineKeeper;

		/// <summary>
		/// Stays at 1 unless FadeOut is running.
		/// </summary>
		private float m_fadeOutVolume = 1f;
	}

	//  kFadeTimeSeconds - Time in seconds that it takes to Fade from one MusicTrack to another.
	const float kFadeTimeSeconds = 2f;

	public const int kInvalidDuckID = -1;

	#region Mixer Parameters
	const string kVoiceVolumeKey = "volumeVoice";
	const string kSFXVolumeKey = "volumeSFX";
	const string kUIVolumeKey = "volumeUI";
	const string kMusicVolumeKey = "volumeMusic";
	#endregion

	#region Editor Defined Variables
	[Header("Mixer Snapshots")]
	[SerializeField]
	AudioMixerSnapshot m_snapshotNormal = null;

	//  Snapshot used for InGameUI mode.  Music track is not played, 
	//  a different bed of audio is played while speech is ducked.
	[SerializeField]
	AudioMixerSnapshot m_snapshotInGameUI = null;

	[Header("Mixer Groups")]
	[SerializeField]
	AudioMixer m_masterMixer = null;

	[SerializeField]
	AudioMixerGroup m_musicMixerGroup = null;
	#endregion

	TrackPlayer m_primaryTrack = null;
	List<TrackPlayer> m_currentTracks = new List<TrackPlayer>();

	#region monobehaviour
	private void Awake()
	{
		InitializeSingletonInstance(this);
	}

	/// <summary>
	/// The track ID in the application data is the only input; changing it switches the music on
	/// the next frame.
	/// </summary>
	private void Update()
	{
		string targetMusicTrack = ApplicationManager.Instance.Data.MusicTrackID;

		// If we are updating an exiting track ...
		if (m_primaryTrack != null)
		{
			//  We need to check to see if we have changed our music track multiple times
			//  in the past frame due do host migration cascade issues...
			if (String.Compare(m_primaryTrack.TrackID, targetMusicTrack) != 0)
			{
				MusicTrack track = GameManager.Instance.GameplayDatabase.MusicDatabase.Find(targetMusicTrack);

				if (track != null)
				{
					// The incoming track's Crossfade flag decides whether the old track fades out
					// while the new one starts, or is cut at once.
					m_primaryTrack.Stop(track.Crossfade);
					m_primaryTrack = AddNewTrack(track);
				}
				else
				{
					// An ID that the database does not know fades the music out and leaves no
					// primary track.
					m_primaryTrack.Stop(true);
					m_primaryTrack = null;
				}
			}
		}
		else if (!string.IsNullOrEmpty(targetMusicTrack))
		{
			Debug.Assert(m_primaryTrack == null);

			MusicTrack track = GameManager.Instance.GameplayDatabase.MusicDatabase.Find(targetMusicTrack);

			if (track != null)
			{
				m_primaryTrack = this.AddNewTrack(track);
			}
		}

		//  Update any tracks
		foreach (var trackPlayer in m_currentTracks)
		{
			// A player flagged during this loop is cleaned up right away and is removed from the
			// list just after.
			Debug.Assert(!(trackPlayer == null));
			trackPlayer.Update();

			if (trackPlayer.ShouldCleanUp)
				trackPlayer.CleanUp();
		}

		//  Cleanup finished tracks.  Non-finished tracks remain.
		m_currentTracks.RemoveAll(delegate(TrackPlayer trackPlayer) { return trackPlayer.ShouldCleanUp; });

		//  Cleanup primary track if finished.  Since track could be in current tracks list, 
		//  we don't want to get stuck on the line above.
		if (m_primaryTrack != null && m_primaryTrack.ShouldCleanUp)
			m_primaryTrack = null;

		//  Update mixer parameters
		if (null != m_masterMixer)
		{
			// A setting of 0 or less maps to -80 dB instead of the minimum, so it gives silence;
			// the UI group follows the SFX setting.
			m_masterMixer.SetFloat(kVoiceVolumeKey, TransformVolume_dB(ApplicationManager.Instance.Profile.Settings.VoiceVolume, GlobalSettings.MinVoicedB, GlobalSettings.MaxVoicedB, -80f));
			m_masterMixer.SetFloat(kSFXVolumeKey, TransformVolume_dB(ApplicationManager.Instance.Profile.Settings.SFXVolume, GlobalSettings.MinSFXdB, GlobalSettings.MaxSFXdB, -80f));
			m_masterMixer.SetFloat(kUIVolumeKey, TransformVolume_dB(ApplicationManager.Instance.Profile.Settings.SFXVolume, GlobalSettings.MinSFXdB, GlobalSettings.MaxSFXdB, -80f));
			m_masterMixer.SetFloat(kMusicVolumeKey, TransformVolume_dB(ApplicationManager.Instance.Profile.Settings.MusicVolume, GlobalSettings.MinMusicdB, GlobalSettings.MaxMusicdB, -80f));
		}
	}

	/// <summary>
	/// For example, with t 0.5, min -30 and max 0 the result is -15 dB; Mathf.Lerp clamps t, so
	/// values above 1 give max.
	/// </summary>
	float TransformVolume_dB(float t, float min, float max, float absoluteZero)
	{
		if (t <= 0f)
			return absoluteZero;
		else
			return Mathf.Lerp(min, max, t);
	}
	#endregion

	TrackPlayer AddNewTrack(MusicTrack musicTrack)
	{
		Debug.Assert(musicTrack != null);

		// Each track gets its own AudioSource so that an outgoing and an incoming track can play
		// together during a crossfade.
		AudioSource audioSource = this.gameObject.AddComponent<AudioSource>();
		Debug.Assert(audioSource != null);
		audioSource.outputAudioMixerGroup = m_musicMixerGroup;

		TrackPlayer trackPlayer = new TrackPlayer(audioSource, musicTrack);
		m_currentTracks.Add(trackPlayer);
		return trackPlayer;
	}

	#region Track Prefference Functions
	/// <summary>
	/// Both snapshot methods blend over 0.1 seconds and do nothing when the snapshot is not
	/// assigned.
	/// </summary>
	public void TransitionToNormalSnapshot()
	{
		if (null != m_snapshotNormal)
			m_snapshotNormal.TransitionTo(0.1f);
	}

	public void TransitionToInGameUISnapshot()
	{
		if (null != m_snapshotInGameUI)
			m_snapshotInGameUI.TransitionTo(0.1f);
	}
	#endregion
}
