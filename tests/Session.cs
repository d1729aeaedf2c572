using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using Example;
using RoR2;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// A run with the plugin loaded through the BepInEx stand-in, as the example starts it; the
    /// run ends and the plugin unloads after each test. The menu is driven as a user drives it.
    /// </summary>
    public abstract class Session : IDisposable
    {
        protected static readonly string ConfigFile = Path.Combine(Paths.ConfigPath, "NotCreative.cfg");

        protected Session(string config = null)
        {
            Directory.CreateDirectory(Paths.ConfigPath);
            File.Delete(ConfigFile);
            if (config != null)
            {
                File.WriteAllText(ConfigFile, config);
            }
            Screen.SetResolution(1920, 1080, true);
            Host.Start();
        }

        public void Dispose() => Host.Stop();

        protected static string Message => NotCreative.Notifier.Message;

        protected static IReadOnlyList<ScreenRecord> Drawn => Engine.DrawnScreen;

        protected static CharacterBody Body => Host.Body;

        protected static void Open(string tab = null)
        {
            Host.Key(KeyCode.F2);
            Assert.True(NotCreative.CreativeMenu.IsOpen);
            if (tab != null)
            {
                Click(tab);
            }
        }

        protected static void Click(string text, int button = 0, bool shift = false)
            => Assert.True(Host.Click(text, button, shift), "Nothing on the screen reads \"" + text + "\".");

        /// <summary>
        /// The first drawn text equal to the text (else starting with it); fails when none is.
        /// </summary>
        protected static ScreenRecord Shown(string text)
        {
            ScreenRecord found = Host.Find(text);
            Assert.True(found != null, "Nothing on the screen reads \"" + text + "\".");
            return found;
        }

        protected static bool Shows(string text) => Drawn.Any(r => r.Kind == "text" && r.Text.Trim() == text);

        /// <summary>
        /// The records drawn after the first one that reads the text.
        /// </summary>
        protected static IEnumerable<ScreenRecord> After(string text) => Drawn.SkipWhile(r => r != Shown(text)).Skip(1);

        /// <summary>
        /// A press on the slider that follows the label, at the point of the value.
        /// </summary>
        protected static void Slide(string label, float value, float min, float max)
        {
            Rect track = After(label).First(r => r.Kind == "slider").Rect;
            Host.Press(new Vector2(track.x + track.width * (value - min) / (max - min), track.center.y));
        }

        protected static ItemDef Item(string name) => Content.Items.Single(def => Language.GetString(def.nameToken) == name);

        protected static int Held(string name) => Host.Master.inventory.GetItemCountPermanent(Item(name).itemIndex);

        protected static EquipmentDef Equipment(string name)
            => Enumerable.Range(0, EquipmentCatalog.equipmentCount).Select(i => EquipmentCatalog.GetEquipmentDef((EquipmentIndex)i))
                .Single(def => Language.GetString(def.nameToken) == name);

        protected static CharacterBody[] Bodies(string name)
            => UnityEngine.Object.FindObjectsOfType<CharacterBody>().Where(b => Language.GetString(b.baseNameToken) == name).ToArray();

        /// <summary>
        /// The outline the menu draws around a selected cell: an accent texture around the text.
        /// </summary>
        protected static bool Outlined(ScreenRecord label)
            => Drawn.Any(r => r.Kind == "texture" && r.Color == NotCreative.Styles.Accent && r.Rect.Contains(label.Rect.center) && r.Rect.width >= label.Rect.width);
    }
}
