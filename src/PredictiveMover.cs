/*
 * Moves MoverRoot ahead of this object each frame, extrapolating last frame's movement by
 * StepsAhead.
 */
using UnityEngine;

public class PredictiveMover : MonoBehaviour
{
    public GameObject MoverRoot;
    public float StepsAhead = 1.0f;
    private Vector3 mPreviousPosition;

    void Start()
    {
        mPreviousPosition = transform.position;
    }

    void LateUpdate()
    {
        MoverRoot.transform.position = transform.position;
        // Offset is the last frame's movement times StepsAhead plus one, e.g. moving 0.2 with
        // StepsAhead 1 puts MoverRoot 0.4 further on.
        MoverRoot.transform.position += ( transform.position - mPreviousPosition ) * ( StepsAhead + 1.0f );
        mPreviousPosition = transform.position;
    }
}
