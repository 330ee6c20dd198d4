
/*
 * Keeps an enemy in a sleep state whose handler does nothing each frame, so the task runs until
 * abort is called. start clears the done flag and timeout and enters the sleeping state, during
 * which canAbort answers false. abort marks the task aborted and calls stop, which halts
 * navigation and switches to the done state; that handler sets the flag that done() reports and
 * update checks. The network state is only the target's id, restored through setup.
 */
namespace LogicSystem
{
    /// <summary>
    /// This class handles specific sleeping behaviors for monsters.
    /// </summary>
    public class Task_Sleep : Task
    {
      // States.
      const int	kState_Sleeping				=	0;

      // Transition states.
      const int kState_Done					=	6;

      UnityEngine.Animator	mAnimComponent;
      UnityEngine.NavMeshAgent mNavMeshAgent;
      UnityEngine.Transform mTransform;

      LogicCore	mLogicCore;

      // The done flag.
      bool		mbDone;
      // The was aborted flag.
      bool		mbWasAborted				=	false;
      EnemyLogicTypes.LogicInfo	mLogicInfo;
      /// <summary>
      /// Cleared in start; nothing in this class counts it down.
      /// </summary>
      float mfTimeout;

      public Task_Sleep()
      {
      }

      public void initialize(UnityEngine.Transform transform, UnityEngine.Animator anim, UnityEngine.NavMeshAgent navAgent, LogicCore logicCore, int id)
      {
        SetTaskID(id);

        mAnimComponent				=	anim;
        mNavMeshAgent				=	navAgent;
        mTransform					=	transform;
        mLogicCore				=	logicCore;
        mLogicInfo						=	mLogicCore.getLogicInfo();

        initAnimHelpers(mAnimComponent, mLogicCore.animatorDefaultStateNameHash());

        // Register handlers.
        registerStateHandler(kState_Sleeping, stateSleeping);
        registerStateHandler(kState_Done, stateDone);
      }

      public override byte[] GetTaskState()
      {
         // Writes only the target's network id, which is empty when there is no target.
         // SetTaskStateFromStream reads back that single string.
         mParamPacket.Clear();

         string netGUID					=	string.Empty;
         UnityEngine.Transform targetTransform = GetTargetTransform();

         if(targetTransform != null)
         {
            netGUID						=	PlayerManager.GetInstance().GetNetworkGUIDByTransform(targetTransform);
         }

         mParamPacket.AddStringParam(netGUID);

         return mParamPacket.GetStream();
      }

      public override void SetTaskStateFromStream(byte[] b)
      {
         mParamPacket.AddParamsFromStream(b);

         string netGUID				=	mParamPacket.GetStringParam();

         // An id with no matching player controller leaves the target null.
         PlayerController pc			=	PlayerManager.GetInstance().GetPlayerController(netGUID);

         UnityEngine.Transform playerXform	=	null;

         if(pc != null)
         {
            playerXform					=	pc.getPlayerTransform();
         }

         setup(playerXform);
      }

      public void setup(UnityEngine.Transform t)
      {
         SetTargetTransform(t);
      }

      public override string DebugStateDump()
      {
            return base.DebugStateDump() + " t: " + GetTargetTransform().gameObject.name + "\n";
      }

      public override void start()
      {
        base.start();

        // Resetting the flag lets the task run again after a previous stop.
        mbDone						=	false;

        // Cancel all timeouts.
        mfTimeout					=	0.0f;

        changeState(kState_Sleeping);
      }


      public override void update()
      {
        // Once the done state has run, update no longer calls the state handlers.
        if(!mbDone)
        {
          runStates();
        }
      }

      public override void abort()
      {
        mbWasAborted				=	true;
        stop();
      }

      public override bool done()
      {
        return mbDone;
      }

      public bool wasAborted()
      {
        return mbWasAborted;
      }

      public override bool canAbort()
      {
        // Abort is refused only while sleeping; in the done state it is allowed.
        return currentState() == kState_Sleeping ? false : true;
      }


      #region states
      /// <summary>
      /// Sleep State, waiting until something wakes us up.
      /// </summary>
      /// <param name="bFirstFrame">If set to <c>true</c> b first frame.</param>
      void stateSleeping(bool bFirstFrame)
      {
      }
      #endregion

      #region transitionstates

      /// <summary>
      /// Transition state.
      ///
      /// Clean up for state machine.
      /// </summary>
      /// <param name="bFirstFrame">If set to <c>true</c> b first frame.</param>
      void stateDone(bool bFirstFrame)
      {
        mbDone					=	true;
      }
      #endregion
      /// <summary>
      /// Sends no state message and leaves the animation parameter unchanged; it only halts
      /// navigation and moves to the done state.
      /// </summary>
      void stop()
      {
        mLogicCore.stopNavigation();

        changeState(kState_Done);
      }
    }
}
