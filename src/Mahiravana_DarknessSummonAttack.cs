/*
 * Summons a snake once the weapon's animation passes its fire time. The weapon fires, the snake
 * prefab spawns at the character, and the "mahiravana_snake_attack_poison" attack info's damage is
 * set from the local player's base damage. An appear effect follows, the animator control flag is
 * cleared, and the attack stops and waits for the animation to end. mbShootProjectile is set in
 * start and cleared on firing, so each start summons at most once.
 */
using UnityEngine;

class Mahiravana_DarknessSummonAttack : AttackScript
{
    private const int kState_Summon = 1;

    private GameObject mFxPrefab;
    private PlayerBase mPlayerBase;

    public override void initialize(Weapon weapon, Transform transform, Animator animComp, NavMeshAgent navAgent, GameObject weaponJoint)
    {
        base.initialize(weapon, transform, animComp, navAgent, weaponJoint);

        mFxPrefab = (GameObject)Resources.Load("Prefabs/Characters/mahiravana_snake");

        // Damage is based on the local player's base damage, not on this weapon's stats.
        mPlayerBase = PlayerManager.GetInstance().GetLocalPlayerController().getPlayerBase();

        mStateMachine.registerStateHandler(kState_Summon, stateSummon);
    }

    public override void start(GameObject enemy, Vector3 targetPos, bool bShootAtPos)
    {
        base.start(enemy, targetPos, bShootAtPos);

        mbShootProjectile = true;

        mStateMachine.changeState(kState_Summon);
		
		SoundBank.playSound(mTransform.position, 91, 1.0f, false);
    }

    private void stateSummon(bool bFirstFrame)
    {
        if (inAnimState(mWeapon.miAnimState) && mbShootProjectile)
        {
            float t = normalizedTime();

            // For example, a fire time of 0.5 fires on the first frame at or past the middle of
            // the clip.
            if ( t >= mWeapon.mAttackInfo.mProjectileFireTime)
            {
                fireWeapon(Vector3.zero, true);

                Vector3 offset = new Vector3(0.0f, 0.0f, 0.0f);

                Vector3 pos = offset + mTransform.position;

                GameObject go = Utils.spawnOneShotPrefab(mFxPrefab
                                                    , pos
                                                    , 0.0f);

                if ( go != null )
                {
                    // The damage is set only when a snake actually spawned and the attack info is
                    // found.
                    AttackInfo attackInfo = AttackInfo.GetAttackInfo("mahiravana_snake_attack_poison");

                    if (attackInfo != null)
                    {
                        int bulletDamage = mPlayerBase.GetBaseDamage();
                        // The cast truncates: base 33 with multiplier 1.5 gives 49.5, stored as
                        // 49.
                        attackInfo.mDamage = (int)(bulletDamage * attackInfo.mBaseDamageMultiplier);
                    }
                }

                mbShootProjectile = false;

                Utils.spawnOneShotPrefab(EffectManager.getEffectPrefab("mahiravana_snake_appear_fx")
                                                    , pos
                                                    , Vector3.zero
                                                    , 4.0f);


                mAnimComponent.SetBool( mWeapon.mControlParam, false );

                stop();
                // stop runs before the switch to the wait state.
                mStateMachine.changeState(kStateWaitForAnimToEnd);
            }
        }
    }
}
