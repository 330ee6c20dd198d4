/*
 * Runs one clickable pedestal that holds a vanity model. Setup places a given model under
 * VanityPlacementParent with the configured offset, rotation and scale, or destroys the current
 * model when given null. A click comes through the ButtonScript callback hooked up in Start. It
 * plays the button sound, selects the pedestal when a local player exists and VanityID is set, and
 * then reports to ClickedDelegate. Each frame Update switches the collider and glow effects with
 * the clickable flag, and eases the holder toward the selected or unselected size, spinning it
 * only when selected.
 */
using UnityEngine;

//
// VanityPedestal
//
// Controls the interaction of the vanity pedestals
//

public class VanityPedestal : MonoBehaviour
{
	[HideInInspector]
	public float mSelectedScale = 1.1f;

	[HideInInspector]
	public float mUnSelectedScale = 0.9f;

	private GameObject mVanityGO;

   private GameObject mEquippedFXPrefab;
   private GameObject mSelectedFXPrefab;
   private GameObject mEquippedFX;
   private GameObject mSelectedFX;

	public Transform VanityPlacementParent;
   public string VanityID;
   public Vector3 VanityPosOffset;
   public Vector3 VanityRotation;
   public float VanityScale;

	[HideInInspector]
	public Vector3 mOriginalScale;

   [HideInInspector]
   public OnClickedDelegate ClickedDelegate;

	private bool mSelected;
	private bool mPrevSelected;

   private bool mClickable = true;

   private bool mEquipFXOn;

   private BoxCollider mCollisionBox;

   public VanityPedestal()
   {

   }

	//
	// MonoBehaviour methods
	//

	// The original scale is taken when the pedestal is made: the stats window starts on its stats tab, and until the
	// vanity tab is first shown (which starts its pedestals) the window already scales the pages it hides toward zero.
	public void Awake()
	{
		mOriginalScale = transform.localScale;
	}

	public void Start()
	{
		ButtonScript buttonScript = gameObject.GetComponent<ButtonScript>();
		buttonScript.MouseUpCallback = OnClickCallback;

      mCollisionBox = gameObject.GetComponent<BoxCollider>();

      mSelectedFXPrefab = Resources.Load("Prefabs/Effects/select_glow") as GameObject;
      mEquippedFXPrefab = Resources.Load("Prefabs/Effects/equip_glow") as GameObject;
	}

   private void OnClickCallback(bool isDown, object userData)
   {
      if (!mClickable)
      {
         return;
      }

      UIManager.GetInstance().PlayGenericButtonClick();
      
      PlayerBase player = PlayerManager.GetInstance().GetLocalPlayerBase();
      if (player != null && VanityID != null)
      {
         selectPedistal(true);
      }

      if (ClickedDelegate != null)
      {
         ClickedDelegate(this);
      }
   }

   public void EnableEquippedFX(bool value)
   {
      mEquipFXOn = value;
   }

   public void Clickable(bool value)
   {
      if (mClickable == value)
      {
         return;
      }
      // Flips only when the value differs, so afterwards mClickable equals value.
      mClickable = !mClickable;
   }


	public void Setup (GameObject vanityGO)
	{
		if (vanityGO != null)
		{
			if (mVanityGO != null)
			{
				// Replacing a model first runs the null branch, which also clears VanityID. Any
				// VanityID has to be set after this call.
				Setup(null);
			}

			mVanityGO = vanityGO;

			mVanityGO.SetActive(false);
			Utils.SetLayerRecurse(mVanityGO, gameObject.layer);
			mVanityGO.SetActive(true);

			// Offset, rotation and uniform scale are applied after parenting, so they are relative
			// to VanityPlacementParent.
			mVanityGO.transform.parent = VanityPlacementParent.transform;
         mVanityGO.transform.localPosition = VanityPosOffset;
			mVanityGO.transform.localRotation = Quaternion.identity;
         mVanityGO.transform.localEulerAngles = VanityRotation;
         mVanityGO.transform.localScale = new Vector3(VanityScale, VanityScale, VanityScale);

         if (mSelectedFX != null)
         {
            mSelectedFX.SetActive(false);
         }
		}
		else
		{
			if (mVanityGO != null)
			{
				Destroy(mVanityGO);
			}
         VanityID = null;
			mVanityGO = null;

		}
	}
   public void selectPedistal(bool val)
   {
      mSelected = val;
	  if (mSelectedFX != null)
	  {
		  mSelectedFX.SetActive(val);
	  }
   }

	private void Update()
	{
		// Unscaled time keeps the easing running while the time scale is zero. The 0.1 s cap keeps
		// the 20 * dt step factor at 2 or below.
		float dt = Mathf.Min(Time.unscaledDeltaTime, 0.1f);
		
		// The equipped effect is destroyed on any frame its flag is off.
		if(!mEquipFXOn && mEquippedFX != null)
		{
         Destroy(mEquippedFX);
      }

      PlayerBase player = PlayerManager.GetInstance().GetLocalPlayerBase();
		if (player != null)
		{
         // When not clickable, the box collider is disabled along with both glow effects.
         if (mClickable)
         {
            mCollisionBox.enabled = true;
	         if (mSelectedFX != null)
	         {
		         mSelectedFX.SetActive(true);
	         }
	         if (mEquippedFX != null)
	         {
		         mEquippedFX.SetActive(true);
	         }
         }
         else
         {
            mCollisionBox.enabled = false;
			if (mSelectedFX != null)
			{
				mSelectedFX.SetActive(false);
			}
			if (mEquippedFX != null)
			{
				mEquippedFX.SetActive(false);
			}
         }

         // VanityPlacementParent must carry a SpinAndBob component, because sb is used without a
         // null check.
         SpinAndBob sb = VanityPlacementParent.gameObject.GetComponent<SpinAndBob>();
			if (mSelected)
			{
            sb.SpinSpeed = 50;
            // Each frame closes a 20 * dt share of the gap to the selected scale. At 60 fps that
            // is about a third, so from 0.9 the first frame reaches about 0.967.
            VanityPlacementParent.localScale += ((Vector3.one * mSelectedScale) - VanityPlacementParent.localScale) * 20.0f * dt;

            if (mVanityGO != null)
            {
               Vector3 pos = VanityPosOffset;
               mVanityGO.transform.localPosition = pos;
            }
			}
			else
			{
            sb.SpinSpeed = 0.0f;
            // Turns the holder about y by (1 - current y angle) * 10 * dt degrees. At 31° and 60
            // fps that is about 5° back.
            VanityPlacementParent.transform.Rotate(new Vector3(0, 1.0f, 0), (1.0f - VanityPlacementParent.transform.localEulerAngles.y) * 10.0f * dt);
            VanityPlacementParent.localScale += ((Vector3.one * mUnSelectedScale) - VanityPlacementParent.localScale) * 20.0f * dt;

				 if (mVanityGO != null)
				 {
             mVanityGO.transform.localPosition = VanityPosOffset;
				 }
					// Unselected pedestals hide the select glow, even if the clickable branch
					// above switched it on this frame.
					if (mSelectedFX != null)
					{
						mSelectedFX.SetActive(false);
					}
			}
		}
	}

   /// <summary>
   /// Receives the pedestal that was clicked, after its own selection handling has run.
   /// </summary>
   [HideInInspector]
   public delegate void OnClickedDelegate(VanityPedestal pedestal);
}
