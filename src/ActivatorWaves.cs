using UnityEngine;

/// <summary>
/// Runs the activators in order. The next one starts when every target of the current one has
/// been switched on and is inactive again, or is destroyed, and this object destroys itself after
/// the last.
/// </summary>
public class ActivatorWaves : Triggerable 
{
	public Activator[] mActivators;
	private NetworkView mNetworkView;
	private bool mbOn;
	private int mCurrentActivator = -1;

	// Use this for initialization
	void Start () 
	{
		mNetworkView = this.gameObject.GetComponent<NetworkView> ();
	}

	void NextWave()
	{
		mCurrentActivator++;
		if (mCurrentActivator < mActivators.Length) 
		{
			mActivators[mCurrentActivator].OnTriggerSwitchEnter();
		} 
		else 
		{
			mbOn = false;
			GameObject.Destroy (gameObject);
		}
	}
	// Update is called once per frame
	void Update ()
	{
		// With no activators it never advances and never destroys itself.
		if (mActivators.Length == 0)
			return;
		
		if (mbOn)
		{
			if (mCurrentActivator == -1)
			{
				NextWave();
			}
			else
			{
				if (mActivators[mCurrentActivator].AreAllDead())
				{
					NextWave();
				}
			}
		}
	}

	#region implemented abstract members of Triggerable
	public override void OnTriggerSwitchEnter ()
	{
		mbOn = true;
	}
	public override void OnTriggerSwitchExit ()
	{
		// Exiting pauses the waves but keeps the current wave index.
		mbOn = false;
	}
	public override NetworkView GetNetworkView ()
	{
		return mNetworkView;
	}
	#endregion
}
