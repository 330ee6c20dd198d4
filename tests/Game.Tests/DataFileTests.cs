/*
 * Tests that DataFileParser reads text data files into the game's static registries: character
 * records in CharacterData, and behaviours and logic info in EnemyLogicTypes. Each test parses one
 * or more files named by a path under GameData/ and then queries those registries. The constructor
 * first points EngineLoop at the repository's tests/Game.Tests/Data folder.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class DataFileTests : Engine
    {
        /// <summary>
        /// xUnit creates a new instance for every test, so this configuration runs again before
        /// each one.
        /// </summary>
        public DataFileTests()
        {
            EngineLoop.Configure(Path.Combine(RepoRoot(), "tests", "Game.Tests", "Data"), mDataPath);
        }

        [Fact]
        public void CharacterRecordIsRegisteredFromItsDataFile()
        {
            // On a device whose locale writes decimal commas, the files' decimal points still read as points.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            new DataFileParser().parseTextFile("GameData/parser.characters.txt");

            CharacterData lakshmana = CharacterData.GetCharacterData(ToyManager.eToy.Lakshmana);
            Assert.Equal("Lakshmana", lakshmana.mName);
            Assert.Equal(ToyManager.eToyClass.Hero, lakshmana.mToyClass);
            // The 1.5 component shows the decimal point was honoured even though the current
            // culture was set to German just before parsing.
            Assert.Equal(new Vector3(1.5f, 2, 3), lakshmana.mPortraitOffset);
        }

        [Fact]
        public void BlockLeftOpenByOneFileDoesNotSpillIntoTheNext()
        {
            // One parser instance reads both files, so any block state left over from the first
            // file would be visible when the second is parsed.
            DataFileParser parser = new DataFileParser();
            parser.parseTextFile("GameData/parser.open.txt");
            parser.parseTextFile("GameData/parser.after.txt");

            CharacterData indrajit = CharacterData.GetCharacterData(ToyManager.eToy.Indrajit);
            Assert.Equal("Indrajit", indrajit.mName);
            // The null sprite name shows Indrajit's record took nothing from the second file.
            Assert.Null(indrajit.mPortraitSpriteName);
            // GetCharacterData throws for a toy that was never registered, so Anjana from the
            // second file was not registered.
            Assert.Throws<KeyNotFoundException>(() => CharacterData.GetCharacterData(ToyManager.eToy.Anjana));
        }

        [Fact]
        public void BehavioursListEveryIdleStateNamedOnTheirLine()
        {
            new DataFileParser().parseTextFile("GameData/parser.behaviours.txt");

            // The four lists come from four separate registries, each keyed by the behaviour name
            // written in the file.
            List<List<EnemyLogicTypes.IdleState>> lists = new List<List<EnemyLogicTypes.IdleState>>
            {
                EnemyLogicTypes.sIntroBehaviors["parsertest_intro"].mIdleStates,
                EnemyLogicTypes.sIdleBehaviors["parsertest_idle"].mIdleStates,
                EnemyLogicTypes.sAttackBehaviors["parsertest_attack"].mIdleStates,
                EnemyLogicTypes.sFollowBehaviors["parsertest_follow"].mIdleStates
            };
            foreach (List<EnemyLogicTypes.IdleState> states in lists)
            {
                // ConvertAll turns the states into their names, and the comparison is ordered, so
                // both names must appear in file order.
                Assert.Equal(new[] { "parsertest_a", "parsertest_b" }, states.ConvertAll(state => state.mName));
            }
        }

        [Fact]
        public void LogicInfoBlockClosesAtItsEnd()
        {
            new DataFileParser().parseTextFile("GameData/parser.logicinfo.txt");

            // The name line after the first block's end renames nothing, and the second block opens and registers.
            Assert.Equal("parsertest_first", EnemyLogicTypes.sLogicInfoMap["parsertest_first"].mName);
            Assert.False(EnemyLogicTypes.sLogicInfoMap.ContainsKey("parsertest_renamed"));
            Assert.True(EnemyLogicTypes.sLogicInfoMap.ContainsKey("parsertest_second"));
        }
    }
}
