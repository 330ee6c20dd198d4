/*
 * Runs the per-scene level logic. Start reads the current level's type from LevelData. Update
 * advances the time-in-level counter, turns the HUD off once when there is no local player, and,
 * outside bonus levels and cutscenes, periodically places a random-buff giver on the nav mesh near
 * the player. LoadLevel shows the loading screen, disables both cameras and starts an asynchronous
 * scene load.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class Level : MonoBehaviour
{
    public enum eDifficulty
    {
        kEasy = 0,
        kNormal,
        kHard,
        kMax,
        /// <summary>
        /// kNumDifficulties is an alias of kMax, so both equal 3; LevelData sizes its
        /// per-difficulty arrays with kMax.
        /// </summary>
        kNumDifficulties = kMax
    }

    public enum eStar
    {
        kFirstStarPosition = 0,
        kSecondStarPosition,
        kThirdStarPosition,
        kMax
    }

    static public eDifficulty parseDifficulty( string val )
    {
        // Matching is exact and case-sensitive, so "Hard", null or any other string falls back to
        // kEasy.
        if (val == "easy")
        {
            return eDifficulty.kEasy;
        }
        else if (val == "normal")
        {
            return eDifficulty.kNormal;
        }
        else if (val == "hard")
        {
            return eDifficulty.kHard;
        }
        return eDifficulty.kEasy;
    }

	public GameObject 	StartPosition 	= null;			// assigned in scene, where player starts

    LevelData.LevelType mLevelType = LevelData.LevelType.Level;
    GameObject mRandomBuffLady = null;
    int mNumRandomBuffsSpawned = 0;
    bool mHUDDisabled = false;
    bool mHUDEnabled = false;
    bool mEnableUI = true;
    float mTimeInLevel = -1.0f;    // -1 means uninitialized, since time only increments after start, after possible disabling
    /// <summary>
    /// The first buff spawn is possible once this 120-second countdown has run out.
    /// </summary>
    float mRandomBuffTimer = 120f;

    public void Awake()
    {
        // reset time-in-level (for StoryModeSidekick dialog
        mTimeInLevel = 0.0f;

    }

    void Start()
    {
        LevelData ld = LevelData.GetLevelDataFromLevelID(GameSingletons.GetInstance().GetCurrentLevelID());
        if (null != ld)
        {
            mLevelType = ld.mType;
        }
    }

    public void EnableUI(bool toggle)
    {
        mEnableUI = toggle;
    }

    // Note: mTimeInLevel measures the amount of time the current level has been in current state (not necessarily active - may have been paused)
    public float GetTimeInLevel()
    {
        return mTimeInLevel;
    }

    // Reset the level timer (i.e. when run is restarted)
    public void ResetTimeInLevel()
    {
        mTimeInLevel = 0.0f;
    }

    public void Update()
    {
        mTimeInLevel += Time.deltaTime;

        PlayerBase localPlayer = PlayerManager.GetInstance().GetLocalPlayerBase();
        if (mEnableUI)
        {
            // The flag makes EnableHUD(false) run once, not every frame, while there is no local
            // player. Both branches act the same whatever mEnableUI is.
            if (localPlayer == null && !mHUDDisabled)
            {
                UIManager.GetInstance().GetHUDWindow().EnableHUD(false);
                mHUDDisabled = true;
                mHUDEnabled = false;
            }
        }
        else if (localPlayer == null && !mHUDDisabled)
        {
            UIManager.GetInstance().GetHUDWindow().EnableHUD(false);
            mHUDDisabled = true;
            mHUDEnabled = false;
        }
        // The buff countdown only runs outside bonus levels and while no cutscene is playing, so
        // cutscene time does not bring a spawn closer.
        if (mLevelType != LevelData.LevelType.Bonus &&
 	        ! UIManager.GetInstance().GetHUDWindow().IsCutScenePlaying())
        {
            if (mRandomBuffTimer <= 0.0f && localPlayer != null && mNumRandomBuffsSpawned < 9999)
            {
                Vector3 buffLocation = transform.position;

                NavMeshHit hit;
                NavMeshPath path = new NavMeshPath();

                // Random horizontal direction from X and Z in [-1, 1]; Unity's Normalize yields
                // zero for a near-zero vector, which would place the buff on the player.
                Vector3 dir = new Vector3((UnityEngine.Random.value * 2.0f - 1.0f), 0, (UnityEngine.Random.value * 2.0f - 1.0f));
                dir.Normalize();
                dir.y = 0;
                // The distance ranges from 20 to 50 units; for example, a random value of 0.5
                // gives 35.
                float radialSubDivisions = UnityEngine.Random.value * (30f) + 20f;

                buffLocation = (dir * radialSubDivisions) + localPlayer.transform.position;

                // The point snaps to the nearest walkable nav mesh point within 20 units. If none
                // is found, nothing spawns, the timer stays below zero, and another attempt is
                // made next frame.
                if (NavMesh.SamplePosition(buffLocation, out hit, 20.0f, GameSingletons.GetInstance().GetWalkableMask()))
                {
                    buffLocation = hit.position;
                    
                    // Only one buff giver exists at a time; a new spawn replaces the old one.
                    if (mRandomBuffLady != null)
                    {
                        Destroy(mRandomBuffLady);
                    }
                    mRandomBuffLady = (GameObject)Instantiate(Resources.Load<GameObject>("Prefabs/Items/RandomBuffLady"));
                    mRandomBuffLady.transform.position = buffLocation;
                    // The next spawn comes between 90 and 120 seconds later.
                    mRandomBuffTimer = UnityEngine.Random.value * (30f) + 90f;
                    RandomBuff buff = (RandomBuff)mRandomBuffLady.GetComponent<RandomBuff>();

                    // determine if any enemies remain in level first
                    List<GameObject> enemies = Utils.GetEnemiesInRadius(localPlayer.transform.position, 30f);
                    // Combat buffs are chosen when any enemy is within 30 units of the player.
                    if (enemies.Count > 0)
                    {
                        buff.SetCombatBuffs(true);
                    }
                    else
                    {
                        buff.SetCombatBuffs(false);
                    }
                    ++mNumRandomBuffsSpawned;
                }
            }
            mRandomBuffTimer -= Time.deltaTime;
        }
    }

    static public void StartSwitchLevel()
    {
        UIManager.GetInstance().GetMessageWindow().ClearMessages();
    }

    public void LoadLevel(string levelID)
    {
        GameSingletons.GetInstance().ShowLoadingScreenWindow();

        // disable camera and UI camera to hide the loading - since this is currently a hack, we need to at least
        // hide the level previous level and current level pop from camera.
        Camera.main.enabled = false;
        // The main camera and the UI camera are both switched off, so neither level is drawn
        // during the load.
        Utils.GetNGUICamera().enabled = false;

        string sceneName = LevelData.GetSceneNameByLevelID((string)levelID);
        AsyncOperation async = Application.LoadLevelAsync(sceneName);
        async.allowSceneActivation = true;
        StartCoroutine(loadLevelAsync(async));
    }

    private IEnumerator loadLevelAsync(AsyncOperation async)
    {
        // allowSceneActivation is already true when the coroutine starts, so this loop ends
        // immediately and the coroutine then waits for the load to finish.
        while (async != null && !async.allowSceneActivation)
        {
            yield return null;
        }
        yield return async;
    }
}
