/*
 * Drives an NPC that shows a speech icon while a player is within TriggerRadius and opens a speech
 * window when the icon is tapped. Each NPCTextData set is either the starting one (empty
 * EventToEnable) or waits for its event, which OnEvent uses to make it current. Two more events
 * gate whether the icon may appear at all. NPCID selects pet-room behaviour in Start, OnMouseClick
 * and OnEvent. Listeners for the icon events are added in Start and removed in OnDestroy.
 */
using System;
using UnityEngine;
using LogicSystem;

public class NPC : MonoBehaviour, IEventListener {

	[Serializable]
	public class NPCTextData
	{
		public string EventToEnable; 
		public string[] Texts;
		public string[] EventsOnTextEnd;
		public string EventOnTextCompletion;
		public string PortraitSpriteName;
	}

	public NPCTextData[] TextDatas;
	public float TriggerRadius;

	public UISprite SpeechIconSprite; 

	public string EnableSpeechIconEvent; 
	public string DisableSpeechIconEvent; 

	public Vector3 PlayerTalkPosition;

	public bool CycleTexts;
	public string NPCID;

	/// <summary>
	/// This starts as the set with an empty EventToEnable and is replaced by OnEvent or, with
	/// CycleTexts, on each click.
	/// </summary>
	private NPCTextData mCurrentNPCTextData; 
	private bool mSpeechIconCanBeEnable = false; 
	/// <summary>
	/// This latch makes one touch open one window; it is cleared once input reports no touch while
	/// a player is in range.
	/// </summary>
	private bool mClicked = false; 
	private bool mShowing = false; 
	private int mCycleTextIndex = 0;

	// Use this for initialization
	private void Start ()
	{
		SpeechIconSprite.enabled = false;

		for (int ix = 0; ix < TextDatas.Length; ++ix)
		{
			NPCTextData td = TextDatas [ix]; 
			if ( string.IsNullOrEmpty (td.EventToEnable) )
			{
				// At most one set may have an empty EventToEnable.
				Utils.Assert(mCurrentNPCTextData == null, "Current NPCTextData already set.  Make sure only one has EventToEnable empty"); 
				mCurrentNPCTextData = td; 
			}
			else 
			{
				EventManager.GetInstance ().AddListener (td.EventToEnable, this); 
			}
		}

		mSpeechIconCanBeEnable  = true; 

		// A named enable event keeps the icon off until that event arrives.
		if ( ! string.IsNullOrEmpty (EnableSpeechIconEvent) )
		{
			mSpeechIconCanBeEnable  = false; 
		}

		// Any NPCID other than gem_feeder deactivates the NPC outside the pets room; a gem_feeder
		// outside it stays active with the icon state set above.
		if (! string.IsNullOrEmpty (NPCID))
		{
			if (NPCID == "gem_feeder")
			{
				if (PetsRoom.GetInstance () != null && PetsRoom.GetInstance ().GetPlayerInPetsRoom ()) {
					this.mSpeechIconCanBeEnable = true;
					this.SpeechIconSprite.spriteName = "icon_dialog_pet";
				}
			}
			else if (PetsRoom.GetInstance () != null && PetsRoom.GetInstance ().GetPlayerInPetsRoom ()) {
				this.mSpeechIconCanBeEnable = true;
				this.SpeechIconSprite.spriteName = "icon_dialog_pet";
			} else { //if not a gem feeder
				base.gameObject.SetActive (false);
			}
		}
		
		RegisterEvent ();
	}

	private void OnDestroy()
	{
		UnregisterEvent ();
	}

	private void RegisterEvent()
	{
		EventManager.GetInstance ().AddListener (EnableSpeechIconEvent, this); 
		EventManager.GetInstance ().AddListener (DisableSpeechIconEvent, this); 	
	}

	private void UnregisterEvent()
	{
		EventManager.GetInstance ().RemoveListener (EnableSpeechIconEvent, this); 
		EventManager.GetInstance ().RemoveListener (DisableSpeechIconEvent, this); 
	}


	private void Update ()
	{
		if (mSpeechIconCanBeEnable  )
		{
			// The radius is passed squared, so a TriggerRadius of 3 gives 9.
			Transform t = PlayerManager.GetInstance ().getClosestPlayerToPoint (this.transform.position, TriggerRadius * TriggerRadius);

			if (t != null)
			{
				mShowing = true; 
				EnableSpeechIcon( mShowing ); 

				Transform camT = Camera.main.transform; 

				Transform speechT = this.SpeechIconSprite.transform; 

				// Turns the icon to face the same way as the camera.
				speechT.LookAt (speechT.position + (camT.rotation * Vector3.forward), camT.rotation * Vector3.up);

				if (this.SpeechIconSprite.enabled && this.pickSelectable())
				{
					this.OnMouseClick();
				}

				// This is reached only while a player is in range, so leaving range with the touch
				// held keeps the latch set.
				if (!GameManager.GetInstance().GetGameInput().IsTouching())
				{
					mClicked = false;
				}
			}
			else
			{
				mShowing = false; 
				EnableSpeechIcon (mShowing); 
			}
		}
	}

	private void EnableSpeechIcon(bool toggle)
	{
		if ( this.SpeechIconSprite.enabled != toggle )
		{
			this.SpeechIconSprite.enabled = toggle;
		}
	}

	public bool pickSelectable()
	{
		GameInput input = GameManager.GetInstance ().GetGameInput ();
		// Only a touch that begins this frame counts; the ray is cast 1000 units on the Selectable
		// layer and must hit this object's own collider.
		if (input != null && GameManager.GetInstance ().GetGameInput ().GetTouchEvent () == GameInput.eTouchEvent.kBeginTouch ) {
			Vector2 touchPos = GameManager.GetInstance ().GetGameInput ().GetTouchPos ();
			Ray camRay = new Ray ();
			camRay = Camera.main.ScreenPointToRay (touchPos);
			int layer = 1 << LayerMask.NameToLayer ("Selectable");
			RaycastHit rayHit;
			if (Physics.Raycast (camRay, out rayHit, 1000.0f, layer)) {
				if (rayHit.collider.gameObject == this.gameObject ) {
						return true;
				}
			}
		}
		return false;
	}

	private void OnMouseClick()
	{
		if (mClicked == true)
			return;
		mClicked = true;

		if ( this.CycleTexts )
		{
			// With three sets, successive clicks show sets 0, 1, 2, 0 and so on.
			mCurrentNPCTextData = TextDatas [mCycleTextIndex];

			mCycleTextIndex++; 
			if ( mCycleTextIndex >= TextDatas.Length )
			{
				mCycleTextIndex = 0; 
			}
		}

		// An NPCID naming a pet opens the pet-equip window only if the pet is owned. gem_feeder
		// opens the pets room window when the local player has a pet, and a plain speech window
		// otherwise. Any other NPCID opens nothing.
		if (!string.IsNullOrEmpty (NPCID)) {
			PetData pd = PetData.GetPetData (NPCID);
			if (pd != null) {
				bool owned = PlayerEntitlement.GetPlayerEntitlement ().IsPetOwned (pd.mSaveID);
				if (owned) {
					UIManager.GetInstance ().ShowSpeechWindowPetEquip (mCurrentNPCTextData.Texts,
					                                                   new UIManager.OnWindowClose (UIManager.GetInstance ().CloseWindow),
					                                                   mCurrentNPCTextData.EventsOnTextEnd,
					                                                   mCurrentNPCTextData.EventOnTextCompletion,
					                                                   mCurrentNPCTextData.PortraitSpriteName, 
                                                                       this.NPCID, 
                                                                       this.transform);
				}
			} else if (NPCID == "gem_feeder") {
				PlayerBase p = PlayerManager.GetInstance ().GetLocalPlayerBase ();
				if (p != null && p.GetPet () != null) {
					Pet pet = p.GetPet ();
					UIManager.GetInstance ().ShowPetsRoomWindow (new UIManager.OnWindowClose (UIManager.GetInstance ().CloseWindow), pet.GetPetData ().mID);
				} else {
					UIManager.GetInstance ().ShowSpeechWindowCharacter (mCurrentNPCTextData.Texts,
					                                                    new UIManager.OnWindowClose (UIManager.GetInstance ().CloseWindow),
					                                                    mCurrentNPCTextData.EventsOnTextEnd,
					                                                    mCurrentNPCTextData.EventOnTextCompletion,
					                                                    mCurrentNPCTextData.PortraitSpriteName);
				}
			}
		} else {
			//Normal
			UIManager.GetInstance ().ShowSpeechWindowCharacter (mCurrentNPCTextData.Texts, 
			                                                    new UIManager.OnWindowClose (UIManager.GetInstance ().CloseWindow),
			                                                    mCurrentNPCTextData.EventsOnTextEnd, 
			                                                    mCurrentNPCTextData.EventOnTextCompletion,
			                                                    mCurrentNPCTextData.PortraitSpriteName);
		}
	}

	public void OnEvent (string eventString, string userData)
	{
		if ( eventString == EnableSpeechIconEvent )
		{
			mSpeechIconCanBeEnable = true;
			if (!string.IsNullOrEmpty( NPCID ) && 
			    NPCID != "gem_feeder" && 
			    PetsRoom.GetInstance () != null && 
			    PetsRoom.GetInstance().GetPlayerInPetsRoom ()) {
				base.gameObject.SetActive (true);
			}
		}

		if ( eventString == DisableSpeechIconEvent )
		{
			mSpeechIconCanBeEnable = false; 
			mShowing = false;
			EnableSpeechIcon (mShowing);
			if (!string.IsNullOrEmpty( NPCID ) && 
			    NPCID != "gem_feeder" && 
			    PetsRoom.GetInstance () != null && 
			    !PetsRoom.GetInstance().GetPlayerInPetsRoom ()) {
				base.gameObject.SetActive (false);
			}
		}


		// The first set waiting on this event becomes current and its listener is removed, so each
		// set switches in only once.
		for (int ix = 0; ix < TextDatas.Length; ++ix)
		{
			NPCTextData td = TextDatas [ix]; 
			if ( td.EventToEnable == eventString )
			{
				mCurrentNPCTextData = td; 
				EventManager.GetInstance ().RemoveListener (td.EventToEnable, this); 
				break; 
			}
		}
	}

	/// <summary>
	/// Fills talkPos and returns true only while the icon isn't showing; otherwise talkPos is left
	/// as given.
	/// </summary>
	public bool GetPlayerTalkPosition(ref Vector3 talkPos)
	{
		if (!mShowing) {
			talkPos = CalcTalkPosition();
			return true;
		}
		else
			return false;
	}

	private Vector3 CalcTalkPosition()
	{
		// PlayerTalkPosition is offset from localPosition, rotated by the world rotation and added
		// to the world position. Example: with a localPosition of (0,0,0), a PlayerTalkPosition of
		// (0,0,2), no rotation and a world position of (5,0,5), the result is (5,0,7).
		Vector3 offset = PlayerTalkPosition - this.transform.localPosition;
		
		offset = this.transform.rotation * offset;
		Vector3 pos = this.transform.position + offset;

		return pos;
	}

	private void OnDrawGizmos() 
	{
		float sphereSize = 1.0f;	
		Gizmos.color = Color.green;
		// Draws the talk position in the editor as a green sphere of radius 1.
		Gizmos.DrawSphere(CalcTalkPosition(), sphereSize);

	}

}
