/*
 * Shows one child stage object at a time and steps through Stages in order. Each stage waits
 * either for OpenByEvent or for its own animation to end, as StageTriggers says. Reaching the last
 * stage fires TriggerEventOnEnd once, stops the listener and freezes the gate.
 */
using UnityEngine;

public class PalaceGate : MonoBehaviour, IEventListener
{
	public enum TriggerType
	{
		Event			= 0,
		AnimationEnd	= 1,
	}
	
	public GameObject[] Stages;
	public TriggerType[] StageTriggers;
	public string OpenByEvent;
	public string TriggerEventOnEnd;
	
	/// <summary>
	/// Index of the visible stage. It only increases, and SyncStage clamps it to the last stage.
	/// </summary>
	private int						mCurrentStageIndex;
	private bool					mFinished;
	private bool					mPlayingAnim;
	private NetworkView 			mNetworkView;
	
	void Start()
	{
		mNetworkView = gameObject.GetComponent< NetworkView >();
		AddEvents();
		
		// Default every stage to being advanced by the event
		if ( ( StageTriggers == null || StageTriggers.Length == 0 ) && Stages != null )
		{
			StageTriggers = new TriggerType[ Stages.Length ];
			for ( int i = 0; i < Stages.Length; i++ )
			{
				StageTriggers[i] = TriggerType.Event;
			}
		}
		
		SyncStage();
	}
	
	void AddEvents()
	{
		EventManager.GetInstance().AddListener( OpenByEvent, this );
	}
	
	void RemoveEvents()
	{
		EventManager.GetInstance().RemoveListener( OpenByEvent, this );
	}
	
	void Update()
	{
		// An AnimationEnd stage moves on only if PlayAnimationRecurse reported that an animation
		// started and Utils now finds none playing.
		if ( mPlayingAnim && StageTriggers[mCurrentStageIndex] == TriggerType.AnimationEnd && !Utils.IsAnimationPlayingRecurse( Stages[mCurrentStageIndex] ) )
		{
			mPlayingAnim = false;
			mCurrentStageIndex ++;
			SyncStage();
		}
	}
	
	public void OnEvent( string eventString, string userData )
	{
		// The event is ignored while the current stage is waiting for its animation instead.
		if ( eventString == OpenByEvent && StageTriggers[mCurrentStageIndex] == TriggerType.Event )
		{
			mCurrentStageIndex ++;
			SyncStage();
		}
	}
	
	void SyncStage()
	{
		if ( !mFinished )
		{
			// Deactivate all stages
			foreach ( GameObject stage in Stages )
			{
				stage.SetActive( false );
			}
			
			// The clamp makes extra advances past the end land on the last stage instead of
			// indexing out of range.
			if ( mCurrentStageIndex >= Stages.Length )
			{
				mCurrentStageIndex = Stages.Length - 1;
				
			}
			Stages[mCurrentStageIndex].SetActive(true);
			mPlayingAnim = Utils.PlayAnimationRecurse( Stages[mCurrentStageIndex] );


			
			// With a single stage, this branch runs from Start, so the gate finishes at once.
			// mFinished turns every later SyncStage into a no-op.
			if ( mCurrentStageIndex == Stages.Length - 1 )
			{
				mFinished = true;
				EventManager.GetInstance().TriggerEvent( TriggerEventOnEnd, string.Empty );
				RemoveEvents();
			}
		}	
		
	}
}
