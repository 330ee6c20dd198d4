/*
 * Keeps a static registry of clip event lists keyed by a path string. addAnimationClipInfo builds
 * the key from the shared settings' base path, the animation name and ".fbx". It writes that key
 * back into the info and appends the info to the list for that key. getClipInfo and getClipInfoMap
 * read the same map, and clearAllClipInfo empties it but leaves the settings alone. Because the
 * key is built when an info is added, mBasePath must be set through getClipInfoSettings before any
 * infos are added.
 */
using UnityEngine;
using System.Collections.Generic;

public class AnimationClipInfoTypes
{
	public const string kHitBoxOnEvent = "eventHitBoxOn";
	public const string kHitBoxOffEvent = "eventHitBoxOff";
	public const string kInterruptOnEvent = "eventInterruptOn";
	public const string kInterruptOffEvent = "eventInterruptOff";
    public const string kEffectOnEvent = "eventEffectOn";
	public const string kEffectOffEvent = "eventEffectOff";
    public const string kObjecttOnEvent = "eventObjectOn";
    public const string kObjectOffEvent = "eventObjectOff";
    public const string kTriggerLocalEvent = "triggerLocalEvent";
    public const string kTriggerGlobalEvent = "triggerGlobalEvent";
	
	public const string kCustomTrigger = "customTrigger";
    public const string kPlaySoundEvent = "playSound";

    public class Settings
    {
        public string mBasePath;
    }

    private static Settings sClipInfoSettings = new Settings();
    private static Dictionary<string, List<AnimationClipInfo> > sAnimationClipInfoMap = new Dictionary<string, List<AnimationClipInfo> >();

    public static Settings getClipInfoSettings()
    {
        return sClipInfoSettings;
    }

    public class ClipEvent
    {
        public float mfFrame;
        public string mEventType;
        public string mStringParam;
        public float mfParam;
        public int miParam;
    }

    public class AnimationClipInfo
    {
        public string mAnimationName;
        public string mClipName;
        public List<ClipEvent> mEvents = new List<ClipEvent>();
    }

    /// <summary>
    /// With mBasePath "Anims/" and mAnimationName "rama", the key and the new name both become
    /// "Anims/rama.fbx". A second call with the same object would put the base path in front again,
    /// and infos sharing one key pile up in one list.
    /// </summary>
    public static void addAnimationClipInfo(AnimationClipInfo info)
    {
        List<AnimationClipInfo> clipInfoList = null;

        string animationKey = sClipInfoSettings.mBasePath + info.mAnimationName + ".fbx";
        info.mAnimationName = animationKey;
      
        if (sAnimationClipInfoMap.ContainsKey(animationKey))
        {
            clipInfoList = sAnimationClipInfoMap[animationKey];
        }
        else
        {
            clipInfoList = new List<AnimationClipInfo>();
            sAnimationClipInfoMap[animationKey] = clipInfoList;
        }
        clipInfoList.Add(info);
    }

    /// <summary>
    /// Needs the full key as built by addAnimationClipInfo, not the bare animation name, and
    /// returns null rather than an empty list when nothing was added under it.
    /// </summary>
    public static List<AnimationClipInfo> getClipInfo(string animationName)
    {
        if(sAnimationClipInfoMap.ContainsKey(animationName))
        {
            return sAnimationClipInfoMap[animationName];
        }
        return null;
    }

    /// <summary>
    /// Hands out the live dictionary, so any change a caller makes to it changes the registry
    /// itself.
    /// </summary>
    public static Dictionary<string, List<AnimationClipInfo>> getClipInfoMap()
    {
        return sAnimationClipInfoMap;
    }

    public static void clearAllClipInfo()
    {
        sAnimationClipInfoMap.Clear();
    }
}
