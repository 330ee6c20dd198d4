/*
 * Judges a floor pattern. Pieces report their IDs through pieceWasActivated, and after SolvedCount
 * reports the puzzle counts as solved only if every report matched the first piece's ID. A solve
 * sends LockEvent, spawns the matching reward, waits kDelayTime and resets; a wrong pattern waits
 * half a second and resets. Reset sends ResetEvent, which pieces listening on the same name use to
 * clear themselves, zeroes the counters and returns to Active.
 */
using UnityEngine;
using System.Collections.Generic;

public class FloorPatternPuzzle : MonoBehaviour
{
	const float kDelayTime = 2.0f;
	
	const int kState_Active = 1;
	const int kState_Solved = 2;
	const int kState_Unsolved = 3;
	const int kState_Reset = 4;
	
	public string ResetEvent = null;
	public string LockEvent = null;

	StateMachine mStateMachine = new StateMachine();

	[System.Serializable]
	public class Reward
	{
		/// <summary>
		/// A reward is tied to a piece ID and can be handed out at most MaxCount times; with
		/// MaxCount 0 it is never given.
		/// </summary>
		public int ID = 0;
		public string EventName = null;

		public List<Pickup.ItemDrop> mItemDrops = new List<Pickup.ItemDrop>();

		public int MaxCount = 0;
		int GivenCount = 0;
		
		public int getGivenCount()	{ return GivenCount; }
		public bool canGive()	{ return GivenCount < MaxCount; }
		public void incGivenCount()	
		{
			GivenCount++;
			GivenCount = Mathf.Min(GivenCount, MaxCount); 
		}
	}
	public Reward[] Rewards;
	public Transform RewardPosition = null;

	public int SolvedCount = 2;
	int miFirstPieceID = 0;
	int miNumPiecesActivated = 0;
	int miNumSamePiecesActivated = 0;
	float mfTimer = 0.0f;

	void Start()
	{
		mStateMachine.registerStateHandler(kState_Active, onStateActive);
		mStateMachine.registerStateHandler(kState_Solved, onStateSolved);
		mStateMachine.registerStateHandler(kState_Unsolved, onStateUnsolved);
		mStateMachine.registerStateHandler(kState_Reset, onStateReset);

		mStateMachine.changeState(kState_Active);
	}

	void Update()
	{
		mStateMachine.runStates();
	}

	void onStateActive(bool bFirstFrame)
	{
		if (bFirstFrame)
		{
		}
	}

	void onStateSolved(bool bFirstFrame)
	{
		if (bFirstFrame)
		{
			EventManager.GetInstance().TriggerEvent(LockEvent, null);
			mfTimer = kDelayTime;

			// Drop pickups
			Reward pr = findReward(miFirstPieceID);
			// Only the first piece's ID picks the reward. If no entry matches, nothing is spawned,
			// but the puzzle still resets.
			if (pr != null)
			{
				if (pr.canGive())
				{
					pr.incGivenCount();
					Vector3 pos = (RewardPosition != null) ? RewardPosition.position : transform.position;
					Pickup.SpawnPickups(pr.mItemDrops.ToArray(), pos, Quaternion.identity);

					// Fire reward event for this specific piece
					if (string.IsNullOrEmpty(pr.EventName) == false)
					{
						EventManager.GetInstance().TriggerEvent(pr.EventName, null);
					}
				}
			}
		}

		mfTimer -= Time.deltaTime;
		if (mfTimer <= 0.0f)
		{
			mStateMachine.changeState(kState_Reset);
		}
	}

	void onStateUnsolved(bool bFirstFrame)
	{
		if (bFirstFrame)
		{
			// Short pause before resetting a wrong pattern; no LockEvent is sent, but pieces
			// stepped on meanwhile are ignored until the reset clears the counters.
			mfTimer = 0.5f;
		}

		mfTimer -= Time.deltaTime;
		if (mfTimer <= 0.0f)
		{
			mStateMachine.changeState(kState_Reset);
		}
	}

	void onStateReset(bool bFirstFrame)
	{
		if (bFirstFrame)
		{
			EventManager.GetInstance().TriggerEvent(ResetEvent, null);
			miNumPiecesActivated = 0;
			miNumSamePiecesActivated = 0;
			// The reset state hands control back to Active in its own first frame, so it lasts a
			// single run.
			mStateMachine.changeState(kState_Active);
		}
	}

	public void pieceWasActivated(int id)
	{
		// Reports arriving after the count is reached are ignored until Reset clears the counters.
		if (miNumPiecesActivated >= SolvedCount)
		{
			return;
		}

		if (miNumPiecesActivated == 0)
		{
			miFirstPieceID = id;
		}
		
		if (id == miFirstPieceID)
		{
			miNumSamePiecesActivated++;
		}

		miNumPiecesActivated++;
		// Example with SolvedCount 2: IDs 3 then 3 give two matches and Solved, while 3 then 5
		// give one match out of two and Unsolved.
		if (miNumSamePiecesActivated >= SolvedCount)
		{
			mStateMachine.changeState(kState_Solved);
		}
		else if (miNumPiecesActivated >= SolvedCount)
		{
			mStateMachine.changeState(kState_Unsolved);
		}
	}

	Reward findReward(int id)
	{
		Reward reward = null;
		// The first reward with a matching ID wins; null is returned when none matches.
		foreach (Reward r in Rewards)
		{
			if (r.ID == id)
			{
				reward = r;
				break;
			}
		}
		return reward;
	}
}
