/*
 * Drives one local player character in a Unity scene: it turns touch events into move, attack and
 * aim commands, moves the camera through camera boxes, and reports the character's position so
 * camera-box triggers follow it. processInput runs a small state machine in meInputState. Its
 * raycasts fill the shared mHit, mbHitValid and mLastRayHitPos fields, which the assign methods
 * read afterwards, so each pick call has to come before its matching assign call. Attack begin and
 * end methods move that state between aiming, continuous and super-attack modes, and the super
 * attack also overrides the camera's field of view. Update runs each frame to smooth the camera,
 * refresh aiming widgets and record the last known position, while setPlayer swaps the controlled
 * character and warps the new one to the last recorded position.
 */
using UnityEngine;
using System;

public class PlayerController : MonoBehaviour
{
    /// <summary>
    /// Height added to the target cursor so it sits just above the picked point rather than inside
    /// the surface.
    /// </summary>
    private const float kPickRayThickness = 0.2f;
    /// <summary>
    /// Resting camera smoothing divisor: at this value each frame the camera covers 1/10 of its
    /// remaining distance to the target position and look-at point.
    /// </summary>
    private const float kCamSmoothing = 10f;

    /// <summary>
    /// The character this controller owns; setPlayer refetches mPlayer1PlayerBase and
    /// mPlayer1SlotController from it, and most public getters return null or a default while it is
    /// null.
    /// </summary>
    private Transform mPlayer1Transform;
    /// <summary>
    /// Refreshed in each Update while a character exists, so it keeps the last place after the
    /// character is removed; Start seeds it from the spawn point.
    /// </summary>
    private Vector3 mLastKnownPosition;
    private Quaternion mLastKnownRotation;
    private PlayerBase mPlayer1PlayerBase;
    private SlotController mPlayer1SlotController;
    private CameraBox mCurrentCamBox;
    private CameraBox mPrevValidCamBox;
    /// <summary>
    /// Debounce for the server's spectator key input; it is static, so every controller's
    /// UpdateGetCameraBoxTriggerGO call counts it down.
    /// </summary>
    private static float mInputTimer;
    private GameObject mPlayer1TargetCursor;
    private GameObject mPlayer1AttackRadiusMarker;
    private GameObject mPlayer1SelectCursor;
    private UIManager mUIManager;
    public BackgroundMusic mBgMusic;
    /// <summary>
    /// Current input mode, read by processInput and by the attack begin and end methods; kNone
    /// makes processInput ignore all touches.
    /// </summary>
    private eInputState meInputState;
    private LineRenderer mLineRenderer;
    private GameObject mPlayerTetherLineObject;
    private LineRenderer mPlayerTetherLineRenderer;
    private Color mPlayerTetherLineColor;
    private bool mbPlayersAreTooFarApart;
    private Color mLineStartColor;
    private Color mGotoLineColor;
    private Color mAttackLineColor;
    private Color mInvalidLineColor;
    /// <summary>
    /// Result of the latest raycast from checkFocusCharacter, pickPlayerTarget or pickWeaponTarget;
    /// assignPlayerTarget reads it later, so a newer raycast replaces whatever an earlier one
    /// found.
    /// </summary>
    private RaycastHit mHit;
    /// <summary>
    /// Set by the pick methods when the last ray hit a usable target; the assign methods act only
    /// while it is true, and mode changes clear it.
    /// </summary>
    private bool mbHitValid;
    private Vector3 mTargetPos;
    private Vector3 mDir;
    private Vector3 mPosOffsetForCameraCheck;
    /// <summary>
    /// Frame countdown decremented in Update and floored at 0; move and weapon commands are ignored
    /// while it is positive.
    /// </summary>
    private int miWaitMove;
    /// <summary>
    /// The character currently receiving commands, kept apart from mPlayer1Transform; cursor
    /// updates happen only when the two match.
    /// </summary>
    private Transform mCurPlayerTransform;
    /// <summary>
    /// World point chosen by the last pick; while aiming a weapon it is already clamped to weapon
    /// range, and assignPlayerWeaponTarget shoots at it.
    /// </summary>
    private Vector3 mLastRayHitPos;
    private Vector2 mLastTouchPos;
    private int miEnemyTarget;
    /// <summary>
    /// True when the begin touch of the current gesture selected a different character, and cleared
    /// on end touch; it changes which layers the following raycasts may hit.
    /// </summary>
    private bool mbNewPlayerPickedThisInputCycle;
    private bool mbActivateLinkMode;
    /// <summary>
    /// Last recorded character position; it goes to the camera-box selector, and setPlayer uses it
    /// as the arrival point of a newly assigned character.
    /// </summary>
    private Vector3 mLastPlayerAveragePos;
    protected string mNetworkGUID = PlayerManager.kLocalNetworkGUID;

    private enum eInputState
    {
        kNone,
        kPickPlayer,
        kPickPlayerTarget,
        kPickWeaponTarget,
        kSuperAttack,
        kAutoAim,
        kContinuousInputAttack,
    }

    /// <summary>
    /// Private, so the class can't be built with new from outside; Unity creates the component
    /// itself.
    /// </summary>
    private PlayerController()
    {
    }

    void Start()
    {
        meInputState = eInputState.kPickPlayer;
        Application.targetFrameRate = 60;

        mPosOffsetForCameraCheck.x = 0;
        mPosOffsetForCameraCheck.y = 11;
        mPosOffsetForCameraCheck.z = 0;

        // NameToLayer returns -1 for a layer name that is not defined; the asserts below check a
        // subset of these layers for that.
        ObjectLayer.kDefault = LayerMask.NameToLayer("Default");
        ObjectLayer.kPlayer = LayerMask.NameToLayer("PlayerCharacter");
        ObjectLayer.kEnemy = LayerMask.NameToLayer("Enemy");
        ObjectLayer.kGround = LayerMask.NameToLayer("GroundPlane");
        ObjectLayer.kPickup = LayerMask.NameToLayer("Pickup");
        ObjectLayer.kPlayerProjectile = LayerMask.NameToLayer("PlayerProjectile");
        ObjectLayer.kEnemyProjectile = LayerMask.NameToLayer("EnemyProjectile");
        ObjectLayer.kSmashableObject = LayerMask.NameToLayer("SmashableObject");
        ObjectLayer.kTriggerSwitch = LayerMask.NameToLayer("TriggerSwitch");
        ObjectLayer.kCameraBox = LayerMask.NameToLayer("CameraBox");
        ObjectLayer.kWall = LayerMask.NameToLayer("Wall");
        ObjectLayer.kPickableEnemyProjectile = LayerMask.NameToLayer("PickableEnemyProjectile");
        ObjectLayer.kRemotePlayer = LayerMask.NameToLayer("RemotePlayerCharacter");
        ObjectLayer.kLockedGate = LayerMask.NameToLayer("LockedGate");
        ObjectLayer.kSelectable = LayerMask.NameToLayer("Selectable");
        ObjectLayer.kTargetableByEnemy = LayerMask.NameToLayer("TargetableByEnemy");
        ObjectLayer.kGodProjectile = LayerMask.NameToLayer("GodProjectile");        
        ObjectLayer.kNPC = LayerMask.NameToLayer("NPC");
        ObjectLayer.kNPCProjectile = LayerMask.NameToLayer("NPCProjectile");
        ObjectLayer.kNGUI = LayerMask.NameToLayer("NGUI");        

        Utils.Assert((ObjectLayer.kDefault >= 0), "Please fix Default layer in PlayerController.cs");
        Utils.Assert((ObjectLayer.kGround >= 0), "Please fix GroundPlane layer in PlayerController.cs");
        Utils.Assert((ObjectLayer.kPlayer >= 0), "Please fix Player layer in PlayerController.cs");
        Utils.Assert((ObjectLayer.kPickup >= 0), "Please fix Pickup layer in PlayerController.cs");
        Utils.Assert((ObjectLayer.kEnemy >= 0), "Please fix Enemy layer in PlayerController.cs");
        Utils.Assert((ObjectLayer.kPlayerProjectile >= 0), "Please fix PlayerProjectile layer in PlayerController.cs");
        Utils.Assert((ObjectLayer.kEnemyProjectile >= 0), "Please fix EnemyProjectile layer in PlayerController.cs");
        Utils.Assert((ObjectLayer.kSmashableObject >= 0), "Please fix SmashableObject layer in PlayerController.cs");
        Utils.Assert((ObjectLayer.kTriggerSwitch >= 0), "Please fix TriggerSwitch layer in PlayerController.cs");
        Utils.Assert((ObjectLayer.kRemotePlayer >= 0), "Please fix RemotePlayerCharacter layer in PlayerController.cs");
        Utils.Assert((ObjectLayer.kTargetableByEnemy >= 0), "Please fix TargetableByEnemy layer in PlayerController.cs");
        Utils.Assert((ObjectLayer.kGodProjectile >= 0), "Please fix GodProjectile layer in PlayerController.cs");

        GameObject indicatorA = (GameObject)Resources.Load("Prefabs/UI/Player_Target_Marker");
        mPlayer1TargetCursor = (GameObject)GameObject.Instantiate(indicatorA);
        mPlayer1TargetCursor.SetActive(false);

        indicatorA = (GameObject)Resources.Load("Prefabs/UI/Player_Attack_Radius_Marker");
        mPlayer1AttackRadiusMarker = (GameObject)GameObject.Instantiate(indicatorA);
        mPlayer1AttackRadiusMarker.SetActive(false);

        // hideSelectCursor reads mPlayer1TargetCursor, so it has to run after the cursor has been
        // instantiated.
        hideSelectCursor();

        AnimationStates.initialize();
        Weapon.initialize();

        miEnemyTarget = 1;

        // Requires a LineRenderer on this same GameObject; it draws a two-point line and starts
        // disabled.
        mLineRenderer = transform.GetComponent<LineRenderer>();
        mLineRenderer.SetVertexCount(2);
        mLineRenderer.SetWidth(0.15f, 0.15f);
        mLineRenderer.SetColors(new Color(1, 0, 0), new Color(1, 0, 0));

        // The tether line is created here, but updatePlayerTetherLine disables it every frame.
        indicatorA = (GameObject)Resources.Load("Prefabs/UI/PlayerTetherLine");
        mPlayerTetherLineObject = (GameObject)GameObject.Instantiate(indicatorA);
        mPlayerTetherLineRenderer = mPlayerTetherLineObject.GetComponent<LineRenderer>();
        mPlayerTetherLineRenderer.SetVertexCount(2);
        mPlayerTetherLineRenderer.SetWidth(0.15f, 0.15f);
        mPlayerTetherLineRenderer.SetVertexCount(2);
        mPlayerTetherLineColor = new Color(1.0f, 0.7f, 0.1f);
        mPlayerTetherLineRenderer.SetColors(mPlayerTetherLineColor, mPlayerTetherLineColor);

        mLineStartColor = new Color(1, 1, 1, 0);
        mGotoLineColor = new Color(0.101960786f, 0.4509804f, 0.047058824f, 1);
        mAttackLineColor = new Color(1, 0, 0, 1);
        mInvalidLineColor = new Color(0.3f, 0.3f, 0.3f, 0.5f);

        mLineRenderer.enabled = false;

        mUIManager = UIManager.GetInstance();
        // Until the first Update that has a character, the last known position and rotation report
        // the spawn transform.
        mLastKnownPosition = PlayerManager.GetInstance().GetSpawnPosition();
        mLastKnownRotation = PlayerManager.GetInstance().GetSpawnRotation();
    }

    private enum eCameraMode
    {
        kCameraBox,
        kBossCam,
    }

    private eCameraMode meCameraMode;

    private Vector3 mCameraLookAtPos = Vector3.zero;

    private Vector3 mCamBoxRight;
    private Vector3 mCamBoxForward;
    /// <summary>
    /// Consecutive frames in which no camera box contains the character; used only to hold back the
    /// log on the first miss.
    /// </summary>
    private int mNumFramesWithoutCamera = 0;
    /// <summary>
    /// A nonzero value replaces the camera box's field of view; beginSpecialAttack3 sets 45 and
    /// endSpecialAttack3 resets it to 0.
    /// </summary>
    private float mOverrideCamFOV = 0;
    private float mCamFOV = 30;
    private float mCamFOVSmoothing = 10.0f; // 10 frames to change between one value to the next
    private bool mbFirstFrame = true;
    /// <summary>
    /// Static and shared by every controller; SnapCameraImmediate and the transition methods change
    /// it, and updateCamera_new eases it back to kCamSmoothing.
    /// </summary>
    private static float mCamSmoothing = kCamSmoothing;

    /// <summary>
    /// GUID of the controller whose camera and camera-box trigger the server drives.
    /// </summary>
    private static string mSpectatorCameraGuid = PlayerManager.kLocalNetworkGUID;

    void Update()
    {
        if (mbFirstFrame)
        {
            mbFirstFrame = false;
        }

        miWaitMove--;
        if (miWaitMove < 0)
        {
            miWaitMove = 0;
        }

        // While meCameraMode is kBossCam, the camera is not moved from here.
        if (meCameraMode == eCameraMode.kCameraBox)
        {
            // Setup the camera
            Camera cam = Camera.main;
            updateCamera_new(cam);
        }

        // While a weapon is being aimed, the range circle is redrawn every frame so it follows the
        // moving character.
        if (meInputState == eInputState.kPickWeaponTarget)
        {
            updateSelectionWidgets();
        }

        // On a client only the locally owned character reports its position; on the server or
        // offline, any controller that has a character does.
        if (Network.peerType == NetworkPeerType.Client)
        {
            if (mPlayer1Transform != null)
            {
                if (getPlayerBase().IsLocalPlayer())
                {
                    SetLastPlayerAveragePos(mPlayer1Transform.position, mPlayer1Transform.rotation);
                }
            }
        }
        else
        {
            if (mPlayer1Transform != null)
            {
                SetLastPlayerAveragePos(mPlayer1Transform.position, mPlayer1Transform.rotation);
            }
        }

        if (getPlayerTransform() != null)
        {
            mLastKnownPosition = getPlayerTransform().position;
            mLastKnownRotation = getPlayerTransform().rotation;
        }

        // Runs even when there is no character; it only hides the tether line and resets the
        // distance flag.
        updatePlayerTetherLine();
    }

    private void UpdateGetCameraBoxTriggerGO(Vector3 pos)
    {

        // On the server, releasing the up or down arrow clears mSpectatorCameraGuid, at most once
        // every 0.3 seconds. Only the controller whose GUID equals that value moves
        // CameraBoxSelector; on a client or offline, only the controller PlayerManager reports as
        // local does.
        if (Network.peerType == NetworkPeerType.Server)
        {
            mInputTimer -= Time.deltaTime;
            if (mInputTimer < 0.0f)
            {
                if (Input.GetKeyUp(KeyCode.UpArrow))
                {
                    mInputTimer = 0.3f;
                    mSpectatorCameraGuid = string.Empty;
                }
                else if (Input.GetKeyUp(KeyCode.DownArrow))
                {
                    mInputTimer = 0.3f;
                    mSpectatorCameraGuid = string.Empty;
                }
            }
            
            // Server does the trigger logic for the spectator
            if (mSpectatorCameraGuid == GetNetworkGUID())
            {
                CameraBoxSelector.SetPosition(pos);
            }
        }
        else
        {
            // Local game or cilent
            if (PlayerManager.GetInstance().GetLocalPlayerController() == this)
            {
                CameraBoxSelector.SetPosition(pos);
            }
        }
    }
    /// <summary>
    /// Records pos and pushes it to the camera-box selector.
    /// </summary>
    private void SetLastPlayerAveragePos(Vector3 pos, Quaternion rot)
    {
        mLastPlayerAveragePos = pos;
        UpdateGetCameraBoxTriggerGO(mLastPlayerAveragePos);
    }

    public void addObjectTo3dHudCamera(GameObject obj)
    {
    }

    public PlayerBase getPlayerBase()
    {
        return mPlayer1PlayerBase;
    }

    /// <summary>
    /// Tests the transform but then calls through mPlayer1PlayerBase; setPlayer assigns both
    /// together, so the assigned character must carry a PlayerBase.
    /// </summary>
    public string[] GetEquippedVanities()
    {
        if(mPlayer1Transform != null)
        {
            return mPlayer1PlayerBase.GetEquippedVanities();
        }
        return null;
    }

    public ToyManager.eToy getToy()
    {
        if(mPlayer1Transform != null)
        {
            return mPlayer1PlayerBase.getToyID();
        }
        
        return ToyManager.eToy.None;
    }

    public Transform getPlayerTransform()
    {
        return mPlayer1Transform;
    }
    public Transform getPlayerTransformForEnemiesToTarget()
    {
        if (mPlayer1PlayerBase != null)
            return mPlayer1PlayerBase.getTransformForEnemiesToTarget();
        return null;
    }
    public Vector3 GetLastKnownPosition()
    {
        return mLastKnownPosition;
    }
    public Quaternion GetLastKnownRotation()
    {
        return mLastKnownRotation;
    }

    public SlotController getSlotController()
    {
        if (mPlayer1PlayerBase != null)
            return mPlayer1PlayerBase.getSlotController();
        return null;
    }

    public Transform getOtherPlayer(Transform player)
    {
        return null;
    }

    /// <summary>
    /// Returns 0 or 1, since this controller holds a single character slot.
    /// </summary>
    public int getNumActivePlayers()
    {
        int numPlayers = 0;

        if (mPlayer1Transform != null)
            numPlayers++;

        return numPlayers;
    }

    /// <summary>
    /// Returns true for any transform other than mCurPlayerTransform, including null when a
    /// character is current.
    /// </summary>
    public bool shouldCatchupToOtherPlayer(Transform player)
    {
        // player is the transform that is in control
        // if attacking, player will be attacking target, other player will be trying to catch up to player
        if (player != mCurPlayerTransform)
        {
            return true;
        }

        return false;
    }

    public void SetNetWorkGUID(string guid)
    {
         mNetworkGUID = guid;
    }

    public string GetNetworkGUID()
    {
        return mNetworkGUID;
    }

    public void setPlayer(Transform player)
    {
        // Clearing the character: a super attack it is running is stopped and ended first, then
        // its object is hidden and its PlayerBase destroyed.
        if (player == null && mPlayer1Transform != null)
        { 
            if (meInputState == eInputState.kSuperAttack && mCurPlayerTransform == mPlayer1Transform)
            {
                mPlayer1PlayerBase.stop();
                endSpecialAttack3(player);
            }
            mPlayer1Transform.gameObject.SetActive(false);
            getPlayerBase().Destroy();
        }

        // Switching to a different character only hides the old one and does not destroy it.
        if (player != mPlayer1Transform && mPlayer1Transform != null)
        {
            mPlayer1Transform.gameObject.SetActive(false);
        }
        
        mPlayer1Transform = player;
        // PlayerBase is refetched on each call, so it matches the assigned transform, or is null
        // together with it.
        mPlayer1PlayerBase = null;
        if (mPlayer1Transform != null)
        {
            mPlayer1PlayerBase = mPlayer1Transform.GetComponent<PlayerBase>();
        }
        mPlayer1SlotController = null;

        if (player != null)
        {
            mPlayer1Transform.gameObject.SetActive(true);
            mPlayer1SlotController = mPlayer1Transform.GetComponent<SlotController>();
            // The new character must carry a NavMeshAgent. Warp places it at
            // mLastPlayerAveragePos, which is where the previous character was last recorded or
            // where warpToLocation last pointed.
            UnityEngine.NavMeshAgent nma = mPlayer1Transform.GetComponent<UnityEngine.NavMeshAgent>();
            nma.Warp(mLastPlayerAveragePos);
            // SelectPlayer makes it the command target and, if it differs from the previous one,
            // moves input to kPickPlayerTarget.
            SelectPlayer(mPlayer1Transform);
        }

        if (mCurPlayerTransform == null && mPlayer1Transform != null)
        {
            SelectPlayer(mPlayer1Transform);
        }
        GameSingletons.GetInstance().GetUIManager().SyncDebugButtons();
    }

    public void beginSpecialAttack2(Transform player)
    {
        // Disable previous special attack
        if (meInputState == eInputState.kPickWeaponTarget && mCurPlayerTransform != null && mCurPlayerTransform != player)
        {
            PlayerBase pb = mCurPlayerTransform.GetComponent<PlayerBase>();
            pb.selectDefaultAttack();
            meInputState = eInputState.kPickPlayer;
            hideSelectCursor();
        }

        // Aiming starts only from the two picking states; in kNone, kAutoAim,
        // kContinuousInputAttack or kSuperAttack this call changes nothing.
        if (meInputState == eInputState.kPickPlayer || meInputState == eInputState.kPickPlayerTarget)
        {
            SelectPlayer(player);
            meInputState = eInputState.kPickWeaponTarget;
        }
    }

    public void stopSpecialAttack2(Transform player)
    {
        // If the attack is still in progress, kill it
        if (player == mCurPlayerTransform && meInputState != eInputState.kSuperAttack)
        {
            meInputState = eInputState.kPickPlayer;
            hideSelectCursor();
            mLineRenderer.enabled = false;
            mPlayer1AttackRadiusMarker.SetActive(false);
        }
    }

    public void beginOneShotAttack(Transform player)
    {
        if (player == mCurPlayerTransform)
        {
            PlayerBase pb = player.GetComponent<PlayerBase>();
            // Fires straight ahead: the target is one unit along the character's forward vector
            // from its position.
            pb.shootAtTarget(player.position + player.forward);
            // processInput has no kAutoAim branch, so begin and drag touches do nothing until
            // endOneShotAttack; an end touch still hides the line and the radius marker.
            meInputState = eInputState.kAutoAim; // Used to show invalid attack line
        }
    }

    public void endOneShotAttack(Transform player)
    {
        // If the attack is still in progress, kill it
        if (player == mCurPlayerTransform)
        {
            meInputState = eInputState.kPickPlayer;
            hideSelectCursor();
            mLineRenderer.enabled = false;
            mPlayer1AttackRadiusMarker.SetActive(false);
        }
    }

    public void beginContinuousInputAttack(Transform player)
    {
        if (player == mCurPlayerTransform)
        {
            PlayerBase pb = player.GetComponent<PlayerBase>();
            pb.shootAtTarget(player.position + player.forward);
            // In this mode every touch runs pick and assign, enemy hits become move targets, and
            // an end touch leaves the radius marker visible.
            meInputState = eInputState.kContinuousInputAttack;
        }
    }

    public void endContinuousInputAttack(Transform player)
    {
        if (player == mCurPlayerTransform)
        {
            hideSelectCursor();
            mLineRenderer.enabled = false;
            mPlayer1AttackRadiusMarker.SetActive(false);
            meInputState = eInputState.kPickPlayer;
        }
    }

    public void beginSpecialAttack3(Transform player)
    {
        // Guards against re-entry: a second call while the super attack runs does nothing.
        if (meInputState != eInputState.kSuperAttack)
        {
            // Cancels any weapon aiming first, because stopSpecialAttack2 is ignored once the
            // state is kSuperAttack.
            stopSpecialAttack2(player);

            meInputState = eInputState.kSuperAttack;

            // The field of view eases toward 45 by 1/10 of the gap per frame; starting from 30,
            // the first frame gives 31.5.
            mOverrideCamFOV = 45;
            mCamFOVSmoothing = kCamSmoothing;

            // stopAll halts the owned character, while doSuperAttack acts on the transform passed
            // in.
            stopAll();
            doSuperAttack(player);

            mLineRenderer.enabled = false;
            mPlayer1AttackRadiusMarker.SetActive(false);

            if (mBgMusic != null)
            {
                mBgMusic.fadeout(3);
            }
        }
    }

    public void endSpecialAttack3(Transform player)
    {
        if (meInputState == eInputState.kSuperAttack)
        {
            meInputState = eInputState.kPickPlayer;
            // Clearing the override lets the camera box's field of view apply again, and smoothing
            // 20 makes the return half as fast as the entry: going from 45 back to 30, the first
            // frame moves 0.75.
            mOverrideCamFOV = 0;
            mCamFOVSmoothing = 20.0f;
            hideSelectCursor();
            // Acts on mCurPlayerTransform, not on the argument, and requires it to be set.
            PlayerBase pb = mCurPlayerTransform.GetComponent<PlayerBase>();
            pb.selectDefaultAttack();

            if (mBgMusic != null)
            {
                mBgMusic.fadein(3);
            }
        }
    }
    public void abortSuperAttack()
    {
        // The character is stopped before the state is ended; endSpecialAttack3 on its own does
        // not call stop.
        if (isSuperAttackActive() == true)
        {
            if (mCurPlayerTransform != null)
            {
                PlayerBase pb = mCurPlayerTransform.GetComponent<PlayerBase>();
                pb.stop();
                endSpecialAttack3(mCurPlayerTransform);
            }
        }
    }

    public bool isSuperAttackActive()
    {
        return (meInputState == eInputState.kSuperAttack);
    }

    public void setBossCameraMode()
    {
        // While kBossCam is set, Update no longer runs updateCamera_new.
        meCameraMode = eCameraMode.kBossCam;
    }

    public void processInput(GameInput.eTouchEvent type, Vector2 touchPos, int touchCount)
    {
        // Can't do input when toy/baby is up
        if (!(ToyManager.GetInstance().canProcessPlayerInput()))
        {
            return;
        }

        if (meInputState == eInputState.kNone)
        {
            // If taking input is currently disabled, return.
            return;
        }
        Camera cam = Camera.main;
        if (cam == null)
        {
            return;
        }

        // Input is dropped while the owned character is dead.
        if (mPlayer1Transform != null && mPlayer1PlayerBase.isDead())
        {
            return;
        }

        // Starts from every layer except the ones listed. Rays from a touch therefore pass through
        // players, walls, pickups, enemy projectiles and similar, and stop on ground, enemies,
        // smashables, pickable projectiles, selectables and any other layer not listed.
        int layerMask = ~((1 << ObjectLayer.kPlayer) |
                            (1 << ObjectLayer.kDefault) |
                            (1 << ObjectLayer.kTriggerSwitch) |
                            (1 << ObjectLayer.kCameraBox) |
                            (1 << ObjectLayer.kWall) |
                            (1 << ObjectLayer.kPlayerProjectile) |
                            (1 << ObjectLayer.kRemotePlayer) |
                            (1 << ObjectLayer.kLockedGate) |
                            (1 << ObjectLayer.kPickup) |
                            ( 1 << ObjectLayer.kEnemyProjectile) |
                            ( 1 << ObjectLayer.kNPC) |
                            ( 1 << ObjectLayer.kNPCProjectile) );

        {
            if (type == GameInput.eTouchEvent.kBeginTouch)
            {
                if (meInputState == eInputState.kPickPlayer)
                {
                    // checkFocusCharacter may itself switch to kPickPlayerTarget; the pick and
                    // assign below still run in this same call.
                    mbNewPlayerPickedThisInputCycle = checkFocusCharacter(cam, touchPos, touchCount);
                    if (mbNewPlayerPickedThisInputCycle)
                    {
                        // With the ground masked out, the tap that picks a new character finds no
                        // ground point, so it does not also order a move. The & 31 keeps the shift
                        // inside the 32-bit mask.
                        layerMask &= ~(1 << (ObjectLayer.kGround & 31));
                    }
                    pickPlayerTarget(cam, touchPos, layerMask);
                    assignPlayerTarget(cam, touchPos, layerMask, false);
                }
                else if (meInputState == eInputState.kPickWeaponTarget)
                {
                    pickWeaponTarget(cam, touchPos, layerMask);
                    // While aiming, each touch redraws the range circle around the current
                    // character using its weapon range.
                    updateWeaponRangeCircle(mCurPlayerTransform.position, getCurrentPlayerWeaponRange());
                }
                else if (meInputState == eInputState.kContinuousInputAttack)
                {
                    pickPlayerTarget(cam, touchPos, layerMask);
                    assignPlayerTarget(cam, touchPos, layerMask, false);
                }
            }
            else if (type == GameInput.eTouchEvent.kDragTouch || type == GameInput.eTouchEvent.kContinueTouch)
            {
                if (meInputState == eInputState.kPickPlayerTarget)
                {                    
                    // While the gesture that selected a character goes on, rays can stop on player
                    // colliders. pickPlayerTarget treats such a hit as no valid point and hides
                    // the cursor, so dragging over the character does not pick the ground behind
                    // it.
                    if (mbNewPlayerPickedThisInputCycle)
                    {
                        layerMask |= 1 << (ObjectLayer.kPlayer & 31);
                    }
                    // Don't let goto/dashto interact with interactuables/enemies/attackable objects
                    layerMask &= ~( (1 << (ObjectLayer.kEnemy & 31)) |
                                    (1 << (ObjectLayer.kPickableEnemyProjectile & 31)) |
                                    (1 << (ObjectLayer.kSmashableObject & 31)) |
                                    (1 << (ObjectLayer.kLockedGate & 31)) |
                                    (1 << (ObjectLayer.kNPC & 31)) |
                                    (1 << (ObjectLayer.kNPCProjectile & 31)));
                    pickPlayerTarget(cam, touchPos, layerMask);
                    assignPlayerTarget(cam, touchPos, layerMask, false);
                }
                else if (meInputState == eInputState.kPickWeaponTarget)
                {
                    pickWeaponTarget(cam, touchPos, layerMask);
                    updateWeaponRangeCircle(mCurPlayerTransform.position, getCurrentPlayerWeaponRange());
                }
                else if (meInputState == eInputState.kContinuousInputAttack)
                {
                    pickPlayerTarget(cam, touchPos, layerMask);
                    assignPlayerTarget(cam, touchPos, layerMask, false);
                }
            }
            else if (type == GameInput.eTouchEvent.kEndTouch)
            {
                bool bResetAttackRadius = true;
                if (meInputState == eInputState.kPickPlayerTarget)
                {
                    // The final assign uses the last valid mHit from the drag; input then returns
                    // to kPickPlayer.
                    assignPlayerTarget(cam, touchPos, layerMask, true);
                    mbHitValid = false;
                    meInputState = eInputState.kPickPlayer;
                }
                else if (meInputState == eInputState.kPickWeaponTarget)
                {
                    // assignPlayerWeaponTarget has already set kPickPlayer, and on success this
                    // branch overrides it with kNone. processInput then ignores touches until
                    // another method here, such as stopSpecialAttack2 or endOneShotAttack, sets a
                    // state again.
                    if (assignPlayerWeaponTarget(cam, touchPos, layerMask))
                    {
                        meInputState = eInputState.kNone;// stop input until successful throw

                    }
                    else
                    {
                        // A failed aim, with no valid hit or with movement held, reverts the
                        // character to its default attack.
                        PlayerBase pb = getPlayerBase();
                        if (pb != null)
                        {
                            pb.selectDefaultAttack();
                        }
                        mbHitValid = false;
                        meInputState = eInputState.kPickPlayer;
                    }
                } 
                else if (meInputState == eInputState.kContinuousInputAttack)
                {
                    // Continuous attacks keep the radius marker visible between touches.
                    bResetAttackRadius = false;
                }
                if (mLineRenderer != null)
                {
                    mLineRenderer.enabled = false;
                }
                if (bResetAttackRadius && mPlayer1AttackRadiusMarker != null)
                {
                    mPlayer1AttackRadiusMarker.SetActive(false);
                }
                mbNewPlayerPickedThisInputCycle = false;
            }
        }
    }

    /// <summary>
    /// Hides the target cursor only when guid is the local GUID from PlayerManager, whatever this
    /// controller's own GUID is.
    /// </summary>
    public void hideSelectionCursor(string guid)
    {
        if (guid == PlayerManager.GetInstance().GetLocalNetworkGUID())
        {
            mPlayer1TargetCursor.SetActive(false);
        }
    }

    /// <summary>
    /// Only the position is set, raised by kPickRayThickness: a ground hit at y 0 puts the cursor
    /// at y 0.2.
    /// </summary>
    private void setSelectionCursorScaleAndPos(GameObject selectionCursor, Transform target, Vector3 pos, int layer)
    {
        pos.y += kPickRayThickness;
        selectionCursor.transform.localPosition = pos;
    }

    /// <summary>
    /// Casts against the player layer only. Hitting a character selects it, and the method returns
    /// true only when that character differs from mCurPlayerTransform. A miss while a character is
    /// current switches to kPickPlayerTarget, so the touch becomes a move or an attack.
    /// </summary>
    private bool checkFocusCharacter(Camera cam, Vector2 touchPos, int touchCount)
    {
        bool bNewPlayerPicked = false;

        Ray ray = cam.ScreenPointToRay(touchPos);
        if (Physics.Raycast(ray, out mHit, Mathf.Infinity,
                    (1 << ObjectLayer.kPlayer)))
        {
            if (mHit.transform != mCurPlayerTransform)
            {
                bNewPlayerPicked = true;
            }

            SelectPlayer(mHit.transform);
        }
        else if(mCurPlayerTransform != null)
        {
            meInputState = eInputState.kPickPlayerTarget;
            mbHitValid = false;
        }

        return bNewPlayerPicked;
    }

    /// <summary>
    /// Has no effect when t is already current. Otherwise this controller's own character drops
    /// back to its default attack, t becomes the command target, and the pending hit is discarded
    /// so an old target cannot be applied to the new character.
    /// </summary>
    public void SelectPlayer(Transform t)
    {
        if (mCurPlayerTransform != t)
        {
            PlayerController pc = this; // BOILERPLATE: CoopInstance
            if (pc != null)
            {
                PlayerBase pcPb = pc.getPlayerBase();
                if (pcPb != null)
                {
                    pcPb.selectDefaultAttack();
                }

                mCurPlayerTransform = t;
                meInputState = eInputState.kPickPlayerTarget;
                mbHitValid = false;
            }
        }
    }

    /// <summary>
    /// Ground hits mark the hit point, while enemy, smashable and pickable-projectile hits move the
    /// cursor to the object's own position. Selectable hits count as valid for assignPlayerTarget
    /// but hide the cursor. Hits on any other layer leave mbHitValid as it was, and a miss clears
    /// it.
    /// </summary>
    private void pickPlayerTarget(Camera cam, Vector2 touchPos, int layerMask)
    {
        Ray ray = cam.ScreenPointToRay(touchPos);
        bool bValidPoint = false;
        if (Physics.Raycast(ray, out mHit, Mathf.Infinity,
                            layerMask))
        {
            int hitObjectLayer = mHit.collider.gameObject.layer;
            Transform hitTransform = mHit.collider.gameObject.transform;

            mLastRayHitPos = mHit.point;
            Vector3 validTarget = mHit.point;

            if (hitObjectLayer == ObjectLayer.kGround)
            {
                bValidPoint = true;
                mbHitValid = true;
            }
            else if (hitObjectLayer == ObjectLayer.kEnemy || hitObjectLayer == ObjectLayer.kSmashableObject || 
                     hitObjectLayer == ObjectLayer.kPickableEnemyProjectile || hitObjectLayer == ObjectLayer.kSelectable)
            {
                bValidPoint = true;
                validTarget = mHit.collider.gameObject.transform.position;
                mbHitValid = true;
                if (hitObjectLayer == ObjectLayer.kSelectable)
                {
                    bValidPoint = false;
                }
            }
            
            if (bValidPoint)
            {
                {
                    // The cursor belongs to the owned character, so it moves only when that
                    // character is the one being commanded.
                    if (mCurPlayerTransform == mPlayer1Transform)
                    {
                        mPlayer1TargetCursor.SetActive(true);
                        setSelectionCursorScaleAndPos(mPlayer1TargetCursor, hitTransform, validTarget, hitObjectLayer);
                    }
                }
            }
            else
            {
                if (mCurPlayerTransform == mPlayer1Transform)
                {
                    mPlayer1TargetCursor.SetActive(false);
                }
            }
        }
        else
        {
            mbHitValid = false;
        }
    }


    private void assignPlayerTarget(Camera cam, Vector2 touchPos, int layerMask, bool jitterPlayer2Pos)
    {
        // Acts on the latest pick only while that pick is valid and miWaitMove is not holding
        // movement.
        if (mCurPlayerTransform != null && miWaitMove <= 0 && mbHitValid && mHit.collider != null)
        {
            int hitObjectLayer = mHit.collider.gameObject.layer;
            if (hitObjectLayer == ObjectLayer.kGround)
            {
                gotoLocation(mCurPlayerTransform, mHit.point);
            }
            else if (hitObjectLayer == ObjectLayer.kPickup)
            {
                // Pickups don't generate enough of an offset in hit collider to guarentee pickup when
                // running next to them, so using localPosition of transform
                gotoLocation(mCurPlayerTransform, mHit.collider.gameObject.transform.localPosition);
            }
            else if (hitObjectLayer == ObjectLayer.kSelectable)
            {
                // NPC and door components are checked separately, so an object that has both
                // receives both move calls, the door's last.
                GameObject parent = mHit.collider.gameObject;
                NPC npc = parent.GetComponent<NPC>();
                if (npc != null)
                {
                    Vector3 talkingPos = new Vector3();
                    if (npc.GetPlayerTalkPosition(ref talkingPos))
                    {
                        gotoLocation(mCurPlayerTransform, talkingPos);
                    }
                }

                DoorClickEntrance doorEntrance = parent.GetComponent<DoorClickEntrance>();
                if (doorEntrance != null)
                {
                    Vector3 enterPos = new Vector3();
                    if (doorEntrance.GetPlayerMovePosition(ref enterPos))
                    {
                        gotoLocation(mCurPlayerTransform, enterPos);
                        getPlayerBase().hideSelectRing();
                    }
                }
            }
            else
            {
                // In continuous mode, enemies and smashables become move targets rather than
                // attacks, and the method returns without changing the state.
                if (meInputState == eInputState.kContinuousInputAttack)
                {
                    if (hitObjectLayer == ObjectLayer.kEnemy || hitObjectLayer == ObjectLayer.kSmashableObject)
                    {
                        gotoLocation(mCurPlayerTransform, mHit.point);
                        return;
                    }
                }

                if (hitObjectLayer == ObjectLayer.kEnemy || hitObjectLayer == ObjectLayer.kSmashableObject || 
                    hitObjectLayer == ObjectLayer.kPickableEnemyProjectile)
                {
                    GameObject parent = mHit.collider.gameObject;
                    if (hitObjectLayer == ObjectLayer.kEnemy)
                    {
                        // The mHit entry will be the child of the enemy
                        EnemyBase enemyBase = parent.GetComponent<EnemyBase>();
                        if (enemyBase == null)
                        {
                            // So it it will be the parent of that child
                            parent = parent.transform.parent.gameObject;
                        }
                    }
                    // After an attack the cursor is hidden, the hit is consumed and input returns
                    // to kPickPlayer, so the next touch starts fresh.
                    attackEnemy(mCurPlayerTransform, parent, false);
                    if (mCurPlayerTransform == mPlayer1Transform)
                    {
                        mPlayer1TargetCursor.SetActive(false);
                    }
                    mbHitValid = false;
                    meInputState = eInputState.kPickPlayer;
                }
            }
        }
    }

    private void pickWeaponTarget(Camera cam, Vector2 touchPos, int layerMask)
    {
        Ray ray = cam.ScreenPointToRay(touchPos);
        float weaponRange = getCurrentPlayerWeaponRange();
        // Unlike pickPlayerTarget, any hit on an allowed layer counts as valid while aiming.
        if (Physics.Raycast(ray, out mHit, Mathf.Infinity,
                            layerMask))
        {
            Vector3 playerPos = mCurPlayerTransform.position;
            Vector3 pos = mHit.point;
            int hitObjectLayer = mHit.collider.gameObject.layer;
            if (hitObjectLayer == ObjectLayer.kEnemy || hitObjectLayer == ObjectLayer.kSmashableObject ||
                     hitObjectLayer == ObjectLayer.kPickableEnemyProjectile || hitObjectLayer == ObjectLayer.kSelectable)
            {
                pos = mHit.collider.gameObject.transform.position;
            }

            // Distance is measured on the XZ plane and compared squared. Past the range, the point
            // is pulled back along the direction from the character: with the character at
            // (0,0,0), a hit at (10,0,0) and range 4, the target becomes (4,0,0).
            if (Utils.distanceSquaredXZ(playerPos, pos) > weaponRange*weaponRange)
            {
                Vector3 dir = pos - mCurPlayerTransform.position;
                dir.Normalize();
                pos = playerPos + dir * weaponRange;
            }
            mLastRayHitPos = pos;
            mbHitValid = true;

            Color lineColor = mAttackLineColor;

            if (mCurPlayerTransform == mPlayer1Transform)
            {
                mPlayer1TargetCursor.SetActive(true);
                setSelectionCursorScaleAndPos(mPlayer1TargetCursor, mHit.collider.gameObject.transform, pos, hitObjectLayer);
            }
        }
        else
        {
            mbHitValid = false;
        }
    }

    private bool assignPlayerWeaponTarget(Camera cam, Vector2 touchPos, int layerMask)
    {
        // Shoots at mLastRayHitPos without casting a new ray, so the target is where the last
        // begin or drag touch aimed, already clamped. It fires nothing and returns false when no
        // valid hit is pending or movement is held.
        if (mCurPlayerTransform != null && miWaitMove <= 0 && mbHitValid)
        {
            Vector3 pos = mLastRayHitPos;
            shootAtTarget(mCurPlayerTransform, pos);

            meInputState = eInputState.kPickPlayer;
            return true;
        }

        return false; 
    }

    public bool RemoteSetPlayerAttack(int attackNum)
    {
        if (mPlayer1Transform != null)
        {
            // Uses PlayerBase's remote selection path, where setPlayerAttack uses
            // selectSpecialAttack.
            return mPlayer1PlayerBase.RemoteSelectSpecialAttack(attackNum);
        }

        return false;
    }

    public bool setPlayerAttack(int attackNum)
    {
        if (mPlayer1Transform != null)
        {
            return mPlayer1PlayerBase.selectSpecialAttack(attackNum);
        }

        return false;
    }

    public bool setPlayerConsumable(int slotNum)
    {
        if (mPlayer1Transform != null)
        {
            return mPlayer1PlayerBase.selectConsumable(slotNum);
        }
        return false;
    }

    public void hidePlayerHealthBar()
    {
        if (mPlayer1Transform != null)
        {
            mPlayer1PlayerBase.enableHealthBar(false);
        }
    }
    /// <summary>
    /// Runs PlayerBase's remote shot, which differs from the shootAtTarget path that local aiming
    /// uses.
    /// </summary>
    public void RemoteShootAtTarget(Transform player, Vector3 pos)
    {
        PlayerBase pb = player.GetComponent<PlayerBase>();
        pb.RemoteShootAtTarget(pos);
    }

    private void shootAtTarget(Transform player, Vector3 pos)
    {
        PlayerBase pb = player.GetComponent<PlayerBase>();
        pb.shootAtTarget(pos);
    }

    public void internalAttackEnemy(Transform player, GameObject enemy, bool bUseDefaultWeapon)
    {
        PlayerBase pb = player.GetComponent<PlayerBase>();
        pb.attackEnemy(enemy, bUseDefaultWeapon);
    }

    public void RemoteAttackEnemy(Transform player, GameObject enemy, bool bUseDefaultWeapon)
    {
        // Runs the same local attack as attackEnemy but sends no ClientServer message.
        internalAttackEnemy(player, enemy, bUseDefaultWeapon);
    }

    /// <summary>
    /// Applies the attack locally first and then, if a ClientServer exists, reports the enemy's
    /// NetworkViewID through ClientTaskAttackEnemy.
    /// </summary>
    public void attackEnemy(Transform player, GameObject enemy, bool bUseDefaultWeapon)
    {
        internalAttackEnemy(player, enemy, bUseDefaultWeapon);
        ClientServer cs = GameSingletons.GetInstance().GetClientServer();
        if (cs != null)
        {
            // The view is looked up on the hit object first and then on its parent; an enemy with
            // a view on neither is attacked locally only.
            NetworkView clientView = enemy.GetComponent<NetworkView>();
            if (clientView == null)
            {
                if (enemy.transform.parent == null)
                {
                    // returning rather than throwing for now
                    return;
                }
                // Find Enemy Parent where NetworkView exists.
                clientView = enemy.transform.parent.gameObject.GetComponent<NetworkView>();
            }

            if (clientView != null)
            {
                NetworkViewID clientEnemyId = clientView.viewID;
                cs.ClientTaskAttackEnemy(clientEnemyId, bUseDefaultWeapon);
            }
        }
    }

    private void doSuperAttack(Transform player)
    {
        PlayerBase pb = player.GetComponent<PlayerBase>();
        pb.doSuperAttack();
    }

    public Vector3 GetTargetPos()
    {
        return mTargetPos;
    }

    private void gotoLocation(Transform player, Vector3 pos)
    {
        // mTargetPos and the normalized mDir keep the latest order; GetTargetPos returns
        // mTargetPos.
        mTargetPos = pos;

        mDir = mTargetPos - player.localPosition;

        mDir.Normalize();

        PlayerBase pb = player.GetComponent<PlayerBase>();

        // HACK: Should probably move this to being continuous (updated) in link mode if the touch is held down
        if (meInputState == eInputState.kContinuousInputAttack)
        {
            // During a continuous attack the running task's location is updated, rather than
            // starting a new fast move.
            pb.updateTaskLocation(pos);
        }
        else
        {
            pb.gotoLocation(mTargetPos, PlayerBase.eMoveSpeed.kFast);
        }
    }

    public void stopAll()
    {
        if (mPlayer1Transform != null)
        {
            mPlayer1PlayerBase.stop();
        }
    }

    public void pickupCollected(Pickup.eType type, int val)
    {
        if (mPlayer1Transform != null)
        {
            mPlayer1PlayerBase.pickupCollected(type, val);
        }
    }

    public void warpToLocation(Vector3 destination, Quaternion rot)
    {
        // Moves no object: it records the destination, so the camera-box selector follows it and
        // the next setPlayer warps its character there.
        SetLastPlayerAveragePos(destination, rot);
    }

    private void updateCamera_new(Camera cam)
    {
        if (cam == null)
        {
            return;
        }

        if (mPlayer1Transform == null)
        {
            return;
        }

        // On the server only the spectated controller drives the camera; on a client only the
        // controller whose GUID is the local one does; offline, every call goes on.
        if (Network.peerType == NetworkPeerType.Server)
        {
            if (GetNetworkGUID() != mSpectatorCameraGuid)
            {
                return;
            }
        }
        else if(Network.peerType == NetworkPeerType.Client)
        {
            if (PlayerManager.GetInstance().GetLocalNetworkGUID() != GetNetworkGUID())
            {
                return;
            }
        }

        if (GameSingletons.GetInstance().IsMapScreen() == true)
        {
            return;
        }

        Vector3 avgPos = mPlayer1Transform.localPosition;
        Vector3 camPos = cam.transform.localPosition;
        mCurrentCamBox = CameraBox.GetCurrentCameraBox(avgPos);

        // With no box this frame, the last valid box is reused and a log is written from the
        // second consecutive miss on; before any box has been found, the camera is left alone.
        if (mCurrentCamBox == null)
        {
            mNumFramesWithoutCamera++;

            if (mPrevValidCamBox != null)
            {
                if (mNumFramesWithoutCamera > 1)
                {
                    Debug.Log("Can't find valid camera box: " + avgPos + "\n");
                }
                mCurrentCamBox = mPrevValidCamBox;
            }
            else
            {
                return;
            }
        }
        else
        {
            mNumFramesWithoutCamera = 0;
            mPrevValidCamBox = mCurrentCamBox;
        }

        // GetCameraData returns the camera position in [0], the look-at point in [1] and the field
        // of view in the x of [2].
        Vector3[] values = mCurrentCamBox.GetCameraData(avgPos);

        Vector3 camPosOffset = values[0];
        Vector3 camLookAt = values[1];

        mCamFOV = values[2].x;
        if (mOverrideCamFOV != 0)
        {
            mCamFOV = mOverrideCamFOV;
        }

        // Move Camera to specified location
        {
            // Moving by distance divided by mCamSmoothing covers a fixed fraction each frame: 20
            // units away with smoothing 10 moves 2 units, while smoothing 1 jumps the whole way.
            float lerpAmount = Vector3.Distance(camPos, camPosOffset) / mCamSmoothing;
            camPos = Vector3.MoveTowards(camPos, camPosOffset, lerpAmount);

            // Add camera shake after all other calculations, through the CameraShake static class.
            camPos = CameraShake.AddCameraShake(camPos);

            cam.transform.localPosition = camPos;
        }

        // Look at Player
        {
            if (meInputState == eInputState.kSuperAttack)
            {
                // During a super attack the look-at point is raised by 5 units.
                camLookAt.y += 5;
            }
            cam.fieldOfView += (mCamFOV - cam.fieldOfView) / mCamFOVSmoothing;

            // The look-at point is smoothed the same way through mCameraLookAtPos, which starts at
            // Vector3.zero, so the first frames ease in from the origin.
            float lerpAmount = Vector3.Distance(mCameraLookAtPos, camLookAt) / mCamSmoothing;
            mCameraLookAtPos = Vector3.MoveTowards(mCameraLookAtPos, camLookAt, lerpAmount);
            cam.transform.LookAt(mCameraLookAtPos);
        }

        // Transition Camera Snap
        if (mCamSmoothing == 1)
        {
            // A snap lasts one frame: smoothing 1 goes back to kCamSmoothing right after it is
            // used.
            mCamSmoothing = kCamSmoothing;
        }
        else if (mCamSmoothing != kCamSmoothing)
        {
            // Larger values decay toward 10 by 1/50 of the gap per frame, so 100 becomes 98.2; any
            // value that drops below 10 is set to 10.
            mCamSmoothing += (kCamSmoothing - mCamSmoothing) / 50;
            if (mCamSmoothing < kCamSmoothing)
            {
                mCamSmoothing = kCamSmoothing;
            }
        }
    }

    public static void SnapCameraImmediate()
    {
        // The next camera update jumps straight to its target. The field is static, so this
        // affects whichever controller updates the camera.
        mCamSmoothing = 1f;
    }

    public static void IncreaseSmoothCameraForTransition()
    {
        // At 100 the camera moves 1% of its remaining distance per frame, easing back toward 10
        // afterwards.
        mCamSmoothing = 100f;
    }

    public static void IncreaseSmoothCameraForTransitionLess()
    {
        // A shorter slowdown than the 100 setting, starting at 1/60 of the remaining distance per
        // frame.
        mCamSmoothing = 60f;
    }

    private void showSelectCursor()
    {
        GameObject selectCursor = mPlayer1TargetCursor;
        // Looks up the SelectCursor component by name on the target-cursor object, so the prefab
        // must have one.
        SelectCursor cursor = selectCursor.GetComponent("SelectCursor") as SelectCursor;
        cursor.show(2.0f);
    }

    private void hideSelectCursor()
    {
        GameObject selectCursor = mPlayer1TargetCursor;
        SelectCursor cursor = selectCursor.GetComponent("SelectCursor") as SelectCursor;
        cursor.hide();
    }

    private void updateSelectionWidgets()
    {
        if (mCurPlayerTransform != null)
        {
            // Stores the screen position of the last aimed point in mLastTouchPos and redraws the
            // range circle around the current character.
            Vector3 screenPos = Camera.main.WorldToScreenPoint(mLastRayHitPos);
            mLastTouchPos = screenPos;
            updateWeaponRangeCircle(mCurPlayerTransform.position, getCurrentPlayerWeaponRange());
        }
    }

    private void updatePlayerTetherLine()
    {
        // Resets every frame, so after any Update the tether is hidden and arePlayersTooFarApart
        // returns false.
        mPlayerTetherLineRenderer.enabled = false;
        mbPlayersAreTooFarApart = false;
    }

    public bool arePlayersTooFarApart()
    {
        return mbPlayersAreTooFarApart;
    }

    public bool willPlayersBeTooFarApart(Transform player, Vector3 futurePos)
    {
        return false;
    }

    public void showWeaponRangeCircle(Vector3 center, float radius)
    {
        updateWeaponRangeCircle(center, radius);
    }

    public void hideWeaponRangeCircle()
    {
        if (mPlayer1AttackRadiusMarker != null)
        {
            mPlayer1AttackRadiusMarker.SetActive(false);
        }
    }

    private void updateWeaponRangeCircle(Vector3 center, float radius)
    {
        if (!mPlayer1AttackRadiusMarker.activeSelf)
        {
            mPlayer1AttackRadiusMarker.SetActive(true);
        }

        // The marker sits 3 units above center and is scaled to the diameter: a radius of 5 gives
        // a scale of (10, 3, 10).
        float markerHeight = 3.0f;
        Vector3 markerPos = center;
        markerPos.y += markerHeight;
        mPlayer1AttackRadiusMarker.transform.localPosition = markerPos;

        float diameter = radius * 2.0f;
        mPlayer1AttackRadiusMarker.transform.localScale = new Vector3(diameter, markerHeight, diameter);
    }

    private float getCurrentPlayerWeaponRange()
    {
        if (mCurPlayerTransform != null)
        {
            PlayerBase pb = mCurPlayerTransform.GetComponent<PlayerBase>();
            return pb.getCurrentWeaponRange();
        }
        // Returns 0 when no character is current.
        return 0;
    }

    public void CopyFromSource(PlayerController pc)
    {
        // Copies only the last known position and rotation; the character, input state and camera
        // state stay as they were.
        mLastKnownPosition = pc.mLastKnownPosition;
        mLastKnownRotation = pc.mLastKnownRotation;
    }

}
