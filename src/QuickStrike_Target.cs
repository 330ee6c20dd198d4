/*
 * Holds one strike target, either a live enemy tracked through its transform or a fixed position,
 * and answers where it is now and whether it can still be struck.
 */
using UnityEngine;
using LogicSystem;

public class QuickStrike_Target
{
    public LogicCore mEnemy;
    public Transform mTransform;
    public Vector3 mPos;
    public bool mbEndPos;
    public bool mbJustAPosition;
    public float mDistanceSqToStartPos;

    public Vector3 getCurrentPos()
    {
        if (mEnemy != null)
        {
            // When an enemy is set, mTransform is read instead of mPos, so the two fields are
            // expected to be set together.
            return mTransform.position;
        }
        return mPos;
    }

    public bool isValid()
    {
        if (mEnemy != null)
        {
            return !mEnemy.IsDead() && mEnemy.IsTargetable();
        }
        return mbJustAPosition;
    }

    public QuickStrike_Target clone()
    {
        QuickStrike_Target target = new QuickStrike_Target();
        // Copies fields one by one; the enemy and transform references are shared with the
        // original, not duplicated.
        target.mEnemy = mEnemy;
        target.mTransform = mTransform;
        target.mPos = mPos;
        target.mbEndPos = mbEndPos;
        target.mbJustAPosition = mbJustAPosition;
        target.mDistanceSqToStartPos = mDistanceSqToStartPos;
        return target;
    }
}
