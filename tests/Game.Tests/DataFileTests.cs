using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class DataFileTests : Engine
    {
        public DataFileTests()
        {
            EngineLoop.Configure(Path.Combine(RepoRoot(), "tests", "Game.Tests", "Data"), mDataPath);
        }

        [Fact]
        public void CharacterRecordIsRegisteredFromItsDataFile()
        {
            new DataFileParser().parseTextFile("GameData/parser.characters.txt");

            CharacterData lakshmana = CharacterData.GetCharacterData(ToyManager.eToy.Lakshmana);
            Assert.Equal("Lakshmana", lakshmana.mName);
            Assert.Equal(ToyManager.eToyClass.Hero, lakshmana.mToyClass);
            Assert.Equal(new Vector3(1, 2, 3), lakshmana.mPortraitOffset);
        }

        [Fact]
        public void BlockLeftOpenByOneFileDoesNotSpillIntoTheNext()
        {
            DataFileParser parser = new DataFileParser();
            parser.parseTextFile("GameData/parser.open.txt");
            parser.parseTextFile("GameData/parser.after.txt");

            CharacterData indrajit = CharacterData.GetCharacterData(ToyManager.eToy.Indrajit);
            Assert.Equal("Indrajit", indrajit.mName);
            Assert.Null(indrajit.mPortraitSpriteName);
            Assert.Throws<KeyNotFoundException>(() => CharacterData.GetCharacterData(ToyManager.eToy.Anjana));
        }
    }
}
