/*
 * On entering the jog loop state, it resets events on the visibility and hitbox controllers given
 * through initialize. Each controller is skipped while it is still null, so the state runs
 * unchanged without them.
 */
using UnityEngine;

public class RamaAnimStateBehavior_JogLoop : StateMachineBehaviour
{ 
    private VisibilityController mVisibilityController;
    private HitBoxController mHitboxController;

    public void initialize(VisibilityController vc, HitBoxController hc)
    {
        mVisibilityController = vc;
        mHitboxController = hc;
    }
    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (mVisibilityController != null)
        {
            mVisibilityController.resetAllEvents();
        }
        if (mHitboxController != null)
        {
            mHitboxController.resetAllEvents();
        }
    }

}
