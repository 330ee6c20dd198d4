/*
 * Holds the fixed set of tally counter IDs, the built-in constants plus any registered through
 * AddTallyID, and hands out zeroed counter dictionaries built from them.
 */
using UnityEngine;
using System.Collections.Generic;

public class TallyData : MonoBehaviour {

    public const string kGoldTallyID = "tally_counter_gold";
    public const string kHealthShardTallyID = "tally_counter_health_shard";
    public const string kDamageShardTallyID = "tally_counter_damage_shard";
    public const string kLootShardTallyID = "tally_counter_loot_shard";
    public const string kDeathsTallyID = "tally_counter_deaths";
    public const string kLevelStartTallyID = "tally_counter_start";
    public const string kLevelCompleteTallyID = "tally_counter_complete";

    /// <summary>
    /// Static, so registrations are shared by every caller for the whole run.
    /// </summary>
    private static List<string> mTallyTypeIDs = new List<string>();


    public static void AddTallyID(string tallyID)
    {
        // Only IDs added before the first skeleton access are included, since the skeleton is
        // built once and never rebuilt.
        mTallyTypeIDs.Add(tallyID);
    }

    //store immutable tally data here. All keys will have 0 value
    private static Dictionary<string, int> mTallySkeleton;

    public static Dictionary<string, int>.KeyCollection GetSkeletonTallyIDs() 
    {
        if (mTallySkeleton == null)
        {
            GenerateSkeletonTallyCounter();
        }

        // Returns the skeleton's live key view, not a copy.
        return mTallySkeleton.Keys;
    }

    public static Dictionary<string, int> GetSkeletonTallyCounterCopy()
    {
        if (mTallySkeleton == null)
        {
            GenerateSkeletonTallyCounter();
        }

        // A fresh dictionary lets callers change counts without touching the shared skeleton.
        Dictionary<string, int> ret = new Dictionary<string, int>();

        foreach (KeyValuePair<string, int> kvp in mTallySkeleton)
        {
            ret.Add(kvp.Key, kvp.Value);
        }

        return ret;
    }

    /// <summary>
    /// Dictionary.Add throws if a registered ID repeats another registered ID or a built-in
    /// constant.
    /// </summary>
    private static void GenerateSkeletonTallyCounter()
    {
        mTallySkeleton = new Dictionary<string, int>();
        mTallySkeleton.Add(kGoldTallyID, 0);
        mTallySkeleton.Add(kHealthShardTallyID, 0);
        mTallySkeleton.Add(kDamageShardTallyID, 0);
        mTallySkeleton.Add(kLootShardTallyID, 0);
        mTallySkeleton.Add(kDeathsTallyID, 0);
        mTallySkeleton.Add(kLevelStartTallyID, 0);
        mTallySkeleton.Add(kLevelCompleteTallyID, 0);

        foreach (string tallyID in mTallyTypeIDs)
        {
            mTallySkeleton.Add(tallyID, 0);
        }
    }

}
