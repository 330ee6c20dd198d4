/*
 * Runs the game's modal speech window: it types pages of text into a label one element at a time
 * and then, depending on how it was opened, closes or shows a pet purchase or pet equip prompt.
 * Each Open method first calls TurnOffRoots, activates one dialogue root and picks
 * mCurrentSpeechLabel, then calls InternalOpen, which stores the pages and callbacks and loads the
 * first page through GetNextText. Update reveals the page over time, and the close button either
 * completes the page or advances to the next one. When pages run out, ShowLastDialogue either
 * calls CloseWindow or swaps in a pet panel whose buttons finish the flow. CloseWindow also
 * replays one queued character dialogue at a time.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class SpeechWindow : WindowBase
{
	/// <summary>
	/// Per-element reveal delay in seconds that InternalOpen applies on every open, replacing
	/// mShowLetterSpeed's starting value of 0.05.
	/// </summary>
	public const float kDefaultShowSpeed = 0.04f;
	
	private GameObject mBottomRightRootGO;
    /// <summary>
    /// Delays in seconds that Update puts on mTimer after revealing an ordinary element, a comma,
    /// or a sentence-ending mark that is not part of a run of periods.
    /// </summary>
    private float mShowLetterSpeed = 0.05f;
	private float mShowCommaSpeed = 0.15f;
	private float mShowPeriodSpeed = 0.3f;
	
	/// <summary>
	/// Position in mCurrentText after which CreateString inserts its split tags; it equals
	/// mCurrentText.Count once the page is fully revealed.
	/// </summary>
	private int mLetterIndex = 0;
	/// <summary>
	/// Holds the caller's own array, which InternalOpen rewrites in place with colours replaced.
	/// </summary>
	private string[] mTexts = null;
	/// <summary>
	/// Points one past the page currently on screen, so the page being shown is
	/// mTexts[mCurrentTextIndex - 1].
	/// </summary>
	private int mCurrentTextIndex = 0;
	/// <summary>
	/// Counts down by Time.deltaTime in Update, and one more element is revealed each time it drops
	/// below zero.
	/// </summary>
	private float mTimer = 0.0f;
    /// <summary>
    /// When non-empty, it runs parallel to mTexts, and entry i is triggered when the player moves
    /// past page i.
    /// </summary>
    private string[] mEventsOnTextEnd = null;
	private string mEventOnComplete = null;
	
	private UISprite mButtonSprite = null;

    private GameObject mCharacterDialogueRootGO = null;
    private UILabel mCharacterSpeechLabel = null;
    private UISprite mCharacterPortraitSprite = null;
	private GameObject mCloseButtonGO = null;
	
    private GameObject mItemDialogueRootGO = null;
	private UILabel mItemSpeechLabel = null;
	private GameObject mItem3DProxy = null;
	private GameObject mItem3DBackground = null;

    private GameObject mSimpleDialogueRootGO = null;
    private UILabel mSimpleSpeechLabel = null;

	/// <summary>
	/// The label that GetNextText, Update, the close button and ClearText write to; each Open
	/// method sets it before calling InternalOpen.
	/// </summary>
	private UILabel mCurrentSpeechLabel = null;
	
	/// <summary>
	/// Holds the value SetPanelDepth returned in Show, which Hide passes back to undo the depth
	/// change.
	/// </summary>
	private int mCenterAnchorPanelDepth = 0;

	/// <summary>
	/// These flags are recorded by Hide and reapplied by Show, so a dialogue that was open while
	/// the window was hidden comes back in the same layout.
	/// </summary>
	private bool mCharacterDialogueShown = false;
	private bool mItemDialogueShown = false;
	private bool mSimpleDialogueShown = false;
	private bool mPetPurchaseDialogueShown = false;
	private bool mPetEquipDialogueShown = false;

	/// <summary>
	/// A non-empty mPetID makes ShowLastDialogue take a pet path instead of closing.
	/// mCurrentPetDialogueData selects purchase or equip by reference, and mPetSpawnTransform is
	/// where a newly equipped pet is placed.
	/// </summary>
	private string mPetID = null;
	private BasePetDialogueData mCurrentPetDialogueData = null;
	private Transform mPetSpawnTransform = null;
	
	/// <summary>
	/// The current page split into display elements: single characters, or whole bracketed tags
	/// kept as one element so they appear in a single step.
	/// </summary>
	private List<string> mCurrentText = new List<string>();
	/// <summary>
	/// CloseWindow drains this queue one entry at a time.
	/// </summary>
	private Queue<CharacterSpeechWindowQueue> mSpeechQueue = new Queue<CharacterSpeechWindowQueue>();	// Queue used for character dialogues only
	private PetPurchaseDialogueData mPetPurchaseDialogueData = new PetPurchaseDialogueData();
	private PetEquipDialogueData mPetEquipDialogueData = new PetEquipDialogueData();

	/// <summary>
	/// Holds the arguments of one QueueCharacterDialogue call until CloseWindow passes them to
	/// UIManager.ShowSpeechWindowCharacter.
	/// </summary>
	private class CharacterSpeechWindowQueue
	{
		public string[] text;
	    public UIManager.OnWindowClose closeCallback = null;
		public string[] eventsOnTextEnd;
		public string eventOnComplete;
		public string characterIcon;
	}

	/// <summary>
	/// Common references for both pet dialogues, so mCurrentPetDialogueData can point at either and
	/// ShowLastDialogue can tell which one is active by comparing references.
	/// </summary>
	private class BasePetDialogueData
	{
		public GameObject mRootGO;
		public GameObject mCharacterDialogueRootGO;
		public UILabel mCharacterSpeechLabel;
		public UISprite mCharacterPortraitSprite;
	}

	private class PetPurchaseDialogueData : BasePetDialogueData
	{
		public GameObject mFinalPurchaseDialogueRootGO;
		public UILabel mFinalPurchaseTextLabel;
		public UILabel mFinalPurchasePriceLabel;
		public GameObject mFinalPurchaseCoin3DGO;
		public GameObject mMessageDialogueRootGO;
		public UILabel mMessageLabel;
		public UILabel mPriceTextLabel;
	}

	private class PetEquipDialogueData : BasePetDialogueData
	{
		public GameObject mEquipDialogueRootGO;
		public UILabel mEquipTextLabel;
		public UILabel mEquipYesButtonLabel;
		public UILabel mEquipNoButtonLabel;
	}
	
	
	public override bool DisableGameInput()
	{
		return true ;
	}
	
	// Use this for initialization
	public void Start()
	{
		// Empties any queued character dialogues before the UI references are looked up.
		mSpeechQueue.Clear();
        mBottomRightRootGO = Utils.findChildRecurse(Utils.GetBottomRightAnchorGO(), "SpeechWindow");
        GameObject centerAnchorGO = Utils.GetCenterAnchorGO();
		mRootGO = Utils.findChildRecurse(centerAnchorGO, "SpeechWindow");
		
		// Centres the root on x and y while keeping its depth.
		float z = mRootGO.transform.localPosition.z;
		mRootGO.transform.localPosition = new Vector3(0, 0, z);
		mRootGO.transform.localScale = Vector3.one;
		
		mCharacterDialogueRootGO = Utils.findChildRecurse(mRootGO, "CharacterDialogue");
        mCharacterSpeechLabel = Utils.findChildRecurse(mCharacterDialogueRootGO, "SpeechLabel").GetComponent<UILabel>();
        mCharacterPortraitSprite = Utils.findChildRecurse(mCharacterDialogueRootGO, "Icon").GetComponent<UISprite>();
        mCharacterDialogueRootGO.SetActive(false);
		
		mItemDialogueRootGO = Utils.findChildRecurse(mRootGO, "ItemDialogue");
		mItemSpeechLabel = Utils.findChildRecurse(mItemDialogueRootGO, "SpeechLabel").GetComponent<UILabel>();
		mItem3DProxy = Utils.findChildRecurse(mItemDialogueRootGO, "3DProxy");
		mItem3DBackground = Utils.findChildRecurse(mItemDialogueRootGO, "3DBackground");
		mItemDialogueRootGO.SetActive(false);
		
        mSimpleDialogueRootGO = Utils.findChildRecurse(mRootGO, "SimpleDialogue");
        mSimpleSpeechLabel = Utils.findChildRecurse(mSimpleDialogueRootGO, "SpeechLabel").GetComponent<UILabel>();
        mSimpleDialogueRootGO.SetActive(false);

		// Every button's MouseUpCallback is wired here once, and the handlers read mPetID and the
		// other fields at click time rather than capturing values now.
		ButtonScript buttonScript;
		GameObject childGO = Utils.findChildRecurse(mRootGO, "PetPurchaseDialogue");
		mPetPurchaseDialogueData.mRootGO = childGO;
		mPetPurchaseDialogueData.mCharacterDialogueRootGO = Utils.findChildRecurse(mPetPurchaseDialogueData.mRootGO, "SpeechDialogue");
		mPetPurchaseDialogueData.mCharacterDialogueRootGO.SetActive(false);
		mPetPurchaseDialogueData.mCharacterSpeechLabel = Utils.findChildRecurse(mPetPurchaseDialogueData.mCharacterDialogueRootGO, "SpeechLabel").GetComponent<UILabel>();
		mPetPurchaseDialogueData.mCharacterPortraitSprite = Utils.findChildRecurse(mPetPurchaseDialogueData.mCharacterDialogueRootGO, "Icon").GetComponent<UISprite>();
		mPetPurchaseDialogueData.mFinalPurchaseDialogueRootGO = Utils.findChildRecurse(mPetPurchaseDialogueData.mCharacterDialogueRootGO, "FinalPurchaseDialogue");
		mPetPurchaseDialogueData.mFinalPurchaseTextLabel = Utils.findChildRecurse(mPetPurchaseDialogueData.mFinalPurchaseDialogueRootGO, "TextLabel").GetComponent<UILabel>();
		mPetPurchaseDialogueData.mFinalPurchasePriceLabel = Utils.findChildRecurse(mPetPurchaseDialogueData.mFinalPurchaseDialogueRootGO, "PriceLabel").GetComponent<UILabel>();
		mPetPurchaseDialogueData.mFinalPurchaseCoin3DGO = Utils.findChildRecurse(mPetPurchaseDialogueData.mFinalPurchaseDialogueRootGO, "Coin3D");
		// The buy and cancel buttons sit inside the pet purchase speech subtree. Buy opens the
		// confirmation panel below, and cancel closes the whole flow.
		buttonScript = Utils.findChildRecurse(mPetPurchaseDialogueData.mCharacterDialogueRootGO, "ReleaseButton").GetComponent<ButtonScript>();
		buttonScript.MouseUpCallback = OnPetBuyButtonClickCallback;
		buttonScript = Utils.findChildRecurse(mPetPurchaseDialogueData.mCharacterDialogueRootGO, "CancelButton").GetComponent<ButtonScript>();
		buttonScript.MouseUpCallback = OnPetBuyCancelButtonClickCallback;

		// The confirmation panel is looked up under the pet purchase root rather than under its
		// speech subtree, and it starts hidden until OnPetBuyButtonClickCallback succeeds.
		mPetPurchaseDialogueData.mMessageDialogueRootGO = Utils.findChildRecurse(childGO, "MessageDialogueWindow");
		mPetPurchaseDialogueData.mMessageDialogueRootGO.SetActive(false);
		childGO = Utils.findChildRecurse(mPetPurchaseDialogueData.mMessageDialogueRootGO, "Price");
		mPetPurchaseDialogueData.mPriceTextLabel = Utils.findChildRecurse(childGO, "PriceText").GetComponent<UILabel>();
		mPetPurchaseDialogueData.mMessageLabel = Utils.findChildRecurse(mPetPurchaseDialogueData.mMessageDialogueRootGO, "MessageLabel").GetComponent<UILabel>();
		childGO = Utils.findChildRecurse(mPetPurchaseDialogueData.mMessageDialogueRootGO, "ReleaseButton");
		buttonScript = childGO.GetComponent<ButtonScript>();
		buttonScript.MouseUpCallback = OnMessageDialoguePetBuyButtonClickCallback;
		buttonScript = Utils.findChildRecurse(mPetPurchaseDialogueData.mMessageDialogueRootGO, "CancelButton").GetComponent<ButtonScript>();
		buttonScript.MouseUpCallback = OnMessageDialoguePetCancelButtonClickCallback;

		childGO = Utils.findChildRecurse(mRootGO, "PetEquipDialogue");
		mPetEquipDialogueData.mRootGO = childGO;
		mPetEquipDialogueData.mCharacterDialogueRootGO = Utils.findChildRecurse(mPetEquipDialogueData.mRootGO, "SpeechDialogue");
		mPetEquipDialogueData.mCharacterDialogueRootGO.SetActive(false);
		mPetEquipDialogueData.mCharacterSpeechLabel = Utils.findChildRecurse(mPetEquipDialogueData.mCharacterDialogueRootGO, "SpeechLabel").GetComponent<UILabel>();
		mPetEquipDialogueData.mCharacterPortraitSprite = Utils.findChildRecurse(mPetEquipDialogueData.mCharacterDialogueRootGO, "Icon").GetComponent<UISprite>();
		mPetEquipDialogueData.mEquipDialogueRootGO = Utils.findChildRecurse(mPetEquipDialogueData.mCharacterDialogueRootGO, "EquipDialogue");
		mPetEquipDialogueData.mEquipTextLabel = Utils.findChildRecurse(mPetEquipDialogueData.mEquipDialogueRootGO, "TextLabel").GetComponent<UILabel>();
		childGO = Utils.findChildRecurse(mPetEquipDialogueData.mEquipDialogueRootGO, "YesButton");
		buttonScript = childGO.GetComponent<ButtonScript>();
		buttonScript.MouseUpCallback = OnPetEquipYesButtonClickCallback;
		mPetEquipDialogueData.mEquipYesButtonLabel = Utils.findChildRecurse(childGO, "Label").GetComponent<UILabel>();
		childGO = Utils.findChildRecurse(mPetEquipDialogueData.mEquipDialogueRootGO, "NoButton");
		buttonScript = childGO.GetComponent<ButtonScript>();
		buttonScript.MouseUpCallback = OnPetEquipNoButtonClickCallback;
		mPetEquipDialogueData.mEquipNoButtonLabel = Utils.findChildRecurse(childGO, "Label").GetComponent<UILabel>();

		// The close button lives under the bottom-right anchor, not under mRootGO, so it is shown
		// and hidden with mBottomRightRootGO.
		mCloseButtonGO = Utils.findChildRecurse(mBottomRightRootGO, "CloseButton");
		buttonScript = mCloseButtonGO.GetComponent<ButtonScript>();
		buttonScript.MouseUpCallback = OnCloseButtonClickCallback;
		GameObject buttonBGGO = Utils.findChildRecurse(mCloseButtonGO, "Background");
		mButtonSprite = buttonBGGO.GetComponent<UISprite>();
		mButtonSprite.spriteName = "ui_button_round_arrow_right";

		mBottomRightRootGO.transform.localPosition = Vector3.zero;
		// Hide records and switches off the dialogue roots only if the bottom-right root is active
		// at this point.
		Hide();
	}

	/// <summary>
	/// Called first by every Open method so that only the dialogue kind being opened stays visible.
	/// The inner panels of the pet dialogues are set separately by their Open methods.
	/// </summary>
	private void TurnOffRoots()
	{
		mCharacterDialogueRootGO.SetActive(false);
		mSimpleDialogueRootGO.SetActive(false);
		mItemDialogueRootGO.SetActive(false);
		mPetPurchaseDialogueData.mRootGO.SetActive(false);
		mPetEquipDialogueData.mRootGO.SetActive(false);
	}

	public override void Show()
    {
        base.Show();
		// This guard keeps repeated Show calls from reapplying the saved flags or changing the
		// panel depth a second time, which would make mCenterAnchorPanelDepth hold the raised
		// value.
		if (!mBottomRightRootGO.activeSelf)
		{
            mBottomRightRootGO.SetActive(true);
            // Restores whichever dialogue roots were active when Hide last ran.
            mCharacterDialogueRootGO.SetActive(mCharacterDialogueShown);
            mSimpleDialogueRootGO.SetActive(mSimpleDialogueShown);
            mItemDialogueRootGO.SetActive(mItemDialogueShown);
            mPetPurchaseDialogueData.mRootGO.SetActive(mPetPurchaseDialogueShown);
            mPetEquipDialogueData.mRootGO.SetActive(mPetEquipDialogueShown);

            mCenterAnchorPanelDepth = Utils.SetPanelDepth(Utils.GetCenterAnchorPanel(), 1);
			
			// hide the message window as that always stays on top of other things
			UIManager.GetInstance().GetMessageWindow().Hide();
		}
		
		// Invincibility is set on every Show, even when the window is already visible. Close
		// clears it, but Hide alone does not.
		PlayerBase player = PlayerManager.GetInstance().GetLocalPlayerBase();
		if (player != null)
		{
			player.SetInvincible(true);
		}
    }

    public override void Hide()
    {
        base.Hide();
        // The snapshot must be taken before the roots are deactivated below, otherwise every flag
        // would read false and Show would restore nothing.
        if (mBottomRightRootGO.activeSelf)
        {
            mBottomRightRootGO.SetActive(false);
            mCharacterDialogueShown = mCharacterDialogueRootGO.activeSelf;
            mItemDialogueShown = mItemDialogueRootGO.activeSelf;
            mSimpleDialogueShown = mSimpleDialogueRootGO.activeSelf;
            mPetPurchaseDialogueShown = mPetPurchaseDialogueData.mRootGO.activeSelf;
            mPetEquipDialogueShown = mPetEquipDialogueData.mRootGO.activeSelf;
            mCharacterDialogueRootGO.SetActive(false);
            mSimpleDialogueRootGO.SetActive(false);
            mItemDialogueRootGO.SetActive(false);
            mPetPurchaseDialogueData.mRootGO.SetActive(false);
            mPetEquipDialogueData.mRootGO.SetActive(false);
			
			// Undoes the depth change made in Show, using the value saved there.
			Utils.SetPanelDepth(Utils.GetCenterAnchorPanel(), mCenterAnchorPanelDepth);
			
			// show the message window again since we were forced to hide it earlier
			UIManager.GetInstance().GetMessageWindow().Show();
        }
    }

    /// <summary>
    /// Builds the label text by appending every element of the page and inserting "[-][00]" right
    /// after element letterIndex, so the text before and after that point carries different tags.
    /// For example, elements H, i, ! with letterIndex 1 give "[FF]" + colour + "Hi" + "[-][00]" +
    /// "!" + "[-]". When letterIndex is at or beyond Count, no split is inserted.
    /// </summary>
    private string CreateString(int letterIndex)
    {
		string ret = "[FF]" + GlobalData.defaultTextColor;
        for (int i = 0; i < mCurrentText.Count; i++)
        {
            ret += mCurrentText[i] + string.Empty;
            if(i == letterIndex)
            {
                ret += "[-][00]";
            }

        }
		
		ret += "[-]";
        return ret;
    }

    /// <summary>
    /// Loads mTexts[mCurrentTextIndex] into mCurrentText, advances the page index and shows the
    /// page with only the first element before the split. It returns false without changing
    /// anything once all pages are used, and callers then go to ShowLastDialogue.
    /// </summary>
    private bool GetNextText()
    {
        if (mCurrentTextIndex < mTexts.Length)
        {
            string str = mTexts[mCurrentTextIndex];
            mCurrentTextIndex++;
            mCurrentText.Clear();
            bool found = false;
            string textfound = string.Empty;

            // Characters from '[' through the next ']' collect into one element. For example,
            // "a[b]c" becomes a, [b], c. Characters after an unmatched '[' stay in textfound and
            // never reach mCurrentText, and a lone ']' becomes an element of its own.
            foreach (char c in str)
            {
                if (c == ']')
                {
                    found = false;
                    textfound += c;
                    mCurrentText.Add(textfound);
                    textfound = string.Empty;
                }
                else if (c == '[' || found)
                {
                    found = true;
                    textfound += c;
                }
                else
                {
                    mCurrentText.Add(c.ToString());
                }
            }

            // Reveal restarts at element 0; Update then advances it while mTimer keeps the value
            // it had.
            mLetterIndex = 0;
		    mCurrentSpeechLabel.text = CreateString(mLetterIndex);
		
		    return true;
        }
		
		return false;
    }

    public void ClearText()
    {
        mCurrentSpeechLabel.text = string.Empty;
    }
	
	/// <summary>
	/// Opens the item layout. A non-null go gets the 3D background switched on and is moved under
	/// the 3D proxy after the text is set up.
	/// </summary>
	public void OpenItemDialogue(string[] text, 
	                             UIManager.OnWindowClose closeCallback,
	                             string[] eventsOnTextEnd, 
	                             string eventOnComplete,
	                             GameObject go)
	{
		TurnOffRoots();
		mItemDialogueRootGO.SetActive(true);
		mCurrentSpeechLabel = mItemSpeechLabel;
		InternalOpen(text, closeCallback, eventsOnTextEnd, eventOnComplete);
		
        if (go != null)
        {
            mItem3DBackground.SetActive(true);
            Attach3D(go);
        }
	}
	
	/// <summary>
	/// Only stores the request. Nothing is shown until a later CloseWindow dequeues it, and a
	/// dialogue closed through Close alone does not drain the queue.
	/// </summary>
	public void QueueCharacterDialogue(string[] text, 
	                    UIManager.OnWindowClose closeCallback,
	                    string[] eventsOnTextEnd, 
	                    string eventOnComplete,
						string characterIcon)
	{
		CharacterSpeechWindowQueue data = new CharacterSpeechWindowQueue();
		data.text = text;
		data.closeCallback = closeCallback;
		data.eventsOnTextEnd = eventsOnTextEnd;
		data.eventOnComplete = eventOnComplete;
		data.characterIcon = characterIcon;
		
		mSpeechQueue.Enqueue(data);
	}
	
	public void OpenCharacterDialogue(string[] text, 
	                     			  UIManager.OnWindowClose closeCallback,
	                     			  string[] eventsOnTextEnd, 
	                     			  string eventOnComplete,
	                     			  string characterIcon)
	{
		// A missing icon turns a character dialogue into a simple one with the same text and
		// callbacks.
		if (string.IsNullOrEmpty(characterIcon))
		{
			OpenSimpleDialogue(text, closeCallback, eventsOnTextEnd, eventOnComplete);
			return;
		}
		
		TurnOffRoots();
        mCharacterDialogueRootGO.SetActive(true);
        mCurrentSpeechLabel = mCharacterSpeechLabel;
		InternalOpen(text, closeCallback, eventsOnTextEnd, eventOnComplete);
		// The portrait is set after InternalOpen. If the text array is empty, InternalOpen may
		// already have closed the window before this line runs.
		mCharacterPortraitSprite.spriteName = characterIcon;
	}

    public void OpenSimpleDialogue(string[] text,
                                   UIManager.OnWindowClose closeCallback,
                                   string[] eventsOnTextEnd,
                                   string eventOnComplete)
    {
        TurnOffRoots();
        mSimpleDialogueRootGO.SetActive(true);
        mCurrentSpeechLabel = mSimpleSpeechLabel;
        InternalOpen(text, closeCallback, eventsOnTextEnd, eventOnComplete);
    }

	/// <summary>
	/// Opens the pet purchase layout showing only the speech label. The final purchase panel and
	/// the confirmation panel are hidden so that ShowFinalPurchaseDialogue's activeSelf check
	/// treats the next end of text as the first one.
	/// </summary>
	public void OpenPetPurchaseDialogue(string[] text,
	                                    UIManager.OnWindowClose closeCallback,
	                                    string[] eventsOnTextEnd,
	                                    string eventOnComplete,
	                                    string characterIcon,
	                                    string petID,
	                                    Transform spawnTransform)
	{
		TurnOffRoots();
		mPetID = petID;
		mCurrentPetDialogueData = mPetPurchaseDialogueData;
		mPetSpawnTransform = spawnTransform;
		mPetPurchaseDialogueData.mRootGO.SetActive(true);
		mPetPurchaseDialogueData.mCharacterDialogueRootGO.SetActive(true);
		mPetPurchaseDialogueData.mCharacterSpeechLabel.gameObject.SetActive(true);
		mPetPurchaseDialogueData.mFinalPurchaseDialogueRootGO.SetActive(false);
		mPetPurchaseDialogueData.mMessageDialogueRootGO.SetActive(false);
		mCurrentSpeechLabel = mPetPurchaseDialogueData.mCharacterSpeechLabel;
		InternalOpen(text, closeCallback, eventsOnTextEnd, eventOnComplete);
		mPetPurchaseDialogueData.mCharacterPortraitSprite.spriteName = characterIcon;
	}

	/// <summary>
	/// Same as the purchase flow, but with the equip prompt hidden until the pages run out;
	/// ShowLastDialogue then picks the equip or the remove wording.
	/// </summary>
	public void OpenPetEquipDialogue(string[] text,
	                                 UIManager.OnWindowClose closeCallback,
	                                 string[] eventsOnTextEnd,
	                                 string eventOnComplete,
	                                 string characterIcon,
	                                 string petID,
	                                 Transform spawnTransform)
	{
		TurnOffRoots();
		mPetID = petID;
		mCurrentPetDialogueData = mPetEquipDialogueData;
		mPetSpawnTransform = spawnTransform;
		mPetEquipDialogueData.mRootGO.SetActive(true);
		mPetEquipDialogueData.mCharacterDialogueRootGO.SetActive(true);
		mPetEquipDialogueData.mCharacterSpeechLabel.gameObject.SetActive(true);
		mPetEquipDialogueData.mEquipDialogueRootGO.SetActive(false);
		mCurrentSpeechLabel = mPetEquipDialogueData.mCharacterSpeechLabel;
		InternalOpen(text, closeCallback, eventsOnTextEnd, eventOnComplete);
		mPetEquipDialogueData.mCharacterPortraitSprite.spriteName = characterIcon;
	}

	/// <summary>
	/// Shared setup for every Open method, which must set mCurrentSpeechLabel first because
	/// GetNextText writes to it.
	/// </summary>
	private void InternalOpen(string[] text, 
	                     UIManager.OnWindowClose closeCallback,
	                     string[] eventsOnTextEnd, 
	                     string eventOnComplete)
	{
		mCloseCallback = closeCallback;
		mRootGO.SetActive(true);
		mCloseButtonGO.SetActive(true);
		mEventsOnTextEnd = eventsOnTextEnd;
        mEventOnComplete = eventOnComplete;
		
		mTexts = text;
		mCurrentTextIndex = 0;
        // Because mTexts is the caller's array, the colour replacement here changes the caller's
        // strings as well.
        for (int i = 0; i < mTexts.Length; ++i)
        {
            var str = mTexts[i];
            str = GlobalData.ReplaceColor(str);
            mTexts[i] = str;
        }
        // An empty text array goes straight to the end-of-dialogue step.
        if (!GetNextText())
        {
			ShowLastDialogue();
        }
		
        mShowLetterSpeed = kDefaultShowSpeed;
        // Starting the timer at a full delay makes the second element wait one delay before it
        // appears.
        mTimer = mShowLetterSpeed;
		
		// This state push and grey-out are paired with the pop and restore in Close.
		UIManager.GetInstance().GetHUDWindow().PushCurrentState("SpeechWindow");
		UIManager.GetInstance().GetHUDWindow().GreyOutHUD(true);
		
		// Events are optional, but when they are given, the assertion requires one event per page
		// because the close button indexes them by page.
		if (mEventsOnTextEnd != null && mEventsOnTextEnd.Length > 0)
		{
			Utils.Assert(mEventsOnTextEnd.Length == mTexts.Length, "Text and Events On Text End array not the same size!");
		}
	}

    /// <summary>
    /// Reparents go under the item 3D proxy and places it at the proxy's origin, so it moves with
    /// the item dialogue from then on.
    /// </summary>
    private void Attach3D(GameObject go)
    {
        if (go != null)
        {
            go.transform.parent = mItem3DProxy.transform;
            go.transform.localPosition = Vector3.zero;
        }
    }

    public void Close()
    {
        // Returns early when UIManager does not report this window as open, so a second Close does
        // nothing.
        if (!UIManager.GetInstance().IsWindowAlreadyOpen(this))
        {
            return;
        }

		UIManager.GetInstance().GetHUDWindow().GreyOutHUD(false);
		UIManager.GetInstance().GetHUDWindow().PopCurrentState("SpeechWindow");
        Hide();
        ClearText();
		
        // The close callback runs at most once and then is cleared. Only when there is no callback
        // does this window ask UIManager to close its current window.
        if(mCloseCallback != null)
        {
            mCloseCallback();
            mCloseCallback = null;
        }
        else
            UIManager.GetInstance().CloseWindow();
		
		PlayerBase player = PlayerManager.GetInstance().GetLocalPlayerBase();
		if (player != null)
		{
			player.SetInvincible(false);
		}
    }

	/// <summary>
	/// Reveals at most one element per frame, and only while the page is incomplete.
	/// </summary>
	public void Update()
	{
	    if (mLetterIndex < mCurrentText.Count)
	    {
	        mTimer -= Time.deltaTime;

	        if (mTimer < 0.0f)
	        {
		        if (mCurrentText[mLetterIndex] == ",")
		        {
			        mTimer = mShowCommaSpeed;
		        }
		        else if (mCurrentText[mLetterIndex] == "." || 
					mCurrentText[mLetterIndex] == "!" || 
					mCurrentText[mLetterIndex] == "?")
		        {
			        // A period-like mark pauses for mShowPeriodSpeed only when another element
			        // follows, the next element is not '.', and the previous one is not '.'. In
			        // "Hi. Yo" the '.' pauses. In "..." no dot pauses, so mTimer stays negative
			        // and the next element appears on the next frame. At index 0 the previous
			        // check compares the element with itself.
			        if (((mLetterIndex + 1) < mCurrentText.Count &&
				        mCurrentText[mLetterIndex+1] != "." ) &&
					mCurrentText[Mathf.Max((mLetterIndex-1), 0)] != ".")
			        {
			            mTimer = mShowPeriodSpeed;
			        }
		        }
		        else
		        {
		            mTimer = mShowLetterSpeed;
		        }

		        mLetterIndex++;
		        // Rebuilding the string moves the split one element later.
		        mCurrentSpeechLabel.text = CreateString(mLetterIndex);
			}
        }
	}
	
	/// <summary>
	/// The first press completes the current page and a later press advances; this handler is also
	/// the only page-advance path.
	/// </summary>
	public void OnCloseButtonClickCallback(bool isDown, object userData)
	{
        UIManager.GetInstance().PlayGenericButtonClick();
        // if text is, cut short, complete the text first before proceeding to next one
        if (mLetterIndex < mCurrentText.Count)
        {
	        // This leaves mLetterIndex one below Count, so the next Update that finds mTimer below
	        // zero still steps it to Count before the else branch below can run.
	        mLetterIndex = mCurrentText.Count-1;
	
	        mCurrentSpeechLabel.text = CreateString(mLetterIndex);			
		}
		else
		{
			if (mEventsOnTextEnd != null && mEventsOnTextEnd.Length > 0)
			{
				// Fires the event of the page just finished. For example, after the first page
				// mCurrentTextIndex is 1, so entry 0 is triggered.
				EventManager.GetInstance().TriggerEvent(mEventsOnTextEnd[mCurrentTextIndex-1], null);
			}
			
	        if (!GetNextText())
	        {
	            ShowLastDialogue();
	        }
		}
	}
	
    /// <summary>
    /// Chooses what happens after the last page: without a pet ID the window closes, otherwise a
    /// pet panel replaces the text.
    /// </summary>
    private void ShowLastDialogue()
    {
		if (string.IsNullOrEmpty(mPetID))
		{
			CloseWindow();
		}
		else
		{
			// The close button is hidden so that the pet panel must be answered through its own
			// buttons.
			mCloseButtonGO.SetActive(false);
			if (mCurrentPetDialogueData == mPetPurchaseDialogueData)
			{
				ShowFinalPurchaseDialogue();
			}
			else
			{
				PlayerBase player = PlayerManager.GetInstance().GetLocalPlayerBase();
				Pet pet = player.GetPet();
				// Offers removal when the player's current pet already has this ID, and equipping
				// otherwise.
				if (pet != null && pet.GetPetData().mID == mPetID)
				{
					ShowRemoveDialogue();
				}
				else
				{
					ShowEquipDialogue();
				}
			}
		}
    }

    /// <summary>
    /// Order matters here: Close runs first, including any close callback; then the completion
    /// event fires; then one queued character dialogue, if any, is reopened through UIManager.
    /// </summary>
    private void CloseWindow()
    {
        Close();

        EventManager.GetInstance().TriggerEvent(mEventOnComplete, null);
        if (mSpeechQueue.Count > 0)
		{
			CharacterSpeechWindowQueue data = mSpeechQueue.Dequeue();
            UIManager.GetInstance().ShowSpeechWindowCharacter(data.text,
				data.closeCallback,
				data.eventsOnTextEnd,
				data.eventOnComplete,
				data.characterIcon);
		}
    }

	/// <summary>
	/// Acts as a toggle: the first call swaps the speech label for the price panel, and a call
	/// while that panel is active closes the window instead.
	/// </summary>
	private void ShowFinalPurchaseDialogue()
	{
		if (!mPetPurchaseDialogueData.mFinalPurchaseDialogueRootGO.activeSelf)
		{
			// Emptying mCurrentText leaves Update and the close button with nothing to reveal
			// while the panel is up.
			mCurrentText.Clear();
			mPetPurchaseDialogueData.mCharacterSpeechLabel.gameObject.SetActive(false);
			mPetPurchaseDialogueData.mFinalPurchaseDialogueRootGO.SetActive(true);

			PetData petData = PetData.GetPetData(mPetID);
			string text = GlobalData.defaultTextColor + "Unlock me, {note_color}{pet_name}{end_color}, for" + GlobalData.endTextColor;
			text = text.Replace("{pet_name}", petData.mName);
			mPetPurchaseDialogueData.mFinalPurchaseTextLabel.text = GlobalData.ReplaceColor(text);
			// N0 gives a whole number with group separators, for example 1500 becomes "1,500"
			// under a culture that uses commas.
			mPetPurchaseDialogueData.mFinalPurchasePriceLabel.text = string.Format("{0:N0}", petData.mPrice);
		}
		else
		{
			CloseWindow();
		}
	}

	public void OnPetBuyButtonClickCallback(bool isDown, object userData)
	{
		UIManager.GetInstance().PlayGenericButtonClick();
		// Builds the confirmation text with the pet's name and hands the price to
		// ShowMessageDialogueWindow, which decides whether the player can afford it.
		PetData petData = PetData.GetPetData(mPetID);
		string message = "{default_color}Unlock {note_color}{pet_name}{end_color} for{end_color}";
		message = message.Replace("{pet_name}", petData.mName);
		ShowMessageDialogueWindow(message, petData.mPrice);
	}

	public void OnPetBuyCancelButtonClickCallback(bool isDown, object userData)
	{
		UIManager.GetInstance().PlayGenericButtonClick();
		CloseWindow();
	}

	/// <summary>
	/// The affordability check uses petData.mPrice while the label shows the price argument;
	/// OnPetBuyButtonClickCallback passes the same value for both.
	/// </summary>
	private void ShowMessageDialogueWindow(string message, int price)
	{
		PetData petData = PetData.GetPetData(mPetID);
		int numCoins = PlayerManager.GetInstance().GetLocalPlayerBase().GetNumCoins();
		if (numCoins >= petData.mPrice)
		{
			mPetPurchaseDialogueData.mMessageDialogueRootGO.SetActive(true);
			mPetPurchaseDialogueData.mMessageLabel.text = GlobalData.ReplaceColor(message);
			mPetPurchaseDialogueData.mPriceTextLabel.text = string.Format("{0:N0}", price);
		}
		else
		{
			// Hides this window so the store or gold window can take over.
			// OnMessageDialogueNotEnoughGoldClickCallback shows it again and puts the coin model
			// back.
			Hide();
			if (DalnoviaControllerAPI.runningWithRealHardware() && !GameSingletons.GetInstance().GetIAPStore().IsInitialized())
			{
				UIManager.GetInstance().ShowMessageDialogueWindow("Could not connect to store", "[FF0000]Please check internet connection\nOr try again later[-]", true, OnMessageDialogueNotEnoughGoldClickCallback);
				mPetPurchaseDialogueData.mFinalPurchaseCoin3DGO.SetActive(false);
			}
			else
			{
				string text = "Sorry, you don't have enough gold to unlock {note_color}{pet_name}{end_color}.";
				text = text.Replace("{pet_name}", petData.mName);
				text = GlobalData.ReplaceColor(text);
				UIManager.GetInstance().ShowGoldPurchaseWindow(false, text, OnMessageDialogueNotEnoughGoldClickCallback);
				mPetPurchaseDialogueData.mFinalPurchaseCoin3DGO.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Returns from the store or gold window by reshowing this window, closing UIManager's current
	/// window and restoring the coin model hidden above.
	/// </summary>
	private void OnMessageDialogueNotEnoughGoldClickCallback()
	{
		Show();
		UIManager.GetInstance().CloseWindow();
		mPetPurchaseDialogueData.mFinalPurchaseCoin3DGO.SetActive(true);
	}

	public void OnMessageDialoguePetBuyButtonClickCallback(bool isDown, object userData)
	{
		UIManager.GetInstance().PlayGenericButtonClick();
		mPetPurchaseDialogueData.mMessageDialogueRootGO.SetActive(false);

		PetData petData = PetData.GetPetData(mPetID);
		PlayerBase player = PlayerManager.GetInstance().GetLocalPlayerBase();
		int numCoins = player.GetNumCoins();
		// Coins are checked again because the balance may have changed since the confirmation
		// panel opened. If the check fails, nothing is bought, but the window still closes below.
		if (numCoins >= petData.mPrice)
		{
			player.RemoveCoins(petData.mPrice);
			PlayerEntitlement.GetPlayerEntitlement().EntitlePet(petData.mSaveID);
			SoundBank.playSound2d(Vector3.zero, 212, 0.9f, false);
			// A newly bought pet is equipped only when the player has no pet; it is then placed at
			// the spawn transform given when the dialogue opened.
			if (player.GetPet() == null)
			{
				player.EquipPet(petData.mSaveID);
				player.GetPet().transform.position = mPetSpawnTransform.position;
				player.GetPet().transform.eulerAngles = mPetSpawnTransform.eulerAngles;
			}
		}

		CloseWindow();
	}

	public void OnMessageDialoguePetCancelButtonClickCallback(bool isDown, object userData)
	{
		UIManager.GetInstance().PlayGenericButtonClick();
		// Only the confirmation panel closes, so the final purchase panel with its buy and cancel
		// buttons stays up.
		mPetPurchaseDialogueData.mMessageDialogueRootGO.SetActive(false);
	}

	/// <summary>
	/// ShowEquipDialogue and ShowRemoveDialogue share one panel and its labels and differ only in
	/// the prompt text; a second call while the panel is active closes the window.
	/// </summary>
	private void ShowEquipDialogue()
	{
		if (!mPetEquipDialogueData.mEquipDialogueRootGO.activeSelf)
		{
			mCurrentText.Clear();
			mPetEquipDialogueData.mCharacterSpeechLabel.gameObject.SetActive(false);
			mPetEquipDialogueData.mEquipDialogueRootGO.SetActive(true);

			PetData petData = PetData.GetPetData(mPetID);
			string text = GlobalData.defaultTextColor + "Would you like me, {note_color}{pet_name}{end_color},\n to join you in your quest?" + GlobalData.endTextColor;
			text = text.Replace("{pet_name}", petData.mName);
			mPetEquipDialogueData.mEquipTextLabel.text = GlobalData.ReplaceColor(text);
			mPetEquipDialogueData.mEquipYesButtonLabel.text = "Yes";
			mPetEquipDialogueData.mEquipNoButtonLabel.text = "No";
		}
		else
		{
			CloseWindow();
		}
	}

	private void ShowRemoveDialogue()
	{
		if (!mPetEquipDialogueData.mEquipDialogueRootGO.activeSelf)
		{
			mCurrentText.Clear();
			mPetEquipDialogueData.mCharacterSpeechLabel.gameObject.SetActive(false);
			mPetEquipDialogueData.mEquipDialogueRootGO.SetActive(true);

			PetData petData = PetData.GetPetData(mPetID);
			string text = GlobalData.defaultTextColor + "Would you like me, {note_color}{pet_name}{end_color},\n to leave you for now?" + GlobalData.endTextColor;
			text = text.Replace("{pet_name}", petData.mName);
			mPetEquipDialogueData.mEquipTextLabel.text = GlobalData.ReplaceColor(text);
			mPetEquipDialogueData.mEquipYesButtonLabel.text = "Yes";
			mPetEquipDialogueData.mEquipNoButtonLabel.text = "No";
		}
		else
		{
			CloseWindow();
		}
	}

	public void OnPetEquipYesButtonClickCallback(bool isDown, object userData)
	{
		UIManager.GetInstance().PlayGenericButtonClick();
		PlayerBase player = PlayerManager.GetInstance().GetLocalPlayerBase();
		Pet pet = player.GetPet();
		// The same test as in ShowLastDialogue decides the branch, so Yes on the remove prompt
		// calls EquipPet with 0, while Yes on the equip prompt equips this pet by save ID and
		// places it at the spawn transform.
		if (pet != null && pet.GetPetData().mID == mPetID)
		{
			player.EquipPet(0);
			SoundBank.playSound2d(Vector3.zero, 211, 0.9f, false);
		}
		else
		{
			PetData petData = PetData.GetPetData(mPetID);
			player.EquipPet(petData.mSaveID);
			player.GetPet().transform.position = mPetSpawnTransform.position;
			player.GetPet().transform.eulerAngles = mPetSpawnTransform.eulerAngles;
			SoundBank.playSound2d(Vector3.zero, 207, 0.9f, false);
		}

		CloseWindow();
	}

	public void OnPetEquipNoButtonClickCallback(bool isDown, object userData)
	{
		UIManager.GetInstance().PlayGenericButtonClick();
		// Declining changes no pet state and just ends the flow through CloseWindow, so the
		// completion event and the queue still run.
		CloseWindow();
	}
}
