/*
 * Adds random wander to a NavMeshAgent. Every few seconds it picks a random drift velocity inside
 * a box, optionally turned by the object's yaw. Each frame it moves the agent by a smoothed
 * version of that velocity.
 */
using System;
using UnityEngine;

public class NavigationDrift : MonoBehaviour 
{
	public float MinDriftFrequency = 5f;

	public float MaxDriftFrequency = 5f;

	public Vector3 DriftMin;

	public Vector3 DriftMax;

	public bool LocalSpace;

	public float Smoothing;

	private NavMeshAgent mNavMeshAgent;

	private float mDriftTimer;

	private Vector3 mDriftAmount;

	private Vector3 mDriftSmoothedAmount;

	private float mInternalSmoothing = -1f;

	private void Start()
	{
		this.mNavMeshAgent = base.GetComponent<NavMeshAgent>();
		// Without an agent the component disables itself, so Update never runs.
		if (this.mNavMeshAgent == null)
		{
			base.enabled = false;
		}
	}

	private void Update()
	{
		// Applies the previous frame's smoothed velocity before any new target is picked.
		this.mNavMeshAgent.Move(this.mDriftSmoothedAmount * Time.deltaTime);
		this.mDriftTimer -= Time.deltaTime;
		if (this.mDriftTimer <= 0f)
		{
			this.mDriftAmount = default(Vector3);
			this.mDriftAmount.x = UnityEngine.Random.value * (this.DriftMax.x - this.DriftMin.x) + this.DriftMin.x;
			this.mDriftAmount.y = UnityEngine.Random.value * (this.DriftMax.y - this.DriftMin.y) + this.DriftMin.y;
			this.mDriftAmount.z = UnityEngine.Random.value * (this.DriftMax.z - this.DriftMin.z) + this.DriftMin.z;
			if (this.LocalSpace)
			{
				float x = this.mDriftAmount.x;
				float z = this.mDriftAmount.z;
				// Rotates x and z by the negative local yaw in radians. With a yaw of 90, a drift
				// of (1,0,0) becomes (0,0,-1).
				this.mDriftAmount.x = x * Mathf.Cos(-base.transform.localEulerAngles.y * 0.017453292f) - z * Mathf.Sin(-base.transform.localEulerAngles.y * 0.017453292f);
				this.mDriftAmount.z = x * Mathf.Sin(-base.transform.localEulerAngles.y * 0.017453292f) + z * Mathf.Cos(-base.transform.localEulerAngles.y * 0.017453292f);
			}
			// The next interval is uniform between Min and Max. The defaults give a fixed 5
			// seconds.
			this.mDriftTimer = UnityEngine.Random.value * (this.MaxDriftFrequency - this.MinDriftFrequency) + this.MinDriftFrequency;
		}
		// On the first frame the factor is 1, so the drift snaps to its target. After that, a
		// Smoothing of 0.9 gives 0.1, closing 10% of the gap each frame.
		if (this.mInternalSmoothing == -1f)
		{
			this.mInternalSmoothing = 1f;
		}
		else
		{
			this.mInternalSmoothing = Mathf.Clamp(1f - this.Smoothing, 0.01f, 1f);
		}
		this.mDriftSmoothedAmount += (this.mDriftAmount - this.mDriftSmoothedAmount) * this.mInternalSmoothing;
	}
}
