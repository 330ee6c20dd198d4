/*
 * Applies random positional jitter to a camera position. Events named in the ShakeData entries
 * start or stop a shake, and AddCameraShake offsets the position it is given and counts down the
 * timer. The active shake and its timer are static, so all instances share one shake and each new
 * start replaces the current one.
 */
using UnityEngine;
using System;

public class CameraShake : MonoBehaviour, IEventListener
{
	public CameraShakeData[] ShakeData;
	
	private static CameraShakeData mCameraShakeData = null;
	private static float mCameraShakeTimer = 0;
	
	[Serializable]
	public class CameraShakeData
	{
		public float XShake;
		public float YShake;
		
		public string StartOnEvent;
		public string EndOnEvent;
		public float ShakeTime;
		
	}
	
	// Use this for initialization
	void Start () 
	{
		RegisterEvents();
	}
	
	void OnDestroy()
	{
		RemoveEvents();
	}
	
	//shake to be added
	public static void StartCameraShake( CameraShakeData csd )
	{
		mCameraShakeData = csd;
		// A ShakeTime of zero or less makes the shake last until StopCameraShake is called.
		mCameraShakeTimer = mCameraShakeData.ShakeTime;
	}
	
	public static void StopCameraShake()
	{
		mCameraShakeData = null;
	}
	
	public static Vector3 AddCameraShake( Vector3 camPos  )
	{
		if( mCameraShakeData != null )
		{
			// Each call draws fresh offsets within plus or minus XShake and YShake.
			camPos.x += UnityEngine.Random.Range( -mCameraShakeData.XShake, mCameraShakeData.XShake );
			camPos.y += UnityEngine.Random.Range( -mCameraShakeData.YShake, mCameraShakeData.YShake );	
			
			//constant shake until it stops
			if( mCameraShakeData.ShakeTime > 0 )
			{
				// The timer only advances when AddCameraShake is called, since the countdown
				// happens here.
				mCameraShakeTimer -= Time.deltaTime;
				if( mCameraShakeTimer < 0 )
				{
					mCameraShakeData = null;
				}
			}
		}
		
		return camPos;
	}
	
	void RegisterEvents()
	{
		if( ShakeData != null )
		{
			foreach( CameraShakeData csd in ShakeData )
			{
				EventManager.GetInstance().AddListener( csd.StartOnEvent, this );
				EventManager.GetInstance().AddListener( csd.EndOnEvent, this );
			}
		}
	}
	
	void RemoveEvents()
	{
		if( ShakeData != null )
		{
			foreach( CameraShakeData csd in ShakeData )
			{
				EventManager.GetInstance().RemoveListener( csd.StartOnEvent, this );
				EventManager.GetInstance().RemoveListener( csd.EndOnEvent, this );
			}
		}
	}
	
	public void OnEvent( string eventString, string userData )
	{
		if ( ShakeData != null )
		{
			foreach( CameraShakeData csd in ShakeData )
			{
				// Every entry is checked, so one event can match several entries, and the last
				// matching start or stop in the array decides the result.
				if( csd.StartOnEvent == eventString )
				{
					StartCameraShake( csd );
				}
				else if( csd.EndOnEvent == eventString )
				{
					StopCameraShake();
				}
			}
		}
	}
}
