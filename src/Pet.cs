/*
 * Drives the player's pet in play and holds the static catalogue of pet definitions that it reads.
 * Pet.SetPetSaveID looks up a PetData by save id, then derives level and evolution from the
 * player's stored experience to toggle evolution meshes, set scale and set float height. Every two
 * seconds Pet.Update checks that the pet can still path to the local player and warps it back if
 * not, and for the green eagle it launches a heal projectile when player health drops. Projectiles
 * register themselves with their owning pet, so Show, Hide and warps carry them along. PetData
 * keeps registration order for previous/next browsing.
 */
using UnityEngine;
using System.Collections.Generic;

public class Pet : MonoBehaviour {

	public NPC mSpeechDialogue = null;

    /// <summary>
    /// Set only by SetPetSaveID; Update, GetLevel and GetPetData callers read it, so SetPetSaveID
    /// must run before the first Update.
    /// </summary>
    PetData mPetData = null;
    public LogicSystem.LogicCore mLogicCore = null;
    public string mPetRoomFollowRadiusOverrideStartEvent = null;
    public string mPetRoomFollowRadiusOverrideEndEvent = null;

    /// <summary>
    /// Projectiles add themselves from their setOwner and remove themselves when they explode or
    /// are destroyed; the heal logic treats the first entry as the heal projectile.
    /// </summary>
    List<Projectile> mProjectiles = new List<Projectile>();

    /// <summary>
    /// Loaded from the pet data's mActiveFxPath and spawned as a four-second one-shot on both
    /// appearing and disappearing.
    /// </summary>
    GameObject mAppearFX = null;

    /// <summary>
    /// Heal projectile currently flying; while it is non-null, no new heal starts. Unity's
    /// overloaded null check makes it read as null again once that projectile's GameObject is
    /// destroyed.
    /// </summary>
    PetEagleHealProjectile mCurrentHealProjectile = null;

    /// <summary>
    /// Counts down to the next reachability check; starting at zero makes the first check run on
    /// the first Update.
    /// </summary>
    float mPlayerAccessCheckTimer = 0f;

    NavMeshAgent mNavAgent = null;

	// Use this for initialization
    public void Start()
    {
        mLogicCore = gameObject.GetComponent<LogicSystem.LogicCore>();
        mNavAgent = GetComponent<NavMeshAgent>();
        if (mNavAgent != null)
        {
            mNavAgent.enabled = false;
            mNavAgent.enabled = true;
        }

        // Both the start and end events route to one handler, which tells them apart by the event
        // string.
        EventManager.GetInstance().AddListener(mPetRoomFollowRadiusOverrideStartEvent, PetRoomFollowRadiusOverride);
        EventManager.GetInstance().AddListener(mPetRoomFollowRadiusOverrideEndEvent, PetRoomFollowRadiusOverride);
    }

    public void Show()
    {
        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
            if (mAppearFX != null)
            {
                Utils.spawnOneShotPrefab(mAppearFX, transform.position, Vector3.zero, 4f);
            }
        }

        foreach (Projectile p in mProjectiles)
        {
            p.Show();
        }
    }

    public void Hide()
    {
        if (gameObject.activeSelf)
        {
            gameObject.SetActive(false);
            if (mAppearFX != null)
            {
                Utils.spawnOneShotPrefab(mAppearFX, transform.position, Vector3.zero, 4f);
            }
        }

        foreach (Projectile p in mProjectiles)
        {
            p.Hide();
        }
    }
	
    public void OnDestroy()
    {
        // Removes the same two event/handler pairs added in Start, so the singleton manager keeps
        // no callback to this destroyed pet.
        EventManager.GetInstance().RemoveListener(mPetRoomFollowRadiusOverrideStartEvent, PetRoomFollowRadiusOverride);
        EventManager.GetInstance().RemoveListener(mPetRoomFollowRadiusOverrideEndEvent, PetRoomFollowRadiusOverride);
    }
    
	// Update is called once per frame
    public void Update()
    {
        // Below tests to see if the pet can access the player.  If not, pop the pet back next to the player.

        mPlayerAccessCheckTimer -= Time.deltaTime;
        // The reachability check runs at most once every two seconds rather than every frame.
        if (mPlayerAccessCheckTimer <= 0f)
        {
            mPlayerAccessCheckTimer = 2f;

            PlayerBase playerBase = PlayerManager.GetInstance().GetLocalPlayerBase();
            if (playerBase != null)
            {
                Vector3 playerPos = playerBase.GetPosition();
                NavMeshPath path = new NavMeshPath();
                int walkableMask = GameSingletons.GetInstance().GetWalkableMask();
                // The path runs from the player to the pet over walkable areas; only its status is
                // used below.
                bool foundPath = NavMesh.CalculatePath(playerPos, transform.position, walkableMask, path);

                // A partial or invalid path means the pet cannot reach the player over the
                // walkable mesh, so it is placed at a random navigable point near the player with
                // the player's rotation.
                if (path.status != NavMeshPathStatus.PathComplete)
                {
                    warpToLocation(playerPos, playerBase.GetRotation());
                    // Hide then Show deactivates and reactivates the pet, each spawning the appear
                    // effect at the new position, and hides then reshows its projectiles.
                    Hide();
                    Show();
                }                
            }
        }

        // Only the pet with id eagle_green has per-frame behaviour beyond the reachability check.
        if (GetPetData().mID == "eagle_green")
        {
            UpdateEagleGreen();
        }
    }

    /// <summary>
    /// Sends the first registered projectile to the player when health falls below a
    /// level-dependent threshold. The pet's value at its level is the margin: with value 30, the
    /// heal starts once health is under 70 percent (100 - 30). Nothing happens while a heal is in
    /// flight or when the pet has no projectiles.
    /// </summary>
    void UpdateEagleGreen()
    {
        if (mCurrentHealProjectile == null)
        {
            PlayerBase playerBase = PlayerManager.GetInstance().GetLocalPlayerBase();
            if (playerBase != null)
            {
                int playerMaxHealth = playerBase.GetMaxHealth();

                PetData petData = GetPetData();
                int currentExp = PlayerEntitlement.GetPlayerEntitlement().GetPetExperience(petData.mSaveID);
                int level = petData.GetLevelForExperience(currentExp);
                int petValue = petData.GetValueAtLevel(level);

                float currentHealthPercentage = playerBase.GetCurrentHealthPercentage();
                if (currentHealthPercentage < 100f - petValue)
                {
                    if (mProjectiles.Count > 0)
                    {
                        // The first projectile is taken as the heal projectile and kept, so later
                        // frames do not relaunch it.
                        mCurrentHealProjectile = mProjectiles[0] as PetEagleHealProjectile;
                    
                        mCurrentHealProjectile.FlyToPlayer();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Shared handler for both configured events; any other event string is ignored.
    /// </summary>
    void PetRoomFollowRadiusOverride(string eventString, string userData)
    {
        if (eventString == mPetRoomFollowRadiusOverrideStartEvent)
        {
            mLogicCore.EnableFollowRadiusOverride(true);
        }
        else if (eventString == mPetRoomFollowRadiusOverrideEndEvent)
        {
            mLogicCore.EnableFollowRadiusOverride(false);
        }
    }

    /// <summary>
    /// Places the pet at a random navigable point inside a 5x5x5 box around pos. The agent is
    /// warped first and then the transform is set directly. Each projectile that carries a
    /// TrailRendererReset has its trail reset after the jump.
    /// </summary>
    public void warpToLocation(Vector3 pos, Quaternion rot)
    {
        Vector3 warpToPos = Utils.randomNavigablePointNearPosition(pos, new Vector3(5f, 5f, 5f), GameSingletons.GetInstance().GetWalkableMask());

        mNavAgent.Warp(warpToPos);
        transform.localPosition = warpToPos;
        transform.localRotation = rot;

        foreach (Projectile p in mProjectiles)
        {
            TrailRendererReset trail = p.GetComponent<TrailRendererReset>();
            if (trail)
            {
                trail.ResetTrail();
            }
        }
    }

    public PetData GetPetData()
    {
        return mPetData;
    }

    /// <summary>
    /// Called by projectiles from their setOwner; GetNumActiveProjectiles reports the list size, so
    /// a projectile counts as active from ownership until it removes itself.
    /// </summary>
    public void AddProjectile(Projectile p)
    {
        mProjectiles.Add(p);
    }

    public void RemoveProjectile(Projectile p)
    {
        mProjectiles.Remove(p);
    }

    public int GetNumActiveProjectiles()
    {
        return mProjectiles.Count;
    }

    /// <summary>
    /// Binds this pet to the definition with the given save id and applies its visual state. The
    /// save id must belong to a registered pet, because the looked-up data is used without a null
    /// check.
    /// </summary>
    public void SetPetSaveID(int saveID, PlayerBase pb)
    {
        PetData petData = PetData.GetPetDataBySaveID(saveID);
        mPetData = petData;
        mAppearFX = Resources.Load(petData.mActiveFxPath) as GameObject;

        int experience = PlayerEntitlement.GetPlayerEntitlement().GetPetExperience(petData.mSaveID);
        int level = petData.GetLevelForExperience(experience);
        int evolution = petData.GetCurrentEvolution(experience);
        int priceToEvolve = 0;
        bool atEvolution = petData.IsAtEvolution(experience, out priceToEvolve);

        int maxEvolution = petData.mEvolution.Count;
        // Each evolution entry is keyed by its level, and its enabledAssets children show once the
        // pet's level reaches that key. When experience sits exactly on an evolution threshold,
        // the comparison becomes strict. Example: an evolution at level 5 shows at level 5 when
        // not at evolution, stays hidden at level 5 when at evolution, and shows at level 6 either
        // way.
        foreach (int evolveAtLevel in petData.mEvolution.Keys)
        {
            PetData.EvolutionData ed = petData.mEvolution[evolveAtLevel];

            foreach (string assetPath in ed.enabledAssets)
            {
                GameObject go = Utils.findChildRecurse(gameObject, assetPath);

                if (!atEvolution)
                {
                    if (level < evolveAtLevel)
                    {
                        go.SetActive(false);
                    }
                    else
                    {
                        go.SetActive(true);
                    }
                }
                else
                {
                    if (level <= evolveAtLevel)
                    {
                        go.SetActive(false);
                    }
                    else
                    {
                        go.SetActive(true);
                    }
                }
            }
        }

        // Set pet size based on current evolution
        int scaleIndex = evolution - 1; // Make it so we're using a 0 index and get correct scale value
        // Evolutions beyond the configured scales reuse the last one; e.g. three scales and
        // evolution 5 give index 4, which is clamped to 2.
        if (petData.mScale.Count <= scaleIndex)
        {
            scaleIndex = petData.mScale.Count - 1;
        }      
        LogicSystem.LogicCore logicCore = gameObject.GetComponent<LogicSystem.LogicCore>();
        // The scale goes to the logic core rather than to the transform.
        logicCore.mfScale = petData.mScale[scaleIndex];

        // Apply navmesh float height.
        NavMeshAgent navMeshAgent = GetComponent<NavMeshAgent>();
        if (navMeshAgent != null)
        {
            navMeshAgent.baseOffset = mPetData.mFloatHeight;
        }

        // The speech dialogue is shown only in the level with id VanityCloset; mSpeechDialogue
        // must be assigned in both cases.
        if (GameSingletons.GetInstance().GetCurrentLevelID() == "VanityCloset")
        {
            mSpeechDialogue.gameObject.SetActive(true);
        }
        else
        {
            mSpeechDialogue.gameObject.SetActive(false);
        }
        
    }

    /// <summary>
    /// Recomputes the level from stored experience on each call; nothing is cached.
    /// </summary>
    public int GetLevel()
    {
        int experience = PlayerEntitlement.GetPlayerEntitlement().GetPetExperience(mPetData.mSaveID);
        return mPetData.GetLevelForExperience(experience);
    }
}

public class PetData
{
    public class EvolutionData
    {
        public int price = 0;
        public List<string> enabledAssets = null;
    }

    public class LevelUpData
    {
        public int experience = 0;
        public int value = 0;
        public float chargeTime = 0f;
        /// <summary>
        /// This default of one is also what GetMaxProjectilesAtLevel returns for a level with no
        /// entry.
        /// </summary>
        public int maxProjectiles = 1;
    }

    public enum ePetAttribute
    {
        kDamage,
        kGoldDrop,
        kHeal,
    }

    public string mID = null;
    public int mSaveID = 0;

    // Name for use in the UI.
    public string mName = null;

    public int mPrice = 0;

    // Represents the type of gem to use. This is now always going to be a rainbow gem type.
    public Pickup.eType mFeedGemType;

    public string mDescription = null;

    // Asset path used for the pet itself
    public string mAssetPath = null;

    public string mActiveFxPath = null;

    public string mPortraitSpriteName = null;

    public float mFloatHeight = 0f;

    //
    // Capabilities of this pet at ea level.
    //
    public List<float> mScale;

    // Asset path used for the closet and pet buy window i.e. just the model for this pet.
    public string mClosetAssetPath = null;
    public List<float> mClosetScale;
    public List<float> mClosetYOffset;
    public Vector3 mClosetRotation;
    public ePetAttribute mPetAttribute = ePetAttribute.kDamage;
    public Color mPetColor;

    // Key is blueprint is at what level
    public Dictionary<int, EvolutionData> mEvolution = new Dictionary<int, EvolutionData>();

    // Key is what levl it unlocks at.
    // Experience needed to get to this level.
    public Dictionary<int, LevelUpData> mLevelUpData = new Dictionary<int, LevelUpData>();

    int mMaxLevel = 0;

    /// <summary>
    /// Registry keyed by mID; mPetOrder keeps registration order for index lookups and
    /// previous/next navigation.
    /// </summary>
    static Dictionary<string, PetData> mPetDatas = new Dictionary<string, PetData>();
    static List<string> mPetOrder = new List<string>();

    /// <summary>
    /// Stores pd under its id, appends it to the browsing order and caches its max level.
    /// mLevelUpData must be filled before registering, because CalcMaxLevel runs only here.
    /// </summary>
    public static void RegisterPetData(PetData pd)
    {
        mPetDatas[pd.mID] = pd;
        mPetOrder.Add(pd.mID);

        pd.CalcMaxLevel();
    }

    public static PetData GetPetData(string petID)
    {
        if (petID != null)
        {
            if (mPetDatas.ContainsKey(petID))
            {
                return mPetDatas[petID];
            }
        }
        return null;
    }

    /// <summary>
    /// Linear search over registered pets that returns the first match in dictionary enumeration
    /// order, or null.
    /// </summary>
    public static PetData GetPetDataBySaveID(int saveID)
    {
        foreach (string s in mPetDatas.Keys)
        {
            PetData pd = mPetDatas[s];
            if (pd.mSaveID == saveID)
            {
                return pd;
            }
        }
        return null;
    }
    public static int GetNumPets()
    {
        return mPetOrder.Count;
    }
    public static int GetPetIndex(string petID)
    {
        return mPetOrder.IndexOf(petID);
    }
    /// <summary>
    /// Requires at least one registered pet.
    /// </summary>
    public static string GetFirstPet()
    {
        return mPetOrder[0];
    }
    public static string GetLastPet()
    {
        return mPetOrder[mPetOrder.Count - 1];
    }
    /// <summary>
    /// Returns null for a null id or for the first pet in the order.
    /// </summary>
    public static string GetPrevPet(string petID)
    {
        if (petID != null)
        {
            int index = mPetOrder.IndexOf(petID);
            if (index != 0)
            {
                return mPetOrder[index - 1];
            }
        }

        return null;
    }
    /// <summary>
    /// Returns null for a null id or for the last pet in the order.
    /// </summary>
    public static string GetNextPet(string petID)
    {
        if (petID != null)
        {
            int index = mPetOrder.IndexOf(petID);
            if (index != mPetOrder.Count - 1)
            {
                return mPetOrder[index + 1];
            }
        }

        return null;
    }

    /// <summary>
    /// Finds the largest key l whose experience threshold exp has reached and returns l + 1, or 1
    /// if none is reached. Example with thresholds {1: 100, 2: 250}: exp 0 gives 1, exp 100 gives
    /// 2, exp 249 gives 2 and exp 300 gives 3. Keys are compared by value, so dictionary order does
    /// not matter.
    /// </summary>
    public int GetLevelForExperience(int exp)
    {
        int retLevel = 0;
        foreach (int l in mLevelUpData.Keys)
        {
            LevelUpData levelData = mLevelUpData[l];
            int expNeeded = levelData.experience;

            if (exp >= expNeeded)
            {
                if (retLevel < l)
                {
                    retLevel = l;
                }
            }
        }
        return retLevel + 1;
    }

    /// <summary>
    /// Returns -1 when the level has no entry.
    /// </summary>
    public int GetExperienceNeededForLevel(int level)
    {
        if (mLevelUpData.ContainsKey(level))
        {
            return mLevelUpData[level].experience;
        }
        return -1;
    }

    public float GetChargeTimeAtLevel(int level)
    {
        if (mLevelUpData.ContainsKey(level))
        {
            return mLevelUpData[level].chargeTime;
        }
        return 0f;
    }

    public int GetValueAtLevel(int level)
    {
        if (mLevelUpData.ContainsKey(level))
        {
            return mLevelUpData[level].value;
        }
        return 0;
    }

    public int GetMaxProjectilesAtLevel(int level)
    {
        if (mLevelUpData.ContainsKey(level))
        {
            return mLevelUpData[level].maxProjectiles;
        }
        return 1;
    }

    /// <summary>
    /// Largest key in mLevelUpData as cached by RegisterPetData; 0 for an unregistered pet or an
    /// empty table.
    /// </summary>
    public int GetMaxLevel()
    {
        return mMaxLevel;
    }

    void CalcMaxLevel()
    {
        mMaxLevel = 0;
        foreach (int l in mLevelUpData.Keys)
        {
            if (l > mMaxLevel)
            {
                mMaxLevel = l;
            }
        }
    }

    // Returns true if the current experience level is an evolution level.  The pet can't level up from exp unless we pay
    // for that evolution and evolvePrice gets set to the amount of gems needed to evovle.
    public bool IsAtEvolution(int experience, out int evolvePrice)
    {
        // The pet is at an evolution when its experience exactly equals the threshold that
        // produced its current level and that level has an evolution entry. Example: with
        // mLevelUpData[2].experience 250 and a higher next threshold, exp 250 gives level 3, so
        // this returns true with the price if mEvolution has key 3; exp 251 returns false.
        evolvePrice = 0;
        int currentLevel = GetLevelForExperience(experience);
        int previousLevelExp = 0;        
        // Level 1 has no preceding entry, so its experience is compared against 0.
        if (currentLevel >= 2)
        {
            previousLevelExp = mLevelUpData[currentLevel - 1].experience;
        }
        if (experience == previousLevelExp)
        {
            if (mEvolution.ContainsKey(currentLevel))
            {
                evolvePrice = mEvolution[currentLevel].price;
                return true;
            }
        }
        return false;
    }

    // The level up gems needed to reach the next evolution upgrade
    public int GemsRemainingForNextEvolution(int experience)
    {
        // Returns the experience left until the nearest upcoming evolution, or -1 if the pet is
        // already at or past every evolution. An evolution keyed e triggers at the threshold
        // mLevelUpData[e - 1], which needs an entry. Example: with evolutions at 3 and 6, level 2,
        // exp 180 and mLevelUpData[2] = 250, the result is 70.
        int diff = -1;
        int currentLevel = GetLevelForExperience(experience);
        foreach (int evoLevel in mEvolution.Keys)
        {
            int triggerLevel = evoLevel - 1;
            if (currentLevel <= triggerLevel)
            {
                int expRemaining = mLevelUpData[triggerLevel].experience - experience;
                if ((expRemaining < diff) || (diff == -1))
                {
                    diff = expRemaining;
                }
            }
        }
        return diff;
    }

    /// <summary>
    /// Starts at 1 and adds one for each evolution key at or below the current level, then
    /// subtracts one while exactly on an evolution threshold. Example: with evolutions at 3 and 6,
    /// level 3 on its threshold gives 1, and one more experience point gives 2.
    /// </summary>
    public int GetCurrentEvolution(int experience)
    {
        int evolution = 1;
        int currentLevel = GetLevelForExperience(experience);
        foreach (int evoLevel in mEvolution.Keys)
        {
            if (currentLevel >= evoLevel)
            {
                evolution++;
            }
        }

        int priceToEvove = 0;
        bool atEvolutionStage = IsAtEvolution(experience, out priceToEvove);
        if (atEvolutionStage)
        {
            evolution--;
        }

        return evolution;
    }

    /// <summary>
    /// Equals mEvolution.Count + 1.
    /// </summary>
    public int GetMaxEvolution()
    {
        int maxEvolution = 1;
        foreach (int evoLevel in mEvolution.Keys)
        {
            maxEvolution++;
        }
        return maxEvolution;
    }
}
