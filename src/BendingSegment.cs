using System;
using UnityEngine;

/// <summary>
/// Tuning and runtime state for one run of joints in a look-at chain.
/// </summary>
[Serializable]
public class BendingSegment
{
	/// <summary>
	/// Affects how the segment of the chain rotate depending on the last one's rotation.
	/// </summary>
	public float bendingMultiplier = 0.6f;
	/// <summary>
	/// Max angle difference allowed between this segment and the one before.
	/// </summary>
	public float maxAngleDifference = 30f;
	/// <summary>
	/// Maximum possible angle (in any direction) the segment can have.
	/// </summary>
	public float maxBendingAngle = 80f;
	/// <summary>
	/// How responsive the segment is from its target rotation. The higher this number is, the more the transition
	/// of the rotation will look smooth, while the lower their values are, the more they'll shake due to high frequency
	/// of their rotation input. A value too high might create the same smooth transition between the different
	/// rotations, so use accordingly.
	/// </summary>
	public float responsiveness = 5f;
	
	/// <summary>
	/// Where the segment begins (in the unbent chain).
	/// </summary>
	public Transform firstTransform;
	/// <summary>
	/// Where the segment ends (in the unbent chain).
	/// </summary>
	public Transform lastTransform;
	
	/// <summary>
	/// Threshold for max (and min) angle change the segment can take.
	/// </summary>
	public float thresholdAngleDifference;
	
	/// <summary>
	/// Direction of the chain.
	/// </summary>
	internal float angleH;
	/// <summary>
	/// Direction of the chain.
	/// </summary>
	internal float angleV;
	/// <summary>
	/// Upright of the chain
	/// </summary>
	internal Vector3 dirUp;
	/// <summary>
	/// Defines the direction of the chain without rotation (only need to be calculated for the first segment).
	/// </summary>
	internal Vector3 referenceLookDir;
	/// <summary>
	/// Defines the direction of the chain without rotation (only need to be calculated for the first segment).
	/// </summary>
	internal Vector3 referenceUpDir;
	/// <summary>
	/// Holds the length of the chain to know how many joints it contains, to be calculated and returned (only need to be calculated for the first segment).
	/// </summary>
	internal int chainLength;
	/// <summary>
	/// Rotations of the transforms in the chain starting from firstTransform and ending with lastTransform.
	/// </summary>
	internal Quaternion[] origRotations;
}
