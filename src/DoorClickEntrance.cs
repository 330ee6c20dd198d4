using UnityEngine;

public class DoorClickEntrance : MonoBehaviour
{
    // Where the player should walk to
    public GameObject WalkToLocation = null;

	private bool mClicked;
	
	/// <summary>
	/// Leaves talkPos unchanged and returns false when no walk-to location is set.
	/// </summary>
	public bool GetPlayerMovePosition(ref Vector3 talkPos)
	{
		if (WalkToLocation != null)
		{
			talkPos = WalkToLocation.transform.position;
			return true;
		}
		
		return false;
	}
	
	// called each time the user clicks on the door
	void OnMouseClick() 
	{ 
		if (!mClicked)
		{
			mClicked = true;
		}         
	}	
}
