/*
 * Makes the local player invincible for the active time. StartUsing spawns the effect above the
 * user and turns invincibility on. FinishedUsing, called by the base Update when the timer runs
 * out, turns it off.
 */
using UnityEngine;

public class InvinciblePotionConsumable : Consumable
{
	public InvinciblePotionConsumable()
	{
	}
	
	public override void StartUsing()
	{
		base.StartUsing();
		
		GameObject prefab = Resources.Load("Items/Consumables/invincible_potion_fx") as GameObject;
		Vector3 offset = new Vector3(0.0f, 3.0f, 0.0f);
		mFXGO = Utils.spawnOneShotPrefabWithParent(prefab,mParentT,offset,Vector3.zero, 0.0f); 
		
		PlayerBase pb = PlayerManager.GetInstance().GetLocalPlayerBase();
		pb.SetInvincible(true);
	}
	public override void FinishedUsing()
	{
		base.FinishedUsing();
		
		PlayerBase pb = PlayerManager.GetInstance().GetLocalPlayerBase();
		pb.SetInvincible(false);
	}	
}
