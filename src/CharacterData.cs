using UnityEngine;
using System;
using System.Collections.Generic;

//create this as a prefab object that we are able to pull from manager!
//generic definition of stuff
//this will credentialize characters
public class CharacterData 
{
	//Associated Toy
	public string mName;
	public ToyManager.eToy mToyType;
	public ToyManager.eToyClass mToyClass;
	public string mPortraitSpriteName;
	public Vector3 mPortraitOffset;
	
	//required for stats
	public List<AttackInfo> mDefaultAttackInfos = new List<AttackInfo>();  
	//required
	public List<AttackInfo> mSpecialAttackInfos = new List<AttackInfo>();   //attacks that need to be purchased
	//not required
	public List<string> mStartingAttacks = new List<string>();
	
	//5C models
	//Coins & Stats
	public List<string> mAttackCoins;
	public string mStoneStatue;
	public Vector3 mStoneStatueOffsetPos;
	public Quaternion mStoneStatueOffsetRot;
	public string mIntroSeqWindowModel;
	
	//extra
	public float mStatsWindowScale;
	public string mStatsWindowModel;
	public string mStatsWindowModelMeshName; //this will eventually be removed
	public float mExtraHeight;
	public Vector3 mClosetRotation;
	
	//Class Instance
	static Dictionary<ToyManager.eToy, CharacterData> mCharacterDatas = new Dictionary<ToyManager.eToy, CharacterData>();
	
	public static void Register( CharacterData ci )
	{
		// Dictionary.Add throws if the same toy is registered twice.
		mCharacterDatas.Add( ci.mToyType, ci );
	}
	
	public static CharacterData GetCharacterData( ToyManager.eToy toy )
	{
		// Throws KeyNotFoundException for a toy that was never registered.
		return mCharacterDatas[toy];
	}
	
	
	//character level up data retrieval
	
	//in total value
	public class CharacterLevelUpData
	{
		public int experience;		
		
		//since these are cumulative from toy base stats. hope for a easy equation elegant solution for this eventually
		public int attackGranted;	//each level will grant 1 attack;
		public int baseHealth;	//plus or minus?
		public int baseArmor;
		public int baseDamage;
		public int baseSpeed;
		public int baseCrit;
		public int baseRegen;
		public int baseCooldown;
		public int baseLuck;
		
		public override string ToString()
		{
			return string.Format("exp: {0} health: {1} armor: {2} damage: {3}", experience, baseHealth, baseArmor, baseDamage);
		}
	}
	
	public class CharacterLevelUpDataForToy
	{
		/// <summary>
		/// Stays -1 until CalcMaxLevel runs, which RegisterCharacterLevelUpData does.
		/// </summary>
		int mMaxLevel = -1;
		public Dictionary<int, CharacterLevelUpData> LevelToCharacterLevelData = new Dictionary<int, CharacterLevelUpData>();
		
		public Dictionary<int, int> LevelToGrantAttackNum = new Dictionary<int, int>();
		
		public Dictionary<int, int> AttackNumPrice = new Dictionary<int, int>();
		
		public CharacterLevelUpData GetCharacterLevelUpDataForLevel( int level )
		{
			if( LevelToCharacterLevelData.ContainsKey( level ) )
			{
				return LevelToCharacterLevelData[level];
			}
			
			return null;
		}
		
		/// <summary>
		/// Returns one above the highest level whose experience is at or below exp; with thresholds
		/// 0, 100 and 250 keyed 1, 2 and 3, exp 120 gives 3. With no threshold met it returns 1.
		/// </summary>
		public int GetLevelForExperience( int exp  )
		{
			int maxLevel = 0;
			
			foreach( int level in LevelToCharacterLevelData.Keys )
			{
				CharacterLevelUpData cld = LevelToCharacterLevelData[level];
				
				if( cld.experience <= exp && maxLevel < level )
				{
					maxLevel = level;
				}
			}
			
			//we have to be at the next level
			//(assumtion we are in same order) 
			return maxLevel + 1;
		}
		
		public int GetMaxLevel()
		{
			return mMaxLevel;
		}
		
		public void CalcMaxLevel()
		{
			foreach( int level in LevelToCharacterLevelData.Keys )
			{
				if( level > mMaxLevel )
				{
					mMaxLevel = level;
				}
			}
		}
	}
	
	static Dictionary<ToyManager.eToy, CharacterLevelUpDataForToy> mToyToCharacterLevelUpData 
		= new Dictionary<ToyManager.eToy, CharacterLevelUpDataForToy>();
	
	public static CharacterLevelUpData GetCharacterLevelUpData( ToyManager.eToy toy, int level )
	{
		return mToyToCharacterLevelUpData[toy].GetCharacterLevelUpDataForLevel( level );
	}
	
	public static int GetMaxLevel( ToyManager.eToy toy )
	{
		return mToyToCharacterLevelUpData[toy].GetMaxLevel();
	}

	public static int  GetLevelForExperience( ToyManager.eToy toy, int exp )	
	{ 
		return mToyToCharacterLevelUpData[toy].GetLevelForExperience( exp ); 
	}
	
	public static void RegisterCharacterLevelUpData( ToyManager.eToy toy, CharacterLevelUpDataForToy cld )
	{
		// Only the first registration for a toy is kept; later ones are ignored without notice.
		if( !mToyToCharacterLevelUpData.ContainsKey( toy ) )
		{
			mToyToCharacterLevelUpData[toy] = cld;
			
			cld.CalcMaxLevel();
		}
	}
	
	public static string GetSpriteNameForToy( ToyManager.eToy toy )
	{
		CharacterData data = GetCharacterData( toy );
		return data.mPortraitSpriteName;
	}
	
	//any to grant
	public static bool AnyAttacksToGrant( ToyManager.eToy toy )
	{
		PlayerBase pb = PlayerManager.GetInstance().GetLocalPlayerBase();
		if( pb.ToyType == toy )
		{
			CharacterData cd = GetCharacterData( toy );
			
			//we shouldn't reset the level up process
			foreach( AttackInfo ai in cd.mSpecialAttackInfos )
			{
				if( pb.IsAttackOwned( ai.mID ) == false )
				{
					return true;
				}
			}
		}
		
		return false;
	}
	
	//this is going to replace the sloppy datasetups
	//should I use a different data structure for retrieval?
	//lvl required to purchase
	public static int GetRequiredLevelForAttackGrant( ToyManager.eToy toy, string attackID )
	{
		CharacterData cd = GetCharacterData( toy );
		CharacterLevelUpDataForToy cLevelUpDataForToy = mToyToCharacterLevelUpData[toy];
		
		foreach( int level in cLevelUpDataForToy.LevelToGrantAttackNum.Keys )
		{
			int attackNum = cLevelUpDataForToy.LevelToGrantAttackNum[level];
			
			// Each value in LevelToGrantAttackNum must be a valid index into mSpecialAttackInfos
			// or this throws.
			AttackInfo ai = cd.mSpecialAttackInfos[attackNum];
			
			if( ai.mID == attackID )
			{
				return level;
			}
		}
		
		return -1;
	}
	
	//attack price
	public static int GetAttackPrice( ToyManager.eToy toy, string attackID )
	{
		CharacterData cd = GetCharacterData( toy );
		CharacterLevelUpDataForToy cLevelUpDataForToy = mToyToCharacterLevelUpData[toy];
		
		foreach( int num in cLevelUpDataForToy.AttackNumPrice.Keys )
		{
			// Keys of AttackNumPrice are indexes into mSpecialAttackInfos.
			AttackInfo ai = cd.mSpecialAttackInfos[num];
			
			if( ai.mID == attackID )
			{
				return cLevelUpDataForToy.AttackNumPrice[num];
			}
		}
		
		return -1;
	}
	
	/// <summary>
	/// Returns the special attack only when attackNum is below the list size and has a price entry;
	/// otherwise null.
	/// </summary>
	public static AttackInfo GetAttackInfoByAttackNum( ToyManager.eToy toy, int attackNum )
	{
		CharacterData cd = GetCharacterData( toy );
		
		//the rest are specials
		if( attackNum < cd.mSpecialAttackInfos.Count )
		{
			CharacterLevelUpDataForToy cLevelUpDataForToy = mToyToCharacterLevelUpData[toy];
				
			foreach( int number in cLevelUpDataForToy.AttackNumPrice.Keys )
			{
				AttackInfo ai = cd.mSpecialAttackInfos[attackNum];
				
				if( attackNum == number )
				{
					return ai;
				}
			}
		}
		
		return null;
	}
}
