/*
 * These xUnit tests drive the "World" page of the creative menu through the Session helpers. Each
 * test opens the page, clicks buttons or moves sliders by their labels, and then checks the game
 * state behind them: the combat-director switch, teleporter charge, portal flags, time scale and
 * current scene. Most tests also check the status Message. Toggle controls are clicked twice, so
 * both directions are covered.
 */
using System.Linq;
using Example;
using NotCreative;
using RoR2;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class WorldTests : Session
    {
        /// <summary>
        /// This is re-read on every access, so after the teleporter is destroyed it reflects the
        /// stage's current instance.
        /// </summary>
        private static TeleporterInteraction Teleporter => TeleporterInteraction.instance;

        [Fact]
        public void TheSwitchStopsAndRestartsEnemySpawns()
        {
            Open("World");
            Click("Stop enemy spawns");
            Assert.True(CombatDirector.cvDirectorCombatDisable.value);
            Assert.Equal("Enemy spawns off.", Message);
            Click("Stop enemy spawns");
            Assert.False(CombatDirector.cvDirectorCombatDisable.value);
            Assert.Equal("Enemy spawns on.", Message);
        }

        [Fact]
        public void AnIdleTeleporterIsStartedAndFullyCharged()
        {
            Open("World");
            Shown("Not activated yet");
            Click("Activate + fully charge");
            Assert.True(Teleporter.isCharged);
            Shown("Charged");
            Click("Activate + fully charge");
            Assert.Equal("The teleporter is already charged.", Message);
        }

        [Fact]
        public void AChargingTeleporterIsFullyChargedAndAMissingOneIsReported()
        {
            // Starting the interaction with a null activator puts the teleporter into its charging
            // state without needing a player.
            Teleporter.OnInteractionBegin(null);
            Teleporter.holdoutZoneController.charge = 0.456f;
            Open("World");
            // 0.456 charge is shown rounded as 46%; the two spaces are part of the expected label.
            Shown("Charging  46%");
            Click("Activate + fully charge");
            Assert.Equal(1f, Teleporter.holdoutZoneController.charge);

            Object.Destroy(Teleporter.gameObject);
            // Unity destroys objects at the end of the frame, so a frame must pass before the page
            // can see the teleporter is gone.
            Host.Frames(1);
            Shown("No teleporter on this stage");
            Click("Activate + fully charge");
            Assert.Equal("There's no teleporter on this stage.", Message);
        }

        [Fact]
        public void ThePortalButtonsRequestTheirPortals()
        {
            Open("World");
            Click("Blue portal");
            Assert.True(Teleporter.shouldAttemptToSpawnShopPortal);
            Assert.False(Teleporter.shouldAttemptToSpawnGoldshoresPortal || Teleporter.shouldAttemptToSpawnMSPortal);
            Click("Gold portal");
            Click("Celestial");
            Assert.True(Teleporter.shouldAttemptToSpawnGoldshoresPortal && Teleporter.shouldAttemptToSpawnMSPortal);
        }

        [Fact]
        public void TheGameSpeedIsKeptWhilePausedAndResetWhenTheRunEnds()
        {
            Open("World");
            Slide("Game speed", 2f, 0.1f, 4f);
            // While the menu is open the time scale reads 0 even though the slider is at 2; it
            // reaches 2 only after F2.
            Assert.Equal(0f, Time.timeScale);
            Host.Key(KeyCode.F2);
            Assert.Equal(2f, Time.timeScale);

            Open();
            Click("Normal speed");
            Host.Key(KeyCode.F2);
            Assert.Equal(1f, Time.timeScale);

            Open();
            Slide("Game speed", 3f, 0.1f, 4f);
            Host.Key(KeyCode.F2);
            Assert.Equal(3f, Time.timeScale);
            Host.EndRun();
            Host.Frames(1);
            Assert.Equal(1f, Time.timeScale);
            Assert.Equal(1f, TimeControl.GameSpeed);
        }

        [Fact]
        public void TheGameSpeedComesBackWhenTheGamesOwnPauseEnds()
        {
            Open("World");
            Slide("Game speed", 2f, 0.1f, 4f);
            // The game's own pause must win over the chosen speed: F2 still leaves 0, and one
            // frame after the pause ends the speed 2 returns.
            PauseStopController.instance.isPaused = true;
            Host.Key(KeyCode.F2);
            Assert.Equal(0f, Time.timeScale);
            PauseStopController.instance.isPaused = false;
            Host.Frames(1);
            Assert.Equal(2f, Time.timeScale);
        }

        [Fact]
        public void AStageClickTravelsThereAndClosesTheMenu()
        {
            string[] stages = { "Green Plains", "Dry Lakes", "Sky Temple", "Frozen Peak", "Gold Shore", "Hidden Vault" };
            Open("World");
            // Because "Title" is let through the filter but is absent from the expected array,
            // this also asserts that no "Title" row is drawn and that the stages appear in exactly
            // this order.
            Assert.Equal(stages, Drawn.Select(r => r.Text).Where(t => stages.Contains(t) || t == "Title").ToArray());
            Assert.True(Outlined(Shown("Green Plains")));
            // Sky Temple is drawn at 0.3 alpha, which matches the DLC refusal asserted below.
            Assert.Equal(0.3f, Shown("Sky Temple").Color.a);

            Click("Sky Temple");
            Assert.Equal("Sky Temple needs a DLC that is turned off in this run.", Message);
            Assert.True(CreativeMenu.IsOpen);

            Click("Frozen Peak");
            Assert.False(CreativeMenu.IsOpen);
            Assert.Equal("frozenpeak", Run.instance.currentSceneDef.name);
            // Travelling from the first stage counts as one cleared stage.
            Assert.Equal(1, Run.instance.stageClearCount);

            Open();
            Shown("Stage 2");
            Click("Next stage");
            Assert.False(CreativeMenu.IsOpen);
            // From stage 2, Next stage is expected to lead to the content's first stage.
            Assert.Same(Content.FirstStage, Run.instance.currentSceneDef);
            Assert.Equal("Travelling to Green Plains...", Message);
        }
    }
}
