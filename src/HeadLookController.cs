using UnityEngine;

/// <summary>
/// Turns a creature's neck and head joints toward a look-at point on top of whatever pose the
/// animation gave them. Each segment is a run of joints that bends by part of the full turn, limited
/// by its maximum angles, and eases toward its goal at its responsiveness. Idle behaviours glance at
/// random points ahead; attack behaviours set the target to the enemy.
/// </summary>
public class HeadLookController : MonoBehaviour
{
	private const float kLookDistance = 20.0f;			// how far ahead a generated look point lies
	private const float kHeadHeight = 5.0f;				// head height when there are no segments
	private const float kRandomLookMaxYaw = 60.0f;		// degrees either side of straight ahead
	private const float kRandomLookMaxPitch = 15.0f;
	private const float kRandomLookMinTime = 1.5f;		// seconds a random glance is held
	private const float kRandomLookMaxTime = 4.0f;

	public Transform rootNode;
	public BendingSegment[] segments;
	public NonAffectedJoints[] nonAffectedJoints;
	public Vector3 headLookVector = Vector3.forward;
	public Vector3 headUpVector = Vector3.up;
	public Vector3 target = Vector3.zero;
	[Range(0.0f, 1.0f)]
	public float effect = 1.0f;
	/// <summary>
	/// Puts the joints back to their rest rotations before bending each frame, for joints no
	/// animation drives.
	/// </summary>
	public bool overrideAnimation = false;

	private float mfRandomLookTimer = 0.0f;
	private bool mbInitialized = false;

	void Start()
	{
		if (rootNode == null)
		{
			rootNode = transform;
		}

		if (segments == null)
		{
			segments = new BendingSegment[0];
		}
		if (nonAffectedJoints == null)
		{
			nonAffectedJoints = new NonAffectedJoints[0];
		}

		foreach (BendingSegment segment in segments)
		{
			if (segment.firstTransform == null || segment.lastTransform == null)
			{
				continue;
			}

			// The rest look and up directions are kept in the space of the segment's parent, so
			// they follow the body as it moves.
			Quaternion parentRotInv = Quaternion.Inverse(GetParentRotation(segment));
			segment.referenceLookDir = parentRotInv * rootNode.rotation * headLookVector.normalized;
			segment.referenceUpDir = parentRotInv * rootNode.rotation * headUpVector.normalized;
			segment.angleH = 0.0f;
			segment.angleV = 0.0f;
			segment.dirUp = segment.referenceUpDir;

			segment.chainLength = 1;
			Transform t = segment.lastTransform;
			while (t != segment.firstTransform && t != t.root)
			{
				segment.chainLength++;
				t = t.parent;
			}

			segment.origRotations = new Quaternion[segment.chainLength];
			t = segment.lastTransform;
			for (int i = segment.chainLength - 1; i >= 0; i--)
			{
				segment.origRotations[i] = t.localRotation;
				t = t.parent;
			}
		}

		lookStraightAhead();
		mbInitialized = true;
	}

	/// <summary>
	/// Glances at a random point ahead, choosing a new one each time the current glance has been
	/// held long enough. Meant to be called every frame while idle.
	/// </summary>
	public void updateRandomHeadLookAt()
	{
		mfRandomLookTimer -= Time.deltaTime;
		if (mfRandomLookTimer > 0.0f)
		{
			return;
		}
		mfRandomLookTimer = Random.Range(kRandomLookMinTime, kRandomLookMaxTime);

		Transform root = (rootNode != null) ? rootNode : transform;
		float yaw = Random.Range(-kRandomLookMaxYaw, kRandomLookMaxYaw);
		float pitch = Random.Range(-kRandomLookMaxPitch, kRandomLookMaxPitch);
		Vector3 dir = root.rotation * Quaternion.Euler(pitch, yaw, 0.0f) * headLookVector.normalized;
		target = GetHeadPosition() + dir * kLookDistance;
	}

	/// <summary>
	/// Looks along the body's forward direction; the next random glance waits its full time.
	/// </summary>
	public void lookStraightAhead()
	{
		Transform root = (rootNode != null) ? rootNode : transform;
		target = GetHeadPosition() + (root.rotation * headLookVector.normalized) * kLookDistance;
		mfRandomLookTimer = Random.Range(kRandomLookMinTime, kRandomLookMaxTime);
	}

	void LateUpdate()
	{
		if (!mbInitialized || Time.deltaTime == 0.0f)
		{
			return;
		}

		if (overrideAnimation)
		{
			foreach (BendingSegment segment in segments)
			{
				RestoreRestPose(segment);
			}
		}

		// The joints that should stay (partly) still are remembered before any bending.
		Quaternion[] jointRotations = new Quaternion[nonAffectedJoints.Length];
		for (int i = 0; i < nonAffectedJoints.Length; i++)
		{
			if (nonAffectedJoints[i].joint != null)
			{
				jointRotations[i] = nonAffectedJoints[i].joint.rotation;
			}
		}

		BendingSegment prevSegment = null;
		foreach (BendingSegment segment in segments)
		{
			if (segment.origRotations == null)
			{
				continue;
			}
			BendSegment(segment, prevSegment);
			prevSegment = segment;
		}

		for (int i = 0; i < nonAffectedJoints.Length; i++)
		{
			NonAffectedJoints naj = nonAffectedJoints[i];
			if (naj.joint != null)
			{
				naj.joint.rotation = Quaternion.Slerp(naj.joint.rotation, jointRotations[i], naj.effect);
			}
		}
	}

	private void BendSegment(BendingSegment segment, BendingSegment prevSegment)
	{
		Quaternion parentRot = GetParentRotation(segment);
		Vector3 lookDirWorld = parentRot * segment.referenceLookDir;
		Vector3 upDirWorld = parentRot * segment.referenceUpDir;

		Vector3 lookDirGoal = target - segment.lastTransform.position;
		if (lookDirGoal.sqrMagnitude < 0.0001f)
		{
			return;
		}

		// Horizontal angle: around the up axis, to the goal flattened onto the up plane. Vertical
		// angle: from that flattened direction up or down to the goal itself.
		Vector3 goalInHPlane = lookDirGoal - Vector3.Project(lookDirGoal, upDirWorld);
		Vector3 rightOfGoal = Vector3.Cross(upDirWorld, goalInHPlane);
		float hAngle = AngleAroundAxis(lookDirWorld, goalInHPlane, upDirWorld);
		float vAngle = AngleAroundAxis(goalInHPlane, lookDirGoal, rightOfGoal);

		hAngle = ApplyThreshold(hAngle, segment.thresholdAngleDifference) * segment.bendingMultiplier;
		vAngle = ApplyThreshold(vAngle, segment.thresholdAngleDifference) * segment.bendingMultiplier;

		hAngle = Mathf.Clamp(hAngle, -segment.maxBendingAngle, segment.maxBendingAngle);
		vAngle = Mathf.Clamp(vAngle, -segment.maxBendingAngle, segment.maxBendingAngle);

		if (prevSegment != null)
		{
			hAngle = Mathf.Clamp(hAngle, prevSegment.angleH - segment.maxAngleDifference, prevSegment.angleH + segment.maxAngleDifference);
			vAngle = Mathf.Clamp(vAngle, prevSegment.angleV - segment.maxAngleDifference, prevSegment.angleV + segment.maxAngleDifference);
		}

		float blend = Mathf.Clamp01(Time.deltaTime * segment.responsiveness);
		segment.angleH = Mathf.Lerp(segment.angleH, hAngle, blend);
		segment.angleV = Mathf.Lerp(segment.angleV, vAngle, blend);

		Vector3 rightDir = Vector3.Cross(upDirWorld, lookDirWorld);
		Vector3 newLookDir = Quaternion.AngleAxis(segment.angleH, upDirWorld) * Quaternion.AngleAxis(segment.angleV, rightDir) * lookDirWorld;
		segment.dirUp = Quaternion.Inverse(parentRot) * (Quaternion.AngleAxis(segment.angleH, upDirWorld) * upDirWorld);

		// The turn is shared out over the joints of the chain: each joint takes its part, and since
		// every joint also carries its parent's part, the last joint ends up turned by the whole.
		Quaternion fullTurn = Quaternion.FromToRotation(lookDirWorld, newLookDir);
		Quaternion partTurn = Quaternion.Slerp(Quaternion.identity, fullTurn, effect / segment.chainLength);

		Transform[] chain = GetChain(segment);
		for (int i = 0; i < chain.Length; i++)
		{
			chain[i].rotation = partTurn * chain[i].rotation;
		}
	}

	private void RestoreRestPose(BendingSegment segment)
	{
		if (segment.origRotations == null)
		{
			return;
		}
		Transform[] chain = GetChain(segment);
		for (int i = 0; i < chain.Length && i < segment.origRotations.Length; i++)
		{
			chain[i].localRotation = segment.origRotations[i];
		}
	}

	/// <summary>
	/// The joints from firstTransform down to lastTransform, parent first.
	/// </summary>
	private static Transform[] GetChain(BendingSegment segment)
	{
		Transform[] chain = new Transform[segment.chainLength];
		Transform t = segment.lastTransform;
		for (int i = segment.chainLength - 1; i >= 0; i--)
		{
			chain[i] = t;
			t = t.parent;
		}
		return chain;
	}

	private static Quaternion GetParentRotation(BendingSegment segment)
	{
		Transform parent = segment.firstTransform.parent;
		return (parent != null) ? parent.rotation : Quaternion.identity;
	}

	/// <summary>
	/// Angles inside the threshold count as none; larger ones are reduced by it.
	/// </summary>
	private static float ApplyThreshold(float angle, float threshold)
	{
		if (threshold <= 0.0f)
		{
			return angle;
		}
		if (Mathf.Abs(angle) <= threshold)
		{
			return 0.0f;
		}
		return angle - Mathf.Sign(angle) * threshold;
	}

	/// <summary>
	/// Signed angle in degrees from dirA to dirB seen around axis; both are flattened onto the plane
	/// of the axis first.
	/// </summary>
	private static float AngleAroundAxis(Vector3 dirA, Vector3 dirB, Vector3 axis)
	{
		dirA = dirA - Vector3.Project(dirA, axis);
		dirB = dirB - Vector3.Project(dirB, axis);
		float angle = Vector3.Angle(dirA, dirB);
		return angle * (Vector3.Dot(axis, Vector3.Cross(dirA, dirB)) < 0.0f ? -1.0f : 1.0f);
	}

	private Vector3 GetHeadPosition()
	{
		if (segments != null && segments.Length > 0)
		{
			BendingSegment last = segments[segments.Length - 1];
			if (last.lastTransform != null)
			{
				return last.lastTransform.position;
			}
		}
		Transform root = (rootNode != null) ? rootNode : transform;
		return root.position + Vector3.up * kHeadHeight;
	}
}
