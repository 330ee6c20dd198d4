/*
 * When its LogicCore is destroyed, spawns SpawnObject at the offset position with the same owner,
 * optionally pushing it back.
 */
using UnityEngine;
using LogicSystem;

public class SpawnOnDestroy : MonoBehaviour 
{
	public GameObject SpawnObject;
	public Vector3 SpawnOffset;
	public bool PushbackOnSpawn;
	public float InvincibleWhenSpawnedFor = 1.0f;
	public float PushbackDistance = 10.0f;
	
	public void OnLogicCoreDestroy(LogicCore lc)
	{
		LogicCore createdMob = Utils.SpawnLogicCore(SpawnObject, transform.position + SpawnOffset, InvincibleWhenSpawnedFor, this.name + "_Spawned", transform.localEulerAngles);
		
		if(createdMob != null)
		{
			createdMob.setOwnerInstanceId(lc.getOwnerInstanceId());
		
			if(PushbackOnSpawn)
			{
				// Random direction when there is no attacker, else the direction from attacker to
				// the destroyed core.
				Vector3 dir = Random.onUnitSphere;
				GameObject attacker = lc.getAttacker();
				if(attacker != null)
					dir = Utils.direction(attacker.transform.position, lc.transform.position);
				createdMob.setupIntroHitReactBehavior(dir, PushbackDistance);
			}
		}
	}
	
}
