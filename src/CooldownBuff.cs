using UnityEngine;

/// <summary>
/// While active, weapon cooldowns tick this many times faster; PlayerBase sums the refresh and speed
/// buffs and never ticks slower than normal.
/// </summary>
public class CooldownBuff : Buff
{
	public float mCooldownTickSpeed;

	protected override void Copy(Buff b)
	{
		base.Copy(b);
		mCooldownTickSpeed = b.mValue;
	}
}
