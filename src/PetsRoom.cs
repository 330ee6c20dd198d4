/*
 * Listens from Start for the room's enter and exit events and keeps a flag that other code can
 * read through GetPlayerInPetsRoom. EnterGemFeeder checks the local player: with a pet it opens
 * the pets room window for that pet's ID, and without one it shows the GemFeederTexts lines in a
 * speech window.
 */
using UnityEngine;

// PetsRoom script - Tracks whether the player is in the pets room and opens the gem feeder.
public class PetsRoom : MonoBehaviour
{
   // Events
   public const string kPlayerEnterPetsRoomEvent = "show_pet_dialogues";
   public const string kPlayerExitPetsRoomEvent = "hide_pet_dialogues";

	   // Banners
	public string[] GemFeederTexts;

   // Singleton
   private static PetsRoom sSingleton;

   // Data
   private bool mSetPlayerInPetsRoom =  false;

   /// <summary>
   /// Returns null until an Awake has run, and only the first instance to wake becomes the
   /// singleton.
   /// </summary>
   public static PetsRoom GetInstance()
   {
      return sSingleton;
   }

   void Awake()
   {
      // Singleton
      if (sSingleton == null)
      {
         sSingleton = this;
      }
   }

   // Use this for initialization
   public void Start()
   {
      EventManager.GetInstance().AddListener(kPlayerEnterPetsRoomEvent, OnEvent);
      EventManager.GetInstance().AddListener(kPlayerExitPetsRoomEvent, OnEvent);
   }

   public bool GetPlayerInPetsRoom()
   {
      return mSetPlayerInPetsRoom;
   }

   public void OnEvent(string eventString, string userData)
   {
      // Any other event string leaves the flag as it was.
      if (eventString == kPlayerEnterPetsRoomEvent)
      {
         mSetPlayerInPetsRoom = true;
      }
      else if (eventString == kPlayerExitPetsRoomEvent)
      {
         mSetPlayerInPetsRoom = false;
      }
   }

   public void ModeStart()
   {

   }

   public void EnterGemFeeder()
   {
      PlayerBase player = PlayerManager.GetInstance().GetLocalPlayerBase();
      // A missing player and a player without a pet both take the speech window path.
      if (player != null && player.GetPet() != null)
      {
         Pet pet = player.GetPet();
         UIManager.GetInstance().ShowPetsRoomWindow(UIManager.GetInstance().CloseWindow, pet.GetPetData().mID);
      }
      else
      {
         UIManager.GetInstance().ShowSpeechWindowCharacter(GemFeederTexts, UIManager.GetInstance().CloseWindow, null, null, "portrait_gem_feeder");
      }
   }
}
