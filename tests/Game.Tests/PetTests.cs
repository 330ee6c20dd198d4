using System;
using LogicSystem;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // An eagle the pets room sold and equipped (pet.eagle.*.data: saveid), out with Rama in Palace1, attacking as its logic
    // info and its attack info (Pets/pet.attack.info) give it, at level 1.
    public class PetTests : InLevel
    {
        void PlayWithPet(int saveID)
        {
            PlayPalace1();
            PlayerEntitlement.GetPlayerEntitlement().EntitlePet(saveID);
            mHero.EquipPet(saveID);
            Host.Player.Wait(1.0f);
        }

        // An enemy spawned 8 ahead of the hero.
        LogicCore SpawnEnemy()
        {
            Vector3 at = mHero.transform.position;
            mPlayer.Do("spawn Basic Melee Asura " + at.x + " " + (at.z - 8.0f));
            return Array.Find(UnityEngine.Object.FindObjectsOfType<LogicCore>(), core => core.miHealth > 0 && core.GetComponent<Pet>() == null);
        }

        // The red eagle finds the enemy within its attack's range and drops a bomb on it, which bursts after its death
        // timer and takes the eagle's damage (damage 1, 10) off the enemy.
        [Fact]
        public void AnEquippedRedEaglesBombHurtsAnEnemyInALevel()
        {
            PlayWithPet(1);
            mHero.SetInvincible(true);
            LogicCore enemy = SpawnEnemy();
            int health = enemy.miHealth;
            bool bombed = false;
            for (float t = 0.0f; t < 3.0f && enemy.miHealth == health; t += 0.1f)
            {
                Host.Player.Wait(0.1f);
                bombed |= UnityEngine.Object.FindObjectsOfType<PetEagleBombProjectile>().Length > 0;
            }
            Assert.True(bombed);
            Assert.Equal(health - 10, enemy.miHealth);
        }

        // The green eagle's heal orb circles it until the hero has lost more than its heal percent (heal 1, 30), then
        // flies to him and heals him by that percent.
        [Fact]
        public void TheGreenEaglesOrbHealsTheHeroOnceHeHasLostItsPercentOfHealth()
        {
            PlayWithPet(2);
            // An enemy's blow of 44 (less his armor of 4) where he stands.
            Blow(mHero, 44);
            Assert.Equal("60 / 100", Label("Player1Health Bar/HealthText"));
            Host.Player.Wait(3.0f);
            Assert.Equal("90 / 100", Label("Player1Health Bar/HealthText"));
        }

        // The yellow eagle's shot marks the enemy; killed while marked, it drops the eagle's gold (golddrop 1, 5) in
        // coins of 1 beside its own three of 5, and all of it comes to the hero.
        [Fact]
        public void AnEnemyTheYellowEagleMarkedDropsItsGoldWhenKilled()
        {
            PlayWithPet(3);
            mHero.SetInvincible(true);
            LogicCore enemy = SpawnEnemy();
            Host.Player.Wait(1.5f);
            WalkTo(mHero.transform.position + Vector3.forward, 0.5f);
            WalkTo(enemy.GetComponent<Collider>().bounds.center, 0.0f);
            for (float t = 0.0f; t < 10.0f && enemy.miHealth > 0; t += 0.1f)
            {
                Host.Player.Wait(0.1f);
            }
            // Its drops fall once it has played its death.
            Host.Player.Wait(1.5f);
            Assert.Equal(5, Array.FindAll(UnityEngine.Object.FindObjectsOfType<Pickup>(), p => p.meType == Pickup.eType.kGoldCoin && p.miValue == 1).Length);
            Host.Player.Wait(5.0f);
            Assert.Equal(20, mHero.GetNumCoins());
        }
    }
}
