/*
 * Shows a speech icon over an NPC pet while a player is within a trigger radius. Tapping this
 * object while the icon shows opens a purchase window if the pet isn't owned, or an equip window
 * if it is. Named events from the event manager turn the icon on or off through OnEvent, and that
 * flag gates all per-frame work in Update. The purchase window's close callback checks ownership
 * again and tells the room controller when the pet has been bought. Listeners are added in Start
 * and removed in OnDestroy.
 */
using System;
using UnityEngine;

public class NPCPet : MonoBehaviour, IEventListener
{
	public PetInPetRoom Controller;

	public NPCPet.NPCTextData UnownedTextData;

	public NPCPet.NPCTextData OwnedTextData;

	public float TriggerRadius;

	public string EnableSpeechIconEvent;

	public string DisableSpeechIconEvent;

	public UISprite SpeechIconSprite;

	public string PetID;

	/// <summary>
	/// Starts as the unowned text and is chosen again on each click from the ownership state at
	/// that moment.
	/// </summary>
	private NPCPet.NPCTextData mCurrentNPCTextData;

	/// <summary>
	/// While false, Update does nothing, so the icon keeps its last state until the enable event
	/// arrives.
	/// </summary>
	private bool mSpeechIconCanBeEnable;

	/// <summary>
	/// Latches a click so that a held touch opens only one window. Update clears it once input
	/// stops touching, but only while a player is in range.
	/// </summary>
	private bool mClicked;

	private bool mShowing;

	public NPCPet()
	{
	}

	private void Start()
	{
		this.SpeechIconSprite.enabled = false;
		this.mCurrentNPCTextData = this.UnownedTextData;
		this.mSpeechIconCanBeEnable = true;
		// When an enable event name is set, the icon stays suppressed until that event fires.
		// Otherwise proximity alone drives it from the first frame.
		if (!string.IsNullOrEmpty(this.EnableSpeechIconEvent))
		{
			this.mSpeechIconCanBeEnable = false;
		}
		this.RegisterEvent();
	}

	private void OnDestroy()
	{
		this.UnregisterEvent();
	}

	private void RegisterEvent()
	{
		EventManager instance = EventManager.GetInstance();
		instance.AddListener(this.EnableSpeechIconEvent, this);
		instance.AddListener(this.DisableSpeechIconEvent, this);
	}

	private void UnregisterEvent()
	{
		EventManager instance = EventManager.GetInstance();
		instance.RemoveListener(this.EnableSpeechIconEvent, this);
		instance.RemoveListener(this.DisableSpeechIconEvent, this);
	}

	private void Update()
	{
		if (this.mSpeechIconCanBeEnable)
		{
			// The radius is passed squared, so a TriggerRadius of 3 is passed as 9.
			Transform closestPlayerToPoint = PlayerManager.GetInstance().getClosestPlayerToPoint(base.transform.position, this.TriggerRadius * this.TriggerRadius);
			if (closestPlayerToPoint != null)
			{
				this.mShowing = true;
				this.EnableSpeechIcon(this.mShowing);
				Transform transform = Camera.main.transform;
				Transform transform2 = this.SpeechIconSprite.transform;
				// Billboards the icon along the camera's forward and up axes so it stays parallel
				// to the screen.
				transform2.LookAt(transform2.position + transform.rotation * Vector3.forward, transform.rotation * Vector3.up);
				if (this.SpeechIconSprite.enabled && this.pickSelectable())
				{
					this.OnMouseClick();
				}
				if (!GameManager.GetInstance().GetGameInput().IsTouching())
				{
					this.mClicked = false;
				}
			}
			else
			{
				this.mShowing = false;
				this.EnableSpeechIcon(this.mShowing);
			}
		}
	}

	private void EnableSpeechIcon(bool toggle)
	{
		if (this.SpeechIconSprite.enabled != toggle)
		{
			this.SpeechIconSprite.enabled = toggle;
		}
	}

	/// <summary>
	/// Returns true only on the frame a touch begins, and only if a ray from that screen point
	/// first hits this same object. The ray reaches 1000 units and tests only the Selectable layer.
	/// </summary>
	public bool pickSelectable()
	{
		RaycastHit hit;
		GameInput gameInput = GameManager.GetInstance().GetGameInput();
		if (gameInput != null)
		{
			if (GameManager.GetInstance().GetGameInput().GetTouchEvent() == GameInput.eTouchEvent.kBeginTouch)
			{
				Vector2 touchPos = GameManager.GetInstance().GetGameInput().GetTouchPos();
				Ray ray = default(Ray);
				ray = Camera.main.ScreenPointToRay(touchPos);
				// Turns the layer index into a one-bit mask. For example, layer 8 gives 256.
				int num = 1 << LayerMask.NameToLayer("Selectable");
				if (Physics.Raycast(ray, out hit, 1000f, num) && hit.collider.gameObject == base.gameObject)
				{
					return true;
				}
			}
		}
		return false;
	}

	private void OnMouseClick()
	{
		if (!this.mClicked)
		{
			this.mClicked = true;
			PetData petData = PetData.GetPetData(this.PetID);
			bool flag = PlayerEntitlement.GetPlayerEntitlement().IsPetOwned(petData.mSaveID);
			this.mCurrentNPCTextData = flag ? this.OwnedTextData : this.UnownedTextData;
			if (!flag)
			{
				// Closing runs OnPetPurchaseClose, so a purchase made inside the window marks the
				// pet owned on the controller.
				UIManager.GetInstance().ShowSpeechWindowPetPurchase(this.UnownedTextData.Texts, new UIManager.OnWindowClose(this.OnPetPurchaseClose), this.mCurrentNPCTextData.EventsOnTextEnd, this.mCurrentNPCTextData.EventOnTextCompletion, this.mCurrentNPCTextData.PortraitSpriteName, this.PetID, base.transform.parent.transform);
			}
			else
			{
				UIManager.GetInstance().ShowSpeechWindowPetEquip(this.OwnedTextData.Texts, new UIManager.OnWindowClose(UIManager.GetInstance().CloseWindow), this.mCurrentNPCTextData.EventsOnTextEnd, this.mCurrentNPCTextData.EventOnTextCompletion, this.mCurrentNPCTextData.PortraitSpriteName, this.PetID, base.transform.parent.transform);
			}
		}
	}

	public void OnPetPurchaseClose()
	{
		UIManager.GetInstance().CloseWindow();
		PetData petData = PetData.GetPetData(this.PetID);
		bool flag = PlayerEntitlement.GetPlayerEntitlement().IsPetOwned(petData.mSaveID);
		if (flag)
		{
			this.Controller.SetOwned(true);
		}
	}

	public void OnEvent(string eventString, string userData)
	{
		if (eventString == this.EnableSpeechIconEvent)
		{
			this.mSpeechIconCanBeEnable = true;
		}
		else if (eventString == this.DisableSpeechIconEvent)
		{
			// Hides the icon at once, because Update stops updating it while this flag is false.
			this.mSpeechIconCanBeEnable = false;
			this.mShowing = false;
			this.EnableSpeechIcon(this.mShowing);
		}
	}

	[Serializable]
	public class NPCTextData
	{
		public string EventToEnable;

		public string[] Texts;

		public string[] EventsOnTextEnd;

		public string EventOnTextCompletion;

		public string PortraitSpriteName;

		public NPCTextData()
		{
		}
	}
}
