using System;
using System.Runtime.CompilerServices;

using UnityEngine;

namespace NetworkSerialization
{
	/// <summary>
	/// Converts NetworkViewID and NetworkPlayer to and from their plain-int mirrors. The engine keeps
	/// a view id as three ints (allocated id count, id, owner: the mirror's a, b, c) and a player as
	/// one int index, in that order, so a conversion reinterprets the same twelve (or four) bytes.
	/// </summary>
	public static class NetworkSerializationHelpers
	{
		public static NetworkViewID ToViewID(int allocatedIDCount, int thisID, int ownerID)
		{
			return ToViewID(new SerializableNetworkViewID(allocatedIDCount, thisID, ownerID));
		}

		public static NetworkViewID ToViewID(SerializableNetworkViewID aID)
		{
			CheckSameSize<SerializableNetworkViewID, NetworkViewID>();
			return Unsafe.As<SerializableNetworkViewID, NetworkViewID>(ref aID);
		}

		public static SerializableNetworkViewID ToSerializableNetworkViewID(NetworkViewID aViewID)
		{
			CheckSameSize<NetworkViewID, SerializableNetworkViewID>();
			return Unsafe.As<NetworkViewID, SerializableNetworkViewID>(ref aViewID);
		}

		public static SerializableNetworkPlayer ToSerializableNetworkPlayer(NetworkPlayer aPlayer)
		{
			CheckSameSize<NetworkPlayer, SerializableNetworkPlayer>();
			return Unsafe.As<NetworkPlayer, SerializableNetworkPlayer>(ref aPlayer);
		}

		public static NetworkPlayer ToNetworkPlayer(SerializableNetworkPlayer aPlayer)
		{
			CheckSameSize<SerializableNetworkPlayer, NetworkPlayer>();
			return Unsafe.As<SerializableNetworkPlayer, NetworkPlayer>(ref aPlayer);
		}

		/// <summary>
		/// A reinterpretation is only sound while both structs hold the same ints; a mismatch would
		/// read past the value, so it is refused.
		/// </summary>
		private static void CheckSameSize<TFrom, TTo>()
		{
			if (Unsafe.SizeOf<TFrom>() != Unsafe.SizeOf<TTo>())
			{
				throw new InvalidOperationException(typeof(TFrom).Name + " and " + typeof(TTo).Name + " differ in layout");
			}
		}
	}
}
