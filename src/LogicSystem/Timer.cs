/*
 * Serializable name and delay in seconds, editable in the Unity Inspector when used as a field.
 */
using System;
using UnityEngine;

namespace LogicSystem
{
	[Serializable]
	public class Timer
	{
		public string mName;
		public float mDelaySeconds;
	}
}
