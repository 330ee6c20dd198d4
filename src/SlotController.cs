using UnityEngine;

/// <summary>
/// The attack slots around a player (or a mirage of one): each enemy that closes in for an attack
/// reserves a slot, so only NumSlots enemies crowd the target at a time. A slot whose holder has
/// been destroyed counts as free again.
/// </summary>
public class SlotController : MonoBehaviour
{
	public const int kDefaultNumSlots = 4;

	public int NumSlots = kDefaultNumSlots;

	private Transform[] mSlotHolders;

	void Awake()
	{
		EnsureSlots();
	}

	public bool hasFreeSlot()
	{
		EnsureSlots();
		for (int i = 0; i < mSlotHolders.Length; i++)
		{
			if (mSlotHolders[i] == null)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Gives the slot index now held by requestingT, or -1 when every slot is taken. A requester
	/// that already holds a slot gets the same index back.
	/// </summary>
	public int reserveFreeSlot(Transform requestingT)
	{
		EnsureSlots();
		if (requestingT == null)
		{
			return -1;
		}

		for (int i = 0; i < mSlotHolders.Length; i++)
		{
			if (mSlotHolders[i] == requestingT)
			{
				return i;
			}
		}

		for (int i = 0; i < mSlotHolders.Length; i++)
		{
			if (mSlotHolders[i] == null)
			{
				mSlotHolders[i] = requestingT;
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// Frees the slot only when requestingT is the one holding it; other indices are ignored.
	/// </summary>
	public void releaseSlot(Transform requestingT, int slotIx)
	{
		EnsureSlots();
		if (slotIx >= 0 && slotIx < mSlotHolders.Length && mSlotHolders[slotIx] == requestingT)
		{
			mSlotHolders[slotIx] = null;
		}
	}

	private void EnsureSlots()
	{
		if (mSlotHolders == null || mSlotHolders.Length != Mathf.Max(0, NumSlots))
		{
			mSlotHolders = new Transform[Mathf.Max(0, NumSlots)];
		}
	}
}
