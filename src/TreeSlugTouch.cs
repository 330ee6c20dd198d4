/*
 * Makes two touching slug cores die together once both are past a grace period after spawning,
 * with only one of them spawning SpawnObject in their place.
 */
using UnityEngine;
using LogicSystem;

public class TreeSlugTouch : MonoBehaviour 
{
	private const string kSlugDeathEvent = "slug_die_now";
		
	public float InvincibleWhenSpawnedFor = 1;
	public LogicCore Parent;
	public GameObject SpawnObject;
	public Vector3 SpawnOffset;

	private bool mbSendDieNowEvent = true;
	private string mDieNowEvent;
	private float mfTimer;
	
	
	void Start()
	{
		if (Parent != null)
		{
			mDieNowEvent = Parent.setDieNowEvent(kSlugDeathEvent, true);		
		}
		
		// Grace period in seconds; Update counts it down and OnTriggerEnter ignores touches until
		// it reaches zero.
		mfTimer = InvincibleWhenSpawnedFor;
	}
	
	void Update()
	{
		if (mbSendDieNowEvent && mfTimer > 0)
		{
			mfTimer -= Time.deltaTime;
		}
	}	
			
	protected void OnTriggerEnter(Collider other) 
	{
		if(Parent != null && mbSendDieNowEvent && mfTimer <= 0)
		{
			if (other.tag == "TreeSlugCore")
			{				
				TreeSlugTouch TouchScript = other.GetComponent<TreeSlugTouch>();
				// Nothing happens while the other slug is still in its grace period. Both
				// colliders receive this callback, but the first to run clears mbSendDieNowEvent
				// on both slugs, so the second fails the check above and only one spawn occurs.
				if (TouchScript != null && TouchScript.mbSendDieNowEvent && TouchScript.mfTimer > 0)
				{
					return;
				}
				dieNow(true);

				if (TouchScript != null)
				{
					TouchScript.dieNow(false);
				}
			}
		}
	}
	
	public void dieNow(bool bSpawnLargerWorm)
	{
		// This flag limits death to once: the death event fires a single time and any later call
		// does nothing.
		if (mbSendDieNowEvent)
		{
			EventManager.GetInstance().TriggerEvent(mDieNowEvent, null);		
			mbSendDieNowEvent = false;
			
			if (bSpawnLargerWorm)
			{
				// The spawn sits at the parent's position plus SpawnOffset with the parent's
				// rotation, gets the same grace period, and then takes on the parent's owner id.
				LogicCore logicCore = Utils.SpawnLogicCore(SpawnObject, Parent.transform.position + SpawnOffset, InvincibleWhenSpawnedFor, Parent.name + "_Spawned", Parent.transform.localEulerAngles);
				if (logicCore != null && Parent != null)
				{
					logicCore.setOwnerInstanceId(Parent.getOwnerInstanceId());
				}
			}
		}
	}
}
