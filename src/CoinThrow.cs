/*
 * Flings the object in a random direction between minDirection and maxDirection at a random speed
 * between minSpeed and maxSpeed, with a random starting rotation. Each frame it then applies
 * gravity, and it destroys itself after mLifetime seconds.
 */
using UnityEngine;

public class CoinThrow : MonoBehaviour {
	public float gravity = 3.0f;
	public float mLifetime = 3.0f;
	
	public Vector3 minDirection;
	public Vector3 maxDirection;
	public float minSpeed;
	public float maxSpeed;
	
	private Vector3 mVelocity;
	private Vector3 mOriginalRotation;
	
	void Awake() {
		// The direction is normalised, so only the speed range sets how fast it flies.
		mVelocity = new Vector3(
			Random.value * (maxDirection.x - minDirection.x) + minDirection.x,
			Random.value * (maxDirection.y - minDirection.y) + minDirection.y,
			Random.value * (maxDirection.z - minDirection.z) + minDirection.z
		).normalized * (
			Random.value * (maxSpeed - minSpeed) + minSpeed
		);
		
		gameObject.transform.localRotation = Quaternion.Euler(Random.insideUnitSphere * 180);
	}
	
	// Update is called once per frame
	void Update () {
		mVelocity.y -= gravity * Time.deltaTime;
		
		gameObject.transform.position += mVelocity * Time.deltaTime;

		mLifetime -= Time.deltaTime;
		if (mLifetime <= 0) {
			Destroy(gameObject);
		}
	}
}
