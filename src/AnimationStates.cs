/*
 * Holds Animator hash codes for state paths and bare names, each computed once by initialize with
 * Animator.StringToHash so other code can compare or pass ints instead of strings. Until
 * initialize runs, every hash field is zero, so all of them compare equal to one another and to
 * any zero hash. It therefore has to be called before any field is checked against an
 * AnimatorStateInfo or handed to an Animator. The two float constants are fixed at compile time
 * and do not depend on initialize.
 */
using UnityEngine;

public class AnimationStates
{
    public const float kBowAttackSimpleShootProjectileTime = 0.22f;
    public const float kAnimationEndTime = 0.97f;
    public static int sBowAttackCharge;
    public static int sBowAttackChargeFreeze;
    public static int sSuperAttackCharge;
    public static int sIdle;
    public static int sWalk;
    public static int sHitReact;
    public static int sHitReact1;
    public static int sPunchAttack;
    public static int sDashAttackDash;
    public static int sAsuraSwipeRightAttack;
    public static int sAsuraSwipeLeftRightAttack;
    public static int sAsuraDeath;
    public static int sAsuraBoulderThrowAttack;
    public static int sAsuraFireballAttack;
    public static int sAsuraFly;
    public static int sHanumanGroundSlam;
    public static int sHanumanSuperAttackShockwave;
    public static int sHanumanSuperAttackShockwaveEnd;
    public static int sHanumanBonusTornadoAttack;
    public static int sHanumanTornadoAttackBegin;
    public static int sHanumanTornadoAttackLoop;
    public static int sHanumanTornadoAttackEnd;
    public static int sPlayerIntro;
    public static int sJatayuStaffAttack;
    public static int sJatayuStaffShoot;
    public static int sJatayuSuperAttack;

    public static int sAnimationState;

    public static int sMeleeEnemyDeath;
    public static int sMeleeEnemyHitReact;
    public static int sMeleeEnemySuperHitReact;
    public static int sMeleeEnemyHitReactType;

    public static int sAsuraMidBossFireBreatheLoop;
    public static int sAsuraMidBossFireBreatheEnd;
    public static int sAsuraMidBossOverheadAttack;
    public static int sAsuraMidBossOverheadAttackLoop;
    public static int sAsuraMidBossChargeAttack;
    public static int sAsuraMidBossChargeAttackLoop;
    public static int sBowAttackSimple = 0;
    public static int sDefaultAttack;
    public static int sAttack1;
    public static int sAttack2;
    public static int sAttack3;
    public static int sAttack4;
    public static int sAttack5;
    public static int sSummonAttack;
    public static int sAsuraHeavySwipe;

    /// <summary>
    /// Each hash comes from the exact string given, so a state that is renamed or moved to another
    /// layer in the Animator Controller no longer matches its field. Full paths such as "Base
    /// Layer.idle" are the form AnimatorStateInfo.fullPathHash is computed from, so these fields
    /// are meant to be compared with that value, not with the short name hash.
    /// </summary>
    public static void initialize ()
    {
        sBowAttackSimple = Animator.StringToHash("Base Layer.bow_attack_shoot_a");

        sIdle = Animator.StringToHash("Base Layer.idle");
        sWalk = Animator.StringToHash("Base Layer.walk");
        sBowAttackCharge = Animator.StringToHash("Base Layer.bow_attack_2_charge");
        sBowAttackChargeFreeze = Animator.StringToHash("Base Layer.bow_attack_4_charge");
        sHitReact = Animator.StringToHash("Base Layer.hit_react");
        sHitReact1 = Animator.StringToHash("Base Layer.hit_react_1");
        sPunchAttack = Animator.StringToHash("Base Layer.punch_loop");
        sDashAttackDash = Animator.StringToHash("Base Layer.charge_attack_dash_pose");
        sAsuraSwipeRightAttack = Animator.StringToHash("Base Layer.swipe_right");
        sAsuraDeath = Animator.StringToHash("Base Layer.death");
        sAsuraSwipeLeftRightAttack = Animator.StringToHash("Base Layer.swipe_left_right");
        sAsuraBoulderThrowAttack = Animator.StringToHash("Base Layer.throw_boulder");
        sAsuraFireballAttack = Animator.StringToHash("Base Layer.fly_shoot_fireball");
        sAsuraFly = Animator.StringToHash("Base Layer.fly");
        sSuperAttackCharge = Animator.StringToHash("Base Layer.super_attack_charge");
        sAsuraMidBossOverheadAttack = Animator.StringToHash("Base Layer.overhead_attack");
        sAsuraMidBossFireBreatheLoop = Animator.StringToHash("Base Layer.fire_breathe_loop");
        sAsuraMidBossFireBreatheEnd = Animator.StringToHash("Base Layer.fire_breathe_end");
        // The same path string is hashed again for sJatayuStaffShoot below, so the two fields hold
        // equal values and a check against either one matches the same state.
        sAsuraMidBossChargeAttack = Animator.StringToHash("Base Layer.charge_attack");
        sAsuraMidBossChargeAttackLoop = Animator.StringToHash("Base Layer.charge_attack_loop");
        sHanumanGroundSlam = Animator.StringToHash("Base Layer.ground_slam");
        sHanumanSuperAttackShockwave = Animator.StringToHash("Base Layer.super_attack_shockwave");
        sHanumanSuperAttackShockwaveEnd = Animator.StringToHash("Base Layer.super_attack_end");
        sHanumanBonusTornadoAttack = Animator.StringToHash("Base Layer.bonus_tornado_attack");
        sHanumanTornadoAttackBegin = Animator.StringToHash("Base Layer.tornado_attack_begin");
        sHanumanTornadoAttackLoop = Animator.StringToHash("Base Layer.tornado_attack_loop");
        sHanumanTornadoAttackEnd = Animator.StringToHash("Base Layer.tornado_attack_end");
        sJatayuStaffAttack = Animator.StringToHash("Base Layer.staff_attack");
        // Same string as sAsuraMidBossChargeAttack, so in any comparison this field and that one
        // cannot be told apart.
        sJatayuStaffShoot = Animator.StringToHash("Base Layer.charge_attack");
        sJatayuSuperAttack = Animator.StringToHash("Base Layer.super_attack");
        sPlayerIntro = Animator.StringToHash("Base Layer.intro");
        sAsuraHeavySwipe = Animator.StringToHash("Base Layer.heavy_swing_attack");

        // Hashed from a bare name with no layer prefix, so this is not a state-path hash and is
        // not meant for comparison with fullPathHash.
        sAnimationState = Animator.StringToHash("AnimationState");

        // These four are also bare names without "Base Layer.", like sAnimationState, so they
        // follow the same rule and are not state-path hashes.
        sMeleeEnemyDeath = Animator.StringToHash("Death");
        sMeleeEnemyHitReact = Animator.StringToHash("HitReact");
        sMeleeEnemySuperHitReact = Animator.StringToHash("SuperHitReact");
        sMeleeEnemyHitReactType = Animator.StringToHash("HitReactType");
        // The attack loop entries return to full "Base Layer." paths and are compared the same way
        // as the state hashes above.
        sDefaultAttack = Animator.StringToHash("Base Layer.default_attack_loop");
        sAttack1 = Animator.StringToHash("Base Layer.attack_1_loop");
        sAttack2 = Animator.StringToHash("Base Layer.attack_2_loop");
        sAttack3 = Animator.StringToHash("Base Layer.attack_3_loop");
        sAttack4 = Animator.StringToHash("Base Layer.attack_4_loop");
        sAttack5 = Animator.StringToHash("Base Layer.attack_5_loop");
        sSummonAttack = Animator.StringToHash("Base Layer.summon_attack");
    }
}
