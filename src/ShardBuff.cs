using UnityEngine;

/// <summary>
/// While active, each gem shard picked up is collected this many times (rounded up).
/// </summary>
public class ShardBuff : Buff
{
	public float mShardMultiplier;

	protected override void Copy(Buff b)
	{
		base.Copy(b);
		mShardMultiplier = b.mValue;
	}
}
