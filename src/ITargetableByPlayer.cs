using UnityEngine;

/// <summary>
/// Lets player targeting check whether an object is dead or targetable.
/// </summary>
public interface ITargetableByPlayer
{
	bool IsDead();
	bool IsTargetable();
}
