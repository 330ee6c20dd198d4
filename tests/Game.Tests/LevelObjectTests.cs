using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The level objects a level's scene places, placed as it would in Palace1 with Rama: right of the start (left on
    // the screen), out of the end area's way.
    public class LevelObjectTests : InLevel
    {
        // An object with a trigger box on the ground.
        static GameObject Box(string name, Vector3 at, Vector3 size)
        {
            GameObject go = new GameObject(name);
            go.transform.position = at;
            BoxCollider box = go.AddComponent<BoxCollider>();
            box.isTrigger = true;
            box.size = size;
            return go;
        }

        static GameObject Child(GameObject parent, string name)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        // A foot switch of the floor: it raises its event and tells its targets each time the hero steps on it.
        static TriggerSwitch Switch(string name, Vector3 at, string onEnter, params Triggerable[] targets)
        {
            TriggerSwitch trigger = Host.SceneBuilder.Area(null, name, at, new Vector3(2.0f, 4.0f, 2.0f), onEnter, null)
                .GetComponent<TriggerSwitch>();
            trigger.mTriggerOnlyOnce = false;
            trigger.mTargets = targets;
            return trigger;
        }

        // The hero's health as the HUD shows it.
        static int Health()
        {
            return int.Parse(Label("Player1Health Bar/HealthText").Split('/')[0]);
        }

        static string Messages()
        {
            return Label("MessageWindow/MessageLabel");
        }

        [Fact]
        public void AKeyAnEnemyDropsFliesIntoTheNearestLockedGateAndOpensIt()
        {
            PlayPalace1();
            GameObject gate = Box("Gate", new Vector3(-20.0f, 0.0f, 0.0f), new Vector3(6.0f, 4.0f, 2.0f));
            gate.layer = LayerMask.NameToLayer("LockedGate");
            GameObject closed = Child(gate, "closed");
            GameObject open = Child(gate, "open");
            LockedGate locked = gate.AddComponent<LockedGate>();
            locked.Stages = new GameObject[] { closed, open };
            locked.OpenedByKeys = true;
            locked.EnableLayerOnUnlock = -1;
            Host.Player.Frames(1);
            Assert.True(closed.activeSelf);
            Assert.False(open.activeSelf);

            Pickup.SpawnPickup(1, Resources.Load<GameObject>("Prefabs/Items/PickupGateKey"), new Vector3(-5.0f, 3.0f, 0.0f), Quaternion.identity);
            PickupGateKey key = UnityEngine.Object.FindObjectOfType<PickupGateKey>();
            // It bounces out and comes to rest a unit above the ground, its trail behind it.
            Host.Player.Wait(1.8f);
            Assert.InRange(key.transform.position.y, 1.0f, 1.2f);
            Assert.Equal(1, key.transform.childCount);
            // Then it flies to the gate, from its full size.
            Vector3 rest = key.transform.position;
            while (key.transform.position == rest)
            {
                Host.Player.Frames(1);
            }
            Assert.Equal(Vector3.one, key.transform.localScale);
            Host.Player.Wait(2.0f);
            Assert.True(key == null);
            Assert.False(closed.activeSelf);
            Assert.True(open.activeSelf);
        }

        [Fact]
        public void ASwitchTheHeroStepsOnSetsOffItsTargetsAndItsEvent()
        {
            PlayPalace1();
            GameObject bars = new GameObject("bars");
            bars.transform.position = new Vector3(-15.0f, 0.0f, -6.0f);
            TriggerableGate gate = new GameObject("Gate").AddComponent<TriggerableGate>();
            gate.Gate = bars.transform;
            Switch("Lever", new Vector3(10.0f, 0.0f, 0.0f), "event_palace1_gate_open", gate);

            Host.Player.Wait(1.0f);
            Assert.Equal(0.0f, bars.transform.position.y);
            WalkTo(new Vector3(10.0f, 0.0f, 0.0f), 4.0f);
            Assert.Equal(-10.0f, bars.transform.position.y, 3);
            Assert.Contains("The gate is open", Messages());
        }

        // Three tiles, two of one pattern: stepping on two that differ resets them, two of the pattern drop its
        // reward, once.
        [Fact]
        public void AFloorPatternSolvedGivesItsReward()
        {
            PlayPalace1();
            FloorPatternPuzzle puzzle = new GameObject("Puzzle").AddComponent<FloorPatternPuzzle>();
            puzzle.transform.position = new Vector3(12.0f, 0.0f, -6.0f);
            puzzle.ResetEvent = "palace1_pattern_reset";
            puzzle.LockEvent = "palace1_pattern_lock";
            FloorPatternPuzzle.Reward reward = new FloorPatternPuzzle.Reward();
            reward.ID = 1;
            reward.MaxCount = 1;
            Pickup.ItemDrop coins = new Pickup.ItemDrop();
            coins.prefab = Resources.Load<GameObject>("Prefabs/Items/PickupGoldCoin");
            coins.count = 3;
            reward.mItemDrops.Add(coins);
            puzzle.Rewards = new FloorPatternPuzzle.Reward[] { reward };
            Vector3[] at = { new Vector3(10.0f, 0.0f, 0.0f), new Vector3(10.0f, 0.0f, 8.0f), new Vector3(10.0f, 0.0f, -8.0f) };
            int[] ids = { 1, 2, 1 };
            for (int i = 0; i < 3; i++)
            {
                GameObject tile = new GameObject("Tile" + i);
                FloorPatternPuzzlePiece piece = tile.AddComponent<FloorPatternPuzzlePiece>();
                piece.ID = ids[i];
                piece.Puzzle = puzzle;
                piece.ResetEvent = puzzle.ResetEvent;
                piece.LockEvent = puzzle.LockEvent;
                Switch("TileSwitch" + i, at[i], null, piece);
            }

            WalkTo(at[0], 3.0f);
            WalkTo(at[1], 3.0f);
            Assert.Empty(UnityEngine.Object.FindObjectsOfType<Pickup>());
            // Back across the first tile to the third.
            WalkTo(at[2], 5.0f);
            Host.Player.Wait(3.0f);
            Assert.Equal(15, PlayerEntitlement.GetPlayerEntitlement().GetCoins());
            WalkTo(at[0], 3.0f);
            WalkTo(at[2], 5.0f);
            Assert.Empty(UnityEngine.Object.FindObjectsOfType<Pickup>());
            Assert.Equal(15, PlayerEntitlement.GetPlayerEntitlement().GetCoins());
        }

        // A floor gate of fire on its own cycle: it opens, hurts the hero standing in it once its hit box comes on,
        // closes (its flames shrinking over its closing time, hurting no more) and opens again.
        [Fact]
        public void AFloorHazardHurtsTheHeroOnItsCycle()
        {
            PlayPalace1();
            GameObject hazard = new GameObject("FireGate");
            hazard.transform.position = new Vector3(10.0f, 0.0f, 0.0f);
            GameObject flames = Child(hazard, "flames");
            GameObject hitBox = Box("HitBox", Vector3.zero, new Vector3(4.0f, 4.0f, 4.0f));
            hitBox.transform.SetParent(hazard.transform, false);
            hitBox.layer = LayerMask.NameToLayer("EnemyProjectile");
            hitBox.AddComponent<HitBox>();
            FloorHazardGate gate = hazard.AddComponent<FloorHazardGate>();
            gate.PreStartDelay = 4.0f;
            gate.OpeningDuration = 0.5f;
            gate.OpenDuration = 2.0f;
            gate.ClosingDuration = 2.0f;
            gate.HitBoxDelayFrames = 3;
            gate.RepeatHitDelay = 5.0f;
            gate.Visual = flames.transform;
            gate.VisualStartScale = new Vector3(1.0f, 0.0f, 1.0f);

            WalkTo(hazard.transform.position, 3.0f);
            Assert.Equal(100, Health());
            List<int> health = new List<int>();
            List<float> flameHeight = new List<float>();
            for (int i = 0; i < 8 * 30; i++)
            {
                Host.Player.Frames(1);
                health.Add(Health());
                flameHeight.Add(flames.transform.localScale.y);
            }
            // The first hit comes as the hit box comes on, the next one cycle later (opening, open, closing: 4.5 s);
            // half through the closing the flames are down to under half their height.
            int first = health.FindIndex(h => h < 100);
            int hit = 100 - health[first];
            int second = health.FindIndex(h => h < 100 - hit);
            Assert.InRange(second - first, 130, 140);
            Assert.Equal(100 - 2 * hit, health[second]);
            Assert.Equal(100 - 2 * hit, health[health.Count - 1]);
            Assert.InRange(flameHeight[first + 87], 0.2f, 0.4f);
        }

        // A teleport circle: the hero walks onto it, the circle's effect flashes and he stands at its far end.
        [Fact]
        public void ATeleporterMovesTheHeroToItsOtherEnd()
        {
            PlayPalace1();
            GameObject destination = new GameObject("TeleportExit");
            destination.transform.position = new Vector3(-30.0f, 0.0f, 20.0f);
            Teleporter teleporter = Box("Teleporter", new Vector3(10.0f, 0.0f, 0.0f), new Vector3(3.0f, 4.0f, 3.0f)).AddComponent<Teleporter>();
            teleporter.TeleportLocation = destination;
            teleporter.UseFireEffect = true;

            WalkTo(teleporter.transform.position, 3.0f);
            Host.Player.Wait(10.0f);
            Assert.InRange(Vector3.Distance(destination.transform.position, mHero.transform.position), 0.0f, 0.5f);
            Assert.True(GameManager.GetInstance().GetGameInput().gameObject.activeInHierarchy);
        }

        // Palace1's gate cut-scene: the hero walks into its start; the HUD offers to skip it, and a skip raises at once
        // what its recording holds (GameData/CutScenes/palace1_gate.txt): the gate opens and says so.
        [Fact]
        public void ASkippedCutSceneReplaysItsRecordedEvents()
        {
            PlayPalace1();
            GameObject gate = new GameObject("Gate");
            GameObject closed = Child(gate, "closed");
            GameObject open = Child(gate, "open");
            LockedGate locked = gate.AddComponent<LockedGate>();
            locked.Stages = new GameObject[] { closed, open };
            locked.OpenedByEvents = new string[] { "event_palace1_gate_open" };
            locked.EnableLayerOnUnlock = -1;
            SkipCutScene skip = new GameObject("GateCutScene").AddComponent<SkipCutScene>();
            skip.StartEvent = "cutscene_palace1_gate_start";
            skip.EndEvent = "cutscene_palace1_gate_end";
            skip.CutSceneName = "palace1_gate";
            // The scene starts the cut-scene's camera and HUD on its start event.
            EventRetrigger relay = new GameObject("GateCutSceneRelay").AddComponent<EventRetrigger>();
            EventRetrigger.EventRetriggerData onStart = new EventRetrigger.EventRetriggerData();
            onStart.ListenForEvent = skip.StartEvent;
            onStart.TriggerEvents = new string[] { HUDWindow.kEventToggleCutSceneHUDOn };
            relay.EventsToRetrigger = new EventRetrigger.EventRetriggerData[] { onStart };
            Switch("GateCutSceneStart", new Vector3(10.0f, 0.0f, 0.0f), skip.StartEvent);

            WalkTo(new Vector3(10.0f, 0.0f, 0.0f), 3.0f);
            Assert.False(open.activeSelf);
            Assert.True(UIManager.GetInstance().GetHUDWindow().IsCutScenePlaying());
            Host.Player.Tap("SkipCutscene");
            Host.Player.Wait(3.0f);
            Assert.True(open.activeSelf);
            Assert.Contains("The gate is open", Messages());
            Assert.Null(GameObject.Find("SkipCutscene"));
            Assert.False(UIManager.GetInstance().GetHUDWindow().IsCutScenePlaying());
        }
    }
}
