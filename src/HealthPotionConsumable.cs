/*
 * Restores the local player to full health as soon as it is used, and attaches the potion effect
 * three units above the user.
 */
using UnityEngine;

public class HealthPotionConsumable : Consumable
{
	public HealthPotionConsumable()
	{
	}
	
	public override void StartUsing()
	{
		base.StartUsing();
		
		GameObject prefab = Resources.Load("Items/Consumables/health_potion_fx") as GameObject;
		Vector3 offset = new Vector3(0.0f, 3.0f, 0.0f);
		mFXGO = Utils.spawnOneShotPrefabWithParent(prefab,mParentT,offset,Vector3.zero, 0.0f); 
			
		PlayerBase pb = PlayerManager.GetInstance().GetLocalPlayerBase();
		pb.RestoreFullHealth();
	}
}
