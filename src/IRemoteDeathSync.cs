/*
 * Applies a death sent remotely, with hit direction, attacker position and weapon type.
 */
using UnityEngine;

public interface IRemoteDeathSync
{
	void RemoteDie(Vector3 dir, Vector3 attackerPos, Weapon.eType weaponType);
}
