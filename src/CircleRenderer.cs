/*
 * Draws a circle in the XZ plane with a LineRenderer, optionally spins it around y, and spreads
 * boundary tracers evenly around it. Start tilts the object to a fixed x angle and draws the
 * initial radius. Later calls to drawCircleXZ redraw at a new radius, create the tracers once, and
 * restart them.
 */
using UnityEngine;
using System.Collections.Generic;

public class CircleRenderer : MonoBehaviour {
	public int miNumPoints;
	public float mfSpinSpeed;
	public float mfCircleRadius;
	public float mfStaticXAngle;
	public float mfBoundaryTracerHeight;
	public float mfBoundaryTracerLifetime = 1.0f;
	public float mfBoundaryTracerInterval = 0.5f;
	public int miBoundaryTracerCount;
	public GameObject BoundaryTracer;

	private LineRenderer mLineRenderer;
	private List<Tracer> mTracers = new List<Tracer>();

	// Use this for initialization
	void Start () {
		if (mfCircleRadius > 0) {
			float radius = mfCircleRadius;

			// The stored radius is cleared first because drawCircleXZ skips a radius equal to the
			// stored one.
			mfCircleRadius = 0;
			drawCircleXZ(Vector3.zero, radius);
		}

		Vector3 r = transform.localEulerAngles;
		r.x = mfStaticXAngle;
		transform.localEulerAngles = r;
	}
	
	// Update is called once per frame
	void Update () {
		if (mfSpinSpeed > 0) {
			Vector3 r = transform.localEulerAngles;
			r.y += mfSpinSpeed * Time.deltaTime;
			transform.localEulerAngles = r;
		}
	}

	/// <summary>
	/// mLineRenderer is only fetched by the first drawCircleXZ call, so this needs a prior draw.
	/// </summary>
	public void setWorldSpace(bool enable) {
		mLineRenderer.useWorldSpace = enable;
	}

	public void drawCircleXZ(Vector3 center, float radius) {
		// An unchanged radius returns early, which also skips restarting the tracers.
		if (radius == mfCircleRadius) {
			return;
		}

		if (mLineRenderer == null) {
			mLineRenderer = GetComponent<LineRenderer>();
			// The extra vertex repeats the first point so the line closes the loop.
			mLineRenderer.SetVertexCount(miNumPoints + 1);
		}
		mfCircleRadius = radius;

		float theta = 0;
		// With 36 points the step is 10 degrees, and point i sits at angle i*10 with cosine on x
		// and sine on z.
		float t=360f/miNumPoints;
		Vector3 pos = Vector3.zero;
		Vector3 firstCirclePos = pos;
		for (int i=0 ; i<miNumPoints ; i++){
			float a = theta*Mathf.Deg2Rad;
			float y = Mathf.Sin(a);
			float x = Mathf.Cos(a);
			pos.x = center.x + radius * x;
			pos.y = center.y;
			pos.z = center.z + radius * y;
			mLineRenderer.SetPosition(i, pos);
			if (i == 0) {
				firstCirclePos = pos;
			}
			theta += t;
		}
		mLineRenderer.SetPosition(miNumPoints, firstCirclePos);

		if (mTracers.Count == 0 && miBoundaryTracerCount > 0) {
			createTracers();
		}

		setTracerPositions();
	}

	private void createTracers() {
		if (miBoundaryTracerCount > 0 && BoundaryTracer != null) {
			for (int i=0 ; i<miBoundaryTracerCount ; ++i) {
				GameObject go = (GameObject) Instantiate(BoundaryTracer);
				// Tracers hang off this object's parent, so they do not inherit its spin or x
				// tilt.
				go.transform.parent = transform.parent;
				go.transform.localPosition = Vector3.zero;
				go.transform.localRotation = Quaternion.identity;
				go.transform.localScale = Vector3.one;

				Tracer tracer = go.GetComponent<Tracer>();
				tracer.gameObject.SetActive(false);
				mTracers.Add(tracer);
			}
		}
	}

	private void setTracerPositions() {
		// Tracers start at angles 0, f, 2f and so on, with sine on x and cosine on z. The last
		// init argument grows by mfBoundaryTracerInterval per tracer, giving 0, 0.5, 1.0 with the
		// default.
		float f = (float) 360 / miBoundaryTracerCount;
		float tracerAngle=0;
		
		// Initialize the tracers
		int index=0;
		foreach (Tracer tracer in mTracers) {
			float angleInRad = tracerAngle*Mathf.Deg2Rad;
			tracerAngle += f;
			
			float x = Mathf.Sin(angleInRad) * mfCircleRadius;
			float z = Mathf.Cos(angleInRad) * mfCircleRadius;
			
			Vector3 fromPosition = new Vector3(x, 0, z);
			Vector3 toPosition = new Vector3(0, 2, 0);
			
			tracer.gameObject.SetActive(true);
			tracer.init(fromPosition, toPosition, mfBoundaryTracerLifetime, mfBoundaryTracerInterval * index);
			
			index++;
		}
	}
}
