/*
 * Reads line-oriented game data text files from Unity Resources and turns them into registered
 * game objects: characters, attacks, consumables, buffs, vanity items, levels, dungeons, enemy AI
 * states and behaviors, pets, sounds and global settings. parseTextFile cleans each line, takes
 * its first word as the command, lowercases it and calls the handler that init mapped to that
 * word, passing the rest of the line as one string. An opening command such as characterdata,
 * accepted only while meState is kParseNone, creates an object in mCurParams and switches meState.
 * The property lines that follow check meState to learn which object they fill, and an end line
 * registers that object and returns to kParseNone. mCurParams2 and mCurParams3 carry extra values,
 * such as a boxed toy type or a registration key, from property lines through to parseEnd.
 */
using UnityEngine;
using System;
using System.Globalization;
using System.IO;
using System.Collections.Generic;

/// <summary>
/// Holds the parse state for the file being read. The handlers below are private instance methods
/// reached only through the command map, and each one reports through its return value whether the
/// open block accepted its line.
/// </summary>
public class DataFileParser
{
    /// <summary>
    /// Signature shared by every command handler. It receives the line's arguments with the command
    /// word removed and returns true when the current meState accepts the command and the arguments
    /// have the expected shape; a false return makes parseTextFile log an invalid-arguments error
    /// for that line.
    /// </summary>
    delegate bool CommandParser( string data );

    /// <summary>
    /// One value per kind of block. kParseNone means no block is open, and it is the only state in
    /// which opening commands such as characterdata or attackinfo succeed. The encyclopedia, star
    /// and music values are set and cleared within a single handler call rather than spanning
    /// several lines.
    /// </summary>
    enum eState
    {
        kParseNone,
        kParseCharacterData,
        kParseAttackInfo,
        kParseClipInfoSettings,
        kParseClipInfo,
        kParseConsumableData,
        kParseBuffData,
        kParseLevelUpData,
        kParseVanityInfo,
        kParseSlotMachine,
        kParseDungeonData,
        kParseLevel,
        kParseDebugData,
        kParseAttackState,
        kParseIdleState,
        kParseIdleBehavior,
        kParseAttackBehavior,
        kParseFollowBehavior,
        kParseFleeBehavior,
        kParseIntroBehavior,
        kParseLogicInfo,
        kParseCoolOffTimer,
        kParseStatAttribute,
        kParseGameMessagesData,
        kParsePickupData,
        kParseEncyclopediaCharacterData,
        kParseEncyclopediaEnemyData,
        kParseEncyclopediaFriendData,
        kParseEncyclopediaScrollData,
        kParseEncyclopediaLevelArtData,
        kParseStarInfo,
        kParseLevelMusicInfo,
        kParseEventMusicInfo,
        kParseGlobalData,
        kParseSoundBankData,
        kParsePetData
    };

    /// <summary>
    /// Block currently open. Every handler branches on it, so one command word can act on different
    /// objects in different blocks; name, for example, writes a character's name in a character
    /// block and an attack's name in an attack block.
    /// </summary>
    eState meState = eState.kParseNone;
    /// <summary>
    /// Object being filled by the open block, typed only by meState: handlers cast it with 'as' to
    /// the class the state implies. In a stat attribute block the type line replaces it with a
    /// boxed attribute value, and in a sound bank block it holds the bank name string instead of an
    /// object.
    /// </summary>
    object mCurParams = null;
    /// <summary>
    /// Second slot for a value that parseEnd needs besides the object: the boxed toy type in
    /// level-up and vanity blocks, the dungeon id, the stat name, or the level id of a
    /// game-messages block. Each parseEnd branch that reads it sets it back to null.
    /// </summary>
    object mCurParams2 = null;
    /// <summary>
    /// Third slot, used only by stat attribute blocks, where it holds the icon name from the icon
    /// line until parseEnd applies it.
    /// </summary>
    object mCurParams3 = null;

    /// <summary>
    /// Maps a lowercase command word to its handler. It is filled by init on the first
    /// parseTextFile call, when the map is still empty, and reused by every later call on the same
    /// instance.
    /// </summary>
    Dictionary<string, DataFileParser.CommandParser> mCommandParserMap = new Dictionary<string, DataFileParser.CommandParser>();

    /// <summary>
    /// Arguments are split on commas only. Spaces inside an argument survive, because parseTextFile
    /// rejoins the words after the command with single spaces before a handler sees them.
    /// </summary>
    private char[] kCommandParamsSeparator = new char[] { ',' };
    /// <summary>
    /// removeComments drops everything from the first occurrence of this character to the end of
    /// the line, so no argument value can contain it.
    /// </summary>
    private char kSingleLineComment = '#';

    /// <summary>
    /// The handler map is not built here; parseTextFile calls init lazily when it finds the map
    /// empty.
    /// </summary>
    public DataFileParser()
    {
    }
	
	/// <summary>
	/// Opens a global data block on the existing GlobalData.instance rather than on a new object,
	/// so the multiplier and level cap lines edit the live settings directly and the matching
	/// parseEnd branch has nothing to register, only clearing mCurParams.
	/// </summary>
	bool parseGlobalData(string data)
	{
		if (meState == eState.kParseNone)
		{
        	meState = eState.kParseGlobalData;
        	mCurParams = GlobalData.instance;
        	return true;
        }
        
        return false;		
	}
	
	/// <summary>
	/// Opening commands like this one take no arguments, so data is ignored. They succeed only at
	/// kParseNone; a characterdata line written inside another unclosed block returns false, is
	/// logged, and leaves that other block open and still collecting lines.
	/// </summary>
	bool parseCharacterData( string data )
    {
        if ( meState == eState.kParseNone )
        {
            meState = eState.kParseCharacterData;
            mCurParams = new CharacterData();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Starts a fresh AttackInfo that the attack-specific commands below fill. When the block
    /// closes, parseEnd adds a default hit-energy entry if no hitenergy line was read, then
    /// registers the attack.
    /// </summary>
    bool parseAttackInfo( string data )
    {
        if ( meState == eState.kParseNone )
        {
            meState = eState.kParseAttackInfo;
            mCurParams = new AttackInfo();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Starts a Consumable block. Its id line later sets the consumable's type through
    /// Consumable.GetTypeFromID rather than storing the id text, and parseEnd registers the
    /// finished object.
    /// </summary>
    bool parseConsumableData( string data )
    {
        if ( meState == eState.kParseNone )
        {
            meState = eState.kParseConsumableData;
            mCurParams = new Consumable();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Starts a Buff block. Stat lines such as basehealth or baseluck inside it call
    /// Buff.AddAttributeBonus with a single float instead of writing to level-up tables as they do
    /// in a levelupdata block.
    /// </summary>
    bool parseBuffData( string data )
    {
        if ( meState == eState.kParseNone )
        {
            meState = eState.kParseBuffData;
            mCurParams = new Buff();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Starts a per-toy level-up table whose rows are keyed by level number and built up line by
    /// line. A toytype line is needed before end, because parseEnd unboxes mCurParams2 as the toy
    /// type when it registers the table.
    /// </summary>
    bool parseLevelUpData( string data )
    {
        if ( meState == eState.kParseNone )
        {
            meState = eState.kParseLevelUpData;
            mCurParams = new CharacterData.CharacterLevelUpDataForToy();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Starts a vanity item. Whether parseEnd registers it as a toy vanity or as an item vanity
    /// depends only on whether a toytype line filled mCurParams2 while the block was open.
    /// </summary>
    bool parseVanityInfo( string data )
    {
        if ( meState == eState.kParseNone )
        {
            meState = eState.kParseVanityInfo;
            mCurParams = new VanityInfo();
            return true;
        }

        return false;
    }
    
    /// <summary>
    /// The slotmachine word does two jobs. At kParseNone it opens a slot machine block; inside a
    /// dungeon block it takes one argument, the id of the slot machine that dungeon uses. In any
    /// other state, or with more than one argument inside a dungeon, it returns false.
    /// </summary>
    bool parseSlotMachine( string data )
    {
    	if ( meState == eState.kParseNone )
        {
            meState = eState.kParseSlotMachine;
            mCurParams = new SlotMachine();
            return true;
        }
        else if (meState == eState.kParseDungeonData)
        {
        	// 'slotmachine slotA' inside a dungeon block stores slotA as that dungeon's slot
        	// machine id; a comma in the argument makes two tokens, and the line is rejected.
        	string [] tokens = data.Split(kCommandParamsSeparator);
			
			if(tokens.Length == 1)
			{
				DungeonData dungeonData = mCurParams as DungeonData;
				dungeonData.mSlotMachineID = tokens[0];
				return true;
			}
        }

        return false;
    }
    
    /// <summary>
    /// Opens a dungeon block. The id line both sets the dungeon's mID and saves the same string in
    /// mCurParams2, which parseEnd then passes to DungeonData.Register as the key.
    /// </summary>
    bool parseDungeon(string data )
    {
    	if ( meState == eState.kParseNone )
        {
            meState = eState.kParseDungeonData;
            mCurParams = new DungeonData();
            return true;
        }

        return false;
    }
    
    /// <summary>
    /// Opens a level block, filled by name, id, type, toytype, scenename, dungeonid, starid,
    /// unlocks, unlockedby, icon, description and soundbanks lines and registered by parseEnd
    /// through LevelData.Register.
    /// </summary>
    bool parseLevel(string data )
    {
    	if ( meState == eState.kParseNone )
        {
            meState = eState.kParseLevel;
            mCurParams = new LevelData();
            return true;
        }

        return false;
    }
    
    /// <summary>
    /// Opens a debug block without creating an object: mCurParams keeps its value, which is null
    /// after any earlier end, and the defaultconsumables, defaultgems and defaultlevelprogress
    /// lines write straight to DebugData's static methods.
    /// </summary>
    bool parseDebugData(string data)
    {
    	if (meState == eState.kParseNone)
    	{
    		meState = eState.kParseDebugData;
    		return true;
    	}
    	
    	return false;
    }
    
    /// <summary>
    /// The StatAttribute created here is only a placeholder. The type line replaces mCurParams with
    /// the value from StatAttribute.GetAttribute, and parseEnd unboxes mCurParams as that enum, so
    /// the block needs a type line before end. Name and icon lines go to mCurParams2 and
    /// mCurParams3.
    /// </summary>
    bool parseStatAttribute(string data)
  	{
  		if (meState == eState.kParseNone)
  		{
  			meState = eState.kParseStatAttribute;
  			mCurParams = new StatAttribute();
  			return true;
  		}
  		
  		return false;
  	}
  	
  	/// <summary>
  	/// Opens a game-messages block with an empty message container. mCurParams2 starts as an empty
  	/// string, and a levelid line replaces it with the level the messages belong to; parseEnd
  	/// passes that value to RegisterGameMessage.
  	/// </summary>
  	bool parseGameMessagesData(string data)
  	{
  		if (meState == eState.kParseNone)
  		{
  			meState = eState.kParseGameMessagesData;
  			mCurParams = new GameMessagesManager.GameMessageData();
  			mCurParams2 = string.Empty;
  			return true;
  		}
  		return false;
  	}
  	
  	/// <summary>
  	/// Opens a pickup block, filled by id and assetpath lines and registered by parseEnd through
  	/// PickupData.RegisterPickupData.
  	/// </summary>
  	bool parsePickupData( string data )
    {
        if ( meState == eState.kParseNone )
        {
            meState = eState.kParsePickupData;
            mCurParams = new PickupData();
            return true;
        }

        return false;
    }
    
    /// <summary>
    /// Single-line command: all the work happens in this call, so meState is set and reset around
    /// it and no end line follows. The comma-separated arguments go unchanged to
    /// EncyclopediaData.ParseCharacterDataString tagged as Character data.
    /// </summary>
    bool parseEncyclopediaCharacterData(string data )
	{
		if (meState == eState.kParseNone)
		{
			meState = eState.kParseEncyclopediaCharacterData;
            string [] tokens = data.Split(kCommandParamsSeparator);
            EncyclopediaData.CharData charData = EncyclopediaData.ParseCharacterDataString(EncyclopediaData.DataType.Character, tokens);
            // Reset at once so the next line can open any block; the encyclopedia state lasts only
            // for the length of this call.
            meState = eState.kParseNone;
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Same as encyclopediacharacter, except that the tokens are passed to ParseCharacterDataString
	/// tagged as Enemy data.
	/// </summary>
	bool parseEncyclopediaEnemyData(string data )
	{
		if (meState == eState.kParseNone)
		{
			meState = eState.kParseEncyclopediaEnemyData;
            string [] tokens = data.Split(kCommandParamsSeparator);
            EncyclopediaData.CharData charData = EncyclopediaData.ParseCharacterDataString(EncyclopediaData.DataType.Enemy, tokens);
            meState = eState.kParseNone;
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Same as encyclopediacharacter, except that the tokens are passed to ParseCharacterDataString
	/// tagged as Friend data.
	/// </summary>
	bool parseEncyclopediaFriendData(string data )
	{
		if (meState == eState.kParseNone)
		{
			meState = eState.kParseEncyclopediaFriendData;
            string [] tokens = data.Split(kCommandParamsSeparator);
            EncyclopediaData.CharData charData = EncyclopediaData.ParseCharacterDataString(EncyclopediaData.DataType.Friend, tokens);
            meState = eState.kParseNone;
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Single-line command: the tokens go to EncyclopediaData.ParseScrollDataString, which keeps
	/// whatever it builds, and meState is back at kParseNone when the call returns normally.
	/// </summary>
	bool parseEncyclopediaScrollData(string data)
	{
		if (meState == eState.kParseNone)
		{
			meState = eState.kParseEncyclopediaScrollData;
            string [] tokens = data.Split(kCommandParamsSeparator);
            EncyclopediaData.ParseScrollDataString(tokens);
            meState = eState.kParseNone;
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Single-line command like encyclopediascroll, passing the tokens to
	/// EncyclopediaData.ParseLevelArtDataString.
	/// </summary>
	bool parseEncyclopediaLevelArtData(string data)
	{
		if (meState == eState.kParseNone)
		{
			meState = eState.kParseEncyclopediaLevelArtData;
            string [] tokens = data.Split(kCommandParamsSeparator);
            EncyclopediaData.ParseLevelArtDataString(tokens);
            meState = eState.kParseNone;
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Single-line star definition in the form 'key,required,tally,display name'. For 'starinfo 3,
	/// 10, coins, Gold Star', parseTextFile has already turned ', ' into ',', so the tokens are 3,
	/// 10, coins and 'Gold Star'; the star needs 10, uses tally id coins, shows 'Gold Star' and is
	/// added to LevelData.StarLookup under key 3.
	/// </summary>
	bool parseStarInfo(string data)
	{
		if (meState == eState.kParseNone)
		{
			meState = eState.kParseStarInfo;
			string[] tokens = data.Split(kCommandParamsSeparator);
			LevelData.StarInfo newStar = new LevelData.StarInfo();
			// Tokens are used by position and each is trimmed first; at least four are needed, and
			// any after the fourth are ignored.
			newStar.NumberRequired = int.Parse(tokens[1].Trim());
			newStar.TallyID = tokens[2].Trim();
			newStar.DisplayName = tokens[3].Trim();
			// The key is parsed last, after the star's own fields are filled, and only then is the
			// finished star added to the shared lookup.
			LevelData.StarLookup.Add(int.Parse(tokens[0].Trim()), newStar);
			meState = eState.kParseNone;
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Single-line command accepted only with exactly three comma-separated values, which go
	/// untouched to BackgroundMusicData.ParseLevelMusicData; any other count returns false.
	/// </summary>
	bool parseLevelMusicInfo(string data)
	{
		if (meState == eState.kParseNone)
		{
			meState = eState.kParseLevelMusicInfo;
			string[] tokens = data.Split(kCommandParamsSeparator);
			if(tokens.Length == 3)
			{
				BackgroundMusicData.ParseLevelMusicData(tokens);
				meState = eState.kParseNone;
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Single-line command like levelmusicinfo, requiring exactly three values and passing them to
	/// BackgroundMusicData.ParseEventMusicData.
	/// </summary>
	bool parseEventMusicInfo(string data)
	{
		if (meState == eState.kParseNone)
		{
			meState = eState.kParseEventMusicInfo;
			string[] tokens = data.Split(kCommandParamsSeparator);
			if(tokens.Length == 3)
			{
				BackgroundMusicData.ParseEventMusicData(tokens);
				meState = eState.kParseNone;
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Opens a sound bank block with mCurParams holding a string rather than an object. The id line
	/// stores the bank name there, and each later soundid line registers one sound under that name
	/// at once, so the id line must come before the soundid lines.
	/// </summary>
	bool parseSoundBankData(string data)
	{
		if (meState == eState.kParseNone)
		{
			meState = eState.kParseSoundBankData;
			mCurParams = string.Empty;
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Opens a pet block. Several pet lines take a level number first and write into that level's
	/// entry of mLevelUpData, creating the entry on first mention.
	/// </summary>
	bool parsePetData(string data)
	{
		if (meState == eState.kParseNone)
		{
			meState = eState.kParsePetData;
			mCurParams = new PetData();
			return true;
		}
		return false;
	}

    /// <summary>
    /// Closes whichever block is open: it casts mCurParams to the type meState implies, hands it to
    /// that type's registration method and returns to kParseNone. Blocks that edit shared objects
    /// in place or apply lines immediately (global data, clip settings, debug data, sound banks)
    /// only reset the fields. At kParseNone, or in a state without a branch here, it returns false,
    /// so a stray end is logged as invalid.
    /// </summary>
    bool parseEnd( string data )
    {
        if ( meState == eState.kParseCharacterData )
        {
            meState = eState.kParseNone;

            CharacterData charData = mCurParams as CharacterData;
            // The character's default and special attack lists were looked up through
            // AttackInfo.GetAttackInfo when those lines were read, before this registration.
            CharacterData.Register(charData);
            mCurParams = null;
            meState = eState.kParseNone;
            return true;
        }
        else if ( meState == eState.kParseGlobalData )
        {
            mCurParams = null;
            meState = eState.kParseNone;
            return true;
        }
        else if ( meState == eState.kParseAttackInfo )
        {
            AttackInfo attackData = mCurParams as AttackInfo;
            // An attack with no hitenergy lines gets one entry from addDefaultHitEnergyEntry, so
            // an attack registered here never has an empty hit-energy table.
            if (attackData.mHitEnergyTable.Count == 0)
            {
            	attackData.addDefaultHitEnergyEntry();
            }
            AttackInfo.Register(attackData);
            mCurParams = null;
            meState = eState.kParseNone;
            return true;
        }
        else if (meState == eState.kParseConsumableData)
        {
            Consumable consumableData = mCurParams as Consumable;
            Consumable.Register(consumableData);
            mCurParams = null;
            meState = eState.kParseNone;
            return true;
        }
        else if (meState == eState.kParseBuffData)
        {
            Buff buffData = mCurParams as Buff;
            Buff.Register(buffData);
            mCurParams = null;
            meState = eState.kParseNone;
            return true;
        }
        else if (meState == eState.kParseClipInfo)
        {
            // Clip events added by object, hitbox, interrupt, sound, effect and event lines travel
            // with the clip info into addAnimationClipInfo.
            AnimationClipInfoTypes.AnimationClipInfo clipInfo = mCurParams as AnimationClipInfoTypes.AnimationClipInfo;
            AnimationClipInfoTypes.addAnimationClipInfo(clipInfo);
            mCurParams = null;
            meState = eState.kParseNone;
            return true;
        }
        else if (meState == eState.kParseClipInfoSettings)
        {
            // The clip settings object came from getClipInfoSettings and was edited in place, so
            // closing the block only drops the reference.
            mCurParams = null;
            meState = eState.kParseNone;
            return true;
        }
        else if ( meState == eState.kParseLevelUpData )
        {
            CharacterData.CharacterLevelUpDataForToy levelUpData = mCurParams as CharacterData.CharacterLevelUpDataForToy;
            // Unboxes the eToy that parseToyType stored as an object; without a toytype line in
            // the block this slot is null and the cast throws, which parseTextFile catches and
            // logs.
            ToyManager.eToy toyType = (ToyManager.eToy)mCurParams2;

            CharacterData.RegisterCharacterLevelUpData( toyType, levelUpData );
            mCurParams = null;
            mCurParams2 = null;
            meState = eState.kParseNone;
            return true;
        }
        else if (meState == eState.kParseVanityInfo)
        {
            // A toytype line in the block boxed a toy type into mCurParams2; with one, the item is
            // registered against that toy, and without one it is registered as a general item
            // vanity.
            if (mCurParams2 != null)
            {
                ToyManager.eToy toyType = (ToyManager.eToy)mCurParams2;
                VanityInfo vanityInfo = mCurParams as VanityInfo;
                VanityInfo.RegisterToyVanity(toyType, vanityInfo);
            }
            else
            {
                VanityInfo vanityInfo = mCurParams as VanityInfo;
                VanityInfo.RegisterItemVanity(vanityInfo);
            }
            mCurParams = null;
            mCurParams2 = null;
            meState = eState.kParseNone;
            return true;
        }
        else if (meState == eState.kParseSlotMachine)
        {
        	SlotMachine slotMachine = mCurParams as SlotMachine;
        	SlotMachine.RegisterSlot(slotMachine);
        	mCurParams = null;
        	meState = eState.kParseNone;
        	return true;
        }
        else if (meState == eState.kParseDungeonData)
        {
        	// The registration key comes from the id line through mCurParams2, not from a field of
        	// the dungeon object.
        	string dungeonId = (string)mCurParams2;
        	DungeonData dungeonData = mCurParams as DungeonData;
        	DungeonData.Register(dungeonId, dungeonData);
        	mCurParams = null;
        	mCurParams2 = null;
        	meState = eState.kParseNone;
        	return true;
        }
        else if (meState == eState.kParseLevel)
        {
        	LevelData levelData = mCurParams as LevelData;
        	LevelData.Register(levelData);
        	mCurParams = null;
        	meState = eState.kParseNone;
        	return true;
        }
        else if (meState == eState.kParseDebugData)
        {
        	// Debug lines already applied their values as they were read, so end only resets the
        	// state.
        	mCurParams = null;
        	meState = eState.kParseNone;
        	return true;
        }
        else if (meState == eState.kParseLogicInfo)
        {
            EnemyLogicTypes.LogicInfo logicInfo = mCurParams as EnemyLogicTypes.LogicInfo;
            // mbNeedsToBeResolved was set true by parseLogicInfo and is cleared only here, once
            // every line of the block has been read.
            logicInfo.mbNeedsToBeResolved = false;
            // Stored under the name from its name line, replacing any earlier logic info with the
            // same name in the shared map.
            EnemyLogicTypes.sLogicInfoMap[logicInfo.mName] = logicInfo;
            // A state naming an animation the logic info does not list is logged by resolveAllData.
            EnemyLogicTypes.resolveAllData(logicInfo);
            mCurParams = null;
            meState = eState.kParseNone;
            return true;
        }
        else if (meState == eState.kParseAttackState)
        {
            EnemyLogicTypes.AttackState attackState = mCurParams as EnemyLogicTypes.AttackState;
            // Registered by name so that attackbehavior blocks read later can list it on
            // attackstate lines; a behavior parsed before this end line cannot find it, because
            // those lines look names up as they are read.
            EnemyLogicTypes.sAttackStates[attackState.mName] = attackState;
            mCurParams = null;
            meState = eState.kParseNone;
            return true;
        }
        else if (meState == eState.kParseIdleState)
        {
            EnemyLogicTypes.IdleState idleState = mCurParams as EnemyLogicTypes.IdleState;
            // Registered by name for later idlestate, proximityfleestate and healthdropfleestate
            // lines in behavior blocks, which look names up in sIdleStates when they are read.
            EnemyLogicTypes.sIdleStates[idleState.mName] = idleState;
            mCurParams = null;
            meState = eState.kParseNone;
            return true;
        }
        else if (meState == eState.kParseIntroBehavior)
        {
            EnemyLogicTypes.IntroBehavior introBehavior = mCurParams as EnemyLogicTypes.IntroBehavior;
            // Stored by name so that a later logic info block's introbehavior line finds it with
            // ContainsKey and attaches this same object.
            EnemyLogicTypes.sIntroBehaviors[introBehavior.mName] = introBehavior;
            mCurParams = null;
            meState = eState.kParseNone;
            return true;
        }
        else if (meState == eState.kParseIdleBehavior)
        {
            EnemyLogicTypes.IdleBehavior idleBehavior = mCurParams as EnemyLogicTypes.IdleBehavior;
            // Stored by name for later logicinfo blocks, whose idlebehavior line attaches it under
            // a behavior key.
            EnemyLogicTypes.sIdleBehaviors[idleBehavior.mName] = idleBehavior;
            mCurParams = null;
            meState = eState.kParseNone;
            return true;
        }
        else if (meState == eState.kParseFollowBehavior)
        {
            EnemyLogicTypes.FollowBehavior followBehavior = mCurParams as EnemyLogicTypes.FollowBehavior;
            EnemyLogicTypes.sFollowBehaviors[followBehavior.mName] = followBehavior;
            mCurParams = null;
            meState = eState.kParseNone;
            return true;
        }
        else if (meState == eState.kParseFleeBehavior)
        {
            EnemyLogicTypes.FleeBehavior fleeBehavior = mCurParams as EnemyLogicTypes.FleeBehavior;
            EnemyLogicTypes.sFleeBehaviors[fleeBehavior.mName] = fleeBehavior;
            mCurParams = null;
            meState = eState.kParseNone;
            return true;
        }
        else if (meState == eState.kParseAttackBehavior)
        {
            EnemyLogicTypes.AttackBehavior attackBehavior = mCurParams as EnemyLogicTypes.AttackBehavior;
            EnemyLogicTypes.sAttackBehaviors[attackBehavior.mName] = attackBehavior;
            mCurParams = null;
            meState = eState.kParseNone;
            return true;
        }
        else if (meState == eState.kParseCoolOffTimer)
        {
            EnemyLogicTypes.CoolOffTimer coolOffTimer = mCurParams as EnemyLogicTypes.CoolOffTimer;
            // Timers are registered under their name so that attackstate blocks read afterwards
            // can attach them with a coolofftimer line.
            EnemyLogicTypes.sCoolOffTimerMap[coolOffTimer.mName] = coolOffTimer;
            mCurParams = null;
            meState = eState.kParseNone;
            return true;
        }
        else if (meState == eState.kParseStatAttribute)
        {
        	// Unboxing works only after the type line has replaced the placeholder from
        	// parseStatAttribute. Name and icon are null when their lines were absent and are
        	// passed on as they are.
        	StatAttribute.eAttributeType statAttribute = (StatAttribute.eAttributeType)mCurParams;
        	string statName = mCurParams2 as string;
        	string statIcon = mCurParams3 as string;
        	
        	StatAttribute.SetName(statAttribute, statName);
        	StatAttribute.SetIcon(statAttribute, statIcon);
        	mCurParams = null;
        	mCurParams2 = null;
        	mCurParams3 = null;
        	meState = eState.kParseNone;
        	return true;
        }
        else if (meState == eState.kParseGameMessagesData)
        {
        	GameMessagesManager.GameMessageData gameMessages = mCurParams as GameMessagesManager.GameMessageData;
        	string level = mCurParams2 as string;
        	// The level id from the levelid line is the registration key for this set of messages.
        	GameMessagesManager.RegisterGameMessage(level, gameMessages);
        	mCurParams = null;
        	mCurParams2 = null;
        	meState = eState.kParseNone;
        	return true;
        }
        else if (meState == eState.kParsePickupData)
        {
            PickupData pickupData = mCurParams as PickupData;
            PickupData.RegisterPickupData(pickupData);
            mCurParams = null;
            meState = eState.kParseNone;
            return true;
        }
        else if (meState == eState.kParseSoundBankData)
        {
        	// Sounds were registered one line at a time, so closing the block only drops the bank
        	// name.
        	mCurParams = null;
        	meState = eState.kParseNone;
        	return true;
        }
        else if (meState == eState.kParsePetData)
        {
        	PetData petData = mCurParams as PetData;
            PetData.RegisterPetData(petData);
            mCurParams = null;
            meState = eState.kParseNone;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Sets the name of the open block's object. Every branch requires a single token, so a name
    /// containing a comma is rejected, while spaces are kept because the arguments were rejoined
    /// with spaces. Some branches store the whole data string and others tokens[0]; with one token
    /// they are equal. In a stat attribute block the name goes to mCurParams2 for parseEnd.
    /// </summary>
    bool parseName( string data )
    {
        if ( meState == eState.kParseCharacterData )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                CharacterData characterData = mCurParams as CharacterData;
                characterData.mName = tokens[0];
                return true;
            }
        }
        else if (meState == eState.kParseAttackInfo )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);
            if ( tokens.Length == 1 )
            {
                AttackInfo attackData = mCurParams as AttackInfo;
                attackData.mName = data;
                return true;
            }
        }
        else if (meState == eState.kParseConsumableData)
        {
            string [] tokens = data.Split(kCommandParamsSeparator);
            if ( tokens.Length == 1 )
            {
                Consumable consumableData = mCurParams as Consumable;
                consumableData.mName = tokens[0];
                return true;
            }
        }
        else if (meState == eState.kParseBuffData)
        {
            string [] tokens = data.Split(kCommandParamsSeparator);
            if ( tokens.Length == 1 )
            {
                Buff buffData = mCurParams as Buff;
                buffData.mName = tokens[0];
                return true;
            }
        }
        else if (meState == eState.kParseVanityInfo)
        {
            string [] tokens = data.Split(kCommandParamsSeparator);
            if ( tokens.Length == 1 )
            {
                VanityInfo vanityInfo = mCurParams as VanityInfo;
                vanityInfo.mName = data;
                return true;
            }
        }
        else if (meState == eState.kParseLogicInfo)
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                EnemyLogicTypes.LogicInfo logicInfo = mCurParams as EnemyLogicTypes.LogicInfo;
                logicInfo.mName = tokens[0];
                // The logic info's name is also added as a tally id through TallyData.AddTallyID,
                // as its usertype is in parseUserType.
                TallyData.AddTallyID(tokens[0]);
                return true;
            }
        }
        else if (meState == eState.kParseAttackState)
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                EnemyLogicTypes.AttackState attackState = mCurParams as EnemyLogicTypes.AttackState;
                attackState.mName = data;
                return true;
            }
        }
        else if (meState == eState.kParseIdleState)
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                EnemyLogicTypes.IdleState idleState = mCurParams as EnemyLogicTypes.IdleState;
                idleState.mName = data;
                return true;
            }
        }
        else if (meState == eState.kParseIntroBehavior)
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                EnemyLogicTypes.IntroBehavior introBehavior = mCurParams as EnemyLogicTypes.IntroBehavior;
                introBehavior.mName = data;
                return true;
            }
        }
        else if (meState == eState.kParseFollowBehavior)
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                EnemyLogicTypes.FollowBehavior followBehavior = mCurParams as EnemyLogicTypes.FollowBehavior;
                followBehavior.mName = data;
                return true;
            }
        }
        else if (meState == eState.kParseFleeBehavior)
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                EnemyLogicTypes.FleeBehavior fleeBehavior = mCurParams as EnemyLogicTypes.FleeBehavior;
                fleeBehavior.mName = data;
                return true;
            }
        }
        else if (meState == eState.kParseIdleBehavior)
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                EnemyLogicTypes.IdleBehavior idleBehavior = mCurParams as EnemyLogicTypes.IdleBehavior;
                idleBehavior.mName = data;
                return true;
            }
        }
        else if (meState == eState.kParseAttackBehavior)
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                EnemyLogicTypes.AttackBehavior attackBehavior = mCurParams as EnemyLogicTypes.AttackBehavior;
                attackBehavior.mName = data;
                return true;
            }
        }
        else if (meState == eState.kParseCoolOffTimer)
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                EnemyLogicTypes.CoolOffTimer coolOffTimer = mCurParams as EnemyLogicTypes.CoolOffTimer;
                coolOffTimer.mName = data;
                // mId is the Animator.StringToHash value of the same name string, giving the timer
                // an integer id alongside its name.
                coolOffTimer.mId = Animator.StringToHash(data);
                return true;
            }
        }
        else if (meState == eState.kParseStatAttribute)
        {
        	string [] tokens = data.Split(kCommandParamsSeparator);
        	if (tokens.Length == 1)
        	{
        		// A stat attribute has no object to hold its name, so the name waits in
        		// mCurParams2 until parseEnd calls StatAttribute.SetName.
        		mCurParams2 = tokens[0];
        		return true;
        	}
        }
        else if (meState == eState.kParseLevel)
        {
        	string [] tokens = data.Split(kCommandParamsSeparator);
        	if (tokens.Length == 1)
        	{
        		LevelData levelData = mCurParams as LevelData;
        		levelData.mName = tokens[0];
        		return true;
        	}
        }
        else if (meState == eState.kParsePetData)
        {
        	string [] tokens = data.Split(kCommandParamsSeparator);
        	if (tokens.Length == 1)
        	{
        		PetData petData = mCurParams as PetData;
        		petData.mName = tokens[0];
        		return true;
        	}
        }

        return false;
    }

    /// <summary>
    /// Used only in logic info blocks: stores one user type name and, like the name line, adds it
    /// as a tally id.
    /// </summary>
    bool parseUserType( string data )
    {
        if ( meState == eState.kParseLogicInfo )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                EnemyLogicTypes.LogicInfo logicInfo = mCurParams as EnemyLogicTypes.LogicInfo;
                logicInfo.mUserType = tokens[ 0 ];
                TallyData.AddTallyID(tokens[0]);
                return true;
            }
        }

        return false;
    }
    
    /// <summary>
    /// Converts a toy name through ToyManager.GetToyTypeFromString for six kinds of block. In
    /// level-up blocks the result goes only to mCurParams2 as a boxed enum for parseEnd; in vanity
    /// blocks it goes there, where it selects toy registration, and onto the item itself; in
    /// dungeons it becomes the required toy.
    /// </summary>
    bool parseToyType( string data )
    {
    	if (meState == eState.kParseCharacterData)
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                CharacterData characterData = mCurParams as CharacterData;
                characterData.mToyType = ToyManager.GetToyTypeFromString( tokens[0] );
                return true;
            }
        }
        else if ( meState == eState.kParseAttackInfo )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);
            if ( tokens.Length == 1 )
            {
                AttackInfo attackData = mCurParams as AttackInfo;
                attackData.mToyType = ToyManager.GetToyTypeFromString( tokens[0] );
                return true;
            }
        }
        else if ( meState == eState.kParseLevelUpData )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                // Boxed into the shared object slot; parseEnd unboxes it as ToyManager.eToy when
                // the level-up table is registered.
                mCurParams2 = ToyManager.GetToyTypeFromString( tokens[0] );
                return true;
            }
        }
        else if (meState == eState.kParseVanityInfo)
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                mCurParams2 = ToyManager.GetToyTypeFromString( tokens[0] );

                VanityInfo vanityInfo = mCurParams as VanityInfo;
                vanityInfo.mToyType = ToyManager.GetToyTypeFromString( tokens[0] );
                return true;
            }
        }
        else if (meState == eState.kParseDungeonData)
        {
        	string [] tokens = data.Split(kCommandParamsSeparator);
            if ( tokens.Length == 1 )
            {
            	DungeonData dungeonData = mCurParams as DungeonData;
            	dungeonData.mRequiredToy = ToyManager.GetToyTypeFromString( tokens[ 0 ] );
                return true;
            }
        }
        else if (meState == eState.kParseLevel)
        {
        	string [] tokens = data.Split(kCommandParamsSeparator);
            if ( tokens.Length == 1 )
            {
            	LevelData levelData = mCurParams as LevelData;
            	levelData.mToyType = ToyManager.GetToyTypeFromString( tokens[ 0 ] );
                return true;
            }
        }

    	return false;
    }

    /// <summary>
    /// Character blocks only: converts one token through ToyManager.GetToyClassFromString into the
    /// character's toy class.
    /// </summary>
    bool parseToyClass( string data )
    {
        if ( meState == eState.kParseCharacterData )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                CharacterData characterData = mCurParams as CharacterData;
                characterData.mToyClass = ToyManager.GetToyClassFromString( tokens[0] );
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Stores one sprite name for a character or a pet portrait; the name is kept as written, with
    /// no extension handling.
    /// </summary>
    bool parsePortraitSprite( string data )
    {
        if ( meState == eState.kParseCharacterData )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                CharacterData characterData = mCurParams as CharacterData;
                characterData.mPortraitSpriteName = tokens[0];
                return true;
            }
        }
        else if (meState == eState.kParsePetData)
        {
        	string [] tokens = data.Split(kCommandParamsSeparator);
            if (tokens.Length == 1)
            {
            	PetData petData = mCurParams as PetData;
            	petData.mPortraitSpriteName = tokens[0];
            	return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Requires exactly three comma-separated numbers: 'portraitoffset 0.5, 1, -2' reaches this
    /// method as '0.5,1,-2' and gives Vector3(0.5, 1, -2). Two or four values return false.
    /// </summary>
    bool parsePortraitOffset( string data )
    {
        if ( meState == eState.kParseCharacterData )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 3 )
            {
                CharacterData characterData = mCurParams as CharacterData;
                // Three floats x,y,z, with a dot as the decimal separator whatever the device locale.
                characterData.mPortraitOffset = new Vector3( System.Single.Parse( tokens[0], CultureInfo.InvariantCulture ), System.Single.Parse( tokens[1], CultureInfo.InvariantCulture ), System.Single.Parse( tokens[2], CultureInfo.InvariantCulture ) );
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Each comma-separated name is looked up through AttackInfo.GetAttackInfo at the moment this
    /// line is read and appended, so several defaultattacks lines add to the list rather than
    /// replace it. The Length &gt;= 1 test always holds, since String.Split returns at least one
    /// element even for an empty argument.
    /// </summary>
    bool parseDefaultAttacks( string data )
    {
        if ( meState == eState.kParseCharacterData )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length >= 1 )
            {
                CharacterData characterData = mCurParams as CharacterData;
                for ( int i = 0; i < tokens.Length; ++i )
                {
                    AttackInfo attackInfo = AttackInfo.GetAttackInfo( tokens[ i ] );
                    characterData.mDefaultAttackInfos.Add( attackInfo );
                }

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Same as defaultattacks but appends to the character's special attack list, again resolving
    /// each name when the line is read.
    /// </summary>
    bool parseSpecialAttacks( string data )
    {
        if ( meState == eState.kParseCharacterData )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length >= 1 )
            {
                CharacterData characterData = mCurParams as CharacterData;

                for ( int i = 0; i < tokens.Length; ++i )
                {
                    AttackInfo attackInfo = AttackInfo.GetAttackInfo( tokens[ i ] );
                    characterData.mSpecialAttackInfos.Add( attackInfo );
                }

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Unlike the two lists above, starting attacks are kept as raw name strings and not looked up;
    /// repeated lines append.
    /// </summary>
    bool parseStartingAttacks( string data )
    {
        if ( meState == eState.kParseCharacterData )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length >= 1 )
            {
                CharacterData characterData = mCurParams as CharacterData;

                for ( int i = 0; i < tokens.Length; ++i )
                {
                    characterData.mStartingAttacks.Add( tokens[ i ] );
                }

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Character blocks only: stores one model name for the intro sequence window exactly as
    /// written.
    /// </summary>
    bool parseIntroSeqWindowModel( string data )
    {
        if ( meState == eState.kParseCharacterData )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                CharacterData characterData = mCurParams as CharacterData;

                characterData.mIntroSeqWindowModel = tokens[ 0 ];
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Parsed as a double with the invariant culture and then narrowed to float; 'statswindowscale
    /// 1.25' stores 1.25f.
    /// </summary>
    bool parseStatsWindowScale( string data )
    {
        if ( meState == eState.kParseCharacterData )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                CharacterData characterData = mCurParams as CharacterData;
                characterData.mStatsWindowScale = (float)Double.Parse( tokens[ 0 ], CultureInfo.InvariantCulture );
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Character blocks only: stores one model name for the stats window exactly as written.
    /// </summary>
    bool parseStatsWindowModel( string data )
    {
        if ( meState == eState.kParseCharacterData )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                CharacterData characterData = mCurParams as CharacterData;
                characterData.mStatsWindowModel = tokens[ 0 ];
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Character blocks only: stores the mesh name to use within the stats window model.
    /// </summary>
    bool parseStatsWindowModelMeshName( string data )
    {
        if ( meState == eState.kParseCharacterData )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                CharacterData characterData = mCurParams as CharacterData;
                characterData.mStatsWindowModelMeshName = tokens[ 0 ];
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Replaces the coin list on every line with a new one holding each token in order, so only the
    /// last attackcoins line of a block counts, unlike the attack lists above, which append.
    /// </summary>
    bool parseAttackCoins( string data )
    {
        if ( meState == eState.kParseCharacterData )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length > 0 )
            {
                CharacterData characterData = mCurParams as CharacterData;
                characterData.mAttackCoins = new List<string>();

                foreach (string coin in tokens)
                {
                    characterData.mAttackCoins.Add(coin);
                }

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Character blocks only: stores one stone statue name exactly as written.
    /// </summary>
    bool parseStoneStatue( string data )
    {
        if ( meState == eState.kParseCharacterData )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                CharacterData characterData = mCurParams as CharacterData;
                characterData.mStoneStatue = tokens[ 0 ];
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Three invariant-culture floats become the statue's position offset; 'stonestatueoffsetpos 0,
    /// 0.5, 0' gives Vector3(0, 0.5, 0). Any other count returns false.
    /// </summary>
    bool parseStoneStatueOffsetPos( string data )
    {
        if ( meState == eState.kParseCharacterData )
        {

            CharacterData characterData = mCurParams as CharacterData;
            string [] tokens = data.Split(kCommandParamsSeparator);
            if (tokens.Length == 3)
            {
                characterData.mStoneStatueOffsetPos = new Vector3(float.Parse(tokens[0], CultureInfo.InvariantCulture), float.Parse(tokens[1], CultureInfo.InvariantCulture), float.Parse(tokens[2], CultureInfo.InvariantCulture));
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Each angle is stored as 360 minus the file value, which as a rotation equals the negated
    /// angle: 'stonestatueoffsetrot 90, 0, 45' gives Euler angles (270, 360, 315), the same
    /// rotation as (-90, 0, -45).
    /// </summary>
    bool parseStoneStatueOffsetRot(string data)
    {
        if ( meState == eState.kParseCharacterData )
        {
            CharacterData characterData = mCurParams as CharacterData;
            string [] tokens = data.Split(kCommandParamsSeparator);
            if (tokens.Length == 3)
            {
                float x = 360f - float.Parse(tokens[0], CultureInfo.InvariantCulture);
                float y = 360f - float.Parse(tokens[1], CultureInfo.InvariantCulture);
                float z = 360f - float.Parse(tokens[2], CultureInfo.InvariantCulture);
                characterData.mStoneStatueOffsetRot = Quaternion.Euler(x, y, z);
                return true;
            }
        }

        return false;
    }
    
    /// <summary>
    /// Character blocks only: one invariant-culture float stored as the character's extra height.
    /// </summary>
    bool parseExtraHeight(string data)
    {
    	if ( meState == eState.kParseCharacterData )
        {
            CharacterData characterData = mCurParams as CharacterData;
            string [] tokens = data.Split(kCommandParamsSeparator);
            if (tokens.Length == 1)
            {
                characterData.mExtraHeight = float.Parse(tokens[0], CultureInfo.InvariantCulture);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Integer save id for attacks, vanity items and pets, parsed with Int32.Parse; a non-numeric
    /// value throws, and parseTextFile logs the line as invalid and moves on.
    /// </summary>
    bool parseSaveId( string data )
    {
        if ( meState == eState.kParseAttackInfo )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                AttackInfo attackInfo = mCurParams as AttackInfo;
                attackInfo.mSaveID = Int32.Parse( tokens[ 0 ] );
                return true;
            }
        }
        else if (meState == eState.kParseVanityInfo)
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if (tokens.Length == 1)
            {
                VanityInfo vanityInfo = mCurParams as VanityInfo;
                vanityInfo.mSaveID = Int32.Parse(tokens[0]);
                return true;
            }
        }
        else if (meState == eState.kParsePetData)
        {
        	string [] tokens = data.Split(kCommandParamsSeparator);
            if (tokens.Length == 1)
            {
            	PetData petData = mCurParams as PetData;
            	petData.mSaveID = int.Parse(tokens[0]);
            	return true;
            }
        }

        return false;
    }

    /// <summary>
    /// id is shared by many block kinds and its meaning varies: a type lookup for consumables and
    /// buffs, the registration key for dungeons, the attack info id that an enemy attack or idle
    /// state uses, and the bank name for sound banks, where it replaces the string in mCurParams.
    /// Every branch requires a single token.
    /// </summary>
    bool parseId(string data)
    {
        if (meState == eState.kParseAttackInfo)
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if (tokens.Length == 1)
            {
                AttackInfo attackInfo = mCurParams as AttackInfo;
                attackInfo.mID = tokens[0];
                return true;
            }
        }
        else if (meState == eState.kParseConsumableData)
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if (tokens.Length == 1)
            {
                Consumable consumableData = mCurParams as Consumable;
                // The id text is not stored; only the type that Consumable.GetTypeFromID returns
                // for it is kept.
                consumableData.mType = Consumable.GetTypeFromID(tokens[0]);
                return true;
            }
        }
        else if (meState == eState.kParseBuffData)
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if (tokens.Length == 1)
            {
                Buff buffData = mCurParams as Buff;
                buffData.mType = Buff.GetTypeFromID(tokens[0]);
                return true;
            }
        }
        else if (meState == eState.kParseVanityInfo)
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if (tokens.Length == 1)
            {
                VanityInfo vanityInfo = mCurParams as VanityInfo;
                vanityInfo.mVanityId = tokens[0];
                return true;
            }
        }
        else if (meState == eState.kParseSlotMachine)
        {
        	string [] tokens = data.Split(kCommandParamsSeparator);
			
			if(tokens.Length == 1)
			{
				SlotMachine slotMachine = mCurParams as SlotMachine;
				slotMachine.mID = tokens[0];
				return true;
			}
        }
        else if (meState == eState.kParseDungeonData)
        {
        	string [] tokens = data.Split(kCommandParamsSeparator);
			
			if(tokens.Length == 1)
			{
				// Kept in mCurParams2 as well as on the object, because parseEnd registers the
				// dungeon under this key.
				mCurParams2 = tokens[0];
				
				DungeonData dungeonData = mCurParams as DungeonData;
				dungeonData.mID = tokens[0];
				
				return true;
			}
        }
        else if (meState == eState.kParseLevel)
        {
        	string [] tokens = data.Split(kCommandParamsSeparator);
			
			if(tokens.Length == 1)
			{
				LevelData levelData = mCurParams as LevelData;
				levelData.mID = tokens[0];
				return true;
			}
        }
        else if (meState == eState.kParseAttackState)
        {
            string [] tokens = data.Split(kCommandParamsSeparator);
			if(tokens.Length == 1)
			{
            	EnemyLogicTypes.AttackState attackState = mCurParams as EnemyLogicTypes.AttackState;
            	// In an enemy attack state, id names the AttackInfo the state uses; it is stored
            	// as text and not looked up here.
            	attackState.mAttackInfoId = tokens[0];
                return true;
			}
        }
        else if (meState == eState.kParseIdleState)
        {
            string [] tokens = data.Split(kCommandParamsSeparator);
			if(tokens.Length == 1)
			{
            	EnemyLogicTypes.IdleState idleState = mCurParams as EnemyLogicTypes.IdleState;
            	idleState.mAttackInfoId = tokens[0];
                return true;
			}
        }
        else if (meState == eState.kParsePickupData)
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if (tokens.Length == 1)
            {
                PickupData pickupData = mCurParams as PickupData;
                pickupData.mID = tokens[0];
                return true;
            }
        }
        else if (meState == eState.kParseSoundBankData)
        {
        	string [] tokens = data.Split(kCommandParamsSeparator);
            if (tokens.Length == 1)
            {
            	// The bank name replaces the empty string set by parseSoundBankData, so soundid
            	// lines that follow register under this name.
            	mCurParams = tokens[0];
            	return true;
            }
        }
        else if (meState == eState.kParsePetData)
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if (tokens.Length == 1)
            {
                PetData petData = mCurParams as PetData;
                petData.mID = tokens[0];
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// One description string for attacks, consumables, buffs, vanity items, levels or pets; a
    /// description containing a comma has two tokens and is rejected, while spaces are fine.
    /// </summary>
    bool parseDescription( string data )
    {
        if ( meState == eState.kParseAttackInfo )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                AttackInfo attackInfo = mCurParams as AttackInfo;
                attackInfo.mDescription = tokens[ 0 ];
                return true;
            }
        }
        else if (meState == eState.kParseConsumableData)
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                Consumable consumableData = mCurParams as Consumable;
                consumableData.mDescription = tokens[ 0 ];
                return true;
            }
        }
        else if (meState == eState.kParseBuffData)
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                Buff buffData = mCurParams as Buff;
                buffData.mDescription = tokens[ 0 ];
                return true;
            }
        }
        else if (meState == eState.kParseVanityInfo)
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                VanityInfo vanityInfo = mCurParams as VanityInfo;
                vanityInfo.mDescription = tokens[0];
                return true;
            }
        }
        else if (meState == eState.kParseLevel)
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                LevelData levelData = mCurParams as LevelData;
                levelData.mDescription = tokens[0];
                return true;
            }
        }
        else if (meState == eState.kParsePetData)
        {
        	string [] tokens = data.Split(kCommandParamsSeparator);
            if (tokens.Length == 1)
            {
            	PetData petData = mCurParams as PetData;
            	petData.mDescription = tokens[0];
            	return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Icon names: for consumables and buffs every '.png' in the name is removed, so 'potion.png'
    /// is stored as 'potion'; for levels the value becomes the thumbnail name; in a stat attribute
    /// block it waits in mCurParams3 for parseEnd; attacks and vanity items keep it as written.
    /// </summary>
    bool parseIcon( string data )
    {
        if ( meState == eState.kParseAttackInfo )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                AttackInfo attackInfo = mCurParams as AttackInfo;
                attackInfo.mIcon = tokens[ 0 ];
                return true;
            }
        }
        else if (meState == eState.kParseConsumableData)
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                string icon = tokens[ 0 ];
                icon = icon.Replace(  ".png", string.Empty );

                Consumable consumableData = mCurParams as Consumable;
                consumableData.mIcon = icon;
                return true;
            }
        }
        else if (meState == eState.kParseBuffData)
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                string icon = tokens[ 0 ];
                icon = icon.Replace(  ".png", string.Empty );

                Buff buffData = mCurParams as Buff;
                buffData.mIcon = icon;
                return true;
            }
        }
        else if (meState == eState.kParseStatAttribute)
        {
        	string [] tokens = data.Split(kCommandParamsSeparator);
        	if (tokens.Length == 1)
        	{
        		mCurParams3 = tokens[0];
        		return true;
        	}
        }
        else if (meState == eState.kParseLevel)
        {
        	string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                LevelData levelData = mCurParams as LevelData;
                levelData.mThumbnailName = tokens[0];
                return true;
            }
        }
        else if (meState == eState.kParseVanityInfo)
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                VanityInfo vanityInfo = mCurParams as VanityInfo;
                vanityInfo.mIcon = tokens[0];
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Builds a bit mask of layers: each name goes through EnemyLogicTypes.getLayer and sets bit
    /// (layer % 32), so layers 8 and 9 give 256 | 512 = 768. Bits are ORed into the existing mask,
    /// so several contagionlayers lines add up rather than replace.
    /// </summary>
    bool parseContagionLayers( string data )
    {
        if ( meState == eState.kParseAttackInfo )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);
            if (tokens.Length > 0)
            {
                AttackInfo attackData = mCurParams as AttackInfo;

                for (int i = 0; i < tokens.Length; ++i)
                {
                    attackData.mContagionLayers |= ( 1 << ( EnemyLogicTypes.getLayer(tokens[ i ]) % 32 ) );
                }

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Whole-number damage dealt over time; Int32.Parse rejects decimals, so 'dot 2.5' throws and
    /// parseTextFile logs the line as invalid.
    /// </summary>
    bool parseDamageOverTime( string data )
    {
        if ( meState == eState.kParseAttackInfo )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                AttackInfo attackData = mCurParams as AttackInfo;
                attackData.mDamageOverTime = Int32.Parse( tokens[ 0 ] );
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Interval between damage-over-time ticks as an invariant-culture float; 'dotinterval 0.5'
    /// stores 0.5.
    /// </summary>
    bool parseDamageOverTimeInterval( string data )
    {
        if ( meState == eState.kParseAttackInfo )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                AttackInfo attackData = mCurParams as AttackInfo;
                attackData.mDamageOverTimeInterval = (float)Single.Parse( tokens[ 0 ], CultureInfo.InvariantCulture );
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Total damage-over-time duration as an invariant-culture float.
    /// </summary>
    bool parseDamageOverTimeDuration( string data )
    {
        if ( meState == eState.kParseAttackInfo )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                AttackInfo attackData = mCurParams as AttackInfo;
                attackData.mDamageOverTimeDuration = (float)Single.Parse( tokens[ 0 ], CultureInfo.InvariantCulture );
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Contagion radius as one invariant-culture float; it sits alongside the layer mask built by
    /// contagionlayers.
    /// </summary>
    bool parseContagionRadius( string data )
    {
        if ( meState == eState.kParseAttackInfo )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                AttackInfo attackData = mCurParams as AttackInfo;
                attackData.mContagionRadius = (float)Single.Parse( tokens[ 0 ], CultureInfo.InvariantCulture );
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Confusion spell duration as one invariant-culture float.
    /// </summary>
    bool parseConfusionSpellDuration( string data )
    {
        if ( meState == eState.kParseAttackInfo )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                AttackInfo attackData = mCurParams as AttackInfo;
                attackData.mConfusionSpellDuration = (float)Single.Parse( tokens[ 0 ], CultureInfo.InvariantCulture );
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Stores the damage-over-time effect name exactly as written.
    /// </summary>
    bool parseDamageOverTimeFx( string data )
    {
        if ( meState == eState.kParseAttackInfo )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                AttackInfo attackData = mCurParams as AttackInfo;
                attackData.mDamageOverTimeFx = tokens[ 0 ];
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Three values on a 0 to 255 scale divided by 255 into Color's 0 to 1 range: 'dotcolortint
    /// 255, 128, 0' gives (1, about 0.502, 0). They are parsed as floats, so fractional values are
    /// accepted.
    /// </summary>
    bool parseDamageOverTimeColorTint( string data )
    {
        if ( meState == eState.kParseAttackInfo )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 3 )
            {
                AttackInfo attackData = mCurParams as AttackInfo;
                float r = Single.Parse( tokens[ 0 ], CultureInfo.InvariantCulture ) / 255.0f;
                float g = Single.Parse( tokens[ 1 ], CultureInfo.InvariantCulture ) / 255.0f;
                float b = Single.Parse( tokens[ 2 ], CultureInfo.InvariantCulture ) / 255.0f;

                attackData.mDamageOverTimeColorTint = new Color( r, g, b );
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Attack: integer damage. Vanity: a float bonus stored in mAdditionalAttributes under kDamage.
    /// Pet: 'level,value', which marks the pet's attribute as damage and hands the same data to
    /// internalParsePetAttributeValue to store the value in that level's row.
    /// </summary>
    bool parseDamage( string data )
    {
        if ( meState == eState.kParseAttackInfo )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                AttackInfo attackData = mCurParams as AttackInfo;
                attackData.mDamage = Int32.Parse( tokens[ 0 ] );
                return true;
            }
        }
        else if (meState == eState.kParseVanityInfo)
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                VanityInfo vanityInfo = mCurParams as VanityInfo;
                vanityInfo.mAdditionalAttributes.Add(StatAttribute.eAttributeType.kDamage, float.Parse(tokens[0], CultureInfo.InvariantCulture));
                return true;
            }
        }
        else if (meState == eState.kParsePetData)
        {
        	string [] tokens = data.Split(kCommandParamsSeparator);
            if (tokens.Length == 2)
            {
            	PetData petData = mCurParams as PetData;
            	petData.mPetAttribute = PetData.ePetAttribute.kDamage;
            	return internalParsePetAttributeValue(data);
            }
        }

        return false;
    }

    /// <summary>
    /// Attack blocks only: the weapon name is converted through Weapon.GetTypeFromString and only
    /// the resulting type is stored.
    /// </summary>
    bool parseWeaponType( string data )
    {
        if ( meState == eState.kParseAttackInfo )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                AttackInfo attackInfo = mCurParams as AttackInfo;
                attackInfo.mWeaponType = Weapon.GetTypeFromString( tokens[ 0 ] );
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Vanity blocks only: converts a weapon name with Weapon.GetTypeFromString, the same
    /// conversion weapontype uses for attacks.
    /// </summary>
    bool parseDefaultWeaponOverride(string data)
    {
        if ( meState == eState.kParseVanityInfo )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                VanityInfo vanityInfo = mCurParams as VanityInfo;
                vanityInfo.mDefaultWeaponOverride = Weapon.GetTypeFromString( tokens[ 0 ] );
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Writes the same mValue field that a value line writes in a vanity block, so whichever of the
    /// two lines comes later wins.
    /// </summary>
    bool parseGoldValue(string data)
    {
        if ( meState == eState.kParseVanityInfo )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                VanityInfo vanityInfo = mCurParams as VanityInfo;
                vanityInfo.mValue = Int32.Parse( tokens[ 0 ] );
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Appends every token to the vanity item's list of materials to replace, so several lines add
    /// up.
    /// </summary>
    bool parseMaterialToReplace(string data)
    {
        if ( meState == eState.kParseVanityInfo )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length >= 1 )
            {
                VanityInfo vanityInfo = mCurParams as VanityInfo;

                foreach ( string token in tokens )
                {
                    vanityInfo.mMaterialToReplace.Add(token);
                }

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Appends every token to the vanity item's replacement material list; like materialtoreplace,
    /// repeated lines add up.
    /// </summary>
    bool parseMaterialReplaceWith(string data)
    {
        if ( meState == eState.kParseVanityInfo )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length >= 1 )
            {
                VanityInfo vanityInfo = mCurParams as VanityInfo;

                foreach ( string token in tokens )
                {
                    vanityInfo.mMaterialReplaceWith.Add(token);
                }

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Attack blocks only: the damage type text is converted through Weapon.GetHitTypeByString, the
    /// same conversion hitreact lines use.
    /// </summary>
    bool parseDamageType( string data )
    {
        if ( meState == eState.kParseAttackInfo )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                AttackInfo attackInfo = mCurParams as AttackInfo;
                attackInfo.mDamageType = Weapon.GetHitTypeByString( tokens[ 0 ] );
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// One invariant-culture float for the push-back distance applied on damage.
    /// </summary>
    bool parseDamagePushBackDistance( string data )
    {
        if ( meState == eState.kParseAttackInfo )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                AttackInfo attackInfo = mCurParams as AttackInfo;
                attackInfo.mDamagePushBackDistance = Single.Parse( tokens[ 0 ], CultureInfo.InvariantCulture );
                return true;
            }
        }

        return false;
    }
        
    /// <summary>
    /// One invariant-culture float stored as the enemy sleep duration of this attack.
    /// </summary>
    bool parseSleepDuration(string data)
    {
        if ( meState == eState.kParseAttackInfo )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                AttackInfo attackInfo = mCurParams as AttackInfo;
                attackInfo.mEnemySleepDuration = Single.Parse( tokens[ 0 ], CultureInfo.InvariantCulture );
                return true;
            }
        }

        return false;
    }
    
    /// <summary>
    /// One invariant-culture float stored as the enemy freeze duration of this attack.
    /// </summary>
    bool parseFreezeDuration(string data)
    {
        if ( meState == eState.kParseAttackInfo )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                AttackInfo attackInfo = mCurParams as AttackInfo;
                attackInfo.mEnemyFreezeDuration = Single.Parse( tokens[ 0 ], CultureInfo.InvariantCulture );
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Adds one row to the attack's hit-energy table: 'hitenergy 40' gives value 40 with distance
    /// Single.MaxValue, and 'hitenergy 40, 2.5' gives value 40 with distance 2.5. Rows append in
    /// file order, and tokens after the second are ignored.
    /// </summary>
    bool parseHitEnergy( string data )
    {
        if ( meState == eState.kParseAttackInfo )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);
			
			if (tokens.Length > 0)
			{
                AttackInfo attackInfo = mCurParams as AttackInfo;
                AttackInfo.HitEnergyEntry entry;
                entry = new AttackInfo.HitEnergyEntry();
                
                entry.mfDistance = Single.MaxValue;
                entry.miValue = Int32.Parse( tokens[ 0 ] );
                
                if (tokens.Length == 2)
                {
                	entry.mfDistance = Single.Parse(tokens[1], CultureInfo.InvariantCulture);
                }
                
                attackInfo.mHitEnergyTable.Add(entry);
                return true;
			}
        }

        return false;
    }

    /// <summary>
    /// 'range 4.5' stores 4.5. A decimal comma cannot be used, because '4,5' would already be split
    /// into two tokens and rejected by the length check.
    /// </summary>
    bool parseRange( string data )
    {
        if ( meState == eState.kParseAttackInfo )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                AttackInfo attackInfo = mCurParams as AttackInfo;
                attackInfo.mRange = Single.Parse( tokens[ 0 ], CultureInfo.InvariantCulture );
                return true;
            }
        }

        return false;
    }
    
    /// <summary>
    /// One invariant-culture float for the shockwave size of this attack.
    /// </summary>
    bool parseShockwaveSize(string data)
    {
        if ( meState == eState.kParseAttackInfo )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                AttackInfo attackInfo = mCurParams as AttackInfo;
                attackInfo.mShockwaveSize = Single.Parse( tokens[ 0 ], CultureInfo.InvariantCulture );
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// One invariant-culture float for the attack's minimum range, stored separately from the range
    /// line.
    /// </summary>
    bool parseMinRange( string data )
    {
        if ( meState == eState.kParseAttackInfo )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                AttackInfo attackInfo = mCurParams as AttackInfo;
                attackInfo.mMinRange = Single.Parse( tokens[ 0 ], CultureInfo.InvariantCulture );
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// One invariant-culture float for the range within which this attack detects enemies.
    /// </summary>
    bool parseDetectEnemiesRange( string data )
    {
        if ( meState == eState.kParseAttackInfo )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                AttackInfo attackInfo = mCurParams as AttackInfo;
                attackInfo.mDetectEnemiesRange = Single.Parse( tokens[ 0 ], CultureInfo.InvariantCulture );
                return true;
            }
        }

        return false;
    }
    
    /// <summary>
    /// One invariant-culture float for the projectile fire time.
    /// </summary>
    bool parseProjectileFireTime(string data)
    {
        if ( meState == eState.kParseAttackInfo )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                AttackInfo attackInfo = mCurParams as AttackInfo;
                attackInfo.mProjectileFireTime = Single.Parse( tokens[ 0 ], CultureInfo.InvariantCulture );
                return true;
            }
        }

        return false;
    }
    
    /// <summary>
    /// One invariant-culture float for the projectile speed.
    /// </summary>
    bool parseProjectileSpeed(string data)
    {
        if ( meState == eState.kParseAttackInfo )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                AttackInfo attackInfo = mCurParams as AttackInfo;
                attackInfo.mProjectileSpeed = Single.Parse( tokens[ 0 ], CultureInfo.InvariantCulture );
                return true;
            }
        }

        return false;
    }
    
    /// <summary>
    /// One invariant-culture float for the projectile charge time, distinct from chargetime, which
    /// sets mChargeTimer.
    /// </summary>
    bool parseProjectileChargeTime(string data)
    {
        if ( meState == eState.kParseAttackInfo )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                AttackInfo attackInfo = mCurParams as AttackInfo;
                attackInfo.mProjectileChargeTime = Single.Parse( tokens[ 0 ], CultureInfo.InvariantCulture );
                return true;
            }
        }

        return false;
    }
    
    /// <summary>
    /// Charge time for attacks and consumables is one float. For pets it is 'level,seconds':
    /// 'chargetime 3, 1.5' creates level 3's LevelUpData if it is missing and sets its chargeTime
    /// to 1.5, leaving the other fields of that row as they were.
    /// </summary>
    bool parseChargeTime(string data)
    {
        if ( meState == eState.kParseAttackInfo )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                AttackInfo attackInfo = mCurParams as AttackInfo;
                attackInfo.mChargeTimer = Single.Parse( tokens[ 0 ], CultureInfo.InvariantCulture );
                return true;
            }
        }
        else if (meState == eState.kParseConsumableData)
        {
            string [] tokens = data.Split(kCommandParamsSeparator);
            if ( tokens.Length == 1 )
            {
                Consumable consumableData = mCurParams as Consumable;
                consumableData.mChargeTime = float.Parse( tokens[ 0 ], CultureInfo.InvariantCulture );
                return true;
            }
        }
        else if (meState == eState.kParsePetData)
        {
        	string [] tokens = data.Split(kCommandParamsSeparator);
            if (tokens.Length == 2)
            {
            	PetData petData = mCurParams as PetData;

            	int level = int.Parse(tokens[0]);
                float chargeTime = float.Parse(tokens[1], CultureInfo.InvariantCulture);
                if (!petData.mLevelUpData.ContainsKey(level))
                {
                    petData.mLevelUpData[level] = new PetData.LevelUpData();
                }
                petData.mLevelUpData[level].chargeTime = chargeTime;

                return true;
            }
        }

        return false;
    }
    
    /// <summary>
    /// One or two sound names, a minimum and an optional maximum, each trimmed. A single token
    /// leaves any earlier maximum in place, and a third token is ignored.
    /// </summary>
    bool parseAttackStartSfx(string data)
    {
        if ( meState == eState.kParseAttackInfo )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);
            if (tokens.Length >= 1)
            {
                AttackInfo attackInfo = mCurParams as AttackInfo;
                attackInfo.mStartSfxMin = tokens[0].Trim();
                if (tokens.Length == 2)
                {
                    attackInfo.mStartSfxMax = tokens[1].Trim();
                }
                return true;
            }
        }

        return false;
    }
    
    /// <summary>
    /// Same shape as attackstartsfx: a trimmed minimum sound name and an optional trimmed maximum
    /// for the projectile fire sound.
    /// </summary>
    bool parseProjectileFireSfx(string data)
    {
        if ( meState == eState.kParseAttackInfo )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);
            if (tokens.Length >= 1)
            {
                AttackInfo attackInfo = mCurParams as AttackInfo;
                attackInfo.mProjectileFireSfxMin = tokens[0].Trim();
                if (tokens.Length == 2)
                {
                    attackInfo.mProjectileFireSfxMax = tokens[1].Trim();
                }
                return true;
            }
        }

        return false;
    }
    
    /// <summary>
    /// One invariant-culture float for the orbit radius.
    /// </summary>
    bool parseOrbitRadius(string data)
    {
        if ( meState == eState.kParseAttackInfo )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                AttackInfo attackInfo = mCurParams as AttackInfo;
                attackInfo.mOrbitRadius = Single.Parse( tokens[ 0 ], CultureInfo.InvariantCulture );
                return true;
            }
        }

        return false;
    }
    
    /// <summary>
    /// One invariant-culture float for the attack duration.
    /// </summary>
    bool parseAttackDuration(string data)
    {
        if ( meState == eState.kParseAttackInfo )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                AttackInfo attackInfo = mCurParams as AttackInfo;
                attackInfo.mAttackDuration = Single.Parse( tokens[ 0 ], CultureInfo.InvariantCulture );
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// One invariant-culture float multiplier for movement speed during the attack.
    /// </summary>
    bool parseMoveSpeedMultiplier( string data )
    {
        if ( meState == eState.kParseAttackInfo )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                AttackInfo attackInfo = mCurParams as AttackInfo;
                attackInfo.mMoveSpeedMultiplier = Single.Parse( tokens[ 0 ], CultureInfo.InvariantCulture );
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// One invariant-culture float stored as the attack's damage multiplier, separate from the base
    /// damage multiplier below.
    /// </summary>
    bool parseDamageMultiplier( string data )
    {
        if ( meState == eState.kParseAttackInfo )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                AttackInfo attackInfo = mCurParams as AttackInfo;
                attackInfo.mDamageMultiplier = Single.Parse( tokens[ 0 ], CultureInfo.InvariantCulture );
                return true;
            }
        }

        return false;
    }
    
    /// <summary>
    /// One invariant-culture float stored as the attack's base damage multiplier.
    /// </summary>
    bool parseBaseDamageMultiplier( string data )
    {
        if ( meState == eState.kParseAttackInfo )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                AttackInfo attackInfo = mCurParams as AttackInfo;
                attackInfo.mBaseDamageMultiplier = Single.Parse( tokens[ 0 ], CultureInfo.InvariantCulture );
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Attack: 'source' or 'source,value'; with only a source, mUnlockedByValue is set to
    /// Int32.MinValue rather than left as it was. Level: one integer becomes the unlock threshold.
    /// </summary>
    bool parseUnlockedBy( string data )
    {
        if ( meState == eState.kParseAttackInfo )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                AttackInfo attackInfo = mCurParams as AttackInfo;
                attackInfo.mUnlockedBy = tokens[ 0 ];
                attackInfo.mUnlockedByValue = System.Int32.MinValue;
                return true;
            }
            else if ( tokens.Length == 2 )
            {
                AttackInfo attackInfo = mCurParams as AttackInfo;
                attackInfo.mUnlockedBy = tokens[ 0 ];
                attackInfo.mUnlockedByValue = Int32.Parse( tokens[ 1 ] );
                return true;
            }
        }
        else if (meState == eState.kParseLevel)
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if (tokens.Length == 1)
            {
                LevelData level = mCurParams as LevelData;
                level.miUnlockThreshold = System.Int32.Parse(tokens[0]);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Integer price for attacks, consumables, pets and vanity items, each read from a single token
    /// with Int32.Parse.
    /// </summary>
    bool parsePrice( string data )
    {
        if ( meState == eState.kParseAttackInfo )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                AttackInfo attackInfo = mCurParams as AttackInfo;
                attackInfo.mPrice = Int32.Parse( tokens[ 0 ] );
                return true;
            }
        }
        else if (meState == eState.kParseConsumableData)
        {
            string [] tokens = data.Split(kCommandParamsSeparator);
            if ( tokens.Length == 1 )
            {
                Consumable consumableData = mCurParams as Consumable;
                consumableData.mPrice = Int32.Parse( tokens[ 0 ] );
                return true;
            }
        }
        else if (meState == eState.kParsePetData)
        {
        	string [] tokens = data.Split(kCommandParamsSeparator);
            if (tokens.Length == 1)
            {
            	PetData petData = mCurParams as PetData;
            	petData.mPrice = int.Parse(tokens[0]);
            	return true;
            }
        }
        else if (meState == eState.kParseVanityInfo)
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if (tokens.Length == 1)
            {
                VanityInfo vanityInfo = mCurParams as VanityInfo;
                vanityInfo.mPrice = Int32.Parse(tokens[0]);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Attack blocks only: one integer upgrade price, kept apart from the purchase price.
    /// </summary>
    bool parseUpgradePrice( string data )
    {
        if ( meState == eState.kParseAttackInfo )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                AttackInfo attackInfo = mCurParams as AttackInfo;
                attackInfo.mUpgradePrice = Int32.Parse( tokens[ 0 ] );
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Boolean.Parse accepts 'true' or 'false' in any letter case with surrounding spaces; any
    /// other word throws, and parseTextFile logs the line.
    /// </summary>
    bool parseMoveWithinRange( string data )
    {
        if ( meState == eState.kParseAttackState )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                EnemyLogicTypes.AttackState attackState = mCurParams as EnemyLogicTypes.AttackState;
                attackState.mbMoveWithinRange = System.Boolean.Parse( tokens[ 0 ] );
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Enemy attack states only: a Boolean.Parse flag stored as mbCanInterruptHitReact.
    /// </summary>
    bool parseCanInterruptHitReact( string data )
    {
        if ( meState == eState.kParseAttackState )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                EnemyLogicTypes.AttackState attackState = mCurParams as EnemyLogicTypes.AttackState;
                attackState.mbCanInterruptHitReact = System.Boolean.Parse( tokens[ 0 ] );
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Enemy attack states only: one integer hit-energy modifier parsed with Int32.Parse.
    /// </summary>
    bool parseHitEnergyMod( string data )
    {
        if ( meState == eState.kParseAttackState )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                EnemyLogicTypes.AttackState attackState = mCurParams as EnemyLogicTypes.AttackState;
                attackState.miHitEnergyMod = Int32.Parse( tokens[ 0 ] );
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Attack blocks only: one invariant-culture float for the dash distance.
    /// </summary>
    bool parseDashDistance( string data )
    {
        if ( meState == eState.kParseAttackInfo )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                AttackInfo attackInfo = mCurParams as AttackInfo;
                attackInfo.mDashDistance = Single.Parse( tokens[ 0 ], CultureInfo.InvariantCulture );
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Attack blocks only: a Boolean.Parse flag stored as mDefaultAttack.
    /// </summary>
    bool parseDefaultAttack( string data )
    {
        if ( meState == eState.kParseAttackInfo )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                AttackInfo attackInfo = mCurParams as AttackInfo;
                attackInfo.mDefaultAttack = System.Boolean.Parse( tokens[ 0 ] );
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Opens a block on the shared settings object returned by
    /// AnimationClipInfoTypes.getClipInfoSettings, so basepath writes into it directly and parseEnd
    /// only clears mCurParams.
    /// </summary>
    bool parseClipInfoSettings(string data)
    {
        if ( meState == eState.kParseNone )
        {
        	meState = eState.kParseClipInfoSettings;
        	mCurParams = AnimationClipInfoTypes.getClipInfoSettings();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Clip settings blocks only: stores one base path string on the shared settings object.
    /// </summary>
    bool parseBasePath( string data )
    {
        if ( meState == eState.kParseClipInfoSettings)
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                AnimationClipInfoTypes.Settings clipSettings = mCurParams as AnimationClipInfoTypes.Settings;
                clipSettings.mBasePath = tokens[ 0 ];
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Opens a clip info block; event lines append to the new clip's event list until end hands it
    /// to addAnimationClipInfo.
    /// </summary>
    bool parseClipInfo(string data)
    {
        if ( meState == eState.kParseNone )
        {
        	meState = eState.kParseClipInfo;
        	mCurParams = new AnimationClipInfoTypes.AnimationClipInfo();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Clip info blocks only: stores the animation name this clip information belongs to.
    /// </summary>
    bool parseAnimation( string data )
    {
        if ( meState == eState.kParseClipInfo)
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                AnimationClipInfoTypes.AnimationClipInfo clipInfo = mCurParams as AnimationClipInfoTypes.AnimationClipInfo;
                clipInfo.mAnimationName = tokens[ 0 ];
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Clip info blocks only: stores the clip name exactly as written.
    /// </summary>
    bool parseClip( string data )
    {
        if ( meState == eState.kParseClipInfo)
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                AnimationClipInfoTypes.AnimationClipInfo clipInfo = mCurParams as AnimationClipInfoTypes.AnimationClipInfo;
                clipInfo.mClipName = tokens[ 0 ];
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// 'object name,on,frame' adds an eventObjectOn event for that object at that frame. The second
    /// token is trimmed and lowercased, so 'On' also counts, and any other word gives
    /// eventObjectOff. Events append to the clip in file order.
    /// </summary>
    bool parseObject( string data )
    {
        if ( meState == eState.kParseClipInfo)
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 3 )
            {
                AnimationClipInfoTypes.AnimationClipInfo clipInfo = mCurParams as AnimationClipInfoTypes.AnimationClipInfo;
                
                AnimationClipInfoTypes.ClipEvent clipEvent = new AnimationClipInfoTypes.ClipEvent();
                clipEvent.mStringParam = tokens[0];
                
                string onOrOff = tokens[1].Trim().ToLower();
                clipEvent.mEventType = onOrOff == "on" ? "eventObjectOn" : "eventObjectOff";
                                                                
                clipEvent.mfFrame = (float)Single.Parse( tokens[ 2 ], CultureInfo.InvariantCulture );

                clipInfo.mEvents.Add(clipEvent);

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Same shape as object, but the first token is an integer hit box index stored in miParam,
    /// giving eventHitBoxOn or eventHitBoxOff at the frame in the third token.
    /// </summary>
    bool parseHitBox( string data )
    {
        if ( meState == eState.kParseClipInfo)
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 3 )
            {
                AnimationClipInfoTypes.AnimationClipInfo clipInfo = mCurParams as AnimationClipInfoTypes.AnimationClipInfo;
                
                AnimationClipInfoTypes.ClipEvent clipEvent = new AnimationClipInfoTypes.ClipEvent();
                clipEvent.miParam = Int32.Parse( tokens[ 0 ] );
                
                string onOrOff = tokens[1].Trim().ToLower();
                clipEvent.mEventType = onOrOff == "on" ? "eventHitBoxOn" : "eventHitBoxOff";
                                                                
                clipEvent.mfFrame = (float)Single.Parse( tokens[ 2 ], CultureInfo.InvariantCulture );

                clipInfo.mEvents.Add(clipEvent);

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// 'interrupt 5, 12' adds two events at once: eventInterruptOn at frame 5 and eventInterruptOff
    /// at frame 12, appended in that order with miParam set to 0.
    /// </summary>
    bool parseInterrupt( string data )
    {
        if ( meState == eState.kParseClipInfo)
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 2 )
            {
                AnimationClipInfoTypes.AnimationClipInfo clipInfo = mCurParams as AnimationClipInfoTypes.AnimationClipInfo;
                
                AnimationClipInfoTypes.ClipEvent clipEventOn = new AnimationClipInfoTypes.ClipEvent();
                AnimationClipInfoTypes.ClipEvent clipEventOff = new AnimationClipInfoTypes.ClipEvent();
                clipEventOn.miParam = 0;
                clipEventOn.mEventType = "eventInterruptOn";
                                                                
                clipEventOn.mfFrame = (float)Single.Parse( tokens[ 0 ], CultureInfo.InvariantCulture );
                
                clipEventOff.miParam = 0;
                clipEventOff.mEventType = "eventInterruptOff";
                clipEventOff.mfFrame = (float)Single.Parse( tokens[1], CultureInfo.InvariantCulture );
                
                clipInfo.mEvents.Add(clipEventOn);
                clipInfo.mEvents.Add(clipEventOff);

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// 'sound name,int,frame[,float]': the float parameter defaults to -1 when the fourth token is
    /// missing, and tokens after the fourth are ignored.
    /// </summary>
    bool parseSound( string data )
    {
        if ( meState == eState.kParseClipInfo)
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length >= 3 )
            {
                AnimationClipInfoTypes.AnimationClipInfo clipInfo = mCurParams as AnimationClipInfoTypes.AnimationClipInfo;
                
                AnimationClipInfoTypes.ClipEvent clipEvent = new AnimationClipInfoTypes.ClipEvent();
                clipEvent.mEventType = "playSound";
                clipEvent.mStringParam = tokens[ 0 ];
                clipEvent.miParam = Int32.Parse( tokens[ 1 ] );
                clipEvent.mfFrame = (float)Single.Parse( tokens[ 2 ], CultureInfo.InvariantCulture );
                clipEvent.mfParam = -1.0f;

                if ( tokens.Length == 4 )
                {
                    clipEvent.mfParam = (float)Single.Parse( tokens[ 3 ], CultureInfo.InvariantCulture );
                }

                clipInfo.mEvents.Add(clipEvent);

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Effect means three things. In a clip block, 'index,on|off,frame[,extra]' adds an effect
    /// event whose fourth token is a string when on and a float, default 0.1, when off; 'on' is
    /// compared exactly, without the trimming and lowercasing parseObject does. In an attack block,
    /// 'path,frame' maps an integer frame to a path, replacing any path at that frame. In a vanity
    /// block tokens come in groups of four.
    /// </summary>
    bool parseEffect( string data )
    {
        if ( meState == eState.kParseClipInfo)
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length >= 3 )
            {
                AnimationClipInfoTypes.AnimationClipInfo clipInfo = mCurParams as AnimationClipInfoTypes.AnimationClipInfo;
                bool bIsOn = tokens[1] == "on" ? true : false;
                
                AnimationClipInfoTypes.ClipEvent clipEvent = new AnimationClipInfoTypes.ClipEvent();
                clipEvent.miParam = Int32.Parse( tokens[ 0 ] );
                clipEvent.mStringParam = string.Empty;
                clipEvent.mEventType = bIsOn ? "eventEffectOn" : "eventEffectOff";
                clipEvent.mfFrame = (float)Single.Parse( tokens[ 2 ], CultureInfo.InvariantCulture );
                clipEvent.mfParam = 0.1f;
                
                if (tokens.Length > 3)
                {
                	if (bIsOn)
                	{
	                    clipEvent.mStringParam = tokens[ 3 ];
	                }
	                else
	                {
	                	clipEvent.mfParam = (float)Single.Parse(tokens[3], CultureInfo.InvariantCulture);
	                }
                }

                clipInfo.mEvents.Add(clipEvent);

                return true;
            }
        }
        else if (meState == eState.kParseAttackInfo)
        {
			string [] tokens = data.Split(kCommandParamsSeparator);
			if( tokens.Length == 2 )
			{
				int iFrame = Int32.Parse( tokens[ 1 ] );
            	string sEffectPath = tokens[ 0 ];
            	AttackInfo attackInfo = mCurParams as AttackInfo;
            	attackInfo.mEffectMap[iFrame] = sEffectPath;
				return true;
			}
        }
        else if (meState == eState.kParseVanityInfo)
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length >= 4 )
            {
                VanityInfo vanityInfo = mCurParams as VanityInfo;

                // Each group is name, x, y, z for one effect offset: eight tokens give two
                // effects. The token count must be a multiple of four.
                for (int i = 0; i < tokens.Length; i += 4)
                {
                    VanityInfo.EffectInfo effect = new VanityInfo.EffectInfo();
                    effect.mName = tokens[i];
                    effect.mOffset = new Vector3(float.Parse(tokens[i+1], CultureInfo.InvariantCulture), float.Parse(tokens[i+2], CultureInfo.InvariantCulture), float.Parse(tokens[i+3], CultureInfo.InvariantCulture));
                    vanityInfo.mEffectInfo.Add(effect);
                }
                return true;
            }
        }

        return false;
    }
    
    /// <summary>
    /// One token sets the single prefab field and also appends it to the prefab list. Several
    /// tokens are read as prefab,joint pairs appended to two lists, so the i-th prefab goes with
    /// the i-th joint: 'a,j1,b,j2' gives prefabs a, b and joints j1, j2. The pair form needs an
    /// even count and leaves mProjectilePrefab unchanged.
    /// </summary>
    bool parseProjectilePrefab(string data )
    {
    	if ( meState == eState.kParseAttackInfo )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                string projectilePath = tokens[ 0 ];
                AttackInfo attackInfo = mCurParams as AttackInfo;
                attackInfo.mProjectilePrefab = projectilePath;
                attackInfo.mProjectilePrefabs.Add(tokens[0]);
                return true;
            }
            else if (tokens.Length > 1)
            {
            	AttackInfo attackInfo = mCurParams as AttackInfo;
            	for (int i = 0; i < tokens.Length; i += 2)
            	{
            		attackInfo.mProjectilePrefabs.Add(tokens[i]);
            		attackInfo.mProjectileJoints.Add(tokens[i + 1]);
            	}
            	return true;
            }
        }

        return false;
    }

    /// <summary>
    /// The buff id is converted with Buff.GetTypeFromID; Utils.Assert is given the condition that
    /// the result is not Buff.eType.kMax, with a message naming the id.
    /// </summary>
    bool parseActivateBuff( string data )
    {
        if ( meState == eState.kParseAttackInfo )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                AttackInfo attackInfo = mCurParams as AttackInfo;

                Buff.eType type = Buff.GetTypeFromID( tokens[ 0] );
                Utils.Assert( type != Buff.eType.kMax, "Missing buff: " + tokens[ 0] );
                attackInfo.mActivateBuff = type;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Attack blocks only: one invariant-culture float for the hit box delay.
    /// </summary>
    bool parseHitBoxDelay( string data )
    {
        if ( meState == eState.kParseAttackInfo )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);
            if ( tokens.Length == 1 )
            {
                AttackInfo attackInfo = mCurParams as AttackInfo;
                attackInfo.mHitBoxDelay = float.Parse( tokens[ 0 ], CultureInfo.InvariantCulture );
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Consumables and buffs: one invariant-culture float for the active time.
    /// </summary>
    bool parseActiveTime( string data )
    {
        if ( meState == eState.kParseConsumableData )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                Consumable consumableData = mCurParams as Consumable;
                consumableData.mActiveTime = Single.Parse( tokens[ 0 ], CultureInfo.InvariantCulture );
                return true;
            }
        }
        else if (meState == eState.kParseBuffData)
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                Buff buffData = mCurParams as Buff;
                buffData.mActiveTime = Single.Parse( tokens[ 0 ], CultureInfo.InvariantCulture );
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Buffs and pets store the whole argument as the active effect path; the single-token check
    /// keeps commas out of it.
    /// </summary>
    bool parseActiveFX( string data )
    {
        if ( meState == eState.kParseBuffData )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                Buff buffData = mCurParams as Buff;
                buffData.mActiveFXPath = data;
                return true;
            }
        }
        else if (meState == eState.kParsePetData)
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                PetData petData = mCurParams as PetData;
                petData.mActiveFxPath = data;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Buff blocks only: one invariant-culture float for the transfer radius.
    /// </summary>
    bool parseTransferRadius( string data )
    {
        if ( meState == eState.kParseBuffData )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                Buff buffData = mCurParams as Buff;
                buffData.mTransferRadius = Single.Parse( tokens[ 0 ], CultureInfo.InvariantCulture );
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Accepts exactly 'once' or 'always', compared case-sensitively; any other word returns false
    /// without changing the buff.
    /// </summary>
    bool parseTransferActive( string data )
    {
        if ( meState == eState.kParseBuffData )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                Buff buffData = mCurParams as Buff;
                if ( data == "once" )
                {
                    buffData.mTransferActiveType = Buff.eTransferType.kOnceWhenActivated;
                }
                else if ( data == "always" )
                {
                    buffData.mTransferActiveType = Buff.eTransferType.kAlwaysWhenActive;
                }
                else
                {
                    return false;
                }
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Consumable blocks only: stores the whole argument as the shop asset path.
    /// </summary>
    bool parseShopAssets( string data )
    {
        if ( meState == eState.kParseConsumableData )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                Consumable consumableData = mCurParams as Consumable;
                consumableData.mShopAssetPath = data;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Parses data rather than tokens[0]; with the single-token check these hold the same text.
    /// </summary>
    bool parseShopScale( string data )
    {
        if ( meState == eState.kParseConsumableData )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                Consumable consumableData = mCurParams as Consumable;
                consumableData.mShopScale = Single.Parse( data, CultureInfo.InvariantCulture );
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Level-up block: 'level,exp' sets the experience of that level's row, creating the row on
    /// first mention, then calls CalcMaxLevel so the maximum level reflects every row seen so far.
    /// Pet block: same shape into the pet's per-level data, with no max-level step. Rows can be
    /// written in any order and by several commands, since each line sets one field.
    /// </summary>
    bool parseExperienceLevel( string data )
    {
        if ( meState == eState.kParseLevelUpData )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 2 )
            {
                int level = Int32.Parse( tokens[ 0 ] );
                int exp = Int32.Parse( tokens[ 1 ] );

                CharacterData.CharacterLevelUpDataForToy characterLevelUpData = mCurParams as CharacterData.CharacterLevelUpDataForToy;

                if (!characterLevelUpData.LevelToCharacterLevelData.ContainsKey(level))
                {
                    CharacterData.CharacterLevelUpData levelData = new CharacterData.CharacterLevelUpData();
                    characterLevelUpData.LevelToCharacterLevelData[level] = levelData;
                }
                characterLevelUpData.LevelToCharacterLevelData[level].experience = exp;

                characterLevelUpData.CalcMaxLevel();
                return true;
            }
        }
        else if (meState == eState.kParsePetData)
        {
        	string [] tokens = data.Split(kCommandParamsSeparator);
            if (tokens.Length == 2)
            {
            	int level = int.Parse(tokens[0]);
                int exp = int.Parse(tokens[1]);

                PetData petData = mCurParams as PetData;

                if (!petData.mLevelUpData.ContainsKey(level))
                {
                    petData.mLevelUpData[level] = new PetData.LevelUpData();
                }
                petData.mLevelUpData[level].experience = exp;

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// 'attackgranted level,count,price' stores the count one lower: 'attackgranted 5, 3, 200' maps
    /// level 5 to 2 and sets AttackNumPrice[2] to 200. CalcMaxLevel is then rerun, as after
    /// experiencelevel.
    /// </summary>
    bool parseAttackGranted( string data )
    {
        if ( meState == eState.kParseLevelUpData )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 3 )
            {
                int level = Int32.Parse( tokens[ 0 ] );
                int attacksGranted = Int32.Parse( tokens[ 1 ] );
                int attacksPrice = Int32.Parse( tokens[ 2 ] );

                CharacterData.CharacterLevelUpDataForToy characterLevelUpData = mCurParams as CharacterData.CharacterLevelUpDataForToy;

                characterLevelUpData.LevelToGrantAttackNum.Add( level, attacksGranted - 1 );
                characterLevelUpData.AttackNumPrice.Add( attacksGranted - 1, attacksPrice );

                characterLevelUpData.CalcMaxLevel();

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// In a level-up block, 'level,value' sets baseHealth on that level's row, creating it if
    /// needed. In a buff block, a single float becomes a kMaxHealth bonus through
    /// AddAttributeBonus. basearmor, basedamage, basespeed, basecrit, baseregen, basecooldown and
    /// baseluck follow the same pattern, each with its own field and attribute.
    /// </summary>
    bool parseBaseHealth( string data )
    {
        if ( meState == eState.kParseLevelUpData )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 2 )
            {
                int level = Int32.Parse( tokens[ 0 ] );
                int health = Int32.Parse( tokens[ 1 ] );

                CharacterData.CharacterLevelUpDataForToy characterLevelUpData = mCurParams as CharacterData.CharacterLevelUpDataForToy;

                if (!characterLevelUpData.LevelToCharacterLevelData.ContainsKey(level))
                {
                    CharacterData.CharacterLevelUpData levelData = new CharacterData.CharacterLevelUpData();
                    characterLevelUpData.LevelToCharacterLevelData[level] = levelData;
                }
                characterLevelUpData.LevelToCharacterLevelData[level].baseHealth = health;
                

                return true;
            }
        }
        else if (meState == eState.kParseBuffData)
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                Buff buffData = mCurParams as Buff;
                buffData.AddAttributeBonus(StatAttribute.eAttributeType.kMaxHealth, Single.Parse( tokens[ 0 ], CultureInfo.InvariantCulture ) );
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Level-up row field baseArmor, or a kArmor bonus in a buff block; level and value are
    /// integers in the level-up form.
    /// </summary>
    bool parseBaseArmor( string data )
    {
        if ( meState == eState.kParseLevelUpData )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 2 )
            {
                int level = Int32.Parse( tokens[ 0 ] );
                int armor = Int32.Parse( tokens[ 1 ] );

                CharacterData.CharacterLevelUpDataForToy characterLevelUpData = mCurParams as CharacterData.CharacterLevelUpDataForToy;
                if (!characterLevelUpData.LevelToCharacterLevelData.ContainsKey(level))
                {
                    CharacterData.CharacterLevelUpData levelData = new CharacterData.CharacterLevelUpData();
                    characterLevelUpData.LevelToCharacterLevelData[level] = levelData;
                }
                characterLevelUpData.LevelToCharacterLevelData[level].baseArmor = armor;

                return true;
            }
        }
        else if (meState == eState.kParseBuffData)
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                Buff buffData = mCurParams as Buff;
                buffData.AddAttributeBonus(StatAttribute.eAttributeType.kArmor, Single.Parse( tokens[ 0 ], CultureInfo.InvariantCulture ) );
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Level-up row field baseDamage, or a kDamage bonus in a buff block, parsed the same way as
    /// basehealth.
    /// </summary>
    bool parseBaseDamage( string data )
    {
        if ( meState == eState.kParseLevelUpData )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 2 )
            {
                int level = Int32.Parse( tokens[ 0 ] );
                int damage = Int32.Parse( tokens[ 1 ] );

                CharacterData.CharacterLevelUpDataForToy characterLevelUpData = mCurParams as CharacterData.CharacterLevelUpDataForToy;
                if (!characterLevelUpData.LevelToCharacterLevelData.ContainsKey(level))
                {
                    CharacterData.CharacterLevelUpData levelData = new CharacterData.CharacterLevelUpData();
                    characterLevelUpData.LevelToCharacterLevelData[level] = levelData;
                }
                characterLevelUpData.LevelToCharacterLevelData[level].baseDamage = damage;

                return true;
            }
        }
        else if (meState == eState.kParseBuffData)
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                Buff buffData = mCurParams as Buff;
                buffData.AddAttributeBonus( StatAttribute.eAttributeType.kDamage, Single.Parse( tokens[ 0 ], CultureInfo.InvariantCulture ) );
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Level-up row field baseSpeed, or a kSpeed bonus in a buff block; the level-up value must be
    /// an integer.
    /// </summary>
    bool parseBaseSpeed( string data )
    {
        if ( meState == eState.kParseLevelUpData )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 2 )
            {
                int level = Int32.Parse( tokens[ 0 ] );
                int speed = Int32.Parse( tokens[ 1 ] );

                CharacterData.CharacterLevelUpDataForToy characterLevelUpData = mCurParams as CharacterData.CharacterLevelUpDataForToy;
                if (!characterLevelUpData.LevelToCharacterLevelData.ContainsKey(level))
                {
                    CharacterData.CharacterLevelUpData levelData = new CharacterData.CharacterLevelUpData();
                    characterLevelUpData.LevelToCharacterLevelData[level] = levelData;
                }
                characterLevelUpData.LevelToCharacterLevelData[level].baseSpeed = speed;

                return true;
            }
        }
        else if (meState == eState.kParseBuffData)
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                Buff buffData = mCurParams as Buff;
                buffData.AddAttributeBonus(StatAttribute.eAttributeType.kSpeed, Single.Parse( tokens[ 0 ], CultureInfo.InvariantCulture ) );
                return true;
            }
        }

        return false;
    }
    
    /// <summary>
    /// Like basehealth, with a third form: in a vanity block a single float is stored in
    /// mAdditionalAttributes under kCriticalPercent.
    /// </summary>
    bool parseBaseCrit( string data )
    {
        if ( meState == eState.kParseLevelUpData )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 2 )
            {
                int level = Int32.Parse( tokens[ 0 ] );
                int crit = Int32.Parse( tokens[ 1 ] );

                CharacterData.CharacterLevelUpDataForToy characterLevelUpData = mCurParams as CharacterData.CharacterLevelUpDataForToy;
                if (!characterLevelUpData.LevelToCharacterLevelData.ContainsKey(level))
                {
                    CharacterData.CharacterLevelUpData levelData = new CharacterData.CharacterLevelUpData();
                    characterLevelUpData.LevelToCharacterLevelData[level] = levelData;
                }
                characterLevelUpData.LevelToCharacterLevelData[level].baseCrit = crit;

                return true;
            }
        }
        else if (meState == eState.kParseBuffData)
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                Buff buffData = mCurParams as Buff;
                buffData.AddAttributeBonus(StatAttribute.eAttributeType.kCriticalPercent, Single.Parse( tokens[ 0 ], CultureInfo.InvariantCulture ) );
                return true;
            }
        }
        else if (meState == eState.kParseVanityInfo)
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                VanityInfo vanityInfo = mCurParams as VanityInfo;
                vanityInfo.mAdditionalAttributes.Add(StatAttribute.eAttributeType.kCriticalPercent, Single.Parse( tokens[ 0 ], CultureInfo.InvariantCulture ) );
                return true;
            }
        }

        return false;
    }
    
    /// <summary>
    /// Level-up row field baseRegen, or a kRegen bonus for buffs and vanity items.
    /// </summary>
    bool parseBaseRegen( string data )
    {
        if ( meState == eState.kParseLevelUpData )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 2 )
            {
                int level = Int32.Parse( tokens[ 0 ] );
                int regen = Int32.Parse( tokens[ 1 ] );

                CharacterData.CharacterLevelUpDataForToy characterLevelUpData = mCurParams as CharacterData.CharacterLevelUpDataForToy;
                if (!characterLevelUpData.LevelToCharacterLevelData.ContainsKey(level))
                {
                    CharacterData.CharacterLevelUpData levelData = new CharacterData.CharacterLevelUpData();
                    characterLevelUpData.LevelToCharacterLevelData[level] = levelData;
                }
                characterLevelUpData.LevelToCharacterLevelData[level].baseRegen = regen;

                return true;
            }
        }
        else if (meState == eState.kParseBuffData)
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                Buff buffData = mCurParams as Buff;
                buffData.AddAttributeBonus(StatAttribute.eAttributeType.kRegen, Single.Parse( tokens[ 0 ], CultureInfo.InvariantCulture ) );
                return true;
            }
        }
        else if (meState == eState.kParseVanityInfo)
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                VanityInfo vanityInfo = mCurParams as VanityInfo;
                vanityInfo.mAdditionalAttributes.Add(StatAttribute.eAttributeType.kRegen, Single.Parse( tokens[ 0 ], CultureInfo.InvariantCulture ) );
                return true;
            }
        }

        return false;
    }
    
    /// <summary>
    /// Level-up row field baseCooldown, or a kCoolDownPercent bonus for buffs and vanity items.
    /// </summary>
    bool parseBaseCooldown( string data )
    {
        if ( meState == eState.kParseLevelUpData )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 2 )
            {
                int level = Int32.Parse( tokens[ 0 ] );
                int cooldown = Int32.Parse( tokens[ 1 ] );

                CharacterData.CharacterLevelUpDataForToy characterLevelUpData = mCurParams as CharacterData.CharacterLevelUpDataForToy;
                if (!characterLevelUpData.LevelToCharacterLevelData.ContainsKey(level))
                {
                    CharacterData.CharacterLevelUpData levelData = new CharacterData.CharacterLevelUpData();
                    characterLevelUpData.LevelToCharacterLevelData[level] = levelData;
                }
                characterLevelUpData.LevelToCharacterLevelData[level].baseCooldown = cooldown;

                return true;
            }
        }
        else if (meState == eState.kParseBuffData)
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                Buff buffData = mCurParams as Buff;
                buffData.AddAttributeBonus(StatAttribute.eAttributeType.kCoolDownPercent, Single.Parse( tokens[ 0 ], CultureInfo.InvariantCulture ) );
                return true;
            }
        }
        else if (meState == eState.kParseVanityInfo)
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                VanityInfo vanityInfo = mCurParams as VanityInfo;
                vanityInfo.mAdditionalAttributes.Add(StatAttribute.eAttributeType.kCoolDownPercent, Single.Parse( tokens[ 0 ], CultureInfo.InvariantCulture ) );
                return true;
            }
        }

        return false;
    }
    
    /// <summary>
    /// Level-up row field baseLuck, or a kLuck bonus for buffs and vanity items.
    /// </summary>
    bool parseBaseLuck( string data )
    {
        if ( meState == eState.kParseLevelUpData )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 2 )
            {
                int level = Int32.Parse( tokens[ 0 ] );
                int luck = Int32.Parse( tokens[ 1 ] );

                CharacterData.CharacterLevelUpDataForToy characterLevelUpData = mCurParams as CharacterData.CharacterLevelUpDataForToy;
                if (!characterLevelUpData.LevelToCharacterLevelData.ContainsKey(level))
                {
                    CharacterData.CharacterLevelUpData levelData = new CharacterData.CharacterLevelUpData();
                    characterLevelUpData.LevelToCharacterLevelData[level] = levelData;
                }
                characterLevelUpData.LevelToCharacterLevelData[level].baseLuck = luck;

                return true;
            }
        }
        else if (meState == eState.kParseBuffData)
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                Buff buffData = mCurParams as Buff;
                buffData.AddAttributeBonus(StatAttribute.eAttributeType.kLuck, Single.Parse( tokens[ 0 ], CultureInfo.InvariantCulture ) );
                return true;
            }
        }
        else if (meState == eState.kParseVanityInfo)
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                VanityInfo vanityInfo = mCurParams as VanityInfo;
                vanityInfo.mAdditionalAttributes.Add(StatAttribute.eAttributeType.kLuck, Single.Parse( tokens[ 0 ], CultureInfo.InvariantCulture ) );
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Buff blocks only: one float added through AddAttributeBonus as a kMaxHealthPercent bonus.
    /// </summary>
    bool parseBaseHealthPercent( string data )
    {
        if ( meState == eState.kParseBuffData )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                Buff buffData = mCurParams as Buff;
                buffData.AddAttributeBonus(StatAttribute.eAttributeType.kMaxHealthPercent, Single.Parse( tokens[ 0 ], CultureInfo.InvariantCulture ) );
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Buff blocks only: one float added through AddAttributeBonus as a kDamagePercent bonus.
    /// </summary>
    bool parseBaseDamagePercent( string data )
    {
        if ( meState == eState.kParseBuffData )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                Buff buffData = mCurParams as Buff;
                buffData.AddAttributeBonus(StatAttribute.eAttributeType.kDamagePercent, Single.Parse( tokens[ 0 ], CultureInfo.InvariantCulture ) );
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Vanity blocks only: stores one attack id string exactly as written.
    /// </summary>
    bool parseAddAttackId( string data )
    {
        if ( meState == eState.kParseVanityInfo )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                VanityInfo vanityInfo = mCurParams as VanityInfo;
                vanityInfo.mAddAttackId = tokens[ 0 ];
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// In a vanity block, type maps through VanityInfo.GetVanityType; in enemy attack and idle
    /// states, through getAttackType and getIdleType; in levels, through getLevelType. In a stat
    /// attribute block it replaces mCurParams itself with StatAttribute.GetAttribute's result,
    /// which parseEnd later unboxes.
    /// </summary>
    bool parseType( string data )
    {
        if ( meState == eState.kParseVanityInfo )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                VanityInfo vanityInfo = mCurParams as VanityInfo;
                vanityInfo.mType = VanityInfo.GetVanityType( tokens[ 0 ] );
                return true;
            }
        }
        else if (meState == eState.kParseAttackState)
        {
            string [] tokens = data.Split(kCommandParamsSeparator);
			if(tokens.Length == 1)
			{
            	EnemyLogicTypes.AttackState attackState = mCurParams as EnemyLogicTypes.AttackState;
            	attackState.meType = EnemyLogicTypes.getAttackType(tokens[0]);
                return true;
			}
        }
        else if (meState == eState.kParseIdleState)
        {
            string [] tokens = data.Split(kCommandParamsSeparator);
			if(tokens.Length == 1)
			{
            	EnemyLogicTypes.IdleState idleState = mCurParams as EnemyLogicTypes.IdleState;
            	idleState.meType = EnemyLogicTypes.getIdleType(tokens[0]);
                return true;
			}
        }
        else if (meState == eState.kParseStatAttribute)
        {
        	string [] tokens = data.Split(kCommandParamsSeparator);
        	if (tokens.Length == 1)
        	{
        		mCurParams = StatAttribute.GetAttribute(tokens[0]);
        		return true;
        	}
        }
        else if (meState == eState.kParseLevel)
        {
        	string [] tokens = data.Split(kCommandParamsSeparator);
        	
			if(tokens.Length == 1)
			{
            	LevelData levelData = mCurParams as LevelData;
            	levelData.mType = LevelData.getLevelType(tokens[0]);
                return true;
			}
        }

        return false;
    }

    /// <summary>
    /// Vanity: every token becomes an asset path in a new list, replacing any earlier list. Pet:
    /// exactly one asset path string.
    /// </summary>
    bool parseAssets( string data )
    {
        if ( meState == eState.kParseVanityInfo )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length != 0 )
            {
                VanityInfo vanityInfo = mCurParams as VanityInfo;
                vanityInfo.mAssetPaths = new List<string>();
                foreach ( string token in tokens )
                {
                    vanityInfo.mAssetPaths.Add( token );
                }
                return true;
            }
        }
        else if (meState == eState.kParsePetData)
        {
        	string [] tokens = data.Split(kCommandParamsSeparator);
            if (tokens.Length == 1)
            {
            	PetData petData = mCurParams as PetData;
            	petData.mAssetPath = tokens[0];
            	return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Replaces the vanity item's joint list with one entry per token, in file order.
    /// </summary>
    bool parseAttachJoints( string data )
    {
        if ( meState == eState.kParseVanityInfo )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length != 0 )
            {
                VanityInfo vanityInfo = mCurParams as VanityInfo;
                vanityInfo.mAttachJoints = new List<string>();
                foreach ( string token in tokens )
                {
                    vanityInfo.mAttachJoints.Add( token );
                }
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Vanity stores the whole argument and pets store tokens[0]; with the single-token check both
    /// are the same text.
    /// </summary>
    bool parseClosetAssets(string data)
    {
        if ( meState == eState.kParseVanityInfo )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                VanityInfo vanityInfo = mCurParams as VanityInfo;
                vanityInfo.mClosetAssetPath = data;
                return true;
            }
        }
        else if (meState == eState.kParsePetData)
        {
        	string [] tokens = data.Split(kCommandParamsSeparator);
            if (tokens.Length == 1)
            {
            	PetData petData = mCurParams as PetData;
            	petData.mClosetAssetPath = tokens[0];
            	return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Vanity: one float. Pet: a new list with one float per token, replacing any earlier list, so
    /// 'closetscale 1, 1.2, 1.5' gives three entries.
    /// </summary>
    bool parseClosetScale( string data )
    {
        if ( meState == eState.kParseVanityInfo )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                VanityInfo vanityInfo = mCurParams as VanityInfo;
                vanityInfo.mClosetScale = System.Single.Parse( tokens[ 0 ], CultureInfo.InvariantCulture );
                return true;
            }
        }
        else if (meState == eState.kParsePetData)
        {
        	string [] tokens = data.Split(kCommandParamsSeparator);
			
			if(tokens.Length >= 1)
			{
            	PetData petData = mCurParams as PetData;
            	petData.mClosetScale = new List<float>();
            	for (int i = 0; i < tokens.Length; ++i)
            	{
            		petData.mClosetScale.Add(float.Parse(tokens[i], CultureInfo.InvariantCulture));
            	}
                return true;
			}
        }

        return false;
    }

    /// <summary>
    /// Vanity: exactly three floats as a Vector3. Pet: any number of floats, each becoming an entry
    /// of a new y-offset list.
    /// </summary>
    bool parseClosetOffset( string data )
    {
        if ( meState == eState.kParseVanityInfo )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 3 )
            {
                VanityInfo vanityInfo = mCurParams as VanityInfo;
                vanityInfo.mClosetOffset = new Vector3( System.Single.Parse( tokens[ 0 ], CultureInfo.InvariantCulture ), System.Single.Parse( tokens[ 1 ], CultureInfo.InvariantCulture ), System.Single.Parse( tokens[ 2 ], CultureInfo.InvariantCulture ) );
                return true;
            }
        }
        else if (meState == eState.kParsePetData)
        {
        	string [] tokens = data.Split(kCommandParamsSeparator);
			
			if(tokens.Length >= 1)
			{
            	PetData petData = mCurParams as PetData;
            	petData.mClosetYOffset = new List<float>();
            	for (int i = 0; i < tokens.Length; ++i)
            	{
            		petData.mClosetYOffset.Add(float.Parse(tokens[i], CultureInfo.InvariantCulture));
            	}
                return true;
			}
        }

        return false;
    }

    /// <summary>
    /// Three floats as a Vector3 for vanity items, pets or characters; any other count returns
    /// false in each case.
    /// </summary>
    bool parseClosetRotation( string data )
    {
        if ( meState == eState.kParseVanityInfo )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 3 )
            {
                VanityInfo vanityInfo = mCurParams as VanityInfo;
                vanityInfo.mClosetRotation = new Vector3( System.Single.Parse( tokens[ 0 ], CultureInfo.InvariantCulture ), System.Single.Parse( tokens[ 1 ], CultureInfo.InvariantCulture ), System.Single.Parse( tokens[ 2 ], CultureInfo.InvariantCulture ) );
                return true;
            }
        }
        else if (meState == eState.kParsePetData)
        {
        	string [] tokens = data.Split(kCommandParamsSeparator);
            if (tokens.Length == 3)
            {
        		PetData petData = mCurParams as PetData;
                petData.mClosetRotation = new Vector3( Single.Parse( tokens[ 0 ], CultureInfo.InvariantCulture ), Single.Parse( tokens[ 1 ], CultureInfo.InvariantCulture ), Single.Parse( tokens[ 2 ], CultureInfo.InvariantCulture ) );
                return true;
            }
        }
        else if (meState == eState.kParseCharacterData)
        {
        	string [] tokens = data.Split(kCommandParamsSeparator);
            if (tokens.Length == 3)
            {
                CharacterData characterData = mCurParams as CharacterData;
                characterData.mClosetRotation = new Vector3( System.Single.Parse( tokens[ 0 ], CultureInfo.InvariantCulture ), System.Single.Parse( tokens[ 1 ], CultureInfo.InvariantCulture ), System.Single.Parse( tokens[ 2 ], CultureInfo.InvariantCulture ) );
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Vanity blocks only: one invariant-culture float for the reward scale.
    /// </summary>
    bool parseRewardScale( string data )
    {
        if ( meState == eState.kParseVanityInfo )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                VanityInfo vanityInfo = mCurParams as VanityInfo;
                vanityInfo.mRewardScale = System.Single.Parse( tokens[ 0 ], CultureInfo.InvariantCulture );
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Vanity blocks only: three invariant-culture floats for the reward offset vector.
    /// </summary>
    bool parseRewardOffset( string data )
    {
        if ( meState == eState.kParseVanityInfo )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 3 )
            {
                VanityInfo vanityInfo = mCurParams as VanityInfo;
                vanityInfo.mRewardOffset = new Vector3( System.Single.Parse( tokens[ 0 ], CultureInfo.InvariantCulture ), System.Single.Parse( tokens[ 1 ], CultureInfo.InvariantCulture ), System.Single.Parse( tokens[ 2 ], CultureInfo.InvariantCulture ) );
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Vanity blocks only: three invariant-culture floats for the reward rotation, stored as a
    /// Vector3 of angles.
    /// </summary>
    bool parseRewardRotation( string data )
    {
        if ( meState == eState.kParseVanityInfo )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 3 )
            {
                VanityInfo vanityInfo = mCurParams as VanityInfo;
                vanityInfo.mRewardRotation = new Vector3( System.Single.Parse( tokens[ 0 ], CultureInfo.InvariantCulture ), System.Single.Parse( tokens[ 1 ], CultureInfo.InvariantCulture ), System.Single.Parse( tokens[ 2 ], CultureInfo.InvariantCulture ) );
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Vanity blocks only: one float stored in mAdditionalAttributes under kMaxHealth.
    /// </summary>
    bool parseHealth( string data )
    {
        if ( meState == eState.kParseVanityInfo )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                VanityInfo vanityInfo = mCurParams as VanityInfo;
                vanityInfo.mAdditionalAttributes.Add(StatAttribute.eAttributeType.kMaxHealth, float.Parse(tokens[0], CultureInfo.InvariantCulture));
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Vanity blocks only: one float stored in mAdditionalAttributes under kArmor.
    /// </summary>
    bool parseArmor( string data )
    {
        if ( meState == eState.kParseVanityInfo )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                VanityInfo vanityInfo = mCurParams as VanityInfo;
                vanityInfo.mAdditionalAttributes.Add(StatAttribute.eAttributeType.kArmor, float.Parse(tokens[0], CultureInfo.InvariantCulture));
                return true;
            }
        }

        return false;
    }
    
    /// <summary>
    /// 'lootdrops id,type,count,weight' appends one loot entry with an integer count and a float
    /// weight. The type word is compared exactly with gold, gem, health and vanity; another word
    /// still adds the entry, with lootType left as a new LootDropData has it.
    /// </summary>
    bool parseLootDrops(string data)
    {
    	if ( meState == eState.kParseSlotMachine )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 4 )
            {
                SlotMachine slot = mCurParams as SlotMachine;
                SlotMachine.LootDropData lootDrop = new SlotMachine.LootDropData();
                lootDrop.lootID = tokens[0];
                
                lootDrop.count = int.Parse(tokens[2]);
                lootDrop.weight = float.Parse(tokens[3], CultureInfo.InvariantCulture);
                
                string type = tokens[1];
				if(type == "gold")
				{
					lootDrop.lootType = SlotMachine.LootDropData.eLootType.Gold;
				}
				else if(type == "gem")
				{
					lootDrop.lootType = SlotMachine.LootDropData.eLootType.Gem;
				}
				else if(type == "health")
				{
					lootDrop.lootType = SlotMachine.LootDropData.eLootType.Health;
				}
				else if(type == "vanity")
				{
					lootDrop.lootType = SlotMachine.LootDropData.eLootType.Vanity;
				}
				
				slot.mLootDrops.Add(lootDrop);
                return true;
            }
        }
        return false;
    }
    
    /// <summary>
    /// Pairs of 'consumable id,count': 'defaultconsumables a,2,b,5' makes two
    /// DebugData.AddDefaultConsumable calls. The tokens must come in pairs.
    /// </summary>
    bool parseDefaultConsumables(string data)
    {
        if ( meState == eState.kParseDebugData )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length >= 1 )
            {
                DebugData debugData = mCurParams as DebugData;

                for ( int i = 0; i < tokens.Length; i += 2 )
                {
                    Consumable.eType type = Consumable.GetTypeFromID( tokens[ i ] );
                    int count = int.Parse( tokens[ i + 1 ] );
                    DebugData.AddDefaultConsumable( type, count );
                }

                return true;
            }
        }

        return false;
    }
    
    /// <summary>
    /// 'gem id,count': the id is converted by Pickup.GetTypeByGemID and the count parsed as an
    /// integer before calling DebugData.AddDefaultGems.
    /// </summary>
    bool parseDefaultGems(string data)
    {
        if ( meState == eState.kParseDebugData )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 2 )
            {
                DebugData debugData = mCurParams as DebugData;
                Pickup.eType type = Pickup.GetTypeByGemID( tokens[ 0 ] );
                DebugData.AddDefaultGems( type, int.Parse( tokens[ 1 ] ) );
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// One integer passed straight to DebugData.SetLevelProgress.
    /// </summary>
    bool parseDefaultLevelProgress(string data)
    {
        if ( meState == eState.kParseDebugData )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                DebugData.SetLevelProgress(int.Parse(tokens[0]));
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// At kParseNone it opens a cool-off timer block. Inside an enemy attack state it attaches a
    /// timer by name from sCoolOffTimerMap; a name not yet registered by an earlier timer block's
    /// end returns false and leaves the state without a timer.
    /// </summary>
    bool parseCoolOffTimer(string data)
    {
        if ( meState == eState.kParseNone )
        {
            EnemyLogicTypes.CoolOffTimer coolOffTimer = new EnemyLogicTypes.CoolOffTimer();
            mCurParams = coolOffTimer;
            meState = eState.kParseCoolOffTimer;
            return true;
        }
        else if (meState == eState.kParseAttackState)
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                string name = tokens[ 0 ];
                EnemyLogicTypes.CoolOffTimer coolOffTimer;

                if ( EnemyLogicTypes.sCoolOffTimerMap.TryGetValue( name, out coolOffTimer ) )
                {
                    EnemyLogicTypes.AttackState attackState = mCurParams as EnemyLogicTypes.AttackState;
                    attackState.mCoolOffTimer = coolOffTimer;
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Starts an enemy logic block marked as needing resolution. Lines inside refer to states and
    /// behaviors by name, so those must have been closed earlier in this file or in a file parsed
    /// before; the maps live on EnemyLogicTypes and are not cleared by clear.
    /// </summary>
    bool parseLogicInfo(string data)
    {
        if ( meState == eState.kParseNone )
        {
            EnemyLogicTypes.LogicInfo logicInfo = new EnemyLogicTypes.LogicInfo();
            logicInfo.mbNeedsToBeResolved = true;
            mCurParams = logicInfo;
            meState = eState.kParseLogicInfo;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Sets slot 0 of the flee behavior's idle state slots to a registered idle state found by
    /// name; healthdropfleestate fills slot 1. Exactly one token is required, so the loop runs
    /// once, and an unknown name returns false leaving the slot unchanged.
    /// </summary>
    bool parseProximitFleeState(string data)
    {
        if ( meState == eState.kParseFleeBehavior )
        {
            EnemyLogicTypes.FleeBehavior fleeBehavior = mCurParams as EnemyLogicTypes.FleeBehavior;
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                for ( int i = 0; i < tokens.Length; ++i )
                {
                    EnemyLogicTypes.IdleState idleState;
                    if ( EnemyLogicTypes.sIdleStates.TryGetValue( tokens[ 0 ], out idleState ) )
                    {
                        fleeBehavior.mIdleStates[ 0 ] = idleState;
                    }
                    else
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Same as proximityfleestate, but the idle state found by name goes into slot 1.
    /// </summary>
    bool parseHealthDropFleeState(string data)
    {
        if ( meState == eState.kParseFleeBehavior )
        {
            EnemyLogicTypes.FleeBehavior fleeBehavior = mCurParams as EnemyLogicTypes.FleeBehavior;
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                for ( int i = 0; i < tokens.Length; ++i )
                {
                    EnemyLogicTypes.IdleState idleState;
                    if ( EnemyLogicTypes.sIdleStates.TryGetValue( tokens[ 0 ], out idleState ) )
                    {
                        fleeBehavior.mIdleStates[ 1 ] = idleState;
                    }
                    else
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// At kParseNone it opens an idle state. Inside intro, idle, attack and follow behavior blocks
    /// it instead appends registered idle states by name, in the listed order. Lookup stops at the
    /// first unknown name and returns false, but states before it are already appended: 'idlestate
    /// a,b,x' with x unknown leaves a and b in the list.
    /// </summary>
    bool parseIdleState(string data)
    {
        if ( meState == eState.kParseNone )
        {
            EnemyLogicTypes.IdleState idleState = new EnemyLogicTypes.IdleState();
            idleState.mbNeedsToBeResolved = true;
            mCurParams = idleState;
            meState = eState.kParseIdleState;
            return true;
        }
        else if (meState == eState.kParseIntroBehavior)
        {
            EnemyLogicTypes.IntroBehavior introBehavior = mCurParams as EnemyLogicTypes.IntroBehavior;
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length > 0 )
            {
                for ( int i = 0; i < tokens.Length; ++i )
                {
                    EnemyLogicTypes.IdleState idleState;
                    if ( EnemyLogicTypes.sIdleStates.TryGetValue( tokens[i], out idleState ) )
                    {
                        introBehavior.mIdleStates.Add( idleState );
                    }
                    else
                    {
                        return false;
                    }
                }
                return true;
            }
        }
        else if (meState == eState.kParseIdleBehavior)
        {
            EnemyLogicTypes.IdleBehavior idleBehavior = mCurParams as EnemyLogicTypes.IdleBehavior;
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length > 0 )
            {
                for ( int i = 0; i < tokens.Length; ++i )
                {
                    EnemyLogicTypes.IdleState idleState;
                    if ( EnemyLogicTypes.sIdleStates.TryGetValue( tokens[i], out idleState ) )
                    {
                        idleBehavior.mIdleStates.Add( idleState );
                    }
                    else
                    {
                        return false;
                    }
                }
                return true;
            }
        }
        else if (meState == eState.kParseAttackBehavior)
        {
            EnemyLogicTypes.AttackBehavior attackBehavior = mCurParams as EnemyLogicTypes.AttackBehavior;
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length > 0 )
            {
                for ( int i = 0; i < tokens.Length; ++i )
                {
                    EnemyLogicTypes.IdleState idleState;
                    if ( EnemyLogicTypes.sIdleStates.TryGetValue( tokens[i], out idleState ) )
                    {
                        attackBehavior.mIdleStates.Add( idleState );
                    }
                    else
                    {
                        return false;
                    }
                }
                return true;
            }
        }
        else if (meState == eState.kParseFollowBehavior)
        {
            EnemyLogicTypes.FollowBehavior followBehavior = mCurParams as EnemyLogicTypes.FollowBehavior;
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length > 0 )
            {
                for ( int i = 0; i < tokens.Length; ++i )
                {
                    EnemyLogicTypes.IdleState idleState;
                    if ( EnemyLogicTypes.sIdleStates.TryGetValue( tokens[i], out idleState ) )
                    {
                        followBehavior.mIdleStates.Add( idleState );
                    }
                    else
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// At kParseNone it opens an enemy attack state. Inside an attack behavior it appends
    /// registered attack states by name, stopping with false at the first unknown name after
    /// keeping the earlier ones.
    /// </summary>
    bool parseAttackState(string data)
    {
        if ( meState == eState.kParseNone )
        {
            meState = eState.kParseAttackState;
            EnemyLogicTypes.AttackState attackState = new EnemyLogicTypes.AttackState();
            attackState.mbNeedsToBeResolved = true;
            mCurParams = attackState;
            return true;
        }
        else if (meState == eState.kParseAttackBehavior)
        {
            EnemyLogicTypes.AttackBehavior attackBehavior = mCurParams as EnemyLogicTypes.AttackBehavior;
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length >= 1 )
            {
                foreach (string s in tokens)
                {
                    EnemyLogicTypes.AttackState attackState;
                    if ( EnemyLogicTypes.sAttackStates.TryGetValue( s, out attackState ) )
                    {
                        attackBehavior.mAttackStates.Add( attackState );
                    }
                    else
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Inside a logic info block, 'introbehavior name[,key]' looks up a closed intro behavior and
    /// stores it under key, or under defaultBehavior when no key is given; a later line with the
    /// same key replaces the earlier one. With three or more tokens the key is not read and
    /// defaultBehavior is used.
    /// </summary>
    bool parseIntroBehavior(string data)
    {
        if ( meState == eState.kParseNone )
        {
            EnemyLogicTypes.IntroBehavior introBehavior = new EnemyLogicTypes.IntroBehavior();
            mCurParams = introBehavior;
            meState = eState.kParseIntroBehavior;
            return true;
        }
        else if (meState == eState.kParseLogicInfo)
        {
            EnemyLogicTypes.LogicInfo logicInfo = mCurParams as EnemyLogicTypes.LogicInfo;
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length >= 1 )
            {
                if (EnemyLogicTypes.sIntroBehaviors.ContainsKey(tokens[0]))
                {
                    string behavior = "defaultBehavior";
                    if (tokens.Length == 2)
                    {
                        behavior = tokens[1];
                    }
                    EnemyLogicTypes.IntroBehavior introBehavior = EnemyLogicTypes.sIntroBehaviors[tokens[0]];
                    logicInfo.mIntroBehaviors[behavior] = introBehavior;
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Same two roles as introbehavior: open a follow behavior, or inside a logic info attach a
    /// registered one under a key, defaultBehavior when none is given.
    /// </summary>
    bool parseFollowBehavior(string data)
    {
        if ( meState == eState.kParseNone )
        {
            EnemyLogicTypes.FollowBehavior followBehavior = new EnemyLogicTypes.FollowBehavior();
            mCurParams = followBehavior;
            meState = eState.kParseFollowBehavior;
            return true;
        }
        else if (meState == eState.kParseLogicInfo)
        {
            EnemyLogicTypes.LogicInfo logicInfo = mCurParams as EnemyLogicTypes.LogicInfo;
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length >= 1 )
            {
                if (EnemyLogicTypes.sFollowBehaviors.ContainsKey(tokens[0]))
                {
                    string behavior = "defaultBehavior";
                    if (tokens.Length == 2)
                    {
                        behavior = tokens[1];
                    }
                    EnemyLogicTypes.FollowBehavior followBehavior = EnemyLogicTypes.sFollowBehaviors[tokens[0]];
                    logicInfo.mFollowBehaviors[behavior] = followBehavior;
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Same two roles as introbehavior, for flee behaviors and the logic info's mFleeBehaviors map.
    /// </summary>
    bool parseFleeBehavior(string data)
    {
        if ( meState == eState.kParseNone )
        {
            EnemyLogicTypes.FleeBehavior fleeBehavior = new EnemyLogicTypes.FleeBehavior();
            mCurParams = fleeBehavior;
            meState = eState.kParseFleeBehavior;
            return true;
        }
        else if (meState == eState.kParseLogicInfo)
        {
            EnemyLogicTypes.LogicInfo logicInfo = mCurParams as EnemyLogicTypes.LogicInfo;
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length >= 1 )
            {
                if (EnemyLogicTypes.sFleeBehaviors.ContainsKey(tokens[0]))
                {
                    string behavior = "defaultBehavior";
                    if (tokens.Length == 2)
                    {
                        behavior = tokens[1];
                    }
                    EnemyLogicTypes.FleeBehavior fleeBehavior = EnemyLogicTypes.sFleeBehaviors[tokens[0]];
                    logicInfo.mFleeBehaviors[behavior] = fleeBehavior;
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// One float death timer for a logic info or an attack info; each block keeps its own field.
    /// </summary>
    bool parseDeathTimer(string data)
    {
        if (meState == eState.kParseLogicInfo)
        {
            EnemyLogicTypes.LogicInfo logicInfo = mCurParams as EnemyLogicTypes.LogicInfo;
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                logicInfo.mfDeathTimer = float.Parse(tokens[0], CultureInfo.InvariantCulture);
                return true;
            }
        }
        else if (meState == eState.kParseAttackInfo)
        {
            AttackInfo attackInfo = mCurParams as AttackInfo;
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                attackInfo.mDeathTimer = float.Parse(tokens[0], CultureInfo.InvariantCulture);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Same two roles as introbehavior, for idle behaviors and the logic info's mIdleBehaviors map.
    /// </summary>
    bool parseIdleBehavior(string data)
    {
        if ( meState == eState.kParseNone )
        {
            EnemyLogicTypes.IdleBehavior idleBehavior = new EnemyLogicTypes.IdleBehavior();
            mCurParams = idleBehavior;
            meState = eState.kParseIdleBehavior;
            return true;
        }
        else if (meState == eState.kParseLogicInfo)
        {
            EnemyLogicTypes.LogicInfo logicInfo = mCurParams as EnemyLogicTypes.LogicInfo;
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length >= 1 )
            {
                if (EnemyLogicTypes.sIdleBehaviors.ContainsKey(tokens[0]))
                {
                    string behavior = "defaultBehavior";
                    if (tokens.Length == 2)
                    {
                        behavior = tokens[1];
                    }
                    EnemyLogicTypes.IdleBehavior idleBehavior = EnemyLogicTypes.sIdleBehaviors[tokens[0]];
                    logicInfo.mIdleBehaviors[behavior] = idleBehavior;
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Same two roles as introbehavior, for attack behaviors and the logic info's mAttackBehaviors
    /// map.
    /// </summary>
    bool parseAttackBehavior(string data)
    {
        if ( meState == eState.kParseNone )
        {
            EnemyLogicTypes.AttackBehavior attackBehavior = new EnemyLogicTypes.AttackBehavior();
            mCurParams = attackBehavior;
            meState = eState.kParseAttackBehavior;
            return true;
        }
        else if (meState == eState.kParseLogicInfo)
        {
            EnemyLogicTypes.LogicInfo logicInfo = mCurParams as EnemyLogicTypes.LogicInfo;
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length >= 1 )
            {
                if (EnemyLogicTypes.sAttackBehaviors.ContainsKey(tokens[0]))
                {
                    string behavior = "defaultBehavior";
                    if (tokens.Length == 2)
                    {
                        behavior = tokens[1];
                    }
                    EnemyLogicTypes.AttackBehavior attackBehavior = EnemyLogicTypes.sAttackBehaviors[tokens[0]];
                    logicInfo.mAttackBehaviors[behavior] = attackBehavior;
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Three multipliers in the order easy, normal, hard for an attack or idle state:
    /// 'gamedifficultymodifier 0.5, 1, 1.5' sets easy 0.5, normal 1 and hard 1.5.
    /// </summary>
    bool parseGameDifficultyModifier(string data)
    {
        if ( meState == eState.kParseAttackState )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 3 )
            {
                EnemyLogicTypes.AttackState attackState = mCurParams as EnemyLogicTypes.AttackState;
                attackState.mfEasyModeMultiplier = Single.Parse( tokens[ 0 ], CultureInfo.InvariantCulture );
                attackState.mfNormalModeMultiplier = Single.Parse( tokens[ 1 ], CultureInfo.InvariantCulture );
                attackState.mfHardModeMultiplier = Single.Parse( tokens[ 2 ], CultureInfo.InvariantCulture );

                return true;
            }
        }
        else if (meState == eState.kParseIdleState)
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 3 )
            {
                EnemyLogicTypes.IdleState idleState = mCurParams as EnemyLogicTypes.IdleState;
                idleState.mfEasyModeMultiplier = Single.Parse( tokens[ 0 ], CultureInfo.InvariantCulture );
                idleState.mfNormalModeMultiplier = Single.Parse( tokens[ 1 ], CultureInfo.InvariantCulture );
                idleState.mfHardModeMultiplier = Single.Parse( tokens[ 2 ], CultureInfo.InvariantCulture );

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// One float timeout for an enemy attack or idle state.
    /// </summary>
    bool parseTimeout(string data)
    {
        if ( meState == eState.kParseAttackState )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                EnemyLogicTypes.AttackState attackState = mCurParams as EnemyLogicTypes.AttackState;
                attackState.mfTimeOut = Single.Parse( tokens[ 0 ], CultureInfo.InvariantCulture );

                return true;
            }
        }
        else if (meState == eState.kParseIdleState)
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                EnemyLogicTypes.IdleState idleState = mCurParams as EnemyLogicTypes.IdleState;
                idleState.mfTimeOut = Single.Parse( tokens[ 0 ], CultureInfo.InvariantCulture );

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Two floats stored as a two-element array for an attack or idle state; 'timeoutrange 2, 4'
    /// gives { 2, 4 }.
    /// </summary>
    bool parseTimeoutRange(string data)
    {
        if ( meState == eState.kParseAttackState )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 2 )
            {
                EnemyLogicTypes.AttackState attackState = mCurParams as EnemyLogicTypes.AttackState;
                attackState.mfTimeOutRange = new float[] { Single.Parse( tokens[ 0 ], CultureInfo.InvariantCulture ), Single.Parse( tokens[ 1 ], CultureInfo.InvariantCulture ) };

                return true;
            }
        }
        else if (meState == eState.kParseIdleState)
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 2 )
            {
                EnemyLogicTypes.IdleState idleState = mCurParams as EnemyLogicTypes.IdleState;
                idleState.mfTimeOutRange = new float[] { Single.Parse( tokens[ 0 ], CultureInfo.InvariantCulture ), Single.Parse( tokens[ 1 ], CultureInfo.InvariantCulture ) };

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Idle behavior: 'on,event' sets the start event and any other first word sets the stop event.
    /// Idle state: 'event' or 'event,addtotriggeredqueue' sets the wave end event. Clip info:
    /// 'local|global|custom,name,frame' adds a clip event.
    /// </summary>
    bool parseEvent(string data)
    {
        if ( meState == eState.kParseIdleBehavior )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 2 )
            {
                EnemyLogicTypes.IdleBehavior idleState = mCurParams as EnemyLogicTypes.IdleBehavior;

                bool startOnly = tokens[0] == "on" ? true : false;
                string eventToSend = tokens[1];
                if (startOnly)
                {
                    idleState.mStartEvent = eventToSend;
                }
                else
                {
                    idleState.mStopEvent = eventToSend;
                }

                return true;
            }
        }
        else if (meState == eState.kParseIdleState)
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                EnemyLogicTypes.IdleState idleState = mCurParams as EnemyLogicTypes.IdleState;
                idleState.mWaveEndEvent = tokens[0];
                return true;
            }
            else if ( tokens.Length == 2 )
            {
                EnemyLogicTypes.IdleState idleState = mCurParams as EnemyLogicTypes.IdleState;
                idleState.mWaveEndEvent = tokens[0];
                // Only the exact lowercase word addtotriggeredqueue is accepted as the second
                // token; any other word still sets mWaveEndEvent above, then reaches the final
                // return false.
                if (tokens[1] == "addtotriggeredqueue")
                {
                	idleState.mWaveEndEventAddToTriggeredQueue = true;
                	return true;
                }
            }
        }
        else if (meState == eState.kParseClipInfo)
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 3 )
            {
                AnimationClipInfoTypes.AnimationClipInfo clipInfo = mCurParams as AnimationClipInfoTypes.AnimationClipInfo;
                AnimationClipInfoTypes.ClipEvent clipEvent = new AnimationClipInfoTypes.ClipEvent();

                // The event kind comes from the first token; another word leaves mEventType as a
                // new ClipEvent has it, while the name and frame are still set and the event is
                // added.
                if (tokens[0] == "local")
                {
                    clipEvent.mEventType = "triggerLocalEvent";
                }
                else if (tokens[0] == "global")
                {
                    clipEvent.mEventType = "triggerGlobalEvent";
                }
                else if (tokens[0] == "custom")
                {
                    clipEvent.mEventType = "customTrigger";
                }
                clipEvent.mStringParam = tokens[1];

                clipEvent.mfFrame = (float)Single.Parse( tokens[ 2 ], CultureInfo.InvariantCulture );

                clipInfo.mEvents.Add(clipEvent);

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Idle states only: a Boolean.Parse flag stored as mbHoldAnimState.
    /// </summary>
    bool parseHoldAnimationState(string data)
    {
        if ( meState == eState.kParseIdleState )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                EnemyLogicTypes.IdleState idleState = mCurParams as EnemyLogicTypes.IdleState;
                idleState.mbHoldAnimState = System.Boolean.Parse( tokens[ 0 ] );
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Idle states only: the timer name is trimmed before it is stored.
    /// </summary>
    bool parseTimerName(string data)
    {
        if ( meState == eState.kParseIdleState )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                EnemyLogicTypes.IdleState idleState = mCurParams as EnemyLogicTypes.IdleState;
                idleState.mTimerName = tokens[0].Trim();
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// 'spawn state,time,child,event' appends a spawn entry: the state name is hashed as written,
    /// without the 'Base Layer.' prefix endanimationstate adds, the time is a float, and the child
    /// name and wave end event are kept as text.
    /// </summary>
    bool parseSpawn(string data)
    {
        if ( meState == eState.kParseIdleState )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 4 )
            {
                EnemyLogicTypes.IdleState idleState = mCurParams as EnemyLogicTypes.IdleState;

                EnemyLogicTypes.SpawnInfo spawnInfo = new EnemyLogicTypes.SpawnInfo();
                spawnInfo.miAnimationState = Animator.StringToHash( tokens[0] );
                spawnInfo.miSpawnTime = float.Parse( tokens[1], CultureInfo.InvariantCulture );
                spawnInfo.mSpawnFromChildName = tokens[2];
                spawnInfo.mWaveEndEvent = tokens[3];

                idleState.mSpawnInfos.Add(spawnInfo);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Name and time for an idle or attack state's sent event; the tag is set only when exactly
    /// three tokens are given.
    /// </summary>
    bool parseSendEvent(string data)
    {
        if ( meState == eState.kParseIdleState )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length >= 2 )
            {
                EnemyLogicTypes.IdleState idleState = mCurParams as EnemyLogicTypes.IdleState;

                idleState.mSendEventName = tokens[0];
                idleState.mfSendEventTime = float.Parse( tokens[1], CultureInfo.InvariantCulture );
                if (tokens.Length == 3)
                {
                	idleState.mSendEventTag = tokens[2];
                }

                return true;
            }
        }
        else if (meState == eState.kParseAttackState)
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length >= 2 )
            {
                EnemyLogicTypes.AttackState idleState = mCurParams as EnemyLogicTypes.AttackState;

                idleState.mSendEventName = tokens[0];
                idleState.mfSendEventTime = float.Parse( tokens[1], CultureInfo.InvariantCulture );
                if (tokens.Length == 3)
                {
                	idleState.mSendEventTag = tokens[2];
                }

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Idle behaviors only: one integer loop count.
    /// </summary>
    bool parseLoopCount(string data)
    {
        if ( meState == eState.kParseIdleBehavior )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                EnemyLogicTypes.IdleBehavior idleState = mCurParams as EnemyLogicTypes.IdleBehavior;
                idleState.miLoopCount = int.Parse(tokens[ 0 ]);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Like contagionlayers, but each name goes through getProjectileLayer and sets bit (layer %
    /// 32) of the logic info's mEnemyTypes mask, ORed with any earlier lines.
    /// </summary>
    bool parseDamageFrom(string data)
    {
        if ( meState == eState.kParseLogicInfo )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);
            if (tokens.Length > 0)
            {
                EnemyLogicTypes.LogicInfo attackData = mCurParams as EnemyLogicTypes.LogicInfo;

                for (int i = 0; i < tokens.Length; ++i)
                {
                    attackData.mEnemyTypes |= ( 1 << ( EnemyLogicTypes.getProjectileLayer(tokens[ i ]) % 32 ) );
                }

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// One float maximum distance for an idle state or a flee behavior.
    /// </summary>
    bool parseMaxDistance(string data)
    {
        if ( meState == eState.kParseIdleState )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                EnemyLogicTypes.IdleState idleState = mCurParams as EnemyLogicTypes.IdleState;
                idleState.mfMaxDistance = float.Parse(tokens[ 0 ], CultureInfo.InvariantCulture);
                return true;
            }
        }
        else if (meState == eState.kParseFleeBehavior)
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                EnemyLogicTypes.FleeBehavior fleeBehavior = mCurParams as EnemyLogicTypes.FleeBehavior;
                fleeBehavior.mfMaxDistance = float.Parse(tokens[ 0 ], CultureInfo.InvariantCulture);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// One float minimum distance for an idle state or a flee behavior.
    /// </summary>
    bool parseMinDistance(string data)
    {
        if ( meState == eState.kParseIdleState )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                EnemyLogicTypes.IdleState idleState = mCurParams as EnemyLogicTypes.IdleState;
                idleState.mfMinDistance = float.Parse(tokens[ 0 ], CultureInfo.InvariantCulture);
                return true;
            }
        }
        else if (meState == eState.kParseFleeBehavior)
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                EnemyLogicTypes.FleeBehavior fleeBehavior = mCurParams as EnemyLogicTypes.FleeBehavior;
                fleeBehavior.mfMinDistance = float.Parse(tokens[ 0 ], CultureInfo.InvariantCulture);
                return true;
            }
        }

        return false;
    }
    
    /// <summary>
    /// Flee behaviors only: one float stored as the health drop percent.
    /// </summary>
    bool parseHealthDropPercent(string data)
    {
        if ( meState == eState.kParseFleeBehavior )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                EnemyLogicTypes.FleeBehavior fleeBehavior = mCurParams as EnemyLogicTypes.FleeBehavior;
                fleeBehavior.mfHealthDropPercent = float.Parse(tokens[ 0 ], CultureInfo.InvariantCulture);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Idle states only: one float stored as the distance at which to stop.
    /// </summary>
    bool parseStopDistance(string data)
    {
        if ( meState == eState.kParseIdleState )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                EnemyLogicTypes.IdleState idleState = mCurParams as EnemyLogicTypes.IdleState;
                idleState.mfDistanceToStop = float.Parse( tokens[ 0 ], CultureInfo.InvariantCulture );
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// 'setparam name,value,condition' appends a StateMessage to the idle state with an integer
    /// value and a condition converted by getMessageConditional.
    /// </summary>
    bool parseSetParam(string data)
    {
        if ( meState == eState.kParseIdleState )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 3 )
            {
                EnemyLogicTypes.IdleState idleState = mCurParams as EnemyLogicTypes.IdleState;
                EnemyLogicTypes.StateMessage message = new EnemyLogicTypes.StateMessage();

                message.mName = tokens[0];
                message.mValue = int.Parse( tokens[1] );
                message.mCondition = EnemyLogicTypes.getMessageConditional(tokens[2]);

                idleState.mSetParamMessage.Add(message);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Same shape as setparam but appended to the get-param list; mCurParams must hold an
    /// IdleState, since the cast result is used directly.
    /// </summary>
    bool parseGetParam(string data)
    {
        string [] tokens = data.Split(kCommandParamsSeparator);

        if ( tokens.Length == 3 )
        {
            EnemyLogicTypes.IdleState idleState = mCurParams as EnemyLogicTypes.IdleState;
            EnemyLogicTypes.StateMessage message = new EnemyLogicTypes.StateMessage();

            message.mName = tokens[0];
            message.mValue = int.Parse( tokens[1] );
            message.mCondition = EnemyLogicTypes.getMessageConditional(tokens[2]);

            idleState.mGetParamMessage.Add(message);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Attack and idle behaviors: one float radius. Follow behavior: 'min,max,abort' written into a
    /// Leash created on first use, so radius and overrideradius lines fill the same Leash whichever
    /// comes first.
    /// </summary>
    bool parseRadius(string data)
    {
        if ( meState == eState.kParseAttackBehavior )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                EnemyLogicTypes.AttackBehavior attackBehavior = mCurParams as EnemyLogicTypes.AttackBehavior;
                attackBehavior.mfRadius = float.Parse(tokens[ 0 ], CultureInfo.InvariantCulture);
                return true;
            }
        }
        else if (meState == eState.kParseIdleBehavior)
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                EnemyLogicTypes.IdleBehavior idleBehavior = mCurParams as EnemyLogicTypes.IdleBehavior;
                idleBehavior.mfRadius = float.Parse(tokens[ 0 ], CultureInfo.InvariantCulture);
                return true;
            }
        }
        else if (meState == eState.kParseFollowBehavior)
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 3 )
            {
                EnemyLogicTypes.FollowBehavior followBehavior = mCurParams as EnemyLogicTypes.FollowBehavior;
                if (followBehavior.mLeash == null)
                {
                    followBehavior.mLeash = new EnemyLogicTypes.Leash();
                }
                followBehavior.mLeash.mfMinRadius = float.Parse(tokens[ 0 ], CultureInfo.InvariantCulture);
                followBehavior.mLeash.mfMaxRadius = float.Parse(tokens[ 1 ], CultureInfo.InvariantCulture);
                followBehavior.mLeash.mfAbortRadius = float.Parse(tokens[ 2 ], CultureInfo.InvariantCulture);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Follow behaviors only: three override radii, min, max and abort, in the same Leash that
    /// radius fills.
    /// </summary>
    bool parseOverrideRadius(string data)
    {
        if ( meState == eState.kParseFollowBehavior )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);
            if ( tokens.Length == 3 )
            {
                EnemyLogicTypes.FollowBehavior followBehavior = mCurParams as EnemyLogicTypes.FollowBehavior;
                if (followBehavior.mLeash == null)
                {
                    followBehavior.mLeash = new EnemyLogicTypes.Leash();
                }
                followBehavior.mLeash.mfOverrideMinRadius = float.Parse(tokens[0], CultureInfo.InvariantCulture);
                followBehavior.mLeash.mfOverrideMaxRadius = float.Parse(tokens[1], CultureInfo.InvariantCulture);
                followBehavior.mLeash.mfOverrideAbortRadius = float.Parse(tokens[2], CultureInfo.InvariantCulture);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Attack behaviors only: one float abort radius.
    /// </summary>
    bool parseAbortRadius(string data)
    {
        if ( meState == eState.kParseAttackBehavior )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                EnemyLogicTypes.AttackBehavior attackBehavior = mCurParams as EnemyLogicTypes.AttackBehavior;
                attackBehavior.mfAbortRadius = float.Parse(tokens[ 0 ], CultureInfo.InvariantCulture);
                return true;
            }
        }

        return false;

    }

    /// <summary>
    /// Logic info blocks only: one float abort movement speed.
    /// </summary>
    bool parseAbortMovementSpeed(string data)
    {
        if ( meState == eState.kParseLogicInfo )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                EnemyLogicTypes.LogicInfo logicInfo = mCurParams as EnemyLogicTypes.LogicInfo;
                logicInfo.mAbortMovementSpeed = float.Parse(tokens[ 0 ], CultureInfo.InvariantCulture);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Cool-off timer blocks only: one float duration.
    /// </summary>
    bool parseDuration(string data)
    {
        if ( meState == eState.kParseCoolOffTimer )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                EnemyLogicTypes.CoolOffTimer coolOffTimer = mCurParams as EnemyLogicTypes.CoolOffTimer;
                coolOffTimer.mfDuration = float.Parse( tokens[ 0 ], CultureInfo.InvariantCulture );

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// The first value is clamped to 0 through 1, so 'tracktargettime 1.5' stores 1 and '-0.2'
    /// stores 0; an optional second value sets the tracking speed without clamping.
    /// </summary>
    bool parseTrackTargetTime(string data)
    {
        if ( meState == eState.kParseAttackState )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length >= 1 )
            {
                EnemyLogicTypes.AttackState attackState = mCurParams as EnemyLogicTypes.AttackState;
                attackState.mfTrackTargetTime = Mathf.Clamp( float.Parse( tokens[ 0 ], CultureInfo.InvariantCulture ), 0.0f, 1.0f );

                if (tokens.Length == 2)
                {
                    attackState.mfTrackTargetSpeed = float.Parse( tokens[ 1 ], CultureInfo.InvariantCulture );
                }
                return true;
            }
        }
        else if (meState == eState.kParseIdleState)
        {
            string [] tokens = data.Split(kCommandParamsSeparator);
            if ( tokens.Length >= 1 )
            {
                EnemyLogicTypes.IdleState idleState = mCurParams as EnemyLogicTypes.IdleState;
                idleState.mfTrackTargetTime = Mathf.Clamp( float.Parse( tokens[ 0 ], CultureInfo.InvariantCulture ), 0.0f, 1.0f );
                if (tokens.Length == 2)
                {
                    idleState.mfTrackTargetSpeed = float.Parse( tokens[ 1 ], CultureInfo.InvariantCulture );
                }
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// One float target lead distance for an enemy attack or idle state.
    /// </summary>
    bool parseTargetLeadDistance(string data)
    {
        if ( meState == eState.kParseAttackState )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                EnemyLogicTypes.AttackState attackState = mCurParams as EnemyLogicTypes.AttackState;
                attackState.mfTargetLeadDistance = float.Parse( tokens[ 0 ], CultureInfo.InvariantCulture );
                return true;
            }
        }
        else if (meState == eState.kParseIdleState)
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                EnemyLogicTypes.IdleState idleState = mCurParams as EnemyLogicTypes.IdleState;
                idleState.mfTargetLeadDistance = float.Parse( tokens[ 0 ], CultureInfo.InvariantCulture );
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Hashes 'Base Layer.' plus the trimmed name, so 'endanimationstate Idle' stores the hash of
    /// 'Base Layer.Idle', the full-path form Unity uses for base-layer states.
    /// </summary>
    bool parseEndAnimationState(string data)
    {
        if ( meState == eState.kParseIdleState )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                EnemyLogicTypes.IdleState idleState = mCurParams as EnemyLogicTypes.IdleState;
                idleState.miEndAnimationState = Animator.StringToHash( "Base Layer." + tokens[ 0 ].Trim() );
                return true;
            }
        }

        return false;

    }

    /// <summary>
    /// Attack and idle states: a new array of name hashes, one per token, replacing any earlier
    /// array. Logic info: 'name,entry' fills a two-way map, so 'animationstate Run, 3' maps hash of
    /// Run to 3 and 3 to hash of 'Base Layer.Run'. hitreact, deathstate and defaultstate look names
    /// up in the forward map and must follow these lines.
    /// </summary>
    bool parseAnimationState(string data)
    {
        if ( meState == eState.kParseAttackState )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length > 0  )
            {
                EnemyLogicTypes.AttackState attackState = mCurParams as EnemyLogicTypes.AttackState;
                attackState.miAnimationStates = new int[ tokens.Length ];

                for ( int i = 0; i < tokens.Length; ++i )
                {
                    attackState.miAnimationStates[ i ] = Animator.StringToHash( tokens[ i ] );
                }

                return true;
            }
        }
        else if (meState == eState.kParseIdleState)
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length > 0 )
            {
                EnemyLogicTypes.IdleState idleState = mCurParams as EnemyLogicTypes.IdleState;
                idleState.miAnimationStates = new int[ tokens.Length ];

                for ( int i = 0; i < tokens.Length; ++i )
                {
                    idleState.miAnimationStates[ i ] = Animator.StringToHash( tokens[ i ] );
                }

                return true;
            }
        }
        else if (meState == eState.kParseLogicInfo)
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 2 )
            {
                EnemyLogicTypes.LogicInfo logicInfo = mCurParams as EnemyLogicTypes.LogicInfo;
                int hash = Animator.StringToHash( tokens[ 0 ] );
                int entry = Int32.Parse( tokens[ 1 ] );
                logicInfo.mAnimationStatesMap[ hash ] = entry;
                logicInfo.mAnimationStatesReverseMap[ entry ] = Animator.StringToHash("Base Layer." + tokens[ 0 ] );

                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Attack states only: a new array with the hash of each locomotion state name, replacing any
    /// earlier one.
    /// </summary>
    bool parseLocomotionState(string data)
    {
        if ( meState == eState.kParseAttackState )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length > 0  )
            {
                EnemyLogicTypes.AttackState attackState = mCurParams as EnemyLogicTypes.AttackState;
                attackState.miLocomotionStates = new int[ tokens.Length ];

                for ( int i = 0; i < tokens.Length; ++i )
                {
                    attackState.miLocomotionStates[ i ] = Animator.StringToHash( tokens[ i ] );
                }

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// One float movement speed for an enemy attack or idle state.
    /// </summary>
    bool parseMovementSpeed(string data)
    {
        if ( meState == eState.kParseAttackState )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                EnemyLogicTypes.AttackState attackState = mCurParams as EnemyLogicTypes.AttackState;
                attackState.mfMovementSpeed = float.Parse( tokens[ 0 ], CultureInfo.InvariantCulture );
                return true;
            }
        }
        else if (meState == eState.kParseIdleState)
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                EnemyLogicTypes.IdleState idleState = mCurParams as EnemyLogicTypes.IdleState;
                idleState.mfMovementSpeed = float.Parse( tokens[ 0 ], CultureInfo.InvariantCulture );
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// In an attack state the weight is set only when exactly one token is given, and the method
    /// returns true in that state either way.
    /// </summary>
    bool parseWeight(string data)
    {
        if ( meState == eState.kParseAttackState )

        {
            EnemyLogicTypes.AttackState attackState = mCurParams as EnemyLogicTypes.AttackState;
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                attackState.mfWeight = float.Parse( tokens[ 0 ], CultureInfo.InvariantCulture );
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Attack behavior: each token is converted to a target type and appended. Idle state: one to
    /// three tokens, target type, optional tag and optional custom type. Follow and flee behaviors:
    /// every token is converted and appended.
    /// </summary>
    bool parseTargetType(string data)
    {
        if (meState == eState.kParseAttackBehavior)
        {
            EnemyLogicTypes.AttackBehavior attackBehavior = mCurParams as EnemyLogicTypes.AttackBehavior;
            string [] tokens = data.Split(kCommandParamsSeparator);

            if (tokens.Length >= 1)
            {
                for (int i = 0; i < tokens.Length; ++i)
                {
                    EnemyLogicTypes.TargetType targetType = EnemyLogicTypes.getTargetType(tokens[i]);

                    attackBehavior.meTargetTypes.Add(targetType);

                    // When a token maps to UserType and another token follows, that next token is
                    // the user type name rather than a target type, so i skips past it; a UserType
                    // as the last token is added without a name.
                    if (targetType == EnemyLogicTypes.TargetType.UserType && tokens.Length > (i + 1))
                    {
                        attackBehavior.mUserTypeTarget = tokens[i + 1];
                        i++;
                    }
                }
            }

            return true;
        }
        else if (meState == eState.kParseIdleState)
        {

            EnemyLogicTypes.IdleState idleState = mCurParams as EnemyLogicTypes.IdleState;
            string [] tokens = data.Split(kCommandParamsSeparator);

            if (tokens.Length == 1)
            {
                idleState.meTargetTypes.Add(EnemyLogicTypes.getTargetType(tokens[0]));
                return true;
            }
            else if (tokens.Length == 2)
            {
                idleState.meTargetTypes.Add(EnemyLogicTypes.getTargetType(tokens[0]));
                idleState.mGameObjectTargetTag = tokens[1];
                return true;
            }
            else if (tokens.Length == 3)
            {
                idleState.meTargetTypes.Add(EnemyLogicTypes.getTargetType(tokens[0]));
                idleState.mGameObjectTargetTag = tokens[1];
                idleState.mCustomTargetType = EnemyLogicTypes.getCustomType(tokens[2]);
                return true;
            }
        }
        else if (meState == eState.kParseFollowBehavior)
        {
            EnemyLogicTypes.FollowBehavior followBehavior = mCurParams as EnemyLogicTypes.FollowBehavior;
            string [] tokens = data.Split(kCommandParamsSeparator);

            if (tokens.Length >= 1 )
            {
                for (int i = 0; i < tokens.Length; ++i)
                {
                    followBehavior.meTargetTypes.Add(EnemyLogicTypes.getTargetType(tokens[i]));
                }

                if (followBehavior.meTargetTypes.Count > 0)
                {
                    return true;
                }
            }
        }
        else if (meState == eState.kParseFleeBehavior)
        {
            EnemyLogicTypes.FleeBehavior fleeBehavior = mCurParams as EnemyLogicTypes.FleeBehavior;
            string [] tokens = data.Split(kCommandParamsSeparator);

            if (tokens.Length >= 1)
            {
                for (int i = 0; i < tokens.Length; ++i)
                {
                    fleeBehavior.meTargetTypes.Add(EnemyLogicTypes.getTargetType(tokens[i]));
                }

                if (fleeBehavior.meTargetTypes.Count > 0)
                {
                    return true;
                }
            }
        }

        return false;
    }
    
    /// <summary>
    /// Pet blocks only: one float float height.
    /// </summary>
    bool parseFloatHeight(string data)
    {
        if ( meState == eState.kParsePetData )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                PetData petData = mCurParams as PetData;
                petData.mFloatHeight = float.Parse( tokens[ 0 ], CultureInfo.InvariantCulture );
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Converts one token through getSequenceType for an idle behavior or idle state; in either
    /// state the method returns true even when the token count differs and nothing is set.
    /// </summary>
    bool parseSequenceType(string data)
    {
        if ( meState == eState.kParseIdleBehavior )
        {
            EnemyLogicTypes.IdleBehavior idleBehavior = mCurParams as EnemyLogicTypes.IdleBehavior;
            string [] tokens = data.Split(kCommandParamsSeparator);

            if (tokens.Length == 1)
            {
                idleBehavior.meSequenceType = EnemyLogicTypes.getSequenceType(tokens[0]);
            }

            return true;
        }
        else if (meState == eState.kParseIdleState)
        {
            EnemyLogicTypes.IdleState idleState = mCurParams as EnemyLogicTypes.IdleState;
            string [] tokens = data.Split(kCommandParamsSeparator);

            if (tokens.Length == 1)
            {
                idleState.meSequenceType = EnemyLogicTypes.getSequenceType(tokens[0]);
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// 'hitreact hittype,state,threshold[,remap]': the hit type is clamped to 0 through 9 to index
    /// mHitReactTable, and the state must already be mapped by an animationstate line in this
    /// block, or the line returns false. Without a fourth token the remapped type is the clamped
    /// hit type; with one it is that token's hit type. Entries for a hit type accumulate in a list
    /// made on first use.
    /// </summary>
    bool parseHitReact(string data)
    {
        if ( meState == eState.kParseLogicInfo )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length >= 3 )
            {
                EnemyLogicTypes.LogicInfo logicInfo = mCurParams as EnemyLogicTypes.LogicInfo;
                int hitTypeInt = (int)Weapon.GetHitTypeByString( tokens[ 0 ] );
                int animHash = Animator.StringToHash( tokens[ 1 ] );
                int weight = Int32.Parse( tokens[ 2 ] );
                hitTypeInt = Mathf.Clamp( hitTypeInt, 0, 9 );

                if ( logicInfo.mAnimationStatesMap.ContainsKey( animHash ) )
                {
	                EnemyLogicTypes.HitReactEntry entry = new EnemyLogicTypes.HitReactEntry();
	                entry.miEnergyThreshold = weight;
	                entry.miHitReactState = logicInfo.mAnimationStatesMap[ animHash ];
	                entry.meRemappedReactType = (Weapon.eHitType)hitTypeInt;
	                
	                if (tokens.Length == 4)
	                {
	                	entry.meRemappedReactType = Weapon.GetHitTypeByString(tokens[3]);
	                }
	
	                if (logicInfo.mHitReactTable[ hitTypeInt ] == null)
	                {
	                    logicInfo.mHitReactTable[ hitTypeInt ] = new EnemyLogicTypes.HitReactEntryList();
	                }
	
	                logicInfo.mHitReactTable[ hitTypeInt ].Add( entry );
	
	                return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// 'healthtrigger 50%, name' adds the pair (50, name); trailing percent signs are removed
    /// before parsing, so '50' and '50%' give the same threshold. Pairs append in file order, and
    /// the list is created on the first such line.
    /// </summary>
    bool parseHealthTrigger(string data)
    {
        if ( meState == eState.kParseLogicInfo )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 2 )
            {
                EnemyLogicTypes.LogicInfo logicInfo = mCurParams as EnemyLogicTypes.LogicInfo;
                if (logicInfo.mHealthTriggerThresholds == null)
                {
                    logicInfo.mHealthTriggerThresholds = new System.Collections.Generic.List< System.Collections.Generic.KeyValuePair<float, string> >();
                }

                string perc = tokens[ 0 ];
                perc = perc.TrimEnd('%');
                System.Collections.Generic.KeyValuePair<float, string> pair = new System.Collections.Generic.KeyValuePair<float, string>( float.Parse( perc, CultureInfo.InvariantCulture ), tokens[ 1 ] );
                logicInfo.mHealthTriggerThresholds.Add( pair );

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Maps the named state through mAnimationStatesMap into miDeathState. An optional second token
    /// sets mfDeathStateTimeOut, and that is applied even when the state name is unknown, although
    /// the line then returns false.
    /// </summary>
    bool parseDeathState(string data)
    {
        if ( meState == eState.kParseLogicInfo )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if (tokens.Length >= 1)
            {
                bool bRet = false;
                int hash = Animator.StringToHash( tokens[ 0 ] );
                EnemyLogicTypes.LogicInfo logicInfo = mCurParams as EnemyLogicTypes.LogicInfo;
                if ( logicInfo.mAnimationStatesMap.ContainsKey( hash ) )
                {
                    logicInfo.miDeathState = logicInfo.mAnimationStatesMap[ hash ];
                    bRet = true;
                }

                if (tokens.Length > 1)
                {
                    logicInfo.mfDeathStateTimeOut = float.Parse(tokens[1], CultureInfo.InvariantCulture);
                }

                return bRet;
            }
        }

        return false;
    }

    /// <summary>
    /// Maps one state name through mAnimationStatesMap into miDefaultState; an unmapped name
    /// returns false and leaves the default unchanged.
    /// </summary>
    bool parseDefaultState( string data )
    {
        if ( meState == eState.kParseLogicInfo )
        {
            string [] tokens = data.Split( kCommandParamsSeparator );

            if ( tokens.Length == 1 )
            {
                int hash = Animator.StringToHash( tokens[ 0 ] );
                EnemyLogicTypes.LogicInfo logicInfo = mCurParams as EnemyLogicTypes.LogicInfo;
                if ( logicInfo.mAnimationStatesMap.ContainsKey( hash ) )
                {
                    logicInfo.miDefaultState = logicInfo.mAnimationStatesMap[ hash ];
                    return true;
                }
            }
        }

        return false;
    }
    
    /// <summary>
    /// Stores the level id string in mCurParams2, where parseEnd reads it as the key for this
    /// block's messages.
    /// </summary>
    bool parseLevelID(string data)
    {
        if ( meState == eState.kParseGameMessagesData )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
            	string levelName = tokens[0];
            	
            	LevelData levelData = LevelData.GetLevelDataFromLevelID(levelName);
            	mCurParams2 = levelName;
                return true;
            }
        }
        return false;
    }
    
    /// <summary>
    /// 'message id,tag,text' adds one entry to the block's event-to-message map under id. The text
    /// may contain spaces but no commas, since a comma makes more than three tokens and the line is
    /// rejected.
    /// </summary>
    bool parseMessage(string data)
    {
        if ( meState == eState.kParseGameMessagesData )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 3 )
            {
            	string id = tokens[0];
                string tag = tokens[1];
            	string msg = tokens[2];
            	
            	GameMessagesManager.MessageData messageData = new GameMessagesManager.MessageData();
            	messageData.tag = tag;
            	messageData.msg = msg;
            	
            	GameMessagesManager.GameMessageData gameMessages = mCurParams as GameMessagesManager.GameMessageData;
            	gameMessages.eventToMsgMap.Add(id, messageData);
            	
                return true;
            }
        }
        return false;
    }
    
    /// <summary>
    /// Level blocks only: stores the scene name exactly as written.
    /// </summary>
    bool parseSceneName(string data)
    {
    	if ( meState == eState.kParseLevel )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                LevelData level = mCurParams as LevelData;
                level.mSceneName = tokens[0];
                return true;
            }
        }
        return false;
    }
    
    /// <summary>
    /// Level blocks only: stores the id of the dungeon this level belongs to as text.
    /// </summary>
    bool parseDungeonId(string data)
    {
    	if ( meState == eState.kParseLevel )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                LevelData level = mCurParams as LevelData;
                level.mDungeonId = tokens[0];
                return true;
            }
        }
        return false;
    }
    
    /// <summary>
    /// Level blocks only: one integer stored in mStarInfo.
    /// </summary>
    bool parseStarID(string data)
    {
    	if ( meState == eState.kParseLevel )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                LevelData level = mCurParams as LevelData;
                level.mStarInfo = int.Parse(tokens[0]);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Pickup blocks only: stores one asset path exactly as written.
    /// </summary>
    bool parseAssetPath( string data )
    {
        if ( meState == eState.kParsePickupData )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                PickupData pickupData = mCurParams as PickupData;
                pickupData.mAssetPath = tokens[ 0 ];
                return true;
            }
        }

        return false;
    }

	/// <summary>
	/// 'enemydamagemultiplier difficulty,value': the difficulty word goes through
	/// Level.parseDifficulty and the float goes into GlobalData.instance's field for easy, normal
	/// or hard. A difficulty that parses to none of those three stores nothing but still returns
	/// true.
	/// </summary>
	bool parseEnemyDamageMultiplier( string data )
	{
		if ( meState == eState.kParseGlobalData )
		{
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 2 )
            {
                Level.eDifficulty difficulty = Level.parseDifficulty( tokens[ 0 ] );
                float multiplier = float.Parse( tokens[ 1 ], CultureInfo.InvariantCulture );
                GlobalData globalData = mCurParams as GlobalData;
                if ( difficulty == Level.eDifficulty.kEasy )
                {
                    globalData.mfEasyModeEnemyDamageMultiplier = multiplier;
                }
                else if ( difficulty == Level.eDifficulty.kNormal )
                {
                    globalData.mfNormalModeEnemyDamageMultiplier = multiplier;
                }
                else if ( difficulty == Level.eDifficulty.kHard )
                {
                    globalData.mfHardModeEnemyDamageMultiplier = multiplier;
                }

                return true;
            }
		}

		return false;
	}

	/// <summary>
	/// Same shape as enemydamagemultiplier, writing the per-difficulty enemy health multipliers.
	/// </summary>
	bool parseEnemyHealthMultiplier( string data )
	{
		if ( meState == eState.kParseGlobalData )
		{
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 2 )
            {
                Level.eDifficulty difficulty = Level.parseDifficulty( tokens[ 0 ] );
                float multiplier = float.Parse( tokens[ 1 ], CultureInfo.InvariantCulture );
                GlobalData globalData = mCurParams as GlobalData;
                if ( difficulty == Level.eDifficulty.kEasy )
                {
                    globalData.mfEasyModeEnemyHealthMultiplier = multiplier;
                }
                else if ( difficulty == Level.eDifficulty.kNormal )
                {
                    globalData.mfNormalModeEnemyHealthMultiplier = multiplier;
                }
                else if ( difficulty == Level.eDifficulty.kHard )
                {
                    globalData.mfHardModeEnemyHealthMultiplier = multiplier;
                }

                return true;
            }
		}

		return false;
	}

	/// <summary>
	/// Same shape as enemydamagemultiplier, writing the per-difficulty enemy experience
	/// multipliers.
	/// </summary>
	bool parseEnemyExperienceMultiplier( string data )
	{
		if ( meState == eState.kParseGlobalData )
		{
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 2 )
            {
                Level.eDifficulty difficulty = Level.parseDifficulty( tokens[ 0 ] );
                float multiplier = float.Parse( tokens[ 1 ], CultureInfo.InvariantCulture );
                GlobalData globalData = mCurParams as GlobalData;
                if ( difficulty == Level.eDifficulty.kEasy )
                {
                    globalData.mfEasyModeEnemyExperienceMultiplier = multiplier;
                }
                else if ( difficulty == Level.eDifficulty.kNormal )
                {
                    globalData.mfNormalModeEnemyExperienceMultiplier = multiplier;
                }
                else if ( difficulty == Level.eDifficulty.kHard )
                {
                    globalData.mfHardModeEnemyExperienceMultiplier = multiplier;
                }

                return true;
            }
		}

		return false;
	}

	/// <summary>
	/// Global data blocks only: one integer maximum level cap.
	/// </summary>
	bool parseMaxLevelCap( string data )
	{
		if ( meState == eState.kParseGlobalData )
		{
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                GlobalData globalData = mCurParams as GlobalData;
                globalData.mMaxLevelCap = int.Parse(tokens[ 0 ] );

                return true;
            }
		}

		return false;
	}

    /// <summary>
    /// Global block: 'name,value' where value is exactly eight characters; default_color,
    /// note_color and goal_color set static GlobalData strings, and another name is ignored but
    /// still returns true. Buff block: three integers divided by 255 into a Color, so '255, 0, 0'
    /// gives (1, 0, 0).
    /// </summary>
    bool parseTextColor( string data )
    {
		if ( meState == eState.kParseGlobalData )
		{
            string [] tokens = data.Split(kCommandParamsSeparator);
            if ((tokens.Length == 2) && (tokens[1].Length == 8))
            {                
                if (tokens[0] == "default_color")
                    GlobalData.defaultTextColor = tokens[1];
                else if (tokens[0] == "note_color")
                    GlobalData.noteTextColor = tokens[1];
                else if (tokens[0] == "goal_color")
                    GlobalData.goalTextColor = tokens[1];

                return true;
            }
		}
		else if ( meState == eState.kParseBuffData )
		{
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 3 )
            {
                Buff buffData = mCurParams as Buff;
                buffData.mColor = new UnityEngine.Color(int.Parse(tokens[0])/255.0f, int.Parse(tokens[1])/255.0f, int.Parse(tokens[2])/255.0f);
                return true;
            }
		}
		
        return false;
    }
    
    /// <summary>
    /// Level blocks only: one integer stored as miUnlocksTo.
    /// </summary>
    bool parseUnlocks(string data)
    {
        if ( meState == eState.kParseLevel )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                LevelData levelData = mCurParams as LevelData;
                levelData.miUnlocksTo = System.Int32.Parse( tokens[ 0 ] );
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Appends every token to the level's sound bank list, so several soundbanks lines add up.
    /// </summary>
    bool parseSoundBanks(string data)
    {
        if ( meState == eState.kParseLevel )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length > 0 )
            {
                LevelData levelData = mCurParams as LevelData;
                levelData.mSoundBanks.AddRange(tokens);
                return true;
            }
        }

        return false;
    }
    
    /// <summary>
    /// Registers one sound id at once under the bank name held in mCurParams, which the id line
    /// set.
    /// </summary>
    bool parseSoundID(string data)
    {
    	if ( meState == eState.kParseSoundBankData )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
            	string soundBankName = mCurParams as string;
                SoundBankData.RegisterSoundBankData(soundBankName, tokens[0]);
                return true;
            }
        }
        return false;
    }
    
    /// <summary>
    /// Buff: one float value. Vanity: one integer written to the same mValue that goldvalue sets.
    /// </summary>
    bool parseValue(string data)
    {
    	if ( meState == eState.kParseBuffData )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                Buff buffData = mCurParams as Buff;
                buffData.mValue = Single.Parse( tokens[ 0 ], CultureInfo.InvariantCulture );
                return true;
            }
        }
        else if (meState == eState.kParseVanityInfo )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                VanityInfo vanityInfo = mCurParams as VanityInfo;
                vanityInfo.mValue = Int32.Parse( tokens[ 0 ] );
                return true;
            }
        }

        return false;
    }
    
    /// <summary>
    /// Converts a gem id with Pickup.GetTypeByGemID; Utils.Assert is given the condition that the
    /// result is not Pickup.eType.kInvalid.
    /// </summary>
    bool parseFeedGemType(string data)
    {
    	if ( meState == eState.kParsePetData )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                PetData petData = mCurParams as PetData;
                petData.mFeedGemType = Pickup.GetTypeByGemID( tokens[ 0 ] );
                Utils.Assert(petData.mFeedGemType != Pickup.eType.kInvalid, "Wrong feed gem type");
                return true;
            }
        }
        return false;
    }
    
    /// <summary>
    /// Pet blocks only: a new list with one float per token, replacing any earlier scale list.
    /// </summary>
    bool parseScale(string data)
    {
    	if ( meState == eState.kParsePetData )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

			if(tokens.Length >= 1)
			{
            	PetData petData = mCurParams as PetData;
            	petData.mScale = new List<float>();
            	for (int i = 0; i < tokens.Length; ++i)
            	{
            		petData.mScale.Add(float.Parse(tokens[i], CultureInfo.InvariantCulture));
            	}
                return true;
			}
        }
        return false;
    }
    
    /// <summary>
    /// 'evolution level,price[,asset...]': 'evolution 3, 500, a, b' sets level 3's evolution price
    /// to 500 and its enabled assets to a and b. The entry is made on first mention; a line with
    /// only two tokens keeps any assets set earlier for that level.
    /// </summary>
    bool parseEvolution( string data )
    {
    	if ( meState == eState.kParsePetData )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length >= 2 )
            {
            	int level = int.Parse( tokens[ 0 ] );
                int price = int.Parse( tokens[ 1 ] );
                PetData petData = mCurParams as PetData;
                if (!petData.mEvolution.ContainsKey(level))
                {
                	petData.mEvolution[level] = new PetData.EvolutionData();
                }
                petData.mEvolution[level].price = price;
                
                if (tokens.Length > 2)
                {
                	petData.mEvolution[level].enabledAssets = new List<string>();
                	for (int i = 2; i < tokens.Length; ++i)
                	{
                		string asset = tokens[i];
                		petData.mEvolution[level].enabledAssets.Add(asset);
                	}
                }
                
                return true;
            }
        }
        return false;
    }
    
    /// <summary>
    /// Attack: an integer heal percent. Pet: 'level,value', marking the pet's attribute as heal and
    /// storing the value through internalParsePetAttributeValue.
    /// </summary>
    bool parseHeal(string data)
    {
    	if ( meState == eState.kParseAttackInfo )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                AttackInfo attackInfo = mCurParams as AttackInfo;
                attackInfo.mHealPercent = Int32.Parse( tokens[ 0 ] );
                return true;
            }
        }
    	else if (meState == eState.kParsePetData)
        {
        	string [] tokens = data.Split(kCommandParamsSeparator);
            if (tokens.Length == 2 )
            {
            	PetData petData = mCurParams as PetData;
				petData.mPetAttribute = PetData.ePetAttribute.kHeal;
            	return internalParsePetAttributeValue( data );
            }
        }
        return false;
    }
    
    /// <summary>
    /// Pet blocks only: 'level,value' marking the pet's attribute as gold drop and storing the
    /// value through internalParsePetAttributeValue.
    /// </summary>
    bool parseGoldDrop(string data)
    {
    	if (meState == eState.kParsePetData)
        {
            string[]tokens = data.Split(kCommandParamsSeparator);
            if (tokens.Length == 2 )
            {
				PetData petData = mCurParams as PetData;
				petData.mPetAttribute = PetData.ePetAttribute.kGoldDrop;

                return internalParsePetAttributeValue( data );
            }
        }

        return false;
    }
    
    /// <summary>
    /// Shared by damage, heal and golddrop in pet blocks: 'level,value' stores an integer in that
    /// level's row, creating the row first. All three write the same value field, so when a pet
    /// block uses more than one of them, mPetAttribute is whichever line came last and each level's
    /// value is the last one written.
    /// </summary>
    bool internalParsePetAttributeValue(string data)
    {
    	if ( meState == eState.kParsePetData )
        {
			string [] tokens = data.Split(kCommandParamsSeparator);

			if ( tokens.Length == 2 )
			{
        		int level = int.Parse( tokens[ 0 ] );
                int value = int.Parse( tokens[ 1 ] );
                PetData petData = mCurParams as PetData;
                if (!petData.mLevelUpData.ContainsKey(level))
                {
                    petData.mLevelUpData[level] = new PetData.LevelUpData();
                }
                petData.mLevelUpData[level].value = value;

                return true;
            }
        }
        return false;
    }
    
    /// <summary>
    /// Vanity blocks only: stores the set name exactly as written.
    /// </summary>
    bool parseSetName(string data)
    {
    	if ( meState == eState.kParseVanityInfo )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 1 )
            {
                VanityInfo vanityInfo = mCurParams as VanityInfo;
                vanityInfo.mSetName = tokens[ 0 ];
                return true;
            }
        }
        return false;
    }
    
    /// <summary>
    /// Pet blocks only: three integers passed to Utils.makeColor to build the pet colour.
    /// </summary>
    bool parseColor(string data)
    {
    	if ( meState == eState.kParsePetData )
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if ( tokens.Length == 3 )
            {
                PetData petData = mCurParams as PetData;
                petData.mPetColor = Utils.makeColor(int.Parse(tokens[0]), int.Parse(tokens[1]), int.Parse(tokens[2]));
                return true;
            }
        }
        return false;
    }
    
    /// <summary>
    /// Pet blocks only: 'level,count' sets maxProjectiles in that level's row, creating the row on
    /// first mention.
    /// </summary>
    bool parseMaxProjectiles(string data)
    {
    	if (meState == eState.kParsePetData)
        {
            string [] tokens = data.Split(kCommandParamsSeparator);

            if (tokens.Length == 2)
            {
            	PetData petData = mCurParams as PetData;
            	int level = int.Parse(tokens[0]);
                int maxProjectiles = int.Parse(tokens[1]);
                if (!petData.mLevelUpData.ContainsKey(level))
                {
                    petData.mLevelUpData[level] = new PetData.LevelUpData();
                }
                petData.mLevelUpData[level].maxProjectiles = maxProjectiles;

                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Fills the command map. Keys must be lowercase, because parseTextFile lowercases the command
    /// before lookup. Many words such as name, id, type and price are shared by several blocks, and
    /// one handler serves them all by switching on meState. Assigning a key that is already present
    /// replaces its delegate.
    /// </summary>
    public void init()
    {
        mCommandParserMap[ "characterdata" ] = new DataFileParser.CommandParser( parseCharacterData );
        mCommandParserMap[ "name" ] = new DataFileParser.CommandParser( parseName );
        mCommandParserMap[ "toytype" ] = new DataFileParser.CommandParser( parseToyType );
        mCommandParserMap[ "toyclass" ] = new DataFileParser.CommandParser( parseToyClass );
        mCommandParserMap[ "portraitsprite" ] = new DataFileParser.CommandParser( parsePortraitSprite );
        mCommandParserMap[ "portraitoffset" ] = new DataFileParser.CommandParser( parsePortraitOffset );
        mCommandParserMap[ "defaultattacks" ] = new DataFileParser.CommandParser( parseDefaultAttacks );
        mCommandParserMap[ "specialattacks" ] = new DataFileParser.CommandParser( parseSpecialAttacks );
        mCommandParserMap[ "startingattacks" ] = new DataFileParser.CommandParser( parseStartingAttacks );
        mCommandParserMap[ "introseqwindowmodel" ] = new DataFileParser.CommandParser( parseIntroSeqWindowModel );
        mCommandParserMap[ "statswindowscale" ] = new DataFileParser.CommandParser( parseStatsWindowScale );
        mCommandParserMap[ "statswindowmodel" ] = new DataFileParser.CommandParser( parseStatsWindowModel );
        mCommandParserMap[ "statswindowmodelmeshname" ] = new DataFileParser.CommandParser( parseStatsWindowModelMeshName );
        mCommandParserMap[ "attackcoins" ] = new DataFileParser.CommandParser( parseAttackCoins );
        mCommandParserMap[ "stonestatue" ] = new DataFileParser.CommandParser( parseStoneStatue );
        mCommandParserMap[ "stonestatueoffsetpos" ] = new DataFileParser.CommandParser( parseStoneStatueOffsetPos );
        mCommandParserMap[ "stonestatueoffsetrot" ] = new DataFileParser.CommandParser( parseStoneStatueOffsetRot );
        mCommandParserMap[ "extraheight" ] = new DataFileParser.CommandParser( parseExtraHeight );
       
        mCommandParserMap[ "attackinfo" ] = new DataFileParser.CommandParser( parseAttackInfo );
        mCommandParserMap[ "saveid" ] = new DataFileParser.CommandParser( parseSaveId );
        mCommandParserMap[ "id" ] = new DataFileParser.CommandParser( parseId );
        mCommandParserMap[ "description" ] = new DataFileParser.CommandParser( parseDescription );
        mCommandParserMap[ "icon" ] = new DataFileParser.CommandParser( parseIcon );
        mCommandParserMap[ "damage" ] = new DataFileParser.CommandParser( parseDamage );
        mCommandParserMap[ "damagetype" ] = new DataFileParser.CommandParser( parseDamageType );
        mCommandParserMap[ "weapontype" ] = new DataFileParser.CommandParser( parseWeaponType );
        mCommandParserMap[ "hitenergy" ] = new DataFileParser.CommandParser( parseHitEnergy );
        mCommandParserMap[ "damagepushbackdistance" ] = new DataFileParser.CommandParser( parseDamagePushBackDistance );
        mCommandParserMap[ "freezeduration" ] = new DataFileParser.CommandParser( parseFreezeDuration );
        mCommandParserMap[ "sleepduration" ] = new DataFileParser.CommandParser( parseSleepDuration );
        mCommandParserMap[ "range" ] = new DataFileParser.CommandParser( parseRange );
        mCommandParserMap[ "shockwavesize" ] = new DataFileParser.CommandParser( parseShockwaveSize );
        mCommandParserMap[ "minrange" ] = new DataFileParser.CommandParser( parseMinRange );
        mCommandParserMap[ "detectenemiesrange" ] = new DataFileParser.CommandParser( parseDetectEnemiesRange );
        mCommandParserMap[ "projectilefiretime" ] = new DataFileParser.CommandParser( parseProjectileFireTime );
        mCommandParserMap[ "projectilespeed" ] = new DataFileParser.CommandParser( parseProjectileSpeed );
        mCommandParserMap[ "projectilechargetime" ] = new DataFileParser.CommandParser( parseProjectileChargeTime );
        mCommandParserMap[ "chargetime" ] = new DataFileParser.CommandParser( parseChargeTime );
        mCommandParserMap[ "attackduration" ] = new DataFileParser.CommandParser( parseAttackDuration );
        mCommandParserMap[ "movespeedmultiplier" ] = new DataFileParser.CommandParser( parseMoveSpeedMultiplier );
        mCommandParserMap[ "damagemultiplier" ] = new DataFileParser.CommandParser( parseDamageMultiplier );
        mCommandParserMap[ "basedamagemultiplier" ] = new DataFileParser.CommandParser( parseBaseDamageMultiplier );
        mCommandParserMap[ "unlockedby" ] = new DataFileParser.CommandParser( parseUnlockedBy );
        mCommandParserMap[ "price" ] = new DataFileParser.CommandParser( parsePrice );
        mCommandParserMap[ "upgradeprice" ] = new DataFileParser.CommandParser( parseUpgradePrice );
        mCommandParserMap[ "defaultattack" ] = new DataFileParser.CommandParser( parseDefaultAttack );
        mCommandParserMap[ "dashdistance" ] = new DataFileParser.CommandParser( parseDashDistance );
        mCommandParserMap[ "movewithinrange" ] = new DataFileParser.CommandParser( parseMoveWithinRange );
        mCommandParserMap[ "caninterrupthitreact" ] = new DataFileParser.CommandParser( parseCanInterruptHitReact );
        mCommandParserMap[ "hitenergymod" ] = new DataFileParser.CommandParser( parseHitEnergyMod );
        mCommandParserMap[ "projectileprefab" ] = new DataFileParser.CommandParser( parseProjectilePrefab );
        mCommandParserMap[ "activatebuff" ] = new DataFileParser.CommandParser( parseActivateBuff );
        mCommandParserMap[ "hitboxdelay" ] = new DataFileParser.CommandParser( parseHitBoxDelay );
        mCommandParserMap[ "attackstartsfx" ] = new DataFileParser.CommandParser( parseAttackStartSfx );
        mCommandParserMap[ "projectilefiresfx" ] = new DataFileParser.CommandParser( parseProjectileFireSfx );
        mCommandParserMap[ "orbitradius" ] = new DataFileParser.CommandParser( parseOrbitRadius );

        mCommandParserMap[ "clipinfosettings" ] = new DataFileParser.CommandParser( parseClipInfoSettings );
        mCommandParserMap[ "basepath" ] = new DataFileParser.CommandParser( parseBasePath );
        mCommandParserMap[ "clipinfo" ] = new DataFileParser.CommandParser( parseClipInfo );
        mCommandParserMap[ "animation" ] = new DataFileParser.CommandParser( parseAnimation );
        mCommandParserMap[ "clip" ] = new DataFileParser.CommandParser( parseClip );
        mCommandParserMap[ "hitbox" ] = new DataFileParser.CommandParser( parseHitBox );
        mCommandParserMap[ "interrupt" ] = new DataFileParser.CommandParser( parseInterrupt );
        mCommandParserMap[ "object" ] = new DataFileParser.CommandParser( parseObject );
        mCommandParserMap[ "end" ] = new DataFileParser.CommandParser( parseEnd );
        mCommandParserMap[ "effect" ] = new DataFileParser.CommandParser( parseEffect );
        mCommandParserMap[ "sound" ] = new DataFileParser.CommandParser( parseSound );

        mCommandParserMap[ "consumabledata" ] = new DataFileParser.CommandParser( parseConsumableData );
        mCommandParserMap[ "activetime" ] = new DataFileParser.CommandParser( parseActiveTime );
        mCommandParserMap[ "shopasset" ] = new DataFileParser.CommandParser( parseShopAssets );
        mCommandParserMap[ "shopscale" ] = new DataFileParser.CommandParser( parseShopScale );

        mCommandParserMap[ "buffdata" ] = new DataFileParser.CommandParser( parseBuffData );
        mCommandParserMap[ "activefx" ] = new DataFileParser.CommandParser( parseActiveFX );
        mCommandParserMap[ "transferradius" ] = new DataFileParser.CommandParser( parseTransferRadius );
        mCommandParserMap[ "transferactive" ] = new DataFileParser.CommandParser( parseTransferActive );
        mCommandParserMap[ "value" ] = new DataFileParser.CommandParser( parseValue );

        mCommandParserMap[ "levelupdata" ] = new DataFileParser.CommandParser( parseLevelUpData );
        mCommandParserMap[ "experiencelevel" ] = new DataFileParser.CommandParser( parseExperienceLevel );
        mCommandParserMap[ "attackgranted" ] = new DataFileParser.CommandParser( parseAttackGranted );
        mCommandParserMap[ "basehealth" ] = new DataFileParser.CommandParser( parseBaseHealth );
        mCommandParserMap[ "basearmor" ] = new DataFileParser.CommandParser( parseBaseArmor );
        mCommandParserMap[ "basedamage" ] = new DataFileParser.CommandParser( parseBaseDamage );
        mCommandParserMap[ "basecrit" ] = new DataFileParser.CommandParser( parseBaseCrit );
        mCommandParserMap[ "baseregen" ] = new DataFileParser.CommandParser( parseBaseRegen );
        mCommandParserMap[ "basecooldown" ] = new DataFileParser.CommandParser( parseBaseCooldown );
        mCommandParserMap[ "basespeed" ] = new DataFileParser.CommandParser( parseBaseSpeed );
        mCommandParserMap[ "baseluck" ] = new DataFileParser.CommandParser( parseBaseLuck );
        mCommandParserMap[ "basehealthpercent" ] = new DataFileParser.CommandParser( parseBaseHealthPercent );
        mCommandParserMap[ "basedamagepercent" ] = new DataFileParser.CommandParser( parseBaseDamagePercent );

        mCommandParserMap[ "vanityinfo" ] = new DataFileParser.CommandParser( parseVanityInfo );
        mCommandParserMap[ "addattackid" ] = new DataFileParser.CommandParser( parseAddAttackId );
        mCommandParserMap[ "type" ] = new DataFileParser.CommandParser( parseType );
        mCommandParserMap[ "assets" ] = new DataFileParser.CommandParser( parseAssets );
        mCommandParserMap[ "attachjoints" ] = new DataFileParser.CommandParser( parseAttachJoints );
        mCommandParserMap[ "closetasset" ] = new DataFileParser.CommandParser( parseClosetAssets );
        mCommandParserMap[ "closetscale" ] = new DataFileParser.CommandParser( parseClosetScale );
        mCommandParserMap[ "closetoffset" ] = new DataFileParser.CommandParser( parseClosetOffset );
        mCommandParserMap[ "closetrotation" ] = new DataFileParser.CommandParser( parseClosetRotation );
        mCommandParserMap[ "rewardscale" ] = new DataFileParser.CommandParser( parseRewardScale );
        mCommandParserMap[ "rewardoffset" ] = new DataFileParser.CommandParser( parseRewardOffset );
        mCommandParserMap[ "rewardrotation" ] = new DataFileParser.CommandParser( parseRewardRotation );
        mCommandParserMap[ "health" ] = new DataFileParser.CommandParser( parseHealth );
        mCommandParserMap[ "armor" ] = new DataFileParser.CommandParser( parseArmor );
        mCommandParserMap[ "defaultweaponoverride" ] = new DataFileParser.CommandParser( parseDefaultWeaponOverride );
        mCommandParserMap[ "goldvalue" ] = new DataFileParser.CommandParser( parseGoldValue );
        mCommandParserMap[ "materialtoreplace" ] = new DataFileParser.CommandParser( parseMaterialToReplace );
        mCommandParserMap[ "materialreplacewith" ] = new DataFileParser.CommandParser( parseMaterialReplaceWith);
        mCommandParserMap[ "setname" ] = new DataFileParser.CommandParser( parseSetName );
       
        mCommandParserMap[ "slotmachine" ] = new DataFileParser.CommandParser( parseSlotMachine );
        mCommandParserMap[ "dungeon" ] = new DataFileParser.CommandParser( parseDungeon );
        mCommandParserMap[ "lootdrops" ] = new DataFileParser.CommandParser( parseLootDrops );
        
        mCommandParserMap[ "level" ] = new DataFileParser.CommandParser( parseLevel );
        mCommandParserMap[ "scenename" ] = new DataFileParser.CommandParser( parseSceneName );
        mCommandParserMap[ "dungeonid" ] = new DataFileParser.CommandParser( parseDungeonId );
        mCommandParserMap[ "starid" ] = new DataFileParser.CommandParser( parseStarID );
        mCommandParserMap[ "unlocks" ] = new DataFileParser.CommandParser( parseUnlocks );
        mCommandParserMap[ "soundbanks" ] = new DataFileParser.CommandParser( parseSoundBanks );
        
        mCommandParserMap[ "debugdata" ] = new DataFileParser.CommandParser( parseDebugData );
        mCommandParserMap[ "defaultconsumables" ] = new DataFileParser.CommandParser( parseDefaultConsumables );
        mCommandParserMap[ "defaultgems" ] = new DataFileParser.CommandParser( parseDefaultGems );
        mCommandParserMap[ "defaultlevelprogress" ] = new DataFileParser.CommandParser( parseDefaultLevelProgress );

        mCommandParserMap[ "usertype" ] = new DataFileParser.CommandParser( parseUserType );
        mCommandParserMap[ "radius" ] = new DataFileParser.CommandParser( parseRadius );
        mCommandParserMap[ "overrideradius" ] = new DataFileParser.CommandParser( parseOverrideRadius );
        mCommandParserMap[ "timeout" ] = new DataFileParser.CommandParser( parseTimeout );
        mCommandParserMap[ "timeoutrange" ] = new DataFileParser.CommandParser( parseTimeoutRange );
        mCommandParserMap[ "gamedifficultymodifier" ] = new DataFileParser.CommandParser( parseGameDifficultyModifier );
        mCommandParserMap[ "tracktargettime" ] = new DataFileParser.CommandParser( parseTrackTargetTime );
        mCommandParserMap[ "targetleaddistance" ] = new DataFileParser.CommandParser( parseTargetLeadDistance );
        mCommandParserMap[ "id" ] = new DataFileParser.CommandParser( parseId );
        mCommandParserMap[ "animationstate" ] = new DataFileParser.CommandParser( parseAnimationState );
        mCommandParserMap[ "endanimationstate" ] = new DataFileParser.CommandParser( parseEndAnimationState );
        mCommandParserMap[ "locomotionstate" ] = new DataFileParser.CommandParser( parseLocomotionState );
        mCommandParserMap[ "movementspeed" ] = new DataFileParser.CommandParser( parseMovementSpeed );
        mCommandParserMap[ "idlestate" ] = new DataFileParser.CommandParser( parseIdleState );
        mCommandParserMap[ "attackstate" ] = new DataFileParser.CommandParser( parseAttackState );

        mCommandParserMap[ "sequencetype" ] = new DataFileParser.CommandParser( parseSequenceType );
        mCommandParserMap[ "hitreact" ] = new DataFileParser.CommandParser( parseHitReact );
        mCommandParserMap[ "healthtrigger" ] = new DataFileParser.CommandParser( parseHealthTrigger );
        mCommandParserMap[ "deathstate" ] = new DataFileParser.CommandParser( parseDeathState );
        mCommandParserMap[ "defaultstate" ] = new DataFileParser.CommandParser( parseDefaultState );

        mCommandParserMap[ "idlebehavior" ] = new DataFileParser.CommandParser( parseIdleBehavior );
        mCommandParserMap[ "attackbehavior" ] = new DataFileParser.CommandParser( parseAttackBehavior );
        mCommandParserMap[ "followbehavior" ] = new DataFileParser.CommandParser( parseFollowBehavior );
        mCommandParserMap[ "fleebehavior" ] = new DataFileParser.CommandParser( parseFleeBehavior );

        mCommandParserMap[ "introbehavior" ] = new DataFileParser.CommandParser( parseIntroBehavior );

        mCommandParserMap[ "logicinfo" ] = new DataFileParser.CommandParser( parseLogicInfo );

        mCommandParserMap[ "weight" ] = new DataFileParser.CommandParser( parseWeight );
        mCommandParserMap[ "targettype" ] = new DataFileParser.CommandParser( parseTargetType );

        mCommandParserMap[ "coolofftimer" ] = new DataFileParser.CommandParser( parseCoolOffTimer );
        mCommandParserMap[ "duration" ] = new DataFileParser.CommandParser( parseDuration );

        mCommandParserMap[ "event" ] = new DataFileParser.CommandParser( parseEvent );
        mCommandParserMap[ "spawn" ] = new DataFileParser.CommandParser( parseSpawn );
        mCommandParserMap[ "loopcount" ] = new DataFileParser.CommandParser( parseLoopCount );
        mCommandParserMap[ "sendevent" ] = new DataFileParser.CommandParser( parseSendEvent );
        mCommandParserMap[ "stopdistance" ] = new DataFileParser.CommandParser( parseStopDistance );
        mCommandParserMap[ "maxdistance" ] = new DataFileParser.CommandParser( parseMaxDistance );
        mCommandParserMap[ "mindistance" ] = new DataFileParser.CommandParser( parseMinDistance );
        mCommandParserMap[ "damagefrom" ] = new DataFileParser.CommandParser( parseDamageFrom );
        mCommandParserMap[ "setparam" ] = new DataFileParser.CommandParser( parseSetParam );
        mCommandParserMap[ "getparam" ] = new DataFileParser.CommandParser( parseGetParam );
        mCommandParserMap[ "abortradius" ] = new DataFileParser.CommandParser( parseAbortRadius );
        mCommandParserMap[ "abortmovementspeed" ] = new DataFileParser.CommandParser( parseAbortMovementSpeed );

        mCommandParserMap[ "timername" ] = new DataFileParser.CommandParser( parseTimerName );
        mCommandParserMap[ "holdanimationstate" ] = new DataFileParser.CommandParser( parseHoldAnimationState );

        mCommandParserMap[ "dot" ] = new DataFileParser.CommandParser( parseDamageOverTime );
        mCommandParserMap[ "dotinterval" ] = new DataFileParser.CommandParser( parseDamageOverTimeInterval );
        mCommandParserMap[ "dotduration" ] = new DataFileParser.CommandParser( parseDamageOverTimeDuration );
        mCommandParserMap[ "dotfx" ] = new DataFileParser.CommandParser( parseDamageOverTimeFx );
        mCommandParserMap[ "dotcolortint" ] = new DataFileParser.CommandParser( parseDamageOverTimeColorTint );
        mCommandParserMap[ "confusionspellduration" ] = new DataFileParser.CommandParser( parseConfusionSpellDuration );

        mCommandParserMap[ "contagionlayers" ] = new DataFileParser.CommandParser( parseContagionLayers );
        mCommandParserMap[ "contagionradius" ] = new DataFileParser.CommandParser( parseContagionRadius );
        mCommandParserMap[ "deathtimer" ] = new DataFileParser.CommandParser( parseDeathTimer );
        mCommandParserMap[ "healthdroppercent" ] = new DataFileParser.CommandParser( parseHealthDropPercent );

        mCommandParserMap[ "healthdropfleestate" ] = new DataFileParser.CommandParser( parseHealthDropFleeState );
        mCommandParserMap[ "proximityfleestate" ] = new DataFileParser.CommandParser( parseProximitFleeState );

        mCommandParserMap[ "statattribute" ] = new DataFileParser.CommandParser( parseStatAttribute );
        
        mCommandParserMap[ "gamemessagesdata" ] = new DataFileParser.CommandParser( parseGameMessagesData );
        mCommandParserMap[ "message" ] = new DataFileParser.CommandParser( parseMessage );
        mCommandParserMap[ "levelid" ] = new DataFileParser.CommandParser( parseLevelID );
        
        mCommandParserMap[ "pickupdata" ] = new DataFileParser.CommandParser( parsePickupData );
        mCommandParserMap[ "assetpath" ] = new DataFileParser.CommandParser( parseAssetPath );

        mCommandParserMap[ "encyclopediacharacter" ] = new DataFileParser.CommandParser( parseEncyclopediaCharacterData );
        mCommandParserMap[ "encyclopediaenemy" ] = new DataFileParser.CommandParser( parseEncyclopediaEnemyData );
        mCommandParserMap[ "encyclopediafriend" ] = new DataFileParser.CommandParser( parseEncyclopediaFriendData );
        mCommandParserMap[ "encyclopediascroll" ] = new DataFileParser.CommandParser( parseEncyclopediaScrollData );
        mCommandParserMap[ "encyclopedialevelart" ] = new DataFileParser.CommandParser( parseEncyclopediaLevelArtData);
        mCommandParserMap[ "starinfo"] = new DataFileParser.CommandParser (parseStarInfo);
        mCommandParserMap[ "levelmusicinfo"] = new DataFileParser.CommandParser (parseLevelMusicInfo);
        mCommandParserMap[ "eventmusicinfo"] = new DataFileParser.CommandParser (parseEventMusicInfo);

        mCommandParserMap[ "globaldata" ] = new DataFileParser.CommandParser( parseGlobalData );
        mCommandParserMap[ "enemydamagemultiplier" ] = new DataFileParser.CommandParser( parseEnemyDamageMultiplier );
        mCommandParserMap[ "enemyhealthmultiplier" ] = new DataFileParser.CommandParser( parseEnemyHealthMultiplier );
        mCommandParserMap[ "enemyexperiencemultiplier" ] = new DataFileParser.CommandParser( parseEnemyExperienceMultiplier );
        mCommandParserMap[ "maxlevelcap" ] = new DataFileParser.CommandParser( parseMaxLevelCap );
        mCommandParserMap[ "textcolor" ] = new DataFileParser.CommandParser( parseTextColor );
        
        mCommandParserMap[ "soundbankdata" ] = new DataFileParser.CommandParser( parseSoundBankData );
        mCommandParserMap[ "soundid" ] = new DataFileParser.CommandParser( parseSoundID );
        
        mCommandParserMap[ "petdata" ] = new DataFileParser.CommandParser( parsePetData );
        mCommandParserMap[ "floatheight" ] = new DataFileParser.CommandParser( parseFloatHeight );
        mCommandParserMap[ "scale" ] = new DataFileParser.CommandParser( parseScale );
        mCommandParserMap[ "feedgemtype" ] = new DataFileParser.CommandParser( parseFeedGemType );
        mCommandParserMap[ "evolution" ] = new DataFileParser.CommandParser( parseEvolution );
        mCommandParserMap[ "heal" ] = new DataFileParser.CommandParser( parseHeal );
        mCommandParserMap[ "golddrop" ] = new DataFileParser.CommandParser( parseGoldDrop );
        mCommandParserMap[ "color" ] = new DataFileParser.CommandParser( parseColor );
        mCommandParserMap[ "maxprojectiles" ] = new DataFileParser.CommandParser( parseMaxProjectiles );
    }

    /// <summary>
    /// Turns a number of seconds, or of hours when the text contains 'h', into seconds: '1.5h'
    /// becomes 1.5 × 3600 = 5400, and '90' stays 90. Every 'h' is removed before parsing.
    /// </summary>
    private float parseTime( string data )
    {
        if ( data.Contains( "h" ) )
        {
            string tempString = data.Replace( "h", string.Empty );
            float time = float.Parse( tempString, CultureInfo.InvariantCulture ) * 3600.0f;
            return time;
        }

        return float.Parse( data, CultureInfo.InvariantCulture );
    }

    /// <summary>
    /// Cuts the line at the first '#': 'damage 10 # base' becomes 'damage 10 ', and the trailing
    /// space is dropped later when the arguments are rejoined and trimmed. A line that is only a
    /// comment becomes empty and is skipped.
    /// </summary>
    private string removeComments( string line )
    {
        int iFoundIndex = line.IndexOf( kSingleLineComment );
        if ( iFoundIndex >= 0 )
        {
            return line.Substring( 0, iFoundIndex );
        }

        return line;
    }

    /// <summary>
    /// Loads one data file from Resources and runs every line through the command map. Only the
    /// block state is reset first; the registries the handlers fill are kept, so a later file can
    /// refer to states and behaviors defined in an earlier one.
    /// </summary>
    public void parseTextFile( string filename )
    {
    	clear();

        if ( mCommandParserMap.Count == 0 )
        {
            init();
        }

        meState = eState.kParseNone;

        // A path with backslashes and an extension, such as 'Data\\enemies.txt', is loaded as
        // 'Data/enemies', the extensionless form Resources.Load expects.
        string fixedFilename = filename.Replace( "\\", "/" );
        string extension = Path.GetExtension( fixedFilename );
        // With no extension, GetExtension returns a zero-length string and nothing is removed.
        fixedFilename = fixedFilename.Substring( 0, fixedFilename.Length - extension.Length );
        TextAsset textAsset = (TextAsset)Resources.Load( fixedFilename, typeof(TextAsset) );
        // A missing asset is logged and the method returns without throwing or touching any
        // registry.
        if ( textAsset == null )
        {
            Debug.Log( "Unable to load text file " + fixedFilename );
            return;
        }

        StringReader stringReader = new StringReader( textAsset.text );

        char [] spaceDelim = new char[]{' '};

        // Counts from zero and advances for every physical line, including skipped ones, so the
        // number in the error logs is the zero-based line index.
        int lineCount = 0;
        string line = stringReader.ReadLine();
        while (line != null)
        {
            // Lines of zero or one character are skipped before any other processing.
            if (line.Length > 1)
            {
                // Normalization order: tabs become spaces, ends are trimmed, ', ' becomes ',' and
                // runs of spaces collapse, so 'damage\t 10' becomes 'damage 10' and 'effect a, 5'
                // becomes 'effect a,5'.
                line = line.Replace( '\t', ' ' );
                line = line.Trim();
                line = line.Replace( ", ", "," );

                while ( line.Contains( "  " ))
                {
                    line = line.Replace( "  ", " " );
                }

                // Comments are stripped after normalization, so a '#' anywhere, even inside a
                // value, starts a comment.
                line = removeComments( line );

                if ( line.Length > 0 )
                {
                    // After the collapse above, words are separated by single spaces, so no empty
                    // words appear between them.
                    string[] tokens = line.Split( spaceDelim );
                    string command = tokens[ 0 ];
                    // Only the command word is lowercased; arguments keep their case, which
                    // matters for the exact comparisons some handlers make, such as 'on', 'once'
                    // or 'gold'.
                    command = command.ToLower();
                    
                    if ( mCommandParserMap.ContainsKey( command ) == false )
                    {
                        // An unknown command is logged and skipped; the open block stays open and
                        // later lines keep filling it.
                        Debug.LogError( "Found missing command " + filename + " : " + command + " at line: " + line + " : " + lineCount.ToString() );
                    }
                    else
                    {
                        CommandParser parser = mCommandParserMap[ command ];
                        if ( parser == null )
                        {
                            Debug.LogError( "Found invalid command " + filename + " : " + command + " at line: " + line + " : " + lineCount.ToString() );
                        }
                        else
                        {
                            // build any remaining args
                            string remainingArgs = string.Empty;

                            // Rejoins the words after the command with single spaces, so data
                            // keeps inner spaces: 'message a,b,hello world' passes 'a,b,hello
                            // world'.
                            for ( int i = 1; i < tokens.Length; ++i )
                            {
                                remainingArgs += tokens[ i ];

                                if ( i < tokens.Length -1 )
                                {
                                    remainingArgs += " ";
                                }
                            }
							
							// Removes the trailing space left when comment removal ended the line
							// with a space and produced an empty last word.
							remainingArgs = remainingArgs.Trim();
							
                            // Each handler runs inside the try so that a parse exception, such as
                            // a bad number, a missing token or a failed unboxing, is logged with
                            // the line and parsing carries on with the next line; changes the
                            // handler made before throwing stay in place.
                            try
                            {
                                bool ret = parser( remainingArgs );

                                if ( ret == false )
                                {
                                    // A false return means the open block did not accept the line
                                    // or its shape; it is logged with the first argument word and
                                    // the line is otherwise ignored.
                                    Debug.LogError( "Found invalid command arguments " + filename + " : " + command + " " + tokens[ 1 ] + " at line: " + line + " : " + lineCount.ToString() );
                                }
                            }
                            catch (Exception e)
                            {
                                Debug.LogError( "Found invalid line: " + filename + " : " + line + " : " + lineCount.ToString() + "\nException: " + e.ToString() );
                            }
                        }
                    }
                }
            }

            ++lineCount;
            line = stringReader.ReadLine();
        }
    }

    /// <summary>
    /// Resets only mCurParams and meState; mCurParams2 and mCurParams3 keep whatever the last block
    /// left there, and they are reset by the parseEnd branches that use them.
    /// </summary>
    public void clear()
    {
        mCurParams = null;
        meState = eState.kParseNone;
    }
}
