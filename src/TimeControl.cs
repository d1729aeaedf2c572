using BepInEx.Configuration;
using RoR2;
using UnityEngine;

namespace NotCreative;

/// <summary>
/// Pauses the game while the creative menu is open, for fiddling with the spawner without dying meanwhile.
/// It only ever pauses in single player: pausing a multiplayer co-op session would
/// freeze the host and the other players for everyone, so there the session is never paused at all.
///
/// Writing <c>Time.timeScale</c> directly instead of using RoR2's pause controller means the engine's own
/// time-lock is never engaged, so vanilla cannot drag the timescale back to whatever it thinks the state
/// is right then.
/// </summary>
internal static class TimeControl
{
    /// <summary>True while the pause this mod adds is in effect. Vanilla pauses stack on top of it.</summary>
    public static bool MenuPaused { get; private set; }
    /// <summary>The speed the game runs at while not paused.</summary>
    public static float GameSpeed { get; private set; } = 1f;

    /// <summary>
    /// Set while a vanilla pause held the speed down, so it can come back once that pause ends even if the
    /// menu has long since closed. Without it the timescale returns to 1 and never gets another chance,
    /// meaning a menu change made during the paused state has nothing to apply on until it is opened again.
    /// </summary>
    private static bool restoreAfterGamePause;

    /// <summary>True whenever something else pauses the game, in which case the speed option is left visible but inert.</summary>
    private static bool GamePaused => PauseStopController.instance && PauseStopController.instance.isPaused;

    public static void SetGameSpeed(float speed)
    {
        GameSpeed = speed;
        // Only reapplied when this mod owns the speed right now: while it is paused or a vanilla pause
        // holds the game, the speed comes back once that ends.
        if (!MenuPaused && !GamePaused)
        {
            // While paused, only GameSpeed is stored; Resume or Update applies it later.
            Time.timeScale = speed;
        }
        else if (!MenuPaused)
        {
            // Only a vanilla pause holds the speed down, so Update applies it once that pause ends.
            restoreAfterGamePause = true;
        }
    }

    public static void OnMenuOpened()
    {
        // Opening the menu with the option off leaves the game running at its current speed.
        if (NotCreativePlugin.PauseInSinglePlayer.Value)
        {
            Pause();
        }
    }

    public static void OnMenuClosed()
    {
        Resume();
    }

    /// <summary>Sets the pause option and applies it at once while the menu is open.</summary>
    public static void SetPauseEnabled(bool enabled)
    {
        NotCreativePlugin.PauseInSinglePlayer.Value = enabled;
        // With the menu closed only the option is stored; it applies on the next open.
        if (!CreativeMenu.IsOpen)
        {
            return;
        }
        if (enabled)
        {
            Pause();
        }
        else
        {
            Resume();
        }
    }

    /// <summary>Restores the speed once a vanilla pause ends, and drops the override if the run it belonged to is gone.</summary>
    public static void Update()
    {
        if (restoreAfterGamePause && !GamePaused)
        {
            restoreAfterGamePause = false;
            // This runs before the run check below, so that check can still reset the speed to 1
            // in the same frame.
            Time.timeScale = GameSpeed;
        }
        // Also resets a custom game speed, so a new run starts at normal speed.
        if (!Run.instance)
        {
            // A pause that outlived its run would hang the main menu, so it is released as soon as the run is gone.
            if (MenuPaused || GameSpeed != 1f)
            {
                MenuPaused = false;
                restoreAfterGamePause = false;
                GameSpeed = 1f;
                Time.timeScale = 1f;
            }
        }
    }

    private static void Pause()
    {
        // Never touches a timescale vanilla is holding down: the override is meant for the player alone.
        if (MenuPaused || !Run.instance || !RoR2Application.isInSinglePlayer || GamePaused)
        {
            return;
        }
        MenuPaused = true;
        // A pending vanilla restore is dropped since this pause now owns the timescale and Resume
        // will restore it.
        restoreAfterGamePause = false;
        Time.timeScale = 0f;
    }

    private static void Resume()
    {
        // Resume is a no-op unless this mod paused, so closing the menu never changes a speed it
        // did not set.
        if (!MenuPaused)
        {
            return;
        }
        MenuPaused = false;
        if (GamePaused)
        {
            // Something else owns the timescale now, so this only waits for that pause to end (see the
            // restore in Update) instead of forcing the timescale back while it is still supposedly paused.
            restoreAfterGamePause = true;
            return;
        }
        Time.timeScale = GameSpeed;
    }
}
