/*
 * Keeps two static lookups of music settings (volume and clip path), one keyed by level ID and one
 * by event name, shared across the whole program. The parse methods fill them one row at a time,
 * and the getters read them back. Rows must be parsed before any lookup finds them.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class BackgroundMusicData
{
    public class MusicData
    {
        public string mMusicPath;
        public float mVolume;
        public MusicData()
        {

        }
    }

    static Dictionary<string, MusicData> mLevelMusicLookup = new Dictionary<string, MusicData>();
    static Dictionary<string, MusicData> mEventMusicLookup = new Dictionary<string, MusicData>();

    /// <summary>
    /// Expects at least three fields: key, volume, path. The volume is parsed with the invariant
    /// culture, so "0.5" reads as one half whatever the machine's locale. Dictionary.Add throws if
    /// the same key appears twice.
    /// </summary>
    public static void ParseLevelMusicData(string[] data)
    {
        var musicData = new MusicData();
        var key = data[0].Trim();
          
        musicData.mVolume = float.Parse(data[1].Trim(), CultureInfo.InvariantCulture);
        musicData.mMusicPath = data[2].Trim();
        mLevelMusicLookup.Add(key, musicData);
    }

    /// <summary>
    /// Same row layout and the same duplicate-key behaviour as the level parser, but stored in the
    /// event lookup.
    /// </summary>
    public static void ParseEventMusicData(string[] data)
    {
        var musicData = new MusicData();
        var key = data[0].Trim();
       

        musicData.mVolume = float.Parse(data[1].Trim(), CultureInfo.InvariantCulture);
        musicData.mMusicPath = data[2].Trim();
       
        mEventMusicLookup.Add(key, musicData);
    }

    /// <summary>
    /// Returns the live key view, so events parsed later show up in it too.
    /// </summary>
    static public Dictionary<string, MusicData>.KeyCollection GetAllEvents()
    {
        return mEventMusicLookup.Keys;
    }

    /// <summary>
    /// A missing event is logged as an error and null is returned, so callers must check for null.
    /// </summary>
    public static MusicData GetEventMusic(string eventName)
    {
        var bHasKey = mEventMusicLookup.ContainsKey(eventName);
        if (bHasKey == false)
        {
            Debug.LogError("Background Music contains no info for event: " + eventName + ". Something went wrong");
            return null;
        }
        return mEventMusicLookup[eventName];
    }

    /// <summary>
    /// A missing level is only a warning; callers still get null.
    /// </summary>
    public static MusicData GetLevelMusic(string levelID)
    {
        var bHasKey = mLevelMusicLookup.ContainsKey(levelID);
        if (bHasKey == false)
        {
            Debug.LogWarning("Background Music contains no info for level: " + levelID);
            return null;
        }
        return mLevelMusicLookup[levelID];
    }
}
