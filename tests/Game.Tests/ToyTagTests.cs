using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class ToyTagTests : Engine
    {
        private const ulong kSerial = 0x1122334455667788UL;

        private List<DalnoviaWrapper.eMessage> mMessages = new List<DalnoviaWrapper.eMessage>();
        private DalnoviaWrapper mWrapper;

        // Runs the wrapper as ToyManager does, one update a frame, until it reports the message.
        private void RunUntil(DalnoviaWrapper wrapper, DalnoviaWrapper.eMessage message)
        {
            mMessages.Clear();
            for (int i = 0; i < 300 && !mMessages.Contains(message); i++)
            {
                Frames(1);
                wrapper.update();
            }
            Assert.Contains(message, mMessages);
        }

        // A fresh wrapper connects, finds the toy on the pad and reads its pages.
        private ToyNfcTag ReadToyOnPad()
        {
            DalnoviaWrapper wrapper = new DalnoviaWrapper();
            wrapper.initialize();
            wrapper.setDelegates((message, tag) => mMessages.Add(message));
            wrapper.connect();
            RunUntil(wrapper, DalnoviaWrapper.eMessage.TagDataRead);
            mWrapper = wrapper;
            return wrapper.getCurrentToy();
        }

        [Fact]
        public void RecordWrittenToAToyIsReadBackFromTheBaseStation()
        {
            // The wrapper writes its state to GameManager's debug text; the player's entitlement
            // gives a blank toy its owner.
            GameObject managerGO = new GameObject("GameManager");
            managerGO.SetActive(false);
            FieldInfo managerField = typeof(GameManager).GetField("sInstance", BindingFlags.NonPublic | BindingFlags.Static);
            object oldManager = managerField.GetValue(null);
            managerField.SetValue(null, managerGO.AddComponent<GameManager>());
            GameSingletons.CreateSingleton();
            try
            {
                int toyType = (int)ToyManager.eToy.Hanuman;
                DalnoviaControllerAPI.PlaceToy(kSerial, toyType);

                ToyNfcTag tag = ReadToyOnPad();
                Assert.Equal(toyType, tag.ToyType);
                Assert.Equal(PlayerEntitlement.GetPlayerEntitlement().GetOwnerId(), tag.OwnerId);
                // The new record goes to the toy with the next commit.
                mWrapper.commitDataToTag();
                RunUntil(mWrapper, DalnoviaWrapper.eMessage.TagDataWriteEnd);

                // Changed values make the tag dirty again, so the next commit writes them.
                tag.XP = 123456;
                tag.Coins = 7890;
                tag.AttacksOwned = 0x0B;
                tag.setVanityItemInSlot(0, 5);
                tag.setVanityItemInSlot(2, 300);
                mWrapper.commitDataToTag();
                RunUntil(mWrapper, DalnoviaWrapper.eMessage.TagDataWriteEnd);
                Assert.False(tag.isAnyDataPageDirty());

                // The toy lifted and placed again is read by a fresh wrapper from the base station.
                DalnoviaControllerAPI.LiftToy();
                DalnoviaControllerAPI.PlaceToy(kSerial, toyType);
                ToyNfcTag read = ReadToyOnPad();

                Assert.True(ToyId.compare(tag.Id, read.Id));
                Assert.Equal(tag.OwnerId, read.OwnerId);
                Assert.Equal(123456, read.XP);
                Assert.Equal(7890, read.Coins);
                Assert.Equal(0x0B, read.AttacksOwned);
                Assert.Equal(5, read.getVanityItemInSlot(0));
                Assert.Equal(0, read.getVanityItemInSlot(1));
                Assert.Equal(300, read.getVanityItemInSlot(2));
            }
            finally
            {
                DalnoviaControllerAPI.LiftToy();
                DalnoviaControllerAPI.disconnectFromDevice();
                managerField.SetValue(null, oldManager);
            }
        }

        [Fact]
        public void DigitalToyRecordIsRestoredFromItsSavedBytes()
        {
            // As ToyManager saves a digital toy (getAllData) and loads it into a fresh template tag.
            GameSingletons.CreateSingleton();
            int toyType = (int)ToyManager.eToy.Rama;
            ToyNfcTag saved = ToyNfcTag.debugCreateTag(toyType, ToyId.eToyCategory.kDigitalToy, 0x0B, 123456, (byte)toyType);
            saved.Coins = 7890;
            saved.setVanityItemInSlot(1, 300);

            ToyNfcTag loaded = ToyNfcTag.debugCreateTag(toyType, ToyId.eToyCategory.kDigitalToy, 1, 0, (byte)toyType);
            loaded.setAllData(saved.getAllData());

            Assert.Equal(123456, loaded.XP);
            Assert.Equal(7890, loaded.Coins);
            Assert.Equal(0x0B, loaded.AttacksOwned);
            Assert.Equal(300, loaded.getVanityItemInSlot(1));
        }
    }
}
