using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A Hermite spline through timed points. After the points are added, FinishAddingPoints puts an
/// extra point before the first and after the last (copies of the end points, one time step out),
/// so every real segment has a neighbour on both sides for its tangents. Segment i (1 to
/// GetNumPoints() - 3) runs from node i to node i + 1. A node's tangent is its tension times the
/// chord between its two neighbours, so a tension of 0.5 gives a Catmull-Rom curve and 0 stops at
/// each node.
/// </summary>
public class SplineInterpolator : MonoBehaviour
{
	public class SplineInterpolatorNode
	{
		public Vector3		Point;
		public Quaternion	Rot;
		public float		Time;
		public Vector2		EaseIO;		// ease in and out points of the segment starting here (see MathUtils.Ease)
		public Vector2		TensionIO;	// incoming and outgoing tension

		public SplineInterpolatorNode(Vector3 p, Quaternion q, float t, Vector2 io, Vector2 tensionIO)
		{
			Point = p;
			Rot = q;
			Time = t;
			EaseIO = io;
			TensionIO = tensionIO;
		}

		public SplineInterpolatorNode(SplineInterpolatorNode o)
		{
			Point = o.Point;
			Rot = o.Rot;
			Time = o.Time;
			EaseIO = o.EaseIO;
			TensionIO = o.TensionIO;
		}
	}

	private List<SplineInterpolatorNode> mNodes = new List<SplineInterpolatorNode>();
	private bool mbFinished = false;

	public void Reset()
	{
		mNodes.Clear();
		mbFinished = false;
	}

	public void AddPoint(Vector3 pos, Quaternion quat, float timeInSeconds, Vector2 easeInOut, Vector2 tensionInOut)
	{
		if (mbFinished)
		{
			Debug.LogError("SplineInterpolator: points added after FinishAddingPoints on " + name + "\n");
			return;
		}
		mNodes.Add(new SplineInterpolatorNode(pos, quat, timeInSeconds, easeInOut, tensionInOut));
	}

	/// <summary>
	/// Adds the two extra end points. Needs at least one real point.
	/// </summary>
	public void FinishAddingPoints()
	{
		if (mbFinished || mNodes.Count == 0)
		{
			return;
		}

		SplineInterpolatorNode first = mNodes[0];
		SplineInterpolatorNode last = mNodes[mNodes.Count - 1];
		float startStep = 1.0f;
		float endStep = 1.0f;
		if (mNodes.Count > 1)
		{
			startStep = mNodes[1].Time - first.Time;
			endStep = last.Time - mNodes[mNodes.Count - 2].Time;
		}

		SplineInterpolatorNode before = new SplineInterpolatorNode(first);
		before.Time = first.Time - startStep;
		SplineInterpolatorNode after = new SplineInterpolatorNode(last);
		after.Time = last.Time + endStep;

		mNodes.Insert(0, before);
		mNodes.Add(after);
		mbFinished = true;
	}

	public int GetNumPoints()
	{
		return mNodes.Count;
	}

	public SplineInterpolatorNode GetNode(int idx)
	{
		return mNodes[Mathf.Clamp(idx, 0, mNodes.Count - 1)];
	}

	/// <summary>
	/// Position on segment idx at t (0..1) with the nodes' own tensions: the outgoing one of the
	/// start node and the incoming one of the end node.
	/// </summary>
	public Vector3 GetHermite(int idx, float t)
	{
		return GetHermite(idx, t, GetNode(idx).TensionIO.y, GetNode(idx + 1).TensionIO.x);
	}

	public Vector3 GetHermite(int idx, float t, float startTension, float endTension)
	{
		Vector3 p0 = GetNode(idx - 1).Point;
		Vector3 p1 = GetNode(idx).Point;
		Vector3 p2 = GetNode(idx + 1).Point;
		Vector3 p3 = GetNode(idx + 2).Point;

		Vector3 m1 = startTension * (p2 - p0);
		Vector3 m2 = endTension * (p3 - p1);

		float t2 = t * t;
		float t3 = t2 * t;

		float h00 = 2.0f * t3 - 3.0f * t2 + 1.0f;
		float h10 = t3 - 2.0f * t2 + t;
		float h01 = -2.0f * t3 + 3.0f * t2;
		float h11 = t3 - t2;

		return h00 * p1 + h10 * m1 + h01 * p2 + h11 * m2;
	}

	public Vector3 GetLinear(int idx, float t)
	{
		return Vector3.Lerp(GetNode(idx).Point, GetNode(idx + 1).Point, t);
	}

	/// <summary>
	/// Rotation on segment idx at t, turning slowly out of and into the nodes as the positions do.
	/// </summary>
	public Quaternion GetRotation(int idx, float t)
	{
		t = Mathf.Clamp01(t);
		float smooth = t * t * (3.0f - 2.0f * t);
		return Quaternion.Slerp(GetNode(idx).Rot, GetNode(idx + 1).Rot, smooth);
	}

	public Quaternion GetRotationLinear(int idx, float t)
	{
		return Quaternion.Slerp(GetNode(idx).Rot, GetNode(idx + 1).Rot, Mathf.Clamp01(t));
	}

	/// <summary>
	/// Position at a time on the whole path; times before the first node or after the last hold at
	/// that end. With bEase the segment's EaseIO shapes the motion inside it.
	/// </summary>
	public Vector3 GetHermiteAtTime(float timeParam, bool bEase)
	{
		if (mNodes.Count < 4)
		{
			return (mNodes.Count > 0) ? GetNode(mNodes.Count / 2).Point : Vector3.zero;
		}
		float t;
		int idx = FindSegment(timeParam, bEase, out t);
		return GetHermite(idx, t);
	}

	public Quaternion GetRotationAtTime(float timeParam, bool bEase)
	{
		if (mNodes.Count < 4)
		{
			return (mNodes.Count > 0) ? GetNode(mNodes.Count / 2).Rot : Quaternion.identity;
		}
		float t;
		int idx = FindSegment(timeParam, bEase, out t);
		return GetRotation(idx, t);
	}

	/// <summary>
	/// The segment holding timeParam and the position inside it (0..1).
	/// </summary>
	private int FindSegment(float timeParam, bool bEase, out float t)
	{
		int lastSegment = mNodes.Count - 3;
		int idx = 1;
		while (idx < lastSegment && timeParam >= mNodes[idx + 1].Time)
		{
			idx++;
		}

		SplineInterpolatorNode start = mNodes[idx];
		SplineInterpolatorNode end = mNodes[idx + 1];
		float span = end.Time - start.Time;
		t = (span > 0.0f) ? Mathf.Clamp01((timeParam - start.Time) / span) : 1.0f;
		if (bEase)
		{
			t = MathUtils.Ease(t, start.EaseIO.x, start.EaseIO.y);
		}
		return idx;
	}
}
