/*
 * On entering this Animator state, it resets the events of whichever visibility and hitbox
 * controllers initialize has passed in. Before initialize is called both are null, so entering the
 * state does nothing.
 */
using UnityEngine;

public class RamaAnimStateBehavior_Idle : StateMachineBehaviour
{
    private VisibilityController mVisibilityController;
    private HitBoxController mHitboxController;

    public void initialize (VisibilityController vc, HitBoxController hc)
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
