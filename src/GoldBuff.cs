using UnityEngine;

/// <summary>
/// While active, every enemy the player kills drops this many extra gold coins.
/// </summary>
public class GoldBuff : Buff
{
	public int mGoldDropAmount;

	protected override void Copy(Buff b)
	{
		base.Copy(b);
		mGoldDropAmount = (int)b.mValue;
	}
}
