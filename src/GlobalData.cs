/*
 * A single shared instance holds per-difficulty multipliers for enemy damage, health and
 * experience, plus a level cap, alongside static color tag strings. The static properties ask
 * PlayerEntitlement for the current difficulty on every read and return the matching field of that
 * instance, or 1.0 for any other difficulty. ReplaceColor swaps placeholder tokens in text for the
 * color tags.
 */
using UnityEngine;

public class GlobalData
{
	// Add new data members here as needed	
	public int mMaxLevelCap = 0;
	/// <summary>
	/// Every multiplier starts at 1.0, so difficulty leaves enemies unchanged until these fields
	/// are set through instance.
	/// </summary>
	public float mfEasyModeEnemyDamageMultiplier = 1.0f;
	public float mfNormalModeEnemyDamageMultiplier = 1.0f;
	public float mfHardModeEnemyDamageMultiplier = 1.0f;
	public float mfEasyModeEnemyHealthMultiplier = 1.0f;
	public float mfNormalModeEnemyHealthMultiplier = 1.0f;
	public float mfHardModeEnemyHealthMultiplier = 1.0f;
	public float mfEasyModeEnemyExperienceMultiplier = 1.0f;
	public float mfNormalModeEnemyExperienceMultiplier = 1.0f;
	public float mfHardModeEnemyExperienceMultiplier = 1.0f;

	/// <summary>
	/// These are public static fields, so reassigning one changes what every later ReplaceColor
	/// call inserts.
	/// </summary>
	public static string defaultTextColor = "[2E211E]";
	public static string noteTextColor = "[128500]";
	public static string goalTextColor = "[3366CC]";
	public static string legendTextColor = "[FFB634]";
	public static string errorTextColor = "[B52C2C]";
	public static string endTextColor = "[-]";
	
	/// <summary>
	/// Created by the static initializer; instance and all static properties read this one object,
	/// so fields written through instance are what the properties return.
	/// </summary>
	static private GlobalData sInstance = new GlobalData();
	
	static public GlobalData instance
	{
		get
		{
			return sInstance;	
		}
	}

	static public float enemyDamageMultiplier
	{
		get
		{
			// Not cached: each read looks the difficulty up again, so a difficulty change takes
			// effect on the next read. With kHard this returns mfHardModeEnemyDamageMultiplier.
			Level.eDifficulty curDifficulty = PlayerEntitlement.GetPlayerEntitlement().GetCurrentDifficulty();
			
			if(curDifficulty == Level.eDifficulty.kEasy)
				return sInstance.mfEasyModeEnemyDamageMultiplier;
			else if (curDifficulty == Level.eDifficulty.kNormal)
				return sInstance.mfNormalModeEnemyDamageMultiplier;
			else if (curDifficulty == Level.eDifficulty.kHard)
				return sInstance.mfHardModeEnemyDamageMultiplier;

			// Any difficulty other than the three handled leaves damage unscaled.
			return 1.0f;
		}	
	}
	
	static public float enemyHealthMultiplier
	{
		get
		{
			Level.eDifficulty curDifficulty = PlayerEntitlement.GetPlayerEntitlement().GetCurrentDifficulty();
			
			if(curDifficulty == Level.eDifficulty.kEasy)
				return sInstance.mfEasyModeEnemyHealthMultiplier;
			else if (curDifficulty == Level.eDifficulty.kNormal)
				return sInstance.mfNormalModeEnemyHealthMultiplier;
			else if (curDifficulty == Level.eDifficulty.kHard)
				return sInstance.mfHardModeEnemyHealthMultiplier;

			return 1.0f;
		}	
	}		
	
	static public float enemyExperienceMultiplier
	{
		get
		{
			Level.eDifficulty curDifficulty = PlayerEntitlement.GetPlayerEntitlement().GetCurrentDifficulty();
			
			if(curDifficulty == Level.eDifficulty.kEasy)
				return sInstance.mfEasyModeEnemyExperienceMultiplier;
			else if (curDifficulty == Level.eDifficulty.kNormal)
				return sInstance.mfNormalModeEnemyExperienceMultiplier;
			else if (curDifficulty == Level.eDifficulty.kHard)
				return sInstance.mfHardModeEnemyExperienceMultiplier;

			return 1.0f;
		}	
	}

	static public int maxLevelCap
	{
		get
		{
			return sInstance.mMaxLevelCap;
		}	
	}
	
	/// <summary>
	/// Each Replace runs over the whole string, so every occurrence of each token is swapped and
	/// unknown tokens remain. Example: "{note_color}Hi{end_color}" becomes noteTextColor + "Hi" +
	/// endTextColor.
	/// </summary>
	static public string ReplaceColor(string s)
	{
            s = s.Replace("{default_color}", defaultTextColor);
            s = s.Replace("{note_color}", noteTextColor);
            s = s.Replace("{goal_color}", goalTextColor);
            s = s.Replace("{legend_color}", legendTextColor);
            s = s.Replace("{error_color}", errorTextColor);
            s = s.Replace("{end_color}", endTextColor);
		return s;
	}    
}
