/*
 * Routes the vanity area's mode events. Each switch event starts the closet, the encyclopedia or
 * the gem feeder and records it in mPreviousEvent, so the off event knows which one to close and
 * which exit to report to analytics. Leaving runs a timed exit: ExitToMapScreen starts the
 * teleporter effect and turns buttons off, and Update walks the player toward the exit teleporter.
 * The effect's flash callback then hides the player and arms a 2 second timer, and once that runs
 * out Update switches to the map screen. Start adds the listeners and a level switch removes them.
 */
using UnityEngine;

// Vanity Manager- Handles entering and exiting modes in the vanity
public class VanityManager : MonoBehaviour, IEventListener
{
   //Game Events
   public const string kVanityManager_SwitchMode_Off = "event_vanitymanager_switchmode_off";
   public const string kVanityManager_SwitchMode_VanityCloset = "event_vanitymanager_switchmode_vanitycloset";
   public const string kVanityManager_SwitchMode_Encyclopedia = "event_vanitymanager_switchmode_encyclopedia";
   public const string kVanityManager_SwitchMode_GemFeeder = "event_vanitymanager_switchmode_gemfeeder";
   
   public const string kVanityManager_Enter = "event_vanitymanager_enter";
   public const string kVanityManager_Leave = "event_vanitymanager_leave";

   //Properties
   public VanityCloset VanityCloset;
   public ScrollViewer Encyclopedia;
   public GameObject ExitTeleporter;
   public PetsRoom PetsRoom;
   
   //Singleton
   private static VanityManager mSingleton;

   //Data
   private float mTeleportTimer;
   private bool mTeleporting;
   private bool mTeleported;
   /// <summary>
   /// Starts true and is cleared by the enter event, and the leave event is ignored until that has
   /// happened.
   /// </summary>
   private bool mEntering = true;

   //Misc
   private TeleportCircle mTeleportFXScript;

   /// <summary>
   /// Holds the last mode switch event, which the off event reads to decide what to close.
   /// </summary>
   private string mPreviousEvent;

   public static VanityManager GetInstance()
   {
      return mSingleton;
   }

   public void StartSwitchLevel()
   {
      // The closet is torn down before this manager drops its own listeners.
      VanityCloset.StartSwitchLevel();

      DestroyVanityManager();
   }

   void Awake()
   {
      //Singleton
      if (mSingleton == null)
      {
         mSingleton = this;
      }
   }

   void Start()
   {
      // The effect component is added to the exit teleporter object at runtime.
      mTeleportFXScript = ExitTeleporter.AddComponent<TeleportCircle>();

      //Register event listener
      EventManager.GetInstance().AddListener(kVanityManager_SwitchMode_Off, this);
      EventManager.GetInstance().AddListener(kVanityManager_SwitchMode_VanityCloset, this);
      EventManager.GetInstance().AddListener(kVanityManager_SwitchMode_Encyclopedia, this);
      EventManager.GetInstance().AddListener(kVanityManager_SwitchMode_GemFeeder, this);
      EventManager.GetInstance().AddListener(kVanityManager_Enter, this);
      EventManager.GetInstance().AddListener(kVanityManager_Leave, this);
   }

   void Update()
   {
      //When the exit teleporter triggers, here we count down to play some effects then teleport the player back to the map screen.
      if (mTeleported && mTeleportTimer <= 0.0f)
      {
         ButtonScript.ToggleButtons(true);
         PlayerBase player = PlayerManager.GetInstance().GetLocalPlayerBase();
         if (player != null)
         {
            // Send the player back to map screen
            bool fadeOutMap = UIManager.GetInstance().IsWindowAlreadyOpen(UIManager.GetInstance().GetMapScreenWindow());
            GameSingletons.GetInstance().SwitchLevelCallbackAfterFadeOut("MapScreen", null, false, null, fadeOutMap);
         }

         // Clearing all three flags ends the sequence, so the level switch is requested once.
         mTeleportTimer = 0.0f;
         mTeleporting = false;
         mTeleported = false;
      }

      //While teleporting, keep walking the player to the exit teleporter until the timer runs out
      if (mTeleporting)
      {
         PlayerBase player = PlayerManager.GetInstance().GetLocalPlayerBase();
         // If the local player disappears partway through, the effect is cancelled and buttons
         // return. mTeleported and the timer are left unchanged.
         if (player == null)
         {
            mTeleporting = false;
            mTeleportFXScript.CancelEffect();
            ButtonScript.ToggleButtons(true);
            return;
         }

         if (player != null)
         {
            // ExitToMapScreen sets 0.25 s, so the player walks for about 0.25 s and is then
            // stopped each frame. The flash callback resets the timer to 2 s, so walking resumes
            // for 2 s and then stops. On the next frame the check at the top switches levels.
            if (mTeleportTimer >= 0.0f)
            {
               player.gotoLocation(ExitTeleporter.transform.localPosition, PlayerBase.eMoveSpeed.kSlow);
            }
            else
            {
               player.stopGotoLocation();
            }
         }

         mTeleportTimer -= Time.deltaTime;
      }
   }

   void OnTeleportFXFlashCallback()
   {
      PlayerBase player = PlayerManager.GetInstance().GetLocalPlayerBase();
      if (player != null)
      {
         player.setVisibility(false);
      }

      mTeleportTimer = 2.0f;
      mTeleported = true;
   }

   public void OnEvent(string eventString, string userData)
   {
      if (eventString == kVanityManager_SwitchMode_Off)
      {
         //Send in analytics the previous activity
         if(mPreviousEvent == kVanityManager_SwitchMode_VanityCloset)
         {
            AnalyticsSendVanityModes("ExitVanityCloset");
            VanityCloset.CloseWindow();
         }
         else if (mPreviousEvent == kVanityManager_SwitchMode_Encyclopedia)
         {
            AnalyticsSendVanityModes("ExitEncyclopedia");
            Encyclopedia.CloseWindow();
         }
         else if (mPreviousEvent == kVanityManager_SwitchMode_GemFeeder)
         {
            AnalyticsSendVanityModes("ExitGemFeeder");
         }
         // Off with no earlier mode, or after the gem feeder, closes no window here.
         mPreviousEvent = kVanityManager_SwitchMode_Off;
      }
      else if (eventString == kVanityManager_SwitchMode_VanityCloset)
      {
         AnalyticsSendVanityModes("EnterVanityCloset");
         mPreviousEvent = kVanityManager_SwitchMode_VanityCloset;
         VanityCloset.ModeStart();
      }
      else if (eventString == kVanityManager_SwitchMode_Encyclopedia)
      {
         AnalyticsSendVanityModes("EnterEncyclopedia");
         mPreviousEvent = kVanityManager_SwitchMode_Encyclopedia;
         Encyclopedia.OpenEncyclopedia();
      }
      else if (eventString == kVanityManager_SwitchMode_GemFeeder)
      {
         AnalyticsSendVanityModes("EnterGemFeeder");
         mPreviousEvent = kVanityManager_SwitchMode_GemFeeder;
         PetsRoom.EnterGemFeeder();
      }
      else if (eventString == kVanityManager_Enter)
      {
         // Leave can start the exit only after this enter event has been seen.
         mEntering = false;
      }
      else if (eventString == kVanityManager_Leave && !mEntering)
      {
         ExitToMapScreen();
      }
   }

   private void AnalyticsSendVanityModes(string eventCategory)
   {
      // The time in level is multiplied by 10 and truncated, so 12.34 gives 123. The level timer
      // is reset after each report.
      int timeDidVanityModesMS = (int)(GameSingletons.GetInstance().GetCurrentLevel().GetTimeInLevel() * 10);
      Analytics.GetInstance().SendHitEvent(eventCategory, timeDidVanityModesMS.ToString());
      GameSingletons.GetInstance().GetCurrentLevel().ResetTimeInLevel();
   }

   private void ExitToMapScreen()
   {
      // Teleport to map screen...
      mTeleporting = true;
      mTeleportTimer = 0.25f;

      // Start the teleport effect and wait for the callback to teleport the player to the map screen.
      mTeleportFXScript.StartEffect(OnTeleportFXFlashCallback);
      SoundBank.playSound(ExitTeleporter.transform.position, (int)SoundBank.eSound.VANITY_CLOSET_EXIT_TELE);

      // Buttons stay off until Update turns them back on, either at the end of the sequence or on
      // cancel.
      ButtonScript.ToggleButtons(false);
   }

   /// <summary>
   /// The mode, Enter and Leave listeners are all removed.
   /// </summary>
   void DestroyVanityManager()
   {
      EventManager.GetInstance().RemoveListener(kVanityManager_SwitchMode_Off, this);
      EventManager.GetInstance().RemoveListener(kVanityManager_SwitchMode_VanityCloset, this);
      EventManager.GetInstance().RemoveListener(kVanityManager_SwitchMode_Encyclopedia, this);
      EventManager.GetInstance().RemoveListener(kVanityManager_SwitchMode_GemFeeder, this);
      EventManager.GetInstance().RemoveListener(kVanityManager_Enter, this);
      EventManager.GetInstance().RemoveListener(kVanityManager_Leave, this);
   }
}
