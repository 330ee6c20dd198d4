using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using LogicSystem;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class EnemyTests : Engine
    {
        static readonly FieldInfo sCurTask = typeof(EnemyBase).GetField("mCurTask", BindingFlags.NonPublic | BindingFlags.Instance);

        PlayerBase mHero;
        // The task types each enemy has run to their end (left done, not aborted).
        Dictionary<LogicCore, HashSet<string>> mFinished = new Dictionary<LogicCore, HashSet<string>>();
        Dictionary<LogicCore, Task> mRunning = new Dictionary<LogicCore, Task>();

        // Rama in Palace1, as the README's example starts a level.
        Host.Player PlayPalace1()
        {
            Host.Player player = PlayLevel("place rama", "Palace1");
            mHero = PlayerManager.GetInstance().GetLocalPlayerBase();
            return player;
        }

        static LogicCore Spawned(string name)
        {
            return GameObject.Find(name + "_Spawned").GetComponent<LogicCore>();
        }

        // An enemy a level scene would place itself, as the scene places it.
        static LogicCore Place(string prefab, float x, float z)
        {
            GameObject go = (GameObject)UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/Characters/" + prefab),
                new Vector3(x, 0.0f, z), Quaternion.identity);
            return go.GetComponent<LogicCore>();
        }

        // Runs frames, noting the tasks each enemy runs to their end.
        void Run(float seconds)
        {
            for (int i = 0; i < Mathf.RoundToInt(seconds / Host.Player.kFrameSeconds); i++)
            {
                Host.Player.Frames(1);
                foreach (LogicCore core in UnityEngine.Object.FindObjectsOfType<LogicCore>())
                {
                    Task task = (Task)sCurTask.GetValue(core);
                    Task was;
                    if (mRunning.TryGetValue(core, out was) && was != task && was != null && was.done())
                    {
                        if (!mFinished.ContainsKey(core))
                        {
                            mFinished[core] = new HashSet<string>();
                        }
                        mFinished[core].Add(was.GetType().Name);
                    }
                    mRunning[core] = task;
                }
            }
        }

        bool Finished(LogicCore core, string task)
        {
            return mFinished.ContainsKey(core) && mFinished[core].Contains(task);
        }

        void AssertFinished(LogicCore core, string task)
        {
            Assert.True(Finished(core, task), core.name + " ran to its end only " +
                (mFinished.ContainsKey(core) ? string.Join(", ", mFinished[core]) : "nothing"));
        }

        // A touch where the object shows on the screen: on the ground the hero walks there, on an enemy he attacks it.
        static void Touch(Host.Player player, Vector3 at)
        {
            Vector3 screen = Camera.main.WorldToScreenPoint(at);
            player.Do("touch " + screen.x + " " + screen.y);
        }

        static int Pickups(Pickup.eType type)
        {
            return Array.FindAll(UnityEngine.Object.FindObjectsOfType<Pickup>(), p => p.meType == type).Length;
        }

        // Every idle state type, each run to its end by an enemy whose data uses it; the ones far from the hero idle
        // undisturbed, the others (directed walk, turret, follow) need a hero near.
        [Fact]
        public void EachIdleTaskRunsToItsEndForAnEnemyWhoseDataUsesIt()
        {
            Host.Player player = PlayPalace1();
            player.Do("spawn Basic Melee Asura 60 0");
            player.Do("spawn Fire Dungeon Basic Bow 60 30");
            player.Do("spawn Fire Dungeon Conjuror 60 60");
            player.Do("spawn Fire Dungeon Horde Guard -60 40");
            player.Do("spawn Basic Asura Sword 60 -30");
            // The patrol route its level gives the sword asura; a patrol walks to each waypoint by Task_DirectedWalk.
            LogicCore patroller = Spawned("Basic Asura Sword");
            WayPointSet route = new GameObject("route").AddComponent<WayPointSet>();
            route.mWayPoints = new Transform[] { new GameObject("a").transform, new GameObject("b").transform };
            route.mWayPoints[0].position = new Vector3(50.0f, 0.0f, -30.0f);
            route.mWayPoints[1].position = new Vector3(50.0f, 0.0f, -40.0f);
            patroller.mWayPointSets = new WayPointSet[] { route };
            LogicCore caller = Place("fire_dungeon_guard_bow_purple_spawner", -60.0f, 0.0f);
            LogicCore withering = Place("tree_slug_gen_3", -60.0f, -40.0f);
            LogicCore manthara = Place("manthara_npc", -12.0f, 6.0f);
            LogicCore fireJet = Place("fire_jet_head", -15.0f, -15.0f);
            LogicCore pet = Place("pet_basicmeleeenemy", 25.0f, 5.0f);

            Run(6.0f);
            AssertFinished(Spawned("Basic Melee Asura"), "Task_RandomWalk");
            AssertFinished(Spawned("Fire Dungeon Basic Bow"), "Task_Stationary");
            AssertFinished(Spawned("Fire Dungeon Conjuror"), "Task_Teleport");
            AssertFinished(Spawned("Fire Dungeon Horde Guard"), "Task_Horde");
            Assert.Equal(3, Array.FindAll(UnityEngine.Object.FindObjectsOfType<LogicCore>(), c => c.name.EndsWith("_Horde")).Length);
            AssertFinished(patroller, "Task_DirectedWalk");
            AssertFinished(manthara, "Task_DirectedWalk");
            AssertFinished(fireJet, "Task_Timer");
            AssertFinished(fireJet, "Task_Turret");
            AssertFinished(pet, "Task_Follow");
            AssertFinished(caller, "Task_Spawn");

            // The caller waits for its wave's end: its SpawnController raises the event once both guards are dead.
            Assert.False(Finished(caller, "Task_WaitForEvent"));
            Spawned("call_left").dieNow(false);
            Spawned("call_right").dieNow(false);
            Run(6.0f);
            AssertFinished(caller, "Task_WaitForEvent");
            // The last tree slug withers away (a death idle state) and drops its gold where it was.
            Assert.True(withering == null);
            Assert.Equal(2, Array.FindAll(UnityEngine.Object.FindObjectsOfType<Pickup>(),
                p => p.meType == Pickup.eType.kGoldCoin && p.transform.position.z < -20.0f).Length);
        }

        // Level mechanics a scene places: a tower far from the hero, a mace sentinel whose mace reaches him.
        [Fact]
        public void ATowerThrowsFireballsAndSendsItsWaveAndASentinelWindsUpAndStrikes()
        {
            PlayPalace1();
            UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/Characters/enemy_tower"), new Vector3(80.0f, 0.0f, 0.0f),
                Quaternion.identity);
            GameObject sentinel = (GameObject)UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/Characters/sentinel"),
                new Vector3(0.0f, 0.0f, 5.0f), Quaternion.LookRotation(Vector3.back));
            Animator mace = sentinel.GetComponent<Animator>();

            // The hero, standing where the mace comes down, is hit as it appears; it winds up for its 2 s start delay,
            // swings (the mace already out), rests 2 s, winds up again and strikes him anew.
            Run(1.0f);
            int health = (int)mHero.GetCurrentHealthPercentage();
            Assert.True(mace.GetCurrentAnimatorStateInfo(0).IsName("wind_up"));
            Run(1.5f);
            Assert.True(mace.GetCurrentAnimatorStateInfo(0).IsName("attack"));
            Run(5.5f);
            Assert.True(mace.GetCurrentAnimatorStateInfo(0).IsName("attack"));
            Assert.True(mHero.GetCurrentHealthPercentage() < health);

            Assert.NotNull(GameObject.Find("tower_fireball(Clone)"));
            Assert.NotNull(GameObject.Find("gate_Spawned"));
        }

        [Theory]
        [InlineData("Basic Melee Asura", "Task_MeleeAttack", 3, 2)]
        [InlineData("Fire Dungeon Basic Bow", "Task_RangeAttack", 3, 2)]
        [InlineData("Special Asura Flier", "Task_DashAttack", 3, 2)]
        public void ASpawnedEnemyWalksUpAttacksReactsToHitsDiesAndDrops(string name, string attack, int gold, int experience)
        {
            Host.Player player = PlayPalace1();
            player.Do("spawn " + name + " 0 -22");
            LogicCore enemy = Spawned(name);
            Run(12.0f);

            Assert.InRange(Vector3.Distance(enemy.transform.position, mHero.transform.position), 0.0f, 19.0f);
            Assert.True(Finished(enemy, attack));
            Assert.True(mHero.GetCurrentHealthPercentage() < 100);

            // A first touch walks; the next, on the enemy, sets the hero's arrows on it until it dies.
            Touch(player, mHero.transform.position + Vector3.forward);
            Run(0.5f);
            Touch(player, enemy.GetComponent<Collider>().bounds.center);
            for (float t = 0.0f; enemy.miHealth == enemy.miMaxHealth && t < 3.0f; t += Host.Player.kFrameSeconds)
            {
                Run(Host.Player.kFrameSeconds);
            }
            Assert.InRange(enemy.miHealth, 1, enemy.miMaxHealth - 1);
            Assert.Equal("Task_HitReactBehavior", sCurTask.GetValue(enemy).GetType().Name);
            for (float t = 0.0f; enemy.miHealth > 0 && t < 20.0f; t += 0.5f)
            {
                Run(0.5f);
            }
            AssertFinished(enemy, "Task_HitReactBehavior");
            Assert.Equal("Task_Death", sCurTask.GetValue(enemy).GetType().Name);
            Run(1.2f);
            Assert.True(enemy == null);
            Assert.Equal(gold, Pickups(Pickup.eType.kGoldCoin));
            Assert.Equal(experience, Pickups(Pickup.eType.kExperience));
        }
    }
}
