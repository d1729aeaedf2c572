/*
 * Drives the menu through Session's helpers the way a user would, by pressing keys, clicking
 * labels and dragging, then checks game state, the settings file and the records of what was
 * drawn. Each test starts from a fresh run with the settings file deleted, so defaults such as the
 * F2 menu key and scale 1 apply unless the nested SavedSettings class writes its own file first.
 * The tests cover loading and unloading, opening and closing, the status banner, pausing, toasts
 * with their log lines, and the guards that refuse actions.
 */
using System.IO;
using System.Linq;
using Example;
using NotCreative;
using RoR2;
using RoR2.UI;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

namespace Tests
{
    public class PluginTests : Session
    {
        [Fact]
        public void LoadingWritesTheSettingsAndUnloadingUndoesWhatThePluginChanged()
        {
            // Loading alone writes the defaults to the settings file, because Session deletes the
            // file before starting the host.
            string config = File.ReadAllText(ConfigFile);
            Assert.Contains("Menu key = F2", config);
            Assert.Contains("UI scale = 1", config);
            Assert.Contains("Pause in single-player = true", config);

            Open("Player");
            Click("God mode");
            Click("Fly");
            // Slide presses 1/9 of the way along the track, since (2 − 1) / (10 − 1) = 1/9. With
            // the multiplier at 2, the body's speed reads 14.
            Slide("Move speed", 2f, 1f, 10f);
            CharacterBody body = Body;
            Assert.Equal(14f, body.moveSpeed);

            Host.Unload();
            // One frame is stepped so that the drawn records come from a frame without the menu.
            Host.Frames(1);
            Assert.False(CreativeMenu.IsOpen);
            Assert.Empty(Drawn);
            Assert.Equal(0, MPEventSystem.readOnlyInstancesList[0].cursorOpenerCount);
            Assert.False(LocalUserManager.GetFirstLocalUser().isUIFocused);
            Assert.False(body.healthComponent.godMode);
            Assert.Equal(0, body.characterMotor.flightParameters.channeledFlightGranterCount);
            // Stats are recomputed by hand so the speed drops the removed multiplier: 7 is half of
            // the 14 seen while the multiplier was 2.
            body.MarkAllStatsDirty();
            Assert.Equal(7f, body.moveSpeed);
        }

        [Fact]
        public void TheMenuKeyOpensAndClosesTheMenuWithTheGameCursor()
        {
            // The same event system instance is kept so its opener count can be compared after
            // opening and after closing.
            MPEventSystem events = MPEventSystem.readOnlyInstancesList[0];
            Open();
            Assert.Equal(1, events.cursorOpenerCount);
            Assert.True(LocalUserManager.GetFirstLocalUser().isUIFocused);
            Shown("Single-player");
            Shown("Stage 1");
            Shown("F2 to close");
            Assert.Contains(Drawn, r => r.Kind == "texture" && r.Texture.name == "cursor");
            Assert.Contains(Drawn, r => r.Kind == "texture" && r.Texture == Shapes.Logo(42f));

            // Switching tabs replaces the content: a World action is drawn, and a label from
            // elsewhere is not.
            Click("World");
            Assert.True(Shows("Activate + fully charge"));
            Assert.False(Shows("Clear inventory"));

            // A second press of the menu key closes the menu and gives back the cursor and UI
            // focus taken on opening.
            Host.Key(KeyCode.F2);
            Assert.False(CreativeMenu.IsOpen);
            Assert.Equal(0, events.cursorOpenerCount);
            Assert.False(LocalUserManager.GetFirstLocalUser().isUIFocused);
            Assert.Empty(Drawn);
        }

        [Fact]
        public void TheCloseButtonClosesTheMenu()
        {
            Open();
            // Single also fails if the close icon is drawn more than once, so the press lands on
            // the one cross.
            ScreenRecord cross = Drawn.Single(r => r.Kind == "texture" && r.Texture == Shapes.CloseIcon(13f));
            Host.Press(cross.Rect.center);
            Assert.False(CreativeMenu.IsOpen);
            Assert.Equal(0, MPEventSystem.readOnlyInstancesList[0].cursorOpenerCount);
        }

        public class SavedSettings : Session
        {
            /// <summary>
            /// The saved file is written before Host.Start, so the plugin loads with F3 and half
            /// scale instead of the defaults.
            /// </summary>
            public SavedSettings() : base("[General]\nMenu key = F3\nUI scale = 0.5\n")
            {
            }

            [Fact]
            public void TheSavedKeyOpensTheMenuAndTheSavedScaleSizesIt()
            {
                Host.Key(KeyCode.F2);
                Assert.False(CreativeMenu.IsOpen);
                Host.Key(KeyCode.F3);
                Assert.True(CreativeMenu.IsOpen);
                Shown("F3 to close");

                // Half of the 1120 x 760 design size, centred on the 1920 x 1080 screen.
                Assert.Equal(new Rect(680f, 350f, 560f, 380f), Window().Rect);

                // A drag on the header moves the window; the screen's edge stops it.
                Host.Drag(new Vector2(700f, 360f), new Vector2(100f, 50f));
                // The header point (700, 360) lies inside the window at (680, 350). Moving by
                // (100, 50) puts its corner at (780, 400).
                Assert.Equal(new Vector2(780f, 400f), Window().Rect.position);
                // A drag 2000 to the left would put x at 780 − 2000 = −1220. It is held at 0 while
                // y stays at 400.
                Host.Drag(new Vector2(800f, 410f), new Vector2(-2000f, 0f));
                Assert.Equal(new Vector2(0f, 400f), Window().Rect.position);
            }

            /// <summary>
            /// The window is found by its skin background texture, which must be drawn exactly
            /// once.
            /// </summary>
            private static ScreenRecord Window() => Drawn.Single(r => r.Kind == "texture" && r.Texture == Styles.Skin.window.normal.background);
        }

        [Fact]
        public void TheBannerTellsWhenThereIsNoRunOrThePlayerIsAClient()
        {
            // Clearing the server flag makes the local player a client, which the banner reports.
            NetworkServer.active = false;
            Open();
            Shown("Client");
            Shown("You're a client in someone else's lobby.");
            Host.Key(KeyCode.F2);

            // With the run ended, the banner drops the stage label and says no run is active.
            Host.EndRun();
            Open();
            Assert.False(Shows("Stage 1"));
            Shown("No run is active.");
        }

        [Fact]
        public void OpeningPausesASinglePlayerRunAndClosingRestoresTheSpeed()
        {
            Open();
            Assert.Equal(0f, Time.timeScale);
            Shown("Paused");
            // A full-screen texture at 0.35 alpha dims the game while it is paused.
            Assert.Contains(Drawn, r => r.Kind == "texture" && r.Rect == new Rect(0f, 0f, 1920f, 1080f) && r.Color.a == 0.35f);
            Host.Key(KeyCode.F2);
            Assert.Equal(1f, Time.timeScale);
        }

        [Fact]
        public void TheWorldTabSwitchSavesThePauseSettingAndAppliesItAtOnce()
        {
            Open("World");
            // The switch applies at once: time resumes while the menu stays open, and the new
            // value is already in the settings file.
            Click("Pause while the menu is open");
            Assert.Equal(1f, Time.timeScale);
            Assert.False(Shows("Paused"));
            Assert.Contains("Pause in single-player = false", File.ReadAllText(ConfigFile));
            Click("Pause while the menu is open");
            Assert.Equal(0f, Time.timeScale);
        }

        [Fact]
        public void AHostIsNeverPaused()
        {
            // With the server still active but not single-player, the player is the host, so
            // opening the menu leaves time running.
            RoR2Application.isInSinglePlayer = false;
            Open();
            Shown("Host");
            Assert.Equal(1f, Time.timeScale);
        }

        [Fact]
        public void AMessageShowsAsAToastForFiveSecondsAndInTheLog()
        {
            Open();
            StringWriter log = new StringWriter();
            // Console output is redirected to capture the plugin's log lines, then put back before
            // the assertions.
            System.IO.TextWriter stdout = System.Console.Out;
            System.Console.SetOut(log);
            Click("Swift Feather");
            Click("Frontier Compass");
            System.Console.SetOut(stdout);
            Assert.Contains("[Info   :NotCreative] +1 Swift Feather", log.ToString());
            Assert.Contains("[Warning:NotCreative] Frontier Compass needs a DLC that is turned off in this run.", log.ToString());

            // The toast's dot is red for an error.
            ScreenRecord toast = Shown("Frontier Compass needs a DLC that is turned off in this run.");
            // The dot is the last texture drawn before the toast's text. Indexes in a copied list
            // decide which records come before the toast.
            Assert.Equal(Styles.Danger, Drawn.Last(r => r.Kind == "texture" && Drawn.ToList().IndexOf(r) < Drawn.ToList().IndexOf(toast)).Color);
            // The toast is still drawn after 240 frames and gone after 70 more, so both sides of
            // its lifetime are checked.
            Host.Frames(240);
            Assert.True(Shows(toast.Text));
            Host.Frames(70);
            Assert.False(Shows(toast.Text));
        }

        [Fact]
        public void TheGuardsRefuseWhatCannotBeDone()
        {
            Open("Player");
            // Each guard is tried in turn by removing one precondition and clicking an action that
            // the guard blocks.
            Body.healthComponent.Suicide();
            Click("Full heal");
            Assert.Equal("You need to be alive for this.", Message);

            LocalUser user = LocalUserManager.GetFirstLocalUser();
            CharacterMaster master = user.cachedMaster;
            // Without a cached master there is no character. The master is put back so that the
            // next guard is the one that fails.
            user.cachedMaster = null;
            Click("+$100");
            Assert.Equal("You don't have a character in this run.", Message);
            user.cachedMaster = master;

            NetworkServer.active = false;
            // A frame is stepped so the click acts on a menu drawn under the changed state.
            Host.Frames(1);
            Click("+$100");
            Assert.Equal("Only the host (or single-player) can do this.", Message);

            Host.EndRun();
            Host.Frames(1);
            Click("+$100");
            Assert.Equal("Start a run first.", Message);
            // None of the refused clicks added any money.
            Assert.Equal(0u, master.money);
        }
    }
}
