/*
 * A switch that player projectiles wear down. Each hit on its trigger collider subtracts damage
 * from EnabledByHealth and shows the next of Stages. Update then steps further, one finished
 * animation at a time, up to a stage index worked out from the damage taken. A state machine moves
 * from Initial through Hittable to Finished, and Finished fires TriggerEventOnEnd, disables the
 * box collider, turns PlingController off and can enable a nav walkable mask. An optional pickup
 * is created in Start and carried from proxy to proxy, one proxy per stage.
 */
using UnityEngine;

public class PalaceSwitchPuzzle : MonoBehaviour
{
	public	GameObject				[]Stages;
	private	int						mCurrentStageIndex;
	/// <summary>
	/// Stage that currently holds the proxy's children, so SyncStage knows where to move them from.
	/// </summary>
	private int						mPreviousStageIndex;
	/// <summary>
	/// Highest stage the damage so far allows; Update catches up to it.
	/// </summary>
	private int						mMaxStageIndex;
	private NetworkView				mNetworkView;
	
	private StateMachine			mStateMachine = new StateMachine();
	private const int				kState_Initial	= 0;
	private const int				kState_Hittable	= 1;
	private const int				kState_Finished	= 2;
	
	public	int						EnabledByHealth;
	private int						mCurrentHealth;
	
	public	string					TriggerEventOnEnd;
	private BoxCollider				mBoxCollider;
	
	void Start()
	{
		mCurrentHealth = EnabledByHealth;
		mNetworkView = gameObject.GetComponent< NetworkView >();
		mBoxCollider = gameObject.GetComponent< BoxCollider >();
		
		mStateMachine.registerStateHandler( kState_Initial, OnStateInitial );
		mStateMachine.registerStateHandler( kState_Hittable, OnStateHittable );
		mStateMachine.registerStateHandler( kState_Finished, OnStateFinished );
		
		mStateMachine.changeState( kState_Initial );
		
		if(PickupPrefab != null){
			pickupGO = (GameObject)Instantiate(PickupPrefab);
			// SyncStage moves the pickup through PickupProxies, so each stage needs a proxy.
			Utils.Assert( Stages.Length == PickupProxies.Length, "Number of Proxies must equal number of Stages" );
		}
		
		SyncStage();
	}
	
	void Update()
	{
		if ( !Utils.IsAnimationPlayingRecurse( Stages[mCurrentStageIndex] ) )
		{
			// Advances one stage per finished animation until the health-derived maximum is
			// reached.
			if ( mMaxStageIndex > mCurrentStageIndex && mMaxStageIndex != mCurrentStageIndex )
			{ 
				mCurrentStageIndex ++;
				SyncStage();
			}
		}
		
		mStateMachine.runStates();	
	}
	
	void OnStateInitial( bool bFirstFrame )
	{
		if ( bFirstFrame )
		{
			mCurrentStageIndex = 0;
			SyncStage();
			
			if ( this.PlingController != null )
			{
				this.PlingController.Toggle( true );
			}
		}
	}
	
	void OnStateHittable( bool bFirstFrame )
	{
		if ( bFirstFrame )
		{
		}
	}
	
	void OnStateFinished( bool bFirstFrame )
	{
		if ( bFirstFrame )
		{
			mCurrentStageIndex = Stages.Length - 1;
			SyncStage();

			if ( this.PlingController != null )
			{
				this.PlingController.Toggle( false );
			}

			EventManager.GetInstance().TriggerEvent( TriggerEventOnEnd, string.Empty );
			mBoxCollider.enabled = false;
			
			if ( !string.IsNullOrEmpty( EnableNavLayerOnFinish ) )
			{
				GameSingletons.GetInstance().EnableWalkableMask( EnableNavLayerOnFinish );
			}
		}
	}
	
	bool IsFinished()
	{
		return ( mStateMachine.currentState() == kState_Finished );
	}
	
	void OnTriggerEnter( Collider other )
	{
		if ( !IsFinished() )
		{
			// An EnabledByHealth of zero or less makes the switch ignore every hit.
			if ( EnabledByHealth > 0 )
			{
				int layer = other.gameObject.layer;
			
				if ( layer == ObjectLayer.kPlayerProjectile )
				{
					if ( mStateMachine.currentState() == kState_Initial )
					{
						mStateMachine.changeState( kState_Hittable );
					}
					// Every hit shows the next stage at once, whatever the damage.
					mCurrentStageIndex ++;
					SyncStage();
			
					HitBox hitBox		= other.gameObject.GetComponent< HitBox >();
					// The cheat bonus from DebugCheats is added to every hit.
					int damage			= hitBox.GetDamage() + DebugCheats.addToPlayerDamage;
					mCurrentHealth   	-= damage;
					// Health at or below zero jumps straight to the last stage and finishes.
					if ( mCurrentHealth <= 0 )
					{
						mCurrentStageIndex = Stages.Length - 1;
						SyncStage();
						mStateMachine.changeState( kState_Finished );
					}
					
					// Spreads health evenly over the stages after the first. With EnabledByHealth
					// 10 and 6 stages, stepDiff is max(1, 10/5) = 2. Health 5 then gives a maximum
					// of (10-5)/2 = 2. With one stage, the inner Max avoids dividing by zero.
					int stepDiff 		= Mathf.Max( 1, EnabledByHealth / Mathf.Max( 1, Stages.Length - 1 ) );
					mMaxStageIndex 		= ( EnabledByHealth - mCurrentHealth ) / stepDiff;
					mMaxStageIndex 		= Mathf.Min( mMaxStageIndex, Stages.Length - 1 );
				}
			}
		}
	}
	
	void SyncStage()
	{
		if ( !IsFinished() )
		{
			
			// The clamp keeps the index inside Stages.
			if ( mCurrentStageIndex >= Stages.Length )
			{
				mCurrentStageIndex = Stages.Length - 1;
				
			}
			// Moves everything under the previous proxy to the current one, back to front because
			// reparenting shrinks the child list. Without a pickup the proxy array may be empty.
			if ( PickupProxies.Length > 0 )
			{
				for(int i = PickupProxies[mPreviousStageIndex].transform.childCount - 1; i >= 0; i--){
					PickupProxies[mPreviousStageIndex].transform.GetChild(i).parent = PickupProxies[mCurrentStageIndex].transform;
				}
			}
			
			// Deactivate all stages
			foreach ( GameObject stage in Stages )
			{
				stage.SetActive( false );
			}
			
			Stages[mCurrentStageIndex].SetActive(true);
			Utils.PlayAnimationRecurse( Stages[mCurrentStageIndex] );
			if ( PickupProxies.Length > 0 )
			{
				AttachPickupToStage(PickupProxies[mCurrentStageIndex]);
			}
			
			mPreviousStageIndex = mCurrentStageIndex;
			// Reaching the last stage through hits also finishes the puzzle, even if health
			// remains.
			if ( mCurrentStageIndex == Stages.Length - 1 )
			{
				mStateMachine.changeState( kState_Finished );
			}
		}
	}
	
	public GameObject 		PickupPrefab;
	GameObject pickupGO;
	public GameObject[] 		PickupProxies;
	public PlingController 		PlingController;
	
	/// <summary>
	/// Parents the pickup to the proxy and zeroes its local position, so it sits at the proxy's
	/// origin.
	/// </summary>
	void AttachPickupToStage( GameObject proxy )
	{
		if ( PickupPrefab != null && pickupGO != null )
		{
			pickupGO.transform.parent = proxy.transform;
			
			pickupGO.transform.localPosition = Vector3.zero;
		}
	}
	
	public string EnableNavLayerOnFinish;	
}
