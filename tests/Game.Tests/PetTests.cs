using System;
using LogicSystem;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // An eagle the pets room sold and equipped, in a level with Rama.
    public class PetTests : InLevel
    {
        // The red eagle's LogicCore finds the enemy within its attack's range and drops a bomb on it, which bursts after
        // its death timer and takes the eagle's damage at level 1 (pet.eagle.red.data: damage 1, 10) off the enemy.
        [Fact]
        public void AnEquippedRedEaglesBombHurtsAnEnemyInALevel()
        {
            PlayPalace1();
            mHero.SetInvincible(true);
            PlayerEntitlement.GetPlayerEntitlement().EntitlePet(1);
            mHero.EquipPet(1);
            Host.Player.Wait(1.0f);
            Vector3 at = mHero.transform.position;
            mPlayer.Do("spawn Basic Melee Asura " + at.x + " " + (at.z - 8.0f));
            LogicCore enemy = Array.Find(UnityEngine.Object.FindObjectsOfType<LogicCore>(), core => core.miHealth > 0 && core.GetComponent<Pet>() == null);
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
    }
}
