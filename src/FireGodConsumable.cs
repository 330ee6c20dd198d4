/*
 * Attaches the fire god effect three units above the user while it is active. When the effect
 * ends, it turns the local player's invincibility off.
 */
using UnityEngine;

public class FireGodConsumable : Consumable
{
	public FireGodConsumable()
	{
	}
	
	public override void StartUsing()
	{
		base.StartUsing();
		
		GameObject prefab = Resources.Load("Items/Consumables/fire_god_fx") as GameObject;
		Vector3 offset = new Vector3(0.0f, 3.0f, 0.0f);
		mFXGO = Utils.spawnOneShotPrefabWithParent(prefab,mParentT,offset,Vector3.zero, 0.0f); 
	}
	
	public override void FinishedUsing()
	{
		base.FinishedUsing();
		
		PlayerBase pb = PlayerManager.GetInstance().GetLocalPlayerBase();
		pb.SetInvincible(false);
	}	
}
