/*
 * Rocks the object's local rotation around its start angles by sin(time) times AmountPerAxis,
 * either forever or for a set number of cycles.
 */
using UnityEngine;

public class Wobble : MonoBehaviour {
    public Vector3 AmountPerAxis;
    public float Speed = 1.0f;
    public bool WobbleWhilePaused = false;

    private float mTime;
    private Vector3 mStartRotation;
    private bool mStopAtTimeZero = false;

	// Use this for initialization
	void Start () {
        mStartRotation = transform.localEulerAngles;
	}
	
	// Update is called once per frame
	void Update () {
        float delta;
        if (WobbleWhilePaused) {
            delta = Time.unscaledDeltaTime;
        }
        else {
            delta = Time.deltaTime;
        }

        mTime += delta * Speed;

        transform.localEulerAngles = Mathf.Sin(mTime) * AmountPerAxis + mStartRotation;
        if (mStopAtTimeZero && mTime >= 0) {
            Speed = 0.0f;
            transform.localEulerAngles = mStartRotation;
        }
	}

    public void Stop() {
        // Resets to zero angles, not to the start rotation, and disables Update.
        transform.localEulerAngles = Vector3.zero;
        enabled = false;
    }

    /// <summary>
    /// Starting at minus 2π·n lets the sine run n full cycles before mTime reaches 0 and the object
    /// settles at its start rotation; n = 2 at Speed 1 takes about 12.6 seconds.
    /// </summary>
    public void SetWobble(Vector3 amountPerAxis, float speed, int numberOfWobbles) {
        AmountPerAxis = amountPerAxis;
        Speed = speed;
        mStopAtTimeZero = true;
        mTime = -Mathf.PI * 2 * numberOfWobbles;
    }
}
