using UnityEngine;
using System;

/// <summary>
/// The id a toy's NFC tag reports to the base station: 10 bytes, the tag's 8-byte serial
/// (least significant byte first), then the toy type, then the toy category. The type is part of
/// the id, so a toy is known as soon as it is detected, before its data pages are read.
/// </summary>
public class ToyId
{
	public enum eToyCategory
	{
		kNone = 0,
		kPhysicalToy = 1,
		kDigitalToy = 2
	}

	/// <summary>
	/// The id as three uints, the way the select command and the save file carry it. A value
	/// type compared field by field, so two reads of the same toy key the same Dictionary entry.
	/// </summary>
	public struct UUIDUint : IEquatable<UUIDUint>
	{
		public uint v1;
		public uint v2;
		public uint v3;

		public bool Equals(UUIDUint other)
		{
			return v1 == other.v1 && v2 == other.v2 && v3 == other.v3;
		}

		public override bool Equals(object obj)
		{
			return (obj is UUIDUint) && Equals((UUIDUint)obj);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				int hash = (int)v1;
				hash = (hash * 397) ^ (int)v2;
				hash = (hash * 397) ^ (int)v3;
				return hash;
			}
		}
	}

	public const int kIdSize = 10;
	public const int kToyTypeByte = 8;
	public const int kCategoryByte = 9;

	// The bytes are shared with the tag that owns this id, so a copy into the tag's IdBytes is
	// seen here at once.
	private byte[] mBytes;

	public ToyId(byte[] bytes)
	{
		mBytes = bytes;
	}

	public int ToyType
	{
		get { return mBytes[kToyTypeByte]; }
	}

	/// <summary>
	/// A copy with its own bytes, which later changes to this id (or its tag) do not reach.
	/// </summary>
	public ToyId clone()
	{
		byte[] bytes = new byte[mBytes.Length];
		Array.Copy(mBytes, bytes, mBytes.Length);
		return new ToyId(bytes);
	}

	public static bool compare(ToyId a, ToyId b)
	{
		if (ReferenceEquals(a, b))
		{
			return true;
		}
		if (a == null || b == null || a.mBytes.Length != b.mBytes.Length)
		{
			return false;
		}
		for (int i = 0; i < a.mBytes.Length; ++i)
		{
			if (a.mBytes[i] != b.mBytes[i])
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Packs the id little-endian into three uints: bytes 0-3, 4-7 and 8-9 (the top two bytes of
	/// the third are zero).
	/// </summary>
	public void getUUIDAsUint(ref uint v1, ref uint v2, ref uint v3)
	{
		v1 = packBytes(0);
		v2 = packBytes(4);
		v3 = packBytes(8);
	}

	public UUIDUint getUUIDAsUint()
	{
		UUIDUint uuid = new UUIDUint();
		getUUIDAsUint(ref uuid.v1, ref uuid.v2, ref uuid.v3);
		return uuid;
	}

	private uint packBytes(int start)
	{
		uint value = 0;
		for (int i = 0; i < 4; ++i)
		{
			int index = start + i;
			if (index < mBytes.Length)
			{
				value |= (uint)mBytes[index] << (8 * i);
			}
		}
		return value;
	}
}
