/*
 * Keeps a static registry from a bank id to the sound names registered under it, and loads or
 * unloads all of those clips at once through SoundBank's name-based calls. Names resolve against
 * whichever SoundBank is current when the load runs, and names it does not know are skipped
 * silently.
 */
using UnityEngine;
using System.Collections.Generic;

public class SoundBankData
{
	public string mID;
	
	// -- Statics --
	// This contains a list of all the valid sound bank data
	private static Dictionary<string, List<string>> mSoundBankIDToSoundIDs = new Dictionary<string, List<string>>();
	
	// -- Methods -- 
	public static void RegisterSoundBankData(string id, string soundID)
	{
		// Duplicate names are kept, so a name registered twice under one id is loaded twice.
		List<string> soundIds;
	
		if ( !mSoundBankIDToSoundIDs.ContainsKey(id) )
		{
			soundIds = new List<string>();
			mSoundBankIDToSoundIDs[id] = soundIds;
		}
		
		soundIds = mSoundBankIDToSoundIDs[id];
		soundIds.Add(soundID);
	}
	
	/// <summary>
	/// An unknown non-empty id logs an error; an unknown empty id is ignored quietly.
	/// </summary>
	public static void LoadSoundBank(string id)
	{
		if (mSoundBankIDToSoundIDs.ContainsKey(id))
		{
			List<string> soundIds = mSoundBankIDToSoundIDs[id];
			if (soundIds != null)
			{
				foreach (string soundId in soundIds)
				{
					SoundBank.LoadAudioClip(soundId);
				}
			}
		}
		else if (!string.IsNullOrEmpty(id))
		{
			Debug.LogError("Missing sound bank to load: " + id + "\n");
		}
	}
	
	/// <summary>
	/// Unlike loading, an unknown id here fails an assert rather than only logging.
	/// </summary>
	public static void UnloadSoundBank(string id)
	{
		if (mSoundBankIDToSoundIDs.ContainsKey(id))
		{
			List<string> soundIds = mSoundBankIDToSoundIDs[id];
			if (soundIds != null)
			{
				foreach (string soundId in soundIds)
				{
					SoundBank.UnloadAudioClip(soundId);
				}
			}
		}
		else
		{
			Utils.Assert(false, "Missing sound bank to unload: " + id + "\n");
		}
	}
}
