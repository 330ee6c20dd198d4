/*
 * Holds per-node path settings: a base speed, event names, in and out tension, and percentage
 * markers that can change speed partway along. Start sorts the markers by percent, and both speed
 * lookups rely on that order to stop scanning early. The gizmo code keeps every node's gizmo radii
 * in step through static fields.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class SplineNode : MonoBehaviour
{
	/// <summary>
	/// Sentinel for "no speed change": a marker whose Speed is exactly -1 is skipped by both speed
	/// lookups.
	/// </summary>
	private const float kIgnoreSpeed = -1.0f;
	
	[Serializable]
	public class EventAtPercentage : IComparable
	{
		[Range(0.0f, 100.0f)]
		public float percent = 0.0f;
		public float Speed = kIgnoreSpeed;
		public string eventName = null;

		private bool mbParsed = false;

		/// <summary>
		/// Orders markers by percent, ascending; List.Sort in Start uses this.
		/// </summary>
		int IComparable.CompareTo(object obj)
		{
			EventAtPercentage eap = (EventAtPercentage)obj;
			float thisOne = percent;
			float thatOne = eap.percent;
			return thisOne.CompareTo(thatOne);
		}

		public void SetAsParsed()
		{
			mbParsed = true;
		}

		public bool IsParsed()
		{
			return mbParsed;
		}

		/// <summary>
		/// Draws a cyan sphere at pos, using the radius shared by all nodes, when this marker sets
		/// a speed at or before t. It returns whether it drew and restores the previous gizmo
		/// color.
		/// </summary>
		public bool OnDrawGizmos( Vector3 pos, float t )
		{
			bool bIsValidSpeed = false;
			bool bIsValidEvent = false;
			Color prevColor = Gizmos.color;
			if (Speed != kIgnoreSpeed)
			{
				if ( (percent / 100.0f) <= t )
				{
					bIsValidSpeed = true;
				}
			}
			if (bIsValidSpeed || bIsValidEvent)
			{
				Gizmos.color = Color.cyan;
				Gizmos.DrawSphere(pos, sPercentageGizmoRadius);
			}
			Gizmos.color = prevColor;

			return (bIsValidSpeed || bIsValidEvent);
		}
	}

	public float            Speed;
	public string           StartOnEvent            = null;
	public string           TriggerEventOnEnd       = null;
	[Range(0.0f, 1.0f)]
	public float            TensionIn               = 0.5f;
	[Range(0.0f, 1.0f)]
	public float            TensionOut              = 0.5f;
	public float            GizmoRadius             = 1.0f;
	public float            PercentageGizmoRadius   = 1.0f;
    public List<EventAtPercentage>     EventsAtPercentages  = null;

	private float mPrevGizmoRadius = 1.0f;
	private float mPrevPercentageGizmoRadius = 1.0f;

	private static float sGizmoRadius = 1.0f;
	public static float sPercentageGizmoRadius = 1.0f;

    // Use this for initialization
	public void Start() 
    {
		EventsAtPercentages.Sort();
	}

	/// <summary>
	/// Gives the speed in force at t (0 to 1), which is the node's Speed unless a speed marker at
	/// or before t overrides it; speedT is that marker's position. Example: with Speed 5 and
	/// markers 20% → 8 and 60% → 3, t = 0.5 gives speed 8 and speedT 0.2.
	/// </summary>
	public void GetCurrentSpeed(float t, ref float speed, ref float speedT)
	{
		speed 	= Speed;
		speedT	= 0.0f;

		if (EventsAtPercentages != null)
		{
			foreach(EventAtPercentage eap in EventsAtPercentages)
			{
				if (eap.Speed != kIgnoreSpeed)
				{
					float eapT = (eap.percent / 100.0f);
					if (eapT <= t)
					{
						speed = eap.Speed;
						speedT = eapT;
					}
					else
					{
						break;
					}
				}
			}
		}
	}

	/// <summary>
	/// Gives the first speed marker after t, or -1 with speedT 1 if there is none. With the markers
	/// above and t = 0.5 it gives speed 3 and speedT 0.6.
	/// </summary>
	public void GetNextSpeed(float t, ref float speed, ref float speedT)
	{
		speed 	= kIgnoreSpeed;
		speedT	= 1.0f;

		if (EventsAtPercentages != null)
		{
			foreach(EventAtPercentage eap in EventsAtPercentages)
			{
				if (eap.Speed != kIgnoreSpeed)
				{
					float eapT = (eap.percent / 100.0f);
					if (eapT > t)
					{
						speed = eap.Speed;
						speedT = eapT;
						break;
					}
				}
			}
		}
	}

	void OnDrawGizmos()
	{
		// A radius edited on one node is copied into the static field, then every node reads it
		// back, so editing any node resizes them all.
		if (mPrevGizmoRadius != GizmoRadius)
		{
			mPrevGizmoRadius 			= GizmoRadius;
			sGizmoRadius				= GizmoRadius;
		}

		GizmoRadius 					= sGizmoRadius;

		if (mPrevPercentageGizmoRadius != PercentageGizmoRadius)
		{
			mPrevPercentageGizmoRadius 	= PercentageGizmoRadius;
			sPercentageGizmoRadius		= PercentageGizmoRadius;
		}

		PercentageGizmoRadius 			= sPercentageGizmoRadius;


		Gizmos.color = new Color(1.0f, 0.0f, 0.0f, 1.0f);
		Gizmos.DrawSphere(transform.position, sGizmoRadius);
		float rayLength = sGizmoRadius * 1.25f;
		Gizmos.color = Color.red;
		Gizmos.DrawRay(transform.position, transform.right * rayLength);
		Gizmos.color = Color.green;
		Gizmos.DrawRay(transform.position, transform.up * rayLength);
		Gizmos.color = Color.blue;
		Gizmos.DrawRay(transform.position, transform.forward * rayLength);
	}

}
