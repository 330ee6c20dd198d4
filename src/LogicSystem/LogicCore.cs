/*
 * Runs one enemy's AI each frame: it looks up the shared LogicInfo by id, builds one reusable Task
 * object per task id, and then on the server or in an offline game chooses tasks in runLogic in a
 * fixed order (intro, flee, follow, attack, idle). Clients still start and run tasks, but they
 * never make behavior decisions. Damage comes in through trigger collisions and damage over time
 * and goes through applyDamage; a killing hit runs die and then doPostDeath, which spawns drops
 * and effects, fires events and unregisters listeners. Listeners registered in initialize switch
 * behaviors or waypoint sets through queued flags, which Update applies once the current task can
 * be aborted. Awake must resolve the LogicInfo before Start calls initialize, because every later
 * step reads it.
 */
using UnityEngine;
using System.Collections.Generic;

namespace LogicSystem
{
    /// <summary>
    /// Enemy component that adds behavior selection to the task machinery of EnemyBase; as an
    /// IEventListener it receives waypoint-set and idle start/stop events in OnEvent.
    /// </summary>
    public class LogicCore : EnemyBase, IEventListener
    {
        // Tags
        public const string kDeadObjectTag = "DeadObject";

        /// <summary>
        /// Has the same value as the default threshold of navigationDone, where it is compared as a
        /// squared distance (1.0 squared is 1.0).
        /// </summary>
        public const float kNavigationDoneThreshold = 1.0f;

        // Task ids
        private const int kTask_DefaultIdle                 = 0;
        public const int kTask_WaitingToBeActivated         = 1;
        private const int kTask_Stationary                  = 2;
        private const int kTask_RandomWalk                  = 3;
        private const int kTask_Patrol                      = 4;
        private const int kTask_MeleeAttack                 = 5;
        private const int kTask_RangeAttack                 = 6;
        private const int kTask_DashAttack                  = 7;
        private const int kTask_Death                       = 8;
        private const int kTask_Spawn                       = 9;
        private const int kTask_WaitForEvent                = 10;
        private const int kTask_DirectedWalk                = 11;
        private const int kTask_Turret                      = 12;
        private const int kTask_Follow                      = 13;
        private const int kTask_HitReactBehavior            = 15;
        private const int kTask_Timer                       = 16;
        private const int kTask_Sleep                       = 17;
        private const int kTask_Horde                       = 18;
        private const int kTask_Teleport                    = 19;

        /// <summary>
        /// Key into EnemyLogicTypes.sLogicInfoMap; Awake indexes the map directly, so an id that is
        /// not in it throws before Start runs.
        /// </summary>
        public string mLogicInfoId;
        /// <summary>
        /// When false, initialize sets mbTriggerActivated at once. When true, runLogic and the
        /// prestart countdown wait until OnTriggerSwitchEnter sets it.
        /// </summary>
        public bool   mbActivatedByTrigger;

        /// <summary>
        /// Registered with the EventManager only when the string is non-empty; OnEventSleep
        /// compares the incoming name against this field again before it sleeps.
        /// </summary>
        public string mSleepEvent;                                //this event will put the enemy to sleep so it doesn't kill anything if its located off screen and the player cheated there
        /// <summary>
        /// If this is non-empty, initialize puts the enemy to sleep straight away, and this event
        /// is the only way out of that sleep.
        /// </summary>
        public string mWakeupEvent;                             //this event will wake the enemy back up

        /// <summary>
        /// useTargetSlots needs this to be true; updateOverrides also copies it back into
        /// mbOverrideUseSlots when a confusion override ends.
        /// </summary>
        public bool mbUsePlayerSlots = true;

        /// <summary>
        /// Final uniform scale. initialize may add variance to it, and spawnDeathFx passes it on so
        /// the death effect matches the body size.
        /// </summary>
        public float mfScale = 1.0f;
        /// <summary>
        /// initialize adds a random amount between 0 and a tenth of this value to mfScale. For
        /// example, mfScale 1 and variance 5 give a scale between 1.0 and 1.5.
        /// </summary>
        public float mfScaleVariance;
        /// <summary>
        /// Seconds counted down in Update only after trigger activation and only while awake;
        /// runLogic is not reached until it drops to zero or below.
        /// </summary>
        public float mfPrestartDelay;

        /// <summary>
        /// getTimerDelay searches this array by name and returns the first match, or 0 when nothing
        /// matches.
        /// </summary>
        public Timer[] mTimers;

        public GameObject mWeaponJoint;  // Joint to attach enemy's weapon to (if he's holding one)

        public Transform mWaypointsRoot;

        //during a wander, if we give it a target, we'll hang out in the direction of that target eg. mutant with claws during weavertown intro
        public Transform mWanderFocalPoint;

        /// <summary>
        /// When another LogicCore targets this one, getEnemyPos aims at this transform instead of
        /// the collider center.
        /// </summary>
        public Transform mTargetFocusPoint;

        public bool mScaleMovement       = true;

        public GameObject mInActiveToActiveFx; //if there is a transition from idle pose to active pose, use this fx
        public GameObject mHitFx;              //if I'm hit, play this fx
        public GameObject mHitDebris;          //if I'm hit, spawn these debris items
        public GameObject mFrozenFx;           //if I'm frozen, play this fx
        public Vector3 mFrozenFxOffset;           // Offset for frozen fx
        public GameObject mEndFrozenFx;

        public string mEventOnHit;              // Global event triggered when enemy has taken damage

        public Triggerable[] mTriggerOnHit;     // Triggers that enyone in the level may put to respond to this enemy taking damage

        public GameObject mDeathFx;            //death fx
        public string     mEventOnDeath;       //event to trigger when I'm killed
        public string mStartSound;		 // sound to play on start

        public Triggerable[] mTriggerOnDeath;  // Triggers that anyone in the level may put to respond to this enemy dying

        /// <summary>
        /// 0 turns the check off. Any positive value makes Update return early, running neither
        /// tasks nor logic, while the local player is at this distance or farther. The comparison
        /// uses squared values.
        /// </summary>
        public float mDisableByDistance = 0; //max distance from player to allow fighting
        /// <summary>
        /// Keeps its value from the previous frame when there is no local player, so a disabled
        /// enemy stays disabled until a player is found again.
        /// </summary>
        private bool mbDisabledByDistance = false;

        public float mfAttackRadiusMultiplier = 1.0f;

        /// <summary>
        /// -1 makes the next Patrol setup pick its start with findStartWaypoint; any other value is
        /// stepped by updateWaypointIndex.
        /// </summary>
        public int miCurWaypoint;

        public WayPointSet[] mWayPointSets;     // waypoint set array
        /// <summary>
        /// -1 until the first Patrol setup sets it to 0; handlePointUpdate moves it when a patrol
        /// set's start event arrives.
        /// </summary>
        private int miCurWaypointSetIndex;      // waypoint index into array

        public WayPointSet[] mRandomWalkPointSets;  // random waypoint set array
        private int miRandomWalkPointSetIndex;  // random waypoint index into array

        public WayPointSet[] mDirectedWalkPointSets;  // directed waypoint set array
        private int miDirectedWalkPointSetIndex;  // directed waypoint index into array

        /// <summary>
        /// applyDamage skips the health change when this is set, but the damage flash still plays.
        /// </summary>
        public bool mbInfiniteHealth;

        /// <summary>
        /// Step direction for patrol waypoints, +1 or -1. PingPong flips it at either end; Loop
        /// adds it too.
        /// </summary>
        private int miDir = 1;
        /// <summary>
        /// True until the prestart delay runs out or a task calls preStartDone. While true, Update
        /// returns before runLogic.
        /// </summary>
        private bool mbPreStart = true;
        /// <summary>
        /// 0 means no owner yet. setOwnerInstanceId only writes it while it is still 0, and die
        /// passes it to QueryManager.unregisterInstance.
        /// </summary>
        private int miOwnerInstanceId = 0;
        /// <summary>
        /// Set by OnSuperAttack and cleared by OnSuperAttackEnd. While it is set, flee and attack
        /// scanning are skipped and OnTriggerEnter queues no normal hit reacts.
        /// </summary>
        private bool mbSuperAttackMode = false;
        /// <summary>
        /// Animator state hash looked up from the LogicInfo reverse map for the default state;
        /// tasks read it through animatorDefaultStateNameHash.
        /// </summary>
        private int miAnimatorDefaultStateNameHash = -1;

        private Animator mAnimComponent;

        private NavMeshAgent mNavMeshAgent;
        /// <summary>
        /// The agent's acceleration as it was at initialize. stopNavigation sets acceleration to
        /// float.MaxValue, so startNavigation writes this value back before each new path.
        /// </summary>
        private float mAcceleration;
        /// <summary>
        /// Index into the idle-state list currently in use (idle, follow or combat idle). -1 means
        /// the sequence has not started, so the next Loop, PingPong or Event step lands on index 0.
        /// </summary>
        private int miCurBehaviorEntry = -1;
        /// <summary>
        /// Starts at -1 so the first updateIntroBehaviorSequence call moves it to entry 0.
        /// </summary>
        private int miIntroBehaviorEntry = -1;
        /// <summary>
        /// +1 or -1; PingPong idle sequences flip it at either end, and switchIdleBehavior and
        /// combat idle reset it to +1.
        /// </summary>
        private int miBehaviorEntryDir = 1;

        /// <summary>
        /// Holds one Task per id and reuses it. Every setup call changes the shared instance that
        /// GetTask hands out, rather than making a new task.
        /// </summary>
        private Dictionary<int, Task> mTaskMap = new Dictionary<int, Task>();

        private HeadLookController mHeadLookController;
        private HitBoxController mHitBoxController;
        private VisibilityController mVisibilityController;

        public string mDebugTaskName;
        public bool mbDebugBreakpoint;

        public float mfInvincibleWhenSpawnedForTime;

        private int miPlayerSlotIx;

        private bool mbTriggerActivated; 
        /// <summary>
        /// Position at initialize. It anchors the attack abort radius, the walk back under
        /// temporary invincibility, and the random-walk focal point when nothing else is set.
        /// </summary>
        private Vector3 mStartPos;
        /// <summary>
        /// Offset from the pivot to the collider's bounds center, measured once at initialize.
        /// Without a collider it is 3 units straight up. Hit effects and death drops are placed at
        /// position plus this offset.
        /// </summary>
        private Vector3 mCenterOffset;

        private EnemyLogicTypes.LogicInfo mLogicInfo;
        /// <summary>
        /// Set when an attack scan finds a target but no usable attack and falls back to a combat
        /// idle. doIdleBehavior clears it and resets the sequence. It also stops doFollowBehavior
        /// from pulling back at the leash's max radius.
        /// </summary>
        private bool mbInCombat;
        private bool mbAttackMode = false;

        /// <summary>
        /// Countdown in seconds between attack target scans. It is reset to the behavior's combat
        /// scan frequency on each scan, and to its idle scan frequency when combat ends.
        /// </summary>
        private float mfScanFrequencyDelay;

        private EnemyLogicTypes.AttackBehavior mCurAttackBehavior;
        private EnemyLogicTypes.IdleBehavior mCurIdleBehavior;
        private EnemyLogicTypes.FollowBehavior mCurFollowBehavior;
        private EnemyLogicTypes.IntroBehavior mCurIntroBehavior;
        /// <summary>
        /// Set by the behavior-switch event handlers and cleared only after switchQueuedBehaviors
        /// has applied both queued names, which waits until the current task can be aborted.
        /// </summary>
        private bool mbBehaviorSwitchQueued;
        /// <summary>
        /// An empty string means no idle switch is waiting. A later event overwrites an earlier one
        /// that has not been applied yet.
        /// </summary>
        private string mQueuedIdleBehaviorSwitchEvent = string.Empty;
        private string mQueuedAttackBehaviorSwitchEvent = string.Empty;

        /// <summary>
        /// initialize applies these four names over the LogicInfo defaults, but only when the
        /// matching behavior map contains the key; otherwise the default stays.
        /// </summary>
        public string mInitialIdleBehaviorEvt;
        public string mInitialAttackBehaviorEvt;
        public string mInitialFollowBehaviorEvt;
        public string mInitialIntroBehaviorEvt;

        /// <summary>
        /// When set, it chooses the attack index in selectAttackTask, and a negative result means
        /// no attack for that scan. initialize calls its initialize with this component, and
        /// doPostDeath destroys it.
        /// </summary>
        public CustomBehavior mCustomAttackBehavior;

		/// <summary>
		/// faceAttacker turns toward the attacker only when this is true; faceAttackerImmediate
		/// ignores it.
		/// </summary>
		public bool mbLockRotation;

        /// <summary>
        /// While true, IsDead always returns false. This keeps doIdleBehavior running and lets
        /// dieNow apply its lethal damage again.
        /// </summary>
        public bool mbIsDeadOnlyAfterDeathState;

        /// <summary>
        /// When a god projectile kills the enemy, one entry is picked at random and spawned; null
        /// entries spawn nothing.
        /// </summary>
        public GameObject[] mActOfGodBonus;

        /// <summary>
        /// Parallel to mCurAttackBehavior.mAttackStates: weapon i fires attack state i. It is null
        /// when there is no attack behavior and after die.
        /// </summary>
        private Weapon[] mWeapons;
        /// <summary>
        /// Cleared and refilled on each default weighted attack pick; holds the indices of attack
        /// states that can fire right now.
        /// </summary>
        private List<int> mValidWeaponIndices = new List<int>();

        /// <summary>
        /// Parallel to the current idle states. An entry is null when its state has no attack info
        /// id or the lookup failed, so readers must check for null.
        /// </summary>
        private Weapon[] mIdleWeapons;
          
        private float tempAttackRadius = -1.0f; // used externally via the debug console
        private float tempIdleRadius = -1.0f;   // used externally via the debug console

        /// <summary>
        /// This instance's own copy of the LogicInfo thresholds, with each event name followed by
        /// the instance id. CheckHealthTriggers removes an entry once it fires, so each fires at
        /// most once.
        /// </summary>
        private List<KeyValuePair<float, string>> mHealthTriggerThresholds;

        /// <summary>
        /// Gates idle sequences of Event type. OnEvent sets it on the behavior's start event; the
        /// stop event or running past the last entry clears it.
        /// </summary>
        private bool mbDoIdleBehaviorEventSequence;

        /// <summary>
        /// Small key/value store that tasks write with sendStateMessage; keys never written read
        /// back as 0.
        /// </summary>
        private Dictionary<string, int> mMessageMap = new Dictionary<string, int>();

        /// <summary>
        /// Counts passes through a Loop idle sequence and starts at 1. With miLoopCount 3 the
        /// sequence wraps twice (counter 2, then 3); at the end of the third pass 3 &lt; 3 fails,
        /// and the entry stays on the last state.
        /// </summary>
        private int mLoopCounter = 1;

        /// <summary>
        /// OnWaitForEventAddToTriggeredQueue appends wave-end event names here, each name at most
        /// once.
        /// </summary>
        public List<string> mEventsTriggeredQueue;

        /// <summary>
        /// Set once the intro sequence finishes, or at once when there is no intro behavior.
        /// runLogic runs flee, follow, attack and idle only after it is set.
        /// </summary>
        private bool mbIntroDone;

        /// <summary>
        /// Set by doFollowBehavior when a leash is exceeded or the attack abort radius is crossed.
        /// While true, runLogic skips the attack behavior; DoneFollowing or doFollowBehavior clears
        /// it.
        /// </summary>
        private bool mbIsFollowing;
        /// <summary>
        /// These three are set by setSpawnControllerTransform. When the transform is set,
        /// doPostDeath fires a return projectile toward it that carries mReturnEventOnDeath.
        /// </summary>
        private Transform mSpawnControllerTransform;
        private GameObject mReturnToSpawnPrefab;
        private string mReturnEventOnDeath;
        /// <summary>
        /// Weapon id of the hitbox that hit last; it is passed to each hit-react task so the task
        /// knows what hit it.
        /// </summary>
        private string mDamageHitBoxWeaponID;

        /// <summary>
        /// Set while walking back to mStartPos after the attack abort radius was crossed.
        /// applyDamage ignores damage while it is set, and the DirectedWalk setup uses it to target
        /// mStartPos at the abort speed.
        /// </summary>
        private bool mbTemporaryInvincibility;

        /// <summary>
        /// Seconds left on a confusion override started by beginOverrides. updateOverrides counts
        /// it down and restores the four override fields when it reaches zero.
        /// </summary>
        private float mfOverrideTimer;
        private EnemyLogicTypes.TargetType meOverrideAttackTargetType = EnemyLogicTypes.TargetType.None;
        private bool mbOverrideUseSlots = true;
        private int miOverrideHitboxLayer = 0;

        /// <summary>
        /// Created on the first damage-over-time hit. It holds at most one DamageOverTime per
        /// attack id, and finished entries are removed in updateDotObjects.
        /// </summary>
        private List<DamageOverTime> mDotObjects;

        /// <summary>
        /// Lifetime taken from LogicInfo. A positive value kills the enemy through updateDeathTimer
        /// when it runs out; 0 or less never counts down.
        /// </summary>
        private float mfDeathTimer;
        /// <summary>
        /// Attacker position given to die. doPostDeath aims the death effect and debris along the
        /// line from the enemy toward this point.
        /// </summary>
        private Vector3 mDeathAttackerPos;

        private string mDieNowEvent;
        /// <summary>
        /// Added to every hit's energy in hitReact before the LogicInfo decides whether a hit react
        /// plays.
        /// </summary>
        private int miHitEnergyMod;

        /// <summary>
        /// Held by reference in mCoolOffTimerMap, so updateCoolOffTimers can change mfTimer while
        /// enumerating the dictionary's values. Replacing dictionary entries during that foreach
        /// would throw.
        /// </summary>
        public class RuntimeCoolOffTimer
        {
            public float mfTimer;
        };

        /// <summary>
        /// Keyed by the cool-off timer id from an attack state; a missing id counts as not running.
        /// </summary>
        private Dictionary<int, RuntimeCoolOffTimer> mCoolOffTimerMap = new Dictionary<int, RuntimeCoolOffTimer>();

        /// <summary>
        /// Instance ids of objects this enemy cannot path to; rangeSearch skips them through
        /// isRoutableTo.
        /// </summary>
        private Dictionary<int, bool> mUnroutableObjects = new Dictionary<int, bool>();

        /// <summary>
        /// dieNow sets this, and doPostDeath calls the SpawnOnDestroy component only while it is
        /// true.
        /// </summary>
        private bool mbSpawnOnDestroy = true;
        private bool mbStunAfterPushback = true;

        /// <summary>
        /// Set in initialize when any item-drop prefab is an experience pickup. Gold from the pet
        /// gold damage-over-time and from the gold-drop buff is only spawned when it is set.
        /// </summary>
        private bool mbDropsExperience = false;

        private Vector3 mIntroPushbackDir;
        private float mIntroPushbackDistance;
        /// <summary>
        /// Set by setupIntroHitReactBehavior. doIntroBehavior turns it into one push-back-stun hit
        /// react when there is no intro behavior, then clears it.
        /// </summary>
        private bool mbIntroPushback;

        /// <summary>
        /// True when the current flee began because a player came too close. Only this kind of flee
        /// ends early once the player moves past the max distance.
        /// </summary>
        private bool mbProximityFlee;
        private bool mbFleeing;
        private EnemyLogicTypes.FleeBehavior mCurFleeBehavior;
        /// <summary>
        /// Percent of max health lost since the last flee, counted only while alive and not
        /// fleeing. With max health 200, hits of 30 and 20 add 15 and 10 for a total of 25, and
        /// that total is compared with the flee behavior's threshold.
        /// </summary>
        private float mfHealthDropPercent;

        /// <summary>
        /// Update lowers it by one per frame while the enemy is alive; IsTargetable returns false
        /// while it is above zero.
        /// </summary>
        private int miUnTargetableCounter = 0;

        /// <summary>
        /// Resolves LogicInfo and the sibling components before Start. NavMeshAgent,
        /// HeadLookController, HitBoxController and VisibilityController may be missing, and the
        /// methods that use them check for null.
        /// </summary>
        public void Awake()
        {
            mLogicInfo = EnemyLogicTypes.sLogicInfoMap[mLogicInfoId];
            mAnimComponent = transform.GetComponent<Animator>();
            mNavMeshAgent = transform.GetComponent<NavMeshAgent>();
            mHeadLookController = transform.GetComponent<HeadLookController>();
            mHitBoxController = transform.GetComponent<HitBoxController>();
            mVisibilityController = transform.GetComponent<VisibilityController>();
        }

        /// <summary>
        /// Runs EnemyBase setup first and then initialize, which builds the tasks and registers
        /// events.
        /// </summary>
        public override void Start()
        {
            base.Start();

            initialize();
        }

        /// <summary>
        /// Also clears the flee flags, so an aborted flee does not leave mbFleeing set and block
        /// doFleeBehavior from starting a new one.
        /// </summary>
        protected override void abortCurrentTask()
        {
            base.abortCurrentTask();

            if (mbFleeing)
            {
                cleanupFleeingParams();
            }
        }

        /// <summary>
        /// Writes radii set through setAttackBehaviorRadius or setIdleBehaviorRadius into every
        /// attack or idle behavior. These behavior objects belong to the LogicInfo taken from the
        /// shared static map, so the change reaches every enemy with the same mLogicInfoId. Values
        /// of 0 or less mean nothing is applied.
        /// </summary>
        private void spawner_setup()
        {
            if (tempAttackRadius > 0 && mLogicInfo.mAttackBehaviors.Count > 0)
            {
                //set temp radius
                foreach (EnemyLogicTypes.AttackBehavior ab in mLogicInfo.mAttackBehaviors.Values)
                {
                    ab.mfRadius = tempAttackRadius;
                }
            }

            if (tempIdleRadius > 0 && mLogicInfo.mIdleBehaviors.Count > 0)
            {
                //set temp radius
                foreach (EnemyLogicTypes.IdleBehavior behv in mLogicInfo.mIdleBehaviors.Values)
                {
                    behv.mfRadius = tempIdleRadius;
                }
            }
        }

        /// <summary>
        /// Gives event names a per-instance form by appending the instance id, so that enemies
        /// sharing a definition do not react to each other's events. For example, a threshold event
        /// named "half" on instance -1234 becomes "half-1234". The waypoint-set calls use the same
        /// id that RegisterEvents, OnEvent and setupIdleTask later look up in the sets'
        /// per-instance maps, so this must run before RegisterEvents.
        /// </summary>
        private void MakeEventsUniqueToGameObject(GameObject go)
        {
            int goID = go.GetInstanceID();
            if (mLogicInfo.mHealthTriggerThresholds != null)
            {
                mHealthTriggerThresholds = new List<KeyValuePair<float, string>>();
                foreach (KeyValuePair<float, string> pair in mLogicInfo.mHealthTriggerThresholds)
                {
                    KeyValuePair<float, string> newPair = new KeyValuePair<float, string>(pair.Key, pair.Value + goID);
                    mHealthTriggerThresholds.Add(newPair);
                }
            }

            if (mRandomWalkPointSets != null && mRandomWalkPointSets.Length > 0)
            {
                for (int i = 0; i < mRandomWalkPointSets.Length; ++i)
                {
                    WayPointSet pointSet = mRandomWalkPointSets[i];
                    if (pointSet != null)
                    {
                        pointSet.addStartEvent(goID);
                        pointSet.addFinishEvent(goID);
                        pointSet.addStartBehavior(goID);
                        pointSet.addFinishBehavior(goID);
                    }
                }
            }

            if (mDirectedWalkPointSets != null && mDirectedWalkPointSets.Length > 0)
            {
                for (int i = 0; i < mDirectedWalkPointSets.Length; ++i)
                {
                    WayPointSet pointSet = mDirectedWalkPointSets[i];
                    if (pointSet != null)
                    {
                        pointSet.addStartEvent(goID);
                        pointSet.addFinishEvent(goID);
                        pointSet.addStartBehavior(goID);
                        pointSet.addFinishBehavior(goID);
                    }
                }
            }
        }

        private void switchFollowBehavior(EnemyLogicTypes.FollowBehavior behavior)
        {
            mCurFollowBehavior = behavior;
        }

        private void switchIntroBehavior(EnemyLogicTypes.IntroBehavior behavior)
        {
            mCurIntroBehavior = behavior;
        }

        /// <summary>
        /// Rebuilds one Weapon per attack state, so weapon i always belongs to attack state i. A
        /// null behavior leaves mWeapons null, which selectAttackTask treats as having nothing to
        /// fire.
        /// </summary>
        private void switchAttackBehavior(EnemyLogicTypes.AttackBehavior behavior)
        {
            mCurAttackBehavior = behavior;
            mWeapons = null;
            if (mCurAttackBehavior != null)
            {
                int count = mCurAttackBehavior.mAttackStates.Count;
                mWeapons = new Weapon[count];

                for (int i = 0; i < count; i++)
                {
                    string infoId = mCurAttackBehavior.mAttackStates[i].mAttackInfoId;
                    AttackInfo ia = AttackInfo.GetAttackInfo(infoId);
                    mWeapons[i] = new Weapon(ia,
                        ia.mWeaponType, null, string.Empty, -1, null, null);

                }
            }
        }

        /// <summary>
        /// Rebuilds the idle weapons and resets the entry to -1 with direction +1, so the next step
        /// starts the new sequence at index 0. States without an attack info id, or whose lookup
        /// fails, keep a null weapon slot.
        /// </summary>
        private void switchIdleBehavior(EnemyLogicTypes.IdleBehavior behavior)
        {
            mCurIdleBehavior = behavior;
            mIdleWeapons = null;
            miCurBehaviorEntry = -1;
            miBehaviorEntryDir = 1;

            if (mCurIdleBehavior != null)
            {
                int count = mCurIdleBehavior.mIdleStates.Count;
                mIdleWeapons = new Weapon[count];
                for (int i = 0; i < count; i++)
                {
                    string infoId = mCurIdleBehavior.mIdleStates[i].mAttackInfoId;
                    if (infoId != null)
                    {
                        AttackInfo ia = AttackInfo.GetAttackInfo(infoId);
                        if (ia != null)
                        {
                            mIdleWeapons[i] = new Weapon(ia,
                                ia.mWeaponType, null, string.Empty, -1, null, null);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies switches queued by events. It returns without change while the current task
        /// cannot be aborted, and keeps the flag set if the abort still leaves a current task, so
        /// it tries again next frame. The idle switch is applied before the attack switch.
        /// </summary>
        private void switchQueuedBehaviors()
        {
            if (mbBehaviorSwitchQueued)
            {
                //we are requesting a behavior switch we are going to have to wait until the current action
                //completes before we transition

                //abort current task and go to idle
                if (!canAbortCurrentTask())
                {
                    return;
                }

                abortCurrentTask();
                if (mCurTask == null)
                {
                    //switch idle behavior
                    if (mQueuedIdleBehaviorSwitchEvent != null && mQueuedIdleBehaviorSwitchEvent.Length > 0)
                    {
                        // The key is known to exist, because OnEventSwitchIdleBehavior only queues
                        // names that are in this map.
                        switchIdleBehavior(mLogicInfo.mIdleBehaviors[mQueuedIdleBehaviorSwitchEvent]);
                        mQueuedIdleBehaviorSwitchEvent = string.Empty;
                    }

                    //switch attack behavior
                    if (mQueuedAttackBehaviorSwitchEvent != null && mQueuedAttackBehaviorSwitchEvent.Length > 0)
                    {
                        switchAttackBehavior(mLogicInfo.mAttackBehaviors[mQueuedAttackBehaviorSwitchEvent]);
                        mQueuedAttackBehaviorSwitchEvent = string.Empty;
                    }

                    mbBehaviorSwitchQueued = false;
                }
            }
        }

        /// <summary>
        /// One-time setup called from Start. The order matters: per-instance event names are made
        /// before the behaviors and listeners that read them, the default behaviors are set before
        /// the inspector overrides, and every task is in mTaskMap before sleep or activation can
        /// ask GetTask for one.
        /// </summary>
        private void initialize()
        {

			if(mStartSound != null)
			{
				SoundBank.playSound(transform.position, mStartSound, 1, -1, false);
			}

			playAppearFx();

            // Makes this enemy findable through QueryManager under its LogicInfo user type until
            // die unregisters it.
            QueryManager.registerInstance(gameObject, mLogicInfo.mUserType);
            if (mNavMeshAgent != null)
            {
                mAcceleration = mNavMeshAgent.acceleration;
            }

            mfDeathTimer = mLogicInfo.mfDeathTimer;

            // Converts the LogicInfo default state id into an Animator hash through the reverse
            // map; a missing entry throws here.
            miAnimatorDefaultStateNameHash = mLogicInfo.mAnimationStatesReverseMap[mLogicInfo.miDefaultState];

            // Patrol starts at -1 so the first patrol finds its nearest waypoint; the random and
            // directed walks start on set 0.
            miCurWaypoint = -1;
            miCurWaypointSetIndex = -1;
            miRandomWalkPointSetIndex = 0;
            miDirectedWalkPointSetIndex = 0;
            MakeEventsUniqueToGameObject(gameObject);
            // Defaults first, then each inspector event name below replaces its default only when
            // the LogicInfo defines it.
            switchIdleBehavior(mLogicInfo.getDefaultIdleBehavior());
            switchAttackBehavior(mLogicInfo.getDefaultAttackBehavior());
            switchFollowBehavior(mLogicInfo.getDefaultFollowBehavior());
            switchIntroBehavior(mLogicInfo.getDefaultIntroBehavior());

            if (mLogicInfo.mIdleBehaviors.ContainsKey(mInitialIdleBehaviorEvt))
            {
                switchIdleBehavior(mLogicInfo.mIdleBehaviors[mInitialIdleBehaviorEvt]);
            }

            if (mLogicInfo.mAttackBehaviors.ContainsKey(mInitialAttackBehaviorEvt))
            {
                switchAttackBehavior(mLogicInfo.mAttackBehaviors[mInitialAttackBehaviorEvt]);
            }

            if (mLogicInfo.mFollowBehaviors.ContainsKey(mInitialFollowBehaviorEvt))
            {
                switchFollowBehavior(mLogicInfo.mFollowBehaviors[mInitialFollowBehaviorEvt]);
            }

            if (mLogicInfo.mIntroBehaviors.ContainsKey(mInitialIntroBehaviorEvt))
            {
                switchIntroBehavior(mLogicInfo.mIntroBehaviors[mInitialIntroBehaviorEvt]);
            }

            // Only LogicInfo entries that define flee behaviors set one; otherwise it stays null
            // and doFleeBehavior never starts a flee.
            if (mLogicInfo.mFleeBehaviors.Count > 0)
            {
                mCurFleeBehavior = mLogicInfo.getDefaultFleeBehavior();
            }

            spawner_setup();

            mStartPos = transform.position;
            mCenterOffset = Vector3.zero;
            // Default used when there is no collider: the center is taken to be 3 units above the
            // pivot.
            mCenterOffset.y = 3;

            if (transform.GetComponent<Collider>() != null)
            {
                // Turns the world-space bounds center into an offset. A pivot at (0,0,0) with the
                // center at (0,2.5,0) gives (0,2.5,0).
                mCenterOffset = transform.GetComponent<Collider>().bounds.center;
                mCenterOffset = mCenterOffset - mStartPos;
            }

            if (!mbActivatedByTrigger)
            {
                mbTriggerActivated = true;
            }

            if (mfScaleVariance > 0.0f)
            {
                // The variance is scaled by 0.1 before the random pick, so variance 2 adds between
                // 0 and 0.2.
                float varianceMap = mfScaleVariance * 0.1f;
                mfScale = mfScale + Random.Range(0.0f, varianceMap);
            }

            // Stops at the first experience pickup; any one is enough for mbDropsExperience.
            if (mItemDrops != null)
            {
                foreach (Pickup.ItemDrop itemDrop in mItemDrops)
                {
                    Pickup iP = itemDrop.prefab.GetComponent<Pickup>();
                    if (iP != null && iP.meType == Pickup.eType.kExperience)
                    {
                        mbDropsExperience = true;
                        break;
                    }
                }
            }

            // Applied after the variance so the random extra size is included.
            transform.localScale = new Vector3(mfScale, mfScale, mfScale);

            internalSetTargetTransform(null);

            miPlayerSlotIx = -1;

            Task task;

            // Every task gets the same transform, animator, agent and owner, plus its own id.
            // Spawn and Horde also get a SpawnController or HordeSpawner from this GameObject,
            // which may be null.
            task = new Task_WaitingToBeActivated();
            (task as Task_WaitingToBeActivated).initialize(transform, mAnimComponent, mNavMeshAgent, this, kTask_WaitingToBeActivated);
            mTaskMap[kTask_WaitingToBeActivated] = task;

            task = new Task_DefaultIdle();
            (task as Task_DefaultIdle).initialize(transform, mAnimComponent, mNavMeshAgent, this, kTask_DefaultIdle);
            mTaskMap[kTask_DefaultIdle] = task;

            task = new Task_Stationary();
            (task as Task_Stationary).initialize(transform, mAnimComponent, mNavMeshAgent, this, kTask_Stationary);
            mTaskMap[kTask_Stationary] = task;

            task = new Task_Timer();
            (task as Task_Timer).initialize(transform, mAnimComponent, mNavMeshAgent, this, kTask_Timer);
            mTaskMap[kTask_Timer] = task;

            task = new Task_RandomWalk();
            (task as Task_RandomWalk).initialize(transform, mAnimComponent, mNavMeshAgent, this, kTask_RandomWalk);
            mTaskMap[kTask_RandomWalk] = task;

            task = new Task_Patrol();
            (task as Task_Patrol).initialize(transform, mAnimComponent, mNavMeshAgent, this, kTask_Patrol);
            mTaskMap[kTask_Patrol] = task;

            task = new Task_MeleeAttack();
            (task as Task_MeleeAttack).initialize(transform, mAnimComponent, mNavMeshAgent, this, kTask_MeleeAttack);
            mTaskMap[kTask_MeleeAttack] = task;

            task = new Task_RangeAttack();
            (task as Task_RangeAttack).initialize(transform, mAnimComponent, mNavMeshAgent, this, kTask_RangeAttack);
            mTaskMap[kTask_RangeAttack] = task;

            task = new Task_DashAttack();
            (task as Task_DashAttack).initialize(transform, mAnimComponent, mNavMeshAgent, this, kTask_DashAttack);
            mTaskMap[kTask_DashAttack] = task;

            task = new Task_Death();
            (task as Task_Death).initialize(transform, mAnimComponent, mNavMeshAgent, this, kTask_Death);
            mTaskMap[kTask_Death] = task;

            task = new Task_Spawn();
            (task as Task_Spawn).initialize(transform, mAnimComponent, mNavMeshAgent, this,
                                              kTask_Spawn, gameObject.GetComponent<SpawnController>(), gameObject);
            mTaskMap[kTask_Spawn] = task;

            task = new Task_WaitForEvent();
            (task as Task_WaitForEvent).initialize(transform, mAnimComponent, mNavMeshAgent, this, kTask_WaitForEvent);
            mTaskMap[kTask_WaitForEvent] = task;

            task = new Task_DirectedWalk();
            (task as Task_DirectedWalk).initialize(transform, mAnimComponent, mNavMeshAgent, this, kTask_DirectedWalk);
            mTaskMap[kTask_DirectedWalk] = task;

            task = new Task_Turret();
            (task as Task_Turret).initialize(transform, mAnimComponent, mNavMeshAgent, this, kTask_Turret);
            mTaskMap[kTask_Turret] = task;

            task = new Task_Follow();
            (task as Task_Follow).initialize(transform, mAnimComponent, mNavMeshAgent, this, kTask_Follow);
            mTaskMap[kTask_Follow] = task;

            task = new Task_HitReactBehavior();
            (task as Task_HitReactBehavior).initialize(transform, mAnimComponent, mNavMeshAgent, this, kTask_HitReactBehavior);
            mTaskMap[kTask_HitReactBehavior] = task;

            task = new Task_Sleep();
            (task as Task_Sleep).initialize(transform, mAnimComponent, mNavMeshAgent, this, kTask_Sleep);
            mTaskMap[kTask_Sleep] = task;

            task = new Task_Horde();
            (task as Task_Horde).initialize(transform, mAnimComponent, mNavMeshAgent, this,
                                              kTask_Horde, gameObject.GetComponent<HordeSpawner>(), gameObject);
            mTaskMap[kTask_Horde] = task;

            task = new Task_Teleport();
            (task as Task_Teleport).initialize(transform, mAnimComponent, mNavMeshAgent, this, kTask_Teleport);
            mTaskMap[kTask_Teleport] = task;

            // Runs after MakeEventsUniqueToGameObject, because the registration looks up the
            // per-instance names that call created.
            RegisterEvents();

            // A configured wake event overrides activation: the enemy starts asleep even if it
            // also waits for an activator.
            if (mWakeupEvent != null && mWakeupEvent.Length > 0)
            {
                if (!sleeping())
                {
                    gotoSleep();
                }
            }
            else if (WaitToBeEnabledByActivator())
            {
                SetTask(GetTask(kTask_WaitingToBeActivated));
            }

            if (mCustomAttackBehavior != null)
            {
                mCustomAttackBehavior.initialize(this);
            }
            
            //this is a solution to keeping mobs back when you are in the pets room
            if (PetsRoom.GetInstance() != null && PetsRoom.GetInstance().GetPlayerInPetsRoom() == true)
            {
                EnableFollowRadiusOverride(true);
            }
            else
            {
                EnableFollowRadiusOverride(false);
            }
        }

        /// <summary>
        /// Per-frame driver. The order is pause check, distance gate, EnemyBase update, counters,
        /// override and death timers, starting the next queued task, applying queued behavior
        /// switches, damage over time, running the current task, and only on the server or offline,
        /// the prestart gate and then runLogic.
        /// </summary>
        public override void Update()
        {
            if (GameManager.GetInstance().IsGamePaused())
            {
                return;
            }

            if (mDisableByDistance > 0)
            {
                PlayerBase player = PlayerManager.GetInstance().GetLocalPlayerBase();
                if (player != null)
                {
                    // Squared comparison: with mDisableByDistance 30 the squared distance is
                    // compared against 900.
                    if (Utils.distanceSquared(transform.position, player.transform.position) <
                        mDisableByDistance * mDisableByDistance)
                    {
                        mbDisabledByDistance = false;
                    }
                    else
                    {
                        mbDisabledByDistance = true;
                    }
                }

                if (mbDisabledByDistance)
                {
                    return;
                }
            }
            
            base.Update();

            if (!IsDestroyed())
            {
                // Counts down the frames set by setUntargetable.
                if (miUnTargetableCounter > 0)
                {
                    miUnTargetableCounter--;
                }

                if (mfInvincibleWhenSpawnedForTime > 0)
                {
                    mfInvincibleWhenSpawnedForTime -= Time.deltaTime;
                }

                // Timers run before any task decision, so an expiring override or death timer
                // takes effect in the same frame.
                updateOverrides();
                updateDeathTimer();

                // Starts the queued task, if any, before behavior switches and runCurrentTask. A
                // switch that aborts can then see the new task, and a new task runs in the frame
                // it starts.
                switchToNewTaskAndSync();
                switchQueuedBehaviors();
                updateDotObjects();
                runCurrentTask();

                if (mCurTask != null)
                {
                    mDebugTaskName = mCurTask.ToString();
                }

                // Only the server or an offline game chooses behaviors; clients only run the tasks
                // they are told about.
                if (Network.peerType == NetworkPeerType.Server || Network.peerType == NetworkPeerType.Disconnected)
                {
                    // While in prestart, the delay counts down only after trigger activation, and
                    // the frame returns before runLogic. With a delay of 0, the first activated
                    // frame ends prestart and runLogic starts on the next frame.
                    if (mbPreStart && !sleeping())
                    {
                        if (mbTriggerActivated == true)
                        {
                            mfPrestartDelay -= Time.deltaTime;
                            if (mfPrestartDelay <= 0.0f)
                                mbPreStart = false;
                        }
                        return;
                    }

                    runLogic();
                }

            }
        }

        /// <summary>
        /// Advances every weapon's timing each frame that behaviors run. Attack weapons are all
        /// non-null after switchAttackBehavior, while idle slots may be null; die leaves both
        /// arrays null, and runLogic does not get here after death.
        /// </summary>
        private void updateWeapons()
        {
            if (mWeapons != null)
            {
                foreach (Weapon weapon in mWeapons)
                {
                    weapon.Update("", -1);
                }
            }
            if (mIdleWeapons != null)
            {
                foreach (Weapon weapon in mIdleWeapons)
                {
                    if (weapon != null)
                        weapon.Update("", -1);
                }
            }
        }

        /// <summary>
        /// Picks what to do this frame. Sleep and the death task block everything. The intro runs
        /// until it is done, and only then, with health left and after activation, come flee,
        /// follow, attack and idle in that order. Each later stage only runs when the stages before
        /// it did not take over.
        /// </summary>
        private void runLogic()
        {
            if (sleeping())
            {
                return;
            }

            if (isRunningDeathTask())
            {
                // No behaviors running while death task is active
                return;
            }

            // Steps the intro only once the previous intro task has ended, so each intro entry
            // plays to the end.
            if (!mbIntroDone && !hasValidTask())
            {
                doIntroBehavior();
            }

            if (mbIntroDone && miHealth > 0 && mbTriggerActivated)
            {
                updateWeapons();
                // Cool-offs only tick here, so they pause while the enemy is asleep, inactive, in
                // the intro or disabled by distance.
                updateCoolOffTimers();

                doFleeBehavior();
                if (!isFleeing())
                {
                    doFollowBehavior();

                    if (!mbIsFollowing)
                    {
                        // The attack result is stored, but idle below still runs whenever no valid
                        // task is left.
                        mbAttackMode = doAttackBehavior();
                    }
                }

                // Idle only fills gaps: it runs when flee, follow and attack left nothing valid to
                // do.
                if (!hasValidTask())
                {
                    if (!IsDead())
                        doIdleBehavior();
                }
            }
        }

        /// <summary>
        /// Returns the single shared task for an id and resets its priority to normal each time.
        /// die raises the death task to high after fetching it.
        /// </summary>
        protected override Task GetTask(int task)
        {
            Task requestedTask = mTaskMap[task];
            if (requestedTask != null)
            {
                requestedTask.SetPriority(Task.ePriority.eNormal);
            }
            return requestedTask;
        }

        public void setSpawnControllerTransform(Transform t, GameObject go, string deathEvent)
        {
            mSpawnControllerTransform = t;
			mReturnToSpawnPrefab = go;
			mReturnEventOnDeath = deathEvent;
        }

        /// <summary>
        /// Starts or ends a flee. It does nothing while in super mode, under a target override,
        /// attacking, or frozen in a hit react. A health flee, using state 1, is checked first and
        /// wins over a proximity flee, using state 0. The flee behavior must list at least two idle
        /// states, and a null state turns its kind of flee off. Once fleeing, the flee ends when
        /// its task ends, or, for a proximity flee, when the closest player is beyond
        /// mfMaxDistance.
        /// </summary>
        private void doFleeBehavior()
        {
            if (mbSuperAttackMode || meOverrideAttackTargetType != EnemyLogicTypes.TargetType.None || isAttacking())
            {
                return;
            }

            if (isFreezeHitReacting())
            {
                return;
            }

            if (!mbFleeing && mCurFleeBehavior != null)
            {
                if (canAbortCurrentTask())
                {
                    Transform target = PlayerManager.GetInstance().getClosestPlayerToPoint(transform.position, 1000000);

                    EnemyLogicTypes.IdleState proximityFleeState = mCurFleeBehavior.mIdleStates[0];
                    EnemyLogicTypes.IdleState healthFleeState = mCurFleeBehavior.mIdleStates[1];

                    // For example, with a threshold of 20, a drop total of 25 starts a health flee
                    // and the total resets to 0.
                    if (mfHealthDropPercent >= mCurFleeBehavior.mfHealthDropPercent && healthFleeState != null)
                    {
                        mfHealthDropPercent = 0.0f;
                        mbFleeing = true;
                        mbProximityFlee = false;
                        setupIdleTask(healthFleeState.meType, target, 1, false);
                    }

                    if (!mbFleeing && target != null && proximityFleeState != null)
                    {
                        float distToTarget = Vector3.Distance(transform.position, target.position);
                        // A proximity flee starts at mfMinDistance and ends only past
                        // mfMaxDistance. With min 5 and max 12, a player 8 units away neither
                        // starts nor ends a flee.
                        if (distToTarget <= mCurFleeBehavior.mfMinDistance)
                        {
                            mbFleeing = true;
                            mbProximityFlee = true;
                            setupIdleTask(proximityFleeState.meType, target, 0, false);
                        }
                    }
                }
            }
            else if (mbFleeing)
            {
                // The flee task has ended on its own; the flags are cleared so a new flee can
                // start next frame.
                if(!hasValidTask())
                {
                    cleanupFleeingParams();
                }
                else if (mbProximityFlee)
                {
                    Transform curTargetTransform = PlayerManager.GetInstance().getClosestPlayerToPoint(transform.position, 1000000);
                    float distToTarget = Vector3.Distance(transform.position, curTargetTransform.position);
                    if (distToTarget > mCurFleeBehavior.mfMaxDistance)
                    {
                        cleanupFleeingParams();
                        abortCurrentTask();
                    }
                }
            }
        }

        /// <summary>
        /// Also resets the health-drop total, so each health flee needs fresh damage after the last
        /// one.
        /// </summary>
        private void cleanupFleeingParams()
        {
            mbFleeing = false;
            mbProximityFlee = false;
            mfHealthDropPercent = 0.0f;
        }

        public bool isFleeing()
        {
            return mbFleeing;
        }

        public EnemyLogicTypes.FleeBehavior getCurrentFleeBehavior()
        {
            return mCurFleeBehavior;
        }

        public void DoneFollowing()
        {
            mbIsFollowing = false;
        }

        /// <summary>
        /// for example ice giant could set the override property to true, and when the player entered the pets room, all my enemies will increase their follow radius
        /// when the player exits the pets room, all enemies will reset to their normal follow radius
        /// </summary>
        public void EnableFollowRadiusOverride(bool toggle)
        {
            foreach (EnemyLogicTypes.FollowBehavior followBehavior in mLogicInfo.mFollowBehaviors.Values)
            {
                followBehavior.mLeash.EnableOverride(toggle);
            }

            if (canAbortCurrentTask())
            {
                abortCurrentTask();
            }
        }

        /// <summary>
        /// Sets how many Update frames IsTargetable returns false for; 0 makes the enemy targetable
        /// again at once.
        /// </summary>
        public void setUntargetable(int counter)
        {
            miUnTargetableCounter = counter;
        }

        /// <summary>
        /// Also false while the death task runs, so a dying enemy is not picked as a target.
        /// </summary>
        public override bool IsTargetable()
        {
            if (miUnTargetableCounter > 0  || isRunningDeathTask())
            {
                return false;
            }
            return base.IsTargetable();
        }

        /// <summary>
        /// Two ways to pull the enemy back. With a follow behavior, it finds a target with a very
        /// large radius. It then follows when the XZ distance to that target passes the abort
        /// radius, or passes the max radius when out of combat. For example, with max 10 and abort
        /// 20, a target 15 away (225) triggers a follow only out of combat (225 &gt; 100), not in
        /// combat (225 &lt; 400). Without a follow behavior, an attack behavior with an abort
        /// radius makes the enemy walk back to mStartPos with temporary invincibility.
        /// </summary>
        private void doFollowBehavior()
        {
            EnemyLogicTypes.FollowBehavior behavior = mCurFollowBehavior;
            if (behavior != null && !isAttacking())
            {
                float abortRadius = behavior.mLeash.GetAbortRadius();
                float maxRadius = behavior.mLeash.GetMaxRadius();

                // Haven't latched onto something yet and we're not following already
                bool hasTarget = setupCurrentTarget(behavior.meTargetTypes, 100000f);
                if (hasTarget)
                {
                    // Later random walks center on the followed target.
                    mWanderFocalPoint = mCurTargetTransform;

                    float distanceSquaredToStart = Utils.distanceSquaredXZ(transform.position, mCurTargetTransform.position);
                    if (distanceSquaredToStart > abortRadius * abortRadius
                        || (!mbInCombat && distanceSquaredToStart > maxRadius * maxRadius)) //if we are not in combat, we want to pull back when we get to max radius
                    {
                        // Start following and walk around
                        mbIsFollowing = true; //this bool gets unset in Task_Follow when the state is complete
                        if (!isFollowing() && canAbortCurrentTask()) // Not already doing follow task and no other task valid
                        {
                            // Picks a random follow state; the index is shared with
                            // miCurBehaviorEntry, so it replaces the idle sequence position.
                            miCurBehaviorEntry = UnityEngine.Random.Range(0, behavior.mIdleStates.Count);
                            EnemyLogicTypes.IdleState state = behavior.mIdleStates[miCurBehaviorEntry];
                            setupIdleTask(state.meType, mCurTargetTransform, miCurBehaviorEntry, false);
                        }
                    }
                }
            } 
            else if (mCurAttackBehavior != null && mCurAttackBehavior.mfAbortRadius > 0)
            {
                float abortRadius = mCurAttackBehavior.mfAbortRadius;
                float distanceSquaredToStart = Utils.distanceSquaredXZ(transform.position, mStartPos);
                if (distanceSquaredToStart > abortRadius * abortRadius && !mbIsFollowing)
                {
                    mbIsFollowing = true;
                    mbTemporaryInvincibility = true;
                    // setupIdleTask sees mbTemporaryInvincibility and aims this DirectedWalk at
                    // mStartPos at the LogicInfo abort speed.
                    setupIdleTask(EnemyLogicTypes.IdleType.DirectedWalk, mCurTargetTransform, 0, false);
                }
                else
                    if (!hasValidTask())
                {
                    mbIsFollowing = false;
                    mbTemporaryInvincibility = false;
                }
            }
            else
            {
                mbIsFollowing = false;
            }
        }

        /// <summary>
        /// Starts a timed confusion: the enemy targets other enemies, stops using player slots,
        /// deals the given damage multiplier and moves its hitboxes to the given layer. The current
        /// task is aborted so the next decision uses the new target type. OnTriggerEnter calls this
        /// with multiplier 0.1 and the player-projectile layer.
        /// </summary>
        private void beginOverrides(EnemyLogicTypes.TargetType targetType, int newHitBoxLayer, float damageMul, float duration)
        {
            meOverrideAttackTargetType = targetType;
            mbOverrideUseSlots = false;
            setDamageMultiplier(damageMul);
            mfOverrideTimer = duration;
            miOverrideHitboxLayer = newHitBoxLayer;
            if (mHitBoxController != null)
            {
                mHitBoxController.changeHitBoxLayer(newHitBoxLayer);
            }

            abortCurrentTask();
        }

        private void updateOverrides()
        {
            // For example, a 2-second override lasts about 2 seconds of frames. Then every
            // override field returns to its normal value, the multiplier goes back to 1 and the
            // hitbox layer is restored.
            if (mfOverrideTimer > 0)
            {
                mfOverrideTimer = mfOverrideTimer - Time.deltaTime;
                if (mfOverrideTimer <= 0)
                {
                    mfOverrideTimer = 0;
                    meOverrideAttackTargetType = EnemyLogicTypes.TargetType.None;
                    mbOverrideUseSlots = mbUsePlayerSlots;
                    miOverrideHitboxLayer = 0;
                    setDamageMultiplier(1);
                    if (mHitBoxController != null)
                    {
                        mHitBoxController.restoreHitBoxLayer();
                    }

                    // Aborts so the enemy drops its confused target and chooses again.
                    abortCurrentTask();
                }
            }
        }

        /// <summary>
        /// Returns the first attack state, in list order, that may interrupt a hit react, is not
        /// cooling off and whose weapon can fire, or -1. It relies on mWeapons matching the attack
        /// states, which switchAttackBehavior ensures.
        /// </summary>
        private int weaponCanInterruptHitReact()
        {
            int firingWeapon = -1;
            EnemyLogicTypes.AttackBehavior behavior = mCurAttackBehavior;
            if (behavior != null)
            {
                for (int i = 0; i < mWeapons.Length; i++)
                {
                    Weapon curWeapon = mWeapons[i];
                    EnemyLogicTypes.AttackState state = behavior.mAttackStates[i];

                    if (!state.mbCanInterruptHitReact ||
                        (state.mCoolOffTimer != null && isCoolOffTimerRunning(state.mCoolOffTimer.mId)))
                    {
                        // not allowed or in cooldown
                        continue;
                    }

                    if (!curWeapon.canFire())
                    {
                        continue;
                    }
                    firingWeapon = i;
                    break;
                }
            }
            return firingWeapon;
        }

        /// <summary>
        /// Runs one attack scan when the scan delay has run out, nothing blocks it and no attack is
        /// running. During a hit react it scans only if some weapon may interrupt it, and that
        /// weapon is then forced. It returns true whenever a target was found, even if only a
        /// combat idle was chosen.
        /// </summary>
        private bool doAttackBehavior()
        {
            EnemyLogicTypes.AttackBehavior behavior = mCurAttackBehavior;
            if (behavior != null)
            {
                mfScanFrequencyDelay -= Time.deltaTime;

                // Keep attacking whats currently near the spawn point
                if (mfScanFrequencyDelay <= 0 && !mbSuperAttackMode && canAbortCurrentTask() && !isAttacking())
                {
                    // For example, with a combat scan frequency of 0.5, the next scan is at least
                    // half a second away whether or not this one attacks.
                    mfScanFrequencyDelay = behavior.mfCombatScanFrequency;

                    int hitReactAttackIx = -1;

                    bool isInHitReact = isHitReacting();
                    if (isInHitReact)
                    {
                        hitReactAttackIx = weaponCanInterruptHitReact();
                    }


                    if ( (isInHitReact && hitReactAttackIx >= 0) ||
                         (!isInHitReact))
                    {
                        bool hasTarget = setupCurrentTarget(behavior.meTargetTypes, behavior.mfRadius);
                        if (hasTarget)
                        {
                            if (!selectAttackTask(mCurTargetTransform, hitReactAttackIx))
                            {
                                //abort whatever we're doing (not attacking) and do combat idle instead attacks aren't valid                            
                                if (!hasValidTask() && behavior.mIdleStates.Count > 0) //only do our idle if we are not doing something else
                                {
                                    mbInCombat = true;
                                    miBehaviorEntryDir = 1;//start it over
                                    // Starts the combat idle on a random state, and mbInCombat
                                    // makes doIdleBehavior reset the idle sequence once combat
                                    // ends.
                                    miCurBehaviorEntry = UnityEngine.Random.Range(0, behavior.mIdleStates.Count);
                                    EnemyLogicTypes.IdleState state = behavior.mIdleStates[miCurBehaviorEntry];
                                    setupIdleTask(state.meType, mCurTargetTransform, miCurBehaviorEntry, mbInCombat);
                                }
                            }
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Plays the intro states in order, one per call. Each call is made only once the previous
        /// intro task has ended. With two states the calls give entry 0, then entry 1, and the
        /// third call wraps and marks the intro done. The target lookup uses radius 0, which finds
        /// nothing for the radius-based types, so the intro keeps whatever target is already set.
        /// It expects an attack behavior to exist. With no intro behavior, any queued intro
        /// pushback is played once as a push-back-stun hit react.
        /// </summary>
        private void doIntroBehavior()
        {
            EnemyLogicTypes.IntroBehavior behavior = mCurIntroBehavior;
            if (behavior != null)
            {
                updateIntroBehaviorSequence(); //even if this is the first time entering the idle sequence, we will need to increment miIntroBehaviorEntry from -1 to 0

                if (mbIntroDone)
                {
                    return;
                }

                EnemyLogicTypes.IdleState state = behavior.mIdleStates[miIntroBehaviorEntry];
                setupCurrentTarget(mCurAttackBehavior.meTargetTypes, 0f);
                setupIdleTask(state.meType, mCurTargetTransform, miIntroBehaviorEntry, false);
            }
            else
            {
                mbIntroDone = true;

                if (mbIntroPushback)
                {
                    int animState;
                    Weapon.eHitType reactType;
                    // Damage 0 and energy int.MaxValue are passed so the LogicInfo's hit react
                    // data for a push-back stun is chosen from energy alone.
                    mLogicInfo.getHitReactData(Weapon.eHitType.kPushBackStun, 0, int.MaxValue, out animState, out reactType);
                    Task_HitReactBehavior task = GetTask(kTask_HitReactBehavior) as Task_HitReactBehavior;
                    task.setup(false, Weapon.eHitType.kPushBackStun, 1.0f, mDamageHitBoxWeaponID, animState);
                    SetTask(task);
                    mbIntroPushback = false;
                }
            }
        }

        /// <summary>
        /// Picks the next idle state. Leaving combat first resets the sequence and sets the idle
        /// scan delay; this path expects an attack behavior, which only then exists. Event-type
        /// sequences only step after their start event. A state with an idle weapon is used only
        /// when that weapon can fire. If nothing valid is set up, the default idle task fills in.
        /// </summary>
        private void doIdleBehavior()
        {
            if (mbInCombat)
            {
                EnemyLogicTypes.AttackBehavior abehavior = mCurAttackBehavior;
                miCurBehaviorEntry = -1; //reset to -1 which will make us index 0 on first click
                miBehaviorEntryDir = 1;
                mbInCombat = false;
                mfScanFrequencyDelay = abehavior.mfIdleScanFrequency;
            }

            EnemyLogicTypes.IdleBehavior behavior = mCurIdleBehavior;
            if (behavior != null)
            {
                bool shouldUpdate = true;
                if (behavior.meSequenceType == EnemyLogicTypes.SequenceType.Event)
                {
                    shouldUpdate = mbDoIdleBehaviorEventSequence;
                }

                if (shouldUpdate)
                {
                    updateIdleBehaviorSequence(); //even if this is the first time entering the idle sequence, we will need to increment miCurBehaviorEntry from -1 to 0

                    bool slotSuccess = false;
                    bool validEntry = miCurBehaviorEntry >= 0;
                    // An entry counts as having a projectile only if it names an attack info and
                    // switchIdleBehavior made a weapon for it.
                    bool doesEntryHaveProjectile = validEntry && (mCurIdleBehavior.mIdleStates[miCurBehaviorEntry].mAttackInfoId != null &&
                                                   mIdleWeapons[miCurBehaviorEntry] != null);
                    if (doesEntryHaveProjectile)
                    {
                        slotSuccess = mIdleWeapons[miCurBehaviorEntry].canFire();
                    }
                    if (validEntry && (!doesEntryHaveProjectile || slotSuccess))
                    {
                        EnemyLogicTypes.IdleState state = behavior.mIdleStates[miCurBehaviorEntry];
                        // A state with no target types of its own falls back to the attack
                        // behavior's types and radius.
                        if (state.meTargetTypes.Count == 0)
                        {
                            if (mCurAttackBehavior != null)
                            {
                                setupCurrentTarget(mCurAttackBehavior.meTargetTypes, mCurAttackBehavior.mfRadius);
                            }
                        }
                        else
                        {
                            setupCurrentTarget(state.meTargetTypes, behavior.mfRadius);
                        }

                        setupIdleTask(state.meType, mCurTargetTransform, miCurBehaviorEntry, mbInCombat);
                    }
                }

                if (!hasValidTask())
                {
                    SetTask(GetTask(kTask_DefaultIdle));
                }
            }
        }

        /// <summary>
        /// Starts the head of the queue only when there is no current task. On the server the new
        /// task is sent to clients before it is removed from the queue.
        /// </summary>
        private void switchToNewTaskAndSync()
        {
            if (mCurTask == null && mTaskQueue.Count > 0)
            {
                Task t = mTaskQueue.First.Value;
                if (t != null)
                {
                    startTask(t);

                    if (Network.peerType == NetworkPeerType.Server)
                    {
                        syncTaskWithClients(mCurTask);
                    }

                    mTaskQueue.RemoveFirst();
                }
            }
        }

        private void startTask(Task t)
        {
            mCurTask = t;
            mCurTask.start();
        }

        /// <summary>
        /// Queues an attack and returns true, or returns false. A non-negative attackIx (from the
        /// hit-react path) skips both the custom and the default choice. The custom behavior
        /// decides alone when present. The default keeps states that are not cooling off, are in
        /// range or may move into range, and can fire, then picks one at random by weight. With
        /// weights 1 and 3 the sum is 4; a roll of 2.5 passes the first (2.5 &gt; 1) and picks the
        /// second (2.5 ≤ 4).
        /// </summary>
        private bool selectAttackTask(Transform targetTransform, int attackIx)
        {
            bool doAttack = false;
            if (mWeapons == null || mWeapons.Length == 0 || targetTransform == null)
            {
                return doAttack;
            }

            EnemyLogicTypes.AttackBehavior behavior = mCurAttackBehavior;

            if (attackIx < 0  && mCustomAttackBehavior != null )
            {
                attackIx = mCustomAttackBehavior.selectAttack(transform, targetTransform, behavior, mWeapons);
                if (attackIx < 0)
                {
                    return doAttack;
                }
            }
 
            if (attackIx < 0) //use default behavior if custom behavior failed, or no custom behavior given)
            {
                int numValidWeapons = 0;
                float maxValidWeaponWeight = float.MinValue;

                mValidWeaponIndices.Clear();
                for (int i = 0; i < mWeapons.Length; i++)
                {
                    Weapon curWeapon = mWeapons[i];
                    EnemyLogicTypes.AttackState state = behavior.mAttackStates[i];

                    if (state.mCoolOffTimer != null && isCoolOffTimerRunning(state.mCoolOffTimer.mId))
                    {
                        // on cool down
                        continue;
                    }

                    // States that move into range are kept even when out of range; the others must
                    // already be in range, using multiplier 1 and the default target radius.
                    if (!state.mbMoveWithinRange && !isTargetWithinRange(curWeapon, 1.0f, targetTransform.position, kDefaultTargetRadius))
                    {
                        continue;
                    }

                    if (curWeapon.canFire())
                    {
                        mValidWeaponIndices.Add(i);
                        maxValidWeaponWeight = Mathf.Max(maxValidWeaponWeight, state.mfWeight);

                        numValidWeapons++;
                    }
                }

                if (numValidWeapons > 0)
                {
                    float weightSum = 0;
                    float partialWeight = 0;

                    foreach (int validWeaponIx in mValidWeaponIndices)
                    {
                        float weight = behavior.mAttackStates[validWeaponIx].mfWeight;
                        weightSum += weight;
                    }

                    // The roll lies in [0, weightSum]. If every weight is 0, the roll is 0, the
                    // first partial sum is 0, and the first valid state is picked.
                    float randomWeight = UnityEngine.Random.Range(0, weightSum);
                    foreach (int validWeaponIx in mValidWeaponIndices)
                    {
                        float weight = behavior.mAttackStates[validWeaponIx].mfWeight;
                        partialWeight += weight;

                        if (randomWeight <= partialWeight)
                        {
                            attackIx = validWeaponIx;
                            break;
                        }
                    }
                }
            }

            if (attackIx >= 0)
            {
                EnemyLogicTypes.AttackState state = behavior.mAttackStates[attackIx];
                setupAttackTask(state.meType, targetTransform, attackIx);
                doAttack = true;
            }

            return doAttack;
        }

        /// <summary>
        /// Sets the target on the server, then sets up and hands over the shared attack task for
        /// the type. Attack types other than melee, range and dash queue no task.
        /// </summary>
        private void setupAttackTask(EnemyLogicTypes.AttackType attackType, Transform target, int attackStateIx)
        {
            SetTargetTransformServer(target);

            if (attackType == EnemyLogicTypes.AttackType.Melee)
            {
                Task_MeleeAttack meleeTask = GetTask(kTask_MeleeAttack) as Task_MeleeAttack;
                meleeTask.setup(target, transform.localPosition, transform.localEulerAngles);
                meleeTask.setCurrentAttackState(attackStateIx);
                SetTask(meleeTask);
            }
            else if (attackType == EnemyLogicTypes.AttackType.Range)
            {
                Task_RangeAttack rangeTask = GetTask(kTask_RangeAttack) as Task_RangeAttack;
                rangeTask.setup(target, transform.localPosition, transform.localEulerAngles);
                rangeTask.setCurrentAttackState(attackStateIx);
                SetTask(rangeTask);
            }
            else if (attackType == EnemyLogicTypes.AttackType.Dash)
            {
                Task_DashAttack dashTask = GetTask(kTask_DashAttack) as Task_DashAttack;
                dashTask.setup(target, transform.localPosition, transform.localEulerAngles);
                dashTask.setCurrentAttackState(attackStateIx);
                SetTask(dashTask);
            }
        }

        /// <summary>
        /// Turns an idle type into a set-up task. Each branch sets up the shared task with the
        /// target, the current local position and angles, then passes the state index and the
        /// combat, intro and flee flags. Patrol uses the DirectedWalk task aimed at the current
        /// waypoint. Death kills the enemy on the spot, and an unlisted type queues nothing.
        /// </summary>
        private void setupIdleTask(EnemyLogicTypes.IdleType idleType, Transform target, int idleStateIx, bool bInCombat) 
        {
            SetTargetTransformServer(target);

            if (idleType == EnemyLogicTypes.IdleType.Stationary)
            {
                Task_Stationary stationaryTask = GetTask(kTask_Stationary) as Task_Stationary;
                stationaryTask.setup(target, transform.localPosition, transform.localEulerAngles);
                stationaryTask.setCurrentIdleState(idleStateIx, bInCombat, mbIntroDone, mbFleeing);
                SetTask(stationaryTask);
            }
            else if (idleType == EnemyLogicTypes.IdleType.RandomWalk)
            {
                WayPointSet focalWaypointSet = null;    
                if(mRandomWalkPointSets != null && mRandomWalkPointSets.Length > 0)
                {
                    // Random walk ignores the given target when a random set is active and goes to
                    // a random waypoint of that set, which also becomes the wander focal point.
                    focalWaypointSet = mRandomWalkPointSets[this.miRandomWalkPointSetIndex];
                    if (focalWaypointSet != null)
                    {
                        int i = UnityEngine.Random.Range(0, focalWaypointSet.mWayPoints.Length);
                        target = focalWaypointSet.mWayPoints[i];
                        this.mWanderFocalPoint = target;
                        SetTargetTransformServer(target);
                    }
                }
 
                Task_RandomWalk randomWalkTask = GetTask(kTask_RandomWalk) as Task_RandomWalk;
                randomWalkTask.setup(target, transform.localPosition, transform.localEulerAngles);
                randomWalkTask.setCurrentIdleState(idleStateIx, bInCombat, mbIntroDone, mbFleeing);
                if(focalWaypointSet != null)
                {
                    // The finish event and behavior are this instance's names from the set's maps.
                    // OnEvent removes a name once it has fired, and after that the task gets null.
                    if (focalWaypointSet.mFinishEventMap.ContainsKey(this.gameObject.GetInstanceID()))
                        randomWalkTask.setFinishEvent(focalWaypointSet.mFinishEventMap[this.gameObject.GetInstanceID()]);
                    else
                        randomWalkTask.setFinishEvent(null);

                    if (focalWaypointSet.mFinishBehaviorMap.ContainsKey(this.gameObject.GetInstanceID()))
                        randomWalkTask.setFinishBehavior(focalWaypointSet.mFinishBehaviorMap[this.gameObject.GetInstanceID()]);
                    else
                        randomWalkTask.setFinishBehavior(null);
                }
                SetTask(randomWalkTask);
            }
            else if (idleType == EnemyLogicTypes.IdleType.Patrol)
            {
                // With no patrol sets nothing is queued, and doIdleBehavior falls back to the
                // default idle.
                if (mWayPointSets.Length == 0)
                    return;

                if (miCurWaypointSetIndex == -1)
                {
                    miCurWaypointSetIndex = 0;
                }

                if (miCurWaypoint == -1)
                {
                    miCurWaypoint = findStartWaypoint(mWayPointSets[miCurWaypointSetIndex].mWayPoints);
                }
                else
                {
                    // Later patrols step by the sequence type of the current idle state at this
                    // index.
                    updateWaypointIndex(mCurIdleBehavior.mIdleStates[idleStateIx].meSequenceType);
                }

                Transform waypoint = mWayPointSets[miCurWaypointSetIndex].mWayPoints[miCurWaypoint];
                target = waypoint;
                SetTargetTransformServer(target);

                Task_DirectedWalk patrolTask = GetTask(kTask_DirectedWalk) as Task_DirectedWalk;
                patrolTask.setup(target, transform.localPosition, transform.localEulerAngles);
                patrolTask.setCurrentIdleState(idleStateIx, bInCombat, mbIntroDone, mbFleeing);
                SetTask(patrolTask);
            }
            else if (idleType == EnemyLogicTypes.IdleType.Spawn)
            {
                Task_Spawn spawnTask = GetTask(kTask_Spawn) as Task_Spawn;
                spawnTask.setup(target, transform.localPosition, transform.localEulerAngles);
                spawnTask.setCurrentIdleState(idleStateIx, bInCombat, mbIntroDone, mbFleeing);
                SetTask(spawnTask);
            }
            else if (idleType == EnemyLogicTypes.IdleType.Horde)
            {
                Task_Horde hordeTask = GetTask(kTask_Horde) as Task_Horde;
                hordeTask.setup(target, transform.localPosition, transform.localEulerAngles);
                hordeTask.setCurrentIdleState(idleStateIx, bInCombat, mbIntroDone, mbFleeing);
                SetTask(hordeTask);
            }
            else if (idleType == EnemyLogicTypes.IdleType.WaitForEvent)
            {
                Task_WaitForEvent waitTask = GetTask(kTask_WaitForEvent) as Task_WaitForEvent;
                waitTask.setup(target, transform.localPosition, transform.localEulerAngles);
                waitTask.setCurrentIdleState(idleStateIx, bInCombat, mbIntroDone, mbFleeing);
                SetTask(waitTask);
            }
            else if (idleType == EnemyLogicTypes.IdleType.Teleport)
            {
                Task_Teleport teleportTask = GetTask(kTask_Teleport) as Task_Teleport;
                teleportTask.setup(target, transform.localPosition, transform.localEulerAngles);
                teleportTask.setCurrentIdleState(idleStateIx, bInCombat, mbIntroDone, mbFleeing);
                SetTask(teleportTask);
            }
            else if (idleType == EnemyLogicTypes.IdleType.Death)
            {
                // The Death idle state kills the enemy through the same die and doPostDeath path
                // as lethal damage, guarded so it runs once.
                if (mIsDead == false)
                {
                    mIsDead = true;
                    die(Vector3.zero, Vector3.zero, Weapon.eType.kNone);
                    
                    if (mLogicInfo.miDeathState <= 0)
                    {
                        // Death task will call this at end if animation is playing
                        doPostDeath();
                    }
                }
            }
            else if (idleType == EnemyLogicTypes.IdleType.DirectedWalk)
            {
                Task_DirectedWalk directedWalkTask = GetTask(kTask_DirectedWalk) as Task_DirectedWalk;
                WayPointSet focalWaypointSet = null;
                // The target is the first waypoint of the current directed set; any later
                // waypoints are not read here.
                if (mDirectedWalkPointSets.Length > 0)
                {
                    focalWaypointSet = mDirectedWalkPointSets[this.miDirectedWalkPointSetIndex];
                    if (focalWaypointSet != null)
                    {
                        target = focalWaypointSet.mWayPoints[0];
                        SetTargetTransformServer(target);
                    }
                }

                directedWalkTask.setup(target, transform.localPosition, transform.localEulerAngles);
                directedWalkTask.setCurrentIdleState(idleStateIx, bInCombat, mbIntroDone, mbFleeing);
                if (mbTemporaryInvincibility)
                {
                    directedWalkTask.setTargetPosition(mStartPos);
                    directedWalkTask.setOverrideSpeed(mLogicInfo.mAbortMovementSpeed);
                }

                if(focalWaypointSet != null)
                {
                    if (focalWaypointSet.mFinishEventMap.ContainsKey(this.gameObject.GetInstanceID()))
                        directedWalkTask.setFinishEvent(focalWaypointSet.mFinishEventMap[this.gameObject.GetInstanceID()]);
                    else
                        directedWalkTask.setFinishEvent(null);

                    if (focalWaypointSet.mFinishBehaviorMap.ContainsKey(this.gameObject.GetInstanceID()))
                        directedWalkTask.setFinishBehavior(focalWaypointSet.mFinishBehaviorMap[this.gameObject.GetInstanceID()]);
                    else
                        directedWalkTask.setFinishBehavior(null);
                }
                SetTask(directedWalkTask);
            }
            else if (idleType == EnemyLogicTypes.IdleType.Turret)
            {
                Task_Turret turretTask = GetTask(kTask_Turret) as Task_Turret;
                turretTask.setup(target, transform.localPosition, transform.localEulerAngles);
                turretTask.setCurrentIdleState(idleStateIx, bInCombat, mbIntroDone, mbFleeing);
                SetTask(turretTask);
            }
            else if (idleType == EnemyLogicTypes.IdleType.Follow)
            {
                Task_Follow task = GetTask(kTask_Follow) as Task_Follow;
                task.setup(target, transform.localPosition, transform.localEulerAngles);
                task.setCurrentIdleState(idleStateIx, bInCombat, mbIntroDone, mbFleeing);
                SetTask(task);
            }
            else if (idleType == EnemyLogicTypes.IdleType.Timer)
            {
                Task_Timer task = GetTask(kTask_Timer) as Task_Timer;
                task.setup(target, transform.localPosition, transform.localEulerAngles);
                task.setCurrentIdleState(idleStateIx, bInCombat, mbIntroDone, mbFleeing);
                SetTask(task);
            }
        }

        /// <summary>
        /// Moves the patrol index by sequence type. PingPong with 4 waypoints at index 3 going +1
        /// reaches 4, flips to -1 and lands on 2; with one waypoint the clamp keeps it at 0. Loop
        /// wraps to 0 only past the end. Random rerolls once on a repeat and accepts the second
        /// roll.
        /// </summary>
        private void updateWaypointIndex(EnemyLogicTypes.SequenceType type)
        {
            int numWaypoints = mWayPointSets[miCurWaypointSetIndex].mWayPoints.Length;

            if (type == EnemyLogicTypes.SequenceType.PingPong)
            {
                miCurWaypoint += miDir;

                if (miCurWaypoint >= numWaypoints || miCurWaypoint < 0)
                {
                    miDir = -miDir;
                    miCurWaypoint += 2 * miDir;
                    miCurWaypoint = Mathf.Clamp(miCurWaypoint, 0, numWaypoints - 1);
                }
            }
            else if (type == EnemyLogicTypes.SequenceType.Loop)
            {
                miCurWaypoint += miDir;
                if (miCurWaypoint >= numWaypoints)
                {
                    miCurWaypoint = 0;
                }
            }
            else if (type == EnemyLogicTypes.SequenceType.Random)
            {
                int newWaypoint = UnityEngine.Random.Range(0, numWaypoints);
                if (miCurWaypoint == newWaypoint)
                {
                    newWaypoint = UnityEngine.Random.Range(0, numWaypoints);
                }
                //don't care if we get the same waypoint
                miCurWaypoint = newWaypoint;
            }
        }

        /// <summary>
        /// Advances the intro; past the last state it wraps to 0 and marks the intro done, and
        /// doIntroBehavior then returns without starting a task.
        /// </summary>
        private void updateIntroBehaviorSequence()
        {
            EnemyLogicTypes.IntroBehavior behavior = mCurIntroBehavior;            
            miIntroBehaviorEntry++;
            if (miIntroBehaviorEntry >= behavior.mIdleStates.Count)
            {
                miIntroBehaviorEntry = 0;
                mbIntroDone = true;
            }
        }

        /// <summary>
        /// Advances the idle entry by sequence type. Random rerolls once on a repeat. Loop wraps
        /// while the loop count allows and otherwise stays on the last state. PingPong bounces like
        /// patrol waypoints. Event runs once: with 3 states it gives 0, 1, 2, then -1, and switches
        /// the event sequence off until the next start event.
        /// </summary>
        private void updateIdleBehaviorSequence()
        {
            EnemyLogicTypes.IdleBehavior behavior = mCurIdleBehavior;
            if (behavior.meSequenceType == EnemyLogicTypes.SequenceType.Random)
            {
                int entryIx = UnityEngine.Random.Range(0, behavior.mIdleStates.Count);
                if (miCurBehaviorEntry == entryIx)
                {
                    entryIx = UnityEngine.Random.Range(0, behavior.mIdleStates.Count);
                }
                //don't care if we get the same entry
                miCurBehaviorEntry = entryIx;
            }
            else if (behavior.meSequenceType == EnemyLogicTypes.SequenceType.Loop)
            {
                miCurBehaviorEntry += miBehaviorEntryDir;
                if (miCurBehaviorEntry >= behavior.mIdleStates.Count)
                {
                    if (behavior.miLoopCount == 0 || mLoopCounter < behavior.miLoopCount)
                    {
                        miCurBehaviorEntry = 0;
                        mLoopCounter++;
                    }
                    else
                    {
                        miCurBehaviorEntry -= miBehaviorEntryDir;
                    }
                }
            }
            else if (behavior.meSequenceType == EnemyLogicTypes.SequenceType.PingPong)
            {
                miCurBehaviorEntry += miBehaviorEntryDir;
                if (miCurBehaviorEntry >= behavior.mIdleStates.Count || miCurBehaviorEntry < 0)
                {
                    miBehaviorEntryDir = -miBehaviorEntryDir;
                    miCurBehaviorEntry += 2 * miBehaviorEntryDir;
                    miCurBehaviorEntry = Mathf.Clamp(miCurBehaviorEntry, 0, behavior.mIdleStates.Count - 1);
                }
            }
            else if (behavior.meSequenceType == EnemyLogicTypes.SequenceType.Event)
            {
                miCurBehaviorEntry += miBehaviorEntryDir;
                if (miCurBehaviorEntry >= behavior.mIdleStates.Count)
                {
                    miCurBehaviorEntry = -1;
                    mbDoIdleBehaviorEventSequence = false;
                }
            }
        }

        /// <summary>
        /// Tasks use these two as a small blackboard; a value stays until it is overwritten.
        /// </summary>
        public void sendStateMessage(string key, int value)
        {
            mMessageMap[key] = value;
        }

        public int getStateMessage(string key)
        {
            if (mMessageMap.ContainsKey(key))
            {
                return mMessageMap[key];
            }
            return 0;
        }

        /// <summary>
        /// Checks both the queue head and the current task, so a hit react that has been queued but
        /// not started already counts.
        /// </summary>
        private bool isHitReacting()
        {
            if (mTaskQueue.Count > 0)
            {
                Task task = mTaskQueue.First.Value;
                if (task.GetTaskID() == kTask_HitReactBehavior)
                {
                    return true;
                }
            }

            if (mCurTask != null)
            {
                if (mCurTask.GetTaskID() == kTask_HitReactBehavior)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The queue head decides first: a queued hit react answers even if a different hit react
        /// is the current task.
        /// </summary>
        private bool isFreezeHitReacting()
        {
            if (mTaskQueue.Count > 0)
            {
                Task task = mTaskQueue.First.Value;
                if (task.GetTaskID() == kTask_HitReactBehavior)
                {
                    Task_HitReactBehavior hitReactTask = task as Task_HitReactBehavior;
                    return hitReactTask.getDamageType() == Weapon.eHitType.kFreeze;
                }
            }

            if (mCurTask != null)
            {
                if (mCurTask.GetTaskID() == kTask_HitReactBehavior)
                {
                    Task_HitReactBehavior hitReactTask = mCurTask as Task_HitReactBehavior;
                    return hitReactTask.getDamageType() == Weapon.eHitType.kFreeze;
                }
            }
            return false;
        }

        /// <summary>
        /// Only the current task counts; a queued attack does not.
        /// </summary>
        private bool isAttacking()
        {
            if (mCurTask != null)
            {
                int taskId = mCurTask.GetTaskID();
                if (taskId == kTask_MeleeAttack || taskId == kTask_RangeAttack || taskId == kTask_DashAttack)
                {
                    return true;
                }
            }
            return false;
        }

        private bool isFollowing()
        {
            if (mCurTask != null)
            {
                int taskId = mCurTask.GetTaskID();
                if (taskId == kTask_Follow)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Forces a super hit react; damage and energy of int.MaxValue make the LogicInfo pick its
        /// super reaction. Only when one is chosen does the enemy enter super mode, which blocks
        /// flee, attack scans and normal hit reacts until OnSuperAttackEnd.
        /// </summary>
        public void OnSuperAttack(float speed)
        {
            int animState;
            Weapon.eHitType remappedReactType;

            if (miHealth > 0 && hitReact(Vector3.zero, AnimationStates.sMeleeEnemySuperHitReact, speed, int.MaxValue, Weapon.eHitType.kSuper, int.MaxValue, out animState, out remappedReactType, false))
            {
                mbSuperAttackMode = true;
                Task_HitReactBehavior task = GetTask(kTask_HitReactBehavior) as Task_HitReactBehavior;
                task.setup(true, Weapon.eHitType.kSuper, speed, mDamageHitBoxWeaponID, animState);
                SetTask(task);
            }
        }

        public void OnSuperAttackEnd()
        {
            mbSuperAttackMode = false;
        }

        public bool superAttackMode()
        {
            return mbSuperAttackMode;
        }

        private int findStartWaypoint(Transform[] wayPoints)
        {
            // The nearest waypoint not exactly under the enemy; the first one when all are under it.
            Vector3 curPos = transform.position;
            int start = 0;

            float distSquared = float.MaxValue;
            for (int i = 0; i < wayPoints.Length; i++)
            {
                float curDist = Utils.distanceSquared(curPos, wayPoints[i].position);
                // Strict less-than keeps the earlier index on a tie; an empty array returns 0.
                if (curDist < distSquared && curDist != 0)
                {
                    distSquared = curDist;
                    start = i;
                }
            }

            return start;
        }
        
        /// <summary>
        /// Only activates enemies set to wait for a trigger; leaving the trigger does not
        /// deactivate them.
        /// </summary>
        public override void OnTriggerSwitchEnter()
        {
            if (mbActivatedByTrigger)
            {
                mbTriggerActivated = true;
            }
        }

        public override void OnTriggerSwitchExit()
        {
        }

        /// <summary>
        /// Inactive only while waiting for an activator that has not fired; OnTriggerEnter ignores
        /// hits until then.
        /// </summary>
        private bool IsActive()
        {
            bool bIsActive = true;

            if (WaitToBeEnabledByActivator())
            {
                bIsActive = mbTriggerActivated;
            }

            return bIsActive;
        }

        /// <summary>
        /// Registers the listeners this enemy reacts to. Patrol start events and all random or
        /// directed walk events go to OnEvent through this IEventListener. Idle and attack behavior
        /// names other than "defaultBehavior" go to the behavior-switch handlers. Wave-end events
        /// whose states request it feed mEventsTriggeredQueue. Sleep and wake events are registered
        /// only when set.
        /// </summary>
        private void RegisterEvents()
        {
            EventManager em = EventManager.GetInstance();
            int goID = gameObject.GetInstanceID();
            //register for waypointsets events
            for (int i = 0; i < mWayPointSets.Length; i++)
            {
                WayPointSet pointSet = mWayPointSets[i];
                if (pointSet != null)
                {
                    em.AddListener(pointSet.mStartEvent, this);
                }
            }

            for (int i = 0; i < mRandomWalkPointSets.Length; ++i)
            {
                WayPointSet pointSet = mRandomWalkPointSets[i];
                if (pointSet != null)
                {
                    em.AddListener(pointSet.mStartEvent, this);
                    if (pointSet.mStartEventMap.ContainsKey(goID))
                        em.AddListener(pointSet.mStartEventMap[goID], this);
                    if (pointSet.mFinishEventMap.ContainsKey(goID))
                        em.AddListener(pointSet.mFinishEventMap[goID], this);
                    if (pointSet.mStartBehaviorMap.ContainsKey(goID))
                        em.AddListener(pointSet.mStartBehaviorMap[goID], this);
                    if (pointSet.mFinishBehaviorMap.ContainsKey(goID))
                        em.AddListener(pointSet.mFinishBehaviorMap[goID], this);
                }
            }

            for (int i = 0; i < mDirectedWalkPointSets.Length; ++i)
            {
                WayPointSet pointSet = mDirectedWalkPointSets[i];
                if (pointSet != null)
                {
                    em.AddListener(pointSet.mStartEvent, this);
                    if (pointSet.mStartEventMap.ContainsKey(goID))
                        em.AddListener(pointSet.mStartEventMap[goID], this);
                    if (pointSet.mFinishEventMap.ContainsKey(goID))
                        em.AddListener(pointSet.mFinishEventMap[goID], this);
                    if (pointSet.mStartBehaviorMap.ContainsKey(goID))
                        em.AddListener(pointSet.mStartBehaviorMap[goID], this);
                    if (pointSet.mFinishBehaviorMap.ContainsKey(goID))
                        em.AddListener(pointSet.mFinishBehaviorMap[goID], this);
                }
            }

            foreach (string eventString in mLogicInfo.mIdleBehaviors.Keys)
            {
                if (eventString != "defaultBehavior")
                {
                    em.AddListener(eventString, OnEventSwitchIdleBehavior);
                }

                foreach (EnemyLogicTypes.IdleState state in mLogicInfo.mIdleBehaviors[eventString].mIdleStates)
                {
                    if (state.mWaveEndEventAddToTriggeredQueue)
                    {
                        em.AddListener(state.mWaveEndEvent, OnWaitForEventAddToTriggeredQueue);
                    }
                }
            }

            foreach (string eventString in mLogicInfo.mAttackBehaviors.Keys)
            {
                if (eventString != "defaultBehavior")
                {
                    em.AddListener(eventString, OnEventSwitchAttackBehavior);
                }
            }

            if (mSleepEvent != null && mSleepEvent.Length > 0)
            {
                em.AddListener(mSleepEvent, OnEventSleep);
            }

            if (mWakeupEvent != null && mWakeupEvent.Length > 0)
            {
                em.AddListener(mWakeupEvent, OnEventWakeup);
            }
        }

        /// <summary>
        /// Called from doPostDeath to drop the listeners for the die-now event, the waypoint
        /// events, the behavior switches and sleep/wake, so a destroyed enemy no longer receives
        /// them.
        /// </summary>
        private void UnregisterEvents()
        {
            EventManager em = EventManager.GetInstance();
            if (!string.IsNullOrEmpty(mDieNowEvent))
            {
                em.RemoveListener(mDieNowEvent, OnEventDieNow);
            }

            int goID = gameObject.GetInstanceID();
            //unregister from waypointsets events
            for (int i = 0; i < mWayPointSets.Length; i++)
            {
                WayPointSet pointSet = mWayPointSets[i];
                if (pointSet != null)
                {
                    em.RemoveListener(pointSet.mStartEvent, this);
                }
            }

            for (int i = 0; i < mRandomWalkPointSets.Length; ++i)
            {
                WayPointSet pointSet = mRandomWalkPointSets[i];
                if (pointSet != null)
                {
                    if (pointSet.mStartEventMap.ContainsKey(goID))
                        em.RemoveListener(pointSet.mStartEventMap[goID], this);
                    if (pointSet.mFinishEventMap.ContainsKey(goID))
                        em.RemoveListener(pointSet.mFinishEventMap[goID], this);
                    if (pointSet.mStartBehaviorMap.ContainsKey(goID))
                        em.RemoveListener(pointSet.mStartBehaviorMap[goID], this);
                    if (pointSet.mFinishBehaviorMap.ContainsKey(goID))
                        em.RemoveListener(pointSet.mFinishBehaviorMap[goID], this);
                }
            }

            for (int i = 0; i < mDirectedWalkPointSets.Length; ++i)
            {
                WayPointSet pointSet = mDirectedWalkPointSets[i];
                if (pointSet != null)
                {
                    if (pointSet.mStartEventMap.ContainsKey(goID))
                        em.RemoveListener(pointSet.mStartEventMap[goID], this);
                    if (pointSet.mFinishEventMap.ContainsKey(goID))
                        em.RemoveListener(pointSet.mFinishEventMap[goID], this);
                    if (pointSet.mStartBehaviorMap.ContainsKey(goID))
                        em.RemoveListener(pointSet.mStartBehaviorMap[goID], this);
                    if (pointSet.mFinishBehaviorMap.ContainsKey(goID))
                        em.RemoveListener(pointSet.mFinishBehaviorMap[goID], this);
                }
            }

            foreach (string eventString in mLogicInfo.mIdleBehaviors.Keys)
            {
                if (eventString != "defaultBehavior")
                {
                    em.RemoveListener(eventString, OnEventSwitchIdleBehavior);
                }
            }

            foreach (string eventString in mLogicInfo.mAttackBehaviors.Keys)
            {
                if (eventString != "defaultBehavior")
                {
                    em.RemoveListener(eventString, OnEventSwitchAttackBehavior);
                }
            }

            if (mSleepEvent != null && mSleepEvent.Length > 0)
            {
                em.RemoveListener(mSleepEvent, OnEventSleep);
            }

            if (mWakeupEvent != null && mWakeupEvent.Length > 0)
            {
                em.RemoveListener(mWakeupEvent, OnEventWakeup);
            }
        }

        /// <summary>
        /// Only names the LogicInfo defines are queued; the switch waits for switchQueuedBehaviors.
        /// </summary>
        private void OnEventSwitchIdleBehavior(string eventString, string userData)
        {
            if (mLogicInfo.mIdleBehaviors.ContainsKey(eventString))
            {
                mQueuedIdleBehaviorSwitchEvent = eventString;
                mbBehaviorSwitchQueued = true;
            }
        }
        /// <summary>
        /// Keeps each wave-end name at most once, no matter how often the event fires.
        /// </summary>
        private void OnWaitForEventAddToTriggeredQueue(string eventString, string userData)
        {
            if (!mEventsTriggeredQueue.Contains(eventString))
            {
                mEventsTriggeredQueue.Add(eventString);
            }
        }

        private void OnEventSwitchAttackBehavior(string eventString, string userData)
        {
            if (mLogicInfo.mAttackBehaviors.ContainsKey(eventString))
            {
                mQueuedAttackBehaviorSwitchEvent = eventString;
                mbBehaviorSwitchQueued = true;
            }
        }

        private void OnEventSleep(string eventString, string userData)
        {
            if (mSleepEvent == eventString && !sleeping())
            {
                gotoSleep();
            }
        }

        /// <summary>
        /// Aborting the sleep task is enough to wake the enemy: sleeping() turns false and runLogic
        /// picks behaviors again next frame.
        /// </summary>
        private void OnEventWakeup(string eventString, string userData)
        {
            if (mWakeupEvent == eventString && sleeping())
            {
                abortCurrentTask();
            }
        }
        
        private void OnEventDieNow(string eventString, string userData)
        {
            dieNow(true);
        }

        /// <summary>
        /// Kills through the normal damage path. It clears both invincibility sources first, then
        /// deals health plus one, so health 40 takes 41 damage and ends at -1. Infinite health and
        /// god mode still block it, and only the server or an offline game marks the kill.
        /// </summary>
        public void dieNow(bool bCanSpawnOnDestroy)
        {
            if (!IsDead())
            {
                mbSpawnOnDestroy = bCanSpawnOnDestroy;
                mfInvincibleWhenSpawnedForTime = 0.0f;
                mbTemporaryInvincibility = false;
                applyDamage(miHealth + 1, Vector3.forward, transform.position, Weapon.eType.kGod_Attack);
            }
        }

        public string getDieNowEvent()
        {
            return mDieNowEvent;
        }

        /// <summary>
        /// Stores the name, turned into a local name when bLocal is set, registers OnEventDieNow
        /// for it and returns the final name, so the caller can fire the same string.
        /// </summary>
        public string setDieNowEvent(string eventString, bool bLocal)
        {
            mDieNowEvent = eventString;

            if (bLocal)
            {
                mDieNowEvent = Utils.ConvertEventNameToLocalEventName(mDieNowEvent, gameObject);
            }

            EventManager.GetInstance().AddListener(mDieNowEvent, OnEventDieNow);

            return mDieNowEvent;
        }
        
        /// <summary>
        /// Aborts whatever is running before starting the shared sleep task, so the sleep replaces
        /// any current behavior.
        /// </summary>
        private void gotoSleep()
        {
            if (!sleeping())
            {
                abortCurrentTask();
                Task_Sleep sleepTask = GetTask(kTask_Sleep) as Task_Sleep;
                sleepTask.setup(transform);
                SetTask(sleepTask);
            }
        }

        public bool sleeping()
        {
            if (mCurTask != null && mCurTask.GetTaskID() == kTask_Sleep)
            {
                return true;
            }
            return false;
        }

        public void setInitialIntroBehavior(string eventString)
        {
            mInitialIntroBehaviorEvt = eventString;
        }

        /// <summary>
        /// Makes a waypoint set current. A new patrol set resets the waypoint to -1 so the next
        /// patrol starts at its nearest point. Any random or directed walk in progress is stopped
        /// so the new set is used next.
        /// </summary>
        public void handlePointUpdate(WayPointSet pt, WayPointSet[] set, int i)
        {
            if (set == mWayPointSets)
            {
                miCurWaypointSetIndex = i;
                miCurWaypoint = -1;
            }
            else if (set == mRandomWalkPointSets)
            {
                miRandomWalkPointSetIndex = i;
            }
            else if (set == mDirectedWalkPointSets)
            {
                miDirectedWalkPointSetIndex = i;
            }

            abortCurrentWalkTask();
        }

        /// <summary>
        /// Stops a running walk with OnExit and returns true, or returns false when the current
        /// task is not a walk.
        /// </summary>
        public bool abortCurrentWalkTask()
        {
            int taskId = -1;
            if (mCurTask != null)
            {
                taskId = mCurTask.GetTaskID();
            }
            if (mCurTask != null && taskId == kTask_RandomWalk)
            {
                Task_RandomWalk task = mCurTask as Task_RandomWalk;
                task.stop(EnemyLogicTypes.MessageConditionals.OnExit);
                return true;
            }
            else if (mCurTask != null && taskId == kTask_DirectedWalk)
            {
                Task_DirectedWalk task = mCurTask as Task_DirectedWalk;
                task.stop(EnemyLogicTypes.MessageConditionals.OnExit);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Handles events sent to this listener. Idle start and stop events switch the Event-type
        /// sequence on and off. A patrol start event selects that patrol set. For random and
        /// directed sets, a start event selects the set. Finish and start/finish-behavior events
        /// queue the idle behavior named by the set's shared field, and a per-instance name that
        /// matched is removed so it fires only once.
        /// </summary>
        public void OnEvent(string eventString, string userData)
        {
            EnemyLogicTypes.IdleBehavior behavior = mCurIdleBehavior;
            if (behavior != null)
            {
                if (behavior.mStartEvent == eventString)
                {
                    mbDoIdleBehaviorEventSequence = true; //switch on start
                }
                else if (behavior.mStopEvent == eventString)
                {
                    mbDoIdleBehaviorEventSequence = false;//reset to off
                    miCurBehaviorEntry = -1; //reset the entry
                }
            }

            for (int i = 0; i < mWayPointSets.Length; i++)
            {
                WayPointSet pointSet = mWayPointSets[i];
                if (pointSet != null && pointSet.mStartEvent == eventString)
                {
                    handlePointUpdate(pointSet, mWayPointSets, i);
                }
            }

            // Unity's overloaded equality makes this false once the component has been destroyed,
            // so a late event skips the walk-set handling.
            if (this != null)
            {
                int goID = this.gameObject.GetInstanceID();
                for (int i = 0; i < mRandomWalkPointSets.Length; ++i)
                {
                    WayPointSet pointSet = mRandomWalkPointSets[i];
                    if (pointSet != null)
                    {
                        string eventString2 = pointSet.mStartEventMap.ContainsKey(goID) ? pointSet.mStartEventMap[goID] : string.Empty;
                        string eventString3 = pointSet.mFinishEventMap.ContainsKey(goID) ? pointSet.mFinishEventMap[goID] : string.Empty;

                        string startBehavior = pointSet.mStartBehaviorMap.ContainsKey(goID) ? pointSet.mStartBehaviorMap[goID] : string.Empty;
                        string finishBehavior = pointSet.mFinishBehaviorMap.ContainsKey(goID) ? pointSet.mFinishBehaviorMap[goID] : string.Empty;
                        if ((eventString == eventString2) || (eventString == pointSet.mStartEvent))
                        {
                            handlePointUpdate(pointSet, mRandomWalkPointSets, i);
                        }
                        if ((eventString == eventString3) || (eventString == pointSet.mFinishEvent))
                        {
                            OnEventSwitchIdleBehavior(pointSet.mFinishEvent, null);

                            if (eventString == eventString3)
                            {
                                pointSet.mFinishEventMap.Remove(gameObject.GetInstanceID());
                            }
                        }

                        if ((eventString == startBehavior) || (eventString == pointSet.mStartBehavior))
                        {
                            OnEventSwitchIdleBehavior(pointSet.mStartBehavior, null);

                            if (eventString == startBehavior)
                            {
                                pointSet.mStartBehaviorMap.Remove(gameObject.GetInstanceID());
                            }
                        }
                        if ((eventString == finishBehavior) || (eventString == pointSet.mFinishBehavior))
                        {
                            OnEventSwitchIdleBehavior(pointSet.mFinishBehavior, null);

                            if (eventString == finishBehavior)
                            {
                                pointSet.mFinishBehaviorMap.Remove(gameObject.GetInstanceID());
                            }
                        }
                    }
                }

                for (int i = 0; i < mDirectedWalkPointSets.Length; ++i)
                {
                    WayPointSet pointSet = mDirectedWalkPointSets[i];
                    if (pointSet != null)
                    {
                        string eventString2 = pointSet.mStartEventMap.ContainsKey(goID) ? pointSet.mStartEventMap[goID] : string.Empty;
                        string eventString3 = pointSet.mFinishEventMap.ContainsKey(goID) ? pointSet.mFinishEventMap[goID] : string.Empty;

                        string startBehavior = pointSet.mStartBehaviorMap.ContainsKey(goID) ? pointSet.mStartBehaviorMap[goID] : string.Empty;
                        string finishBehavior = pointSet.mFinishBehaviorMap.ContainsKey(goID) ? pointSet.mFinishBehaviorMap[goID] : string.Empty;
                        if ((eventString == eventString2) || (eventString == pointSet.mStartEvent))
                        {
                            handlePointUpdate(pointSet, mDirectedWalkPointSets, i);
                        }
                        if ((eventString == eventString3) || (eventString == pointSet.mFinishEvent))
                        {
                            OnEventSwitchIdleBehavior(pointSet.mFinishEvent, null);

                            if (eventString == eventString3)
                            {
                                pointSet.mFinishEventMap.Remove(gameObject.GetInstanceID());
                            }
                        }

                        if ((eventString == startBehavior) || (eventString == pointSet.mStartBehavior))
                        {
                            OnEventSwitchIdleBehavior(pointSet.mStartBehavior, null);

                            if (eventString == startBehavior)
                            {
                                pointSet.mStartBehaviorMap.Remove(gameObject.GetInstanceID());
                            }
                        }
                        if ((eventString == finishBehavior) || (eventString == pointSet.mFinishBehavior))
                        {
                            OnEventSwitchIdleBehavior(pointSet.mFinishBehavior, null);

                            if (eventString == finishBehavior)
                            {
                                pointSet.mFinishBehaviorMap.Remove(gameObject.GetInstanceID());
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles one hit from a collider whose layer is in the LogicInfo's enemy types mask, for
        /// example layer 9 tests bit 512. It collects damage, heal, hit energy, confusion and
        /// damage over time from the HitBox. It heals before damage and queues a hit react only if
        /// the enemy survives outside super mode. On a god-projectile kill it spawns a bonus, and
        /// it plays the weapon's impact sound.
        /// </summary>
        protected override void OnTriggerEnter(Collider other)
        {
            if (miHealth <= 0 || !IsActive())
            {
                return;
            }

            base.OnTriggerEnter(other);

            int otherLayer = other.gameObject.layer;

            Vector3 dir = Vector3.forward;
            Vector3 hitPos = Vector3.zero;
            bool isGodProjectile = otherLayer == ObjectLayer.kGodProjectile;

            if ((1 << otherLayer & mLogicInfo.mEnemyTypes) != 0)
            {
                HitBox hb = other.gameObject.GetComponent<HitBox>();
                if (hb == null)
                {
                    return;
                }

                Projectile proj = other.gameObject.GetComponent<Projectile>();
                // The colliding object is stored as the attacker even without a Projectile; the
                // owner keeps its value from an earlier hit when this projectile has no owner.
                mAttackerGO = other.gameObject;
                if (mAttackerGO != null && proj != null)
                {
                    dir = proj.getDir();

                    if (proj.getOwner() != null)
                    {
                        mAttackOwnerGO = proj.getOwner().gameObject;
                        hitPos = proj.getOwner().position;
                    }
                }

                // Ignores this enemy's own projectiles, judged by the owner's instance id.
                if (mAttackOwnerGO != null && mAttackOwnerGO.GetInstanceID() == this.gameObject.GetInstanceID())
                {
                    return;
                }

                mDamageHitBoxWeaponID = hb.GetWeaponID();
                
                Weapon.eType weaponType = Weapon.eType.kNone;
                Weapon.eHitType hitType = Weapon.eHitType.kNormal;
                int damage = 0;
                int healPercent = 0;
                int hitEnergy = 0;
                bool wasCriticalHit = false;
                Weapon hitWeapon = null;

                if (hb != null)
                {
                    healPercent = hb.GetHealPercent();
                    hitWeapon = hb.GetWeapon();
                    weaponType = hb.GetWeaponType();
                    hitType = hb.GetDamageType();
                    int debugDamage = 0;
                    if (otherLayer == ObjectLayer.kPlayerProjectile)
                    {
                        debugDamage = DebugCheats.addToPlayerDamage;
                    }
                    damage = hb.GetDamage(out wasCriticalHit) + debugDamage;
                    float dist = Vector3.Distance(hb.transform.position, transform.position);
                    hitEnergy = hb.GetHitEnergy(dist);

                    AttackInfo aI = hb.GetAttackInfo();
                    float duration = hb.GetConfusionSpellDuration();
                    // The LogicInfo multiplier scales confusion; a multiplier of 0 makes this
                    // enemy immune.
                    duration *= mLogicInfo.mConfusionSpellMultiplier;
                    if (duration > 0)
                    {
                        beginOverrides(EnemyLogicTypes.TargetType.Enemy, ObjectLayer.kPlayerProjectile, 0.1f, duration);
                    }
                     
                    if (aI != null)
                    {
                        if (aI.mDamageOverTime > 0 || aI.mDamageOverTimeFx != null)
                        {
                            applyDamageOverTime(aI, true);
                        }
                    }
                } //  - end if (hb != null)

                applyHeal(healPercent);

                // A random speed between 1.0 and 1.2 makes repeated hit reacts look less uniform.
                float animSpeed = UnityEngine.Random.Range(1.0f, 1.2f);
                bool isDead = applyDamage(damage, dir, hitPos, weaponType);
                int animState;
                Weapon.eHitType remappedReactType;
                
                if (isDead == false && !mbSuperAttackMode && hitReact(dir, AnimationStates.sMeleeEnemyHitReact, animSpeed, damage, hitType, hitEnergy, out animState, out remappedReactType, wasCriticalHit))
                {
                    Task_HitReactBehavior task = GetTask(kTask_HitReactBehavior) as Task_HitReactBehavior;
                    task.setup(false, remappedReactType, 1.0f, mDamageHitBoxWeaponID, animState);
                    SetTask(task);
                }

                if (isDead && isGodProjectile && mActOfGodBonus != null && mActOfGodBonus.Length > 0)
                {
                    int ix = UnityEngine.Random.Range(0, mActOfGodBonus.Length);
                    GameObject bonus = mActOfGodBonus[ix];
                    if (bonus != null)
                    {
                        Utils.spawnOneShotPrefab(bonus, transform.position, 0);
                    }
                }

                if (hitWeapon != null && hitWeapon.miImpactSfxMinIx >= 0)
                {
                    SoundBank.playRandomSound(transform.position, hitWeapon.miImpactSfxMinIx, hitWeapon.miImpactSfxMaxIx, UnityEngine.Random.Range(0.7f, 1.0f), false);
                }
            } //  - end if ((1 << otherLayer & mLogicInfo.mEnemyTypes) != 0)
        }

        /// <summary>
        /// Applies repeat damage each physics step that a hitbox stays inside the trigger. This
        /// path plays no hit react and no effects besides the damage flash.
        /// </summary>
        private void OnTriggerStay(Collider other)
        {
            if (DebugCheats.ignoreCollisions)
            {
                return;
            }

            int otherLayer = other.gameObject.layer;

            Vector3 dir = Vector3.forward;
            Vector3 hitPos = Vector3.zero;
            Weapon.eType weaponType = Weapon.eType.kNone;
            Weapon.eHitType hitType = Weapon.eHitType.kNormal;
            int damage = 0;
            Weapon hitWeapon = null;

            if ((1 << otherLayer & mLogicInfo.mEnemyTypes) != 0)
            {
                HitBox hb = other.gameObject.GetComponent<HitBox>();
                if (hb != null)
                {
                    hitWeapon = hb.GetWeapon();
                    weaponType = hb.GetWeaponType();
                    hitType = hb.GetDamageType();

                    int repeatDamage = hb.GetRepeatDamage();
                    if (repeatDamage > 0)
                    {
                        damage = repeatDamage + DebugCheats.addToEnemyDamage;
                        bool isDead = applyDamage(damage, dir, hitPos, weaponType);
                    }
                }
            }
        }

        /// <summary>
        /// Applies damage and returns whether health is now at or below zero on the server or
        /// offline. The flash plays even when invincible. The health triggers and the flee drop
        /// total are updated. The death sequence runs only once, guarded by mIsDead, and
        /// doPostDeath is called directly only when there is no death animation state to call it
        /// later.
        /// </summary>
        private bool applyDamage(int damage, Vector3 hitDir, Vector3 hitPos, Weapon.eType weaponType)
        {
            bool isDead = false;
            if (damage > 0)
            {
                flashMaterialOnDamage();
            }

            if (DebugCheats.enemyGodMode || mbTemporaryInvincibility || mbInfiniteHealth || mfInvincibleWhenSpawnedForTime > 0)
            {
                // Invincible: no damage is taken, but we still want to do the hit effect
            }
            else
            {
                int origHealth = miHealth;

                miHealth -= damage;
                ShowTextPling("[FF0000]" + damage + "[-] (" + miHealth + "/" + miMaxHealth + ")");

                // For example, health 80 of 200 passes 40, so thresholds at 50 and 75 would both
                // fire.
                CheckHealthTriggers(GetHealthPercentage() * 100);

                if (miHealth > 0 && !mbFleeing)
                {
                    // For example, 30 damage against max health 200 adds 15 to the drop total.
                    float fHealthDrop = Mathf.Abs((float)damage / (float)miMaxHealth) * 100f;
                    mfHealthDropPercent += fHealthDrop;
                }
            }

            if (Network.peerType == NetworkPeerType.Server || Network.peerType == NetworkPeerType.Disconnected)
            {
                if (miHealth <= 0)
                {
                    isDead = true;
                }
            }

            if (isDead && !mIsDead)
            {
                mIsDead = true;
                die(hitDir, hitPos, weaponType);
                // die sets up the local death; Die is the EnemyBase call with the remote class
                // type, so the death also goes over the network.
                Die(hitDir, hitPos, weaponType, ClientServer.RemoteClassType.kEnemyBase);
                if (mLogicInfo.miDeathState <= 0)
                {
                    // Death task will call this at end if animation is playing
                    doPostDeath();
                }
            }


            return isDead;
        }

        /// <summary>
        /// Heals a percent of max health, capped: with max 200, a 25 percent heal adds 50, and 180
        /// would become 200.
        /// </summary>
        private void applyHeal(int healPercent)
        {
            if (healPercent > 0)
            {
                miHealth += (int)(miMaxHealth * (healPercent / 100f));
                if (miHealth > miMaxHealth)
                {
                    miHealth = miMaxHealth;
                }
                ShowTextPling("[FF0000]" + healPercent + "[-] (" + miHealth + "/" + miMaxHealth + ")");

            }
        }

        /// <summary>
        /// Fires every threshold at or above the current health percent, so a big hit can fire
        /// several at once. Fired entries are collected and removed after the loop, because a List
        /// cannot be changed while it is enumerated.
        /// </summary>
        private void CheckHealthTriggers(float healthPercentage)
        {
            if (mHealthTriggerThresholds != null && mHealthTriggerThresholds.Count > 0)
            {
                List<KeyValuePair<float, string>> removeList = new List<KeyValuePair<float, string>>();
                foreach(KeyValuePair<float, string> pair in mHealthTriggerThresholds)
                {
                    if (healthPercentage <= pair.Key)
                    {
                        EventManager.GetInstance().TriggerEvent(pair.Value);
                        removeList.Add(pair);
                    }
                }

                foreach (KeyValuePair<float, string> remove in removeList)
                {
                    mHealthTriggerThresholds.Remove(remove);
                }
            }
        }

        private void spawnDeathFx(Vector3 pos, Vector3 hitDir)
        {
            if (mDeathFx != null)
            {
                GameObject fx = Utils.spawnOneShotPrefab(mDeathFx, pos, 5);
                CompositeEffect fxComp = fx.GetComponent<CompositeEffect>();
                if (fxComp != null)
                {
                    fxComp.start(0, transform, null, pos, hitDir, mfScale);
                }
            }
        }

        /// <summary>
        /// Local death setup. It aborts the task, unregisters from QueryManager, moves all children
        /// to layer 0 and sets the dead tag so the object stops counting as a live enemy. It then
        /// disables navigation, stops audio, queues a high-priority death task when there is a
        /// death animation state, and destroys and clears both weapon arrays.
        /// </summary>
        protected override void die(Vector3 dir, Vector3 attackerPos, Weapon.eType weaponType)
        {
            abortCurrentTask();

            mDeathAttackerPos = attackerPos;
            QueryManager.unregisterInstance(this, mLogicInfo.mUserType, this.miOwnerInstanceId);
            Utils.SetLayerRecurse(gameObject, 0);
            transform.gameObject.tag = kDeadObjectTag;

            if (mNavMeshAgent != null)
            {
                mNavMeshAgent.enabled = false;
            }

            AudioSource audio = transform.GetComponent<AudioSource>();
            if (audio != null)
            {
                audio.Stop();
            }

            if (mLogicInfo.miDeathState > 0)
            {
                Task_Death deathTask = GetTask(kTask_Death) as Task_Death;
                deathTask.setup(null, transform.position, transform.eulerAngles);
                deathTask.SetPriority(Task.ePriority.eHigh);
                SetTask(deathTask);
            }

            if (mIdleWeapons != null)
            {
                for (int i = 0; i < mIdleWeapons.Length; i++)
                {
                    Weapon w = mIdleWeapons[i];
                    if (w != null)
                        w.destroy();
                    mIdleWeapons[i] = null;
                }
            }
            mIdleWeapons = null;

            if (mWeapons != null)
            {
                for (int i = 0; i < mWeapons.Length; i++)
                {
                    Weapon w = mWeapons[i];
                    if (w != null)
                        w.destroy();
                    mWeapons[i] = null;
                }
            }
            mWeapons = null;
        }

        /// <summary>
        /// The flag makes the enemy always report alive, whatever EnemyBase says.
        /// </summary>
        public override bool IsDead()
        {
            if (mbIsDeadOnlyAfterDeathState)
            {
                return false;
            }
            return base.IsDead();
        }

        private bool isRunningDeathTask()
        {
            if (mCurTask != null && mCurTask.GetTaskID() == kTask_Death)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True when any active damage-over-time came from the pet eagle gold attack; doPostDeath
        /// then spawns pet gold coins.
        /// </summary>
        private bool IsGoldDropDamageOverTimeActive()
        {
            if (mDotObjects != null)
            { 
                for (int i = mDotObjects.Count - 1; i >= 0; i--)
                {
                    DamageOverTime dot = mDotObjects[i];
                    if (dot.getWeaponType() == Weapon.eType.kPetEagle_GoldAttack)
                    {                
                        return true;
                    }
                }            
            }
            return false;
        }

        /// <summary>
        /// Runs once per death, either directly from the killing path or from the death task at its
        /// end. In order, it runs spawn-on-destroy, destroys the custom behavior, spawns drops and
        /// slot-machine pulls at the body center, fires the return projectile, death effects and
        /// debris, triggers on-death switches, adds gold coins for experience enemies, then fires
        /// the death event, unregisters listeners, counts the kill and destroys the enemy.
        /// </summary>
        public void doPostDeath()
        {
            // only one has this for now so it should only be a few extra instructions per kill of enemy type
            if (mbSpawnOnDestroy)
            {
                SpawnOnDestroy spodComp = GetComponent<SpawnOnDestroy>();
                if (spodComp != null)
                {
                    spodComp.OnLogicCoreDestroy(this);
                }
            }

            //remove custom behavior resources
            if (mCustomAttackBehavior != null)
            {
                mCustomAttackBehavior.destroy();
            }

            Vector3 dropItemPos = this.transform.position + mCenterOffset;
            // Direction from the body toward the last attacker, normalized, used to throw the
            // death effect and debris.
            Vector3 hitDir = mDeathAttackerPos - this.transform.position;
            hitDir.Normalize();

            Pickup.SpawnPickups(mItemDrops.ToArray(), dropItemPos, Quaternion.identity);

            PlayerBase player = PlayerManager.GetInstance().GetLocalPlayerBase();
            StatAttribute.AggregateData agugData = null;
            if (player != null)
            {
                agugData = player.GetAggregateStatsData();
            }
            int slotMachineCount = mItemDropSlotMachines.Count;
            for (int i = 0; i < slotMachineCount; i++)
            {
                Pickup.PullSlots(mItemDropSlotMachines[i], dropItemPos, agugData);
            }

            // Later effects start 1 unit above the drop point, and 2 more when a return projectile
            // is fired.
            dropItemPos.y += 1f;

            //if i have a spawn controller, spawn a return projectile
            if (mSpawnControllerTransform != null)
            {
                dropItemPos.y += 2.0f;

                GameObject returnToSpawnObj = Utils.spawnOneShotPrefab(mReturnToSpawnPrefab, dropItemPos, 0);
                EnemyProjectile ep = returnToSpawnObj.GetComponent<EnemyProjectile>();
                ep.mEventOnDeath = mReturnEventOnDeath;
                ep.mbDestroyOnCollision = true;
                // The target is jittered by up to 1 unit on each axis around the spawn controller.
                Vector3 targetPos = mSpawnControllerTransform.position + new Vector3(Random.Range(-1.0f, 1.0f), Random.Range(-1.0f, 1.0f), Random.Range(-1.0f, 1.0f));
                ep.fireStraight(dropItemPos, targetPos, true);
                ep.setFireDelay(1.0f);
            }
            spawnDeathFx(dropItemPos, hitDir);

            if (mHitDebris != null)
            {
                Vector3 maxSpeed = Vector3.zero;
                maxSpeed.Set(1, 1, 1);
                Utils.spawnDebris(mHitDebris, dropItemPos, 2, 0.2f, 0.4f, 10f, 20f, 0, 1, hitDir, 5.0f, maxSpeed);
            }

            if (mTriggerOnDeath != null)
            {
                for (int i = 0; i < mTriggerOnDeath.Length; ++i)
                {
                    mTriggerOnDeath[i].OnTriggerSwitchEnter();
                }
            }

            if (mbDropsExperience) // If this enemy normally drops experience
            {
                if (IsGoldDropDamageOverTimeActive())
                {
                    Pet pet = PlayerManager.GetInstance().GetLocalPlayerBase().GetPet();
                    if (pet != null)
                    {
                        PetData petData = PetData.GetPetData(pet.GetPetData().mID);
                        int petExp = PlayerEntitlement.GetPlayerEntitlement().GetPetExperience(petData.mSaveID);
                        int level = petData.GetLevelForExperience(petExp);
                        // One coin, each worth 1, per point of the pet's value at its current
                        // level.
                        int value = petData.GetValueAtLevel(level);  

                        GameObject goldCoin = UnityEngine.Resources.Load("Prefabs/Items/PickupGoldCoin") as GameObject;
                        for (int i = 0; i < value; i++)
                        {
                            GameObject goldPickup = (UnityEngine.GameObject)UnityEngine.Object.Instantiate(goldCoin);
                            goldPickup.transform.position = this.transform.position;
                            goldPickup.GetComponent<Pickup>().miValue = 1;
                            Bounce comp = goldPickup.AddComponent<Bounce>();
                            comp.startVelocity = new Vector3(UnityEngine.Random.value * 6 - 3, (UnityEngine.Random.value * 3) + 15, UnityEngine.Random.value * 6 - 3);
                            comp.gravity = 1.25f;
                        }
                    }
                }

                if (player != null)
                {
                    Buff buff = player.HasBuff(Buff.eType.kGoldDropBuff);
                    if (buff != null)
                    {
                        int goldDropAmount = (buff as GoldBuff).mGoldDropAmount;
                        // Spawn gold pickups here
                        for (int i = 0; i < goldDropAmount; ++i)
                        {
                            GameObject goldCoin = UnityEngine.Resources.Load("Prefabs/Items/PickupGoldCoin") as GameObject;
                            GameObject goldPickup = (UnityEngine.GameObject)UnityEngine.Object.Instantiate(goldCoin);
                            goldPickup.transform.position = this.transform.position;
                            Bounce comp = goldPickup.AddComponent<Bounce>();
                            comp.startVelocity = new Vector3(UnityEngine.Random.value * 6 - 3, (UnityEngine.Random.value * 3) + 15, UnityEngine.Random.value * 6 - 3);
                            comp.gravity = 1.25f;
                        }
                    }
                }
            } //  - end you get exp for killing this enemy

            EventManager.GetInstance().TriggerEvent(mEventOnDeath);

            UnregisterEvents();

            PlayerEntitlement.GetPlayerEntitlement().AddTallyCount(mLogicInfo.mName);

            // Destroy comes last, after every event and drop has used this object.
            Destroy();
            // Other stuff is done in task_death
        }

        /// <summary>
        /// Plays the hit feedback and reports whether a hit-react task should be queued. A sleeping
        /// enemy gets no feedback. A fleeing enemy ignores hits other than super and freeze.
        /// Effects, debris, the hit event and on-hit triggers run before the final checks, so they
        /// play even when the answer is false. A current hit react with a higher hit type than this
        /// one blocks it, and the LogicInfo makes the final choice of animation state and reaction.
        /// </summary>
        private bool hitReact(Vector3 dir, int animControlParam, float animSpeed, int damage, Weapon.eHitType hitType, int hitEnergy, out int animState, out Weapon.eHitType remappedReactType, bool didCriticalHit)
        {
            animState = -1;
            remappedReactType = Weapon.eHitType.kNormal;

            // Special case for pushback we need to know if we should also stun this enemy after it has stopped moving
            if (hitType == Weapon.eHitType.kPushBackStun)
            {
                // Set before the early returns, so a push-back stun re-enables the stun even when
                // no react plays.
                mbStunAfterPushback = true;
            }

            hitEnergy += this.miHitEnergyMod;

            if(sleeping())
            {
                return false;
            }

            if (isFleeing())
            {
                if (hitType != Weapon.eHitType.kSuper && hitType != Weapon.eHitType.kFreeze)
                {
                    return false;
                }
            }

            Vector3 hitPos = transform.position + mCenterOffset;

            GameObject hitEffect = Weapon.GetFxForHitType(hitType);
            if (hitEffect == null)
            {
                hitEffect = mHitFx;
            }

            Utils.spawnOneShotPrefab(hitEffect, hitPos, 2);

            if (didCriticalHit)
            {
                Utils.spawnOneShotPrefab(Weapon.GetFxForHitType(Weapon.eHitType.kCrit), hitPos, 2);
            }

            if (mHitDebris != null)
            {
                Vector3 maxSpeed = Vector3.zero;
                maxSpeed.Set(1, 1, 1);
                Utils.spawnDebris(mHitDebris, hitPos, 2, 0.2f, 0.4f, 10f, 20f, 0, 1, dir, 5.0f, maxSpeed);
            }

            EventManager.GetInstance().TriggerEvent(mEventOnHit);

            if (mTriggerOnHit != null)
            {
                for (int i = 0; i < mTriggerOnHit.Length; ++i)
                {
                    mTriggerOnHit[i].OnTriggerSwitchEnter();
                }
            }

            ShakeObject shaker = gameObject.GetComponent<ShakeObject>();
            if (shaker != null)
            {
                shaker.startShaking();
            }

            if (mCurTask != null) //cant override a super with a normal hit
            {
                Task_HitReactBehavior hitReactTask = mCurTask as Task_HitReactBehavior;
                if(hitReactTask != null)
                {
                    if (hitReactTask.getDamageType() > hitType)
                    {
                        return false;
                    }
                }
            }

            bool didHitReact = mLogicInfo.getHitReactData(hitType, damage, hitEnergy, out animState, out remappedReactType);

            return didHitReact;
        }

        public void setAnimationState(int val)
        {
            mAnimComponent.SetInteger(AnimationStates.sAnimationState, val);
        }

        /// <summary>
        /// Stored so spawner_setup can reapply it, and written at once into every attack behavior
        /// of the shared LogicInfo.
        /// </summary>
        public void setAttackBehaviorRadius(float val)
        {
            tempAttackRadius = val;

            if (mLogicInfo != null && mLogicInfo.mAttackBehaviors.Count > 0)
            {
                foreach (EnemyLogicTypes.AttackBehavior ab in mLogicInfo.mAttackBehaviors.Values)
                {
                    ab.mfRadius = tempAttackRadius;
                }
            }
        }

        public void setIdleBehaviorRadius(float val)
        {
            tempIdleRadius = val;

            if (mLogicInfo != null && mLogicInfo.mIdleBehaviors.Count > 0)
            {
                foreach (EnemyLogicTypes.IdleBehavior ab in mLogicInfo.mIdleBehaviors.Values)
                {
                    ab.mfRadius = tempIdleRadius;
                }
            }
        }

        /// <summary>
        /// True when the weapon can fire and the current target sits inside its range band, using
        /// the current target radius.
        /// </summary>
        public bool canAttack(Weapon curWeapon, float rangeMul)
        {
            if (curWeapon.canFire() && mCurTargetTransform != null)
            {
                return isTargetWithinRange(curWeapon, rangeMul, mCurTargetTransform.position, mfCurTargetRadius);
            }
            return false;
        }

        /// <summary>
        /// Compares in the XZ plane against squared ranges, with the squared target radius added to
        /// both limits. With range 10, min 2, multiplier 1 and radius 1, the limits are 101 and 5.
        /// A distance of 8 (64) is in range, and the outer reach is about 10.05 units, not 11.
        /// </summary>
        public bool isTargetWithinRange(Weapon curWeapon, float rangeMul, Vector3 targetPos, float targetRadius)
        {
            float distToTargetSquared = Utils.distanceSquaredXZ(transform.position, targetPos);
            float rangeSquared = curWeapon.mAttackInfo.mRange * rangeMul;
            float minRangeSquared = curWeapon.mAttackInfo.mMinRange * rangeMul;

            rangeSquared *= rangeSquared;
            minRangeSquared *= minRangeSquared;

            if (distToTargetSquared <= rangeSquared + (targetRadius * targetRadius) && distToTargetSquared >= minRangeSquared + (targetRadius * targetRadius))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the first object in list order that is inside the radius, skipping nulls, this
        /// object and unroutable ones; it does not look for the nearest.
        /// </summary>
        private Transform rangeSearch(List<GameObject> objects, float radius)
        {
            Transform result = null;
            foreach (GameObject go in objects)
            {
                if (go == null)
                {
                    continue;
                }

                // Ignore cloned objects
                if (go.GetInstanceID() == gameObject.GetInstanceID())
                {
                    continue;
                }

                if (!isRoutableTo(go))
                {
                    continue;
                }

                Vector3 pos = go.transform.position;
                float distSquared = Utils.distanceSquared(transform.position, pos);
                if (distSquared <= radius * radius)
                {
                    result = go.transform;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Finds one target of a type. For Player, Enemy, Npc and UserType a radius of 0 or less
        /// gives null. Enemy, Npc and UserType search an inner radius of max(radius/4, 20) first,
        /// so radius 100 tries 25 then 100 and radius 40 tries 20 then 40. Custom searches by the
        /// current idle state's tag and picks either the object nearest the closest player or a
        /// random one.
        /// </summary>
        private Transform findTargetFromType(EnemyLogicTypes.TargetType targetType, float radius)
        {
            Transform result = null;

            if (targetType == EnemyLogicTypes.TargetType.Player)
            {
                if (radius > 0)
                {
                    result = PlayerManager.GetInstance().findPlayerToAttack(transform.position, radius, useTargetSlots()); //actually the enemy will always run up to within the radius range and stand still if this bottoms out
                }
            }
            else if (targetType == EnemyLogicTypes.TargetType.Enemy)
            {
                if (radius > 0)
                {
                    List<GameObject> objects = QueryManager.findInstanceByTag("Enemy");
                    if (objects != null)
                    {
                        //search for closest enemy within a smaller radius first
                        float miniSearchRadius = Mathf.Max(radius * 0.25f, 20); //make sure radius is a reasonable size
                        result = rangeSearch(objects, miniSearchRadius);
                        if (result == null)
                        {
                            //search for closest enemy within given radius             
                            result = rangeSearch(objects, radius);
                        }
                    }
                }
            }
            else if (targetType == EnemyLogicTypes.TargetType.Npc)
            {
                if (radius > 0)
                {
                    List<GameObject> objects = QueryManager.findInstanceByTag("NPC");
                    if (objects != null)
                    {
                        //search for closest npc within a smaller radius first
                        float miniSearchRadius = Mathf.Max(radius * 0.25f, 20); //make sure radius is a reasonable size
                        result = rangeSearch(objects, miniSearchRadius);
                        if (result == null)
                        {
                            //search for closest enemy within given radius             
                            result = rangeSearch(objects, radius);
                        }
                    }
                }
            }
            else if (targetType == EnemyLogicTypes.TargetType.UserType)
            {
                EnemyLogicTypes.AttackBehavior behavior = getCurrentAttackBehavior();
                if (behavior != null && radius > 0 && !string.IsNullOrEmpty(behavior.mUserTypeTarget))
                {
                    List<GameObject> objects = QueryManager.findInstanceByUserType(behavior.mUserTypeTarget);
                    if (objects != null)
                    {
                        //search for closest npc within a smaller radius first
                        float miniSearchRadius = Mathf.Max(radius * 0.25f, 20); //make sure radius is a reasonable size
                        result = rangeSearch(objects, miniSearchRadius);
                        if (result == null)
                        {
                            //search for closest enemy within given radius             
                            result = rangeSearch(objects, radius);
                        }
                    }
                }
            }
            else if (targetType == EnemyLogicTypes.TargetType.Custom)
            {
                // Custom targets read the state at miCurBehaviorEntry, so this type belongs to
                // idle states reached through doIdleBehavior.
                GameObject[] objects = GameObject.FindGameObjectsWithTag(mCurIdleBehavior.mIdleStates[miCurBehaviorEntry].mGameObjectTargetTag);
                if (objects.Length == 0)
                {
                    result = null;
                    mCurTargetTransform = null;
                }
                else if (mCurIdleBehavior.mIdleStates[miCurBehaviorEntry].mCustomTargetType == EnemyLogicTypes.CustomTargetSearchType.Closest)
                {
                    float closestDistWithoutRooms = radius * radius;
                    Transform playerClosestToPoint = PlayerManager.GetInstance().getClosestPlayerToPoint(gameObject.transform.position, radius * radius);
                       
                    int closestObjectIndex = -1;
                    if (playerClosestToPoint != null)
                    {              
                        for (int i = 0; i < objects.Length; ++i)
                        {
                            float distSquared = Utils.distanceSquaredXZ(objects[i].transform.position, playerClosestToPoint.position);
                            if (distSquared < closestDistWithoutRooms)
                            {
                                closestDistWithoutRooms = distSquared;
                                closestObjectIndex = i;
                            }
                        }       
                    }

                    // No player in range, or no object within the radius of that player, so a
                    // random tagged object is used instead.
                    if (closestObjectIndex == -1)
                    {                        
                        int objIx = UnityEngine.Random.Range(0, objects.Length);
                        result = objects[objIx].transform;                                             
                    }
                    else 
                    {                   
                        result = objects[closestObjectIndex].transform;
                    } 
                }
                else if (mCurIdleBehavior.mIdleStates[miCurBehaviorEntry].mCustomTargetType == EnemyLogicTypes.CustomTargetSearchType.Random)
                {
                    int objIx = UnityEngine.Random.Range(0, objects.Length);
                    result = objects[objIx].transform;
                }
            }
            else
            {
                Debug.LogError(targetType.ToString() + " not supported yet!");
            }

            return result;
        }

        /// <summary>
        /// Finds and sets the target on the server or offline; clients only report whether a target
        /// is already set. An override target type wins, an empty list means Player, and a listed
        /// Player is tried before the others. After that, one candidate per type is collected and
        /// one is picked at random. When nothing is found the old target stays, except for a Custom
        /// search that finds no tagged objects.
        /// </summary>
        public bool setupCurrentTarget(List<EnemyLogicTypes.TargetType> targetTypes, float radius)
        {
            // Only network host will be updating the transform so we can avoid all this nonsense
            if (Network.peerType == NetworkPeerType.Server || Network.peerType == NetworkPeerType.Disconnected)
            {
                Transform targetTransform = null;
                EnemyLogicTypes.TargetType targetType;

                if (meOverrideAttackTargetType != EnemyLogicTypes.TargetType.None)
                {
                    targetType = meOverrideAttackTargetType;
                    targetTransform = findTargetFromType(targetType, radius);
                }
                else if (targetTypes.Count == 0)
                {
                    targetType = EnemyLogicTypes.TargetType.Player;
                    targetTransform = findTargetFromType(targetType, radius);
                }                
                else if (targetTypes.Count > 0)
                {
                    bool playerRequired = false;

                    Transform playerTargetTransform = null;

                    foreach (EnemyLogicTypes.TargetType targ in targetTypes)
                    {
                        if (targ == EnemyLogicTypes.TargetType.Player)
                        {
                            playerRequired = true;
                        }
                    }

                    if (playerRequired)
                    {
                        playerTargetTransform = findTargetFromType(EnemyLogicTypes.TargetType.Player, radius);
                        targetTransform = playerTargetTransform;
                    }

                    if (targetTransform == null)
                    {
                        List<Transform> validTargetTransforms = new List<Transform>();

                        for (int i = 0; i < targetTypes.Count; i++)
                        {
                            Transform t = findTargetFromType(targetTypes[i], radius);
                            if (t != null)
                            {
                                validTargetTransforms.Add(t);
                            }
                        }

                        if (validTargetTransforms.Count > 0)
                        {
                            targetTransform = validTargetTransforms[UnityEngine.Random.Range(0, validTargetTransforms.Count)];
                        }
                    }
                }
                else
                {
                    return false;
                }

                if (targetTransform != null)
                {
                    SetTargetTransformServer(targetTransform);
                    return true;
                }
                
                return false;
            }

            return mCurTargetTransform != null;
        }

        /// <summary>
        /// Aim point on the current target: its LogicCore focus point, else a smashable object's
        /// custom point, else its collider center, else its pivot; Vector3.zero when there is no
        /// target.
        /// </summary>
        public Vector3 getEnemyPos()
        {
            if (mCurTargetTransform != null)
            {
                Vector3 position;

                LogicCore lc = mCurTargetTransform.GetComponent<LogicCore>();
                SmashableObject smashableObject = mCurTargetTransform.GetComponent<SmashableObject>();
                if (lc != null && lc.mTargetFocusPoint != null)
                {
                    position = lc.mTargetFocusPoint.position;
                }
                else if (smashableObject != null && smashableObject.mCustomTargetPos != null)
                {
                    position = smashableObject.mCustomTargetPos.position;
                }
                else
                {
                    Collider col = mCurTargetTransform.GetComponent<Collider>();
                    if (col != null)
                    {
                        position = col.bounds.center;
                    }
                    else
                    {
                        position = mCurTargetTransform.position;
                    }
                }

                return position;
            }

            return Vector3.zero;
        }
        /// <summary>
        /// Ends a hit-react pushback by stopping navigation; it does nothing when no pushback is
        /// running.
        /// </summary>
        public override void StopPushBack()
        {
            if (mbHitReactPushBack)
            {
                stopNavigation();
                mbHitReactPushBack = false;
            }
        }

        public EnemyLogicTypes.LogicInfo getLogicInfo()
        {
            return mLogicInfo;
        }

        public bool requiresPreStart()
        {
            return mbPreStart;
        }

        public void preStartDone()
        {
            mbPreStart = false;
        }

        public int animatorDefaultStateNameHash()
        {
            return miAnimatorDefaultStateNameHash;
        }

        public Vector3 getRandomWalkFocalPoint()
        {
            // In combat the wander centers on the target; otherwise on the focal point set by
            // follow or random walk, then on the start position.
            if (mbInCombat && mCurTargetTransform != null)
            { 
                return mCurTargetTransform.position; 
            }

            if (mWanderFocalPoint != null)
            {
                return mWanderFocalPoint.position;
            }
            else
            {
                return mStartPos;
            }
        }

        public Vector3 getStartPos()
        {
            return mStartPos;
        }

        /// <summary>
        /// True when there is no agent, or once a computed path ends within threshold of the
        /// destination (compared squared, so 1 means within 1 unit). Partial and invalid paths also
        /// count as done, so callers do not wait forever on a target they cannot reach. A pending
        /// path is never done.
        /// </summary>
        public bool navigationDone(float threshold = 1.0f)
        {
            if (mNavMeshAgent == null)
            {
                return true;
            }

            if (!mNavMeshAgent.pathPending)
            {
                if (mNavMeshAgent.pathStatus == NavMeshPathStatus.PathComplete)
                {
                    float distToDestination = Utils.distanceSquared(mNavMeshAgent.destination, gameObject.transform.position);

                    if (distToDestination != float.PositiveInfinity && distToDestination < threshold * threshold)
                    { 
                        return true;
                    }
                }
                else if (mNavMeshAgent.pathStatus == NavMeshPathStatus.PathPartial ||
                         mNavMeshAgent.pathStatus == NavMeshPathStatus.PathInvalid)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Only a finished, complete path is invalid-free; no agent or a pending path counts as
        /// valid so callers keep waiting.
        /// </summary>
        public bool pathValid()
        {
            if (mNavMeshAgent != null && !mNavMeshAgent.pathPending)
            {
                if (mNavMeshAgent.pathStatus == NavMeshPathStatus.PathComplete)
                {
                    return true;
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// Does nothing off the navmesh. Otherwise it restores the acceleration that stopNavigation
        /// replaced and sets speed and destination before resuming.
        /// </summary>
        public void startNavigation(Vector3 destPos, float speed)
        {
            if (mNavMeshAgent == null || !mNavMeshAgent.isOnNavMesh)
            {
                return; 
            }

            mNavMeshAgent.speed = speed;
            mNavMeshAgent.acceleration = mAcceleration;
            mNavMeshAgent.SetDestination(destPos);
            mNavMeshAgent.Resume();
        }

        /// <summary>
        /// Clears the path and sets speed 0 with unlimited acceleration so the agent stops at once
        /// instead of slowing down.
        /// </summary>
        public void stopNavigation()
        {
            if (mNavMeshAgent != null && mNavMeshAgent.enabled && mNavMeshAgent.isOnNavMesh)
            {
                mNavMeshAgent.ResetPath();
                mNavMeshAgent.Stop();
                mNavMeshAgent.speed = 0.0f;
                mNavMeshAgent.acceleration = float.MaxValue;
            }
        }

        public float getNavigationSpeed()
        {
            if (mNavMeshAgent != null && mNavMeshAgent.enabled)
            {
                return mNavMeshAgent.speed;
            }
            return 0.0f;
        }

        public void updateRandomHeadLookAt()
        {
            if (mHeadLookController != null)
            {
                mHeadLookController.updateRandomHeadLookAt();
            }
        }

        /// <summary>
        /// Both overloads aim 5 units above the given point.
        /// </summary>
        public void updateTargetHeadLookAt(Transform target)
        {
            if (mHeadLookController != null && target != null)
            {
                Vector3 position = target.position;
                position.y += 5;
                mHeadLookController.target = position;
            }
        }

        public void updateTargetHeadLookAt(Vector3 targetPos)
        {
            if (mHeadLookController != null)
            {
                targetPos.y += 5;
                mHeadLookController.target = targetPos;
            }
        }

        public void setHeadLookAtStraightAhead()
        {
            if (mHeadLookController != null)
            {
                mHeadLookController.lookStraightAhead();
            }
        }

        public GameObject getAttacker()
        {
            return mAttackerGO;
        }

        /// <summary>
        /// Turns at 30 degrees per second, and only when rotation is locked; faceAttackerImmediate
        /// uses 1000 so the turn is effectively instant.
        /// </summary>
        public void faceAttacker()
        {
            if (mbLockRotation && mAttackOwnerGO != null)
            {
                Utils.faceTargetPos(this.transform, mAttackOwnerGO.transform.position, 30 /*degreesPerSecond*/);
            }
        }

        public void faceAttackerImmediate()
        {
            if (mAttackOwnerGO != null)
            {
                Utils.faceTargetPos(this.transform, mAttackOwnerGO.transform.position, 1000 /*degreesPerSecond*/);
            }
        }

        /// <summary>
        /// Returns null for an index past the end; callers use the attack-state index that matches
        /// mWeapons.
        /// </summary>
        public Weapon getWeapon(int ix)
        {
            if (ix < mWeapons.Length)
            {
                return mWeapons[ix];
            }
            return null;
        }

        public Weapon getIdleWeapon(int ix)
        {
            if (ix < mIdleWeapons.Length && ix >= 0)
            {
                return mIdleWeapons[ix];
            }
            return null;
        }

        public void copyWeaponData(Weapon w)
        {
            if (mHitBoxController != null)
            {
                mHitBoxController.CopyWeaponData(w, null);
            }
        }

        public void setDamageMultiplier(float val)
        {
            if (mHitBoxController != null)
            {
                mHitBoxController.SetDamageMultiplier(val);
            }
        }

        /// <summary>
        /// Sets the damage of the first weapon named attackId in each array, optionally scaled by
        /// its base multiplier and truncated: 10 with multiplier 1.5 becomes 15, and 7 with 1.5
        /// becomes 10.
        /// </summary>
        public void setDamageForWeapon(string attackId, int damageVal, bool bApplyBaseDamageMultiplier)
        {
            if (mWeapons != null)
            {
                foreach (Weapon weapon in mWeapons)
                {
                    if (weapon.mAttackInfo.mName == attackId)
                    {
                        if (bApplyBaseDamageMultiplier)
                        {
                            weapon.mAttackInfo.mDamage = (int)(damageVal * weapon.mAttackInfo.mBaseDamageMultiplier);
                        }
                        else
                        {
                            weapon.mAttackInfo.mDamage = damageVal;
                        }
                        break;
                    }
                }
            }
            if (mIdleWeapons != null)
            {
                foreach (Weapon weapon in mIdleWeapons)
                {
                    if (weapon != null && weapon.mAttackInfo.mName == attackId)
                    {
                        if (bApplyBaseDamageMultiplier)
                        {
                            weapon.mAttackInfo.mDamage = (int)(damageVal * weapon.mAttackInfo.mBaseDamageMultiplier);
                        }
                        else 
                        {
                            weapon.mAttackInfo.mDamage = damageVal;
                        }                            
                        break;
                    }
                }
            }
        }

        public void resetAllEvents()
        {
            if (mHitBoxController != null)
            {
                mHitBoxController.resetAllEvents();
            }

            if(mVisibilityController != null)
            {
                mVisibilityController.resetAllEvents();
            }
        }

        /// <summary>
        /// Starting an id that is already known restarts it with the new duration; otherwise a new
        /// timer is added.
        /// </summary>
        public void startCoolOffTimer(int id, float duration)
        {
            RuntimeCoolOffTimer timer = null;
            if (mCoolOffTimerMap.ContainsKey(id))
            {
                timer = mCoolOffTimerMap[id];
                timer.mfTimer = duration;
            }
            else
            {
                timer = new RuntimeCoolOffTimer();
                timer.mfTimer = duration;
                mCoolOffTimerMap[id] = timer;
            }
        }

        /// <summary>
        /// Counts every timer down and clamps at 0. It runs only from runLogic, so cool-offs pause
        /// whenever behaviors are not being evaluated.
        /// </summary>
        private void updateCoolOffTimers()
        {
            foreach (RuntimeCoolOffTimer timer in mCoolOffTimerMap.Values)
            {
                if (timer.mfTimer > 0)
                {
                    timer.mfTimer -= Time.deltaTime;
                    if (timer.mfTimer < 0)
                    {
                        timer.mfTimer = 0;
                    }
                }
            }
        }

        public bool isCoolOffTimerRunning(int id)
        {
            if (mCoolOffTimerMap.ContainsKey(id))
            {
                RuntimeCoolOffTimer timer = mCoolOffTimerMap[id];
                return timer.mfTimer > 0;
            }
            return false;
        }

        public float getTimerDelay(string name)
        {
            if (mTimers != null)
            {
                foreach (Timer timer in mTimers)
                {
                    if (timer.mName == name)
                    {
                        return timer.mDelaySeconds;
                    }
                }
            }

            return 0;
        }

        public EnemyLogicTypes.IdleBehavior getCurrentIdleBehavior()
        {
            return mCurIdleBehavior;
        }

        public EnemyLogicTypes.AttackBehavior getCurrentAttackBehavior()
        {
            return mCurAttackBehavior;
        }

        public EnemyLogicTypes.FollowBehavior getCurrentFollowBehavior()
        {
            return mCurFollowBehavior;
        }
        public EnemyLogicTypes.IntroBehavior getCurrentIntroBehavior()
        {
            return mCurIntroBehavior;
        }

        /// <summary>
        /// True only when slots are enabled and no override has turned them off; a confusion
        /// override sets mbOverrideUseSlots false.
        /// </summary>
        public bool useTargetSlots()
        {
            bool bTargetOverride = true; //may be overridden if have a melee range behavior to close on the player
            return mbUsePlayerSlots && mbOverrideUseSlots == bTargetOverride;
        }

        /// <summary>
        /// Marks the object so target searches skip it, and asks QueryManager for a notification
        /// keyed by this instance.
        /// </summary>
        public void registerUnroutableInstance(GameObject obj)
        {
            mUnroutableObjects[obj.GetInstanceID()] = true;

            QueryManager.registerUnroutableNotification(gameObject.GetInstanceID(), this);
        }

        public void clearUnroutableMap()
        {
            mUnroutableObjects.Clear();
        }

        public bool isRoutableTo(GameObject obj)
        {
            if (obj != null)
            {
                if (mUnroutableObjects.ContainsKey(obj.GetInstanceID()))
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Keeps one DamageOverTime per attack id. Another hit from the same attack restarts its
        /// timer only on a primary hit, and a new attack id adds a new entry.
        /// </summary>
        public void applyDamageOverTime(AttackInfo ai, bool bPrimaryHit)
        {
            if (mDotObjects == null)
            {
                mDotObjects = new List<DamageOverTime>();
            }

            bool bAllocateNew = true;

            foreach (DamageOverTime dot in mDotObjects)
            {
                if (ai.mID == dot.getAttackID())
                {
                    if (bPrimaryHit) //only reset the timer if we have been hit by the same projectile
                    {
                        dot.resetTimer();
                    }
                    bAllocateNew = false;
                    break;
                }
            }

            if (bAllocateNew)
            {
                DamageOverTime dotNew = new DamageOverTime();
                dotNew.init(ai, transform);

                mDotObjects.Add(dotNew);
            }
        }

        /// <summary>
        /// Goes backwards so RemoveAt does not skip entries. Tick damage goes through applyDamage,
        /// so a damage-over-time effect can kill and start the death sequence.
        /// </summary>
        private void updateDotObjects()
        {
            if (mDotObjects != null)
            {
                for (int i = mDotObjects.Count - 1; i >= 0; i--)
                {
                    DamageOverTime dot = mDotObjects[i];

                    // Note that internally the DamageOverTime class handles mDotDur < 0 correctly
                    // and always returns 0 or isn't done
                    int ret = dot.update();
                    if (ret > 0)
                    {
                        // Note that we are ignoring if this is a crit hit.
                        applyDamage(ret, Vector3.zero, Vector3.zero, dot.getWeaponType());
                    }
                    if (dot.done())
                    {
                        mDotObjects.RemoveAt(i);
                    }
                }
            }
        }

        private void updateDeathTimer()
        {
            // For example, a death timer of 10 kills the enemy after about 10 seconds of Update
            // frames unless it has already died; this uses the same die and doPostDeath path as
            // lethal damage.
            if (mfDeathTimer > 0)
            {
                mfDeathTimer -= Time.deltaTime;
                if (mfDeathTimer <= 0 && !mIsDead)
                {
                    mIsDead = true;
                    die(Vector3.zero, Vector3.zero, Weapon.eType.kNone);
                    if (mLogicInfo.miDeathState <= 0)
                    {
                        // Death task will call this at end if animation is playing
                        doPostDeath();
                    }
                }
            }
        }

        public int getOverrideHitboxLayer()
        {
            return miOverrideHitboxLayer;
        }

        public void setHitEnergyMod(int val)
        {
            miHitEnergyMod = val;
        }

        public bool stunAfterPushback()
        {
            return mbStunAfterPushback;
        }

        public Vector3 getAlternatePushbackDir()
        {
            return mIntroPushbackDir;
        }

        public float getAlternatePushbackDistance()
        {
            return mIntroPushbackDistance;
        }

        /// <summary>
        /// Queues a pushback with the given direction and distance for doIntroBehavior and turns
        /// off the stun that would follow it; clearIntroHitReactBehavior undoes both.
        /// </summary>
        public void setupIntroHitReactBehavior(Vector3 dir, float distance)
        {
            mIntroPushbackDir = dir;
            mIntroPushbackDistance = distance;
            mbIntroPushback = true;
            mbStunAfterPushback = false;
        }

        public void clearIntroHitReactBehavior()
        {
            mbIntroPushback = false;
            mbStunAfterPushback = true;
            mIntroPushbackDistance = 0;
            mIntroPushbackDir = Vector3.zero;
        }

        /// <summary>
        /// Accepts only the first owner id, set while the field is still 0, and registers the link
        /// with QueryManager at that moment.
        /// </summary>
        public void setOwnerInstanceId(int val)
        {
            if (miOwnerInstanceId == 0)
            {
                miOwnerInstanceId = val;
                QueryManager.registerActiveInstanceWithOwnerId(this, val);
            }
        }

        public int getOwnerInstanceId()
        {
            return miOwnerInstanceId;
        }        

    }
}
