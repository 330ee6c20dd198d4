/*
 * Keeps every player controller in a dictionary keyed by network GUID and answers queries about
 * them for spawning, enemy targeting, slot reservation and level switches. Start picks the spawn
 * pose. StartSwitchLevel saves and destroys every controller, and LoadLevelFinished later
 * recreates them from that save at the spawn pose, so Start must have stored the pose first. The
 * local player starts under kLocalNetworkGUID and is moved to its real key by SetLocalNetworkGUID.
 * Each controller may carry a player base, which AttachPlayerBase and DetachPlayerBase swap when
 * the toy changes, and most queries skip controllers whose base or transform is null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PlayerManager {
    /// <summary>
    /// Initial value of mLocalNetworkGUID and the key of the local controller until
    /// SetLocalNetworkGUID re-keys it; the field is static and writable, so every comparison
    /// against it follows any change.
    /// </summary>
    public static string kLocalNetworkGUID = "localhost";

    public static PlayerManager GetInstance() { 
        return GameSingletons.GetInstance().GetPlayerManager();        
    }

    public void Start() {
        // Only clients create their local controller here, under the current local GUID, which is
        // kLocalNetworkGUID until SetLocalNetworkGUID has run.
        if (Network.peerType == NetworkPeerType.Client) {
            CreatePlayerController(GetLocalNetworkGUID());
        }

        Level currentLevel = GameSingletons.GetInstance().GetCurrentLevel();
        string startPositionName = GameSingletons.GetInstance().GetStartPositionName();

        Vector3 startPos = GameSingletons.GetInstance().GetStartPosition();
        Quaternion startRot = GameSingletons.GetInstance().GetStartRotation();

        // if the start position doesn't exist in the singletons...(not travelling from another level), use the level defaults
        if (startPos == Vector3.zero) {
            // Within the fallback, a named start position wins over the level default; the name is
            // searched recursively under the level object and asserted to exist. A stored pose
            // lying exactly at the origin is also treated as missing by the zero test above.
            if (string.IsNullOrEmpty(startPositionName)) {
                startPos = currentLevel.StartPosition.transform.position;
                startRot = currentLevel.StartPosition.transform.rotation;
            }
            else {
                GameObject startPosGO = Utils.findChildRecurse(currentLevel.gameObject, startPositionName);
                Utils.Assert(startPosGO != null, "Couldn't find start position GameObject: " + startPositionName + "\n");
                startPos = startPosGO.transform.position;
                startRot = startPosGO.transform.rotation;
            }
        }

        // The pose is only stored here; LoadLevelFinished reads it when it recreates players after
        // a level switch.
        mSpawnPosition = startPos;
        mSpawnRotation = startRot;
    }

    public Vector3 GetSpawnPosition() { 
        return mSpawnPosition;
    }

    public Quaternion GetSpawnRotation() {
        return mSpawnRotation;
    }

    /// <summary>
    /// Writes one line per controller through the client-server debug log, in the order the
    /// dictionary yields them.
    /// </summary>
    public void DebugDump() {
        GameSingletons.GetInstance().GetClientServer().DebugLog("PlayerManager: Dump: ");
        foreach (PlayerController pc in mPlayerControllers.Values) {
            string toLog = pc.gameObject.name + " : " + pc.GetNetworkGUID();

            PlayerBase playerBase = pc.getPlayerBase();
            if (playerBase != null) {
                toLog += " : " + pc.GetNetworkGUID();
            }
            else {
                toLog += " : No player base";
            }

            GameSingletons.GetInstance().GetClientServer().DebugLog(toLog);
        }        
    }

    public void Update() { 
    
    }

    /// <summary>
    /// Returns a fresh list, so callers can add or remove entries without changing the managed
    /// dictionary, though the controllers themselves are shared.
    /// </summary>
    public List<PlayerController> GetPlayerControllers() {
        List<PlayerController> list = new List<PlayerController>(mPlayerControllers.Values);
        return list;
    }

    /// <summary>
    /// Moves every player that has a base to the same pose; controllers without a base are left
    /// where they are.
    /// </summary>
    public void warpToLocation(Vector3 pos, Quaternion rot) {
        foreach (PlayerController pc in mPlayerControllers.Values) {
            PlayerBase playerBase = pc.getPlayerBase();
            if (playerBase != null) {
                playerBase.warpToLocation(pos, rot);
            }
        }
    }

    /// <summary>
    /// Linear search comparing t with each base's own transform; a child transform of a player does
    /// not match, and null comes back when nothing matches.
    /// </summary>
    public String GetNetworkGUIDByTransform(Transform t) {
        foreach (PlayerController pc in mPlayerControllers.Values) {
            PlayerBase playerBase = pc.getPlayerBase();
            if (playerBase != null && t == playerBase.transform) {
                return pc.GetNetworkGUID();
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the first controller's target transform within range in dictionary order, not the
    /// nearest one: with players at squared distances 4 and 1 and a limit of 9, whichever is
    /// enumerated first wins.
    /// </summary>
    public Transform getClosestPlayerToPoint(Vector3 pos, float maxDistSquared) {
        foreach (PlayerController pc in mPlayerControllers.Values) {
            Transform playerT = pc.getPlayerTransformForEnemiesToTarget();
            if (playerT != null && Utils.distanceSquared(pos, playerT.localPosition) <= maxDistSquared) {
                return playerT;
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the slot index from the matching player's slot controller, or -1 when no
    /// controller's player transform equals player or the matching controller has no slot
    /// controller.
    /// </summary>
    public int reserveSlotInPlayer(Transform requestingT, Transform player) {
        foreach (PlayerController pc in mPlayerControllers.Values) {
            Transform playerT = pc.getPlayerTransform();
            if (player == playerT) {
                SlotController sc = pc.getSlotController();
                if (sc != null) {
                    return sc.reserveFreeSlot(requestingT);
                }
            }
        }

        return -1;
    }

    /// <summary>
    /// slotIx is the value reserveSlotInPlayer returned; nothing happens when the player or its
    /// slot controller is not found.
    /// </summary>
    public void releaseSlotInPlayer(Transform requestingT, Transform player, int slotIx) {
        foreach (PlayerController pc in mPlayerControllers.Values) {
            Transform playerT = pc.getPlayerTransform();
            if (player == playerT) {
                SlotController sc = pc.getSlotController();
                if (sc != null) {
                    sc.releaseSlot(requestingT, slotIx);
                }
            }
        }
    }

    /// <summary>
    /// With slots, the first player within range whose slot controller reports a free slot is
    /// returned; controllers without a slot controller are skipped, and null means none qualified.
    /// Without slots it falls back to the plain range check, squaring maxDist first (3 becomes 9).
    /// </summary>
    public Transform findPlayerToAttack(Vector3 pos, float maxDist, bool bUseSlots) {
        if (bUseSlots) {
            float maxDistSquared = maxDist * maxDist;
            float currentClosestDist = float.MaxValue;
            float closestDist = float.MaxValue;

            foreach (PlayerController pc in mPlayerControllers.Values) {
                Transform playerT = pc.getPlayerTransformForEnemiesToTarget();
                SlotController sc = pc.getSlotController();
                if (sc != null) {
                    if (sc.hasFreeSlot()) {
                        currentClosestDist = Utils.distanceSquared(pos, playerT.localPosition);
                    }

                    if (currentClosestDist < closestDist && currentClosestDist <= maxDistSquared) {
                        return playerT;
                    }
                }
            }

            return null;
        }

        return getClosestPlayerToPoint(pos, maxDist * maxDist);
    }

    /// <summary>
    /// Returns the first registered target in range in insertion order. Destroyed GameObjects
    /// compare equal to null in Unity and are skipped, but they stay in the list until
    /// ClearTargetableByEnemy runs.
    /// </summary>
    public Transform findTargetToAttack(Vector3 pos, float maxDist) {
        float maxDistSquared = maxDist * maxDist;
        foreach (GameObject target in mTargetableByEnemies) {
            if (target != null) {
                Transform t = target.transform;
                if (t != null && Utils.distanceSquared(pos, t.localPosition) <= maxDistSquared) {
                    return t;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Duplicates are kept; StartSwitchLevel empties the list through ClearTargetableByEnemy.
    /// </summary>
    public void RegisterTargetableByEnemy(GameObject go) {
        mTargetableByEnemies.Add(go);
    }

    public void ClearTargetableByEnemy() {
        mTargetableByEnemies.Clear();
    }

    /// <summary>
    /// Applies the same pickup to every player with a base, so one collection counts for all
    /// players.
    /// </summary>
    public void pickupCollectedAllPlayers(Pickup.eType type, int val) {
        foreach (PlayerController pc in mPlayerControllers.Values) {
            PlayerBase playerBase = pc.getPlayerBase();
            if (playerBase != null) {
                playerBase.pickupCollected(type, val);
            }
        }
    }

    /// <summary>
    /// Counts controllers that currently have a player transform; a controller with no toy attached
    /// is not counted.
    /// </summary>
    public int getNumActivePlayers() {
        int num = 0;
        foreach (PlayerController pc in mPlayerControllers.Values) {
            if (pc.getPlayerTransform() != null) {
                num++;
            }
        }

        return num;
    }

    /// <summary>
    /// Returns the new base, or null when toy is None; for None the current base, if any, plays its
    /// appear effect before the controller drops it. For any other toy pc must be non-null: the new
    /// base is bound to pc, loaded, given default items, marked local or remote by comparing guid
    /// with the local GUID, and placed at the controller's last known pose. The instance is created
    /// inactive and this method does not activate it.
    /// </summary>
    private PlayerBase AttachPlayerBase(string guid, ToyManager.eToy toy, PlayerController pc) {
        if (toy == ToyManager.eToy.None) {
            if (pc != null) {
                PlayerBase playerBase = pc.getPlayerBase();
                if (playerBase != null) {
                    playerBase.playAppearFx();
                }
                pc.setPlayer(null);
            }
            
            return null;
        }

        // The enum value indexes the prefab array directly, so CharacterPrefabs must follow the
        // order of ToyManager.eToy and hold an entry for every toy passed in.
        GameObject go = (GameObject)GameObject.Instantiate(GameManager.GetInstance().CharacterPrefabs[(int)toy]);
        go.SetActive(false);
        PlayerBase playerBase2 = go.GetComponent<PlayerBase>();
        playerBase2.SetPlayerController(pc);
        playerBase2.LoadCharacterData();
        DebugData.GiveDefaultStuffToPlayer(playerBase2);
        pc.setPlayer(playerBase2.transform);

        if (guid != GetLocalNetworkGUID()) {
            playerBase2.SetAsRemote();
        }
        else {
            playerBase2.SetAsLocal();
        }

        playerBase2.warpToLocation(pc.GetLastKnownPosition(), pc.GetLastKnownRotation());
        playerBase2.playAppearFx();
        return playerBase2;
    }

    /// <summary>
    /// Returns the controller after clearing its player, or null for an unknown guid; the
    /// controller stays in the dictionary.
    /// </summary>
    private PlayerController DetachPlayerBase(string guid) {
        if (mPlayerControllers.ContainsKey(guid)) {
            PlayerController pc = mPlayerControllers[guid];
            pc.setPlayer(null);
            return pc;
        }

        return null;
    }

    public String GetLocalNetworkGUID() {
        return mLocalNetworkGUID;
    }

    // for clients
    public void SetLocalNetworkGUID(String guid) {
        // Only the first call re-keys. The local controller, created here if Start has not made
        // it, moves from kLocalNetworkGUID to guid and has its GUID changed in place. Add runs
        // before Remove and throws if guid is already a key. Later calls with the same guid do
        // nothing, and a different guid asserts.
        if (mLocalNetworkGUID == kLocalNetworkGUID) {
            mLocalNetworkGUID = guid;

            // at this point, the local player controller was created with "localhost" as its guid
            // we simply replace the guid in the player controller
            // (doing it this way we don't have to update gamemanager.playercontroller reference
            // (which is temporary anyway); otherwise we'd have to delete the old player controller
            // and create a new one and copy everything from the old one, and then update gamemanager.playercontroller reference
            if (GetPlayerController(PlayerManager.kLocalNetworkGUID) == null) {
                CreatePlayerController(kLocalNetworkGUID);
            }

            PlayerController pc = GetPlayerController(kLocalNetworkGUID);
            mPlayerControllers.Add(guid, pc);
            mPlayerControllers.Remove(kLocalNetworkGUID);
            pc.SetNetWorkGUID(guid);
        }
        else if (mLocalNetworkGUID != guid) {
            Utils.Assert(false, "Replacing local network guid \"localhost\" a second time");
        }
    }

    /// <summary>
    /// The pose is applied to the controller before attaching, because AttachPlayerBase places the
    /// new base at the controller's last known pose.
    /// </summary>
    private void CreatePlayer(string guid, ToyManager.eToy toy, Vector3 pos, Quaternion rot) {
        PlayerController pc = CreatePlayerController(guid);
        pc.warpToLocation(pos, rot);
        AttachPlayerBase(guid, toy, pc);
    }

    /// <summary>
    /// Idempotent per guid: a repeated call returns the existing controller. New ones are cloned
    /// from GameManager's template controller, copy its settings through CopyFromSource and are
    /// named after the guid.
    /// </summary>
    public PlayerController CreatePlayerController(string guid) {
        if (!mPlayerControllers.ContainsKey(guid)) {
            GameObject pcGO = (GameObject)GameObject.Instantiate(GameManager.GetInstance().PlayerController.gameObject);
            pcGO.name = "PlayerController_" + guid;
            PlayerController pc = pcGO.GetComponent<PlayerController>();

            pc.CopyFromSource(GameManager.GetInstance().PlayerController);
            pc.SetNetWorkGUID(guid);
            mPlayerControllers.Add(guid, pc);
        }

        return mPlayerControllers[guid];
    }

    public void MoveToMapScreen(String guid) {
    }

    /// <summary>
    /// guid must already have a controller unless toy is None, because the detached controller is
    /// passed to AttachPlayerBase. Only the local player's new base receives the current toy tag,
    /// and only a local switch is reported to the client-server.
    /// </summary>
    public void SwitchPlayer(String guid, ToyManager.eToy toy) {
        PlayerController pc = GetPlayerController(guid);
        pc = DetachPlayerBase(guid);

        PlayerBase playerBase = AttachPlayerBase(guid, toy, pc);
        if (pc != null && GetLocalPlayerController() == pc && playerBase != null) {
            playerBase.setToyTag(ToyManager.GetInstance().GetCurrentToyTag());
        }

        if (guid == GetLocalNetworkGUID()) {
            ClientServer cs = GameSingletons.GetInstance().GetClientServer();
            if (cs != null) {
                cs.ClientUpdateToy(toy);
            }
        }
    }

    /// <summary>
    /// A missing base is tolerated; only a local toggle is sent on to the client-server, while
    /// remote ones are applied here alone.
    /// </summary>
    public void TogglePlayer(String guid, bool toggle) {
        PlayerBase playerBase = GetPlayerBase(guid);
        if (playerBase != null) {
            playerBase.TogglePlayer(toggle);
        }

        if (guid == GetLocalNetworkGUID()) {
            ClientServer cs = GameSingletons.GetInstance().GetClientServer();
            if (cs != null) {
                cs.ClientTogglePlayer(guid, toggle);
            }
        }
    }

    /// <summary>
    /// Unknown guids are ignored. The base is detached first, and only the controller's GameObject
    /// is destroyed here.
    /// </summary>
    public void DestroyPlayer(String guid) {
        if (mPlayerControllers.ContainsKey(guid)) {
            PlayerController pc = DetachPlayerBase(guid);

            mPlayerControllers.Remove(guid);
            GameObject.Destroy(pc.gameObject);
        }
    }

    /// <summary>
    /// GUIDs are gathered first and destroyed afterwards, because DestroyPlayer removes entries and
    /// changing a Dictionary while enumerating it throws.
    /// </summary>
    public void DestroyRemotePlayers() {
        List<String> playersToDestroy = new List<string>();

        foreach (PlayerController pc in mPlayerControllers.Values) {
            PlayerBase pb = pc.getPlayerBase();
            if (pc.GetNetworkGUID() != GetLocalNetworkGUID()) {
                playersToDestroy.Add(pc.GetNetworkGUID());
            }
        }

        for (int i = 0; i < playersToDestroy.Count; i++) {
            DestroyPlayer(playersToDestroy[i]);
        }
    }

    /// <summary>
    /// Null when no controller exists under the current local GUID, for example before Start has
    /// created one on a client.
    /// </summary>
    public PlayerController GetLocalPlayerController() {
        return GetPlayerController(GetLocalNetworkGUID());
    }

    public PlayerBase GetLocalPlayerBase() {
        PlayerController pc = GetLocalPlayerController();
        if (pc != null) {
            return pc.getPlayerBase();
        }

        return null;
    }

    /// <summary>
    /// Lookup that returns null for unknown keys, where the dictionary indexer would throw.
    /// </summary>
    public PlayerController GetPlayerController(String guid) {
        if (!mPlayerControllers.ContainsKey(guid)) { return null; }
        return mPlayerControllers[guid];
    }

    public PlayerBase GetPlayerBase(String guid) {
        PlayerController pc = GetPlayerController(guid);
        if (pc != null) {
            return pc.getPlayerBase();
        }
        return null;
    }

    /// <summary>
    /// Appends one record per controller to saveData. Each record is flagged left and carries the
    /// base's save data only when a base exists. All controllers are then destroyed, again
    /// collecting GUIDs first so the dictionary is not changed during enumeration.
    /// </summary>
    public void StartSwitchLevel(GameSingletons.LevelSwitchSaveData saveData) { 
        List<string> guids = new List<string>();

        foreach (PlayerController pc in mPlayerControllers.Values) {
            GameSingletons.PlayerSaveData playerSaveData = new GameSingletons.PlayerSaveData();

            playerSaveData.guid = pc.GetNetworkGUID();
            playerSaveData.toyID = pc.getToy();
            playerSaveData.left = true;
            
            if (pc.getPlayerBase() != null) {
                playerSaveData.playerSaveData = pc.getPlayerBase().GetSaveData();                
            }

            saveData.playerSaveDatas.Add(playerSaveData);            

            guids.Add(pc.GetNetworkGUID());
        }

        foreach (String guid in guids) {
            DestroyPlayer(guid);
        }

        mPlayerControllers.Clear();
        ClearTargetableByEnemy();
    }

    /// <summary>
    /// Recreates every saved player at the pose Start stored. When a current toy tag exists, the
    /// local player is switched at once to that tag's toy, replacing the saved one, and is given
    /// the equipped pet. Dungeon levels are then set up, and a missing level entry is only logged.
    /// </summary>
    public void LoadLevelFinished(GameSingletons.LevelSwitchSaveData saveData) {
        ToyNfcTag tag = ToyManager.GetInstance().GetCurrentToyTag();

        Debug.Log("LoadLevelFinished - player save data count = " + saveData.playerSaveDatas.Count);

        foreach (GameSingletons.PlayerSaveData playerSaveData in saveData.playerSaveDatas) {
            CreatePlayer(playerSaveData.guid, playerSaveData.toyID,
                mSpawnPosition,
                mSpawnRotation);

            if (playerSaveData.guid == GetLocalNetworkGUID()) {
                if (tag != null) {
                    SwitchPlayer(GetLocalNetworkGUID(), (ToyManager.eToy)tag.ToyType);
                    int petSaveID = PlayerEntitlement.GetPlayerEntitlement().GetEquippedPetSaveID();
                    GetLocalPlayerBase().EquipPet(petSaveID);
                }
            }
        }

        LevelData levelData = LevelData.GetLevelDataFromLevelID(saveData.levelID);
        if (levelData == null) {
            Debug.Log("Level Data is null!");
        }

        if (levelData != null && levelData.mType == LevelData.LevelType.Dungeon) {
            LevelDungeon.SetupDungeon(levelData);
        }
    }



    private  LevelDungeon mLevelDungeon;
    /// <summary>
    /// Keyed by network GUID; the local player's key is kLocalNetworkGUID until SetLocalNetworkGUID
    /// re-keys it.
    /// </summary>
    private  Dictionary<String, PlayerController> mPlayerControllers = new Dictionary<String, PlayerController>();

    /// <summary>
    /// Zero and identity until Start stores the level's spawn pose.
    /// </summary>
    private  Vector3 mSpawnPosition = Vector3.zero;
    private  Quaternion mSpawnRotation = Quaternion.identity;

    private  String mLocalNetworkGUID = kLocalNetworkGUID;
    /// <summary>
    /// Objects enemies may target besides players, searched in insertion order by
    /// findTargetToAttack.
    /// </summary>
    private  List<GameObject> mTargetableByEnemies = new List<GameObject>();
}
