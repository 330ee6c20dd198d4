/*
 * Each frame copies the local player's position plus LocalOffset, and its rotation, onto this
 * object as the two flags allow.
 */
using UnityEngine;

public class PlayerTracker : MonoBehaviour {

    public bool TrackPosition = true;
    public bool TrackRotation = true;

    public Vector3 LocalOffset = Vector3.zero;

    private Transform mPlayerTransform;

	// Use this for initialization
	void Start () {
        
	}
	
	// Update is called once per frame
	void Update () {
        // The lookup repeats until a local player exists; a destroyed player transform compares
        // equal to null in Unity, so the player is found again after being replaced.
        if (mPlayerTransform == null) {
            PlayerBase playerBase = PlayerManager.GetInstance().GetLocalPlayerBase();
            if (playerBase != null) {
                mPlayerTransform = playerBase.transform;
            }
        }

        if (mPlayerTransform != null) {
            if (TrackPosition) {
                transform.position = mPlayerTransform.position + LocalOffset;
            }

            if (TrackRotation) {
                transform.rotation = mPlayerTransform.rotation;
            }
        }
	}
}
