using System.Linq;
using Example;
using KinematicCharacterController;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

namespace Tests
{
    public class PlayerTests : Session
    {
        [Fact]
        public void GodModeHoldsOnTheLocalBodyAndOffClearsItOnTheBodyThatReplacedIt()
        {
            Open("Player");
            Click("God mode");
            CharacterBody first = Body;
            Assert.True(first.healthComponent.godMode);
            Click("Mechanic");
            Assert.NotSame(first, Body);
            Assert.True(Body.healthComponent.godMode);
            Click("God mode");
            Assert.False(Body.healthComponent.godMode);
        }

        [Fact]
        public void GodModeIsOnlyAppliedByTheHost()
        {
            NetworkServer.active = false;
            Open("Player");
            Click("God mode");
            Assert.False(Body.healthComponent.godMode);
        }

        [Fact]
        public void NoCooldownsRefillsSkillsAndClearsTheEquipmentCooldown()
        {
            Open("Equipment");
            Click("Signal Flare");
            Click("Player");
            GenericSkill utility = Body.skillLocator.AllSkills[1];
            utility.stock = 0;
            Assert.True(Body.equipmentSlot.Execute());
            Assert.Equal(30f, Body.equipmentSlot.cooldownTimer);

            Click("No cooldowns");
            Assert.Equal(2, utility.stock);
            Assert.Equal(0f, Body.equipmentSlot.cooldownTimer);
            utility.stock = 1;
            Host.Frames(1);
            Assert.Equal(2, utility.stock);
        }

        [Fact]
        public void FlyLiftsAndLowersTheBodyAtFlySpeedAndOffRestoresTheMotor()
        {
            Open("Player");
            Slide("Fly speed", 4f, 1f, 10f);
            Click("Fly");
            CharacterMotor motor = Body.characterMotor;
            Assert.Equal(1, motor.flightParameters.channeledFlightGranterCount);
            Assert.Equal(1, motor.gravityParameters.environmentalAntiGravityGranterCount);
            Assert.Equal(1f, motor.airControl);
            Assert.Equal(Body.maxJumpCount, motor.jumpCount);

            Host.Key(KeyCode.F2);
            Host.Hold(KeyCode.Space);
            Host.Frames(3);
            Host.Release(KeyCode.Space);
            Assert.Equal(new Vector3(0f, 4f, 0f), Body.inputBank.moveVector);
            float height = Body.transform.position.y;
            Assert.True(height > 0f);
            Host.Hold(KeyCode.LeftControl);
            Host.Frames(3);
            Host.Release(KeyCode.LeftControl);
            Assert.Equal(new Vector3(0f, -4f, 0f), Body.inputBank.moveVector);
            Assert.True(Body.transform.position.y < height);

            Open();
            Click("Fly");
            Assert.Equal(0, motor.flightParameters.channeledFlightGranterCount);
            Assert.Equal(0, motor.gravityParameters.environmentalAntiGravityGranterCount);
            Assert.Equal(0.25f, motor.airControl);
            Assert.Equal(0, motor.jumpCount);

            Click("Fly");
            Click("Mechanic");
            Assert.Equal(1, Body.characterMotor.flightParameters.channeledFlightGranterCount);
        }

        [Fact]
        public void NoclipTurnsTheMotorsCollisionsOffWhileOn()
        {
            Open("Player");
            Click("Noclip");
            KinematicCharacterMotor motor = Body.characterMotor.Motor;
            Assert.False(motor.capsuleCollisionsActive || motor.movementCollisionsSolvingActive || motor.groundSolvingActive);
            Assert.Equal(1, Body.characterMotor.flightParameters.channeledFlightGranterCount);
            Click("Noclip");
            Assert.True(motor.capsuleCollisionsActive && motor.movementCollisionsSolvingActive && motor.groundSolvingActive);
            Assert.Equal(0, Body.characterMotor.flightParameters.channeledFlightGranterCount);
        }

        [Fact]
        public void TheStatSlidersMultiplyOnlyTheLocalBodysStats()
        {
            Open("Spawn");
            Click("Stone Beetle");
            CharacterBody beetle = Bodies("Stone Beetle").Single();
            Click("Player");
            Slide("Move speed", 2f, 1f, 10f);
            Slide("Damage", 50f, 1f, 100f);
            Slide("Attack speed", 3f, 1f, 10f);
            Assert.Equal((14f, 600f, 3f), (Body.moveSpeed, Body.damage, Body.attackSpeed));
            beetle.MarkAllStatsDirty();
            Assert.Equal((7f, 12f, 1f), (beetle.moveSpeed, beetle.damage, beetle.attackSpeed));

            Click("Reset stats");
            Assert.Equal((7f, 12f, 1f), (Body.moveSpeed, Body.damage, Body.attackSpeed));
            Shown("×1.0");
        }

        [Fact]
        public void MoneyAndLunarCoinsAreGiven()
        {
            Open("Player");
            foreach (string button in new[] { "+$100", "+$1k", "+$10k", "+$100k", "+1", "+10", "+100" })
            {
                Click(button);
            }
            Assert.Equal(111100u, Host.Master.money);
            Assert.Equal(111u, LocalUserManager.GetFirstLocalUser().currentNetworkUser.lunarCoins);
            Assert.Equal("+100 lunar coins", Message);
        }

        [Fact]
        public void LevelsAreAddedAndTheCaptionFollows()
        {
            Open("Player");
            Host.Press(After("Level  1").First(r => r.Text == "+1").Rect.center);
            Assert.Equal(2u, TeamManager.instance.GetTeamLevel(TeamIndex.Player));
            Assert.Equal("Level 2", Message);
            Host.Press(After("Level  2").First(r => r.Text == "+50").Rect.center);
            Assert.Equal(52u, TeamManager.instance.GetTeamLevel(TeamIndex.Player));
            Shown("Level  52");
        }

        [Fact]
        public void FullHealFillsHealthAndShield()
        {
            Open("Player");
            Body.healthComponent.TakeDamage(50f);
            Assert.Equal((70f, 0f), (Body.healthComponent.health, Body.healthComponent.shield));
            Click("Full heal");
            Assert.Equal((100f, 20f), (Body.healthComponent.health, Body.healthComponent.shield));
        }

        [Fact]
        public void ReviveBringsADeadPlayerBackWhereTheyDiedOrAtTheStagesSpawn()
        {
            Open("Player");
            Click("Revive");
            Assert.Equal("You're already alive.", Message);

            Stage.instance.spawnPosition = new Vector3(1f, 0f, 1f);
            Body.healthComponent.Suicide();
            Assert.Null(Body);
            Click("Revive");
            Assert.Equal(new Vector3(1f, 0f, 1f), Body.transform.position);

            Body.transform.position = new Vector3(5f, 0f, 5f);
            Body.healthComponent.Suicide();
            Click("Revive");
            Assert.Equal("Revived.", Message);
            Assert.Equal(new Vector3(5f, 0f, 5f), Body.transform.position);
            Assert.True(Body.healthComponent.alive);
        }

        [Fact]
        public void ASurvivorClickRespawnsThePlayerAsItWhereTheyStandWithTheirItems()
        {
            Open();
            Click("Swift Feather");
            Click("Player");
            Body.transform.position = new Vector3(3f, 0f, 2f);
            Click("Mechanic");
            Assert.Equal("You are now Mechanic.", Message);
            Assert.Same(Content.SurvivorBodies[1], Host.Master.bodyPrefab);
            Assert.Equal("Mechanic", Language.GetString(Body.baseNameToken));
            Assert.Equal(new Vector3(3f, 0f, 2f), Body.transform.position);
            Assert.Equal(1, Held("Swift Feather"));
            Assert.True(Outlined(Shown("Mechanic")));
            Assert.False(Outlined(Shown("Ranger")));
        }
    }
}
