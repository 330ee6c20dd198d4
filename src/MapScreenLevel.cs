/*
 * Turns a map-screen object into a level button. Initialize hooks up the click callback and caches
 * the collider and the "Background" child sprite. SetLocked hides the whole object, SetAccessible
 * greys it and disables its collider, and a click tells the map window which LevelID was chosen
 * and shows its info card.
 */
using UnityEngine;

public class MapScreenLevel : MonoBehaviour
{

	public string LevelID; 
	private GameObject mRootGO; 
	private Collider mCollider;
	private UISprite mBackground;

	// Use this for initialization
	void Start ()
	{
		Initialize (); 
	}

	/// <summary>
	/// This is public so it can run before Start, which calls it again.
	/// </summary>
	public void Initialize ()
	{
		mRootGO = this.gameObject; 
		
		ButtonScript bs = mRootGO.GetComponent<ButtonScript> ();
		bs.MouseUpCallback = new ButtonScript.OnClickCallback (OnClickCallback);

		mCollider = mRootGO.GetComponent<Collider> (); 
		mBackground = Utils.findChildRecurse (mRootGO, "Background").GetComponent<UISprite> (); 

	}

	public void SetLocked (bool toggle)
	{
		mRootGO.SetActive (!toggle); 
	}
	
	public void SetAccessible ( bool toggle)
	{
		if ( toggle )
		{
			mBackground.color = Color.white; 	
			mCollider.enabled = true; 
		}
		else 
		{
			mBackground.color = Color.grey;
			mCollider.enabled = false; 
		}
			
	}
	
	private void OnClickCallback (bool isDown, object userData)
	{
		UIManager.GetInstance ().PlayGenericButtonClick ();
		MapScreenWindow mapWindow = UIManager.GetInstance ().GetMapScreenWindow (); 
		mapWindow.SetLevelChosen (this.LevelID);
		mapWindow.ShowLevelInfoCard ();
	}
}
