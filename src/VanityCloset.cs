/*
 * Runs the vanity closet mode. ModeStart hides game input and the HUD, opens the closet window and
 * subscribes to toy removed, toy placed and statue events, and CloseWindow reverses each of those
 * steps and restores the camera box snapshot taken in Start. Statue requests arrive as event
 * userData or from the rotate methods. ShowStatue turns the shared StatueRotate transform by 120
 * degrees toward the chosen statue, and Update eases that turn over kStatueMovementTime. Update
 * also places PlayerCamera in front of the local player every frame, facing back at them.
 */
using UnityEngine;

// Vanity closet - Shows the closet window and turns the outfit statues.
public class VanityCloset : MonoBehaviour, IEventListener
{
   // Events
   public static string EventShowStatue = "vanity_closet_move_statue";

   // Properties
   public GameObject UI3DRootGO;
	public const int kNumStatues = 3;
	public GameObject[] Statues;
	public Transform StatueRotate;
   public GameObject OutfitPrefab;
   public Teleporter ExitTeleport;

   public GameObject VanityCameraBox;

   // Camera
   public Camera PlayerCamera;
   
   // Singleton
   private static VanityCloset mSingleton;

   // Camera
   private CameraBoxSimpleFixed mDefaultCameraData;
   private CameraBoxSimpleFixed mVanityCameraBox;

   // Controls
	private System.Collections.Generic.List<Vector3> mStatueOriginalPos;

   // Statues
   private Vector3 mStartPos;
   private Vector3 mGotoRotation = Vector3.zero;
   /// <summary>
   /// -1 means no turn is running, and a positive value is the seconds left in the current turn.
   /// ShowStatue and IsReadyToMoveStatues both test for exactly -1.
   /// </summary>
   private float mTimer = -1.0f;
   private float kStatueMovementTime = 2.6f;
   /// <summary>
   /// Index of the statue currently facing forward, from 0 to kNumStatues - 1. It starts at 0 and
   /// ResetVanityCloset sets it back to 0.
   /// </summary>
   private int mMovingStatueID;

   // Items
   private int mItemPage;
   private GameObject mModelGO;

   public static VanityCloset GetInstance()
   {
      return mSingleton;
   }

   public void StartSwitchLevel()
   {
      GetInstance().DestroyVanityCloset();
   }

   public GameObject GetUI3DRootGO()
   {
      return UI3DRootGO;
   }

   void Awake()
   {
      // Singleton
      if (mSingleton == null)
      {
         mSingleton = this;
      }
   }

   void Start()
   {
      mVanityCameraBox = VanityCameraBox.GetComponent<CameraBoxSimpleFixed>();

      // A separate box holds the starting camera values so CloseWindow can put them back after
      // AdjustCameraBoxToPlayer has shifted the live box.
      mDefaultCameraData = new CameraBoxSimpleFixed();
      SetDefaultCameraData();
   }

   public void ModeStart()
   {
		mStatueOriginalPos = new System.Collections.Generic.List<Vector3>();
		foreach (GameObject go in Statues)
		{
			mStatueOriginalPos.Add(go.transform.position);
		}

      GameManager.GetInstance().GetGameInput().Hide();
      UIManager.GetInstance().GetHUDWindow().EnableHUD(false);
      // FadeWindow is given to the window as its callback, and it sends the player out through
      // ExitTeleport.
      UIManager.GetInstance().ShowVanityClosetWindow(FadeWindow);
      EventManager.GetInstance().AddListener("Runtime_ToyManager_ToyRemoved", this);
      EventManager.GetInstance().AddListener("Runtime_ToyManager_ToyPlaced", this);
      EventManager.GetInstance().AddListener(EventShowStatue, this);

      PlayerBase player = PlayerManager.GetInstance().GetLocalPlayerBase();
      if (player != null)
      {
         InitVanityCloset();
      }
   }

   void FadeWindow()
   {
      // Teleport the player out through the exit teleporter.
      if (ExitTeleport != null)
      {
         PlayerBase player = PlayerManager.GetInstance().GetLocalPlayerBase();
         ExitTeleport.TeleportFromScript(player);
      }
   }

   public void CloseWindow()
   {
      ResetCameraBoxToDefault();

      UIManager.GetInstance().CloseWindow();
      UIManager.GetInstance().GetHUDWindow().EnableHUD(true);
      GameManager.GetInstance().GetGameInput().Show();
      EventManager.GetInstance().RemoveListener("Runtime_ToyManager_ToyRemoved", this);
      EventManager.GetInstance().RemoveListener("Runtime_ToyManager_ToyPlaced", this);
      EventManager.GetInstance().RemoveListener(EventShowStatue, this);
   }

   public void ModeEnd()
   {

   }

   void Update()
   {
      if (mTimer > 0.0f)
      {
         mTimer -= Time.deltaTime;

         // ti is the fraction of the turn still left, so 1.3 s of 2.6 gives 0.5. Subtracting the
         // eased value from 1 makes t run from the start rotation toward the goal as time passes.
         float ti = mTimer / kStatueMovementTime;
         float t = 1.0f - Utils.SineEaseInOut(0.0f, 1.0f, ti, 1.0f);

         Vector3 rotation = Vector3.Lerp(mStartPos, mGotoRotation, t);
			StatueRotate.localEulerAngles = rotation;

         // On the frame the timer crosses zero it goes back to -1, which lets the next turn start,
         // and the slam sound plays if a local player exists.
         if (mTimer <= 0.0f)
         {
            mTimer = -1.0f;

            PlayerBase player = PlayerManager.GetInstance().GetLocalPlayerBase();
            if (player != null)
            {
               SoundBank.playSound2d(Vector3.zero, (int)SoundBank.eSound.VANITY_CLOSET_STATUE_SLAM);
            }
         }
      }

      // Update game camera pivot position
      if (PlayerCamera != null)
      {
         PlayerBase player = PlayerManager.GetInstance().GetLocalPlayerBase();
         if (player != null)
         {
            Vector3 forward = player.transform.forward;
            Vector3 pos = player.transform.position;
            // The camera sits 10 units ahead of the player along their forward direction and 3
            // units up, and faces along -forward, so it looks back at the player.
            pos += forward * 10.0f;
            pos.y += 3.0f;

            PlayerCamera.transform.forward = -forward;
            PlayerCamera.transform.localPosition = pos;
         }
      }
   }

   void InitVanityCloset()
   {
      PlayerController pc = PlayerManager.GetInstance().GetLocalPlayerController();
      // Setting the player's forward to the opposite of the main camera's forward makes the player
      // face the camera.
      pc.getPlayerTransform().forward = -Camera.main.transform.forward;;
   }

   void DestroyVanityCloset()
   {
   }

   public void OnEvent(string eventString, string userData)
   {
      if (eventString == "Runtime_ToyManager_ToyRemoved")
      {
         // Removing the toy closes the closet, and placing one opens the closet window again.
         CloseWindow();
      }
      else if (eventString == "Runtime_ToyManager_ToyPlaced")
      {
         UIManager.GetInstance().ShowVanityClosetWindow(FadeWindow);
      }
      else if (eventString == EventShowStatue)
      {
         // userData must be a whole-number string, because int.Parse throws a FormatException on
         // anything else.
         int statueID = int.Parse(userData);
         ShowStatue(statueID);
      }
   }

   public bool IsReadyToMoveStatues()
   {
      return (mTimer == -1.0f);
   }
   private void ShowStatue(int statueID)
   {
      // Does nothing while a turn is running or when the requested statue is already the current
      // one.
      if (mMovingStatueID != statueID && mTimer == -1.0f)
      {
         SoundBank.playSound2d(Vector3.zero, (int)SoundBank.eSound.VANITY_CLOSET_STATUE_TURN);

         // diff sets the turn direction, and the 0 to 2 wrap is flipped so it matches a single
         // step. Going from 0 to 2 gives 2, which is flipped to -2, a -120° turn, the same as
         // RotateStatueCounterClockwise from 0. Going from 2 to 0 gives -2, which is flipped to
         // +2, a +120° turn.
         int diff = statueID - mMovingStatueID;

         if (mMovingStatueID == 0 && statueID == 2)
         {
            diff *= -1;
         }
         else if (mMovingStatueID == 2 && statueID == 0)
         {
            diff *= -1;
         }

         mMovingStatueID = statueID;

         // Each turn starts from the previous goal, so the goal angle builds up in 120° steps on y
         // and is never wrapped.
         mStartPos = mGotoRotation;
         if (diff > 0)
         {
            mGotoRotation.y += 120.0f;
         }
         else
         {
            mGotoRotation.y -= 120.0f;
         }

         mTimer = kStatueMovementTime;
      }
   }

   public void ResetVanityCloset()
   {
      // AdjustCameraBoxToPlayer adds to the box's current values, so each call made before
      // CloseWindow restores the defaults pushes the camera out further.
      AdjustCameraBoxToPlayer();
      mMovingStatueID = 0;
   }

   private void SetDefaultCameraData()
   {
      mDefaultCameraData.CopyCameraBoxDataFrom(mVanityCameraBox);
   }

   private void ResetCameraBoxToDefault()
   {
      mVanityCameraBox.CopyCameraBoxDataFrom(mDefaultCameraData);
   }

   private void AdjustCameraBoxToPlayer()
   {
      CharacterData characterData = CharacterData.GetCharacterData(ToyManager.GetInstance().GetCurrentToyType());
      if (characterData == null)
      {
         return;
      }

      // The offsets scale with the toy's extra height. For example, mExtraHeight 0.5 adds 2 to
      // distance and 0.5 to look-at height, and moves the look-at point by -0.275 on z.
      mVanityCameraBox.mfDistance += 4.0f * characterData.mExtraHeight;
      mVanityCameraBox.mfLookAtHeight += 1.0f * characterData.mExtraHeight;
      mVanityCameraBox.LookAtPosition.z += -0.55f * characterData.mExtraHeight;
   }

   public void RotateStatueClockwise()
   {
      // Steps up one statue and wraps from 2 to 0 with three statues.
      int statue = mMovingStatueID + 1;
      if (statue >= kNumStatues)
      {
         statue = 0;
      }
      ShowStatue(statue);
   }

   public void RotateStatueCounterClockwise()
   {
      // Steps down one statue and wraps from 0 to 2.
      int statue = mMovingStatueID - 1;
      if (statue < 0)
      {
         statue = kNumStatues - 1;
      }
      ShowStatue(statue);
   }
}
