using System;
using UnityEngine;

/// <summary>
/// A joint whose bending is scaled down by effect.
/// </summary>
[Serializable]
public class NonAffectedJoints
{
	/// <summary>
	/// Reference to the GO that will be non-affected.
	/// </summary>
	public Transform joint;
	/// <summary>
	/// Amount by which it'll be unaffected.
	/// </summary>
	public float effect;
}
