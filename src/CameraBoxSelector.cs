/*
 * Lazily builds one shared trigger object and moves it on request. The object is kinematic and
 * gravity-free, carries a box collider and sits on the "CameraBoxTrigger" layer. SetPosition does
 * nothing until CreateCameraBoxTriggerGO has run.
 */
using UnityEngine;

public class CameraBoxSelector : MonoBehaviour
{
	static GameObject mCameraBoxTriggerGO = null;
	
	public static void CreateCameraBoxTriggerGO()
	{
		if(mCameraBoxTriggerGO == null)
		{
			mCameraBoxTriggerGO = new GameObject();
			mCameraBoxTriggerGO.name = "_CameraBoxTrigger";
			mCameraBoxTriggerGO.layer = LayerMask.NameToLayer("CameraBoxTrigger");
			Rigidbody rb = mCameraBoxTriggerGO.AddComponent<Rigidbody>();
			rb.useGravity = false;
			rb.isKinematic = true;
			BoxCollider bc = mCameraBoxTriggerGO.AddComponent<BoxCollider>();
		}
	}
	
	public static void SetPosition( Vector3 pos )
	{
		if( mCameraBoxTriggerGO != null )
		{
			mCameraBoxTriggerGO.transform.localPosition = pos;
		}
	}
}
