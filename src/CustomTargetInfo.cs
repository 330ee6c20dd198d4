/*
 * Exposes an inspector-assigned Transform to serve as a custom target position.
 */
using UnityEngine;

public class CustomTargetInfo : MonoBehaviour
{
	public Transform mCustomTargetPosition;

	void Start()
	{
	}

	void Update()
	{
	}
}
