/*
 * Turns a trigger volume, or a pair of named events, into enter and exit notifications for a list
 * of Triggerable targets. Physical touches are filtered by layer mask and, for players, by toy
 * type, and are only acted on when offline, on the server, or when NoSyncWithServer is set. Each
 * enter or exit calls every target, relays the target's view id to clients through ClientServer
 * when running as server, and then fires the configured enter or exit event. mTriggerOnlyOnce
 * limits each direction to its first firing.
 */
using UnityEngine;

public class TriggerSwitch : MonoBehaviour, IEventListener
{
	public bool TriggerOnEnter = true;
	public bool TriggerOnExit = false;
	public ToyManager.eToy RequiredToyType = ToyManager.eToy.Any;
	public bool mTriggerOnlyOnce = false;
	public Triggerable[] mTargets;	
	public string mEventOnEnter;
	public string mEventOnExit;
	public string TriggerEnterOnEvent;
	public string TriggerExitOnEvent;
	public LayerMask mTriggerLayerMask;
	public bool NoSyncWithServer = false;
	
	private bool mHasTriggeredEnterOnce;
	private bool mHasTriggeredExitOnce;
	private BoxCollider mBoxCollider;
	public static bool sDebugDrawGizmos = false;		
	
	void Start () 
	{
		foreach(Triggerable triggerable in mTargets)
		{
			Utils.Assert(triggerable != null, gameObject.name + " has NULL targets.  Please fix\n" );
		}

		// If the mask includes the local player layer, the remote player layer is added too, so
		// both local and remote players trip the switch; the & 31 keeps the shift within a 32-bit
		// mask.
		if ((mTriggerLayerMask & (1 << ObjectLayer.kPlayer)) != 0)
		{
			mTriggerLayerMask = (mTriggerLayerMask | (1 << (ObjectLayer.kRemotePlayer & 31)));
		}
		
		EventManager.GetInstance().AddListener(TriggerEnterOnEvent, this);
		EventManager.GetInstance().AddListener(TriggerExitOnEvent, this);
	}
	
	public void OnEvent(string eventString, string userData) 
	{
		// Event-driven triggers pass no player and toy None, so targets get only the generic enter
		// or exit call. With mTriggerOnlyOnce the listener is removed first, and TriggerEnter also
		// sets the once flag, which blocks a later physical enter as well.
		if (eventString == TriggerEnterOnEvent)
		{
			if (mTriggerOnlyOnce)
			{
				EventManager.GetInstance().RemoveListener(TriggerEnterOnEvent, this);
			}
			TriggerEnter(null, ToyManager.eToy.None);
		}
		
		if (eventString == TriggerExitOnEvent)
		{
			if (mTriggerOnlyOnce)
			{
				EventManager.GetInstance().RemoveListener(TriggerExitOnEvent, this);
			}
			TriggerExit(null, ToyManager.eToy.None);
		}
	}
	
	void OnTriggerEnter(Collider other) 
	{
		// Clients skip physical triggers unless NoSyncWithServer is set; the server decides and
		// relays the result to them.
		if (NoSyncWithServer || Network.peerType == NetworkPeerType.Disconnected || Network.peerType == NetworkPeerType.Server)
		{
			if(TriggerOnEnter)
			{
				if ((mTriggerOnlyOnce == false) || (mTriggerOnlyOnce == true && mHasTriggeredEnterOnce == false))
				{
					bool bCheckPassed = false;
					ToyManager.eToy toyType = ToyManager.eToy.None;
					GameObject playerObj = null;
					bool bLayerTriggered = ((1 << other.gameObject.layer) & mTriggerLayerMask) != 0;
					if (bLayerTriggered)
					{
						bCheckPassed = true;
					
						// Colliders on other layers in the mask pass without a toy check and leave
						// playerObj null. For players, any RequiredToyType other than None is
						// checked through ToyManager.CorrectTypes, and the player object and its
						// toy type are passed on to the targets.
						if (RequiredToyType != ToyManager.eToy.None)
						{
							if(other.gameObject.layer == ObjectLayer.kPlayer || other.gameObject.layer == ObjectLayer.kRemotePlayer)
							{
								if (((1 << ObjectLayer.kPlayer) & mTriggerLayerMask) != 0 ||
								    ((1 << ObjectLayer.kRemotePlayer) & mTriggerLayerMask) != 0)
								{
									PlayerBase player = other.gameObject.GetComponent<PlayerBase>();
									toyType = player.ToyType;
									playerObj = other.gameObject;
									bCheckPassed = ToyManager.CorrectTypes(player, RequiredToyType);
								}														
							}
						}					
					}	
							
					if (bCheckPassed == true)
					{
						TriggerEnter(playerObj, toyType);					
					}
				}
			}			
		}
	}

	void TriggerEnter(GameObject playerObj, ToyManager.eToy toyType)
	{
		// Set before notifying targets, so the once check holds however this was reached.
		mHasTriggeredEnterOnce = true;
		
		foreach(Triggerable triggerable in mTargets)
		{
			if (triggerable != null && triggerable.gameObject != null)
			{
				triggerable.OnTriggerSwitchEnter();
			
				if (playerObj != null)
				{
					triggerable.OnTriggerSwitchPlayerEnter(playerObj, toyType);
				}
				
				// On the server each target's view id goes to ClientServer so clients can repeat
				// the enter; a null view, as the gate and transform targets return, means nothing
				// is sent.
				if (Network.peerType == NetworkPeerType.Server)
				{
					NetworkView networkView = triggerable.GetNetworkView();
					if (networkView != null)
					{
						ClientServer sceneClientServer = GameSingletons.GetInstance().GetClientServer();
						if (sceneClientServer != null)
						{
							sceneClientServer.ServerOnTriggerSwitchEnter(networkView.viewID);
						}
					}
				}
				else
				{
					// Off the server the result is ignored, but the call still reaches the base
					// Triggerable assertion for any target that does not override GetNetworkView.
					triggerable.GetNetworkView();
				}
			}
		}
		
		// Fired once per enter after all targets, even when mTargets is empty.
		EventManager.GetInstance().TriggerEvent(mEventOnEnter, null);
	}

	void OnTriggerExit(Collider other) 
	{
		// Mirrors OnTriggerEnter with the exit flag and exit handling.
		if (NoSyncWithServer || Network.peerType == NetworkPeerType.Disconnected || Network.peerType == NetworkPeerType.Server)
		{
			if(TriggerOnExit)
			{
				if ((mTriggerOnlyOnce == false) || (mTriggerOnlyOnce == true && mHasTriggeredExitOnce == false))
				{
					bool bCheckPassed = false;
					ToyManager.eToy toyType = ToyManager.eToy.None;
					GameObject playerObj = null;
					bool bLayerTriggered = ((1 << other.gameObject.layer) & mTriggerLayerMask) != 0;
					if (bLayerTriggered)
					{
						bCheckPassed = true;
					
						if (RequiredToyType != ToyManager.eToy.None)
						{
							if(other.gameObject.layer == ObjectLayer.kPlayer || other.gameObject.layer == ObjectLayer.kRemotePlayer)
							{
								if (((1 << ObjectLayer.kPlayer) & mTriggerLayerMask) != 0 ||
								    ((1 << ObjectLayer.kRemotePlayer) & mTriggerLayerMask) != 0)
								{
									PlayerBase player = other.gameObject.GetComponent<PlayerBase>();
									playerObj = other.gameObject;
									toyType = player.ToyType;
									bCheckPassed = ToyManager.CorrectTypes(player, RequiredToyType);
								}
							}
						}
					}	
							
					if (bCheckPassed == true)
					{
						TriggerExit(playerObj, toyType);					
					}				
				}		
			}
		}
	}

	void TriggerExit(GameObject playerObj, ToyManager.eToy toyType)
	{
		mHasTriggeredExitOnce = true;
		
		foreach(Triggerable triggerable in mTargets)
		{
			if (triggerable != null && triggerable.gameObject != null)
			{
				triggerable.OnTriggerSwitchExit();
			
				if (playerObj != null)
				{
					triggerable.OnTriggerSwitchPlayerExit(playerObj, toyType);
				}
				
				if (Network.peerType == NetworkPeerType.Server)
				{
					NetworkView networkView = triggerable.GetNetworkView();
					if (networkView != null)
					{
						ClientServer sceneClientServer = GameSingletons.GetInstance().GetClientServer();
						if (sceneClientServer != null)
						{
							sceneClientServer.ServerOnTriggerSwitchExit(networkView.viewID);
						}
					}
				}
				else
				{
					triggerable.GetNetworkView();				
				}
			}
		}
		
		EventManager.GetInstance().TriggerEvent(mEventOnExit, null);
	}
	
	void OnDrawGizmos()
	{
		if (sDebugDrawGizmos)
		{	
			// The first call only caches the BoxCollider, so the box is drawn from the next call
			// on, and only while the static debug flag is set.
			if (mBoxCollider == null)
			{
				mBoxCollider = gameObject.GetComponent<BoxCollider>();
			}
			else
			{
				Utils.DrawBoxColliderOBB(mBoxCollider, transform, Utils.makeColor(124, 252, 0));
			}
		}
	}
	
	void OnDrawGizmosSelected()
	{	
		// Draws a sphere of radius 2 on each non-null target and a line back to this switch.
		Gizmos.color = Color.yellow;
		
		if(mTargets != null) 
	    {
	        foreach (Triggerable target in mTargets)
	        {
				if (target != null)
				{
					Gizmos.DrawSphere(target.gameObject.transform.position, 2);
		        	Gizmos.DrawLine(target.gameObject.transform.position, transform.position);	
				}
	        }
	    }
	}
}
