using System.IO;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class SaveFileTests : Engine
    {
        [Fact]
        public void SavedParamsReadBackInOrder()
        {
            SerializeData data = new SerializeData();
            data.AddIntParam(42);
            data.AddStringParam("rama");
            data.AddBoolParam(true);
            data.AddFloatParam(1.5f);
            FileManager.Save("saves", "profile.dat", data);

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
    }
}
