/*
 * Builds sorted, displayable lists of the game's items, equipment, AI monsters, survivors, stages,
 * elites and interactable spawn cards by reading the game catalogs and, for interactables, the
 * Addressables and legacy Resources key lists. Each entry holds a localized name, the internal
 * name as subtitle, a tag-stripped description, a color and an icon, plus a lowercased search
 * string. EnsureBuilt fills every list except interactables and retries until the item catalog has
 * content; EnsureInteractables is a separate, lazy pass. Icons and spawn cards that are not in
 * memory load only on demand, through RequestIcon and LoadCard, which cache the result on the
 * entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using KinematicCharacterController;
using R2API;
using RoR2;
using RoR2.ExpansionManagement;
using RoR2.UI;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace NotCreative
{
    #region Catalog entries

    /// <summary>
    /// Shared display data for one selectable entry; builders that never assign Color leave this
    /// grey default.
    /// </summary>
    internal class IconEntry
    {
        public string Name;
        public string Subtitle;
        public string Description;
        public Texture Icon;
        /// <summary>
        /// Normalized rectangle of the sprite inside its texture, set by SetSprite; entries whose
        /// Icon is assigned directly, as monsters and survivors are, keep the whole-texture
        /// rectangle.
        /// </summary>
        public Rect Uv = new Rect(0f, 0f, 1f, 1f);
        public Color Color = new Color(0.55f, 0.58f, 0.65f);
        /// <summary>
        /// Stays null until BuildSearch runs; every builder calls it after Name and Subtitle are
        /// set.
        /// </summary>
        public string Search;

        private AssetReferenceT<Sprite> iconReference;
        /// <summary>
        /// Set on the first request whether or not the load later succeeds, so a failed load is
        /// never retried.
        /// </summary>
        private bool iconRequested;

        // Sets the icon if the sprite is already in memory, otherwise remembers the reference so it can be loaded later when it shows.
        public void SetIcon(Sprite sprite, AssetReferenceT<Sprite> reference)
        {
            if (sprite)
            {
                SetSprite(sprite);
            }
            else if (reference != null && reference.RuntimeKeyIsValid())
            {
                iconReference = reference;
            }
        }

        // Starts loading the remembered icon, at most once.
        public void RequestIcon()
        {
            // Nothing to do when an icon already exists, a load was already started, or there is
            // no deferred reference.
            if (Icon || iconRequested || iconReference == null)
            {
                return;
            }
            // Flagged before the load starts, so a throw from LoadAssetAsync still blocks later
            // attempts.
            iconRequested = true;
            try
            {
                // The load is asynchronous, so Icon is only set when this callback runs, not by
                // the time RequestIcon returns.
                Addressables.LoadAssetAsync<Sprite>(iconReference.RuntimeKey).Completed += loaded =>
                {
                    // A failed load leaves Icon null and logs nothing; only exceptions thrown
                    // while starting the load reach the catch.
                    if (loaded.Status == UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationStatus.Succeeded)
                    {
                        SetSprite(loaded.Result);
                    }
                };
            }
            catch (Exception e)
            {
                NotCreativePlugin.Log.LogWarning("Could not load the icon for " + Name + ": " + e.Message);
            }
        }

        /// <summary>
        /// Uv is written before Icon, so code that finds Icon set also finds the matching
        /// rectangle; sprites without a texture are ignored.
        /// </summary>
        private void SetSprite(Sprite sprite)
        {
            if (!sprite || !sprite.texture)
            {
                return;
            }
            Uv = Helpers.SpriteUv(sprite);
            Icon = sprite.texture;
        }

        /// <summary>
        /// For example Name "Foo Bar" and Subtitle "FooBar" give "foo bar foobar"; a null subtitle
        /// adds nothing after the space.
        /// </summary>
        public void BuildSearch() => Search = (Name + " " + Subtitle).ToLowerInvariant();
    }

    internal sealed class ItemEntry : IconEntry
    {
        public ItemIndex Index;
        public ItemCategory Category;
        public bool Hidden;
    }

    internal sealed class EquipmentEntry : IconEntry
    {
        public EquipmentIndex Index;
        public EquipmentCategory Category;
    }

    internal sealed class MonsterEntry : IconEntry
    {
        public CharacterMaster MasterPrefab;
    }

    internal sealed class SurvivorEntry : IconEntry
    {
        public SurvivorDef Def;
    }

    internal sealed class InteractableEntry : IconEntry
    {
        public string Key;               // Addressables key of an isc* asset, or a legacy Resources path
        /// <summary>
        /// Chooses the loader in LoadCard: LegacyResourcesAPI when true, Addressables when false.
        /// </summary>
        public bool IsLegacyPath;
        public InteractableCategory Category;
        /// <summary>
        /// Filled by LoadCard on first successful load and reused afterwards.
        /// </summary>
        public InteractableSpawnCard Card;
    }

    internal sealed class StageEntry : IconEntry
    {
        public SceneDef Def;
    }

    /// <summary>
    /// Elites carry no icon or search text, so this is not an IconEntry.
    /// </summary>
    internal sealed class EliteEntry
    {
        public EliteDef Def;
        public string Name;
        public Color Color;
    }

    // Scans the game's content once and keeps sorted, displayable lists for the UI to use.
    internal static class Catalogs
    {
        /// <summary>
        /// Stripped from legacy paths to get the card name, e.g.
        /// "SpawnCards/InteractableSpawnCard/iscFoo" gives "iscFoo".
        /// </summary>
        private const string LegacyIscPrefix = "SpawnCards/InteractableSpawnCard/";

        public static readonly List<ItemEntry> Items = new List<ItemEntry>();
        public static readonly List<EquipmentEntry> Equipment = new List<EquipmentEntry>();
        public static readonly List<MonsterEntry> Monsters = new List<MonsterEntry>();
        public static readonly List<SurvivorEntry> Survivors = new List<SurvivorEntry>();
        public static readonly List<StageEntry> Stages = new List<StageEntry>();
        public static readonly List<EliteEntry> Elites = new List<EliteEntry>();
        public static readonly List<InteractableEntry> Interactables = new List<InteractableEntry>();

        /// <summary>
        /// Indexed by (int)ItemCategory, so CategoryOf must return values below 8; a slot stays
        /// fully transparent until a color is assigned.
        /// </summary>
        public static readonly Color[] ItemCategoryColors = new Color[8];
        public static readonly int[] ItemCategoryCounts = new int[8];           // items that are not hidden
        /// <summary>
        /// Same slots as ItemCategoryCounts, but hidden items are counted too.
        /// </summary>
        public static readonly int[] ItemCategoryCountsWithHidden = new int[8];

        /// <summary>
        /// Indexed by (int)EquipmentCategory; alpha 0 marks a slot not yet colored.
        /// </summary>
        public static readonly Color[] EquipmentCategoryColors = new Color[4];

        /// <summary>
        /// Indexed by (int)InteractableCategory, so its six colors must line up with that enum's
        /// order.
        /// </summary>
        public static readonly Color[] InteractableCategoryColors = new[]
        {
            Styles.Hex(0xE8C46Au, 1f),
            Styles.Hex(0x8FD3C9u, 1f),
            Styles.Hex(0x9DB5FFu, 1f),
            Styles.Hex(0xF2A65Au, 1f),
            Styles.Hex(0xC79BFFu, 1f),
            Styles.Hex(0x8E95A8u, 1f)
        };

        private static bool built;
        private static bool interactablesBuilt;

        public static void EnsureBuilt()
        {
            // While the item catalog is still empty this returns without setting built, so a later
            // call tries again.
            if (built || ItemCatalog.itemCount == 0)
            {
                return;
            }
            // Set before the builders run, so a builder that throws is not rerun and its list may
            // stay partly filled.
            built = true;

            BuildItems();
            BuildEquipment();
            BuildMonsters();
            BuildSurvivors();
            BuildStages();
            BuildElites();

            NotCreativePlugin.Log.LogInfo(string.Format("Catalogs: {0} items, {1} equipment, {2} monsters, {3} survivors, {4} stages, {5} elites.",
                Items.Count, Equipment.Count, Monsters.Count, Survivors.Count, Stages.Count, Elites.Count));
        }

        private static void BuildItems()
        {
            foreach (ItemDef def in ItemCatalog.allItemDefs)
            {
                if (!def)
                {
                    continue;
                }
                ItemEntry entry = new ItemEntry
                {
                    Index = def.itemIndex,
                    Category = CategoryOf(def.tier),
                    Hidden = def.hidden,
                    Name = Helpers.Lang(def.nameToken, def.name),
                    Subtitle = def.name,
                    Description = Helpers.StripTags(Helpers.Lang(def.pickupToken, ""))
                };
                // When no tier definition exists the entry keeps the default grey color.
                ItemTierDef tierDef = ItemTierCatalog.GetItemTierDef(def.tier);
                if (tierDef)
                {
                    entry.Color = ColorCatalog.GetColor(tierDef.colorIndex);
                }
                entry.SetIcon(def.GetIcon(), def.GetIconReference());
                entry.BuildSearch();
                Items.Add(entry);

                // The category value indexes the per-category arrays; for example an item of
                // ItemTier.Tier2 maps to Uncommon and adds to that slot.
                int c = (int)entry.Category;
                ItemCategoryCountsWithHidden[c]++;
                if (!entry.Hidden)
                {
                    ItemCategoryCounts[c]++;
                }
                // The first item with a tier definition in each category decides that category's
                // color; alpha 0 means no color yet.
                if (ItemCategoryColors[c].a == 0f && tierDef)
                {
                    ItemCategoryColors[c] = entry.Color;
                }
            }
            // Other always gets the dim text color, replacing any tier color picked up in the
            // loop.
            ItemCategoryColors[(int)ItemCategory.Other] = Styles.TextDim;

            // Ordered by category enum value, then by name ignoring case.
            Items.Sort((a, b) => a.Category != b.Category
                ? a.Category.CompareTo(b.Category)
                : string.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Several void tiers collapse into one Void category; tiers not listed fall into Other.
        /// </summary>
        private static ItemCategory CategoryOf(ItemTier tier)
        {
            switch (tier)
            {
                case ItemTier.Tier1: return ItemCategory.Common;
                case ItemTier.Tier2: return ItemCategory.Uncommon;
                case ItemTier.Tier3: return ItemCategory.Legendary;
                case ItemTier.Boss: return ItemCategory.Boss;
                case ItemTier.Lunar: return ItemCategory.Lunar;
                case ItemTier.VoidTier1:
                case ItemTier.VoidTier2:
                case ItemTier.VoidTier3:
                case ItemTier.VoidBoss: return ItemCategory.Void;
                case (ItemTier)10: return ItemCategory.Food;
                default: return ItemCategory.Other;
            }
        }

        private static void BuildEquipment()
        {
            // Walks indices rather than a def list because each index is cast back to
            // EquipmentIndex for the lookup.
            for (int i = 0; i < EquipmentCatalog.equipmentCount; i++)
            {
                EquipmentDef def = EquipmentCatalog.GetEquipmentDef((EquipmentIndex)i);
                if (!def)
                {
                    continue;
                }
                string name = Helpers.Lang(def.nameToken, null);
                AssetReferenceT<Sprite> iconReference = def.GetIconReference();
                // Skipped only when Lang returns the null fallback and there is neither a loaded
                // icon nor a valid icon reference.
                if (name == null && !def.GetIcon() && (iconReference == null || !iconReference.RuntimeKeyIsValid()))
                {
                    continue;
                }

                // Category precedence: a passive buff makes it an Aspect even when it is also
                // lunar or boss, then lunar, then boss, otherwise Normal.
                EquipmentEntry entry = new EquipmentEntry
                {
                    Index = def.equipmentIndex,
                    Category = def.passiveBuffDef ? EquipmentCategory.Aspect : def.isLunar ? EquipmentCategory.Lunar : def.isBoss ? EquipmentCategory.Boss : EquipmentCategory.Normal,
                    Name = name ?? def.name,
                    Subtitle = def.name,
                    Description = Helpers.StripTags(Helpers.Lang(def.pickupToken, "")),
                    Color = ColorCatalog.GetColor(def.colorIndex)
                };
                entry.SetIcon(def.GetIcon(), def.GetIconReference());
                entry.BuildSearch();
                Equipment.Add(entry);

                int c = (int)entry.Category;
                // The first equipment in each category sets that category's color, except Aspect,
                // which always uses the accent color.
                if (EquipmentCategoryColors[c].a == 0f)
                {
                    EquipmentCategoryColors[c] = entry.Category == EquipmentCategory.Aspect ? Styles.Accent : entry.Color;
                }
            }

            Equipment.Sort((a, b) => a.Category != b.Category
                ? a.Category.CompareTo(b.Category)
                : string.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase));
        }

        private static void BuildMonsters()
        {
            Color eliteColor = new Color(0.93f, 0.8f, 0.3f);
            foreach (CharacterMaster master in MasterCatalog.allAiMasters)
            {
                // Masters with no body prefab, or whose prefab lacks a CharacterBody, cannot be
                // shown and are skipped.
                if (!master || !master.bodyPrefab)
                {
                    continue;
                }
                CharacterBody body = master.bodyPrefab.GetComponent<CharacterBody>();
                if (!body)
                {
                    continue;
                }
                // The portrait texture is used directly, so Uv stays the full rectangle and there
                // is no deferred icon load.
                MonsterEntry entry = new MonsterEntry
                {
                    MasterPrefab = master,
                    Name = Helpers.Lang(body.baseNameToken, master.name),
                    Subtitle = master.name,
                    Description = body.isChampion ? "Boss" : "",
                    Icon = body.portraitIcon
                };
                if (body.isChampion)
                {
                    entry.Color = eliteColor;
                }
                entry.BuildSearch();
                Monsters.Add(entry);
            }

            // Sorted by name only; champions are not grouped separately.
            Monsters.Sort((a, b) => string.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase));
        }

        private static void BuildSurvivors()
        {
            // Kept in the catalog's survivor order with no sort; a prefab without a CharacterBody
            // gives a null Icon.
            foreach (SurvivorDef def in SurvivorCatalog.orderedSurvivorDefs)
            {
                if (!def || !def.bodyPrefab)
                {
                    continue;
                }
                CharacterBody body = def.bodyPrefab.GetComponent<CharacterBody>();
                SurvivorEntry entry = new SurvivorEntry
                {
                    Def = def,
                    Name = Helpers.Lang(def.displayNameToken, def.cachedName),
                    Subtitle = def.cachedName,
                    Description = "Respawns you as this survivor right where you stand. Items are kept.",
                    Icon = body ? body.portraitIcon : null,
                    Color = def.primaryColor
                };
                entry.BuildSearch();
                Survivors.Add(entry);
            }
        }

        private static void BuildStages()
        {
            foreach (SceneDef def in SceneCatalog.allSceneDefs)
            {
                if (!def || def.isOfflineScene)
                {
                    continue;
                }
                // Only regular stages and three other scene types, compared by raw value, are
                // listed.
                if (def.sceneType != SceneType.Stage && def.sceneType != (SceneType)5 && def.sceneType != (SceneType)2 && def.sceneType != (SceneType)4)
                {
                    continue;
                }
                StageEntry entry = new StageEntry
                {
                    Def = def,
                    Name = Helpers.Lang(def.nameToken, def.cachedName),
                    Subtitle = def.cachedName,
                    Description = Helpers.StripTags(Helpers.Lang(def.subtitleToken, ""))
                };
                entry.BuildSearch();
                Stages.Add(entry);
            }
            // A stageOrder of zero or less sorts last; for orders 1, 0 and 3 the result is 1, 3,
            // then the zero-order scene, with ties broken by name.
            Stages.Sort((a, b) =>
            {
                int oa = a.Def.stageOrder > 0 ? a.Def.stageOrder : int.MaxValue;
                int ob = b.Def.stageOrder > 0 ? b.Def.stageOrder : int.MaxValue;
                return oa == ob ? string.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase) : oa.CompareTo(ob);
            });
        }

        private static void BuildElites()
        {
            // Elites that share one equipment definition appear once; the first in eliteList wins.
            HashSet<EquipmentDef> seen = new HashSet<EquipmentDef>();
            foreach (EliteIndex index in EliteCatalog.eliteList)
            {
                EliteDef def = EliteCatalog.GetEliteDef(index);
                if (!def || !def.eliteEquipmentDef || !seen.Add(def.eliteEquipmentDef))
                {
                    continue;
                }
                // The modifier text has a "{0}" placeholder for the monster name; removing it and
                // trimming turns "Blazing {0}" into "Blazing".
                string name = Helpers.Lang(def.modifierToken, def.name).Replace("{0}", "").Trim();
                Color color = def.color;
                // A fully transparent elite color falls back to the accent color.
                Elites.Add(new EliteEntry { Def = def, Name = name, Color = color.a > 0f ? color : Styles.Accent });
            }
            Elites.Sort((a, b) => string.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase));
        }

        // The chests, shrines and portals in the game, found through the Addressables catalog and the legacy Resources paths.
        public static void EnsureInteractables()
        {
            if (interactablesBuilt)
            {
                return;
            }
            // Set before scanning, so the pass runs once even if reading the Addressables catalog
            // fails.
            interactablesBuilt = true;

            // Keyed by card name without extension, ignoring case, so an Addressables key found
            // first wins over a legacy path with the same name.
            Dictionary<string, InteractableEntry> found = new Dictionary<string, InteractableEntry>(StringComparer.OrdinalIgnoreCase);
            try
            {
                foreach (UnityEngine.AddressableAssets.ResourceLocators.IResourceLocator locator in Addressables.ResourceLocators)
                {
                    foreach (object rawKey in locator.Keys)
                    {
                        string key = rawKey as string;
                        // Only string keys ending in ".asset" are considered; other key types such
                        // as GUID objects are passed over.
                        if (key == null || !key.EndsWith(".asset", StringComparison.Ordinal))
                        {
                            continue;
                        }
                        string name = Path.GetFileNameWithoutExtension(key);
                        // The file name must start with "isc" in exactly that case; duplicates
                        // across locators keep the first key seen.
                        if (!name.StartsWith("isc", StringComparison.Ordinal) || found.ContainsKey(name))
                        {
                            continue;
                        }
                        found[name] = new InteractableEntry { Key = key };
                    }
                }
            }
            catch (Exception e)
            {
                // Entries gathered before the failure are kept, and the legacy scan below still
                // runs.
                NotCreativePlugin.Log.LogWarning("Could not read the Addressables catalog: " + e.Message);
            }

            List<string> legacyPaths = new List<string>();
            LegacyResourcesAPI.GetAllPaths(legacyPaths);
            foreach (string path in legacyPaths)
            {
                if (!path.StartsWith(LegacyIscPrefix, StringComparison.Ordinal))
                {
                    continue;
                }
                // The name is everything after the prefix, without the "isc" check used for
                // Addressables keys.
                string name = path.Substring(LegacyIscPrefix.Length);
                if (found.ContainsKey(name))
                {
                    continue;
                }
                found[name] = new InteractableEntry { Key = path, IsLegacyPath = true };
            }

            foreach (KeyValuePair<string, InteractableEntry> pair in found)
            {
                InteractableEntry entry = pair.Value;
                // Drops the first three characters, the "isc" prefix on Addressables names, before
                // Humanize formats the rest.
                entry.Name = Helpers.Humanize(pair.Key.Substring(3));
                entry.Subtitle = pair.Key;
                // The description shows the key or path the card will be loaded from.
                entry.Description = entry.Key;
                // Lowercased because the string CategoryOf matches lowercase substrings only.
                entry.Category = CategoryOf(pair.Key.ToLowerInvariant());
                entry.Color = InteractableCategoryColors[(int)entry.Category];
                entry.BuildSearch();
                Interactables.Add(entry);
            }
            Interactables.Sort((a, b) => string.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase));
            NotCreativePlugin.Log.LogInfo(string.Format("Catalogs: {0} interactable spawn cards.", Interactables.Count));
        }

        /// <summary>
        /// Checks run in order and the first match wins, so a name containing both "shrine" and
        /// "chest" is a Shrine.
        /// </summary>
        private static InteractableCategory CategoryOf(string name)
        {
            if (name.Contains("portal"))
            {
                return InteractableCategory.Portal;
            }
            if (name.Contains("shrine"))
            {
                return InteractableCategory.Shrine;
            }
            if (name.Contains("duplicator") || name.Contains("printer"))
            {
                return InteractableCategory.Printer;
            }
            if (name.Contains("drone") || name.Contains("turret"))
            {
                return InteractableCategory.Drone;
            }
            if (name.Contains("chest") || name.Contains("barrel") || name.Contains("lockbox") || name.Contains("shop") || name.Contains("casino"))
            {
                return InteractableCategory.Chest;
            }
            return InteractableCategory.Other;
        }

        // Loads the spawn card on first use and keeps it for later.
        public static InteractableSpawnCard LoadCard(InteractableEntry entry)
        {
            // A cached card is returned without touching the loaders again.
            if (entry.Card)
            {
                return entry.Card;
            }
            try
            {
                // WaitForCompletion blocks the calling thread until the Addressables load
                // finishes.
                entry.Card = entry.IsLegacyPath
                    ? LegacyResourcesAPI.Load<InteractableSpawnCard>(entry.Key)
                    : Addressables.LoadAssetAsync<InteractableSpawnCard>(entry.Key).WaitForCompletion();
            }
            catch (Exception e)
            {
                // On failure Card stays null, so the next call tries to load again.
                NotCreativePlugin.Log.LogWarning("Could not load " + entry.Key + ": " + e.Message);
            }
            // Can return null when loading failed or the asset is not a spawn card; callers must
            // check.
            return entry.Card;
        }
    }
    #endregion
}
