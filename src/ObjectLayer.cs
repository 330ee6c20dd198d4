/*
 * Caches Unity layer indices, looking each one up by name once during static initialization. Other
 * code can then compare GameObject.layer against these ints instead of calling
 * LayerMask.NameToLayer each time. NameToLayer returns -1 for a name that is not defined in the
 * project's layer settings.
 */
using UnityEngine;

public class ObjectLayer
{
	/// <summary>
	/// Set directly to 0 because Unity's built-in Default layer is always index 0.
	/// </summary>
	public static int kDefault 					= 0;
	public static int kPlayer					= LayerMask.NameToLayer("Player");
	public static int kGround 					= LayerMask.NameToLayer("Ground");
	public static int kPickup					= LayerMask.NameToLayer("Pickup");
	public static int kEnemy 					= LayerMask.NameToLayer("Enemy");
	public static int kPlayerProjectile			= LayerMask.NameToLayer("PlayerProjectile");
	public static int kEnemyProjectile			= LayerMask.NameToLayer("EnemyProjectile");
	public static int kNPC						= LayerMask.NameToLayer("NPC");
	public static int kNPCProjectile			= LayerMask.NameToLayer("NPCProjectile");
	public static int kSmashableObject			= LayerMask.NameToLayer("SmashableObject");
	public static int kTriggerSwitch			= LayerMask.NameToLayer("TriggerSwitch");
	public static int kCameraBox				= LayerMask.NameToLayer("CameraBox");
	public static int kWall						= LayerMask.NameToLayer("Wall");
	public static int kPickableEnemyProjectile	= LayerMask.NameToLayer("PickableEnemyProjectile");
	public static int kRemotePlayer 			= LayerMask.NameToLayer("RemotePlayer");
	public static int kLockedGate 				= LayerMask.NameToLayer("LockedGate");
	public static int kSelectable				= LayerMask.NameToLayer("Selectable");
	public static int kTargetableByEnemy		= LayerMask.NameToLayer("TargetableByEnemy");
	public static int kGodProjectile			= LayerMask.NameToLayer("GodProjectile");
	
	/// <summary>
	/// Initialised the same way as the gameplay layers above, but kept separately for the
	/// user-interface layer.
	/// </summary>
	public static int kNGUI 					= LayerMask.NameToLayer("NGUI");
	
	/// <summary>
	/// Counts both the local player's layer and the remote player's layer as player layers.
	/// </summary>
	public static bool IsPlayerLayer( int layer )
	{
		if ( layer == kPlayer || layer == kRemotePlayer )
		{
			return true;
		}
		return false;
	}

};
