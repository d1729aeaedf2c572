// Stand-in for the game the plugin runs in: content catalogs, the run, characters, teams, the stage, the teleporter and the UI event system.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using KinematicCharacterController;
using MonoMod.RuntimeDetour;
using RoR2.ExpansionManagement;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace RoR2.ExpansionManagement
{
    /// <summary>Content a run can turn off; defs name the expansion they need.</summary>
    public class ExpansionDef : ScriptableObject
    {
    }
}

namespace KinematicCharacterController
{
    /// <summary>A motor's collisions: while they and ground solving are on, the ground stops the body.</summary>
    public class KinematicCharacterMotor : MonoBehaviour
    {
        public bool capsuleCollisionsActive { get; private set; } = true;
        public bool movementCollisionsSolvingActive { get; private set; } = true;
        public bool groundSolvingActive { get; private set; } = true;

        public void SetCapsuleCollisionsActivation(bool active) => capsuleCollisionsActive = active;
        public void SetMovementCollisionsSolvingActivation(bool active) => movementCollisionsSolvingActive = active;
        public void SetGroundSolvingActivation(bool active) => groundSolvingActive = active;
    }
}

namespace RoR2
{
    public enum ItemIndex { None = -1 }

    public enum EquipmentIndex { None = -1 }

    public enum EliteIndex { None = -1 }

    // 10 is a tier with no name here (food); the plugin matches it by number.
    public enum ItemTier { Tier1, Tier2, Tier3, Lunar, Boss, NoTier, VoidTier1, VoidTier2, VoidTier3, VoidBoss }

    // 2, 4 and 5 are playable scene kinds with no name here; the plugin lists them beside Stage.
    public enum SceneType { Menu = 0, Stage = 1 }

    public enum TeamIndex { None = -1, Neutral, Player, Monster, Lunar, Void }

    // ---- content definitions ----

    public class ItemDef : ScriptableObject
    {
        public ItemIndex itemIndex = ItemIndex.None;
        public ItemTier tier;
        public bool hidden;
        public string nameToken;
        public string pickupToken;
        public ExpansionDef requiredExpansion;
        public Sprite pickupIconSprite;
        public AssetReferenceT<Sprite> pickupIconReference;

        public Sprite GetIcon() => pickupIconSprite;
        public AssetReferenceT<Sprite> GetIconReference() => pickupIconReference;
    }

    public class ItemTierDef : ScriptableObject
    {
        public ItemTier tier;
        public ColorCatalog.ColorIndex colorIndex;
    }

    public class EquipmentDef : ScriptableObject
    {
        public EquipmentIndex equipmentIndex = EquipmentIndex.None;
        public string nameToken;
        public string pickupToken;
        public bool isLunar;
        public bool isBoss;
        /// <summary>Set on an elite aspect: the buff it grants while held.</summary>
        public BuffDef passiveBuffDef;
        public ColorCatalog.ColorIndex colorIndex;
        public float cooldown;
        public ExpansionDef requiredExpansion;
        public Sprite pickupIconSprite;
        public AssetReferenceT<Sprite> pickupIconReference;

        public Sprite GetIcon() => pickupIconSprite;
        public AssetReferenceT<Sprite> GetIconReference() => pickupIconReference;
    }

    public class BuffDef : ScriptableObject
    {
    }

    public class EliteDef : ScriptableObject
    {
        public EquipmentDef eliteEquipmentDef;
        /// <summary>A name format such as "{0} Fiery".</summary>
        public string modifierToken;
        public Color color;
        public float healthBoostCoefficient = 1f;
        public float damageBoostCoefficient = 1f;
    }

    public class SurvivorDef : ScriptableObject
    {
        public GameObject bodyPrefab;
        public string displayNameToken;
        public Color primaryColor;

        public string cachedName => name;
    }

    public class SceneDef : ScriptableObject
    {
        public SceneType sceneType;
        /// <summary>Place in the stage loop; 0 or less for a scene outside it.</summary>
        public int stageOrder;
        public bool isOfflineScene;
        public string nameToken;
        public string subtitleToken;
        public ExpansionDef requiredExpansion;

        public string cachedName => name;
    }

    // ---- catalogs: the host registers the content through the Set... methods ----

    public static class ItemCatalog
    {
        private static ItemDef[] defs = new ItemDef[0];

        public static int itemCount => defs.Length;
        public static IReadOnlyList<ItemDef> allItemDefs => defs;

        public static ItemDef GetItemDef(ItemIndex itemIndex) => (uint)itemIndex < (uint)defs.Length ? defs[(int)itemIndex] : null;

        /// <summary>Each def's itemIndex becomes its place in the array.</summary>
        public static void SetItemDefs(ItemDef[] itemDefs)
        {
            defs = (ItemDef[])itemDefs.Clone();
            for (int i = 0; i < defs.Length; i++)
            {
                defs[i].itemIndex = (ItemIndex)i;
            }
        }
    }

    public static class ItemTierCatalog
    {
        private static readonly Dictionary<ItemTier, ItemTierDef> defs = new Dictionary<ItemTier, ItemTierDef>();

        public static ItemTierDef GetItemTierDef(ItemTier tier) => defs.TryGetValue(tier, out ItemTierDef def) ? def : null;

        public static void SetItemTierDefs(ItemTierDef[] tierDefs)
        {
            defs.Clear();
            foreach (ItemTierDef def in tierDefs)
            {
                defs[def.tier] = def;
            }
        }
    }

    public static class ColorCatalog
    {
        public enum ColorIndex { None, Tier1Item, Tier2Item, Tier3Item, BossItem, LunarItem, VoidItem, Equipment }

        private static readonly Dictionary<ColorIndex, Color> colors = new Dictionary<ColorIndex, Color>();

        // An index with no colour registered draws untinted.
        public static Color GetColor(ColorIndex colorIndex) => colors.TryGetValue(colorIndex, out Color color) ? color : Color.white;

        public static void SetColor(ColorIndex colorIndex, Color color) => colors[colorIndex] = color;
    }

    public static class EquipmentCatalog
    {
        private static EquipmentDef[] defs = new EquipmentDef[0];

        public static int equipmentCount => defs.Length;

        public static EquipmentDef GetEquipmentDef(EquipmentIndex equipmentIndex) => (uint)equipmentIndex < (uint)defs.Length ? defs[(int)equipmentIndex] : null;

        /// <summary>Each def's equipmentIndex becomes its place in the array.</summary>
        public static void SetEquipmentDefs(EquipmentDef[] equipmentDefs)
        {
            defs = (EquipmentDef[])equipmentDefs.Clone();
            for (int i = 0; i < defs.Length; i++)
            {
                defs[i].equipmentIndex = (EquipmentIndex)i;
            }
        }
    }

    public static class EliteCatalog
    {
        private static EliteDef[] defs = new EliteDef[0];

        public static IReadOnlyList<EliteIndex> eliteList => Enumerable.Range(0, defs.Length).Select(i => (EliteIndex)i).ToArray();

        public static EliteDef GetEliteDef(EliteIndex eliteIndex) => (uint)eliteIndex < (uint)defs.Length ? defs[(int)eliteIndex] : null;

        /// <summary>An elite's index is its place in the array.</summary>
        public static void SetEliteDefs(EliteDef[] eliteDefs) => defs = (EliteDef[])eliteDefs.Clone();
    }

    public static class SurvivorCatalog
    {
        private static SurvivorDef[] defs = new SurvivorDef[0];

        public static IReadOnlyList<SurvivorDef> orderedSurvivorDefs => defs;

        public static void SetSurvivorDefs(SurvivorDef[] survivorDefs) => defs = (SurvivorDef[])survivorDefs.Clone();

        public static SurvivorDef FindSurvivorDefFromBody(GameObject bodyPrefab) => bodyPrefab ? Array.Find(defs, def => def && def.bodyPrefab == bodyPrefab) : null;
    }

    public static class MasterCatalog
    {
        private static CharacterMaster[] masters = new CharacterMaster[0];

        public static IReadOnlyList<CharacterMaster> allAiMasters => masters;

        public static void SetAiMasters(CharacterMaster[] masterPrefabs) => masters = (CharacterMaster[])masterPrefabs.Clone();
    }

    public static class SceneCatalog
    {
        private static SceneDef[] defs = new SceneDef[0];

        public static IReadOnlyList<SceneDef> allSceneDefs => defs;

        public static void SetSceneDefs(SceneDef[] sceneDefs) => defs = (SceneDef[])sceneDefs.Clone();

        public static SceneDef GetSceneDefForCurrentScene() => Run.instance ? Run.instance.currentSceneDef : null;
    }

    public static class Language
    {
        private static readonly Dictionary<string, string> strings = new Dictionary<string, string>();

        // A token with no string reads as itself, as untranslated text does.
        public static string GetString(string token) => token != null && strings.TryGetValue(token, out string text) ? text : token;

        public static void SetString(string token, string text) => strings[token] = text;
    }

    /// <summary>Assets under old-style resource paths, such as "SpawnCards/InteractableSpawnCard/iscChest".</summary>
    public static class LegacyResourcesAPI
    {
        private static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public static void GetAllPaths(List<string> dest) => dest.AddRange(assets.Keys);

        public static T Load<T>(string path) where T : Object => assets.TryGetValue(path, out Object asset) ? asset as T : null;

        public static void Register(string path, Object asset) => assets[path] = asset;
    }

    public static class RoR2Content
    {
        public static class Items
        {
            public static ItemDef BoostHp;
            public static ItemDef BoostDamage;
        }
    }

    // ---- pickups ----

    /// <summary>Items by item index, then equipment after them; -1 is none.</summary>
    public record struct PickupIndex(int value)
    {
        public static readonly PickupIndex none = new PickupIndex(-1);
    }

    public static class PickupCatalog
    {
        // Hidden items are never picked up, so they have no pickup.
        public static PickupIndex FindPickupIndex(ItemIndex itemIndex)
        {
            ItemDef def = ItemCatalog.GetItemDef(itemIndex);
            return def && !def.hidden ? new PickupIndex((int)itemIndex) : PickupIndex.none;
        }

        public static PickupIndex FindPickupIndex(EquipmentIndex equipmentIndex) =>
            EquipmentCatalog.GetEquipmentDef(equipmentIndex) ? new PickupIndex(ItemCatalog.itemCount + (int)equipmentIndex) : PickupIndex.none;

        /// <summary>The item a pickup gives; None when it gives none.</summary>
        public static ItemIndex GetItemIndex(PickupIndex pickupIndex) =>
            pickupIndex.value >= 0 && pickupIndex.value < ItemCatalog.itemCount ? (ItemIndex)pickupIndex.value : ItemIndex.None;

        /// <summary>The equipment a pickup gives; None when it gives none.</summary>
        public static EquipmentIndex GetEquipmentIndex(PickupIndex pickupIndex)
        {
            int index = pickupIndex.value - ItemCatalog.itemCount;
            return pickupIndex.value >= 0 && index >= 0 && index < EquipmentCatalog.equipmentCount ? (EquipmentIndex)index : EquipmentIndex.None;
        }
    }

    public record struct UniquePickup(PickupIndex pickupIndex);

    /// <summary>A launched pickup. It stays where it was made and keeps its launch velocity.</summary>
    public class PickupDropletController : MonoBehaviour
    {
        public UniquePickup pickup;
        public Vector3 velocity;

        // The flag plays no part in the stand-in's droplets.
        public static void CreatePickupDroplet(UniquePickup pickup, Vector3 position, Vector3 velocity, bool fromCommand)
        {
            GameObject droplet = new GameObject("PickupDroplet");
            droplet.transform.position = position;
            PickupDropletController controller = droplet.AddComponent<PickupDropletController>();
            controller.pickup = pickup;
            controller.velocity = velocity;
        }
    }

    // ---- application, run and stage ----

    public static class RoR2Application
    {
        public static bool isInSinglePlayer { get; set; }
    }

    /// <summary>The game's own pause: time stops while it is on and runs at normal speed after.</summary>
    public class PauseStopController : MonoBehaviour
    {
        private bool paused;

        public static PauseStopController instance { get; private set; }

        public bool isPaused
        {
            get => paused;
            set
            {
                paused = value;
                Time.timeScale = value ? 0f : 1f;
            }
        }

        private void Awake() => instance = this;
        private void OnDestroy() => instance = ReferenceEquals(instance, this) ? null : instance;
    }

    public class Run : MonoBehaviour
    {
        public static Run instance { get; private set; }

        public int stageClearCount;
        /// <summary>The stage being played; the host sets the first.</summary>
        public SceneDef currentSceneDef;
        /// <summary>The expansions on in this run; the host fills it.</summary>
        public List<ExpansionDef> enabledExpansions;

        /// <summary>
        /// The lowest stageOrder above the current stage's, wrapping to the lowest. Only Stage
        /// scenes with a stageOrder above 0 whose expansion is on count.
        /// </summary>
        public SceneDef nextStageScene
        {
            get
            {
                int current = currentSceneDef ? currentSceneDef.stageOrder : 0;
                List<SceneDef> loop = SceneCatalog.allSceneDefs
                    .Where(def => def && def.sceneType == SceneType.Stage && def.stageOrder > 0 && !Locked(def.requiredExpansion))
                    .OrderBy(def => def.stageOrder).ToList();
                return loop.Find(def => def.stageOrder > current) ?? loop.FirstOrDefault();
            }
        }

        public bool IsExpansionEnabled(ExpansionDef expansionDef) => expansionDef && enabledExpansions.Contains(expansionDef);

        public bool IsItemExpansionLocked(ItemIndex itemIndex) => Locked(ItemCatalog.GetItemDef(itemIndex)?.requiredExpansion);

        public bool IsEquipmentExpansionLocked(EquipmentIndex equipmentIndex) => Locked(EquipmentCatalog.GetEquipmentDef(equipmentIndex)?.requiredExpansion);

        private bool Locked(ExpansionDef required) => required && !IsExpansionEnabled(required);

        /// <summary>Counts the current stage as cleared and moves the run and the stage to the scene.</summary>
        public void AdvanceStage(SceneDef nextScene)
        {
            stageClearCount++;
            currentSceneDef = nextScene;
            if (Stage.instance)
            {
                Stage.instance.sceneDef = nextScene;
            }
        }

        private void Awake()
        {
            instance = this;
            enabledExpansions = new List<ExpansionDef>();
        }

        private void OnDestroy() => instance = ReferenceEquals(instance, this) ? null : instance;

        /// <summary>
        /// For each local user's living body: the motor moves it with the input it holds, the
        /// held keys become its next input, and its equipment cools down.
        /// </summary>
        private void Update()
        {
            foreach (LocalUser user in LocalUserManager.localUsers)
            {
                CharacterMaster master = user.cachedMaster;
                CharacterBody body = master ? master.GetBody() : null;
                if (!body || !body.healthComponent || !body.healthComponent.alive)
                {
                    continue;
                }
                InputBankTest bank = body.inputBank;
                if (body.characterMotor)
                {
                    body.characterMotor.Move(bank ? bank.moveVector : Vector3.zero, body.moveSpeed, Time.deltaTime);
                }
                if (bank)
                {
                    // While the user's UI has focus it takes the keys, so the body gets none.
                    bool keys = !user.isUIFocused;
                    bank.jump.down = keys && Input.GetKey(KeyCode.Space);
                    bank.moveVector = keys ? new Vector3(Axis(KeyCode.D, KeyCode.A), 0f, Axis(KeyCode.W, KeyCode.S)) : Vector3.zero;
                }
                if (master.inventory)
                {
                    master.inventory.TickEquipmentCooldowns(Time.deltaTime);
                }
            }
        }

        private static float Axis(KeyCode plus, KeyCode minus) => (Input.GetKey(plus) ? 1f : 0f) - (Input.GetKey(minus) ? 1f : 0f);
    }

    public class Stage : MonoBehaviour
    {
        public static Stage instance { get; private set; }

        public SceneDef sceneDef;
        public Vector3 spawnPosition;

        public void RespawnCharacter(CharacterMaster characterMaster)
        {
            if (characterMaster)
            {
                characterMaster.Respawn(spawnPosition, Quaternion.identity, false);
            }
        }

        private void Awake() => instance = this;
        private void OnDestroy() => instance = ReferenceEquals(instance, this) ? null : instance;
    }

    // ---- users ----

    public class LocalUser
    {
        private static readonly MethodBase IsUIFocusedGetter = typeof(LocalUser).GetProperty(nameof(isUIFocused)).GetGetMethod();

        public CharacterMaster cachedMaster;
        public NetworkUser currentNetworkUser;

        // Goes through the hook machinery, so a plugin's Hook on this getter applies.
        public bool isUIFocused => Hook.Invoke<LocalUser, bool>(IsUIFocusedGetter, self => PauseStopController.instance && PauseStopController.instance.isPaused, this);
    }

    public static class LocalUserManager
    {
        internal static readonly List<LocalUser> localUsers = new List<LocalUser>();

        public static LocalUser GetFirstLocalUser() => localUsers.Count > 0 ? localUsers[0] : null;

        public static void AddLocalUser(LocalUser localUser) => localUsers.Add(localUser);

        public static void ClearLocalUsers() => localUsers.Clear();
    }

    public class NetworkUser : MonoBehaviour
    {
        public uint lunarCoins;

        public void AwardLunarCoins(uint count) => lunarCoins = (uint)Math.Min((ulong)lunarCoins + count, uint.MaxValue);
    }

    // ---- characters ----

    public class CharacterMaster : MonoBehaviour
    {
        public GameObject bodyPrefab;
        public TeamIndex teamIndex;
        public uint money;
        /// <summary>Where the last body died; zero until one has.</summary>
        public Vector3 deathFootPosition;
        /// <summary>For a summoned minion: the master of the body that summoned it.</summary>
        public CharacterMaster minionOwnerMaster;

        private CharacterBody bodyInstance;

        public Inventory inventory => GetComponent<Inventory>();

        public CharacterBody GetBody() => bodyInstance ? bodyInstance : null;

        // The flag plays no part here: money is money wherever it comes from.
        public void GiveMoney(uint amount, bool countAsEarned) => money = (uint)Math.Min((ulong)money + amount, uint.MaxValue);

        /// <summary>
        /// Replaces any body with a new one from bodyPrefab at the place, on this master's team,
        /// with fresh stats and full health. Null without a body prefab.
        /// </summary>
        public CharacterBody Respawn(Vector3 footPosition, Quaternion rotation, bool wasRevivedMidStage)
        {
            if (GetBody())
            {
                Object.Destroy(bodyInstance.gameObject);
            }
            CharacterBody prefab = bodyPrefab ? bodyPrefab.GetComponent<CharacterBody>() : null;
            bodyInstance = prefab ? Object.Instantiate(prefab, footPosition, rotation) : null;
            if (!bodyInstance)
            {
                return null;
            }
            bodyInstance.master = this;
            if (bodyInstance.teamComponent)
            {
                bodyInstance.teamComponent.teamIndex = teamIndex;
            }
            bodyInstance.MarkAllStatsDirty();
            if (bodyInstance.healthComponent)
            {
                bodyInstance.healthComponent.Fill();
            }
            return bodyInstance;
        }
    }

    public class CharacterBody : MonoBehaviour
    {
        public string baseNameToken;
        public bool isChampion;
        public Texture portraitIcon;
        public int maxJumpCount = 1;

        public float baseMoveSpeed = 7f;
        public float baseDamage = 12f;
        public float baseAttackSpeed = 1f;
        public float baseMaxHealth = 100f;
        public float baseMaxShield;

        // The current values, set by MarkAllStatsDirty.
        public float moveSpeed { get; private set; }
        public float damage { get; private set; }
        public float attackSpeed { get; private set; }
        public float maxHealth { get; private set; }
        public float maxShield { get; private set; }

        public CharacterMaster master { get; internal set; }
        public Inventory inventory => master ? master.inventory : null;

        public HealthComponent healthComponent => GetComponent<HealthComponent>();
        public SkillLocator skillLocator => GetComponent<SkillLocator>();
        public InputBankTest inputBank => GetComponent<InputBankTest>();
        public CharacterMotor characterMotor => GetComponent<CharacterMotor>();
        public EquipmentSlot equipmentSlot => GetComponent<EquipmentSlot>();
        public TeamComponent teamComponent => GetComponent<TeamComponent>();

        public Vector3 corePosition => transform.position + Vector3.up;
        public Vector3 footPosition => transform.position;

        // Only the server runs the game here, so it has the say over every body.
        public bool hasEffectiveAuthority => NetworkServer.active;

        /// <summary>Recalculates the stats at once, with the additions of the stat hook's handlers.</summary>
        public void MarkAllStatsDirty()
        {
            R2API.RecalculateStatsAPI.StatHookEventArgs args = R2API.RecalculateStatsAPI.Raise(this);
            moveSpeed = baseMoveSpeed * (1f + args.moveSpeedMultAdd);
            damage = baseDamage * (1f + args.damageMultAdd);
            attackSpeed = baseAttackSpeed * (1f + args.attackSpeedMultAdd);
            maxHealth = baseMaxHealth;
            maxShield = baseMaxShield;
        }
    }

    public struct ProcChainMask
    {
    }

    public class HealthComponent : MonoBehaviour
    {
        public bool godMode;

        public float health { get; private set; }
        public float shield { get; private set; }

        public CharacterBody body => GetComponent<CharacterBody>();
        public float fullHealth => body ? body.maxHealth : 0f;
        public float fullShield => body ? body.maxShield : 0f;
        public bool alive => health > 0f;

        public void HealFraction(float fraction, ProcChainMask procChainMask)
        {
            if (alive && fraction > 0f)
            {
                health = Mathf.Min(fullHealth, health + fraction * fullHealth);
            }
        }

        public void RechargeShieldFull()
        {
            if (alive)
            {
                shield = fullShield;
            }
        }

        /// <summary>The shield takes it first, then health; at 0 health the body dies.</summary>
        public void TakeDamage(float amount)
        {
            if (!alive || godMode || amount <= 0f)
            {
                return;
            }
            float absorbed = Mathf.Min(shield, amount);
            shield -= absorbed;
            health -= amount - absorbed;
            if (health <= 0f)
            {
                Die();
            }
        }

        public void Suicide()
        {
            if (alive)
            {
                Die();
            }
        }

        internal void Fill()
        {
            health = fullHealth;
            shield = fullShield;
        }

        // The master keeps the place of death; the body is gone.
        private void Die()
        {
            health = 0f;
            if (body && body.master)
            {
                body.master.deathFootPosition = body.footPosition;
            }
            Object.Destroy(gameObject);
        }
    }

    public class SkillLocator : MonoBehaviour
    {
        public GenericSkill[] AllSkills => GetComponents<GenericSkill>();
    }

    public class GenericSkill : MonoBehaviour
    {
        public string skillName;
        public int maxStock = 1;
        public int stock = 1;
        public float rechargeStopwatch;
    }

    public class EquipmentSlot : MonoBehaviour
    {
        private Inventory inventory => GetComponent<CharacterBody>()?.inventory;

        public float cooldownTimer => inventory ? inventory.activeEquipmentCooldown : 0f;

        /// <summary>Uses the active equipment, starting its cooldown; false when there is none or it is cooling down.</summary>
        public bool Execute()
        {
            Inventory inv = inventory;
            EquipmentDef def = inv ? EquipmentCatalog.GetEquipmentDef(inv.currentEquipmentIndex) : null;
            if (!def || inv.activeEquipmentCooldown > 0f)
            {
                return false;
            }
            inv.activeEquipmentCooldown = def.cooldown;
            return true;
        }
    }

    public struct EquipmentLocation
    {
        public uint slot;
    }

    /// <summary>A master's permanent item counts and equipment slots, each slot with its cooldown.</summary>
    public class Inventory : MonoBehaviour
    {
        public EquipmentLocation activeEquipmentLocation;

        private Dictionary<ItemIndex, int> items;
        private List<EquipmentIndex> equipment;
        private List<float> cooldowns;

        private int active => (int)activeEquipmentLocation.slot;

        public EquipmentIndex currentEquipmentIndex => active < equipment.Count ? equipment[active] : EquipmentIndex.None;

        internal float activeEquipmentCooldown
        {
            get => active < cooldowns.Count ? cooldowns[active] : 0f;
            set
            {
                if (active < cooldowns.Count)
                {
                    cooldowns[active] = Mathf.Max(0f, value);
                }
            }
        }

        public int GetItemCountPermanent(ItemIndex itemIndex) => items.TryGetValue(itemIndex, out int count) ? count : 0;

        public void GiveItemPermanent(ItemIndex itemIndex, int count)
        {
            if (ItemCatalog.GetItemDef(itemIndex) && count > 0)
            {
                items[itemIndex] = GetItemCountPermanent(itemIndex) + count;
            }
        }

        public void GiveItemPermanent(ItemDef itemDef, int count)
        {
            if (itemDef)
            {
                GiveItemPermanent(itemDef.itemIndex, count);
            }
        }

        public void RemoveItemPermanent(ItemIndex itemIndex, int count)
        {
            int left = GetItemCountPermanent(itemIndex) - Math.Max(0, count);
            if (left > 0)
            {
                items[itemIndex] = left;
            }
            else
            {
                items.Remove(itemIndex);
            }
        }

        /// <summary>Removes every item; the equipment stays.</summary>
        public void CleanInventory() => items.Clear();

        /// <summary>Puts the equipment in the slot, making the slot if needed; the slot's cooldown starts over at 0.</summary>
        public void SetEquipmentIndex(EquipmentIndex newEquipmentIndex, ref EquipmentLocation location)
        {
            int slot = (int)location.slot;
            while (equipment.Count <= slot)
            {
                equipment.Add(EquipmentIndex.None);
                cooldowns.Add(0f);
            }
            equipment[slot] = newEquipmentIndex;
            cooldowns[slot] = 0f;
        }

        public void DeductActiveEquipmentCooldown(float seconds) => activeEquipmentCooldown -= seconds;

        internal void TickEquipmentCooldowns(float seconds)
        {
            for (int i = 0; i < cooldowns.Count; i++)
            {
                cooldowns[i] = Mathf.Max(0f, cooldowns[i] - seconds);
            }
        }

        private void Awake()
        {
            items = new Dictionary<ItemIndex, int>();
            equipment = new List<EquipmentIndex>();
            cooldowns = new List<float>();
        }
    }

    public class InputBankTest : MonoBehaviour
    {
        public struct ButtonState
        {
            public bool down;
        }

        /// <summary>The wanted move in world axes; the motor scales it by the body's move speed.</summary>
        public Vector3 moveVector;
        public ButtonState jump;
        public Vector3 aimDirection = Vector3.forward;

        public Vector3 aimOrigin => GetComponent<CharacterBody>()?.corePosition ?? transform.position;

        public Ray GetAimRay() => new Ray(aimOrigin, aimDirection);
    }

    public class CharacterMotor : MonoBehaviour
    {
        public struct FlightParameters
        {
            /// <summary>The body flies while this is above 0.</summary>
            public int channeledFlightGranterCount;
        }

        public struct GravityParameters
        {
            /// <summary>Gravity pulls only while this is 0.</summary>
            public int environmentalAntiGravityGranterCount;
        }

        private const float Gravity = 30f;

        public FlightParameters flightParameters;
        public GravityParameters gravityParameters;
        public float airControl = 0.25f;
        public int jumpCount;

        private float fallSpeed;

        public KinematicCharacterMotor Motor => GetComponent<KinematicCharacterMotor>();

        /// <summary>
        /// One step: in 3D while flying, else horizontally with gravity pulling down. While
        /// collisions are on, the ground at height 0 stops the body.
        /// </summary>
        internal void Move(Vector3 moveVector, float speed, float deltaTime)
        {
            Vector3 position = transform.position;
            if (flightParameters.channeledFlightGranterCount > 0)
            {
                position += moveVector * speed * deltaTime;
                fallSpeed = 0f;
            }
            else
            {
                position += new Vector3(moveVector.x, 0f, moveVector.z) * speed * deltaTime;
                fallSpeed = gravityParameters.environmentalAntiGravityGranterCount > 0 ? 0f : fallSpeed + Gravity * deltaTime;
                position.y -= fallSpeed * deltaTime;
            }
            KinematicCharacterMotor motor = Motor;
            if ((!motor || (motor.capsuleCollisionsActive && motor.groundSolvingActive)) && position.y <= 0f)
            {
                position.y = 0f;
                fallSpeed = 0f;
            }
            transform.position = position;
        }
    }

    public class Interactor : MonoBehaviour
    {
    }

    // ---- teams ----

    public class TeamComponent : MonoBehaviour
    {
        private static readonly Dictionary<TeamIndex, List<TeamComponent>> members = new Dictionary<TeamIndex, List<TeamComponent>>();

        private TeamIndex team = TeamIndex.None;

        public CharacterBody body => GetComponent<CharacterBody>();

        /// <summary>Setting it moves the member to that team's list; a prefab (under an inactive holder) joins none.</summary>
        public TeamIndex teamIndex
        {
            get => team;
            set
            {
                Leave();
                team = value;
                if (gameObject.activeInHierarchy && value != TeamIndex.None)
                {
                    Members(value).Add(this);
                }
            }
        }

        public static ReadOnlyCollection<TeamComponent> GetTeamMembers(TeamIndex teamIndex) => Members(teamIndex).AsReadOnly();

        private static List<TeamComponent> Members(TeamIndex teamIndex)
        {
            if (!members.TryGetValue(teamIndex, out List<TeamComponent> list))
            {
                members[teamIndex] = list = new List<TeamComponent>();
            }
            return list;
        }

        // By reference: a destroyed member compares equal to null and to other destroyed ones.
        private void Leave() => Members(team).RemoveAll(member => ReferenceEquals(member, this));

        private void OnDestroy() => Leave();
    }

    /// <summary>Each team's experience. Level L takes 50 * L * (L - 1) in all: level 2 at 100, 3 at 300, 4 at 600.</summary>
    public class TeamManager : MonoBehaviour
    {
        public static TeamManager instance { get; private set; }

        private Dictionary<TeamIndex, ulong> experience;

        public static ulong GetExperienceForLevel(uint level)
        {
            decimal total = level > 1 ? 50m * level * (level - 1m) : 0m;
            return total >= ulong.MaxValue ? ulong.MaxValue : (ulong)total;
        }

        public ulong GetTeamExperience(TeamIndex teamIndex) => experience.TryGetValue(teamIndex, out ulong xp) ? xp : 0UL;

        public uint GetTeamLevel(TeamIndex teamIndex)
        {
            ulong xp = GetTeamExperience(teamIndex);
            uint level = 1;
            // A total past ulong's range saturates; it ends the count so that it cannot run on forever.
            while (GetExperienceForLevel(level + 1) <= xp && GetExperienceForLevel(level + 1) < ulong.MaxValue)
            {
                level++;
            }
            return level;
        }

        public void GiveTeamExperience(TeamIndex teamIndex, ulong amount)
        {
            ulong xp = GetTeamExperience(teamIndex);
            experience[teamIndex] = ulong.MaxValue - xp < amount ? ulong.MaxValue : xp + amount;
        }

        private void Awake()
        {
            instance = this;
            experience = new Dictionary<TeamIndex, ulong>();
        }

        private void OnDestroy() => instance = ReferenceEquals(instance, this) ? null : instance;
    }

    /// <summary>
    /// Makes a master from a prefab and its body at a place. The stand-in has no team size limit
    /// nor monster levels, so ignoreTeamMemberLimit and useAmbientLevel are only kept.
    /// </summary>
    public class MasterSummon
    {
        public GameObject masterPrefab;
        public Vector3 position;
        public Quaternion rotation;
        public TeamIndex? teamIndexOverride;
        public GameObject summonerBodyObject;
        public bool ignoreTeamMemberLimit;
        public bool useAmbientLevel;

        public CharacterMaster Perform()
        {
            CharacterMaster prefab = masterPrefab ? masterPrefab.GetComponent<CharacterMaster>() : null;
            if (!prefab)
            {
                return null;
            }
            CharacterMaster master = Object.Instantiate(prefab, position, rotation);
            master.teamIndex = teamIndexOverride ?? master.teamIndex;
            CharacterBody summoner = summonerBodyObject ? summonerBodyObject.GetComponent<CharacterBody>() : null;
            master.minionOwnerMaster = summoner ? summoner.master : null;
            if (!master.Respawn(position, rotation, false))
            {
                Object.Destroy(master.gameObject);
                return null;
            }
            return master;
        }
    }

    // ---- spawning ----

    public class SpawnCard : ScriptableObject
    {
        public struct SpawnResult
        {
            public bool success;
        }

        public GameObject prefab;

        public SpawnResult DoSpawn(Vector3 position, Quaternion rotation, DirectorSpawnRequest spawnRequest)
        {
            GameObject instance = prefab ? Object.Instantiate(prefab, position, rotation) : null;
            return new SpawnResult { success = instance };
        }
    }

    public class InteractableSpawnCard : SpawnCard
    {
    }

    public class DirectorPlacementRule
    {
        public enum PlacementMode { Direct }

        public PlacementMode placementMode;
        public Vector3 position;
    }

    public class DirectorSpawnRequest
    {
        public SpawnCard spawnCard;
        public DirectorPlacementRule placementRule;
        public Xoroshiro128Plus rng;

        public DirectorSpawnRequest(SpawnCard spawnCard, DirectorPlacementRule placementRule, Xoroshiro128Plus rng)
        {
            this.spawnCard = spawnCard;
            this.placementRule = placementRule;
            this.rng = rng;
        }
    }

    /// <summary>A random generator's seed; nothing here draws from it.</summary>
    public class Xoroshiro128Plus
    {
        private readonly ulong seed;

        public Xoroshiro128Plus(ulong seed)
        {
            this.seed = seed;
        }
    }

    public class CombatDirector : MonoBehaviour
    {
        /// <summary>While on, no monsters are spawned.</summary>
        public static readonly BoolConVar cvDirectorCombatDisable = new BoolConVar();
    }

    /// <summary>A console variable holding a switch.</summary>
    public class BoolConVar
    {
        public bool value;

        public void SetBool(bool newValue) => value = newValue;
    }

    public struct LayerIndex
    {
        public static readonly LayerIndex world = new LayerIndex { intVal = LayerMask.NameToLayer("World") };

        public int intVal;

        public LayerMask mask => intVal >= 0 ? 1 << intVal : 0;
    }

    // ---- teleporter ----

    public class HoldoutZoneController : MonoBehaviour
    {
        /// <summary>From 0 to 1; the zone is done at 1.</summary>
        public float charge;

        public void FullyChargeHoldoutZone() => charge = 1f;
    }

    /// <summary>The stage's teleporter: idle until someone interacts with it, then charging its zone.</summary>
    public class TeleporterInteraction : MonoBehaviour
    {
        public bool shouldAttemptToSpawnShopPortal;
        public bool shouldAttemptToSpawnGoldshoresPortal;
        public bool shouldAttemptToSpawnMSPortal;

        private bool activated;

        // The live one on the stage; a prefab (under an inactive holder) is never found.
        public static TeleporterInteraction instance
        {
            get
            {
                TeleporterInteraction[] live = Object.FindObjectsOfType<TeleporterInteraction>();
                return live.Length > 0 ? live[0] : null;
            }
        }

        public HoldoutZoneController holdoutZoneController => GetComponent<HoldoutZoneController>();
        public bool isIdle => !activated;
        public bool isCharging => activated;
        public bool isCharged => activated && holdoutZoneController && holdoutZoneController.charge >= 1f;

        public void OnInteractionBegin(Interactor activator) => activated = true;
    }
}

namespace RoR2.UI
{
    /// <summary>The game's UI event system: its cursor shows while anything holds it open, and its cursor image follows the mouse.</summary>
    public class MPEventSystem : EventSystem
    {
        private static readonly List<MPEventSystem> instances = new List<MPEventSystem>();

        public static readonly ReadOnlyCollection<MPEventSystem> readOnlyInstancesList = instances.AsReadOnly();

        public int cursorOpenerCount;

        public bool isCursorVisible => cursorOpenerCount > 0;

        private void Awake() => instances.Add(this);

        private void OnDestroy() => instances.RemoveAll(system => ReferenceEquals(system, this));

        private void Update()
        {
            CursorIndicatorController indicator = GetComponentInChildren<CursorIndicatorController>();
            Image image = indicator ? indicator.GetComponentInChildren<Image>() : null;
            if (image && image.rectTransform)
            {
                image.rectTransform.position = Input.mousePosition;
            }
        }
    }

    public class CursorIndicatorController : MonoBehaviour
    {
    }
}
