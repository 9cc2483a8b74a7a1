/*
 * Keeps the player's lifetime stats, unlocked achievements, game settings and video settings, and
 * decides when they are saved. Initialize must run first, while online: it loads profile and
 * settings JSON from cloud storage and video JSON from PlayerPrefs, and falls back to fresh
 * defaults when a read fails, comes back empty or won't decode. AddStat adds to the lifetime,
 * campaign and mission tallies, unlocks any achievement whose threshold is now met, and marks the
 * data dirty. Update then writes all three blocks at most once per save interval. The static Clear
 * methods write defaults straight to the cloud and swap them into the live instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Roost;
using Debug = Roost.Debug;
using UnityEngine;

public class PlayerProfile
{
	/// <summary>
	/// Serialized as JSON under the profile key; Stats maps a stat ID to its running count.
	/// </summary>
	public class ProfileData
	{
		public Dictionary<string, ProfileStat> Stats = new Dictionary<string, ProfileStat>();
		public List<string> UnlockedAchievements = new List<string>();
	}
	
	public class SettingsData
	{
		public bool InvertCamera = false;
		public bool Subtitles = false;
		public bool EnableChat = true;
		public float CameraMouseSensitivity = 0.5f;
		public float CameraAnalogSensitivity = 0.5f;
		public float MusicVolume = 1f;
		public float VoiceVolume = 1f;
		public float SFXVolume = 1f;
	}
	
	public class VideoData
	{
		/// <summary>
		/// Newtonsoft calls this constructor before filling in stored fields, so a saved block that
		/// lacks a field keeps the current screen or quality value.
		/// </summary>
		public VideoData()
		{
			Resolution = Screen.currentResolution;
			Fullscreen = Screen.fullScreen;
			Quality = QualitySettings.GetQualityLevel();
		}
		
		public Resolution Resolution;
		public int Quality;
		/// <summary>
		/// This initializer is overwritten by the constructor, which reads Screen.fullScreen.
		/// </summary>
		public bool Fullscreen = true;
	}

	public class ProfileStat
	{
		public string Name = String.Empty;
		public int Count = 0;
	}
	
	private const string kProfileKey = "Profile";
	private const string kSettingsKey = "Settings";
	private const string kVideoKey = "Video";

	private ProfileData m_profileData = null;
	private SettingsData m_settingsData = null;
	private VideoData m_videoData = null;

	private System.Action<Achievement> m_onAchievementUnlocked = null;
	private List<Achievement> m_achievements = null;
	/// <summary>
	/// Dirty flag, set by AddStat and SavePlayerProfile and cleared by Update once it has written.
	/// </summary>
	private bool m_updateProfile = false;
	/// <summary>
	/// Null until the first save, so the first dirty Update writes at once; after that it enforces
	/// the save interval.
	/// </summary>
	private Timer m_updateTimer = null;

	/// <summary>
	/// Tallies kept for the session alongside the lifetime stats; they are not sent to the cloud,
	/// and only Debug_WriteStats outputs them.
	/// </summary>
	private Dictionary<string, ProfileStat> m_campaignStats = new Dictionary<string, ProfileStat>();
	private Dictionary<string, ProfileStat> m_missionStats = new Dictionary<string, ProfileStat>();

	/// <summary>
	/// Only the profile block is checked, because Initialize assigns it first.
	/// </summary>
	public bool Initialized			{ get { return m_profileData != null; }}
	public SettingsData Settings	{ get { return m_settingsData; }}
	public VideoData Video			{ get { return m_videoData; }}

	public void Initialize(System.Action<Achievement> onAchievementUnlocked, IEnumerable<Achievement> allAchievements)
	{
		Debug.Assert(OnlineManager.Connected());
		Debug.Assert(!Initialized);
		Debug.Assert(onAchievementUnlocked != null);

		m_onAchievementUnlocked = onAchievementUnlocked;
		m_achievements = new List<Achievement>(allAchievements);

		string encodedProfileData = String.Empty;

		// Three cases give defaults: a failed read, an empty string, and JSON that DecodeObject
		// cannot parse.
		if(OnlineManager.CloudStorageRead(kProfileKey, 0, ref encodedProfileData))
		{
			if(!String.IsNullOrEmpty(encodedProfileData))
			{
				m_profileData = DecodeObject<ProfileData>(encodedProfileData);
			}
			else
			{
				Debug.LogWarning("No cloud ProfileData exists.  Creating...");
				m_profileData = new ProfileData();
			}
		}
		else
		{
			Debug.LogWarning("No cloud ProfileData exists.  Creating...");
			m_profileData = new ProfileData();
		}

		string encodedSettingsData = String.Empty;

		if(OnlineManager.CloudStorageRead(kSettingsKey, 0, ref encodedSettingsData))
		{
			if(!String.IsNullOrEmpty(encodedSettingsData))
			{
				m_settingsData = DecodeObject<SettingsData>(encodedSettingsData);
			}
			else
			{
				Debug.LogWarning("No cloud SettingsData exists.  Creating...");
				m_settingsData = new SettingsData();
			}
		}
		else
		{
			Debug.LogWarning("No cloud SettingsData exists.  Creating...");
			m_settingsData = new SettingsData();
		}
		
		// VideoData is stored locally rather than in the cloud.
		string encodedVideoData = PlayerPrefs.GetString(kVideoKey);
		
		if(!String.IsNullOrEmpty(encodedVideoData))
		{
			m_videoData = DecodeObject<VideoData>(encodedVideoData);
		}
		else
		{
			m_videoData = new VideoData();
		}
		
		// Passing false applies only the quality level and leaves the current resolution as it is.
		ApplyVideoSettings(false);

		Debug.Assert(m_onAchievementUnlocked != null);
		Debug.Assert(m_achievements != null);
	}

	public void Update()
	{
		if(Initialized && m_updateProfile)
		{
			// Changes that arrive while the timer runs keep the flag set and go out in one write.
			// With a 30 s interval, a save at t=0 holds later changes at t=5 and t=10 until t=30.
			if(m_updateTimer == null || m_updateTimer.HasElapsed)
			{
				UpdateCloudData<ProfileData>(kProfileKey, m_profileData);
				UpdateCloudData<SettingsData>(kSettingsKey, m_settingsData);
				
				// VideoData is saved locally.
				PlayerPrefs.SetString(kVideoKey, JsonConvert.SerializeObject(m_videoData));

				// UpdateCloudData only logs failures, so the flag is cleared whether or not the
				// writes succeeded; the data goes out again on the next change.
				m_updateProfile = false;
				m_updateTimer = new Timer(GlobalSettings.ProfileSaveIntervalSeconds); // Limit # saves per update time
			}
		}
	}

	public void IncrementStat(Stat stat)
	{
		AddStat(stat, 1);
	}

	public void AddStat(Stat stat, int amount)
	{
		Debug.Assert(Initialized);
		Debug.Assert(m_profileData != null);

		if(stat == null)
		{
			return;
		}

		// Rejecting zero and negative amounts means counts only grow, so an unlock can't be undone
		// by a later call.
		if(amount <= 0)
		{
			Debug.LogError("Cannot add non-positive amount to stat - " + stat.ToString());
			return;
		}

		AddStatToDictionary(m_profileData.Stats, stat, amount);
		AddStatToDictionary(m_campaignStats, stat, amount);
		AddStatToDictionary(m_missionStats, stat, amount);

		// The filter is lazy and checks UnlockedAchievements as each item comes up, so two entries
		// that share an ID unlock only once. With a threshold of 10 and a count of 8,
		// AddStat(stat, 3) gives 11 and unlocks it; later calls skip it because its ID is already
		// listed.
		foreach(Achievement achievement in m_achievements.Where((item) => { return item != null && item.RequiredStatType == stat && m_profileData.Stats.ContainsKey(stat.ID) && m_profileData.Stats[stat.ID] != null && m_profileData.Stats[stat.ID].Count >= item.RequiredStatQuantity && !m_profileData.UnlockedAchievements.Contains(item.ID); }))
		{
			Debug.Assert(achievement != null);
			Debug.Assert(!m_profileData.UnlockedAchievements.Contains(achievement.ID));

			m_profileData.UnlockedAchievements.Add(achievement.ID);
			m_onAchievementUnlocked(achievement);
		}

		// Set even when nothing unlocked, because the count itself changed.
		m_updateProfile = true;
	}

	public bool DidPlayerUnlockAchievement(Achievement achievement)
	{
		Debug.Assert(Initialized);
		Debug.Assert(achievement != null);

		return m_profileData.UnlockedAchievements.Contains(achievement.ID);
	}

	/// <summary>
	/// Returns 0 both for a null stat and for a stat that has never been recorded.
	/// </summary>
	public int GetStat(Stat stat)
	{
		Debug.Assert(Initialized);

		if(stat == null)
		{
			return 0;
		}

		ProfileStat profileStat = null;
		m_profileData.Stats.TryGetValue(stat.ID, out profileStat);

		if(profileStat != null)
		{
			return profileStat.Count;
		}

		return 0;
	}

	public void SavePlayerProfile()
	{
		m_updateProfile = true;
	}
	
	/// <summary>
	/// Quality is always applied; resolution and fullscreen are applied only when asked. The true
	/// argument lets SetQualityLevel also make its costly changes.
	/// </summary>
	public void ApplyVideoSettings(bool applyResolution)
	{
		if(applyResolution)
		{
			Screen.SetResolution(m_videoData.Resolution.width, m_videoData.Resolution.height, m_videoData.Fullscreen);
		}
		
		QualitySettings.SetQualityLevel(m_videoData.Quality, true);
	}

	private static void AddStatToDictionary(Dictionary<string, ProfileStat> dictionary, Stat stat, int amount)
	{
		Debug.Assert(dictionary != null);
		Debug.Assert(stat != null);
		Debug.Assert(amount > 0);

		// A null entry is treated as missing and replaced with a fresh one.
		if(dictionary.ContainsKey(stat.ID) && dictionary[stat.ID] != null)
		{
			dictionary[stat.ID].Count += amount;
		}
		else
		{
			dictionary[stat.ID] = new ProfileStat(){Name = stat.name, Count = amount};
		}
	}

	/// <summary>
	/// Never returns null: a parse exception, or JSON that decodes to null such as "null", yields a
	/// default-constructed T.
	/// </summary>
	private static T DecodeObject<T>(string data) where T : class, new()
	{
		T obj = null;

		try
		{
			obj = JsonConvert.DeserializeObject<T>(data);
		}
		catch(Exception ex)
		{
			Debug.LogError(String.Format("Exception while decoding object {0}!!  Encoded string: '{1}'. WTF", typeof(T).ToString(), data));
			Debug.LogError("Exception while decoding object: " + ex.Message);
        }
		
		if(obj == null)
		{
			obj = new T();
		}

		return obj;
	}

	/// <summary>
	/// Failures are only logged; there is no return value and no retry.
	/// </summary>
	private static void UpdateCloudData<T>(string key, T obj) where T : class, new()
	{
		string json = JsonConvert.SerializeObject(obj);

		if (!String.IsNullOrEmpty(json))
		{
			if (OnlineManager.CloudStorageWrite(key, json, 0))
			{
				return;
			}
			else
			{
				Debug.LogError(String.Format("Unable to store {0}!", typeof(T).ToString()));
			}
		}
		else
		{
			Debug.LogError(String.Format("Unable to serialize {0}!", typeof(T).ToString()));
		}
	}

	/// <summary>
	/// Writes immediately, outside the save timer. It then swaps the empty data into the live
	/// profile so the next save won't write the old stats back. Campaign and mission tallies are
	/// left unchanged.
	/// </summary>
	public static void ClearPlayerProfile()
	{
		ProfileData profileData = new ProfileData();
		UpdateCloudData<ProfileData>(kProfileKey, profileData);

		if (ApplicationManager.Instance != null)
		{
			ApplicationManager.Instance.Profile.m_profileData = profileData;
		}
	}

	/// <summary>
	/// Readers such as the camera fetch Settings each frame, so they pick up the swapped defaults
	/// without any reapply step.
	/// </summary>
	public static void ClearSettings()
	{
		SettingsData settingsData = new SettingsData();
		UpdateCloudData<SettingsData>(kSettingsKey, settingsData);

		if (ApplicationManager.Instance != null)
		{
			ApplicationManager.Instance.Profile.m_settingsData = settingsData;
		}
	}

	// ------------------- DEBUG --------------------
	public void Debug_WriteStats()
	{
		// Paths are relative, so the files land in the process working directory.
		System.IO.File.WriteAllText("ProfileData.txt", JsonConvert.SerializeObject(m_profileData));
		System.IO.File.WriteAllText("Stats_Campaign.txt", JsonConvert.SerializeObject(m_campaignStats));
		System.IO.File.WriteAllText("Stats_Mission.txt", JsonConvert.SerializeObject(m_missionStats));
	}
}
