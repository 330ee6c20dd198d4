/*
 * Moves the object each frame with its own velocity, gravity and floor, then bounces it on a floor
 * set relative to its start height. Once a bounce leaves less upward speed than the gravity value,
 * the object stays on the floor.
 */
using UnityEngine;

public class Bounce : MonoBehaviour
{

    public Vector3 startVelocity;

    public float bounceFactor = 0.75f;
    public float friction = 0.85f;
    public float gravity = 1.0f;

    public float floorHeight;

    private float mAbsoluteFloorHeight;
    private Vector3 mVelocity;

    public bool ignorePause;

    void Start()
    {
        mVelocity = startVelocity;
        mAbsoluteFloorHeight = transform.position.y + floorHeight;
    }

    void Update()
    {
        float deltaTime;
        if (ignorePause)
        {
            deltaTime = Time.unscaledDeltaTime;
        }
        else
        {
            deltaTime = Time.deltaTime;
        }

        // Gravity is scaled by the target frame rate as well as the frame time.
        mVelocity.y -= gravity * Application.targetFrameRate * deltaTime;
        transform.position += mVelocity * deltaTime;

        if (transform.position.y <= mAbsoluteFloorHeight)
        {
            mVelocity.y *= -1.0f * bounceFactor;
            transform.position = new Vector3(transform.position.x, mAbsoluteFloorHeight, transform.position.z);

            // Zeroing gravity here is permanent, so later frames keep the object resting at floor
            // height.
            if (mVelocity.y <= gravity)
            {
                mVelocity.y = 0.0f;
                gravity = 0.0f;
            }
        }

        // Only the horizontal velocity decays. With friction 0.85 and a frame time of 0.02, x and
        // z are multiplied by 0.983 each frame.
        float height = mVelocity.y; ;
        mVelocity -= mVelocity * friction * deltaTime;
        mVelocity.y = height;
    }
}
