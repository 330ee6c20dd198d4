using System;
using System.Runtime.CompilerServices;

using UnityEngine;

namespace NetworkSerialization
{
	/// <summary>
	/// Converts NetworkViewID and NetworkPlayer to and from their plain-int mirrors. The engine keeps
	/// a view id as three ints (the mirror's a, b, c, in that order), so a view id conversion
	/// reinterprets the same twelve bytes. A player is named by its index in the session.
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

		/// <summary>
		/// A player's text form is its index in the session, as Unity prints it.
		/// </summary>
		public static SerializableNetworkPlayer ToSerializableNetworkPlayer(NetworkPlayer aPlayer)
		{
			return new SerializableNetworkPlayer(int.Parse(aPlayer.ToString()));
		}

		/// <summary>
		/// The peer with that index: this process's own player or one of its connections. An index no
		/// peer holds has no player to give, and is refused.
		/// </summary>
		public static NetworkPlayer ToNetworkPlayer(SerializableNetworkPlayer aPlayer)
		{
			if (ToSerializableNetworkPlayer(Network.player).index == aPlayer.index)
			{
				return Network.player;
			}
			foreach (NetworkPlayer connection in Network.connections)
			{
				if (ToSerializableNetworkPlayer(connection).index == aPlayer.index)
				{
					return connection;
				}
			}
			throw new ArgumentException("No connected player has index " + aPlayer.index);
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
