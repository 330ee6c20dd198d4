/*
 * Holds a player's persistent data (settings, per-level stars, difficulty and tally counters,
 * encyclopedia pages, vanity items, collected secrets, toy tracking, toy experience caches, gem
 * shards, pets and coins) and writes it to and reads it from a versioned save file. Mutators
 * change the in-memory fields and many of them call SetDirty; Update then writes the whole state
 * once through SaveToFile14 while that flag is set. Every SaveToFileN appends values to a
 * SerializeData stream in a fixed order, and the matching LoadFromFileN must read them back in
 * exactly that order, including the block ToyManager writes in the middle. Initialize must run
 * first: if no current-version file exists, UpgradeSaveToCurrent carries older files forward one
 * format at a time through these same fields, and then the current file is loaded.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Serialization;

public class PlayerEntitlement
{
    /// <summary>
    /// Audio levels and the default difficulty; every save format writes these three values first,
    /// as two floats and then the difficulty as an int.
    /// </summary>
    public class SettingsValues
    {
        public float musicVolume = 1.0f;
        public float effectsVolume = 1.0f;
        public Level.eDifficulty defaultDifficulty = Level.eDifficulty.kNormal;
    }

    /// <summary>
    /// Progress for one level, stored in mLevelSaveDataLookup under its level ID. Instances come
    /// from UnlockLevel or from the loaders, and both fill mTallyCounter from TallyData's skeleton,
    /// so every skeleton tally ID has an entry by the time the savers index it.
    /// </summary>
    public class LevelSaveData
    {
        /// <summary>
        /// Sized by eStar.kMax, but only the first, second and third star positions are written to
        /// and read from the save file.
        /// </summary>
        public bool[] mStars = new bool[(int)Level.eStar.kMax];
        /// <summary>
        /// Compared by enum value in UnlockLevel, which only ever raises it.
        /// </summary>
        public Level.eDifficulty mMaxDifficultyUnlocked = Level.eDifficulty.kNormal;
        /// <summary>
        /// Starts empty. UnlockLevel swaps in the skeleton copy when it is empty, and the loaders
        /// always do. AddTallyCount and GetTallyCount index it directly, so a tally ID missing from
        /// it throws KeyNotFoundException.
        /// </summary>
        public Dictionary<string, int> mTallyCounter = new Dictionary<string,int>();
        /// <summary>
        /// True for a fresh entry; SetLevelSeenUnlocked clears it.
        /// </summary>
        public bool mNewlyUnlocked = true;
    }

    /// <summary>
    /// Owned encyclopedia page IDs in the order they were entitled; EntitleEncyclopediaData keeps
    /// the list free of duplicates.
    /// </summary>
    private class FoundEncyclopediaData
    {
        public List<int> CharacterPageData = new List<int>();
    }

    public const int kMaxNumberOfGems = 24;

    /// <summary>
    /// Formats 7 to 10 hold a gem count at this point. The savers for those formats clear this list
    /// before writing its count, so they write zero, and their loaders read each stored gem record
    /// only to step past it.
    /// </summary>
    private List<GemInfo>		mOwnedGems;

    private SettingsValues 		    mSavedSettings;
    /// <summary>
    /// Level ID to that level's progress; entries are created by UnlockLevel or by the loaders.
    /// </summary>
    private Dictionary<string, LevelSaveData>   mLevelSaveDataLookup;
    private FoundEncyclopediaData 	mOwnedEncyclopedia;
    private List<string>			mOwnedVanity;				// Name of each vanities

    private Dictionary<string, List<string> > mCollectedSecrets;   // List of name of secrets monster found
    private int mLevelMaxProgress = -1;                        // The max level the player can play. i.e. If 1, only 1 level is unlocked.

    /// <summary>
    /// Zero means not yet generated; GetOwnerId then creates one from the current tick count and
    /// marks the data dirty.
    /// </summary>
    private int mOwnerId; // Random number generated for an owner. This allows us to correlate all analytics events being generated from a particular user.


    //CONTROL PAD 6 FOR PHYSICAL TOY TRACKING
    private bool mUserHasPhysicalToys;
    /// <summary>
    /// One flag per ToyManager.eToy value, indexed by the toy's int value. FirstTimeToyUsed sets
    /// each entry once, and formats 13 and 14 store the whole array after its length.
    /// </summary>
    private bool[] mToysUsedOnceByUser;

    /// <summary>
    /// Current format number: GetSaveFileName(kVersion) is the file Initialize checks,
    /// LoadFromFile14 reads and SaveToFile14 writes, so it has to match the layout those two
    /// methods use.
    /// </summary>
    public const int kVersion = 14;

    /// <summary>
    /// Toys owned digitally, stored by enum value; EntitleDigitalToy adds each toy at most once.
    /// </summary>
    private List<ToyManager.eToy> mOwnedDigitalToys;

    #region ToyCache
    /// <summary>
    /// Two experience values for one toy. -1 in either field means not set, which is also what the
    /// getters return for a toy with no entry.
    /// </summary>
    private class ToyCache
    {
        public int mActualExp = -1;
        public int mLastSavedExp = -1;
    }
    /// <summary>
    /// Keyed by the toy's UUID struct; its three parts v1 to v3 are what the save formats write for
    /// each key.
    /// </summary>
    private Dictionary<ToyId.UUIDUint, ToyCache> mToyCache;
    #endregion

    /// <summary>
    /// Marker string that HasSeenWhatsNew compares with the value SetSeenWhatsNew stores; empty
    /// until that setter runs.
    /// </summary>
    private string mSeenWhatsNew;

    #region Pets
    /// <summary>
    /// One count per Pickup.eGemType, sized by kGemTypeCount. AddGemShard and GetGemShardCount map
    /// pickup types onto indices 0 to 2, and the loaders write entries by index up to the stored
    /// length.
    /// </summary>
    private int[] mOwnedGemShards;
    /// <summary>
    /// Save IDs of owned pets, each held once through EntitlePet.
    /// </summary>
    private List<int> mOwnedPets;
    /// <summary>
    /// Save ID of the equipped pet; EquipPet stores 0 for none.
    /// </summary>
    private int mEquippedPetSaveID;
    /// <summary>
    /// Pet save ID to accumulated experience; an ID with no entry reads as 0.
    /// </summary>
    private Dictionary<int, int> mPetExperiences;
    #endregion

    private int mCoins;

    /// <summary>
    /// Stored only by format 14, right after the seen-whats-new marker.
    /// </summary>
    private int mLoadingScreenTipIndex;

    /// <summary>
    /// Written to disk only by format 14; SetMapChapter marks the data dirty, while
    /// SetLoadingScreenTipIndex does not.
    /// </summary>
    private int mMapChapter;

    /// <summary>
    /// Set by SetDebugDataRecieved and stored in every format after the owner ID, or after the
    /// physical toy block in formats 13 and 14.
    /// </summary>
    private bool mDebugDataRecieved = false;

    /// <summary>
    /// Pending-write flag: SetDirty raises it and Update clears it just before calling
    /// SaveToFile14.
    /// </summary>
    private bool mDirty;

    /// <summary>
    /// Creates every collection empty and sizes the fixed arrays from their enum counts, so the
    /// loaders can clear and refill the lists and write the arrays by index. A progress of -1 marks
    /// no recorded progress, which Initialize turns into 0.
    /// </summary>
    public PlayerEntitlement()
    {
        mSavedSettings 		= new SettingsValues();
        mLevelSaveDataLookup 	= new Dictionary<string, PlayerEntitlement.LevelSaveData>();
        mOwnedEncyclopedia 	= new FoundEncyclopediaData();
        mOwnedVanity 		= new List<string>();

        mCollectedSecrets 		= new Dictionary<string, List<string> >();
        mLevelMaxProgress 		= -1;

        // Physical Toy tracking
        mToysUsedOnceByUser     = new bool[(int)ToyManager.eToy.ToyCount];

        // Digital Toy tracking
        mOwnedDigitalToys = new List<ToyManager.eToy>();
		
        // Toy
        mToyCache = new Dictionary<ToyId.UUIDUint, ToyCache>();

        //Toy Experience
        mSeenWhatsNew = string.Empty;

        //Pets
        mOwnedGemShards = new int[(int)Pickup.eGemType.kGemTypeCount];
        mOwnedPets = new List<int>();
        mPetExperiences = new Dictionary<int, int>();

        mOwnedGems = new List<GemInfo>();
    }

    #region  SaveToFiles
    /// <summary>
    /// Writes format 10. The field order is that of format 9, except that each toy cache entry now
    /// carries the actual and last-saved experience after the two zero ints. UpgradeSaveToCurrent
    /// calls it after loading a format 9 file.
    /// </summary>
    private void SaveToFile10()
    {
        // In demo mode every saver returns before building any data, so no file is written or
        // replaced.
        if (GameSingletons.GetInstance().IsDemoMode())
        {
            return;
        }

        SerializeData serializeData = new SerializeData();

        serializeData.AddFloatParam(mSavedSettings.musicVolume);
        serializeData.AddFloatParam(mSavedSettings.effectsVolume);
        serializeData.AddIntParam((int)mSavedSettings.defaultDifficulty);
        serializeData.AddIntParam(mLevelSaveDataLookup.Count);
        // Each level entry is its string key, three star flags, the max difficulty as an int, the
        // newly-unlocked flag and then the tally block.
        foreach (string key in mLevelSaveDataLookup.Keys)
        {
            // Level id
            serializeData.AddStringParam(key);

            LevelSaveData levelData = mLevelSaveDataLookup[key];

            // Stars
            serializeData.AddBoolParam(levelData.mStars[(int)Level.eStar.kFirstStarPosition]);
            serializeData.AddBoolParam(levelData.mStars[(int)Level.eStar.kSecondStarPosition]);
            serializeData.AddBoolParam(levelData.mStars[(int)Level.eStar.kThirdStarPosition]);

            // Difficulty
            serializeData.AddIntParam((int)levelData.mMaxDifficultyUnlocked);

            // If the level has been seen, not used anymore.
            serializeData.AddBoolParam(levelData.mNewlyUnlocked);

            //Tally
            serializeData.AddIntParam(TallyData.GetSkeletonTallyIDs().Count);
            // Writes one ID and value pair per skeleton tally ID, not per entry in the level's own
            // counter, so the count written above matches the loop. A level whose counter lacks a
            // skeleton ID throws KeyNotFoundException here.
            foreach (string tallyID in TallyData.GetSkeletonTallyIDs())
            {
                // Id
                serializeData.AddStringParam(tallyID);

                // Data
                serializeData.AddIntParam(levelData.mTallyCounter[tallyID]);
            }
        }
		
        // Encyclopedia
        serializeData.AddIntParam(mOwnedEncyclopedia.CharacterPageData.Count);
        // Encyclopedia pages and vanity IDs are each stored as a count followed by that many
        // values.
        foreach (int pageID in mOwnedEncyclopedia.CharacterPageData)
        {
            serializeData.AddIntParam(pageID);
        }

        // Vanity
        serializeData.AddIntParam(mOwnedVanity.Count);
        foreach (string vanityID in mOwnedVanity)
        {
            serializeData.AddStringParam(vanityID);
        }
        // Clearing first makes this count always 0, so the file holds no gem records after it.
        mOwnedGems.Clear();
        serializeData.AddIntParam(mOwnedGems.Count);
        
        // Collected Secrets
        serializeData.AddIntParam(mCollectedSecrets.Count);
        // Secrets are stored as a level count, then for each level its ID, its secret count and
        // the secret IDs.
        foreach (string levelID in mCollectedSecrets.Keys)
        {
            // Level ID
            serializeData.AddStringParam(levelID);

            List<string> secretList = mCollectedSecrets[levelID];
            serializeData.AddIntParam(secretList.Count);

            // List of secrets
            foreach (string secretID in secretList)
            {
                serializeData.AddStringParam(secretID);
            }
        }

        // Level progress, owner ID and the debug flag follow the secrets in this order.
        serializeData.AddIntParam(mLevelMaxProgress);
		
        serializeData.AddIntParam(mOwnerId);

        serializeData.AddBoolParam(mDebugDataRecieved);

        // Digital Toy Tracking
        serializeData.AddIntParam(mOwnedDigitalToys.Count);
        // Each owned digital toy is stored as its enum's int value. ToyManager's own block follows
        // immediately, and LoadFromFile10 hands the stream to ToyManager.LoadFromFile at the same
        // point.
        for ( int index = 0; index < mOwnedDigitalToys.Count; ++index)
        {
            serializeData.AddIntParam((int)mOwnedDigitalToys[index]);
        }

        // Toys
        ToyManager.GetInstance().SaveToFile(serializeData);

        // Toy Experience
        serializeData.AddStringParam(mSeenWhatsNew);

        // Toy Experience cache
        serializeData.AddIntParam(mToyCache.Count);
        // For each entry the three UUID parts are written as ints, then two zeros that the loader
        // reads and discards, then the actual and last-saved experience.
        foreach (KeyValuePair<ToyId.UUIDUint, ToyCache> pair in mToyCache)
        {
            ToyId.UUIDUint uuid = pair.Key;
            // Casting uint to int in the default unchecked context keeps the bit pattern:
            // 4294967295 becomes -1, and the loader's uint cast turns -1 back into 4294967295.
            serializeData.AddIntParam((int)uuid.v1);
            serializeData.AddIntParam((int)uuid.v2);
            serializeData.AddIntParam((int)uuid.v3);
            serializeData.AddIntParam(0);
            serializeData.AddIntParam(0);
            serializeData.AddIntParam(pair.Value.mActualExp);
            serializeData.AddIntParam(pair.Value.mLastSavedExp);
        }

        // FileManager.Save writes the assembled stream to the format 10 path from GetSaveFileName.
        FileManager.Save(GetSaveFileName(10), serializeData);
    }

    /// <summary>
    /// Reads a format 10 file into the fields in the order SaveToFile10 wrote it. When
    /// FileManager.Load returns null the method returns at once and every field keeps its value.
    /// </summary>
    private void LoadFromFile10()
    {
        SerializeData serializeData = FileManager.Load(GetSaveFileName(10));

        if (serializeData == null)
        {
            return;
        }

        int loopCounterIndexLimit = 0;
        int loopCounter = 0;            // Specific count, string length or keys

        mSavedSettings.musicVolume = serializeData.GetFloatParam();
        mSavedSettings.effectsVolume = serializeData.GetFloatParam();
        mSavedSettings.defaultDifficulty = (Level.eDifficulty)serializeData.GetIntParam();

        // Levels are replaced, not merged: the lookup is emptied before the stored entries are
        // added.
        mLevelSaveDataLookup.Clear();
        loopCounterIndexLimit = serializeData.GetIntParam();
        for (int levelIndex = 0; levelIndex < loopCounterIndexLimit; ++levelIndex)
        {
            string levelID = serializeData.GetStringParam();
            LevelSaveData levelData = new LevelSaveData();

            // Stars
            levelData.mStars[(int)Level.eStar.kFirstStarPosition ]    = serializeData.GetBoolParam();
            levelData.mStars[(int)Level.eStar.kSecondStarPosition]    = serializeData.GetBoolParam();
            levelData.mStars[(int)Level.eStar.kThirdStarPosition ]    = serializeData.GetBoolParam();

            // Difficulty
            levelData.mMaxDifficultyUnlocked = (Level.eDifficulty)serializeData.GetIntParam();

            // If the level has been seen, not used anymore.
            levelData.mNewlyUnlocked = serializeData.GetBoolParam();

            //Tally
            loopCounter = serializeData.GetIntParam();
            // Starting from a fresh skeleton copy means tally IDs absent from the file keep their
            // skeleton values, and stored IDs the skeleton does not have are read and dropped so
            // the stream stays aligned.
            levelData.mTallyCounter = TallyData.GetSkeletonTallyCounterCopy();
            for (int strIndex = 0; strIndex < loopCounter; ++strIndex )
            {
                //Id
                string stringParam = serializeData.GetStringParam();

                // Data
                int     key = serializeData.GetIntParam();

                // Example: skeleton holds a and b, the file holds a=3 and c=7. a becomes 3, b
                // keeps its skeleton value, and c is read but not added.
                if (levelData.mTallyCounter.ContainsKey(stringParam))
                {
                    levelData.mTallyCounter[stringParam] = key;
                }
            }
            // Dictionary.Add throws ArgumentException on a repeated key; a file written from the
            // lookup holds each level ID once.
            mLevelSaveDataLookup.Add(levelID, levelData);
        }

        // Encyclopedia
        mOwnedEncyclopedia.CharacterPageData.Clear();
        loopCounterIndexLimit = serializeData.GetIntParam();
        for (int pageIndex = 0; pageIndex < loopCounterIndexLimit; ++pageIndex)
        {
            int pageID = serializeData.GetIntParam();
            mOwnedEncyclopedia.CharacterPageData.Add(pageID);
        }

        // Vanity
        mOwnedVanity.Clear();
        loopCounterIndexLimit = serializeData.GetIntParam();
        for (int vanityIndex = 0; vanityIndex < loopCounterIndexLimit; ++vanityIndex)
        {
            string vanityID = serializeData.GetStringParam();
            mOwnedVanity.Add(vanityID);
        }
        mOwnedGems.Clear();
        loopCounterIndexLimit = serializeData.GetIntParam();
        // Each stored gem record is five values; they are read into locals and dropped only to
        // reach the secrets block.
        for (int gemsIndex = 0; gemsIndex < loopCounterIndexLimit; ++gemsIndex)
        {
            int gemID = serializeData.GetIntParam();
            int levelID = serializeData.GetIntParam();
            int gemType = serializeData.GetIntParam();
            int gemMod = serializeData.GetIntParam();
            bool recentlyAdded = serializeData.GetBoolParam();
        }
        
        // Collected Secrets
        mCollectedSecrets.Clear();
        loopCounterIndexLimit = serializeData.GetIntParam();
        for (int levelIndex = 0; levelIndex < loopCounterIndexLimit; ++levelIndex)
        {
            // level ID
            string levelID = serializeData.GetStringParam();

            // List of secretIds
            loopCounter = serializeData.GetIntParam();
            List<string> secretList = new List<string>();
            for (int secretIndex = 0; secretIndex < loopCounter; ++secretIndex)
            {
                string secretID = serializeData.GetStringParam();

                secretList.Add(secretID);
            }

            mCollectedSecrets.Add(levelID, secretList);
        }

        mLevelMaxProgress = serializeData.GetIntParam();
		
        mOwnerId = serializeData.GetIntParam();

        mDebugDataRecieved = serializeData.GetBoolParam();

        // Digital Toy tracking
        loopCounterIndexLimit = serializeData.GetIntParam();
        for (int index = 0; index < loopCounterIndexLimit; ++index)
        {
            mOwnedDigitalToys.Add((ToyManager.eToy)serializeData.GetIntParam());
        }

        // Toys
        ToyManager.GetInstance().LoadFromFile(serializeData);

        // Toy Experience
        mSeenWhatsNew = serializeData.GetStringParam();

        // Toy Experience cache
        mToyCache.Clear();
        loopCounterIndexLimit = serializeData.GetIntParam();
        for (int index = 0; index < loopCounterIndexLimit; ++index)
        {
            // A fresh key and value are built for each entry; the uint casts restore any UUID part
            // that was written as a negative int.
            ToyId.UUIDUint key = new ToyId.UUIDUint();
            ToyCache value = new ToyCache();
            key.v1 = (uint)serializeData.GetIntParam();
            key.v2 = (uint)serializeData.GetIntParam();
            key.v3 = (uint)serializeData.GetIntParam();
            // unused values, saved for legacy reasons
            serializeData.GetIntParam();
            serializeData.GetIntParam();
            value.mActualExp = serializeData.GetIntParam();
            value.mLastSavedExp = serializeData.GetIntParam();
            mToyCache.Add(key, value);
        }
    }

    /// <summary>
    /// Writes format 11. Compared with format 10 there is no gem count after the vanity list, and
    /// the gem shard array, owned pet list, equipped pet ID and pet experience table follow the toy
    /// cache. Toy cache entries still carry the two zero ints.
    /// </summary>
    private void SaveToFile11()
    {
        if (GameSingletons.GetInstance().IsDemoMode())
        {
            return;
        }
        SerializeData serializeData = new SerializeData();

        serializeData.AddFloatParam(mSavedSettings.musicVolume);
        serializeData.AddFloatParam(mSavedSettings.effectsVolume);
        serializeData.AddIntParam((int)mSavedSettings.defaultDifficulty);
        serializeData.AddIntParam(mLevelSaveDataLookup.Count);
        foreach (string key in mLevelSaveDataLookup.Keys)
        {
            // Level id
            serializeData.AddStringParam(key);

            LevelSaveData levelData = mLevelSaveDataLookup[key];

            // Stars
            serializeData.AddBoolParam(levelData.mStars[(int)Level.eStar.kFirstStarPosition]);
            serializeData.AddBoolParam(levelData.mStars[(int)Level.eStar.kSecondStarPosition]);
            serializeData.AddBoolParam(levelData.mStars[(int)Level.eStar.kThirdStarPosition]);

            // Difficulty
            serializeData.AddIntParam((int)levelData.mMaxDifficultyUnlocked);

            // If the level has been seen, not used anymore.
            serializeData.AddBoolParam(levelData.mNewlyUnlocked);

            //Tally
            serializeData.AddIntParam(TallyData.GetSkeletonTallyIDs().Count);
            foreach (string tallyID in TallyData.GetSkeletonTallyIDs())
            {
                // Id
                serializeData.AddStringParam(tallyID);

                // Data
                serializeData.AddIntParam(levelData.mTallyCounter[tallyID]);
            }
        }
		
        // Encyclopedia
        serializeData.AddIntParam(mOwnedEncyclopedia.CharacterPageData.Count);
        foreach (int pageID in mOwnedEncyclopedia.CharacterPageData)
        {
            serializeData.AddIntParam(pageID);
        }

        // Vanity
        serializeData.AddIntParam(mOwnedVanity.Count);
        foreach (string vanityID in mOwnedVanity)
        {
            serializeData.AddStringParam(vanityID);
        }
        // Collected Secrets
        serializeData.AddIntParam(mCollectedSecrets.Count);
        foreach (string levelID in mCollectedSecrets.Keys)
        {
            // Level ID
            serializeData.AddStringParam(levelID);

            List<string> secretList = mCollectedSecrets[levelID];
            serializeData.AddIntParam(secretList.Count);

            // List of secrets
            foreach (string secretID in secretList)
            {
                serializeData.AddStringParam(secretID);
            }
        }

        serializeData.AddIntParam(mLevelMaxProgress);
		
        serializeData.AddIntParam(mOwnerId);

        serializeData.AddBoolParam(mDebugDataRecieved);

        // Digital Toy Tracking
        serializeData.AddIntParam(mOwnedDigitalToys.Count);
        for ( int index = 0; index < mOwnedDigitalToys.Count; ++index)
        {
            serializeData.AddIntParam((int)mOwnedDigitalToys[index]);
        }

        // Toys
        ToyManager.GetInstance().SaveToFile(serializeData);

        // Toy Experience
        serializeData.AddStringParam(mSeenWhatsNew);

        // Toy Experience cache
        serializeData.AddIntParam(mToyCache.Count);
        foreach (KeyValuePair<ToyId.UUIDUint, ToyCache> pair in mToyCache)
        {
            ToyId.UUIDUint uuid = pair.Key;
            serializeData.AddIntParam((int)uuid.v1);
            serializeData.AddIntParam((int)uuid.v2);
            serializeData.AddIntParam((int)uuid.v3);
            serializeData.AddIntParam(0);
            serializeData.AddIntParam(0);
            serializeData.AddIntParam(pair.Value.mActualExp);
            serializeData.AddIntParam(pair.Value.mLastSavedExp);
        }

        // GEMs
        serializeData.AddIntParam(mOwnedGemShards.Length);
        for (int index = 0; index < mOwnedGemShards.Length; ++index)
        {
            serializeData.AddIntParam(mOwnedGemShards[index]);
        }

        serializeData.AddIntParam(mOwnedPets.Count);
        foreach (int pet in mOwnedPets)
        {
            serializeData.AddIntParam(pet);
        }
        // The equipped pet ID sits between the pet list and the experience table, and every loader
        // reads it at that same place.
        serializeData.AddIntParam(mEquippedPetSaveID);
        serializeData.AddIntParam(mPetExperiences.Count);
        // Each experience entry is the pet save ID followed by its experience value.
        foreach (KeyValuePair<int, int> experienceEntry in mPetExperiences)
        {
            serializeData.AddIntParam(experienceEntry.Key);
            serializeData.AddIntParam(experienceEntry.Value);
        }

        FileManager.Save(GetSaveFileName(11), serializeData);
    }

    /// <summary>
    /// Pet experiences are added to the current table.
    /// </summary>
    private void LoadFromFile11()
    {
        // Reads a format 11 file in SaveToFile11's order; a null load result returns with the
        // fields untouched.
        SerializeData serializeData = FileManager.Load(GetSaveFileName(11));

        if (serializeData == null)
        {
            return;
        }

        int loopCounterIndexLimit = 0;
        int loopCounter = 0;            // Specific count, string length or keys

        mSavedSettings.musicVolume = serializeData.GetFloatParam();
        mSavedSettings.effectsVolume = serializeData.GetFloatParam();
        mSavedSettings.defaultDifficulty = (Level.eDifficulty)serializeData.GetIntParam();

        mLevelSaveDataLookup.Clear();
        loopCounterIndexLimit = serializeData.GetIntParam();
        for (int levelIndex = 0; levelIndex < loopCounterIndexLimit; ++levelIndex)
        {
            string levelID = serializeData.GetStringParam();
            LevelSaveData levelData = new LevelSaveData();

            // Stars
            levelData.mStars[(int)Level.eStar.kFirstStarPosition ]    = serializeData.GetBoolParam();
            levelData.mStars[(int)Level.eStar.kSecondStarPosition]    = serializeData.GetBoolParam();
            levelData.mStars[(int)Level.eStar.kThirdStarPosition ]    = serializeData.GetBoolParam();

            // Difficulty
            levelData.mMaxDifficultyUnlocked = (Level.eDifficulty)serializeData.GetIntParam();

            // If the level has been seen, not used anymore.
            levelData.mNewlyUnlocked = serializeData.GetBoolParam();

            //Tally
            loopCounter = serializeData.GetIntParam();
            levelData.mTallyCounter = TallyData.GetSkeletonTallyCounterCopy();
            for (int strIndex = 0; strIndex < loopCounter; ++strIndex )
            {
                //Id
                string stringParam = serializeData.GetStringParam();

                // Data
                int     key = serializeData.GetIntParam();

                if (levelData.mTallyCounter.ContainsKey(stringParam))
                {
                    levelData.mTallyCounter[stringParam] = key;
                }
            }
            mLevelSaveDataLookup.Add(levelID, levelData);
        }

        // Encyclopedia
        mOwnedEncyclopedia.CharacterPageData.Clear();
        loopCounterIndexLimit = serializeData.GetIntParam();
        for (int pageIndex = 0; pageIndex < loopCounterIndexLimit; ++pageIndex)
        {
            int pageID = serializeData.GetIntParam();
            mOwnedEncyclopedia.CharacterPageData.Add(pageID);
        }

        // Vanity
        mOwnedVanity.Clear();
        loopCounterIndexLimit = serializeData.GetIntParam();
        for (int vanityIndex = 0; vanityIndex < loopCounterIndexLimit; ++vanityIndex)
        {
            string vanityID = serializeData.GetStringParam();
            mOwnedVanity.Add(vanityID);
        }

        // Collected Secrets
        mCollectedSecrets.Clear();
        loopCounterIndexLimit = serializeData.GetIntParam();
        for (int levelIndex = 0; levelIndex < loopCounterIndexLimit; ++levelIndex)
        {
            // level ID
            string levelID = serializeData.GetStringParam();

            // List of secretIds
            loopCounter = serializeData.GetIntParam();
            List<string> secretList = new List<string>();
            for (int secretIndex = 0; secretIndex < loopCounter; ++secretIndex)
            {
                string secretID = serializeData.GetStringParam();

                secretList.Add(secretID);
            }

            mCollectedSecrets.Add(levelID, secretList);
        }

        mLevelMaxProgress = serializeData.GetIntParam();
		
        mOwnerId = serializeData.GetIntParam();

        mDebugDataRecieved = serializeData.GetBoolParam();

        // Digital Toy tracking
        loopCounterIndexLimit = serializeData.GetIntParam();
        for (int index = 0; index < loopCounterIndexLimit; ++index)
        {
            mOwnedDigitalToys.Add((ToyManager.eToy)serializeData.GetIntParam());
        }

        // Toys
        ToyManager.GetInstance().LoadFromFile(serializeData);

        // Toy Experience
        mSeenWhatsNew = serializeData.GetStringParam();

        // Toy Experience cache
        mToyCache.Clear();
        loopCounterIndexLimit = serializeData.GetIntParam();
        for (int index = 0; index < loopCounterIndexLimit; ++index)
        {
            ToyId.UUIDUint key = new ToyId.UUIDUint();
            ToyCache value = new ToyCache();
            key.v1 = (uint)serializeData.GetIntParam();
            key.v2 = (uint)serializeData.GetIntParam();
            key.v3 = (uint)serializeData.GetIntParam();
            // unused values, saved for legacy reasons
            serializeData.GetIntParam();
            serializeData.GetIntParam();
            value.mActualExp = serializeData.GetIntParam();
            value.mLastSavedExp = serializeData.GetIntParam();
            mToyCache.Add(key, value);
        }

        //GEMs

        loopCounterIndexLimit = serializeData.GetIntParam();
        // Shard counts are written by index up to the stored length, so that length must not
        // exceed the array built from kGemTypeCount or this throws IndexOutOfRangeException.
        for (int index = 0; index < loopCounterIndexLimit; ++index)
        {
            mOwnedGemShards[index] = serializeData.GetIntParam();
        }

        mOwnedPets.Clear();
        // numOwnedPets is reused below as the count of pet experience entries.
        int numOwnedPets = serializeData.GetIntParam();
        for (int index = 0; index < numOwnedPets; ++index)
        {
            int petType = serializeData.GetIntParam();
            mOwnedPets.Add(petType);
        }
        mEquippedPetSaveID = serializeData.GetIntParam();
        numOwnedPets = serializeData.GetIntParam();
        for (int index = 0; index < numOwnedPets; ++index)
        {
            int saveID = serializeData.GetIntParam();
            int experience = serializeData.GetIntParam();
            // Dictionary.Add throws ArgumentException if a stored save ID is already in the table.
            mPetExperiences.Add(saveID, experience);
        }
    }

    /// <summary>
    /// Writes format 12: the format 11 layout, except that each toy cache entry is only the three
    /// UUID parts and the two experience values, and the coin count is appended as the last value.
    /// </summary>
    private void SaveToFile12()
    {
        if (GameSingletons.GetInstance().IsDemoMode())
        {
            return;
        }
        SerializeData serializeData = new SerializeData();

        serializeData.AddFloatParam(mSavedSettings.musicVolume);
        serializeData.AddFloatParam(mSavedSettings.effectsVolume);
        serializeData.AddIntParam((int)mSavedSettings.defaultDifficulty);
        serializeData.AddIntParam(mLevelSaveDataLookup.Count);
        foreach (string key in mLevelSaveDataLookup.Keys)
        {
            // Level id
            serializeData.AddStringParam(key);

            LevelSaveData levelData = mLevelSaveDataLookup[key];

            // Stars
            serializeData.AddBoolParam(levelData.mStars[(int)Level.eStar.kFirstStarPosition]);
            serializeData.AddBoolParam(levelData.mStars[(int)Level.eStar.kSecondStarPosition]);
            serializeData.AddBoolParam(levelData.mStars[(int)Level.eStar.kThirdStarPosition]);

            // Difficulty
            serializeData.AddIntParam((int)levelData.mMaxDifficultyUnlocked);

            // If the level has been seen, not used anymore.
            serializeData.AddBoolParam(levelData.mNewlyUnlocked);

            //Tally
            serializeData.AddIntParam(TallyData.GetSkeletonTallyIDs().Count);
            foreach (string tallyID in TallyData.GetSkeletonTallyIDs())
            {
                // Id
                serializeData.AddStringParam(tallyID);

                // Data
                serializeData.AddIntParam(levelData.mTallyCounter[tallyID]);
            }
        }
		
        // Encyclopedia
        serializeData.AddIntParam(mOwnedEncyclopedia.CharacterPageData.Count);
        foreach (int pageID in mOwnedEncyclopedia.CharacterPageData)
        {
            serializeData.AddIntParam(pageID);
        }

        // Vanity
        serializeData.AddIntParam(mOwnedVanity.Count);
        foreach (string vanityID in mOwnedVanity)
        {
            serializeData.AddStringParam(vanityID);
        }

        // Collected Secrets
        serializeData.AddIntParam(mCollectedSecrets.Count);
        foreach (string levelID in mCollectedSecrets.Keys)
        {
            // Level ID
            serializeData.AddStringParam(levelID);

            List<string> secretList = mCollectedSecrets[levelID];
            serializeData.AddIntParam(secretList.Count);

            // List of secrets
            foreach (string secretID in secretList)
            {
                serializeData.AddStringParam(secretID);
            }
        }

        serializeData.AddIntParam(mLevelMaxProgress);
		
        serializeData.AddIntParam(mOwnerId);

        serializeData.AddBoolParam(mDebugDataRecieved);

        // Digital Toy Tracking
        serializeData.AddIntParam(mOwnedDigitalToys.Count);
        for ( int index = 0; index < mOwnedDigitalToys.Count; ++index)
        {
            serializeData.AddIntParam((int)mOwnedDigitalToys[index]);
        }

        // Toys
        ToyManager.GetInstance().SaveToFile(serializeData);

        // Toy Experience
        serializeData.AddStringParam(mSeenWhatsNew);

        // Toy Experience cache
        serializeData.AddIntParam(mToyCache.Count);
        foreach (KeyValuePair<ToyId.UUIDUint, ToyCache> pair in mToyCache)
        {
            ToyId.UUIDUint uuid = pair.Key;
            serializeData.AddIntParam((int)uuid.v1);
            serializeData.AddIntParam((int)uuid.v2);
            serializeData.AddIntParam((int)uuid.v3);
            serializeData.AddIntParam(pair.Value.mActualExp);
            serializeData.AddIntParam(pair.Value.mLastSavedExp);
        }

        // GEMs
        serializeData.AddIntParam(mOwnedGemShards.Length);
        for (int index = 0; index < mOwnedGemShards.Length; ++index)
        {
            serializeData.AddIntParam(mOwnedGemShards[index]);
        }

        serializeData.AddIntParam(mOwnedPets.Count);
        foreach (int pet in mOwnedPets)
        {
            serializeData.AddIntParam(pet);
        }
        serializeData.AddIntParam(mEquippedPetSaveID);
        serializeData.AddIntParam(mPetExperiences.Count);
        foreach (KeyValuePair<int, int> experienceEntry in mPetExperiences)
        {
            serializeData.AddIntParam(experienceEntry.Key);
            serializeData.AddIntParam(experienceEntry.Value);
        }

        // coins
        serializeData.AddIntParam(mCoins);

        FileManager.Save(GetSaveFileName(12), serializeData);
    }

    /// <summary>
    /// Reads format 12. It clears the digital toy list and the pet experience table before
    /// refilling them, and reads five ints per toy cache entry to match SaveToFile12.
    /// </summary>
    private void LoadFromFile12()
    {
        SerializeData serializeData = FileManager.Load(GetSaveFileName(12));

        if (serializeData == null)
        {
            return;
        }

        int loopCounterIndexLimit = 0;
        int loopCounter = 0;            // Specific count, string length or keys

        mSavedSettings.musicVolume = serializeData.GetFloatParam();
        mSavedSettings.effectsVolume = serializeData.GetFloatParam();
        mSavedSettings.defaultDifficulty = (Level.eDifficulty)serializeData.GetIntParam();

        mLevelSaveDataLookup.Clear();
        loopCounterIndexLimit = serializeData.GetIntParam();
        for (int levelIndex = 0; levelIndex < loopCounterIndexLimit; ++levelIndex)
        {
            string levelID = serializeData.GetStringParam();
            LevelSaveData levelData = new LevelSaveData();

            // Stars
            levelData.mStars[(int)Level.eStar.kFirstStarPosition ]    = serializeData.GetBoolParam();
            levelData.mStars[(int)Level.eStar.kSecondStarPosition]    = serializeData.GetBoolParam();
            levelData.mStars[(int)Level.eStar.kThirdStarPosition ]    = serializeData.GetBoolParam();

            // Difficulty
            levelData.mMaxDifficultyUnlocked = (Level.eDifficulty)serializeData.GetIntParam();

            // If the level has been seen, not used anymore.
            levelData.mNewlyUnlocked = serializeData.GetBoolParam();

            //Tally
            loopCounter = serializeData.GetIntParam();
            levelData.mTallyCounter = TallyData.GetSkeletonTallyCounterCopy();
            for (int strIndex = 0; strIndex < loopCounter; ++strIndex )
            {
                //Id
                string stringParam = serializeData.GetStringParam();

                // Data
                int     key = serializeData.GetIntParam();

                if (levelData.mTallyCounter.ContainsKey(stringParam))
                {
                    levelData.mTallyCounter[stringParam] = key;
                }
            }
            mLevelSaveDataLookup.Add(levelID, levelData);
        }

        // Encyclopedia
        mOwnedEncyclopedia.CharacterPageData.Clear();
        loopCounterIndexLimit = serializeData.GetIntParam();
        for (int pageIndex = 0; pageIndex < loopCounterIndexLimit; ++pageIndex)
        {
            int pageID = serializeData.GetIntParam();
            mOwnedEncyclopedia.CharacterPageData.Add(pageID);
        }

        // Vanity
        mOwnedVanity.Clear();
        loopCounterIndexLimit = serializeData.GetIntParam();
        for (int vanityIndex = 0; vanityIndex < loopCounterIndexLimit; ++vanityIndex)
        {
            string vanityID = serializeData.GetStringParam();
            mOwnedVanity.Add(vanityID);
        }

        // Collected Secrets
        mCollectedSecrets.Clear();
        loopCounterIndexLimit = serializeData.GetIntParam();
        for (int levelIndex = 0; levelIndex < loopCounterIndexLimit; ++levelIndex)
        {
            // level ID
            string levelID = serializeData.GetStringParam();

            // List of secretIds
            loopCounter = serializeData.GetIntParam();
            List<string> secretList = new List<string>();
            for (int secretIndex = 0; secretIndex < loopCounter; ++secretIndex)
            {
                string secretID = serializeData.GetStringParam();

                secretList.Add(secretID);
            }

            mCollectedSecrets.Add(levelID, secretList);
        }

        mLevelMaxProgress = serializeData.GetIntParam();
		
        mOwnerId = serializeData.GetIntParam();

        mDebugDataRecieved = serializeData.GetBoolParam();

        // Digital Toy tracking
        mOwnedDigitalToys.Clear();
        loopCounterIndexLimit = serializeData.GetIntParam();
        for (int index = 0; index < loopCounterIndexLimit; ++index)
        {
            mOwnedDigitalToys.Add((ToyManager.eToy)serializeData.GetIntParam());
        }

        // Toys
        ToyManager.GetInstance().LoadFromFile(serializeData);

        // Toy Experience
        mSeenWhatsNew = serializeData.GetStringParam();

        // Toy Experience cache
        mToyCache.Clear();
        loopCounterIndexLimit = serializeData.GetIntParam();
        for (int index = 0; index < loopCounterIndexLimit; ++index)
        {
            ToyId.UUIDUint key = new ToyId.UUIDUint();
            ToyCache value = new ToyCache();
            key.v1 = (uint)serializeData.GetIntParam();
            key.v2 = (uint)serializeData.GetIntParam();
            key.v3 = (uint)serializeData.GetIntParam();
            // The experience values follow the UUID directly here, with no placeholder ints to
            // skip.
            value.mActualExp = serializeData.GetIntParam();
            value.mLastSavedExp = serializeData.GetIntParam();
            mToyCache.Add(key, value);
        }

        //GEMs

        loopCounterIndexLimit = serializeData.GetIntParam();
        for (int index = 0; index < loopCounterIndexLimit; ++index)
        {
            mOwnedGemShards[index] = serializeData.GetIntParam();
        }

        mOwnedPets.Clear();
        int numOwnedPets = serializeData.GetIntParam();
        for (int index = 0; index < numOwnedPets; ++index)
        {
            int petType = serializeData.GetIntParam();
            mOwnedPets.Add(petType);
        }
        mEquippedPetSaveID = serializeData.GetIntParam();
        mPetExperiences.Clear();
        numOwnedPets = serializeData.GetIntParam();
        for (int index = 0; index < numOwnedPets; ++index)
        {
            int saveID = serializeData.GetIntParam();
            int experience = serializeData.GetIntParam();
            mPetExperiences.Add(saveID, experience);
        }

        // coins
        mCoins = serializeData.GetIntParam();
    }

	/// <summary>
	/// Writes format 13: the format 12 layout with a physical toy block between the owner ID and
	/// the debug flag, made of the has-physical-toys flag, the used-once array length and one flag
	/// per toy.
	/// </summary>
	private void SaveToFile13()
	{
		if (GameSingletons.GetInstance().IsDemoMode() )
		{
			return;
		}
		SerializeData serializeData = new SerializeData();
		
		serializeData.AddFloatParam(mSavedSettings.musicVolume);
		serializeData.AddFloatParam(mSavedSettings.effectsVolume);
		serializeData.AddIntParam((int)mSavedSettings.defaultDifficulty);
		serializeData.AddIntParam(mLevelSaveDataLookup.Count);
        foreach (string key in mLevelSaveDataLookup.Keys)
		{
			// Level id
            serializeData.AddStringParam(key);
			
            LevelSaveData levelData = mLevelSaveDataLookup[key];
			
			// Stars
            serializeData.AddBoolParam(levelData.mStars[(int)Level.eStar.kFirstStarPosition]);
            serializeData.AddBoolParam(levelData.mStars[(int)Level.eStar.kSecondStarPosition]);
            serializeData.AddBoolParam(levelData.mStars[(int)Level.eStar.kThirdStarPosition]);
			
			// Difficulty
			serializeData.AddIntParam((int)levelData.mMaxDifficultyUnlocked);
			
			// If the level has been seen, not used anymore.
            serializeData.AddBoolParam(levelData.mNewlyUnlocked);
			
			//Tally
			serializeData.AddIntParam(TallyData.GetSkeletonTallyIDs().Count);
			foreach (string tallyID in TallyData.GetSkeletonTallyIDs())
			{
				// Id
				serializeData.AddStringParam(tallyID);
				
				// Data
				serializeData.AddIntParam(levelData.mTallyCounter[tallyID]);
			}
		}
		
		// Encyclopedia
		serializeData.AddIntParam(mOwnedEncyclopedia.CharacterPageData.Count);
		foreach (int pageID in mOwnedEncyclopedia.CharacterPageData)
		{
			serializeData.AddIntParam(pageID);
		}

		// Vanity
		serializeData.AddIntParam(mOwnedVanity.Count);
		foreach (string vanityID in mOwnedVanity)
		{
			serializeData.AddStringParam(vanityID);
		}
		
		// Collected Secrets
		serializeData.AddIntParam(mCollectedSecrets.Count);
		foreach (string levelID in mCollectedSecrets.Keys)
		{
			// Level ID
			serializeData.AddStringParam(levelID);

			List<string> secretList = mCollectedSecrets[levelID];
			serializeData.AddIntParam(secretList.Count);

			// List of secrets
			foreach (string secretID in secretList)
			{
				serializeData.AddStringParam(secretID);
			}
		}
		
		serializeData.AddIntParam(mLevelMaxProgress);
		
		serializeData.AddIntParam(mOwnerId);

        // The flag precedes the length and the array, and LoadFromFile13 reads them in that order.
        serializeData.AddBoolParam(mUserHasPhysicalToys);
        // Physical Toy Tracking
        serializeData.AddIntParam(mToysUsedOnceByUser.Length);
        foreach(bool hasUsedToy in mToysUsedOnceByUser)
        {
            serializeData.AddBoolParam(hasUsedToy);
        }
		
		serializeData.AddBoolParam(mDebugDataRecieved);

		// Digital Toy Tracking
		serializeData.AddIntParam(mOwnedDigitalToys.Count);
		for ( int index = 0; index < mOwnedDigitalToys.Count; ++index)
		{
			serializeData.AddIntParam( (int)mOwnedDigitalToys[index]);
		}
		
		// Toys
		ToyManager.GetInstance().SaveToFile(serializeData);
		
		// Toy Experience
		serializeData.AddStringParam(mSeenWhatsNew);
		
		// Toy Experience cache
		serializeData.AddIntParam(mToyCache.Count);
		foreach (KeyValuePair<ToyId.UUIDUint, ToyCache> pair in mToyCache)
		{
			ToyId.UUIDUint uuid = pair.Key;
			serializeData.AddIntParam((int)uuid.v1);
			serializeData.AddIntParam((int)uuid.v2);
			serializeData.AddIntParam((int)uuid.v3);
			serializeData.AddIntParam(pair.Value.mActualExp);
			serializeData.AddIntParam(pair.Value.mLastSavedExp);
		}

        // GEMs
        serializeData.AddIntParam(mOwnedGemShards.Length);
        for (int index = 0; index < mOwnedGemShards.Length; ++index)
        {
            serializeData.AddIntParam(mOwnedGemShards[index]);
        }

        serializeData.AddIntParam(mOwnedPets.Count);
        foreach (int pet in mOwnedPets)
        {
            serializeData.AddIntParam(pet);
        }
        serializeData.AddIntParam(mEquippedPetSaveID);
        serializeData.AddIntParam(mPetExperiences.Count);
        foreach (KeyValuePair<int, int> experienceEntry in mPetExperiences)
        {
            serializeData.AddIntParam(experienceEntry.Key);
            serializeData.AddIntParam(experienceEntry.Value);
        }

        // coins
        serializeData.AddIntParam(mCoins);

		FileManager.Save(GetSaveFileName(13), serializeData);
	}

	/// <summary>
	/// Reads format 13 in SaveToFile13's order; the physical toy flags are written into the
	/// existing array by index.
	/// </summary>
	private void LoadFromFile13()
	{
		SerializeData serializeData = FileManager.Load(GetSaveFileName(13));
		
		if (serializeData == null)
		{
			return;
		}
		
		int loopCounterIndexLimit = 0;
		int loopCounter = 0;			// Specific count, string length or keys
		
		mSavedSettings.musicVolume = serializeData.GetFloatParam();
		mSavedSettings.effectsVolume = serializeData.GetFloatParam();
		mSavedSettings.defaultDifficulty = (Level.eDifficulty)serializeData.GetIntParam();
		
		mLevelSaveDataLookup.Clear();
		loopCounterIndexLimit = serializeData.GetIntParam();
		for (int levelIndex = 0; levelIndex < loopCounterIndexLimit; ++levelIndex)
		{
			string levelID = serializeData.GetStringParam();
            LevelSaveData levelData = new LevelSaveData();
			
			// Stars
            levelData.mStars[(int)Level.eStar.kFirstStarPosition ]	= serializeData.GetBoolParam();
            levelData.mStars[(int)Level.eStar.kSecondStarPosition]	= serializeData.GetBoolParam();
            levelData.mStars[(int)Level.eStar.kThirdStarPosition ]	= serializeData.GetBoolParam();
			
			// Difficulty
            levelData.mMaxDifficultyUnlocked = (Level.eDifficulty)serializeData.GetIntParam();
			
			// If the level has been seen, not used anymore.
            levelData.mNewlyUnlocked = serializeData.GetBoolParam();
			
			//Tally
			loopCounter = serializeData.GetIntParam();
            levelData.mTallyCounter = TallyData.GetSkeletonTallyCounterCopy();
			for (int strIndex = 0; strIndex < loopCounter; ++strIndex )
			{
				//Id
				string stringParam = serializeData.GetStringParam();
				
				// Data
				int 	key = serializeData.GetIntParam();
				
                if (levelData.mTallyCounter.ContainsKey(stringParam))
				{
                    levelData.mTallyCounter[stringParam] = key;
				}
			}
			mLevelSaveDataLookup.Add(levelID, levelData);
		}
		
		// Encyclopedia
		mOwnedEncyclopedia.CharacterPageData.Clear();
		loopCounterIndexLimit = serializeData.GetIntParam();
		for (int pageIndex = 0; pageIndex < loopCounterIndexLimit; ++pageIndex)
		{
			int pageID = serializeData.GetIntParam();
			mOwnedEncyclopedia.CharacterPageData.Add(pageID);
		}

		// Vanity
		mOwnedVanity.Clear();
		loopCounterIndexLimit = serializeData.GetIntParam();
		for (int vanityIndex = 0; vanityIndex < loopCounterIndexLimit; ++vanityIndex)
		{
			string vanityID = serializeData.GetStringParam();
			mOwnedVanity.Add(vanityID);
		}
		
		// Collected Secrets
		mCollectedSecrets.Clear();
		loopCounterIndexLimit = serializeData.GetIntParam();
		for (int levelIndex = 0; levelIndex < loopCounterIndexLimit; ++levelIndex)
		{
			// level ID
			string levelID = serializeData.GetStringParam();

			// List of secretIds
			loopCounter = serializeData.GetIntParam();
			List<string> secretList = new List<string>();
			for (int secretIndex = 0; secretIndex < loopCounter; ++secretIndex)
			{
				string secretID = serializeData.GetStringParam();

				secretList.Add(secretID);
			}

			mCollectedSecrets.Add(levelID, secretList);
		}
		
		mLevelMaxProgress = serializeData.GetIntParam();
		
		mOwnerId = serializeData.GetIntParam();

        mUserHasPhysicalToys = serializeData.GetBoolParam();

        // If the stored count is smaller than the array, the remaining slots keep their current
        // values; for example, with 3 stored flags and an array of 5, slots 3 and 4 are untouched.
        loopCounterIndexLimit = serializeData.GetIntParam();
        for (int toyIndex = 0; toyIndex < loopCounterIndexLimit; ++toyIndex)
        {
            mToysUsedOnceByUser[toyIndex] = serializeData.GetBoolParam();
        }

		mDebugDataRecieved = serializeData.GetBoolParam();

		// Digital Toy tracking
		mOwnedDigitalToys.Clear();
		loopCounterIndexLimit = serializeData.GetIntParam();
		for (int index = 0; index < loopCounterIndexLimit; ++index)
		{
			mOwnedDigitalToys.Add( (ToyManager.eToy)serializeData.GetIntParam() );
		}
		
		// Toys
		ToyManager.GetInstance().LoadFromFile(serializeData);
		
		// Toy Experience
		mSeenWhatsNew = serializeData.GetStringParam();
		
		// Toy Experience cache
		mToyCache.Clear();
		loopCounterIndexLimit = serializeData.GetIntParam();
		for (int index = 0; index < loopCounterIndexLimit; ++index)
		{
			ToyId.UUIDUint key = new ToyId.UUIDUint();
			ToyCache value = new ToyCache();
			key.v1 = (uint)serializeData.GetIntParam();
			key.v2 = (uint)serializeData.GetIntParam();
			key.v3 = (uint)serializeData.GetIntParam();
			value.mActualExp = serializeData.GetIntParam();
			value.mLastSavedExp = serializeData.GetIntParam();
			mToyCache.Add(key, value);
		}
		//gems
        loopCounterIndexLimit = serializeData.GetIntParam();
        for (int index = 0; index < loopCounterIndexLimit; ++index)
        {
            mOwnedGemShards[index] = serializeData.GetIntParam();
        }
        mOwnedPets.Clear();
        int numOwnedPets = serializeData.GetIntParam();
        for (int index = 0; index < numOwnedPets; ++index)
        {
            int petType = serializeData.GetIntParam();
            mOwnedPets.Add(petType);
        }
        mEquippedPetSaveID = serializeData.GetIntParam();
        mPetExperiences.Clear();
        numOwnedPets = serializeData.GetIntParam();
        for (int index = 0; index < numOwnedPets; ++index)
        {
            int saveID = serializeData.GetIntParam();
            int experience = serializeData.GetIntParam();
            mPetExperiences.Add(saveID, experience);
        }

        // coins
        mCoins = serializeData.GetIntParam();
    }

    /// <summary>
    /// Writes format 7: settings, levels, encyclopedia, vanity, a gem count, secrets, level
    /// progress, owner ID, debug flag, digital toys and ToyManager's block, with nothing after that
    /// block.
    /// </summary>
    private void SaveToFile7()
    {
        if (GameSingletons.GetInstance().IsDemoMode())
        {
            return;
        }
        SerializeData serializeData = new SerializeData();

        serializeData.AddFloatParam(mSavedSettings.musicVolume);
        serializeData.AddFloatParam(mSavedSettings.effectsVolume);
        serializeData.AddIntParam((int)mSavedSettings.defaultDifficulty);
        serializeData.AddIntParam(mLevelSaveDataLookup.Count);
        foreach (string key in mLevelSaveDataLookup.Keys)
        {
            // Level id
            serializeData.AddStringParam(key);

            LevelSaveData levelData = mLevelSaveDataLookup[key];

            // Stars
            serializeData.AddBoolParam(levelData.mStars[(int)Level.eStar.kFirstStarPosition]);
            serializeData.AddBoolParam(levelData.mStars[(int)Level.eStar.kSecondStarPosition]);
            serializeData.AddBoolParam(levelData.mStars[(int)Level.eStar.kThirdStarPosition]);

            // Difficulty
            serializeData.AddIntParam((int)levelData.mMaxDifficultyUnlocked);

            // If the level has been seen, not used anymore.
            serializeData.AddBoolParam(levelData.mNewlyUnlocked);

            //Tally
            serializeData.AddIntParam(TallyData.GetSkeletonTallyIDs().Count);
            foreach (string tallyID in TallyData.GetSkeletonTallyIDs())
            {
                // Id
                serializeData.AddStringParam(tallyID);

                // Data
                serializeData.AddIntParam(levelData.mTallyCounter[tallyID]);
            }
        }

        // Encyclopedia
        serializeData.AddIntParam(mOwnedEncyclopedia.CharacterPageData.Count);
        foreach (int pageID in mOwnedEncyclopedia.CharacterPageData)
        {
            serializeData.AddIntParam(pageID);
        }

        // Vanity
        serializeData.AddIntParam(mOwnedVanity.Count);
        foreach (string vanityID in mOwnedVanity)
        {
            serializeData.AddStringParam(vanityID);
        }
        // The list is cleared before its count is written, so the stored count is 0.
        mOwnedGems.Clear();
        serializeData.AddIntParam(mOwnedGems.Count);
        
        // Collected Secrets
        serializeData.AddIntParam(mCollectedSecrets.Count);
        foreach (string levelID in mCollectedSecrets.Keys)
        {
            // Level ID
            serializeData.AddStringParam(levelID);

            List<string> secretList = mCollectedSecrets[levelID];
            serializeData.AddIntParam(secretList.Count);

            // List of secrets
            foreach (string secretID in secretList)
            {
                serializeData.AddStringParam(secretID);
            }
        }

        serializeData.AddIntParam(mLevelMaxProgress);

        serializeData.AddIntParam(mOwnerId);

        serializeData.AddBoolParam(mDebugDataRecieved);

        // Digital Toy Tracking
        serializeData.AddIntParam(mOwnedDigitalToys.Count);
        for (int index = 0; index < mOwnedDigitalToys.Count; ++index)
        {
            serializeData.AddIntParam((int)mOwnedDigitalToys[index]);
        }

        // Toys
        ToyManager.GetInstance().SaveToFile(serializeData);

        FileManager.Save(GetSaveFileName(7), serializeData);
    }

    /// <summary>
    /// Reads format 7, the first step UpgradeSaveToCurrent can take. Fields that format 7 does not
    /// hold keep their in-memory values, and SaveToFile8 and the later savers write those values as
    /// they are.
    /// </summary>
    private void LoadFromFile7()
    {
        SerializeData serializeData = FileManager.Load(GetSaveFileName(7));

        if (serializeData == null)
        {
            return;
        }

        int loopCounterIndexLimit = 0;
        int loopCounter = 0;            // Specific count, string length or keys

        mSavedSettings.musicVolume = serializeData.GetFloatParam();
        mSavedSettings.effectsVolume = serializeData.GetFloatParam();
        mSavedSettings.defaultDifficulty = (Level.eDifficulty)serializeData.GetIntParam();

        mLevelSaveDataLookup.Clear();
        loopCounterIndexLimit = serializeData.GetIntParam();
        for (int levelIndex = 0; levelIndex < loopCounterIndexLimit; ++levelIndex)
        {
            string levelID = serializeData.GetStringParam();
            LevelSaveData levelData = new LevelSaveData();

            // Stars
            levelData.mStars[(int)Level.eStar.kFirstStarPosition] = serializeData.GetBoolParam();
            levelData.mStars[(int)Level.eStar.kSecondStarPosition] = serializeData.GetBoolParam();
            levelData.mStars[(int)Level.eStar.kThirdStarPosition] = serializeData.GetBoolParam();

            // Difficulty
            levelData.mMaxDifficultyUnlocked = (Level.eDifficulty)serializeData.GetIntParam();

            // If the level has been seen, not used anymore.
            levelData.mNewlyUnlocked = serializeData.GetBoolParam();

            //Tally
            loopCounter = serializeData.GetIntParam();
            levelData.mTallyCounter = TallyData.GetSkeletonTallyCounterCopy();
            for (int strIndex = 0; strIndex < loopCounter; ++strIndex)
            {
                //Id
                string stringParam = serializeData.GetStringParam();

                // Data
                int key = serializeData.GetIntParam();

                if (levelData.mTallyCounter.ContainsKey(stringParam))
                {
                    levelData.mTallyCounter[stringParam] = key;
                }
            }
            mLevelSaveDataLookup.Add(levelID, levelData);
        }

        // Encyclopedia
        mOwnedEncyclopedia.CharacterPageData.Clear();
        loopCounterIndexLimit = serializeData.GetIntParam();
        for (int pageIndex = 0; pageIndex < loopCounterIndexLimit; ++pageIndex)
        {
            int pageID = serializeData.GetIntParam();
            mOwnedEncyclopedia.CharacterPageData.Add(pageID);
        }

        // Vanity
        mOwnedVanity.Clear();
        loopCounterIndexLimit = serializeData.GetIntParam();
        for (int vanityIndex = 0; vanityIndex < loopCounterIndexLimit; ++vanityIndex)
        {
            string vanityID = serializeData.GetStringParam();
            mOwnedVanity.Add(vanityID);
        }
        // Five values per stored gem record are consumed and dropped, so the collected secrets
        // block is read from the right position.
        mOwnedGems.Clear();
        loopCounterIndexLimit = serializeData.GetIntParam();
        for (int gemsIndex = 0; gemsIndex < loopCounterIndexLimit; ++gemsIndex)
        {
            int gemID = serializeData.GetIntParam();
            int levelID = serializeData.GetIntParam();
            int gemType = serializeData.GetIntParam();
            int gemMod = serializeData.GetIntParam();
            bool recentlyAdded = serializeData.GetBoolParam();
        }

        // Collected Secrets
        mCollectedSecrets.Clear();
        loopCounterIndexLimit = serializeData.GetIntParam();
        for (int levelIndex = 0; levelIndex < loopCounterIndexLimit; ++levelIndex)
        {
            // level ID
            string levelID = serializeData.GetStringParam();

            // List of secretIds
            loopCounter = serializeData.GetIntParam();
            List<string> secretList = new List<string>();
            for (int secretIndex = 0; secretIndex < loopCounter; ++secretIndex)
            {
                string secretID = serializeData.GetStringParam();

                secretList.Add(secretID);
            }

            mCollectedSecrets.Add(levelID, secretList);
        }

        mLevelMaxProgress = serializeData.GetIntParam();

        mOwnerId = serializeData.GetIntParam();

        mDebugDataRecieved = serializeData.GetBoolParam();

        // Digital Toy tracking
        loopCounterIndexLimit = serializeData.GetIntParam();
        for (int index = 0; index < loopCounterIndexLimit; ++index)
        {
            mOwnedDigitalToys.Add((ToyManager.eToy)serializeData.GetIntParam());
        }

        // Toys
        ToyManager.GetInstance().LoadFromFile(serializeData);
    }

    /// <summary>
    /// Writes format 8: format 7 followed by the seen-whats-new marker string after ToyManager's
    /// block.
    /// </summary>
    private void SaveToFile8()
    {
        if (GameSingletons.GetInstance().IsDemoMode())
        {
            return;
        }
        SerializeData serializeData = new SerializeData();

        serializeData.AddFloatParam(mSavedSettings.musicVolume);
        serializeData.AddFloatParam(mSavedSettings.effectsVolume);
        serializeData.AddIntParam((int)mSavedSettings.defaultDifficulty);
        serializeData.AddIntParam(mLevelSaveDataLookup.Count);
        foreach (string key in mLevelSaveDataLookup.Keys)
        {
            // Level id
            serializeData.AddStringParam(key);

            LevelSaveData levelData = mLevelSaveDataLookup[key];

            // Stars
            serializeData.AddBoolParam(levelData.mStars[(int)Level.eStar.kFirstStarPosition]);
            serializeData.AddBoolParam(levelData.mStars[(int)Level.eStar.kSecondStarPosition]);
            serializeData.AddBoolParam(levelData.mStars[(int)Level.eStar.kThirdStarPosition]);

            // Difficulty
            serializeData.AddIntParam((int)levelData.mMaxDifficultyUnlocked);

            // If the level has been seen, not used anymore.
            serializeData.AddBoolParam(levelData.mNewlyUnlocked);

            //Tally
            serializeData.AddIntParam(TallyData.GetSkeletonTallyIDs().Count);
            foreach (string tallyID in TallyData.GetSkeletonTallyIDs())
            {
                // Id
                serializeData.AddStringParam(tallyID);

                // Data
                serializeData.AddIntParam(levelData.mTallyCounter[tallyID]);
            }
        }

        // Encyclopedia
        serializeData.AddIntParam(mOwnedEncyclopedia.CharacterPageData.Count);
        foreach (int pageID in mOwnedEncyclopedia.CharacterPageData)
        {
            serializeData.AddIntParam(pageID);
        }

        // Vanity
        serializeData.AddIntParam(mOwnedVanity.Count);
        foreach (string vanityID in mOwnedVanity)
        {
            serializeData.AddStringParam(vanityID);
        }
        mOwnedGems.Clear();
        serializeData.AddIntParam(mOwnedGems.Count);
        
        // Collected Secrets
        serializeData.AddIntParam(mCollectedSecrets.Count);
        foreach (string levelID in mCollectedSecrets.Keys)
        {
            // Level ID
            serializeData.AddStringParam(levelID);

            List<string> secretList = mCollectedSecrets[levelID];
            serializeData.AddIntParam(secretList.Count);

            // List of secrets
            foreach (string secretID in secretList)
            {
                serializeData.AddStringParam(secretID);
            }
        }

        serializeData.AddIntParam(mLevelMaxProgress);

        serializeData.AddIntParam(mOwnerId);

        serializeData.AddBoolParam(mDebugDataRecieved);

        // Digital Toy Tracking
        serializeData.AddIntParam(mOwnedDigitalToys.Count);
        for (int index = 0; index < mOwnedDigitalToys.Count; ++index)
        {
            serializeData.AddIntParam((int)mOwnedDigitalToys[index]);
        }

        // Toys
        ToyManager.GetInstance().SaveToFile(serializeData);

        // The marker is the last value in this format.
        serializeData.AddStringParam(mSeenWhatsNew);

        FileManager.Save(GetSaveFileName(8), serializeData);
    }

    /// <summary>
    /// Reads format 8; it ends by reading the marker string that follows ToyManager's block.
    /// </summary>
    private void LoadFromFile8()
    {
        SerializeData serializeData = FileManager.Load(GetSaveFileName(8));

        if (serializeData == null)
        {
            return;
        }

        int loopCounterIndexLimit = 0;
        int loopCounter = 0;            // Specific count, string length or keys

        mSavedSettings.musicVolume = serializeData.GetFloatParam();
        mSavedSettings.effectsVolume = serializeData.GetFloatParam();
        mSavedSettings.defaultDifficulty = (Level.eDifficulty)serializeData.GetIntParam();

        mLevelSaveDataLookup.Clear();
        loopCounterIndexLimit = serializeData.GetIntParam();
        for (int levelIndex = 0; levelIndex < loopCounterIndexLimit; ++levelIndex)
        {
            string levelID = serializeData.GetStringParam();
            LevelSaveData levelData = new LevelSaveData();

            // Stars
            levelData.mStars[(int)Level.eStar.kFirstStarPosition] = serializeData.GetBoolParam();
            levelData.mStars[(int)Level.eStar.kSecondStarPosition] = serializeData.GetBoolParam();
            levelData.mStars[(int)Level.eStar.kThirdStarPosition] = serializeData.GetBoolParam();

            // Difficulty
            levelData.mMaxDifficultyUnlocked = (Level.eDifficulty)serializeData.GetIntParam();

            // If the level has been seen, not used anymore.
            levelData.mNewlyUnlocked = serializeData.GetBoolParam();

            //Tally
            loopCounter = serializeData.GetIntParam();
            levelData.mTallyCounter = TallyData.GetSkeletonTallyCounterCopy();
            for (int strIndex = 0; strIndex < loopCounter; ++strIndex)
            {
                //Id
                string stringParam = serializeData.GetStringParam();

                // Data
                int key = serializeData.GetIntParam();

                if (levelData.mTallyCounter.ContainsKey(stringParam))
                {
                    levelData.mTallyCounter[stringParam] = key;
                }
            }
            mLevelSaveDataLookup.Add(levelID, levelData);
        }

        // Encyclopedia
        mOwnedEncyclopedia.CharacterPageData.Clear();
        loopCounterIndexLimit = serializeData.GetIntParam();
        for (int pageIndex = 0; pageIndex < loopCounterIndexLimit; ++pageIndex)
        {
            int pageID = serializeData.GetIntParam();
            mOwnedEncyclopedia.CharacterPageData.Add(pageID);
        }

        // Vanity
        mOwnedVanity.Clear();
        loopCounterIndexLimit = serializeData.GetIntParam();
        for (int vanityIndex = 0; vanityIndex < loopCounterIndexLimit; ++vanityIndex)
        {
            string vanityID = serializeData.GetStringParam();
            mOwnedVanity.Add(vanityID);
        }
        mOwnedGems.Clear();
        loopCounterIndexLimit = serializeData.GetIntParam();
        for (int gemsIndex = 0; gemsIndex < loopCounterIndexLimit; ++gemsIndex)
        {
            int gemID = serializeData.GetIntParam();
            int levelID = serializeData.GetIntParam();
            int gemType = serializeData.GetIntParam();
            int gemMod = serializeData.GetIntParam();
            bool recentlyAdded = serializeData.GetBoolParam();
        }

        // Collected Secrets
        mCollectedSecrets.Clear();
        loopCounterIndexLimit = serializeData.GetIntParam();
        for (int levelIndex = 0; levelIndex < loopCounterIndexLimit; ++levelIndex)
        {
            // level ID
            string levelID = serializeData.GetStringParam();

            // List of secretIds
            loopCounter = serializeData.GetIntParam();
            List<string> secretList = new List<string>();
            for (int secretIndex = 0; secretIndex < loopCounter; ++secretIndex)
            {
                string secretID = serializeData.GetStringParam();

                secretList.Add(secretID);
            }

            mCollectedSecrets.Add(levelID, secretList);
        }

        mLevelMaxProgress = serializeData.GetIntParam();

        mOwnerId = serializeData.GetIntParam();

        mDebugDataRecieved = serializeData.GetBoolParam();

        // Digital Toy tracking
        loopCounterIndexLimit = serializeData.GetIntParam();
        for (int index = 0; index < loopCounterIndexLimit; ++index)
        {
            mOwnedDigitalToys.Add((ToyManager.eToy)serializeData.GetIntParam());
        }

        // Toys
        ToyManager.GetInstance().LoadFromFile(serializeData);

        mSeenWhatsNew = serializeData.GetStringParam();
    }

    /// <summary>
    /// Writes format 9: format 8 followed by the toy cache. Each entry is the three UUID parts and
    /// two zero ints; the experience values held in mToyCache are not part of this format.
    /// </summary>
    private void SaveToFile9()
    {
        if (GameSingletons.GetInstance().IsDemoMode())
        {
            return;
        }
        SerializeData serializeData = new SerializeData();

        serializeData.AddFloatParam(mSavedSettings.musicVolume);
        serializeData.AddFloatParam(mSavedSettings.effectsVolume);
        serializeData.AddIntParam((int)mSavedSettings.defaultDifficulty);
        serializeData.AddIntParam(mLevelSaveDataLookup.Count);
        foreach (string key in mLevelSaveDataLookup.Keys)
        {
            // Level id
            serializeData.AddStringParam(key);

            LevelSaveData levelData = mLevelSaveDataLookup[key];

            // Stars
            serializeData.AddBoolParam(levelData.mStars[(int)Level.eStar.kFirstStarPosition]);
            serializeData.AddBoolParam(levelData.mStars[(int)Level.eStar.kSecondStarPosition]);
            serializeData.AddBoolParam(levelData.mStars[(int)Level.eStar.kThirdStarPosition]);

            // Difficulty
            serializeData.AddIntParam((int)levelData.mMaxDifficultyUnlocked);

            // If the level has been seen, not used anymore.
            serializeData.AddBoolParam(levelData.mNewlyUnlocked);

            //Tally
            serializeData.AddIntParam(TallyData.GetSkeletonTallyIDs().Count);
            foreach (string tallyID in TallyData.GetSkeletonTallyIDs())
            {
                // Id
                serializeData.AddStringParam(tallyID);

                // Data
                serializeData.AddIntParam(levelData.mTallyCounter[tallyID]);
            }
        }

        // Encyclopedia
        serializeData.AddIntParam(mOwnedEncyclopedia.CharacterPageData.Count);
        foreach (int pageID in mOwnedEncyclopedia.CharacterPageData)
        {
            serializeData.AddIntParam(pageID);
        }

        // Vanity
        serializeData.AddIntParam(mOwnedVanity.Count);
        foreach (string vanityID in mOwnedVanity)
        {
            serializeData.AddStringParam(vanityID);
        }
        mOwnedGems.Clear();
        serializeData.AddIntParam(mOwnedGems.Count);
        
        // Collected Secrets
        serializeData.AddIntParam(mCollectedSecrets.Count);
        foreach (string levelID in mCollectedSecrets.Keys)
        {
            // Level ID
            serializeData.AddStringParam(levelID);

            List<string> secretList = mCollectedSecrets[levelID];
            serializeData.AddIntParam(secretList.Count);

            // List of secrets
            foreach (string secretID in secretList)
            {
                serializeData.AddStringParam(secretID);
            }
        }

        serializeData.AddIntParam(mLevelMaxProgress);

        serializeData.AddIntParam(mOwnerId);

        serializeData.AddBoolParam(mDebugDataRecieved);

        // Digital Toy Tracking
        serializeData.AddIntParam(mOwnedDigitalToys.Count);
        for (int index = 0; index < mOwnedDigitalToys.Count; ++index)
        {
            serializeData.AddIntParam((int)mOwnedDigitalToys[index]);
        }

        // Toys
        ToyManager.GetInstance().SaveToFile(serializeData);

        serializeData.AddStringParam(mSeenWhatsNew);

        // Toy Experience cache
        serializeData.AddIntParam(mToyCache.Count);
        foreach (KeyValuePair<ToyId.UUIDUint, ToyCache> pair in mToyCache)
        {
            ToyId.UUIDUint uuid = pair.Key;
            serializeData.AddIntParam((int)uuid.v1);
            serializeData.AddIntParam((int)uuid.v2);
            serializeData.AddIntParam((int)uuid.v3);
            serializeData.AddIntParam(0);
            serializeData.AddIntParam(0);
        }

        FileManager.Save(GetSaveFileName(9), serializeData);
    }

    /// <summary>
    /// Reads format 9. Toy cache entries get fresh ToyCache values with both experiences at -1,
    /// because the two stored ints per entry are read and dropped.
    /// </summary>
    private void LoadFromFile9()
    {
        SerializeData serializeData = FileManager.Load(GetSaveFileName(9));

        if (serializeData == null)
        {
            return;
        }

        int loopCounterIndexLimit = 0;
        int loopCounter = 0;

        mSavedSettings.musicVolume = serializeData.GetFloatParam();
        mSavedSettings.effectsVolume = serializeData.GetFloatParam();
        mSavedSettings.defaultDifficulty = (Level.eDifficulty)serializeData.GetIntParam();

        mLevelSaveDataLookup.Clear();
        loopCounterIndexLimit = serializeData.GetIntParam();
        for (int levelIndex = 0; levelIndex < loopCounterIndexLimit; ++levelIndex)
        {
            string levelID = serializeData.GetStringParam();
            LevelSaveData levelData = new LevelSaveData();

            // Stars
            levelData.mStars[(int)Level.eStar.kFirstStarPosition] = serializeData.GetBoolParam();
            levelData.mStars[(int)Level.eStar.kSecondStarPosition] = serializeData.GetBoolParam();
            levelData.mStars[(int)Level.eStar.kThirdStarPosition] = serializeData.GetBoolParam();

            // Difficulty
            levelData.mMaxDifficultyUnlocked = (Level.eDifficulty)serializeData.GetIntParam();

            // If the level has been seen, not used anymore.
            levelData.mNewlyUnlocked = serializeData.GetBoolParam();

            //Tally
            loopCounter = serializeData.GetIntParam();
            levelData.mTallyCounter = TallyData.GetSkeletonTallyCounterCopy();
            for (int strIndex = 0; strIndex < loopCounter; ++strIndex)
            {
                //Id
                string stringParam = serializeData.GetStringParam();

                // Data
                int key = serializeData.GetIntParam();

                if (levelData.mTallyCounter.ContainsKey(stringParam))
                {
                    levelData.mTallyCounter[stringParam] = key;
                }
            }
            mLevelSaveDataLookup.Add(levelID, levelData);
        }

        // Encyclopedia
        mOwnedEncyclopedia.CharacterPageData.Clear();
        loopCounterIndexLimit = serializeData.GetIntParam();
        for (int pageIndex = 0; pageIndex < loopCounterIndexLimit; ++pageIndex)
        {
            int pageID = serializeData.GetIntParam();
            mOwnedEncyclopedia.CharacterPageData.Add(pageID);
        }

        // Vanity
        mOwnedVanity.Clear();
        loopCounterIndexLimit = serializeData.GetIntParam();
        for (int vanityIndex = 0; vanityIndex < loopCounterIndexLimit; ++vanityIndex)
        {
            string vanityID = serializeData.GetStringParam();
            mOwnedVanity.Add(vanityID);
        }
        mOwnedGems.Clear();
        loopCounterIndexLimit = serializeData.GetIntParam();
        for (int gemsIndex = 0; gemsIndex < loopCounterIndexLimit; ++gemsIndex)
        {
            int gemID = serializeData.GetIntParam();
            int levelID = serializeData.GetIntParam();
            int gemType = serializeData.GetIntParam();
            int gemMod = serializeData.GetIntParam();
            bool recentlyAdded = serializeData.GetBoolParam();
        }

        // Collected Secrets
        mCollectedSecrets.Clear();
        loopCounterIndexLimit = serializeData.GetIntParam();
        for (int levelIndex = 0; levelIndex < loopCounterIndexLimit; ++levelIndex)
        {
            // level ID
            string levelID = serializeData.GetStringParam();

            // List of secretIds
            loopCounter = serializeData.GetIntParam();
            List<string> secretList = new List<string>();
            for (int secretIndex = 0; secretIndex < loopCounter; ++secretIndex)
            {
                string secretID = serializeData.GetStringParam();

                secretList.Add(secretID);
            }

            mCollectedSecrets.Add(levelID, secretList);
        }

        mLevelMaxProgress = serializeData.GetIntParam();

        mOwnerId = serializeData.GetIntParam();

        mDebugDataRecieved = serializeData.GetBoolParam();

        // Digital Toy tracking
        loopCounterIndexLimit = serializeData.GetIntParam();
        for (int index = 0; index < loopCounterIndexLimit; ++index)
        {
            mOwnedDigitalToys.Add((ToyManager.eToy)serializeData.GetIntParam());
        }

        // Toys
        ToyManager.GetInstance().LoadFromFile(serializeData);

        // Toy Experience
        mSeenWhatsNew = serializeData.GetStringParam();

        // Toy Experience cache
        loopCounterIndexLimit = serializeData.GetIntParam();
        for (int index = 0; index < loopCounterIndexLimit; ++index)
        {
            ToyId.UUIDUint key = new ToyId.UUIDUint();
            ToyCache value = new ToyCache();
            key.v1 = (uint)serializeData.GetIntParam();
            key.v2 = (uint)serializeData.GetIntParam();
            key.v3 = (uint)serializeData.GetIntParam();
            // These two reads consume the zero placeholders SaveToFile9 writes for each entry.
            serializeData.GetIntParam();
            serializeData.GetIntParam();
            // Dictionary.Add throws ArgumentException if this UUID is already in mToyCache.
            mToyCache.Add(key, value);
        }
    }
    #endregion

    /// <summary>
    /// Static access to the instance that GameSingletons holds; AddGemShard reaches AddTallyCount
    /// through it.
    /// </summary>
    public static PlayerEntitlement GetPlayerEntitlement()
    {
        return GameSingletons.GetInstance().GetPlayerEntitlement();
    }

    /// <summary>
    /// Call before the data is used. When no file exists for kVersion it first upgrades any older
    /// file; it then loads the current file, which leaves the constructor defaults when there is
    /// none, and finally turns a progress of -1 into 0.
    /// </summary>
    public void Initialize()
    {
	    // The upgrade runs only when the current file is missing, so an existing format 14 file
	    // means older files are not looked at here.
	    if (!System.IO.File.Exists(GetSaveFileName(kVersion)))
        {
            UpgradeSaveToCurrent();
        }
        LoadEntitlementsFromFile();

        // If no progress recorded, start from the beginning.
        if (mLevelMaxProgress == -1)
        {
            // SetLevelProgress(0) raises -1 to 0 and calls LevelData.UnlockLevels(0); it does not
            // mark the data dirty.
            SetLevelProgress(0);
        }
    }

    /// <summary>
    /// Adds the toy once and marks the data dirty; a repeat call leaves both the list and the flag
    /// unchanged.
    /// </summary>
    public void EntitleDigitalToy(ToyManager.eToy toy)
    {
        if (!mOwnedDigitalToys.Contains(toy))
        {
            mOwnedDigitalToys.Add(toy);
            SetDirty();
        }
    }

    /// <summary>
    /// Writes at most one save per call: any number of SetDirty calls since the last call collapse
    /// into a single SaveToFile14. The flag is cleared before writing, so in demo mode, where
    /// SaveToFile14 returns early, the pending change is not retried.
    /// </summary>
    public void Update()
    {
		if (mDirty)
		{
			mDirty = false;
			// Save ep back to file
			SaveToFile14();
		}
    }

    public bool OwnsDigitalToy (ToyManager.eToy toy)
    {
        return mOwnedDigitalToys.Contains(toy);
    }

    /// <summary>
    /// Scans page IDs 0 to 99999 and adds every ID present in
    /// EncyclopediaData.PageIDToEntitlementTable that is not yet owned. It does not call SetDirty,
    /// so the pages reach disk with the next save caused by some other change.
    /// </summary>
    public void DEBUGGiveAllEncyclopediaData()
    {
        EncyclopediaData.EntitlementEncyclopediaData entitlementData;
        for (int i = 0; i < 100000; ++i)
        {
            if (EncyclopediaData.PageIDToEntitlementTable.TryGetValue(i, out entitlementData))
            {
                if (!mOwnedEncyclopedia.CharacterPageData.Contains(i))
                {
                    mOwnedEncyclopedia.CharacterPageData.Add(i);
                }
            }
        }
    }

    public void EntitleEncyclopediaData(int pageID)
    {
        // Each page is entitled once. Repeats are ignored and do not mark the data dirty.
        if (!mOwnedEncyclopedia.CharacterPageData.Contains(pageID))
        {
            mOwnedEncyclopedia.CharacterPageData.Add(pageID);
            SetDirty();
        }
    }

    /// <summary>
    /// Linear search over the owned page IDs; the initial false is always overwritten.
    /// </summary>
    public bool IsEncyclopediaDataOwned(int pageID)
    {
        bool retVal = false;
        retVal = mOwnedEncyclopedia.CharacterPageData.Contains(pageID);

        return retVal;
    }
	
	/// <summary>
	/// Shorthand for adding 1 to a tally on the current level.
	/// </summary>
	public void AddTallyCount(string tallyID)
	{
		AddTallyCount(tallyID, 1);
	}
	
	/// <summary>
	/// Adds number to the tally of the level GameSingletons reports as current; a negative number
	/// subtracts. If that level has no save entry nothing changes apart from the warning
	/// GetLevelSaveData logs. No SetDirty call.
	/// </summary>
	public void AddTallyCount(string tallyID, int number)
	{
        LevelSaveData levelData = GetLevelSaveData(GameSingletons.GetInstance().GetCurrentLevelID());
        if (levelData != null)
		{
            levelData.mTallyCounter[tallyID] += number;
		}
	}

    /// <summary>
    /// Returns 0 when the level has no entry; an unknown tally ID on a known level throws
    /// KeyNotFoundException.
    /// </summary>
    public int GetTallyCount (string levelID, string tallyID)
    {
        LevelSaveData levelData = GetLevelSaveData(levelID);
        if (levelData != null)
        {
            return levelData.mTallyCounter[tallyID];
        }
        return 0;
    }

    /// <summary>
    /// Changes the default difficulty without calling SetDirty, so it is written with the next
    /// save.
    /// </summary>
    public void SetCurrentDifficulty(Level.eDifficulty difficulty)
    {
        mSavedSettings.defaultDifficulty = difficulty;
    }

    public Level.eDifficulty GetCurrentDifficulty()
    {
        return mSavedSettings.defaultDifficulty;
    }

    /// <summary>
    /// Adds the vanity only when VanityInfo knows the ID and does not flag it as not real; a
    /// flagged ID logs an error instead, and an unknown ID is ignored without a message. The list
    /// is not checked first, so a second call stores the ID a second time and both copies are
    /// saved.
    /// </summary>
    public void EntitleVanity(string vanityID)
    {
        VanityInfo vanity = VanityInfo.GetVanityInfoByID(vanityID);
        if (vanity != null)
        {
            if (VanityInfo.IsNotRealVanity(vanityID))
            {
                UnityEngine.Debug.LogError("Trying to entitle fake vanity: " + vanityID + "\n");
            }
            else
            {
                mOwnedVanity.Add(vanityID);
                SetDirty();
            }
        }
    }

    public int GetLoadingScreenTipIndex()
    {
        return mLoadingScreenTipIndex;
    }

    /// <summary>
    /// Not marked dirty; only format 14 stores it, with the next write.
    /// </summary>
    public void SetLoadingScreenTipIndex(int index)
    {
        mLoadingScreenTipIndex = index;
    }

    public int GetMapChapter()
    {
        return mMapChapter;
    }

    /// <summary>
    /// Marks the data dirty so Update writes the new chapter.
    /// </summary>
    public void SetMapChapter(int chapter)
    {
        mMapChapter = chapter;
        SetDirty();
    }

    public bool IsVanityOwned(string vanityID)
    {
        return mOwnedVanity.Contains(vanityID);
    }

    #region Gem Shards
    /// <summary>
    /// Accepts pickup types whose int value is 5 to 10. Values 5 to 7 map straight to shard indices
    /// 0 to 2 (type 6 goes to index 1), and kGemShardMax, kGemLevel3Health and kGemLevel3Loot map
    /// to 0, 1 and 2. The count is added, three shard types also add it to a tally on the current
    /// level, and other types are ignored. No SetDirty call.
    /// </summary>
    public void AddGemShard (Pickup.eType type, int count)
    {
        if ((int)type >= 5 && (int)type < 11)
        {
            int index = -1;
            if ((int)type >= 5 && (int)type < 8)
            {
                index = (int)type - 5;
            }
            else if ( type == Pickup.eType.kGemShardMax)
            {
                index = 0;
            }
            else if ( type == Pickup.eType.kGemLevel3Health)
            {
                index = 1;
            }
            else if ( type == Pickup.eType.kGemLevel3Loot)
            {
                index = 2;
            }
            // index must have been set by one of the branches above; if it is still -1 this line
            // throws IndexOutOfRangeException.
            mOwnedGemShards[index] += count;
            if (type == Pickup.eType.kGemShardHealth)
            {
                // Reaches AddTallyCount through the static accessor, which adds to the current
                // level's tally; a negative count coming from UseGemShard lowers the tally as
                // well.
                PlayerEntitlement.GetPlayerEntitlement().AddTallyCount("tally_counter_health_shard", count);
            } 
            else if (type == Pickup.eType.kGemMin)
            {
                PlayerEntitlement.GetPlayerEntitlement().AddTallyCount("tally_counter_damage_shard", count);
            } 
            else if (type == Pickup.eType.kGemShardLoot)
            {
                PlayerEntitlement.GetPlayerEntitlement().AddTallyCount("tally_counter_loot_shard", count);
            }
        }
    }

    /// <summary>
    /// Removes shards by adding the negated count; there is no floor at zero, so using 5 of 3
    /// leaves -2.
    /// </summary>
    public void UseGemShard (Pickup.eType type, int count)
    {
        AddGemShard(type, -count);
    }

    /// <summary>
    /// Uses the same type-to-index mapping as AddGemShard; any other type reports 0.
    /// </summary>
    public int GetGemShardCount (Pickup.eType type)
    {
        if ((int)type >= 5 && (int)type < 8)
        {
            return mOwnedGemShards[(int)type - 5];
        }
        else if (type == Pickup.eType.kGemShardMax)
        {
            return mOwnedGemShards[0];
        }
        else if (type == Pickup.eType.kGemLevel3Health)
        {
            return mOwnedGemShards[1];
        }
        else if (type == Pickup.eType.kGemLevel3Loot)
        {
            return mOwnedGemShards[2];
        }
        return 0;
    }
    #endregion

	// Settings
	public void SetMusicVolume(float v)
	{
		// Marks the data dirty so Update writes the new volume.
		mSavedSettings.musicVolume = v;
		SetDirty();
	}

	public float GetMusicVolume()
	{
		return mSavedSettings.musicVolume;
	}

	public void SetEffectsVolume(float v)
	{
		mSavedSettings.effectsVolume = v;
		SetDirty();
	}
	
	public float GetEffectsVolume()
	{
		return mSavedSettings.effectsVolume;
	}

    // Level
    public LevelSaveData GetLevelSaveData (string levelID)
    {
        // A null ID or an ID with no entry logs a warning and yields null; the callers in this
        // class treat null as no data.
        if (levelID != null && mLevelSaveDataLookup.ContainsKey(levelID))
        {
            return mLevelSaveDataLookup[levelID];
        }
        UnityEngine.Debug.Log("Warning! Looking for nonexistant levelID: " + levelID + ". mLevelSaveDataLookup size: " + mLevelSaveDataLookup.Count);
        return null;
    }

    /// <summary>
    /// Creates the entry if needed, raises the max difficulty by enum value but never lowers it,
    /// and fills an empty tally counter from the skeleton. Example: unlocked at kNormal, a call
    /// with a lower difficulty keeps kNormal. It marks the data dirty on every call, even when
    /// nothing changed.
    /// </summary>
    public void UnlockLevel(string levelID, Level.eDifficulty difficulty)
    {
		if ( !mLevelSaveDataLookup.ContainsKey(levelID) )
		{
			mLevelSaveDataLookup[levelID] = new LevelSaveData();
		}
		
		if ( mLevelSaveDataLookup[levelID].mMaxDifficultyUnlocked < difficulty)
		{
			mLevelSaveDataLookup[levelID].mMaxDifficultyUnlocked = difficulty;
		}

        // A new entry starts with an empty counter, so this gives it every skeleton tally ID
        // before the savers index it.
        if (mLevelSaveDataLookup[levelID].mTallyCounter.Count == 0)
        {
            mLevelSaveDataLookup[levelID].mTallyCounter = TallyData.GetSkeletonTallyCounterCopy();
        }

        SetDirty();
    }

    /// <summary>
    /// Clears the newly-unlocked flag without marking the data dirty.
    /// </summary>
    public void SetLevelSeenUnlocked(string levelID)
    {
        LevelSaveData saveData = GetLevelSaveData(levelID);
        if (saveData != null)
        {
            saveData.mNewlyUnlocked = false;
        }
    }

    public bool IsLevelNewlyUnlocked(string levelID)
    {
        LevelSaveData saveData = GetLevelSaveData(levelID);
        if (saveData != null)
        {
            return saveData.mNewlyUnlocked;
        }
        // If we have nothing on it, it's newly unlocked.
        return true;
    }

    /// <summary>
    /// starID indexes mStars directly, and the level must already be in the lookup because the
    /// indexer throws KeyNotFoundException otherwise. The analytics event and the dirty mark happen
    /// only the first time a given star is set.
    /// </summary>
    public void SetLevelStars(string levelID, int starID)
    {
        if ( !mLevelSaveDataLookup[levelID].mStars[ starID ] )
        {
            Analytics.GetInstance().SendHitEvent("LevelStarComplete", starID.ToString());
            mLevelSaveDataLookup[levelID].mStars[starID] = true;
            SetDirty();
        }
    }

    public int GetLevelMaxProgress()
    {
        return mLevelMaxProgress;
    }

    /// <summary>
    /// Only raises progress. Example: at 3, SetLevelProgress(2) does nothing, while
    /// SetLevelProgress(5) stores 5 and calls LevelData.UnlockLevels(5). No SetDirty call.
    /// </summary>
    public void SetLevelProgress(int progress)
    {
        if ( mLevelMaxProgress < progress )
        {
            mLevelMaxProgress = progress;
            LevelData.UnlockLevels(mLevelMaxProgress);
        }
    }

    /// <summary>
    /// Hashes the decimal string of the current DateTime tick count with Animator.StringToHash to
    /// get an int.
    /// </summary>
    private int generateOwnerId()
    {
        DateTime dtNow = DateTime.Now;
        String currentTime = dtNow.Ticks.ToString();

        return UnityEngine.Animator.StringToHash(currentTime);
    }

    /// <summary>
    /// Creates the ID lazily on first use; 0 counts as not yet created, and the new value is marked
    /// for saving.
    /// </summary>
    public int GetOwnerId()
    {
        if (mOwnerId == 0)
        {
            mOwnerId = generateOwnerId();
            SetDirty();
        }
		
        return mOwnerId;
    }

    /// <summary>
    /// Creates the level's list on first use and adds the secret once; SetDirty is called even when
    /// the secret was already there.
    /// </summary>
    public void AddSecret(string levelID, string secretID)
    {
        if (!mCollectedSecrets.ContainsKey(levelID))
        {
            List<string> newLevelSecrets = new List<string>();

            mCollectedSecrets.Add(levelID, newLevelSecrets);
        }

        if (!mCollectedSecrets[levelID].Contains(secretID))
        {
            mCollectedSecrets[levelID].Add(secretID);
        }
        SetDirty();
    }

    // User-Based Toy Tracking
    public void SetUserHasPhysicalToys()
    {
        // The first call sets the flag, sends one analytics event carrying the owner ID (created
        // now if needed) and marks the data dirty; later calls do nothing.
        if (!mUserHasPhysicalToys)
        {
            mUserHasPhysicalToys = true;
            Analytics.GetInstance().SendHitEvent("UserHasPhysicalToys", GetOwnerId().ToString() );
            SetDirty();
        }
    }

    private bool UserHasPhysicalToys()
    {
        return mUserHasPhysicalToys;
    }

    /// <summary>
    /// Records a toy's first use only after SetUserHasPhysicalToys has run; uses before that are
    /// not recorded. The toy's int value indexes mToysUsedOnceByUser, and the event name includes
    /// the toy's enum name.
    /// </summary>
    public void FirstTimeToyUsed(ToyManager.eToy toy)
    {
        if ( UserHasPhysicalToys() && !mToysUsedOnceByUser[(int)toy])
        {
            mToysUsedOnceByUser[(int)toy] = true;
            Analytics.GetInstance().SendHitEvent("FirstTimeToyUsed:" + toy.ToString(), GetOwnerId().ToString() );
            SetDirty();
        }
    }

    /// <summary>
    /// Only marks; Update performs the write. Setters that skip this call (difficulty, tip index,
    /// coins, level progress, tallies, gem shards, pet experience, toy caches, seen-whats-new)
    /// reach disk only with the next write caused by another change or by SaveEntitlementsToFile.
    /// </summary>
    public void SetDirty()
    {
        mDirty = true;
    }
    
    /// <summary>
    /// False for a null or unknown level; otherwise whether that level's list holds the secret.
    /// </summary>
    public bool IsSecretCollected(string levelID, string secretID)
    {
        if (levelID != null && mCollectedSecrets.ContainsKey(levelID) )
        {
            return mCollectedSecrets[levelID].Contains(secretID);
        }
        return false;
    }

    public bool DebugDataRecieved()
	{
		return mDebugDataRecieved;
	}

	/// <summary>
	/// Sets the flag and marks the data dirty so it is saved.
	/// </summary>
	public void SetDebugDataRecieved()
	{
		mDebugDataRecieved = true;
		SetDirty();
	}

    /// <summary>
    /// True only after SetSeenWhatsNew stores the same marker; the empty string set by the
    /// constructor, or any other stored marker, reads as not seen.
    /// </summary>
    public bool HasSeenWhatsNew()
	{
        return mSeenWhatsNew == "4";
	}
    /// <summary>
    /// A new entry gets only the actual experience, leaving the last-saved value at -1; for
    /// example, a new toy set to 50 holds 50 and -1. Not marked dirty.
    /// </summary>
    public void SetActualExpCache(ToyId.UUIDUint toyID, int exp)
    {
        if (!mToyCache.ContainsKey(toyID))
        {
            ToyCache newToy = new ToyCache();
            newToy.mActualExp = exp;
            mToyCache.Add(toyID, newToy);
        }
        else
        {
            mToyCache[toyID].mActualExp = exp;
        }
    }

    /// <summary>
    /// Mirror of SetActualExpCache for the last-saved value; a new entry keeps its actual
    /// experience at -1.
    /// </summary>
    public void SetLastSavedExpCache(ToyId.UUIDUint toyID, int exp)
    {
        if (!mToyCache.ContainsKey(toyID))
        {
            ToyCache newToy = new ToyCache();
            newToy.mLastSavedExp = exp;
            mToyCache.Add(toyID, newToy);
        }
        else
        {
            mToyCache[toyID].mLastSavedExp = exp;
        }
    }

    /// <summary>
    /// -1 for an unknown toy, the same value as an entry whose field was never set.
    /// </summary>
    public int GetActualExpCache(ToyId.UUIDUint toyID)
    {
        if (mToyCache.ContainsKey(toyID))
        {
            return mToyCache[toyID].mActualExp;
        }
        return -1;
    }

    public int GetLastSavedExpCache(ToyId.UUIDUint toyID)
    {
        if (mToyCache.ContainsKey(toyID))
        {
            return mToyCache[toyID].mLastSavedExp;
        }
        return -1;
    }

    /// <summary>
    /// Not marked dirty; the marker is written with the next save.
    /// </summary>
    public void SetSeenWhatsNew()
    {
        mSeenWhatsNew = "4";
    }

    #region Pets
    /// <summary>
    /// Adds the save ID once and marks the data dirty only when it was new.
    /// </summary>
    public void EntitlePet( int petSaveID )
    {
        if (!mOwnedPets.Contains( petSaveID ))
        {
            mOwnedPets.Add( petSaveID );
            SetDirty();
        }
    }

    public bool IsPetOwned (int petSaveID)
    {
        return mOwnedPets.Contains(petSaveID);
    }
    
    /// <summary>
    /// An unknown ID starts at 0 before the delta is added; AddPetExperience(4, 30) twice gives 60.
    /// Not marked dirty.
    /// </summary>
    public void AddPetExperience(int saveID, int deltaExp)
    {
        if (!mPetExperiences.ContainsKey(saveID))
        {
            mPetExperiences[saveID] = 0;
        }
        mPetExperiences[saveID] += deltaExp;
    }

    /// <summary>
    /// Returns 0 for an ID with no entry, without adding one.
    /// </summary>
    public int GetPetExperience(int saveID)
    {
        if (!mPetExperiences.ContainsKey(saveID))
        {
            return 0;
        }
        return mPetExperiences[saveID];
    }

    /// <summary>
    /// Zero or a negative ID unequips by storing 0; a positive ID is stored only if owned. Example:
    /// EquipPet(-3) stores 0, while EquipPet(7) for an unowned pet changes nothing and does not
    /// mark the data dirty.
    /// </summary>
    public void EquipPet(int petSaveID)
    {
        if ( petSaveID <= 0 )
        {
            SetDirty();
            mEquippedPetSaveID = 0;
        }
        else if ( IsPetOwned(petSaveID) )
        {
            SetDirty();
            mEquippedPetSaveID = petSaveID;
        }
    }

    public int GetEquippedPetSaveID()
    {
        return mEquippedPetSaveID;
    }
    #endregion
    #region MR Rewards
    /// <summary>
    /// Replaces the coin count without marking the data dirty.
    /// </summary>
    public void SetCoins(int val)
    {
        mCoins = val;
    }    
    public int GetCoins()
    {
        return mCoins;
    }
    #endregion

    #region Save and Load Entitlements
    /// <summary>
    /// Writes at once, whatever the dirty flag says, and leaves that flag as it is.
    /// </summary>
    public void SaveEntitlementsToFile()
    {
        SaveToFile14();
    }
    /// <summary>
    /// Reads the current-format file; a missing file leaves the fields unchanged.
    /// </summary>
    public void LoadEntitlementsFromFile()
    {
        LoadFromFile14();
    }
    /// <summary>
    /// Deletes only the current-format file; the in-memory state stays as it is.
    /// </summary>
    public void DeleteEntitlementFile()
    {
        DeleteFile(kVersion);
    }

    /// <summary>
    /// Example: version 14 gives persistentDataPath followed by /saves/playerentitlement.14.dat.
    /// </summary>
    public static string GetSaveFileName(int version)
    {
        string folderpath = "/saves/";

        string filename = "playerentitlement." + version + ".dat";

        return UnityEngine.Application.persistentDataPath + folderpath + filename;
    }
	/// <summary>
	/// Writes the current format: the format 13 layout with the loading-screen tip index and map
	/// chapter inserted after the seen-whats-new marker and before the toy cache. LoadFromFile14
	/// must read the same sequence value for value.
	/// </summary>
	private void SaveToFile14()
	{
		if (GameSingletons.GetInstance().IsDemoMode() )
		{
			return;
		}
		SerializeData serializeData = new SerializeData();
		
		serializeData.AddFloatParam(mSavedSettings.musicVolume);
		serializeData.AddFloatParam(mSavedSettings.effectsVolume);
		serializeData.AddIntParam((int)mSavedSettings.defaultDifficulty);
		serializeData.AddIntParam(mLevelSaveDataLookup.Count);
        foreach (string key in mLevelSaveDataLookup.Keys)
		{
			// Level id
            serializeData.AddStringParam(key);
			
            LevelSaveData levelData = mLevelSaveDataLookup[key];
			
			// Stars
            serializeData.AddBoolParam(levelData.mStars[(int)Level.eStar.kFirstStarPosition]);
            serializeData.AddBoolParam(levelData.mStars[(int)Level.eStar.kSecondStarPosition]);
            serializeData.AddBoolParam(levelData.mStars[(int)Level.eStar.kThirdStarPosition]);
			
			// Difficulty
			serializeData.AddIntParam((int)levelData.mMaxDifficultyUnlocked);
			
			// If the level has been seen, not used anymore.
            serializeData.AddBoolParam(levelData.mNewlyUnlocked);
			
			//Tally
			serializeData.AddIntParam(TallyData.GetSkeletonTallyIDs().Count);
			foreach (string tallyID in TallyData.GetSkeletonTallyIDs())
			{
				// Id
				serializeData.AddStringParam(tallyID);
				
				// Data
				serializeData.AddIntParam(levelData.mTallyCounter[tallyID]);
			}
		}
		
		// Encyclopedia
		serializeData.AddIntParam(mOwnedEncyclopedia.CharacterPageData.Count);
		foreach (int pageID in mOwnedEncyclopedia.CharacterPageData)
		{
			serializeData.AddIntParam(pageID);
		}

		// Vanity
		serializeData.AddIntParam(mOwnedVanity.Count);
		foreach (string vanityID in mOwnedVanity)
		{
			serializeData.AddStringParam(vanityID);
		}
		
		// Collected Secrets
		serializeData.AddIntParam(mCollectedSecrets.Count);
		foreach (string levelID in mCollectedSecrets.Keys)
		{
			// Level ID
			serializeData.AddStringParam(levelID);

			List<string> secretList = mCollectedSecrets[levelID];
			serializeData.AddIntParam(secretList.Count);

			// List of secrets
			foreach (string secretID in secretList)
			{
				serializeData.AddStringParam(secretID);
			}
		}
		
		serializeData.AddIntParam(mLevelMaxProgress);
		
		serializeData.AddIntParam(mOwnerId);

        serializeData.AddBoolParam(mUserHasPhysicalToys);
        // Physical Toy Tracking
        serializeData.AddIntParam(mToysUsedOnceByUser.Length);
        foreach(bool hasUsedToy in mToysUsedOnceByUser)
        {
            serializeData.AddBoolParam(hasUsedToy);
        }
		
		serializeData.AddBoolParam(mDebugDataRecieved);

		// Digital Toy Tracking
		serializeData.AddIntParam(mOwnedDigitalToys.Count);
		for ( int index = 0; index < mOwnedDigitalToys.Count; ++index)
		{
			serializeData.AddIntParam( (int)mOwnedDigitalToys[index]);
		}
		
		// Toys
		ToyManager.GetInstance().SaveToFile(serializeData);
		
		// Toy Experience
		serializeData.AddStringParam(mSeenWhatsNew);
        // These two ints appear only in format 14, between the marker and the toy cache count.
        serializeData.AddIntParam(mLoadingScreenTipIndex);
        serializeData.AddIntParam(mMapChapter);
		// Toy Experience cache
		serializeData.AddIntParam(mToyCache.Count);
		foreach (KeyValuePair<ToyId.UUIDUint, ToyCache> pair in mToyCache)
		{
			ToyId.UUIDUint uuid = pair.Key;
			serializeData.AddIntParam((int)uuid.v1);
			serializeData.AddIntParam((int)uuid.v2);
			serializeData.AddIntParam((int)uuid.v3);
			serializeData.AddIntParam(pair.Value.mActualExp);
			serializeData.AddIntParam(pair.Value.mLastSavedExp);
		}

        // GEMs
        serializeData.AddIntParam(mOwnedGemShards.Length);
        for (int index = 0; index < mOwnedGemShards.Length; ++index)
        {
            serializeData.AddIntParam(mOwnedGemShards[index]);
        }

        serializeData.AddIntParam(mOwnedPets.Count);
        foreach (int pet in mOwnedPets)
        {
            serializeData.AddIntParam(pet);
        }
        serializeData.AddIntParam(mEquippedPetSaveID);
        serializeData.AddIntParam(mPetExperiences.Count);
        foreach (KeyValuePair<int, int> experienceEntry in mPetExperiences)
        {
            serializeData.AddIntParam(experienceEntry.Key);
            serializeData.AddIntParam(experienceEntry.Value);
        }

        serializeData.AddIntParam(mCoins);

		// Uses kVersion, so the file name matches the one Initialize and LoadFromFile14 use.
		FileManager.Save(GetSaveFileName(kVersion), serializeData);
	}
	
	/// <summary>
	/// Reads the current format in SaveToFile14's order. Lists and dictionaries are cleared before
	/// refilling, while the two arrays are overwritten by index up to their stored lengths. A
	/// missing file returns early with the fields unchanged, which right after construction means
	/// the defaults.
	/// </summary>
	private void LoadFromFile14()
	{
		SerializeData serializeData = FileManager.Load(GetSaveFileName(kVersion));
		
		if (serializeData == null)
		{
			return;
		}
		
		int loopCounterIndexLimit = 0;
		int loopCounter = 0;			// Specific count, string length or keys
		
		mSavedSettings.musicVolume = serializeData.GetFloatParam();
		mSavedSettings.effectsVolume = serializeData.GetFloatParam();
		mSavedSettings.defaultDifficulty = (Level.eDifficulty)serializeData.GetIntParam();
		
		mLevelSaveDataLookup.Clear();
		loopCounterIndexLimit = serializeData.GetIntParam();
		for (int levelIndex = 0; levelIndex < loopCounterIndexLimit; ++levelIndex)
		{
			string levelID = serializeData.GetStringParam();
            LevelSaveData levelData = new LevelSaveData();
			
			// Stars
            levelData.mStars[(int)Level.eStar.kFirstStarPosition ]	= serializeData.GetBoolParam();
            levelData.mStars[(int)Level.eStar.kSecondStarPosition]	= serializeData.GetBoolParam();
            levelData.mStars[(int)Level.eStar.kThirdStarPosition ]	= serializeData.GetBoolParam();
			
			// Difficulty
            levelData.mMaxDifficultyUnlocked = (Level.eDifficulty)serializeData.GetIntParam();
			
			// If the level has been seen, not used anymore.
            levelData.mNewlyUnlocked = serializeData.GetBoolParam();
			
			//Tally
			loopCounter = serializeData.GetIntParam();
            // Same skeleton-first merge as the older loaders, so the counter holds every skeleton
            // tally ID whether or not the file stored it.
            levelData.mTallyCounter = TallyData.GetSkeletonTallyCounterCopy();
			for (int strIndex = 0; strIndex < loopCounter; ++strIndex )
			{
				//Id
				string stringParam = serializeData.GetStringParam();
				
				// Data
				int 	key = serializeData.GetIntParam();
				
                if (levelData.mTallyCounter.ContainsKey(stringParam))
				{
                    levelData.mTallyCounter[stringParam] = key;
				}
			}
			mLevelSaveDataLookup.Add(levelID, levelData);
		}
		
		// Encyclopedia
		mOwnedEncyclopedia.CharacterPageData.Clear();
		loopCounterIndexLimit = serializeData.GetIntParam();
		for (int pageIndex = 0; pageIndex < loopCounterIndexLimit; ++pageIndex)
		{
			int pageID = serializeData.GetIntParam();
			mOwnedEncyclopedia.CharacterPageData.Add(pageID);
		}

		// Vanity
		mOwnedVanity.Clear();
		loopCounterIndexLimit = serializeData.GetIntParam();
		for (int vanityIndex = 0; vanityIndex < loopCounterIndexLimit; ++vanityIndex)
		{
			string vanityID = serializeData.GetStringParam();
			mOwnedVanity.Add(vanityID);
		}
		
		// Collected Secrets
		mCollectedSecrets.Clear();
		loopCounterIndexLimit = serializeData.GetIntParam();
		for (int levelIndex = 0; levelIndex < loopCounterIndexLimit; ++levelIndex)
		{
			// level ID
			string levelID = serializeData.GetStringParam();

			// List of secretIds
			loopCounter = serializeData.GetIntParam();
			List<string> secretList = new List<string>();
			for (int secretIndex = 0; secretIndex < loopCounter; ++secretIndex)
			{
				string secretID = serializeData.GetStringParam();

				secretList.Add(secretID);
			}

			mCollectedSecrets.Add(levelID, secretList);
		}
		
		mLevelMaxProgress = serializeData.GetIntParam();
		
		mOwnerId = serializeData.GetIntParam();

        mUserHasPhysicalToys = serializeData.GetBoolParam();

        loopCounterIndexLimit = serializeData.GetIntParam();
        for (int toyIndex = 0; toyIndex < loopCounterIndexLimit; ++toyIndex)
        {
            // Indexed writes: a stored length above the array size throws
            // IndexOutOfRangeException.
            mToysUsedOnceByUser[toyIndex] = serializeData.GetBoolParam();
        }

		mDebugDataRecieved = serializeData.GetBoolParam();

		// Digital Toy tracking
		mOwnedDigitalToys.Clear();
		loopCounterIndexLimit = serializeData.GetIntParam();
		for (int index = 0; index < loopCounterIndexLimit; ++index)
		{
			mOwnedDigitalToys.Add( (ToyManager.eToy)serializeData.GetIntParam() );
		}
		
		// Toys
		ToyManager.GetInstance().LoadFromFile(serializeData);
		
		// Toy Experience
		mSeenWhatsNew = serializeData.GetStringParam();
		// Read right after the marker string, at the place SaveToFile14 writes them.
		mLoadingScreenTipIndex = serializeData.GetIntParam();
        mMapChapter = serializeData.GetIntParam();
		// Toy Experience cache
		mToyCache.Clear();
		loopCounterIndexLimit = serializeData.GetIntParam();
		for (int index = 0; index < loopCounterIndexLimit; ++index)
		{
			ToyId.UUIDUint key = new ToyId.UUIDUint();
			ToyCache value = new ToyCache();
			key.v1 = (uint)serializeData.GetIntParam();
			key.v2 = (uint)serializeData.GetIntParam();
			key.v3 = (uint)serializeData.GetIntParam();
			value.mActualExp = serializeData.GetIntParam();
			value.mLastSavedExp = serializeData.GetIntParam();
			mToyCache.Add(key, value);
		}
		//gems
        loopCounterIndexLimit = serializeData.GetIntParam();
        for (int index = 0; index < loopCounterIndexLimit; ++index)
        {
            mOwnedGemShards[index] = serializeData.GetIntParam();
        }
        mOwnedPets.Clear();
        int numOwnedPets = serializeData.GetIntParam();
        for (int index = 0; index < numOwnedPets; ++index)
        {
            int petType = serializeData.GetIntParam();
            mOwnedPets.Add(petType);
        }
        mEquippedPetSaveID = serializeData.GetIntParam();
        mPetExperiences.Clear();
        numOwnedPets = serializeData.GetIntParam();
        for (int index = 0; index < numOwnedPets; ++index)
        {
            int saveID = serializeData.GetIntParam();
            int experience = serializeData.GetIntParam();
            mPetExperiences.Add(saveID, experience);
        }

        // Coins are the final value in the file.
        mCoins = serializeData.GetIntParam();
    }
    
    /// <summary>
    /// Removes the file for the given format number through FileManager.
    /// </summary>
    private void DeleteFile( int version )
    {
        FileManager.Delete( GetSaveFileName(version) );
    }

    /// <summary>
    /// Moves the oldest existing save forward one format at a time. Each step loads format N into
    /// the fields, writes format N+1 from them and deletes N, so the next check finds the file just
    /// written. Example: with only a format 9 file it becomes 10, then 11, 12, 13 and finally 14.
    /// Fields a format does not hold keep their in-memory values through each step.
    /// </summary>
    private void UpgradeSaveToCurrent()
    {
        // The checks run in ascending order, so one call can carry a file through every later
        // step.
        if (System.IO.File.Exists(GetSaveFileName(7)))
        {
            LoadFromFile7();
            SaveToFile8();
            DeleteFile(7);
        }
        if (System.IO.File.Exists(GetSaveFileName(8)))
        {
            LoadFromFile8();
            SaveToFile9();
            DeleteFile(8);
        }
        if (System.IO.File.Exists(GetSaveFileName(9)))
        {
            LoadFromFile9();
            SaveToFile10();
            DeleteFile(9);
        }
        if (System.IO.File.Exists(GetSaveFileName(10)))
        {
            LoadFromFile10();
            SaveToFile11();
            DeleteFile(10);
        }
        if (System.IO.File.Exists(GetSaveFileName(11)))
        {
            LoadFromFile11();
            SaveToFile12();
            DeleteFile(11);
        }
        if (System.IO.File.Exists(GetSaveFileName(12)))
        {
            LoadFromFile12();
            SaveToFile13();
            DeleteFile(12);
        }
        if (System.IO.File.Exists(GetSaveFileName(13)))
        {
            LoadFromFile13();
            // The last step writes the current format, which Initialize then loads.
            SaveToFile14();
            DeleteFile(13);
        }
    }

    #endregion
}
