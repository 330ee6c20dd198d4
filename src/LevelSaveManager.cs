/*
 * Records a list of savable objects with their user data for each level name and each save type
 * (death or triggered event). SaveDeath and SaveTriggeredEvent create a level's entry on first use
 * and append on every call, so the same savable can be stored more than once; OnLevelLoadFinished
 * looks up the level's entry.
 */
using UnityEngine;
using System.Collections.Generic;

public class LevelSaveManager
{
	public enum eSaveType
	{
		kDeath,
		kTriggeredEvent
	}

	private class SavalbeData
	{
		public ISavable savable;
		public object userData;
	}

	private class LevelSaveData
	{
		public Dictionary< eSaveType, List <SavalbeData>> mSavePerGO = new Dictionary<eSaveType, List<SavalbeData>>();
	
		/// <summary>
		/// Creates the list for a save type on its first use, then appends.
		/// </summary>
		public void Add(eSaveType type, ISavable savable, object userData)
		{
			if (!mSavePerGO.ContainsKey(type))
			{
				mSavePerGO.Add (type, new List<SavalbeData>());
			}

			SavalbeData savalbeData = new SavalbeData();
			savalbeData.savable = savable;
			savalbeData.userData = userData;

			mSavePerGO[type].Add(savalbeData);
		}
	}

	private Dictionary<string, LevelSaveData> mSavesPerLevel = new Dictionary<string, LevelSaveData>();

	public LevelSaveManager()
	{
	
	}

	public void SaveDeath(string levelName, ISavable savable, object userData)
	{
		if(!mSavesPerLevel.ContainsKey(levelName))
		{
			mSavesPerLevel.Add(levelName, new LevelSaveData()); 
		}
	
		mSavesPerLevel[levelName].Add(eSaveType.kDeath, savable, userData);
	}


	public void SaveTriggeredEvent(string levelName, ISavable savable, object userData)
	{
		if(!mSavesPerLevel.ContainsKey(levelName))
		{
			mSavesPerLevel.Add(levelName, new LevelSaveData()); 
		}
		mSavesPerLevel[levelName].Add(eSaveType.kTriggeredEvent, savable, userData);
	}

	public void OnLevelLoadFinished(string levelName)
	{
		// Stays null for a level that has nothing saved.
		LevelSaveData levelSaveData;
		mSavesPerLevel.TryGetValue(levelName, out levelSaveData);
	}
}
