/*
 * Keeps static lookup tables of live GameObjects and logic cores so other code can find them by
 * instance id, tag, user type or owner id. It also records which cores asked to hear about
 * unroutable paths. Objects enter through registerInstance and registerActiveInstanceWithOwnerId,
 * and leave through unregisterInstance or the clear methods. initialize must run before any other
 * method, because every table starts out null.
 */
using UnityEngine;
using System.Collections.Generic;

namespace LogicSystem
{
	public class QueryManager
	{
		/// <summary>
		/// Keyed by GetInstanceID, so registering the same object again overwrites its entry
		/// instead of adding a second one.
		/// </summary>
		private static Dictionary<int, GameObject> sActiveInstancesByInstanceId;
		private static Dictionary<string, List<GameObject>> sActiveInstanceByTag;
		private static Dictionary<string, List<GameObject>> sActiveInstancesByUserType;
		private static Dictionary<int, LogicCore> sUnroutableNotificationMap;
		/// <summary>
		/// Owner id 0 means no owner; it is never stored or looked up.
		/// </summary>
		private static Dictionary<int, List<LogicCore>> sActiveInstancesByOwnerId;


		public static void initialize()
		{
			sActiveInstancesByInstanceId = new Dictionary<int, GameObject>();
			sActiveInstanceByTag = new Dictionary<string, List<GameObject>>();
			sActiveInstancesByUserType = new Dictionary<string, List<GameObject>>();
			sUnroutableNotificationMap = new Dictionary<int, LogicCore>();
			sActiveInstancesByOwnerId = new Dictionary<int, List<LogicCore>>();
		}


		public static void clearAll()
		{
			clearAllActiveInstances();
			clearAllUnroutableInstances();
		}


		public static void clearAllUnroutableInstances()
		{
			foreach (var lc in sUnroutableNotificationMap.Values)
			{
				// Skips cores that are null or whose GameObject no longer exists, then empties the
				// whole table once the loop is done.
				if (lc != null && lc.gameObject != null)
				{
					lc.clearUnroutableMap();
				}
			}

			sUnroutableNotificationMap.Clear();
		}


		public static void clearAllActiveInstances()
		{
			sActiveInstanceByTag.Clear();
			sActiveInstancesByInstanceId.Clear();
			sActiveInstancesByUserType.Clear();
			sActiveInstancesByOwnerId.Clear();
		}


		public static void registerInstance(GameObject obj, string userType)
		{
			if (obj != null)
			{
				var iid = obj.GetInstanceID();
				sActiveInstancesByInstanceId[iid] = obj;

				List<GameObject> go = null;
				// Each tag gets a list on first use, and lists are never removed, so a tag whose
				// objects have all unregistered keeps an empty list.
				if (!sActiveInstanceByTag.TryGetValue(obj.tag, out go))
				{
					go = new List<GameObject>();
					sActiveInstanceByTag[obj.tag] = go;
				}

				// List.Add allows duplicates, so registering an object twice puts it in the list
				// twice, and one unregister removes only one copy.
				go.Add(obj);

				if (!string.IsNullOrEmpty(userType))
				{
					go = null;
					if (!sActiveInstancesByUserType.TryGetValue(userType, out go))
					{
						go = new List<GameObject>();
						sActiveInstancesByUserType[userType] = go;
					}

					go.Add(obj);
				}
			}
		}


		public static void unregisterInstance(LogicCore lc, string userType, int ownerInstanceId)
		{
			var obj = lc != null ? lc.gameObject : null;
			if (obj != null)
			{
				var iid = obj.GetInstanceID();
				sActiveInstancesByInstanceId.Remove(iid);				// remove this instance
				sUnroutableNotificationMap.Remove(iid);					// remove any notifications for unroutable paths, if this guy's around someone will want to know about us

				List<GameObject> go = null;
				// The lookup uses the object's current tag, so it only finds the entry if the tag
				// is unchanged since registerInstance.
				if (sActiveInstanceByTag.TryGetValue(obj.tag, out go))
				{
					go.Remove(obj);
				}

				if (!string.IsNullOrEmpty(userType))
				{
					go = null;
					if (sActiveInstancesByUserType.TryGetValue(userType, out go))
					{
						go.Remove(obj);
					}
				}
			}

			// Removal from the owner list runs even when lc or its GameObject is null, as long as
			// an owner id is given.
			if (ownerInstanceId != 0)
			{
				List<LogicCore> li = null;
				if (sActiveInstancesByOwnerId.TryGetValue(ownerInstanceId, out li))
				{
					li.Remove(lc);
				}
			}
		}


		public static void registerActiveInstanceWithOwnerId(LogicCore lc, int ownerInstanceId)
		{
			if (ownerInstanceId != 0)
			{
				List<LogicCore> li = null;
				if (!sActiveInstancesByOwnerId.TryGetValue(ownerInstanceId, out li))
				{
					li = new List<LogicCore>();
					sActiveInstancesByOwnerId[ownerInstanceId] = li;
				}

				if (li != null)
				{
					li.Add(lc);
				}
			}
		}


		/// <summary>
		/// Returns the stored list itself, not a copy, so a caller that changes it changes the
		/// table; returns null for id 0 or an unknown id.
		/// </summary>
		public static List<LogicCore> findInstanceByOwnerId(int ownerInstanceId)
		{
			if (ownerInstanceId != 0)
			{
				List<LogicCore> li = null;
				if (sActiveInstancesByOwnerId.TryGetValue(ownerInstanceId, out li))
				{
					return li;
				}
			}

			return null;
		}


		public static void registerUnroutableNotification(int instanceId, LogicCore core)
		{
			sUnroutableNotificationMap[instanceId] = core;
		}


		public static List<GameObject> findInstanceByTag(string tag)
		{
			List<GameObject> gols = null;
			if (sActiveInstanceByTag.TryGetValue(tag, out gols))
			{
				return gols;
			}
			return null;
		}

		public static List<GameObject> findInstanceByUserType(string userType)
		{
			List<GameObject> gols = null;
			if (sActiveInstancesByUserType.TryGetValue(userType, out gols))
			{
				return gols;
			}
			return null;
		}


		/// <summary>
		/// Builds a new list from the tag table, which every registerInstance call adds to.
		/// </summary>
		public static List<GameObject> getAllInstances()
		{
			var li = new List<GameObject>();
			foreach (List<GameObject> l in sActiveInstanceByTag.Values)
			{
				li.AddRange(l);
			}
			return li;
		}



	}
}
