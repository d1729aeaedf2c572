/*
 * Builds one fixed set of game content and hands it to the game's catalogs, then files
 * interactable spawn cards under Addressables keys and legacy resource paths. Register does
 * everything in a fixed order. The expansion comes first because items, equipment and a scene
 * point at it, colours come before the tier defs that refer to them, and the two aspect equipment
 * defs are made before the elites that wrap them. Every def comes from Def, every name token goes
 * through Token into the language table, and every prefab is parented by Prefab under one shared
 * holder, so Name can turn any of those tokens back into text. The host reads FirstStage and
 * SurvivorBodies after Register to set up its run.
 */
using System.Collections.Generic;
using System.Linq;
using KinematicCharacterController;
using RoR2;
using RoR2.ExpansionManagement;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Example
{
    /// <summary>
    /// Marks an interactable's prefab, so the spawned ones can be listed.
    /// </summary>
    public class Interactable : MonoBehaviour
    {
        /// <summary>
        /// Card sets this to the name the card was built from, so Card("Chest1") gives "Chest1";
        /// the host's HUD lists interactables by this text.
        /// </summary>
        public string displayName;
    }

    /// <summary>
    /// The small content set the host registers, with invented plain names: items of every tier
    /// (one hidden pair, one behind an expansion that is off, one of tier 10), equipment of each
    /// category, monsters, survivors, stages, elites and interactable spawn cards.
    /// </summary>
    public static class Content
    {
        /// <summary>
        /// Built first in Register; one item, one equipment and one scene take it as
        /// requiredExpansion.
        /// </summary>
        public static ExpansionDef Frontier;
        /// <summary>
        /// The same instance that goes into the scene catalog, so the host can start its run and
        /// stage on it.
        /// </summary>
        public static SceneDef FirstStage;
        /// <summary>
        /// Ranger at index 0 and Mechanic at 1, in the order of the survivor defs; the host gives
        /// index 0 to the player.
        /// </summary>
        public static GameObject[] SurvivorBodies;

        // Prefabs live under an inactive holder, so they are neither updated nor found in the world.
        private static GameObject prefabs;

        public static void Register()
        {
            // The holder is the only marker that Register has run, so a second call returns at
            // once. It is tested with Unity's truth test, so once the holder has been destroyed,
            // the next call builds and registers everything anew.
            if (prefabs)
            {
                return;
            }
            prefabs = new GameObject("Prefabs");
            // Made inactive before any prefab is parented to it, so every child is inactive in the
            // hierarchy from the start.
            prefabs.SetActive(false);
            Frontier = Def<ExpansionDef>("Frontier");

            // Colours are set before the tier defs, which store only a colour index; tier 10
            // reuses the equipment colour.
            var colors = new Dictionary<ColorCatalog.ColorIndex, Color>
            {
                [ColorCatalog.ColorIndex.Tier1Item] = new Color(0.93f, 0.93f, 0.93f),
                [ColorCatalog.ColorIndex.Tier2Item] = new Color(0.47f, 0.8f, 0.3f),
                [ColorCatalog.ColorIndex.Tier3Item] = new Color(0.9f, 0.3f, 0.3f),
                [ColorCatalog.ColorIndex.BossItem] = new Color(0.9f, 0.85f, 0.3f),
                [ColorCatalog.ColorIndex.LunarItem] = new Color(0.3f, 0.6f, 0.95f),
                [ColorCatalog.ColorIndex.VoidItem] = new Color(0.8f, 0.4f, 0.85f),
                [ColorCatalog.ColorIndex.Equipment] = new Color(1f, 0.55f, 0.1f),
            };
            foreach (var pair in colors)
            {
                ColorCatalog.SetColor(pair.Key, pair.Value);
            }
            // One def for each tier the items below use, including the numbered tier 10 that
            // HoneyBread takes. NoTier gets none, and only the two hidden items use it.
            ItemTierCatalog.SetItemTierDefs(new[]
            {
                Tier(ItemTier.Tier1, ColorCatalog.ColorIndex.Tier1Item),
                Tier(ItemTier.Tier2, ColorCatalog.ColorIndex.Tier2Item),
                Tier(ItemTier.Tier3, ColorCatalog.ColorIndex.Tier3Item),
                Tier(ItemTier.Boss, ColorCatalog.ColorIndex.BossItem),
                Tier(ItemTier.Lunar, ColorCatalog.ColorIndex.LunarItem),
                Tier(ItemTier.VoidTier1, ColorCatalog.ColorIndex.VoidItem),
                Tier((ItemTier)10, ColorCatalog.ColorIndex.Equipment),
            });

            // Stored into the RoR2Content fields before the catalog call, so the instances
            // reachable through those fields are the very ones registered; both are hidden and
            // have no tier.
            RoR2Content.Items.BoostHp = Item("BoostHp", "Health Boost", ItemTier.NoTier, true);
            RoR2Content.Items.BoostDamage = Item("BoostDamage", "Damage Boost", ItemTier.NoTier, true);
            ItemCatalog.SetItemDefs(new[]
            {
                Item("SwiftFeather", "Swift Feather", ItemTier.Tier1),
                Item("IronBuckler", "Iron Buckler", ItemTier.Tier1),
                Item("EmberCharm", "Ember Charm", ItemTier.Tier2),
                Item("FrontierCompass", "Frontier Compass", ItemTier.Tier2, expansion: Frontier),
                Item("CrownOfAges", "Crown of Ages", ItemTier.Tier3),
                Item("TitanHeart", "Titan Heart", ItemTier.Boss),
                Item("MoonGlass", "Moon Glass", ItemTier.Lunar),
                Item("HollowSeed", "Hollow Seed", ItemTier.VoidTier1),
                Item("HoneyBread", "Honey Bread", (ItemTier)10),
                RoR2Content.Items.BoostHp,
                RoR2Content.Items.BoostDamage,
            });

            // Kept in locals because the same two instances go both into the equipment catalog and
            // into the elite defs below.
            EquipmentDef fire = Equipment("EliteFireEquipment", "Ember Aspect", aspect: true);
            EquipmentDef ice = Equipment("EliteIceEquipment", "Frost Aspect", aspect: true);
            EquipmentCatalog.SetEquipmentDefs(new[]
            {
                Equipment("SignalFlare", "Signal Flare"),
                Equipment("TimeBell", "Time Bell", expansion: Frontier),
                Equipment("EclipseMirror", "Eclipse Mirror", lunar: true),
                Equipment("WarDrum", "War Drum", boss: true),
                fire,
                ice,
            });
            EliteCatalog.SetEliteDefs(new[]
            {
                Elite("EliteFire", "Blazing", fire, new Color(1f, 0.45f, 0.2f)),
                Elite("EliteIce", "Frozen", ice, new Color(0.6f, 0.85f, 1f)),
            });

            SurvivorBodies = new[] { Body("RangerBody", "Ranger"), Body("MechanicBody", "Mechanic") };
            SurvivorCatalog.SetSurvivorDefs(new[]
            {
                Survivor("Ranger", SurvivorBodies[0], new Color(0.9f, 0.7f, 0.3f)),
                Survivor("Mechanic", SurvivorBodies[1], new Color(0.4f, 0.8f, 0.9f)),
            });
            // Each master gets its own body prefab. Only the golem body is a champion, so it alone
            // starts with 2000 base health against 100 for the others.
            MasterCatalog.SetAiMasters(new[]
            {
                Master("BeetleMaster", Body("BeetleBody", "Stone Beetle")),
                Master("ImpMaster", Body("ImpBody", "Rock Imp")),
                Master("GolemMaster", Body("GolemBody", "Ancient Golem", champion: true)),
            });

            // Built ahead of the array so the field and the catalog share one instance.
            FirstStage = Scene("greenplains", "Green Plains", SceneType.Stage, 1);
            // Stage orders run 1, 2, 2, 3 over the four stages, with Sky Temple behind Frontier.
            // The menu and the two scenes of numbered types 4 and 5 have order 0, and only the
            // title is an offline scene.
            SceneCatalog.SetSceneDefs(new[]
            {
                Scene("title", "Title", SceneType.Menu, 0, offline: true),
                FirstStage,
                Scene("drylakes", "Dry Lakes", SceneType.Stage, 2),
                Scene("skytemple", "Sky Temple", SceneType.Stage, 2, Frontier),
                Scene("frozenpeak", "Frozen Peak", SceneType.Stage, 3),
                Scene("hiddenvault", "Hidden Vault", (SceneType)4, 0),
                Scene("goldshore", "Gold Shore", (SceneType)5, 0),
            });

            // Each Card call builds a new card and prefab, so Chest1 ends up as two separate
            // cards: one under the Addressables key "Content/Chest1/iscChest1.asset" and one under
            // "SpawnCards/InteractableSpawnCard/iscChest1".
            foreach (string name in new[] { "Chest1", "ShrineChance", "BrokenDrone", "Duplicator" })
            {
                Addressables.Register("Content/" + name + "/isc" + name + ".asset", Card(name));
            }
            Addressables.Register("Content/Misc/MysteryBox.asset", Card("MysteryBox"));
            foreach (string name in new[] { "Chest1", "ShopPortal", "Barrel1", "Scrapper" })
            {
                LegacyResourcesAPI.Register("SpawnCards/InteractableSpawnCard/isc" + name, Card(name));
            }
            LegacyResourcesAPI.Register("SpawnCards/CharacterSpawnCard/cscBeetle", Card("Beetle"));
        }

        private static T Def<T>(string name) where T : ScriptableObject
        {
            T def = ScriptableObject.CreateInstance<T>();
            def.name = name;
            return def;
        }

        /// <summary>
        /// The token is the upper-cased name plus "_NAME", so Token("SwiftFeather", "Swift
        /// Feather") stores "Swift Feather" under "SWIFTFEATHER_NAME"; a second call with the same
        /// name overwrites the text.
        /// </summary>
        private static string Token(string name, string text)
        {
            string token = name.ToUpperInvariant() + "_NAME";
            Language.SetString(token, text);
            return token;
        }

        private static ItemTierDef Tier(ItemTier tier, ColorCatalog.ColorIndex color)
        {
            // The def is named after the tier's ToString, e.g. "Tier1".
            ItemTierDef def = Def<ItemTierDef>(tier.ToString());
            def.tier = tier;
            def.colorIndex = color;
            return def;
        }

        private static ItemDef Item(string name, string text, ItemTier tier, bool hidden = false, ExpansionDef expansion = null)
        {
            ItemDef def = Def<ItemDef>(name);
            def.nameToken = Token(name, text);
            // The pickup text wraps the display text in a utility style tag, e.g.
            // "<style=cIsUtility>Swift Feather</style> does what it says." under
            // "SWIFTFEATHER_PICKUP".
            def.pickupToken = name.ToUpperInvariant() + "_PICKUP";
            Language.SetString(def.pickupToken, "<style=cIsUtility>" + text + "</style> does what it says.");
            def.tier = tier;
            def.hidden = hidden;
            def.requiredExpansion = expansion;
            return def;
        }

        private static EquipmentDef Equipment(string name, string text, bool lunar = false, bool boss = false, bool aspect = false, ExpansionDef expansion = null)
        {
            EquipmentDef def = Def<EquipmentDef>(name);
            def.nameToken = Token(name, text);
            def.isLunar = lunar;
            def.isBoss = boss;
            // Only aspect equipment gets a passive buff, a bare BuffDef named after the equipment
            // plus "Buff", e.g. "EliteFireEquipmentBuff".
            def.passiveBuffDef = aspect ? Def<BuffDef>(name + "Buff") : null;
            // Lunar wins over boss when both flags are set; with neither, the equipment colour is
            // used.
            def.colorIndex = lunar ? ColorCatalog.ColorIndex.LunarItem : boss ? ColorCatalog.ColorIndex.BossItem : ColorCatalog.ColorIndex.Equipment;
            def.cooldown = 30f;
            def.requiredExpansion = expansion;
            return def;
        }

        private static EliteDef Elite(string name, string modifier, EquipmentDef aspect, Color color)
        {
            EliteDef def = Def<EliteDef>(name);
            def.modifierToken = name.ToUpperInvariant() + "_MODIFIER";
            // The text keeps a "{0}" placeholder after the modifier, e.g. "Blazing {0}" under
            // "ELITEFIRE_MODIFIER".
            Language.SetString(def.modifierToken, modifier + " {0}");
            def.eliteEquipmentDef = aspect;
            def.color = color;
            // Both elites get the same 4x health and 2x damage coefficients.
            def.healthBoostCoefficient = 4f;
            def.damageBoostCoefficient = 2f;
            return def;
        }

        private static GameObject Prefab(string name)
        {
            GameObject prefab = new GameObject(name);
            // Needs Register to have created the holder first; before that, prefabs is null and
            // this line throws.
            prefab.transform.SetParent(prefabs.transform);
            return prefab;
        }

        private static GameObject Body(string name, string text, bool champion = false)
        {
            GameObject prefab = Prefab(name);
            CharacterBody body = prefab.AddComponent<CharacterBody>();
            body.baseNameToken = Token(name, text);
            body.isChampion = champion;
            body.baseMaxHealth = champion ? 2000f : 100f;
            body.baseMaxShield = 20f;
            body.maxJumpCount = 1;
            prefab.AddComponent<HealthComponent>();
            prefab.AddComponent<SkillLocator>();
            prefab.AddComponent<GenericSkill>().skillName = "Primary";
            GenericSkill utility = prefab.AddComponent<GenericSkill>();
            utility.skillName = "Utility";
            // The chained assignment sets stock to 2 and then maxStock to that result, so the
            // utility skill starts full at 2 of 2; the primary skill keeps its defaults.
            utility.maxStock = utility.stock = 2;
            prefab.AddComponent<InputBankTest>();
            prefab.AddComponent<CharacterMotor>();
            prefab.AddComponent<KinematicCharacterMotor>();
            prefab.AddComponent<EquipmentSlot>();
            prefab.AddComponent<TeamComponent>();
            prefab.AddComponent<Interactor>();
            return prefab;
        }

        private static SurvivorDef Survivor(string name, GameObject body, Color color)
        {
            SurvivorDef def = Def<SurvivorDef>(name);
            // The survivor reuses the body's name token, so its name reads as the body's text,
            // e.g. "Ranger"; the body must carry a CharacterBody, as every prefab from Body does.
            def.displayNameToken = body.GetComponent<CharacterBody>().baseNameToken;
            def.bodyPrefab = body;
            def.primaryColor = color;
            return def;
        }

        private static CharacterMaster Master(string name, GameObject body)
        {
            GameObject prefab = Prefab(name);
            CharacterMaster master = prefab.AddComponent<CharacterMaster>();
            prefab.AddComponent<Inventory>();
            master.bodyPrefab = body;
            master.teamIndex = TeamIndex.Monster;
            // Returns the component rather than its GameObject, which is what the master catalog
            // array takes here.
            return master;
        }

        private static SceneDef Scene(string name, string text, SceneType type, int order, ExpansionDef expansion = null, bool offline = false)
        {
            SceneDef def = Def<SceneDef>(name);
            def.nameToken = Token(name, text);
            def.sceneType = type;
            def.stageOrder = order;
            def.requiredExpansion = expansion;
            def.isOfflineScene = offline;
            return def;
        }

        private static InteractableSpawnCard Card(string name)
        {
            // The card is named with an "isc" prefix and its prefab without one, e.g.
            // Card("Chest1") gives card "iscChest1" with prefab "Chest1".
            InteractableSpawnCard card = Def<InteractableSpawnCard>("isc" + name);
            card.prefab = Prefab(name);
            card.prefab.AddComponent<Interactable>().displayName = name;
            return card;
        }

        /// <summary>
        /// Turns a token set through Token, or through the other SetString calls here, back into
        /// its text.
        /// </summary>
        public static string Name(string token) => Language.GetString(token);

        /// <summary>
        /// Filters with Unity's truth test, so null or destroyed catalog entries are skipped.
        /// </summary>
        public static IEnumerable<ItemDef> Items => ItemCatalog.allItemDefs.Where(def => def);
    }
}
