/*
 * Doubles the local player's damage while the potion is active. StartUsing attaches the effect
 * three units above the user and sets the multiplier to 2, and FinishedUsing resets it to 1.
 */
using UnityEngine;

public class BerserkPotionConsumable : Consumable
{
	public BerserkPotionConsumable()
	{
	}
	
	public override void StartUsing()
	{
		base.StartUsing();
	
		GameObject prefab = Resources.Load("Items/Consumables/berserk_potion_fx") as GameObject;
		Vector3 offset = new Vector3(0.0f, 3.0f, 0.0f);
		mFXGO = Utils.spawnOneShotPrefabWithParent(prefab,mParentT,offset,Vector3.zero, 0.0f);
	
		PlayerBase pb = PlayerManager.GetInstance().GetLocalPlayerBase();
		pb.SetDamageMultiplier(2.0f);
	}
	
	public override void FinishedUsing()
	{
		base.FinishedUsing();
		
		PlayerBase pb = PlayerManager.GetInstance().GetLocalPlayerBase();
		pb.SetDamageMultiplier(1.0f);
	}
	
}
