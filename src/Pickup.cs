/*
 * Defines collectible world items and how they are spawned and collected. A type enum is split
 * into value ranges that map by offset to string IDs for buffs, attacks, vanity items and gems.
 * Spawning helpers instantiate prefabs under a shared root and launch them with a random Bounce.
 * Each Pickup spins and, if auto pickup is on, waits two seconds, then flies toward and shrinks
 * into the nearest player. On trigger contact with a player it applies its type (sound, experience
 * scaling, scroll and tablet entitlement, reward windows), credits one or all players and destroys
 * itself. PickupData is a static registry from pickup ID to asset path, and PickupGateKey
 * retargets the flight to the nearest locked gate.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Pickup : MonoBehaviour
{
    #region Enums

    /// <summary>
    /// Values form half-open ranges, with Min inclusive and Max exclusive, starting at 5000, 10000
    /// and 20000. The lookup methods index a string table with the type minus Min, so adding a
    /// member inside a range needs a matching table entry at the same position.
    /// </summary>
    public enum eType
    {
        /// <summary>
        /// kBuffMin and kBuffArmor share 5000, so the eleven buffs run from 5000 to 5010 and
        /// kBuffMax is 5011.
        /// </summary>
        kBuffMin = 5000,

        kBuffArmor = 5000,
        kBuffInvincibility,
        kBuffDamageBonus,
        kBuffGoldEnemyDrop,
        kBuffExpBonus,
        kBuffRefreshCoolDown,
        kBuffSpeedUpCoolDown,
        kBuffRegen,
        kBuffHeal,
        kBuffGoldBonus,
        kBuffShardsBonus,

        kBuffMax,

        /// <summary>
        /// Seventeen attacks run from 10000 to 10016, so kAttackMax is 10017, matching the
        /// seventeen entries of sAttackTypeToAttackID.
        /// </summary>
        kAttackMin = 10000,

        kHanumanAttack1 = 10000,
        kHanumanAttack2,
        kHanumanAttack3,
        kHanumanAttack4,

        kRamaAttack1,
        kRamaAttack2,
        kRamaAttack3,
        kRamaAttack4,
        kRamaPoisonCharge,

        kMahiravanaAttack1,
        kMahiravanaAttack2,
        kMahiravanaAttack3,
        kMahiravanaAttack4,

        kSugrivaAttack1,
        kSugrivaAttack2,
        kSugrivaAttack3,
        kSugrivaAttack4,

        kAttackMax,

        /// <summary>
        /// Fifty-four vanity items run from 20000 to 20053. The Helmet, Staff or Bow, and Outfit
        /// order differs between sets and must be mirrored exactly in sVanityTypeToVanityID.
        /// </summary>
        kVanityMin = 20000,
        kHanumanFireHelmet = 20000,
        kHanumanFireOutfit,
        kHanumanFireBracers,

        kHanumanWindHelmet,
        kHanumanWindOutfit,
        kHanumanWindBracers,

        kHanumanBearHelmet,
        kHanumanBearOutfit,
        kHanumanBearBracers,

        kMahiravanaBoneHelmet,
        kMahiravanaBoneOutfit,
        kMahiravanaBoneStaff,

        kMahiravanaDarknessHelmet,
        kMahiravanaDarknessOutfit,
        kMahiravanaDarknessStaff,

        kMahiravanaMetalHelmet,
        kMahiravanaMetalOutfit,
        kMahiravanaMetalStaff,

        kMahiravanaBasicGoldHelmet,
        kMahiravanaBasicGoldStaff,
        kMahiravanaBasicGoldOutfit,

        kMahiravanaBasicRubyHelmet,
        kMahiravanaBasicRubyStaff,
        kMahiravanaBasicRubyOutfit,

        kMahiravanaBasicEmeraldHelmet,
        kMahiravanaBasicEmeraldStaff,
        kMahiravanaBasicEmeraldOutfit,

        kMahiravanaBasicAmethystHelmet,
        kMahiravanaBasicAmethystStaff,
        kMahiravanaBasicAmethystOutfit,

        kRamaFireHelmet,
        kRamaFireBow,
        kRamaFireOutfit,

        kRamaPoisonHelmet,
        kRamaPoisonBow,
        kRamaPoisonOutfit,

        kRamaLightningHelmet,
        kRamaLightningBow,
        kRamaLightningOutfit,

        kRamaBasicGoldHelmet,
        kRamaBasicGoldBow,
        kRamaBasicGoldOutfit,

        kRamaBasicAmethystHelmet,
        kRamaBasicAmethystBow,
        kRamaBasicAmethystOutfit,

        kRamaBasicEmeraldHelmet,
        kRamaBasicEmeraldBow,
        kRamaBasicEmeraldOutfit,

        kRamaBasicRubyHelmet,
        kRamaBasicRubyBow,
        kRamaBasicRubyOutfit,

        kSugrivaIceTrunk,
        kSugrivaEarthTrunk,
        kSugrivaLightTrunk,
        kVanityMax,

        /// <summary>
        /// GetTypeByGemID returns kInvalid (-1) for an unknown ID. Numbering then restarts at 0, so
        /// these small values never collide with the ranges above.
        /// </summary>
        kInvalid = -1,

        kExperience = 0,
        kHealth,
        kGoldCoin,
        kGateKey,
        kFireGodRoomKey,

        /// <summary>
        /// Shards take 5 to 7 and level 3 gems take 8 to 10, so kGemMax is 11. kGemShardMax is 8,
        /// the same value as kGemLevel3Damage.
        /// </summary>
        kGemMin = 5,
        kGemShardDamage = 5,
        kGemShardHealth,
        kGemShardLoot,
        kGemShardMax,

        kGemLevel3Damage = 8,
        kGemLevel3Health,
        kGemLevel3Loot,
        kGemMax,

        /// <summary>
        /// For these two types, miValue is the encyclopedia entry ID rather than an amount.
        /// </summary>
        kSecretScroll = 25,
        kTablet,

        // Other names callers use: the single pickups and the inclusive first/last of each range.
        Coin = kGoldCoin,
        /// <summary>
        /// kMana equals kExperience (0), so a pickup typed either way takes the experience paths in
        /// GetDestination and OnTriggerEnter.
        /// </summary>
        kMana = kExperience,
        kBuffFirstType = kBuffMin,
        kBuff_selfish_shooter = kBuffMax - 1,
        kGem_Attack_Flip_Jar = kAttackMin,
        /// <summary>
        /// The last-of-range members are Max minus 1, so they stay inclusive when a member is added
        /// at the end of a range; this one is 10016.
        /// </summary>
        kGem_Attack_Unlimited_Fireworks = kAttackMax - 1,
        kGem_Vanity_Mohawk_Swan_Float = kVanityMin,
        kGem_Vanity_Shroom_1_Outfit = kVanityMax - 1,
        kFirstGem = kGemMin,
        kLastGem = kGemMax - 1,
    }

    /// <summary>
    /// One entry per gem type of sGemTypeToGemID.
    /// </summary>
    public enum eGemType
    {
        /// <summary>
        /// Equals six: kGemMax (11) minus kGemMin (5).
        /// </summary>
        kGemTypeCount = eType.kGemMax - eType.kGemMin
    }

    #endregion

    #region Classes

    [Serializable]
    public class ItemDrop
    {
        public GameObject prefab;
        public int count;
        public int maxCount;    // when this is greater than 0, will take a random value between count and maxCount. This is designed for those uses who doesn't want to edit the data in the scene.
    }
    [Serializable]
    public class ItemDropSlotMachine
    {
        /// <summary>
        /// PullSlots passes this ID to SlotMachine.PullSlot, once per spawn.
        /// </summary>
        public string slotMachineID;
        public int count;
        public int maxCount;    // same with the one in ItemDrop.
    }

    #endregion

    #region Constants

    /// <summary>
    /// This is 9 units squared, used as the squared range passed to getClosestPlayerToPoint.
    /// </summary>
    private const float kAutoPickupDistanceSq = 81;
    /// <summary>
    /// Update multiplies this starting speed by 1.5 every flight frame up to kMaxFlySpeedPerSecond,
    /// so the growth depends on frame count, not elapsed time.
    /// </summary>
    private const float kFlySpeedPerSecond = 5;
    private const float kMaxFlySpeedPerSecond = 30;
    /// <summary>
    /// Seconds after spawn before an auto pickup starts flying; the Bounce launch plays out during
    /// this time.
    /// </summary>
    private const float kAutoPickupDelaySeconds = 2;

    #endregion

    #region Member Variables

    /// <summary>
    /// Chooses the branch in OnTriggerEnter and which ID table, if any, the type maps to.
    /// </summary>
    public Pickup.eType meType;
    /// <summary>
    /// For most types this is the amount handed to pickupCollected; for kSecretScroll and kTablet
    /// it is the encyclopedia entry ID.
    /// </summary>
    public int miValue;
    public GameObject mPickupFx;
    public GameObject mTrailFx;

    /// <summary>
    /// Degrees of yaw added per second in Update; zero turns spinning off.
    /// </summary>
    public float mfRotationSpeed = 150;
    /// <summary>
    /// When set, Update moves the pickup toward GetDestination after the delay; when clear, it is
    /// collected only by a player walking into its trigger.
    /// </summary>
    public bool mAutoPickup = false;
    /// <summary>
    /// Event name fired after collection. The scroll, tablet and vanity branches pass it to the
    /// reward window and clear it first.
    /// </summary>
    public string mEventOnPickup;

    /// <summary>
    /// When set, Update destroys this pickup once the local player owns the attack that meType maps
    /// to.
    /// </summary>
    public bool mCheckOwnership;

    #endregion

    /// <summary>
    /// Indexed by the type minus kBuffMin, so entry 0 belongs to kBuffArmor (5000).
    /// </summary>
    private static string[] sBuffToBuffID = 
        {"armorbuff", "invincibilitybuff", "damagebuff", "golddropbuff", "expbonusbuff", 
       "cooldownrefreshbuff", "cooldownspeedbuff", "regenbuff", "healbuff", "goldbonusbuff", "shardbonusbuff", "rama_fire_summon_damagebuff"};

    /// <summary>
    /// Indexed by the type minus kAttackMin; Update's ownership check also gets its ID through this
    /// table.
    /// </summary>
    private static string[] sAttackTypeToAttackID =
        { "hanuman_attack_1", "hanuman_attack_2", "hanuman_attack_3", "hanuman_attack_4",
          "rama_attack_1", "rama_attack_2", "rama_attack_3", "rama_attack_4", "rama_poison_charge",
          "mahiravana_special_attack_1", "mahiravana_special_attack_2", "mahiravana_special_attack_3", "mahiravana_special_attack_4",
          "sugriva_attack_1", "sugriva_attack_2", "sugriva_attack_3", "sugriva_attack_4"};

    /// <summary>
    /// Indexed by the type minus kVanityMin: kHanumanWindHelmet (20003) reads entry 3,
    /// hanuman_wind_helmet.
    /// </summary>
    private static string[] sVanityTypeToVanityID = 
        {"hanuman_fire_helmet", "hanuman_fire_outfit", "hanuman_fire_bracer",
         "hanuman_wind_helmet", "hanuman_wind_outfit", "hanuman_wind_bracer",
         "hanuman_bear_helmet", "hanuman_bear_outfit", "hanuman_bear_bracer",
         "mahiravana_bone_helmet", "mahiravana_bone_outfit", "mahiravana_bone_weapon",
         "mahiravana_darkness_helmet", "mahiravana_darkness_outfit", "mahiravana_darkness_weapon",
         "mahiravana_metal_helmet", "mahiravana_metal_outfit", "mahiravana_metal_weapon",
         "mahiravana_basic_gold_helmet", "mahiravana_basic_gold_weapon", "mahiravana_basic_gold_outfit",
         "mahiravana_basic_ruby_helmet", "mahiravana_basic_ruby_weapon", "mahiravana_basic_ruby_outfit",
         "mahiravana_basic_emerald_helmet", "mahiravana_basic_emerald_weapon", "mahiravana_basic_emerald_outfit",
         "mahiravana_basic_amethyst_helmet", "mahiravana_basic_amethyst_weapon", "mahiravana_basic_amethyst_outfit",
         "rama_fire_helmet", "rama_fire_bow", "rama_fire_outfit",
         "rama_poison_helmet", "rama_poison_bow", "rama_poison_outfit",
         "rama_lightning_helmet", "rama_lightning_bow", "rama_lightning_outfit",
         "rama_basic_gold_helmet", "rama_basic_gold_bow", "rama_basic_gold_outfit",
         "rama_basic_amethyst_helmet", "rama_basic_amethyst_bow", "rama_basic_amethyst_outfit",
         "rama_basic_emerald_helmet", "rama_basic_emerald_bow", "rama_basic_emerald_outfit",
         "rama_basic_ruby_helmet", "rama_basic_ruby_bow", "rama_basic_ruby_outfit",
         "sugriva_ice_weapon", "sugriva_earth_weapon", "sugriva_light_weapon", 
    };

    /// <summary>
    /// Counts down in Update; it is per instance, so each spawned pickup waits its own two seconds.
    /// </summary>
    private float mfAutoPickupDelay = kAutoPickupDelaySeconds;
    /// <summary>
    /// Grows each flight frame and is never reset, so a pickup that loses its target resumes at the
    /// speed it had reached.
    /// </summary>
    private float mfFlySpeed = kFlySpeedPerSecond;


    /// <summary>
    /// Indexed by the type minus kGemMin; GetTypeByGemID searches it in the other direction.
    /// </summary>
    private static string[] sGemTypeToGemID = 
        { "gem_shard_damage",   "gem_shard_health", "gem_shard_loot", 
          "gem_level3_damage",  "gem_level3_health", "gem_level3_loot", 
        };

    /// <summary>
    /// Captured in Start; the fly-in shrink lerps from this scale down to zero.
    /// </summary>
    Vector3 mOriginalScale;
    /// <summary>
    /// Held at 0 during the delay, then advanced by twice deltaTime while flying, so the pickup
    /// reaches zero size after half a second of flight.
    /// </summary>
    float mScaleT = 0.0f;

    // kSecretScroll pickup can be replaced with a gold statue
    private bool mReplaceSecretScrollCheck = false;

    /// <summary>
    /// The Bounce that SpawnPickupInternal adds, or null if this pickup was not created through it;
    /// Update disables it when the delay ends.
    /// </summary>
    private Bounce mBounce;
    /// <summary>
    /// Shared parent for spawned pickups, fetched again on every spawn.
    /// </summary>
    static private GameObject sPickupRootGO;

    #region Static Methods

    /// <summary>
    /// When maxCount is nonzero the count is random with both ends inclusive, because integer
    /// Random.Range excludes its upper bound: count 2 with maxCount 4 gives 2, 3 or 4. Each pickup
    /// spawns with identity rotation whatever rot holds.
    /// </summary>
    public static void SpawnPickups(ItemDrop[] itemDrops, Vector3 pos, Quaternion rot)
    {
        int iDropsCount = itemDrops.Length;
        for (int i = 0; i < iDropsCount; ++i)
        {
            int iPickupCount = itemDrops[i].count;
            if (itemDrops[i].maxCount != 0)
            {
                iPickupCount = UnityEngine.Random.Range(iPickupCount, itemDrops[i].maxCount + 1);
            }
            Pickup.SpawnPickup(iPickupCount, itemDrops[i].prefab, pos, Quaternion.identity);
        }
    }

    /// <summary>
    /// Spawns count copies of the prefab; a zero or negative count spawns nothing.
    /// </summary>
    public static void SpawnPickup(int count, GameObject prefab, Vector3 pos, Quaternion rot)
    {
        sPickupRootGO = GameSingletons.GetInstance().GetPickupRootGO();
        for (int i = 0; i < count; ++i)
        {
            SpawnPickupInternal(prefab, pos, rot);
        }
    }

    /// <summary>
    /// Resolves the ID to an asset path through PickupData, falling back to the first vanity asset
    /// path, then loads the prefab from Resources and spawns it. Returns the instance only when
    /// count is 1. A larger count spawns every copy and returns null, and an empty or unresolved ID
    /// spawns nothing and returns null.
    /// </summary>
    public static GameObject SpawnPickup(int count, string pickupID, Vector3 pos, Quaternion rot)
    {
        if (!string.IsNullOrEmpty(pickupID))
        {
            for (int i = 0; i < count; ++i)
            {
                string assetPath = string.Empty;

                PickupData pickupData = PickupData.GetPickupData(pickupID);
                if (pickupData != null)
                {
                    assetPath = pickupData.mAssetPath;
                }
                else
                {
                    VanityInfo vanityInfo = VanityInfo.GetVanityInfoByID(pickupID);
                    if (vanityInfo != null)
                    {
                        assetPath = vanityInfo.mAssetPaths[0];
                    }
                }

                // An empty path means neither registry knew the ID, so this copy is skipped.
                if (assetPath != string.Empty)
                {
                    GameObject prefab = Resources.Load(assetPath) as GameObject;
                    GameObject go = SpawnPickupInternal(prefab, pos, rot);
                    if (count == 1)
                    {
                        return go;
                    }
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Instantiates under the pickup root and adds a fresh Bounce with a random launch: x and z
    /// between -3 and 3 and upward y between 15 and 18, so drops fan out around pos.
    /// </summary>
    private static GameObject SpawnPickupInternal(GameObject prefab, Vector3 pos, Quaternion rot)
    {
        sPickupRootGO = GameSingletons.GetInstance().GetPickupRootGO();

        GameObject pickup_go = (GameObject)UnityEngine.Object.Instantiate(prefab, pos, rot);
        pickup_go.transform.parent = sPickupRootGO.transform;

        Bounce bounce = pickup_go.AddComponent<Bounce>() as Bounce;
        bounce.startVelocity = new Vector3(UnityEngine.Random.value * 6 - 3, UnityEngine.Random.value * 3 + 15, UnityEngine.Random.value * 6 - 3);
        bounce.gravity = 1.25f;

        return pickup_go;
    }

    /// <summary>
    /// Uses the same inclusive random count as ItemDrop, but only when maxCount is positive. Each
    /// pull's loot ID and count go to the string SpawnPickup, so a loot ID that neither registry
    /// knows spawns nothing.
    /// </summary>
    public static void PullSlots(ItemDropSlotMachine idsm, Vector3 pos, StatAttribute.AggregateData statData)
    {
        int iSpawnCount = idsm.count;
        if (idsm.maxCount > 0)
        {
            iSpawnCount = UnityEngine.Random.Range(iSpawnCount, idsm.maxCount + 1);
        }
        for (int i = 0; i < iSpawnCount; ++i)
        {
            SlotMachine.LootData lootData = SlotMachine.PullSlot(idsm.slotMachineID, statData);
            string lootID = lootData.lootID;
            int count = lootData.count;
            Pickup.SpawnPickup(count, lootID, pos, Quaternion.identity);
        }
    }

    /// <summary>
    /// Returns the table ID for a buff type, and an empty string for any type outside kBuffMin to
    /// kBuffMax - 1.
    /// </summary>
    public static string GetBuffIDByType(Pickup.eType type)
    {
        if (type >= eType.kBuffMin && type < eType.kBuffMax)
            return sBuffToBuffID[(int)(type - eType.kBuffMin)];

        return string.Empty;
    }

    /// <summary>
    /// Same range-offset lookup as GetBuffIDByType: kRamaPoisonCharge (10008) gives
    /// rama_poison_charge.
    /// </summary>
    public static string GetAttackIDByType(Pickup.eType type)
    {
        if (type >= eType.kAttackMin && type < eType.kAttackMax)
            return sAttackTypeToAttackID[(int)(type - eType.kAttackMin)];

        return string.Empty;
    }

    public static string GetVanityIDByType(Pickup.eType type)
    {
        if (type >= eType.kVanityMin && type < eType.kVanityMax)
            return sVanityTypeToVanityID[(int)(type - eType.kVanityMin)];

        return string.Empty;
    }

    /// <summary>
    /// kGemLevel3Loot (10) reads entry 5, gem_level3_loot.
    /// </summary>
    public static string GetGemIDByType(Pickup.eType type)
    {
        if (type >= eType.kGemMin && type < eType.kGemMax)
            return sGemTypeToGemID[(int)(type - eType.kGemMin)];

        return string.Empty;
    }

    /// <summary>
    /// Linear search where a match at index i maps back to i + 5: gem_level3_health at index 4
    /// gives kGemLevel3Health (9). An unknown or null ID gives kInvalid.
    /// </summary>
    public static Pickup.eType GetTypeByGemID(string id)
    {
        for (int i = 0; i < sGemTypeToGemID.Length; ++i)
        {
            string gemID = sGemTypeToGemID[i];
            if (gemID == id) return (eType)(i + eType.kGemMin);
        }
        return eType.kInvalid;
    }

    #endregion

    #region Monobehavior Functions

    /// <summary>
    /// Virtual so that PickupGateKey can run this setup first and then choose its gate.
    /// </summary>
    protected virtual void Start()
    {
        // I feel like this shouldn't be this complicated...but Unity is being a
        // real herp derp forcing all OneShotPrefabs to be a root GameObject
        if (mTrailFx != null)
        {
            // The trail is spawned as its own object and then parented, so it moves and spins with
            // the pickup.
            GameObject go = Utils.spawnOneShotPrefab(mTrailFx, transform.localPosition, Vector3.zero, 0);
            go.transform.parent = transform;
        }

        mBounce = this.gameObject.GetComponent<Bounce>();
        if (mBounce != null)
        {
            // Stores the ground height minus the spawn height plus 1: ground at y 0 and a pickup
            // spawned at y 5 give -4.
            mBounce.floorHeight = GameManager.GetInstance().GetGroundPosAt(transform.position).y - transform.position.y + 1;
        }

        mOriginalScale = transform.localScale;
    }

    void Update()
    {
        // Must come first: when the scroll has been swapped for a statue, this object is already
        // queued for destruction and the rest of the frame is skipped.
        if (IsPickedUpSecretScroll())
        {
            return;
        }

        // Rotate to draw attention!
        if (mfRotationSpeed != 0)
        {
            Vector3 rot = transform.localEulerAngles;
            rot.y += mfRotationSpeed * Time.deltaTime;
            transform.localEulerAngles = rot;
        }

        if (mAutoPickup)
        {
            // When first spawned we delay briefly so the player doesn't automatically 
            // collect it as soon as it spawns!
            if (mfAutoPickupDelay > 0.0f)
            {
                // Counts down the delay; in the frame it crosses zero, Bounce is disabled so its
                // launch no longer updates while the pickup flies.
                mfAutoPickupDelay -= Time.deltaTime;

                if(mfAutoPickupDelay <= 0.0f && null != mBounce )
                {
                    mBounce.enabled = false;
                }
                mScaleT = 0;
            }

            if (mfAutoPickupDelay <= 0.0f)
            {
                Vector3 target = Vector3.zero;
                // The override chooses the target; with no player in range dest is null and the
                // pickup stays in place.
                Transform dest = GetDestination(ref target);

                if (dest != null)
                {
					Vector3 position = transform.position;
                    Vector3 dir = Utils.direction(position, target);
                    // Speed grows 1.5 times per frame and caps at 30: 5, 7.5, 11.25, 16.9, 25.3,
                    // then 30 from the sixth flight frame on.
                    position += dir * mfFlySpeed * Time.deltaTime;
                    mfFlySpeed *= 1.5f;
                    mfFlySpeed = Mathf.Min(mfFlySpeed, kMaxFlySpeedPerSecond);

                    transform.position = position;
                    // Lerp clamps mScaleT to 1, so the scale stays at zero after half a second of
                    // flight.
                    transform.localScale = Vector3.Lerp(mOriginalScale, Vector3.zero, mScaleT);
                    mScaleT += Time.deltaTime * 2.0f;
                }
            }
        }

        if (mCheckOwnership)
        {
            PlayerBase player = PlayerManager.GetInstance().GetLocalPlayerBase();
            if (player != null)
            {
                // Non-attack types pass an empty ID here.
                string id = GetAttackIDByType(meType);
                if (player.IsAttackOwned(id))
                {
                    UnityEngine.Object.Destroy(this.gameObject);
                }
            }
        }

    }

    /// <summary>
    /// Runs its check only once per pickup, on the first Update. If the scroll is already owned, it
    /// places a pickup_goldstatue on the ground, credits a secret to the tally, gives the statue
    /// the scroll's parent and yaw, and destroys this object. Returns true only in that case.
    /// </summary>
    private bool IsPickedUpSecretScroll()
    {
        // kSecretScroll pickup can be replaced with a gold statue
        if (!mReplaceSecretScrollCheck)
        {
            mReplaceSecretScrollCheck = true;

            if (meType == Pickup.eType.kSecretScroll
                && PlayerEntitlement.GetPlayerEntitlement().IsEncyclopediaDataOwned(miValue))
            {
                Vector3 vec3 = GameManager.GetInstance().GetGroundPosAt(this.transform.position);
                GameObject pickup_go = Pickup.SpawnPickup(1, "pickup_goldstatue", vec3, Quaternion.identity);

                // SpawnPickupInternal always adds a Bounce; turning it off keeps the statue where
                // it was placed.
                Bounce bounce = pickup_go.GetComponent<Bounce>();
                if (bounce != null)
                {
                    bounce.enabled = false;
                }

                TallyScreenWindow tally = UIManager.GetInstance().GetTallyScreenWindow();
                tally.AddSecret(true);

                Transform parentTransform = this.transform.parent;
                pickup_go.transform.parent = parentTransform;

                // Only yaw is copied, so the statue stands upright even if the scroll was tilted.
                Vector3 rotation = this.transform.localEulerAngles;
                rotation.x = 0;
                rotation.z = 0;
                pickup_go.transform.localEulerAngles = rotation;

                UnityEngine.Object.Destroy(this.gameObject);

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Experience uses the squared debug cheat distance and every other type uses 9 units. The
    /// target sits 4 units above the closest player, and the returned transform is null when no
    /// player is in range.
    /// </summary>
    protected virtual Transform GetDestination(ref Vector3 target)
    {
        float MaxDistSq = kAutoPickupDistanceSq;
        if (meType == eType.kExperience)
        {
            MaxDistSq = DebugCheats.experiencePickupDist * DebugCheats.experiencePickupDist;
        }

        Transform dest = PlayerManager.GetInstance().getClosestPlayerToPoint(transform.position, MaxDistSq);
        if (dest != null)
        {
            target = dest.position;
            target.y += 4;
        }
        return dest;
    }

    /// <summary>
    /// Reacts only to colliders on a player layer. Experience, gold and gems are shared and
    /// credited to all players; other types go to the touching player's PlayerBase. After the type
    /// branch it spawns the pickup effect, fires mEventOnPickup and destroys the pickup.
    /// </summary>
    void OnTriggerEnter(Collider other)
    {
        if (ObjectLayer.IsPlayerLayer(other.gameObject.layer))
        {
            bool bSharedPickup = false;

            if (meType == Pickup.eType.kHealth)
            {
                SoundBank.playSound(transform.position, 141, 1.0f, 0, false);
            }
            else if (meType == Pickup.eType.kExperience)
            {
                bSharedPickup = true;
                SoundBank.playSound(transform.position, 142, 1.0f, 0, false);
                // Scales by the global multiplier and rounds half up: 10 at 1.25 gives 12.5 + 0.5,
                // truncated to 13. The scaled value replaces miValue before it is handed on.
                miValue = (int)((float)miValue * GlobalData.enemyExperienceMultiplier + 0.5f);
            }
            else if (meType == Pickup.eType.kGoldCoin)
            {
                bSharedPickup = true;
                SoundBank.playSound(transform.position, 143, 1.0f, 0, false);
            }
            else if (meType >= eType.kGemMin && meType < eType.kGemMax)
            {
                bSharedPickup = true;
                SoundBank.playSound(transform.position, 213, 1.0f, 0, false);
            }
            else if (meType == Pickup.eType.kSecretScroll)
            {
                SoundBank.playSound(transform.position, 120, 1.0f, false);
                PlayerEntitlement playerEntitlement = PlayerEntitlement.GetPlayerEntitlement();
                // Marks the scroll as owned; a later spawn of the same scroll is then swapped for
                // a statue by IsPickedUpSecretScroll.
                playerEntitlement.EntitleEncyclopediaData(miValue);


                // Utils.GetTransformTemp supplies the transform that carries the scale and tilt
                // passed to the reward window.
                Transform pickupWindowTrans = Utils.GetTransformTemp();
                pickupWindowTrans.localScale = new Vector3(0.125f, 0.125f, 0.125f);
                pickupWindowTrans.localEulerAngles = new Vector3(28, 0, 0);

                // Picks one of three messages: with an art path the window shows that art;
                // otherwise character data shows the character's full portrait; otherwise a
                // generic message appears with no image.
                string artPath = EncyclopediaData.GetArtPathFromScrollID(miValue);
                if (artPath != null)
                {
                    UIManager.GetInstance().ShowScrollRewardWindow(UIManager.GetInstance().CloseWindow,
                        gameObject,
                        pickupWindowTrans,

                        "You have found a " + GlobalData.goalTextColor + "Secret Art Parchment" + GlobalData.endTextColor
                        + "!" + '\n' + "View it in the " + GlobalData.noteTextColor + "Armory Cave" + GlobalData.endTextColor + "!",
                        mEventOnPickup, artPath

                    );
                }
                else
                {
                    EncyclopediaData.CharData charData = EncyclopediaData.GetCharDataFromScrollID(miValue);
                    if (charData != null)
                    {
                        string charName = charData.Name;
                        UIManager.GetInstance().ShowScrollRewardWindow(UIManager.GetInstance().CloseWindow,
                            gameObject,
                            pickupWindowTrans,

                            "You have found " + GlobalData.goalTextColor + charName + "'s Secret Lore Parchment" + GlobalData.endTextColor
                            + "!" + '\n' + "Read it in the " + GlobalData.noteTextColor + "Armory Cave" + GlobalData.endTextColor + "!",
                            mEventOnPickup, "UI/Art/FullPortraits/" + charData.FullPortrait

                        );
                    }
                    else
                    {
                        UIManager.GetInstance().ShowScrollRewardWindow(UIManager.GetInstance().CloseWindow,
                            gameObject,
							pickupWindowTrans, 

                            "You have found a " + GlobalData.goalTextColor + "Secret Parchment" + GlobalData.endTextColor
                            + "!" + '\n' + "See it in the " + GlobalData.noteTextColor + "Armory Cave" + GlobalData.endTextColor + "!",
                            mEventOnPickup
                        );

                    }
                }
                // Cleared after the window received it, so the TriggerEvent call below gets an
                // empty name instead of this one.
                mEventOnPickup = string.Empty;
            }
            else if (meType == Pickup.eType.kTablet)
            {
                SoundBank.playSound(transform.position, 120, 1.0f, false);
                PlayerEntitlement playerEntitlement = PlayerEntitlement.GetPlayerEntitlement();
                playerEntitlement.EntitleEncyclopediaData(miValue);

                Transform pickupWindowTrans = Utils.GetTransformTemp();
                // Tablets use a smaller scale and shift the window object down 15 units instead of
                // tilting it.
                pickupWindowTrans.localScale = new Vector3(0.085f, 0.085f, 0.085f);
                Vector3 tempPos = pickupWindowTrans.localPosition;
                tempPos.y -= 15;
                pickupWindowTrans.localPosition = tempPos;

                UIManager.GetInstance().ShowScrollRewardWindow(UIManager.GetInstance().CloseWindow,
                    gameObject,
                    pickupWindowTrans,

                    "You have found a " + GlobalData.goalTextColor + "Legendary Scroll" + GlobalData.endTextColor
                    + "!" + '\n' + "See it in the " + GlobalData.noteTextColor + "Armory Cave" + GlobalData.endTextColor + "!",
                    mEventOnPickup
                    );

                mEventOnPickup = string.Empty;
            }
            else if (meType >= eType.kVanityMin && meType < eType.kVanityMax)
            {
                SoundBank.playSound(transform.position, 120, 1.0f, false);

                VanityInfo vanityInfo = VanityInfo.GetVanityInfoByID(Pickup.GetVanityIDByType(meType));

                string name = vanityInfo.mName;

                string path;
                // A closet asset path, when set, is preferred over the first in-game asset path.
                if (vanityInfo.mClosetAssetPath != null)
                {
                    path = vanityInfo.mClosetAssetPath;
                }
                else
                {
                    path = vanityInfo.mAssetPaths[0];
                }
                GameObject pickupEquipGO = Resources.Load<GameObject>(path);
                pickupEquipGO = UnityEngine.Object.Instantiate<GameObject>(pickupEquipGO);

                // mMaterialReplaceWith and mMaterialToReplace are parallel lists. The material
                // loaded for entry i is cloned, renamed with a (Weapon) tag, and swapped onto the
                // material named by the last path segment of entry i, so a path such as
                // Materials/Sets/Metal targets Metal.
                for (int i = 0; i < vanityInfo.mMaterialReplaceWith.Count; ++i)
                {
                    Material mat = Resources.Load(vanityInfo.mMaterialReplaceWith[i]) as Material;
                    Utils.Assert(mat != null, "Material replace with not found: " + vanityInfo.mName + "\n");
                    mat = UnityEngine.Object.Instantiate(mat) as Material;
                    mat.name = mat.name.Replace("(Clone)", "(Weapon)(Clone)");
                    string[] parts = vanityInfo.mMaterialToReplace[i].Split('/');

                    Utils.swapMaterial(pickupEquipGO, parts[parts.Length - 1], mat);

                }

                Transform pickupWindowTrans = Utils.GetTransformTemp();
                pickupWindowTrans.localScale = vanityInfo.mRewardScale * Vector3.one;
                pickupWindowTrans.localPosition = vanityInfo.mRewardOffset;
                pickupWindowTrans.localEulerAngles = vanityInfo.mRewardRotation;

                // Unlike the scroll and tablet cases, the window receives the instantiated
                // equipment model rather than this pickup.
                UIManager.GetInstance().ShowScrollRewardWindow(UIManager.GetInstance().CloseWindow,
                        pickupEquipGO,
                        pickupWindowTrans,

                        "You have found the " + GlobalData.noteTextColor + name + GlobalData.endTextColor + "!" + '\n' + "Equip it in the " + GlobalData.noteTextColor + "Armory Cave" + GlobalData.endTextColor + "!",
                        mEventOnPickup);
                mEventOnPickup = string.Empty;
                // The window shows its own copy of the item.
                UnityEngine.Object.Destroy(pickupEquipGO);
            }

            if (bSharedPickup)
            {
                PlayerManager.GetInstance().pickupCollectedAllPlayers(meType, miValue);
            }
            else
            {
                PlayerBase player = other.gameObject.GetComponent<PlayerBase>();
                player.pickupCollected(meType, miValue);
            }

            if (mPickupFx != null)
            {
                Vector3 spawnLoc = transform.localPosition;
                spawnLoc.y += 1.0f;
                Utils.spawnOneShotPrefab(mPickupFx, spawnLoc, Vector3.zero, 2);
            }

            EventManager.GetInstance().TriggerEvent(mEventOnPickup, null);

            UnityEngine.Object.Destroy(gameObject.transform.gameObject);
        }
    }

    #endregion
}
/// <summary>
/// Static registry from pickup ID to Resources asset path, filled through RegisterPickupData and
/// read by the string overload of SpawnPickup.
/// </summary>
public class PickupData
{
    public string mID;
    public string mAssetPath;

    static Dictionary<string, PickupData> mPickupDatas = new Dictionary<string, PickupData>();

    public static void RegisterPickupData(PickupData pi)
    {
        // Dictionary.Add throws on a duplicate ID, so each ID can be registered only once.
        mPickupDatas.Add(pi.mID, pi);
    }

    public static PickupData GetPickupData(string id)
    {
        PickupData pickupData;
        // TryGetValue leaves the result null when the ID is absent, which makes SpawnPickup fall
        // back to vanity info.
        mPickupDatas.TryGetValue(id, out pickupData);
        return pickupData;
    }
}

/// <summary>
/// Derived version of Pickup used to base Gate Keys so we can customize movement behavior to always go to the right gate.
/// </summary>
public class PickupGateKey : Pickup
{
    #region Member Variables

    /// <summary>
    /// Set in Start to the nearest gate; GetDestination and the trigger check both use it.
    /// </summary>
    public GameObject Destination = null;

    #endregion

    #region Monobehavior Functions

    protected override void Start()
    {
        // The base setup first (trail, bounce floor, original scale); the closest gate is taken
        // from the spawn position.
        base.Start();
        // Chosen once from the spawn position and never revised.
        LockedGate closeGate = GameManager.GetInstance().GetClosestGateFromPos(this.transform.position);
        Destination = closeGate.gameObject;
    }

    #endregion

    #region Virtual Functions

    /// <summary>
    /// Ignores distance and the 4-unit lift, so the key always has a target. With mAutoPickup set,
    /// it flies to the gate's position after the delay wherever the players are.
    /// </summary>
    protected override Transform GetDestination(ref Vector3 target)
    {
        target = Destination.transform.position;
        return Destination.transform;
    }

    /// <summary>
    /// Only contact with the assigned gate object is handled here; players and other colliders do
    /// nothing in this method.
    /// </summary>
    void OnTriggerEnter(Collider other)
    {
        // If we hit the gate we're supposed to...
        if (other.gameObject == Destination)
        {
            // Spawn the little "key glint" effect.
            Vector3 spawnLoc = transform.localPosition;
            spawnLoc.y += 1.0f;
            Utils.spawnOneShotPrefab(mPickupFx, spawnLoc, Vector3.zero, 2);

            // Delete the key!
            UnityEngine.Object.Destroy(this.gameObject);
        }
    }

    #endregion
}
