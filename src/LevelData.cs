/*
 * Stores one level's settings and keeps a static registry of all levels, keyed by level ID.
 * Register adds or replaces entries, and every lookup by ID, by scene name or for sound banks, as
 * well as every unlock pass, reads from that same dictionary. getLevelType maps the lowercase type
 * names to LevelType values.
 */
using System.Collections.Generic;
using UnityEngine;

public class LevelData
{
    public string   mID = null;
    public string   mSceneName = null;
    public string   mDescription = "This is the description of the level. \n2nd line of the description!@!@.";
    public string   mThumbnailName = null;
	public ToyManager.eToy mToyType;
	public string   mToyTypeString = null;
	public string   mDungeonId = null;
    public enum     LevelType
    {
        Level = 0,
        Dungeon,
        Bonus,
        kMax
    }
    public LevelType mType;
    public string   mName = null;
    public int      miUnlockThreshold = 0;
    public int      miUnlocksTo = 0;
    public int      miTotalBonuses = 0;
    /// <summary>
    /// Holds one shard total per difficulty, giving three entries indexed by eDifficulty.
    /// </summary>
    public int[]    miTotalShardsInLevel = new int[(int)Level.eDifficulty.kMax];
    public int      mStarInfo;      // which info for stars to show for this level's results
    public List<string> mSoundBanks = new List<string>();

    public class StarInfo
    {
        public int      NumberRequired;
        public string   TallyID;
        public string   DisplayName;
    }

    static Dictionary<string, LevelData> mLevelDataLookup = new Dictionary<string, LevelData>();
    static public Dictionary<int, StarInfo> StarLookup = new Dictionary<int, StarInfo>();

    static public void Register(LevelData ld)
    {
        // Registering the same ID again overwrites the earlier entry; a null ID throws, because
        // Dictionary does not accept null keys.
        mLevelDataLookup[ld.mID] = ld;
    }

    static public LevelData GetLevelDataFromLevelID(string levelID)
    {
        // A null ID returns null without asserting; an unknown ID asserts and then returns null.
        if (null != levelID && mLevelDataLookup.ContainsKey(levelID))
        {
            return mLevelDataLookup[levelID];
        }
        else if (null != levelID)
        {
            Utils.Assert(false, "Level Scene name not found in level.data.txt: " + levelID + "\n");
        }
        return null;
    }

    static public string DebugGetLevelIDBySceneName(string sceneName)
    {

        // Linear scan that returns the first matching ID in dictionary order, or an empty string
        // when no level uses that scene.
        foreach (string s in mLevelDataLookup.Keys)
        {
            var ld = mLevelDataLookup[s];
            if (ld.mSceneName == sceneName)
            {
                return s;
            }
        }
        return string.Empty;
    }

    //Get SceneName by LevelID
    static public string GetSceneNameByLevelID(string levelID)
    {
        // For an unknown or null ID the lookup returns null, so this line throws a
        // NullReferenceException.
        return GetLevelDataFromLevelID(levelID).mSceneName;
    }

    //NOTE: Shortcut for now. All levels are unlocked at Easy mode.
    static public void UnlockLevels(int progress)
    {
        InternalUnlockLevels(progress, Level.eDifficulty.kEasy);
    }

    static public void DebugUnlockLevels(int progress)
    {
        // All levels should be unlocked on the HARD level except if we are
        // Running with actual toy hardware.
        if (!DalnoviaControllerAPI.runningWithRealHardware())
        {
            // When real hardware is present, nothing is unlocked.
            InternalUnlockLevels(progress, Level.eDifficulty.kHard);
        }
    }

    static void InternalUnlockLevels(int progress, Level.eDifficulty difficulty)
    {
        PlayerEntitlement plr = PlayerEntitlement.GetPlayerEntitlement();
        foreach (LevelData ld in mLevelDataLookup.Values)
        {
            // A level unlocks when its threshold is at most the progress; for example, progress 3
            // unlocks every level with a threshold from 0 to 3.
            if (ld.miUnlockThreshold <= progress)
            {
                plr.UnlockLevel(ld.mID, difficulty);
            }
        }
    }

    static public LevelType getLevelType(string s)
    {
        // kMax acts as the "no match" value; an unrecognised string asserts and is returned as
        // kMax.
        LevelType type = LevelType.kMax;
        if (s == "level")
        {
            type = LevelType.Level;
        }
        else if (s == "dungeon")
        {
            type = LevelType.Dungeon;
        }
        else if (s == "bonus")
        {
            type = LevelType.Bonus;
        }

        if (type == LevelType.kMax)
        {
            Utils.Assert(false, "Invalid  type: " + s + "\n");
        }
        return type;
    }

    static public List<string> GetSoundBanks(string levelID)
    {
        // Throws in the same way as GetSceneNameByLevelID when the ID is not registered.
        return GetLevelDataFromLevelID(levelID).mSoundBanks;
    }
}
