/*
 * Collects typed RPC parameters in four lists and packs them into bytes. For bool, int, float and
 * string, in that order, it writes an int count and then the values; each string is written as its
 * UTF-8 byte length followed by the bytes. AddParamsFromStream parses that layout back, replacing
 * the current contents. Each Get*Param reads its own list from a separate cursor, so values must
 * be read in the order they were added, per type. BitConverter uses the machine's byte order, so
 * both ends must share it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using UnityEngine;

public class RPCTaskParamPacket
{
	List<bool>		mBoolParams		= new List<bool>();
	List<int>		mIntParams		= new List<int>();
	List<float>		mFloatParams	= new List<float>();
	List<string>	mStringParams	= new List<string>();
	
	/// <summary>
	/// Each cursor is independent and only Clear resets it; reading past a list's end makes the
	/// list indexer throw.
	/// </summary>
	int				mBoolReadIndex;
	int				mIntReadIndex;
	int				mFloatReadIndex;
	int				mStringReadIndex;
	
	public RPCTaskParamPacket()
	{
		
	}
	
	public void AddBoolParam( bool b )
	{
		mBoolParams.Add( b );
	}
	
	public void AddIntParam( int p )
	{
		mIntParams.Add( p );
	}
	
	public void AddFloatParam( float p )
	{
		mFloatParams.Add( p );
	}
	
	public void AddStringParam( string s )
	{
		mStringParams.Add( s );
	}
	
	
	public bool GetBoolParam()
	{
		bool b = mBoolParams[ mBoolReadIndex ];
		mBoolReadIndex++;
		return b;
	}
	
	public int GetIntParam()
	{
		int i = mIntParams[ mIntReadIndex ];
		mIntReadIndex++;
		return i;
	}
	
	public float GetFloatParam()
	{
		float f = mFloatParams[ mFloatReadIndex ];
		mFloatReadIndex++;
		return f;
	}
	
	public string GetStringParam()
	{
		string s = mStringParams[ mStringReadIndex ];
		mStringReadIndex++;
		return s;
	}
	
	
	void WriteBool( MemoryStream s, bool b )
	{
		// BitConverter.GetBytes on a bool yields one byte, which matches the 1-byte step in
		// AddParamsFromStream.
		byte[] b1 = BitConverter.GetBytes( b );
		s.Write( b1, 0, b1.Length );
	}
	
	void WriteInt( MemoryStream s, int i )
	{
		byte[] b1 = BitConverter.GetBytes( i );
		s.Write( b1, 0, b1.Length );
	}
	
	void WriteFloat( MemoryStream s, float f )
	{
		byte[] b1 = BitConverter.GetBytes( f );
		s.Write( b1, 0, b1.Length );
	}
	
	void WriteString( MemoryStream s, string str )
	{
		// The prefix is a byte count, not a character count; "é" needs 2 bytes.
		WriteInt( s, Encoding.UTF8.GetByteCount( str ) );
		byte[] strBytes = Encoding.UTF8.GetBytes( str );
		s.Write( strBytes, 0, strBytes.Length );
	}
	
	
	public byte[] GetStream()
	{
		// Example: one bool true and one int 7 take 4+1 for bools, 4+4 for ints, then 4 for an
		// empty float count and 4 for an empty string count, so 21 bytes.
		MemoryStream ms = new MemoryStream();
		
		WriteInt( ms, mBoolParams.Count );
		foreach ( bool b in mBoolParams )
		{
			WriteBool( ms, b );
		}
		
		WriteInt( ms, mIntParams.Count );
		foreach ( int i in mIntParams )
		{
			WriteInt( ms, i );
		}

		WriteInt( ms, mFloatParams.Count );
		foreach ( float f in mFloatParams )
		{
			WriteFloat( ms, f );
		}
		
		WriteInt( ms, mStringParams.Count );
		foreach ( string s in mStringParams )
		{
			WriteString( ms, s );
		}
		
		return ms.ToArray();
	}
	
	
	public void Clear()
	{
		mBoolParams.Clear();
		mIntParams.Clear();
		mFloatParams.Clear();
		mStringParams.Clear();
		
		mBoolReadIndex	= 0;
		mIntReadIndex	= 0;
		mFloatReadIndex	= 0;
		mStringReadIndex= 0;
	}
	
	
	int ReadCount( byte[] stream, ref int pos, int elementSize )
	{
		// Reads a 4-byte count, then rejects negatives and counts whose elements cannot fit in the
		// bytes left. With 10 bytes left and elementSize 4, at most 2 are allowed.
		int count = BitConverter.ToInt32( stream, pos );	pos += 4;
		if ( count < 0 || count > ( stream.Length - pos ) / elementSize )
		{
			throw new ArgumentException( "Invalid count in parameter stream" );
		}
		return count;
	}
	
	
	public void AddParamsFromStream( byte[] stream )
	{
		// Clearing first drops old values and resets the read cursors.
		Clear();
		
		int pos	= 0;
		
		int count = ReadCount( stream, ref pos, 1 );
		for ( int i = 0; i < count; i++ )
		{
			bool b =  BitConverter.ToBoolean( stream, pos ); pos += 1;
			mBoolParams.Add( b );
		}

		count = ReadCount( stream, ref pos, 4 );
		for ( int i = 0; i < count; i++ )
		{
			int n = BitConverter.ToInt32( stream, pos );	pos += 4;
			mIntParams.Add( n );
		}
		
		count = ReadCount( stream, ref pos, 4 );
		for ( int i = 0; i < count; i++ )
		{
			float f = BitConverter.ToSingle( stream, pos ); pos += 4;
			mFloatParams.Add( f );
		}
		
		// Uses 4 as the minimum size because each string needs at least its 4-byte length prefix.
		count = ReadCount( stream, ref pos, 4 );
		for ( int i = 0; i < count; i++ )
		{
			// Checking the string length with elementSize 1 rejects a length longer than the
			// remaining bytes before GetString runs.
			int	len = ReadCount( stream, ref pos, 1 );
			
			string s = Encoding.UTF8.GetString( stream, pos, len ); pos += len;
			mStringParams.Add( s );
		}
	}
}
