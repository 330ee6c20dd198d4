/*
 * Drives an Animator on a bare hero object through one bow attack and back to idle, stepping
 * frames and checking the current, next and transition states. The clip's shoot event reaches the
 * test through a custom trigger registered on the HitBoxController, which records each event's
 * time.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class AnimatorTests : Engine
    {
        [Fact]
        public void ABoolStartsTheAttackWhoseClipEventShootsThenItEndsBackInIdle()
        {
            // Sets up the engine loop with the test data folder and the fixture's data path before
            // any object is made.
            EngineLoop.Configure(Path.Combine(RepoRoot(), "tests", "Game.Tests", "Data"), mDataPath);
            GameObject hero = new GameObject("Hero");
            HitBoxController hitBoxes = hero.AddComponent<HitBoxController>();
            Animator animator = hero.AddComponent<Animator>();
            animator.controller = "Animators/hero";
            List<float> shots = new List<float>();
            // Each call appends its event time, so the final assert checks both how often and when
            // the event fired.
            hitBoxes.registerCustomTriggerFunction("shoot", (eventName, eventTime) => shots.Add(eventTime));

            animator.SetBool("DefaultAttack", true);
            Frames(1);
            Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Base Layer.bow_attack_shoot_a"));

            // Let go of the attack: the clip plays out (0.8 s), shooting at 0.22 s, then fades to idle.
            animator.SetBool("DefaultAttack", false);
            Frames(25);
            Assert.True(animator.IsInTransition(0));
            // The next state is matched by the hash of its full path, which includes the layer
            // name.
            Assert.Equal(Animator.StringToHash("Base Layer.idle"), animator.GetNextAnimatorStateInfo(0).fullPathHash);
            Frames(4);
            Assert.False(animator.IsInTransition(0));
            Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("idle"));
            // Exactly one shot at 0.22 is expected, so an event that fires twice, or at another
            // time, fails here.
            Assert.Equal(new float[] { 0.22f }, shots);
        }
    }
}
