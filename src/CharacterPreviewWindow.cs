/*
 * Shows a modal preview of a toy character: a 3D statue, the character's name, a prompt, and up to
 * four special attacks, plus buttons to close or play a gameplay movie. Start finds the child
 * widgets by name, wires the two buttons and hides the window, so it must run before Open. Open
 * then pushes a HUD state, hides the HUD, pauses the game and fills in the content.
 * OnCloseCallback undoes those steps, and the preview button only plays a movie chosen by the
 * current toy.
 */
using UnityEngine;

public class CharacterPreviewWindow : WindowBase 
{
	private ToyManager.eToy			mToy;
	private GameObject				mToyRootGO			= null;
	private UILabel					mToyNameLabel		= null;
	private UILabel					mToyPreviewLabel	= null;
	/// <summary>
	/// Four attack slots, filled once in Start from children named "Attack0" through "Attack3".
	/// </summary>
	private AttackData[]			mAttackDatas		= new AttackData[4];

	public CharacterPreviewWindow()
	{
	}

	/// <summary>
	/// Returns true unconditionally for this window.
	/// </summary>
	public override bool DisableGameInput()
	{
		return true;
	}
	public void Start()
	{
		ButtonScript buttonScript;
		GameObject attackRootGO, attackGO;

		GameObject centerGO = Utils.GetCenterAnchorGO();
		mRootGO = Utils.findChildRecurse(centerGO, "CharacterPreviewWindow");
		mRootGO.transform.localPosition			= Vector3.zero;
		mToyRootGO								= Utils.findChildRecurse(mRootGO, "ToyRoot");
		mToyNameLabel							= Utils.findChildRecurse(mRootGO, "ToyNameLabel").GetComponent<UILabel>();
		mToyPreviewLabel						= Utils.findChildRecurse(mRootGO, "ToyPreviewLabel").GetComponent<UILabel>();

		buttonScript							= Utils.findChildRecurse(mRootGO, "CloseButton").GetComponent<ButtonScript>();
		buttonScript.MouseUpCallback			= new ButtonScript.OnClickCallback(OnCloseCallback);

		buttonScript							= Utils.findChildRecurse(mRootGO, "PreviewButton").GetComponent<ButtonScript>();
		buttonScript.MouseUpCallback			= new ButtonScript.OnClickCallback(OnPreviewClickCallback);

		attackRootGO = Utils.findChildRecurse(mRootGO, "Attacks");
		// Each pass builds one slot from the child "Attack" plus the index, for example "Attack2"
		// when i is 2.
		for(int i = 0; i < 4; i++)
		{
			attackGO							= Utils.findChildRecurse(attackRootGO, "Attack" + i.ToString());
			AttackData	attackData				= new AttackData();
			attackData.attackSprite				= Utils.findChildRecurse(attackGO, "AttackIcon").GetComponent<UISprite>();
			attackData.attackNameLabel			= Utils.findChildRecurse(attackGO, "AttackNameLabel").GetComponent<UILabel>();
			mAttackDatas[i]						= attackData;
		}

		// The window stays hidden until Open activates mRootGO.
		Hide();
	}
	public void Open(ToyManager.eToy toy, UIManager.OnWindowClose closeCallback)
	{
		mToy								= toy;
		mCloseCallback						= closeCallback;
		// The state is pushed under the key "CharacterPreviewWindow", and OnCloseCallback pops the
		// same key, so each open is matched by one close.
		UIManager.GetInstance().GetHUDWindow().PushCurrentState("CharacterPreviewWindow");
		UIManager.GetInstance().GetHUDWindow().EnableHUD(false);

		// Removes the statue from any earlier open so statues do not stack under the root.
		Utils.DeleteAllChildren(mToyRootGO);
		mRootGO.SetActive(true);
		// Paused here and unpaused as the last step of OnCloseCallback.
		GameManager.GetInstance().PauseGame(true);
		GameObject statueGO						= null;
		switch (toy)
		{
		case ToyManager.eToy.Mahiravana:
			statueGO = Resources.Load<GameObject>("Characters/mahiravana/mahiraravana_statue");
			break;
		case ToyManager.eToy.Hanuman:
			statueGO = Resources.Load<GameObject>("Characters/hanuman/hanuman_statue");
			break;
		case ToyManager.eToy.Sugriva:
			statueGO = Resources.Load<GameObject>("Characters/sugriva/sugriva_statue");
			break;
		case ToyManager.eToy.Sita:
			statueGO = Resources.Load<GameObject>("Characters/sita/sita_statue");
			break;
		case ToyManager.eToy.Jatayu:
			statueGO = Resources.Load<GameObject>("Characters/jatayu/jatayu_statue");
			break;
		}

		statueGO								= (GameObject)GameObject.Instantiate(statueGO);
		// Puts the statue and all its children on the layer named "NGUI", the same layer name the
		// window's widgets use.
		Utils.SetLayerRecurse(statueGO, LayerMask.NameToLayer("NGUI"));
		statueGO.transform.parent				= mToyRootGO.transform;
		statueGO.transform.localPosition		= Vector3.zero;
		// Tilts the statue 12 degrees about X and turns it 180 degrees about Y.
		statueGO.transform.localEulerAngles		= new Vector3(12.0f, -180.0f, 0.0f);
		statueGO.transform.localScale			= Vector3.one;

		mToyRootGO.transform.localEulerAngles	= Vector3.zero;
		CharacterData characterData				= CharacterData.GetCharacterData(toy);
		mToyNameLabel.text						= characterData.mName;

		mToyPreviewLabel.text					= "Would you like to preview " + characterData.mName + "?";

		// Attack infos fill slots in order. Slots past the info count keep whatever text and
		// sprite they held before.
		for(int i = 0; i < characterData.mSpecialAttackInfos.Count; i++)
		{
			AttackInfo		attackInfo				= characterData.mSpecialAttackInfos[i];
			AttackData		attackData				= mAttackDatas[i];
			attackData.attackNameLabel.text			= attackInfo.mName;
			attackData.attackSprite.spriteName		= attackInfo.mIcon;
		}
	}
	/// <summary>
	/// isDown and userData are not used. Autosave is switched back on before the window is torn
	/// down.
	/// </summary>
	private void OnCloseCallback(bool isDown, object userData)
	{
		ToyManager.GetInstance().SetAutoSaveMode(ToyManager.eAutoSaveMode.kAutoSave);
		UIManager.GetInstance().PlayGenericButtonClick();
		UIManager.GetInstance().GetHUDWindow().PopCurrentState("CharacterPreviewWindow");
		Hide();
		// A supplied callback runs once and is then cleared. Without one, the UIManager closes the
		// window itself.
		if(mCloseCallback != null)
		{
			mCloseCallback();
			mCloseCallback = null;
		}
		else
		{
			UIManager.GetInstance().CloseWindow();
		}
		GameManager.GetInstance().PauseGame(false);
	}
	private void OnPreviewClickCallback(bool isDown, object userData)
	{
		// Toys not listed here fall through to the default movie.
		switch (mToy)
		{
		case ToyManager.eToy.Mahiravana:
			Handheld.PlayFullScreenMovie("mahiravana_gameplay.mp4", Color.black, FullScreenMovieControlMode.Hidden);
			break;
		case ToyManager.eToy.Hanuman:
			Handheld.PlayFullScreenMovie("hanuman_gameplay.mp4", Color.black, FullScreenMovieControlMode.Hidden);
			break;
		case ToyManager.eToy.Sugriva:
			Handheld.PlayFullScreenMovie("sugriva_gameplay.mp4", Color.black, FullScreenMovieControlMode.Hidden);
			break;
		case ToyManager.eToy.Sita:
			Handheld.PlayFullScreenMovie("sita_gameplay.mp4", Color.black, FullScreenMovieControlMode.Hidden);
			break;
		case ToyManager.eToy.Jatayu:
			Handheld.PlayFullScreenMovie("Jatayu_Introduction.mp4", Color.black, FullScreenMovieControlMode.Hidden);
			break;
			default:
			Handheld.PlayFullScreenMovie("gardetor_legends_toys_to_life.mp4", Color.black, FullScreenMovieControlMode.Hidden);
				break;
		}
	}
	/// <summary>
	/// Holds one slot's icon sprite and name label, so Open can set them without searching the
	/// hierarchy again.
	/// </summary>
	class AttackData
	{
		public UISprite				attackSprite;
		public UILabel				attackNameLabel;
	}
}
