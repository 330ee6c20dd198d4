using UnityEngine;

/// <summary>
/// Spins at a constant local rate. A value of (0, 90, 0) makes a quarter turn per second.
/// </summary>
public class EulerRotation : MonoBehaviour 
{
	public Vector3 DegreesPerSecond = new Vector3(0, 0, 0);

	// Update is called once per frame
	void Update () 
	{
		Vector3 euler = DegreesPerSecond * Time.deltaTime;
		transform.Rotate(euler, Space.Self);
	}
}
