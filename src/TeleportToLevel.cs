/*
 * Switches level when a player whose toy matches RequiredToy enters the trigger, with the
 * behaviour depending on the network role.
 */
using UnityEngine;

public class TeleportToLevel : MonoBehaviour
{
	public string LevelID;
	public string StartPositionName;
	public ToyManager.eToy RequiredToy = ToyManager.eToy.Any;
	
	Transform mPlayer1T;

	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}

	public void TriggerTeleport()
	{
		// Offline play always switches level. A client does nothing, and a server switches only
		// for the three listed levels.
		if (Network.peerType == NetworkPeerType.Disconnected)
		{
			GameSingletons.GetInstance().SwitchLevel(LevelID, StartPositionName, true);
		}
		else if (Network.peerType == NetworkPeerType.Client)
		{
		}
		else if (Network.peerType == NetworkPeerType.Server)
		{
			if (LevelID == "VanityCloset" || LevelID == "TabletLibrary" || LevelID == "MapScreen")
			{
				GameSingletons.GetInstance().SwitchLevel(LevelID, StartPositionName, true);
			}
		}
	}
	
	void OnTriggerEnter(Collider other)
	{
		Transform otherT = other.transform;

		// Colliders without a PlayerBase are ignored.
		PlayerBase pb = other.gameObject.GetComponent<PlayerBase>();
		if (pb != null)
		{
			bool correctTypes = ToyManager.CorrectTypes(pb, RequiredToy);
			if (correctTypes)
			{
				TriggerTeleport();
			}
		}
	}
	
	void OnTriggerExit(Collider other)
	{
		Transform otherT = other.transform;
		
		PlayerBase pb = other.gameObject.GetComponent<PlayerBase>();
		if (pb != null && mPlayer1T == otherT)
		{
			mPlayer1T = null;
		}
	}
	
	/// <summary>
	/// Hides the object until an activator calls EnabledByActivator.
	/// </summary>
	public virtual void WillBeEnabledByActivator()
	{
		gameObject.SetActive(false);
	}
	
	public virtual void EnabledByActivator()
	{
		gameObject.SetActive(true);
	}
	
	public virtual void DisabledByActivator()
	{
		gameObject.SetActive(false);
	}
}
