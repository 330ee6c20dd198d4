using UnityEngine;
using System;

/// <summary>
/// A toy's NFC tag as the game sees it: the id (ToyId) and two 16-byte data pages that hold the
/// toy's record. The base station reads and writes the pages whole; a setter that changes a value
/// marks its page dirty, and DalnoviaWrapper writes the tag back while any page is dirty.
///
/// Page 0: byte 0 record version (0 = blank tag, never written by the game), byte 1 unused,
///         bytes 2-3 attacks owned, 4-7 owner id, 8-11 XP, 12-15 coins.
/// Page 1: bytes 0-5 the vanity items in the three slots (2 bytes each), the rest unused.
/// All values are little-endian.
/// </summary>
public class ToyNfcTag
{
	private const int kNumDataPages = 2;
	private const int kDataPageSize = 16;
	private const int kNumVanitySlots = 3;

	private const int kDataSize = kNumDataPages * kDataPageSize;
	private const int kWriteHeaderSize = 3;		//page index, then the reader's two write parameters.

	private const byte kRecordVersion = 1;
	private const int kVersionOffset = 0;
	private const int kAttacksOwnedOffset = 2;
	private const int kOwnerIdOffset = 4;
	private const int kXPOffset = 8;
	private const int kCoinsOffset = 12;
	private const int kVanitySlotsOffset = kDataPageSize;

	private byte[] mIdBytes = new byte[ToyId.kIdSize];
	private ToyId mId;
	private byte[] mData = new byte[kDataSize];
	private bool[] mPageDirty = new bool[kNumDataPages];

	// Where the next block of read data lands: reads arrive page by page, in order.
	private int mReadOffset;

	public ToyNfcTag()
	{
		mId = new ToyId(mIdBytes);
	}

	/// <summary>
	/// A tag made in software (debug and digital toys): id from the serial, type and category,
	/// and a record that already belongs to this player.
	/// </summary>
	public static ToyNfcTag debugCreateTag(int toyType, ToyId.eToyCategory category, int attacksOwned, int xp, byte serial)
	{
		ToyNfcTag tag = new ToyNfcTag();
		tag.mIdBytes[0] = serial;
		tag.mIdBytes[ToyId.kToyTypeByte] = (byte)toyType;
		tag.mIdBytes[ToyId.kCategoryByte] = (byte)category;

		tag.writeNewRecord(PlayerEntitlement.GetPlayerEntitlement().GetOwnerId());
		tag.AttacksOwned = attacksOwned;
		tag.XP = xp;
		tag.clearDirtyFlagForAllPages();
		return tag;
	}

	public ToyId Id
	{
		get { return mId; }
	}

	public byte[] IdBytes
	{
		get { return mIdBytes; }
	}

	public int ToyType
	{
		get { return mId.ToyType; }
	}

	public int AttacksOwned
	{
		get { return readUShort(kAttacksOwnedOffset); }
		set { writeUShort(kAttacksOwnedOffset, value); }
	}

	public int OwnerId
	{
		get { return readInt(kOwnerIdOffset); }
	}

	public int XP
	{
		get { return readInt(kXPOffset); }
		set { writeInt(kXPOffset, value); }
	}

	public int Coins
	{
		get { return readInt(kCoinsOffset); }
		set { writeInt(kCoinsOffset, value); }
	}

	public int getVanityItemInSlot(int slot)
	{
		return readUShort(vanitySlotOffset(slot));
	}

	public void setVanityItemInSlot(int slot, int saveID)
	{
		writeUShort(vanitySlotOffset(slot), saveID);
	}

	/// <summary>
	/// No tag: id, data, dirty flags and read position all cleared. An all-zero id is what makes
	/// the tag invalid.
	/// </summary>
	public void reset()
	{
		Array.Clear(mIdBytes, 0, mIdBytes.Length);
		Array.Clear(mData, 0, mData.Length);
		clearDirtyFlagForAllPages();
		mReadOffset = 0;
	}

	/// <summary>
	/// Blanks the record (as the tag left the factory) and marks every page dirty, so the next
	/// write erases the toy. The id stays.
	/// </summary>
	public void reinitialize()
	{
		Array.Clear(mData, 0, mData.Length);
		for (int i = 0; i < kNumDataPages; ++i)
		{
			mPageDirty[i] = true;
		}
		mReadOffset = 0;
	}

	public bool isValid()
	{
		for (int i = 0; i < mIdBytes.Length; ++i)
		{
			if (mIdBytes[i] != 0)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// A tag read for the first time since it was blank gets a new record with this player as its
	/// owner. Its pages are then dirty, so the next commit writes the record to the toy.
	/// </summary>
	public void entitleIfNew()
	{
		if (mData[kVersionOffset] == 0)
		{
			writeNewRecord(PlayerEntitlement.GetPlayerEntitlement().GetOwnerId());
		}
	}

	public bool isAnyDataPageDirty()
	{
		for (int i = 0; i < kNumDataPages; ++i)
		{
			if (mPageDirty[i])
			{
				return true;
			}
		}
		return false;
	}

	public void clearDirtyFlagForAllPages()
	{
		for (int i = 0; i < kNumDataPages; ++i)
		{
			mPageDirty[i] = false;
		}
	}

	/// <summary>
	/// Takes one block of read data (length bytes of buffer from offset) and places it after the
	/// data already read, so successive page reads fill the pages in order. Read data is what the
	/// tag holds, so it is not dirty.
	/// </summary>
	public void copyData(int length, int offset, byte[] buffer)
	{
		if (mReadOffset >= kDataSize)
		{
			mReadOffset = 0;
		}
		int count = Math.Min(length, Math.Min(kDataSize - mReadOffset, buffer.Length - offset));
		if (count <= 0)
		{
			return;
		}
		Array.Copy(buffer, offset, mData, mReadOffset, count);
		for (int page = mReadOffset / kDataPageSize; page <= (mReadOffset + count - 1) / kDataPageSize; ++page)
		{
			mPageDirty[page] = false;
		}
		mReadOffset += count;
	}

	/// <summary>
	/// One page as a tag-write command: a 3-byte header (the page index, then startByte and
	/// endByte, which the reader takes as they are) followed by the page's 16 bytes, packed
	/// little-endian into five uints (19 bytes used, the last byte zero).
	/// </summary>
	public void getDataAsUint(int dataPage, int startByte, int endByte, ref uint v0, ref uint v1, ref uint v2, ref uint v3, ref uint v4)
	{
		byte[] command = new byte[20];
		command[0] = (byte)dataPage;
		command[1] = (byte)startByte;
		command[2] = (byte)endByte;
		Array.Copy(mData, dataPage * kDataPageSize, command, kWriteHeaderSize, kDataPageSize);

		v0 = BitConverter.ToUInt32(command, 0);
		v1 = BitConverter.ToUInt32(command, 4);
		v2 = BitConverter.ToUInt32(command, 8);
		v3 = BitConverter.ToUInt32(command, 12);
		v4 = BitConverter.ToUInt32(command, 16);
	}

	/// <summary>
	/// The whole tag, id then data pages, as kept in the save file for digital toys.
	/// </summary>
	public byte[] getAllData()
	{
		byte[] data = new byte[ToyId.kIdSize + kDataSize];
		Array.Copy(mIdBytes, 0, data, 0, ToyId.kIdSize);
		Array.Copy(mData, 0, data, ToyId.kIdSize, kDataSize);
		return data;
	}

	/// <summary>
	/// Restores what getAllData gave. A shorter array (an older save) fills what it covers.
	/// </summary>
	public void setAllData(byte[] data)
	{
		int idCount = Math.Min(ToyId.kIdSize, data.Length);
		Array.Copy(data, 0, mIdBytes, 0, idCount);
		int dataCount = Math.Min(kDataSize, data.Length - idCount);
		if (dataCount > 0)
		{
			Array.Copy(data, idCount, mData, 0, dataCount);
		}
		clearDirtyFlagForAllPages();
		mReadOffset = 0;
	}

	private void writeNewRecord(int ownerId)
	{
		Array.Clear(mData, 0, mData.Length);
		mData[kVersionOffset] = kRecordVersion;
		writeInt(kOwnerIdOffset, ownerId);
		for (int i = 0; i < kNumDataPages; ++i)
		{
			mPageDirty[i] = true;
		}
	}

	private static int vanitySlotOffset(int slot)
	{
		if (slot < 0 || slot >= kNumVanitySlots)
		{
			throw new ArgumentOutOfRangeException("slot");
		}
		return kVanitySlotsOffset + slot * 2;
	}

	private int readInt(int offset)
	{
		return BitConverter.ToInt32(mData, offset);
	}

	private int readUShort(int offset)
	{
		return BitConverter.ToUInt16(mData, offset);
	}

	private void writeInt(int offset, int value)
	{
		writeBytes(offset, BitConverter.GetBytes(value));
	}

	private void writeUShort(int offset, int value)
	{
		writeBytes(offset, BitConverter.GetBytes((ushort)Math.Max(0, Math.Min(value, (int)ushort.MaxValue))));
	}

	// Marks the page dirty only when a byte actually changes.
	private void writeBytes(int offset, byte[] bytes)
	{
		for (int i = 0; i < bytes.Length; ++i)
		{
			if (mData[offset + i] != bytes[i])
			{
				mData[offset + i] = bytes[i];
				mPageDirty[(offset + i) / kDataPageSize] = true;
			}
		}
	}
}
