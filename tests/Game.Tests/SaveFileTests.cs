/*
 * Tests how saves are written to and read from disk. SerializeData values pass through
 * FileManager.Save and Load and are read back in the order they were added. A file that was never
 * saved loads as null. For each older profile format from 7 to 13, a profile is built and written
 * by that version's private save method. The current-version file is deleted and the game is
 * restarted. The test then checks which parts of the profile survive the upgrade.
 */
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class SaveFileTests : Engine
    {
        [Fact]
        public void SavedParamsReadBackInOrder()
        {
            // Parameters are appended one after another without keys, so the reads below must
            // request the same types in the same order.
            SerializeData data = new SerializeData();
            data.AddIntParam(42);
            data.AddStringParam("rama");
            data.AddBoolParam(true);
            data.AddFloatParam(1.5f);
            FileManager.Save("saves", "profile.dat", data);

            // Load receives "/saves/" with slashes while Save received "saves". Both must name the
            // same folder.
            SerializeData read = FileManager.Load("/saves/", "profile.dat");

            Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "saves", "profile.dat")));
            Assert.Equal(42, read.GetIntParam());
            Assert.Equal("rama", read.GetStringParam());
            Assert.True(read.GetBoolParam());
            Assert.Equal(1.5f, read.GetFloatParam());
        }

        [Fact]
        public void MissingSaveFileLoadsAsNull()
        {
            Assert.Null(FileManager.Load("saves", "none.dat"));
        }

        /// <summary>
        /// Each value selects which private SaveToFile method writes the old profile.
        /// </summary>
        [Theory]
        [InlineData(7)]
        [InlineData(8)]
        [InlineData(9)]
        [InlineData(10)]
        [InlineData(11)]
        [InlineData(12)]
        [InlineData(13)]
        public void AnOlderProfileIsUpgradedKeepingWhatItsFormatHolds(int version)
        {
            // The profile as that version's game wrote it: Sita bought and played, two levels done, a pet, shards, coins.
            StartGame();
            PlayerEntitlement old = PlayerEntitlement.GetPlayerEntitlement();
            old.EntitleDigitalToy(ToyManager.eToy.Sita);
            ToyManager.GetInstance().PlaceDigitalToy(ToyManager.eToy.Sita);
            ToyManager.GetInstance().GetCurrentToyTag().XP = 500;
            old.SetLevelProgress(2);
            old.EntitlePet(2);
            old.AddPetExperience(2, 50);
            old.AddGemShard(Pickup.eType.kGemShardHealth, 3);
            old.SetCoins(1234);
            // Reflection builds the method name from the version, for example SaveToFile9 for
            // version 9. The method is a non-public instance method called on the live profile.
            typeof(PlayerEntitlement).GetMethod("SaveToFile" + version, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(old, null);
            File.Delete(PlayerEntitlement.GetSaveFileName(PlayerEntitlement.kVersion));

            // The next start finds only that file.
            EngineLoop.Reset();
            // Resetting the loop and starting a new program makes the profile load from disk again
            // rather than from memory.
            NewProgram();
            StartGame();
            PlayerEntitlement upgraded = PlayerEntitlement.GetPlayerEntitlement();
            // The upgrade removes the old-version file and leaves a file in the current format.
            Assert.False(File.Exists(PlayerEntitlement.GetSaveFileName(version)));
            Assert.True(File.Exists(PlayerEntitlement.GetSaveFileName(PlayerEntitlement.kVersion)));
            Assert.True(upgraded.OwnsDigitalToy(ToyManager.eToy.Sita));
            // XP is held on the placed toy's tag, so Sita must be placed again before it can be
            // read.
            ToyManager.GetInstance().PlaceDigitalToy(ToyManager.eToy.Sita);
            Assert.Equal(500, ToyManager.GetInstance().GetCurrentToyTag().XP);
            Assert.Equal(2, upgraded.GetLevelMaxProgress());
            // Pets and gem shards from version 11 on, coins from 12 on.
            Assert.Equal(version >= 11, upgraded.IsPetOwned(2));
            Assert.Equal(version >= 11 ? 50 : 0, upgraded.GetPetExperience(2));
            Assert.Equal(version >= 11 ? 3 : 0, upgraded.GetGemShardCount(Pickup.eType.kGemShardHealth));
            // For example, version 11 keeps the pet (50 experience) and 3 shards but loads 0
            // coins. Version 12 also keeps the 1234 coins.
            Assert.Equal(version >= 12 ? 1234 : 0, upgraded.GetCoins());
        }
    }
}
