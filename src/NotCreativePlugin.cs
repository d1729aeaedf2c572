/*
 * Plugin entry point that wires the mod into the game loop. Awake binds the config entries and
 * creates one PlayerCheats shared with the CreativeMenu. It also hooks the getter of
 * LocalUser.isUIFocused and subscribes the cheats to stat recalculation. OnDestroy undoes the hook
 * and subscription, closes the menu and switches the cheats off. Each frame, Update toggles the
 * menu on the configured key, then ticks the menu, cheats, GameActions and TimeControl. The
 * physics, late and GUI callbacks are forwarded to the cheats and menu.
 */
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using MonoMod.RuntimeDetour;
using R2API;
using R2API.Utils;
using RoR2;
using UnityEngine;

namespace NotCreative
{
    // A Creative Mode menu for Risk of Rain 2.
    // Press F2 to open the menu.

    [BepInDependency("com.bepis.r2api", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.recalculatestats", BepInDependency.DependencyFlags.HardDependency)]
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    [NetworkCompatibility(CompatibilityLevel.NoNeedForSync, VersionStrictness.DifferentModVersionsAreOk)]
    public class NotCreativePlugin : BaseUnityPlugin
    {
        public const string PluginGUID = "NotCreative";
        public const string PluginName = "NotCreative";
        public const string PluginVersion = "1.1.0";

        /// <summary>
        /// Set first in Awake so Notifier and other static code can write through the plugin's
        /// logger.
        /// </summary>
        internal static BepInEx.Logging.ManualLogSource Log;

        internal static ConfigEntry<KeyboardShortcut> MenuKey;
        internal static ConfigEntry<float> UiScale;
        internal static ConfigEntry<bool> PauseInSinglePlayer;

        private PlayerCheats cheats;
        private CreativeMenu menu;
        private Hook isUIFocusedHook;

        private void Awake()
        {
            Log = Logger;

            MenuKey = Config.Bind("General", "Menu key", new KeyboardShortcut(KeyCode.F2),
                "Opens and closes the NotCreative menu.");
            // The acceptable range keeps the scale between 0.5 and 2.5.
            UiScale = Config.Bind("General", "UI scale", 1f,
                new ConfigDescription("Menu size. 1 = sized for 1080p and scaled with your resolution.",
                    new AcceptableValueRange<float>(0.5f, 2.5f)));
            PauseInSinglePlayer = Config.Bind("General", "Pause in single-player", true,
                "Pause the game while the menu is open. Only in single-player; multiplayer never pauses.");

            cheats = new PlayerCheats();
            // The menu gets the same cheats instance the plugin ticks, so toggles made in the menu
            // are applied on the next Update.
            menu = new CreativeMenu(cheats);

            // The local user counts as UI-focused while the menu is open.
            isUIFocusedHook = new Hook(
                typeof(LocalUser).GetProperty(nameof(LocalUser.isUIFocused)).GetGetMethod(),
                typeof(NotCreativePlugin).GetMethod(nameof(LocalUser_get_isUIFocused), BindingFlags.NonPublic | BindingFlags.Static));

            RecalculateStatsAPI.GetStatCoefficients += cheats.OnGetStatCoefficients;
        }

        private void OnDestroy()
        {
            isUIFocusedHook?.Dispose();
            RecalculateStatsAPI.GetStatCoefficients -= cheats.OnGetStatCoefficients;
            menu.Close();
            cheats.Disable();
        }

        private void Update()
        {
            if (MenuKey.Value.IsDown())
            {
                menu.Toggle();
            }
            menu.Update();
            cheats.Update();
            GameActions.Update();
            TimeControl.Update();
        }

        private void FixedUpdate() => cheats.FixedUpdate();
        private void LateUpdate() => cheats.LateUpdate();
        private void OnGUI() => menu.OnGUI();

        private static bool LocalUser_get_isUIFocused(System.Func<LocalUser, bool> orig, LocalUser self)
        {
            // Short-circuits: while the menu is open, the original getter is not called and the
            // user always counts as focused.
            return CreativeMenu.IsOpen || orig(self);
        }
    }
}
