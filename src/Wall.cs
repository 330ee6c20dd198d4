/*
 * Logs the name of each object that starts colliding with it.
 */
using UnityEngine;

public class Wall : MonoBehaviour {
	
	void OnCollisionEnter(Collision other){
		Debug.Log(other.gameObject.name);

	}
}
