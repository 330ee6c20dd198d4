/*
 * Wraps Unity's NetworkViewID and NetworkPlayer in [Serializable] structs that hold only ints.
 * Implicit operators convert both ways through NetworkSerializationHelpers, so either wrapper can
 * be passed wherever the Unity type is expected, and the reverse.
 */
using System;

using UnityEngine;

namespace NetworkSerialization
{
	[Serializable]
	public struct SerializableNetworkViewID
	{
		/// <summary>
		/// The fields are public and plain ints so a serializer can store them. What each one holds
		/// is set by NetworkSerializationHelpers.ToSerializableNetworkViewID.
		/// </summary>
		public int a;
		public int b;
		public int c;

		// The names ClientServer reads a, b and c under, in the order ToViewID takes them.
		public int allocatedIDCount { get { return a; } }
		public int thisID { get { return b; } }
		public int ownerID { get { return c; } }
		
		public SerializableNetworkViewID( int aA, int aB, int aC )
		{
			a = aA;
			b = aB;
			c = aC;
		}
		
		/// <summary>
		/// Copies each field out of the helper's result because a struct constructor must assign
		/// every field before it returns.
		/// </summary>
		public SerializableNetworkViewID( NetworkViewID aViewID )
		{
			SerializableNetworkViewID s = NetworkSerializationHelpers.ToSerializableNetworkViewID( aViewID );
			
			a = s.a;
			b = s.b;
			c = s.c;
		}
		
		public static implicit operator NetworkViewID( SerializableNetworkViewID aID )
		{
			return NetworkSerializationHelpers.ToViewID( aID );
		}
		
		public static implicit operator SerializableNetworkViewID( NetworkViewID aViewID )
		{
			return NetworkSerializationHelpers.ToSerializableNetworkViewID( aViewID );
		}
	}
	
	[Serializable]
	public struct SerializableNetworkPlayer
	{
		public int index;
		
		/// <summary>
		/// Builds the wrapper straight from a stored index with no conversion, for use when
		/// rebuilding from serialized data.
		/// </summary>
		public SerializableNetworkPlayer( int aIndexA )
		{
			index = aIndexA;
		}
		
		/// <summary>
		/// Same pattern as the view-ID wrapper: converts through the helper, then copies the single
		/// field.
		/// </summary>
		public SerializableNetworkPlayer( NetworkPlayer aPlayer )
		{
			SerializableNetworkPlayer s = NetworkSerializationHelpers.ToSerializableNetworkPlayer( aPlayer );
			
			index = s.index;
		}
		
		public static implicit operator NetworkPlayer( SerializableNetworkPlayer aPlayer )
		{
			return NetworkSerializationHelpers.ToNetworkPlayer( aPlayer );
		}
		
		public static implicit operator SerializableNetworkPlayer( NetworkPlayer aPlayer )
		{
			return NetworkSerializationHelpers.ToSerializableNetworkPlayer( aPlayer );
		}
	}
}
