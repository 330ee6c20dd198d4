/*
 * Points the engine loop at the test data folder and loads the Gate prefab from it. It checks that
 * the prefab file resolved references to child objects, other prefabs and the prefab itself, a
 * layer mask, a vector, and nested text arrays, and that an unset string is left empty rather than
 * null.
 */
using System.IO;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class PrefabFileTests : Engine
    {
        public PrefabFileTests()
        {
            // xUnit runs the constructor before each test, so every Resources.Load below reads
            // from tests/Game.Tests/Data.
            EngineLoop.Configure(Path.Combine(RepoRoot(), "tests", "Game.Tests", "Data"), mDataPath);
        }

        [Fact]
        public void PrefabFileSetsAssetsArraysVectorsNestedObjectsAndDefaults()
        {
            GameObject prefab = Resources.Load<GameObject>("Prefabs/Gate");

            LockedGate gate = prefab.GetComponent<LockedGate>();
            Assert.Same(prefab.transform.Find("Open").gameObject, gate.Stages[2]);
            Assert.Empty(gate.OpenedByEnemies);
            TriggerSwitch trigger = prefab.transform.Find("Switch").GetComponent<TriggerSwitch>();
            Assert.Same(Resources.Load<GameObject>("Prefabs/Other").GetComponent<Triggerable>(), trigger.mTargets[0]);
            Assert.Equal(LayerMask.GetMask("Player", "GroundPlane"), (int)trigger.mTriggerLayerMask);
            // The pickup's effect points back at the prefab root, so a self-reference must resolve
            // to the same loaded object.
            Assert.Same(prefab, prefab.transform.Find("Pickup").GetComponent<Pickup>().mPickupFx);
            NPC guide = prefab.transform.Find("Guide").GetComponent<NPC>();
            Assert.Equal(new Vector3(1, 0, 2.5f), guide.PlayerTalkPosition);
            Assert.Equal(new string[] { "Hello", "Bye" }, guide.TextDatas[0].Texts);
            Assert.Equal(new string[] { "Again" }, guide.TextDatas[1].Texts);
            // An unset field reads as the empty string, not null.
            Assert.Equal("", guide.TextDatas[1].EventToEnable);
        }
    }
}
