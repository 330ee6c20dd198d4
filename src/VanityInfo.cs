/*
 * Describes one vanity item, a helmet, weapon or outfit, with its assets, placement values and
 * stats. It keeps three static tables filled by the Register methods: every item by vanity ID, toy
 * items grouped by toy and then by ID, and a (toy, save ID) pair mapped to vanity ID. The getters
 * read these tables, and several of them call Utils.Assert before returning null when a key is
 * missing. A few reserved gold and gem IDs are recognised as not real items. A matching helmet,
 * weapon and outfit yield the helmet's extra attack.
 */
using System.Collections.Generic;
using UnityEngine;

public class VanityInfo
{
   public enum eVanityType
   {
      kHelmet,
      kWeapon,
      kOutfit,
      /// <summary>
      /// kMax also serves as the invalid value that GetVanityType returns for unknown strings.
      /// </summary>
      kMax,
      /// <summary>
      /// kFullHelm has the same value as kHelmet, so a switch cannot list both as case labels.
      /// </summary>
      kFullHelm = kHelmet
   }

   public ToyManager.eToy mToyType;
   public string mVanityId;
   public int mSaveID;
   public string mName;
   public string mDescription;
   public eVanityType mType;
   public string mAddAttackId;
   public List<string> mAssetPaths;
   public List<string> mAttachJoints;
   public List<string> mMaterialToReplace = new List<string>();
   public List<string> mMaterialReplaceWith = new List<string>();
   public string mClosetAssetPath;
   public Vector3 mClosetOffset = Vector3.zero;
	public Vector3 mClosetRotation = Vector3.zero;
	public float mClosetScale = 0.0f;
   public List<EffectInfo> mEffectInfo = new List<EffectInfo>();
   public float mRewardScale;
   public Vector3 mRewardOffset = Vector3.zero;
	public Vector3 mRewardRotation = Vector3.zero;
   public string mIcon;
   public StatAttribute mAdditionalAttributes = new StatAttribute();
   public Weapon.eType mDefaultWeaponOverride;

   //IAP
   public int mPrice = 99999;

	public int mValue;

	public string mSetName;

   private static Dictionary<ToyManager.eToy, Dictionary<string, VanityInfo>> mToyVanityInfos = new Dictionary<ToyManager.eToy, Dictionary<string, VanityInfo>>();
   
	private static Dictionary<string, VanityInfo> mItemVanityInfos = new Dictionary<string, VanityInfo>();

   /// <summary>
   /// The key is the toy paired with the save ID, so a save ID can repeat across toys but not
   /// within one toy.
   /// </summary>
   private static Dictionary<KeyValuePair<ToyManager.eToy, int>, string> mUniqueSaveIDToVanityID = new Dictionary<KeyValuePair<ToyManager.eToy, int>, string>();

   public class EffectInfo  
   { 
      public string mName;
      public Vector3 mOffset;
   }

	/// <summary>
	/// Dictionary.Add throws on a vanity ID that is already registered by either Register method,
	/// and on a (toy, save ID) pair that is already taken.
	/// </summary>
	public static void RegisterItemVanity(VanityInfo vi)
	{
		mItemVanityInfos.Add(vi.mVanityId, vi);

      // Items with no toy, or with a save ID of 0 or less, get no save-ID entry, so
      // GetVanityInfoBySaveID cannot find them.
      if (vi.mToyType != ToyManager.eToy.None && vi.mSaveID > 0)
      {
         KeyValuePair<ToyManager.eToy, int> pair = new KeyValuePair<ToyManager.eToy, int>(vi.mToyType, vi.mSaveID);
         mUniqueSaveIDToVanityID.Add(pair, vi.mVanityId);
      }
	}

   /// <summary>
   /// The per-toy table is keyed by the toy argument, but the save-ID pair uses vi.mToyType and is
   /// always added, with no check on the save ID.
   /// </summary>
   public static void RegisterToyVanity(ToyManager.eToy toy, VanityInfo vi)
   {
      Dictionary<string, VanityInfo> info;
      if (mToyVanityInfos.ContainsKey(toy) == false)
      {
         info = new Dictionary<string, VanityInfo>();
         mToyVanityInfos[toy] = info;
      }

      info = mToyVanityInfos[toy];
      info.Add(vi.mVanityId, vi);
      mToyVanityInfos[toy] = info;


      mItemVanityInfos.Add(vi.mVanityId, vi);

      KeyValuePair<ToyManager.eToy, int> pair = new KeyValuePair<ToyManager.eToy, int>(vi.mToyType, vi.mSaveID);
      mUniqueSaveIDToVanityID.Add(pair, vi.mVanityId);
   }

   public const string kVanityGoldPot = "vanity_goldpot";
   public const string kVanityGoldPile = "vanity_coinpile";
   public const string kVanityGoldStatue = "vanity_goldstatue";

   public const string kVanityGemLevel3Health = "vanity_gem_level_3_health";
   public const string kVanityGemLevel3Damage = "vanity_gem_level_3_damage";
   public const string kVanityGemLevel3Loot = "vanity_gem_level_3_loot";

   public static bool IsNotRealVanity_IsGold(string vanityID)
   {
      // These gold IDs and the level-3 gem IDs below are treated as not being real vanity items.
      if (vanityID == kVanityGoldPile || vanityID == kVanityGoldPot || vanityID == kVanityGoldStatue)
      {
         return true;
      }
      return false;
   }

   public static bool IsNotRealVanity_IsGem(string vanityID)
   {
      if (vanityID == kVanityGemLevel3Health||
          vanityID == kVanityGemLevel3Damage||
          vanityID == kVanityGemLevel3Loot)
      {
         return true;
      }
      return false;
   }

   public static bool IsNotRealVanity(string vanityID)
   {
      if (IsNotRealVanity_IsGold(vanityID) || IsNotRealVanity_IsGem(vanityID))
      {
         return true;
      }
      return false;
   }

   public static VanityInfo GetVanityInfoByToyAndID(ToyManager.eToy toy, string vanityID)
   {
      // Asserts only when the toy has no table at all. A known toy with an unknown ID returns null
      // without asserting.
      if (mToyVanityInfos.ContainsKey(toy))
      {
         if (mToyVanityInfos[toy].ContainsKey(vanityID))
         {
            return mToyVanityInfos[toy][vanityID];
         }
         return null;
      }

      Utils.Assert(false, "Couldn't find vanity info for: " + toy + " : " + vanityID + "\n");

      return null;
   }

	public static VanityInfo GetVanityInfoByID(string vanityID)
	{
      if (mItemVanityInfos.ContainsKey(vanityID))
      {
         return mItemVanityInfos[vanityID];
      }
		return null;
	}

   /// <summary>
   /// Scans every registered item, so it also finds items from RegisterItemVanity whose mToyType
   /// matches. GetAllVanitiesForToy reads only the per-toy table. This method returns an empty list
   /// rather than null.
   /// </summary>
   public static List<VanityInfo> GetAllVanitiesForCharacter(ToyManager.eToy character)
   {
      List<VanityInfo> ret = new List<VanityInfo>();
      foreach (VanityInfo info in mItemVanityInfos.Values)
      {
         if (info.mToyType == character)
         {
            ret.Add(info);
         }
      }
      return ret;
   }

   public static VanityInfo GetVanityInfoBySaveID(ToyManager.eToy toy, int saveID)
   {
      KeyValuePair<ToyManager.eToy, int> key = new KeyValuePair<ToyManager.eToy, int>(toy, saveID);
      if (mUniqueSaveIDToVanityID.ContainsKey(key))
      {
         string vanityID = mUniqueSaveIDToVanityID[key];
         return GetVanityInfoByID(vanityID);
      }
      Utils.Assert(false, "Couldn't find vanity info for: " + toy + " saveid: " + saveID + "\n");
      return null;
   }

	/// <summary>
	/// Returns a new list copied from the toy's table, or null when the toy has no table.
	/// </summary>
	public static List<VanityInfo> GetAllVanitiesForToy(ToyManager.eToy toy)
	{
      if (mToyVanityInfos.ContainsKey(toy))
      {
         List<VanityInfo> list = new List<VanityInfo>();
         list.AddRange(mToyVanityInfos[toy].Values);
         return list;
      }
      return null;
	}

   /// <summary>
   /// Matching is case-sensitive, and any other string asserts and returns kMax.
   /// </summary>
   public static eVanityType GetVanityType(string typeStr)
   {
      eVanityType type = eVanityType.kMax;
      switch(typeStr)
      {
         case "helmet":
            type = eVanityType.kHelmet;
            break;
         case "weapon":
            type = eVanityType.kWeapon;
            break;
         case "outfit":
            type = eVanityType.kOutfit;
            break;
      }

      if (type == eVanityType.kMax)
      {
         Utils.Assert(false, "Invalid Vanity type: " + typeStr + "\n");
      }

      return type;
   }

   public float GetAdditionalAttributeValue(StatAttribute.eAttributeType buff)
   {
      float val = mAdditionalAttributes.GetValue(buff);
      return val;
   }

   public static string GetVanityAttackIfFullSet(VanityInfo helmet, VanityInfo weapon, VanityInfo outfit)
   {
      if (helmet == null || weapon == null || outfit == null)
      {
         return string.Empty;
      }

		// A full set is three consecutive save IDs in helmet, weapon, outfit order. For example,
		// helmet 4, weapon 5 and outfit 6 return the helmet's mAddAttackId. The toy types of the
		// three items are not compared.
		if (helmet.mSaveID == weapon.mSaveID-1 && helmet.mSaveID == outfit.mSaveID-2)
      {
         return helmet.mAddAttackId;
      }

      return string.Empty;
   }

   /// <summary>
   /// mAssetPaths must hold at least one entry, because index 0 is read even when a closet path
   /// then replaces it.
   /// </summary>
   public string GetPrefabPathFromVanityID()
   {
      string path = mAssetPaths[0];
      if (!string.IsNullOrEmpty(mClosetAssetPath))
      {
         path = mClosetAssetPath;
      }
      return path;
   }
}
