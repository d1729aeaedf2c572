/*
 * Runs the game from typed commands. StartRun clears what the previous run left, registers the
 * content, and builds a run, a stage, a teleporter, the cursor UI and a local player whose body is
 * spawned at once. Start then loads the one plugin in the NotCreative assembly through
 * Chainloader, and Stop ends the run before unloading it, so the plugin outlives every run object.
 * Command splits a line into a verb and arguments. It then either feeds input to Engine and plays
 * frames until that input is used, or reports text from the drawn screen or from the game state.
 * Master and Body read the first local user that StartRun installs, and Hud builds on them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using KinematicCharacterController;
using RoR2;
using RoR2.UI;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Example
{
    /// <summary>
    /// The host's part: starts a single-player run with the local player alive on stage 1 beside a
    /// teleporter, loads the plugin through the BepInEx stand-in, and plays the frames each
    /// command needs.
    /// </summary>
    public static class Host
    {
        /// <summary>
        /// The plugin loaded by Start; Unload destroys its object and clears the field, so a second
        /// Unload does nothing.
        /// </summary>
        private static BaseUnityPlugin plugin;

        /// <summary>
        /// Null when no local user is registered; Body is null as well whenever the master has no
        /// body.
        /// </summary>
        public static CharacterMaster Master => LocalUserManager.GetFirstLocalUser()?.cachedMaster;

        public static CharacterBody Body => Master ? Master.GetBody() : null;

        /// <summary>
        /// A fresh run and the plugin loaded into it.
        /// </summary>
        public static void Start()
        {
            StartRun();
            // Single throws unless the assembly holds exactly one concrete plugin type with a
            // BepInPlugin attribute. The run is built first, so the plugin is added to a game
            // already running, and one frame is played before any command.
            plugin = Chainloader.LoadPlugins(typeof(NotCreative.NotCreativePlugin).Assembly).Single();
            Frames(1);
        }

        /// <summary>
        /// Ends the run, lets the plugin see it end, then unloads the plugin.
        /// </summary>
        public static void Stop()
        {
            EndRun();
            Frames(1);
            Unload();
        }

        public static void Unload()
        {
            // Unity's truth test also reads false once the plugin's object has been destroyed, so
            // the destroy call is skipped then.
            if (plugin)
            {
                Chainloader.UnloadPlugin(plugin);
            }
            plugin = null;
        }

        public static void StartRun()
        {
            // Clears the previous run first; this also removes the root holder that
            // Content.Register parents its prefabs under.
            EndRun();
            Content.Register();
            Engine.ResetInput();
            // Restores normal speed, since the HUD shows the time scale and a previous run may
            // have left it changed.
            Time.timeScale = 1f;
            // Game code that checks NetworkServer.active runs its server side, and the session
            // counts as single player.
            NetworkServer.active = true;
            RoR2Application.isInSinglePlayer = true;
            // Turns enemy spawns on; the HUD reports this same console value.
            CombatDirector.cvDirectorCombatDisable.SetBool(false);

            GameObject runObject = Make("Run");
            Run run = runObject.AddComponent<Run>();
            run.currentSceneDef = Content.FirstStage;
            runObject.AddComponent<TeamManager>();
            runObject.AddComponent<PauseStopController>();
            runObject.AddComponent<CombatDirector>();

            Stage stage = Make("Stage").AddComponent<Stage>();
            stage.sceneDef = Content.FirstStage;
            GameObject teleporter = Make("Teleporter");
            // The teleporter stands 30 m from the origin along z, the direction the player is set
            // to look.
            teleporter.transform.position = new Vector3(0f, 0f, 30f);
            teleporter.AddComponent<TeleporterInteraction>();
            teleporter.AddComponent<HoldoutZoneController>();

            // The game's cursor: an image under the event system's cursor indicator.
            GameObject eventSystem = Make("MPEventSystem");
            eventSystem.AddComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
            eventSystem.AddComponent<MPEventSystem>();
            GameObject indicator = new GameObject("CursorIndicator");
            indicator.transform.SetParent(eventSystem.transform);
            indicator.AddComponent<CursorIndicatorController>();
            GameObject cursor = new GameObject("Cursor", typeof(RectTransform));
            cursor.transform.SetParent(indicator.transform);
            RectTransform cursorRect = (RectTransform)cursor.transform;
            cursorRect.sizeDelta = new Vector2(24f, 24f);
            // A pivot of (0, 1) puts the image's top-left corner at the cursor position.
            cursorRect.pivot = new Vector2(0f, 1f);
            Texture2D cursorTexture = new Texture2D(24, 24) { name = "cursor" };
            cursor.AddComponent<Image>().sprite = Sprite.Create(cursorTexture, new Rect(0f, 0f, 24f, 24f), Vector2.zero);

            GameObject player = Make("PlayerMaster");
            CharacterMaster master = player.AddComponent<CharacterMaster>();
            player.AddComponent<Inventory>();
            master.bodyPrefab = Content.SurvivorBodies[0];
            master.teamIndex = TeamIndex.Player;
            // Clearing first makes this master the first local user, which Master and Body read.
            LocalUserManager.ClearLocalUsers();
            LocalUserManager.AddLocalUser(new LocalUser { cachedMaster = master, currentNetworkUser = Make("NetworkUser").AddComponent<NetworkUser>() });
            // Spawns the player's body now, from the Ranger prefab, so the aim can be set on the
            // next line.
            stage.RespawnCharacter(master);
            // The player looks ahead and a little down, so the crosshair meets the ground 4 m away.
            master.GetBody().inputBank.aimDirection = new Vector3(0f, -0.25f, 1f);
        }

        /// <summary>
        /// Destroys everything the run made; TimeControl and the menu see no run afterwards.
        /// </summary>
        public static void EndRun()
        {
            // Only root objects are destroyed, which takes their children with them. Objects
            // carrying a plugin are spared, so a plugin lives on into the next run until Unload.
            foreach (GameObject go in Object.FindObjectsOfType<GameObject>().Where(go => go.transform.parent == null && go.GetComponent<BaseUnityPlugin>() == null))
            {
                Object.Destroy(go);
            }
        }

        private static GameObject Make(string name) => new GameObject(name);

        // ---- the commands ----

        public static void Frames(int count)
        {
            // A count of 0 plays no frame.
            for (int i = 0; i < count; i++)
            {
                Engine.Frame();
            }
        }

        /// <summary>
        /// Plays until the queued input is used, then one more frame, in whose Update the menu
        /// runs what the input asked for.
        /// </summary>
        private static void Settle()
        {
            // Every input command ends here, so it returns only once Engine has no queued input
            // left.
            while (Engine.QueuedInput > 0)
            {
                Engine.Frame();
            }
            Engine.Frame();
        }

        /// <summary>
        /// The key is down for exactly one frame; the release only reaches the game on the next
        /// frame played.
        /// </summary>
        public static void Key(KeyCode key)
        {
            Engine.PressKey(key);
            Engine.Frame();
            Engine.ReleaseKey(key);
        }

        /// <summary>
        /// No frame is played; the key stays down through every later frame until Release.
        /// </summary>
        public static void Hold(KeyCode key) => Engine.PressKey(key);

        public static void Release(KeyCode key) => Engine.ReleaseKey(key);

        /// <summary>
        /// The first drawn text equal to the text, else the first that starts with it.
        /// </summary>
        public static ScreenRecord Find(string text)
        {
            // Both passes compare trimmed text ordinally, so matching is case-sensitive. With
            // "Play", an exact "Play" wins over an earlier "Play again", and null comes back when
            // neither pass finds a match.
            IEnumerable<ScreenRecord> texts = Engine.DrawnScreen.Where(r => r.Kind == "text");
            return texts.FirstOrDefault(r => r.Text.Trim() == text) ?? texts.FirstOrDefault(r => r.Text.Trim().StartsWith(text, StringComparison.Ordinal));
        }

        /// <summary>
        /// A press at the centre of the text; false when it isn't on the screen.
        /// </summary>
        public static bool Click(string text, int button = 0, bool shift = false)
        {
            ScreenRecord found = Find(text);
            if (found == null)
            {
                return false;
            }
            Press(found.Rect.center, button, shift);
            return true;
        }

        public static void Press(Vector2 point, int button = 0, bool shift = false)
        {
            Engine.MouseDown(point, button, shift);
            Settle();
        }

        public static void Drag(Vector2 from, Vector2 delta)
        {
            Engine.MouseDrag(from, delta);
            Settle();
        }

        /// <summary>
        /// All characters are queued before any frame runs, and Settle then plays until they are
        /// used; an empty string just plays one frame.
        /// </summary>
        public static void Type(string text)
        {
            foreach (char c in text)
            {
                Engine.TypeCharacter(c);
            }
            Settle();
        }

        // ---- what is shown ----

        public static IEnumerable<string> Screen() => Engine.DrawnScreen.Select(r => r.ToString());

        /// <summary>
        /// What the game's own HUD would show.
        /// </summary>
        public static IEnumerable<string> Hud()
        {
            // Read once so every line describes the same master and body.
            CharacterMaster master = Master;
            CharacterBody body = Body;
            if (!Run.instance || !master)
            {
                yield return "No run.";
                yield break;
            }
            SurvivorDef survivor = SurvivorCatalog.FindSurvivorDefFromBody(master.bodyPrefab);
            // A master without a body is shown as dead, e.g. "Survivor: Ranger (dead)".
            yield return "Survivor: " + (survivor ? Content.Name(survivor.displayNameToken) : "none") + (body ? "" : " (dead)");
            if (body)
            {
                HealthComponent health = body.healthComponent;
                yield return $"Health: {health.health:0}/{health.fullHealth:0}  Shield: {health.shield:0}/{health.fullShield:0}  God mode: {OnOff(health.godMode)}";
            }
            // A first local user exists here, since master came from it.
            uint coins = LocalUserManager.GetFirstLocalUser().currentNetworkUser.lunarCoins;
            yield return $"Money: ${master.money}  Lunar coins: {coins}  Level: {TeamManager.instance.GetTeamLevel(TeamIndex.Player)}";
            yield return "Items: " + Items(master.inventory);
            EquipmentDef equipment = EquipmentCatalog.GetEquipmentDef(master.inventory.currentEquipmentIndex);
            // The cooldown is printed with one decimal, and only while a body exists.
            yield return "Equipment: " + (equipment ? Content.Name(equipment.nameToken) : "none") + (body ? $"  Cooldown: {body.equipmentSlot.cooldownTimer:0.0} s" : "");
            if (body)
            {
                yield return "Skills: " + string.Join(", ", body.skillLocator.AllSkills.Select(s => $"{s.skillName} {s.stock}/{s.maxStock}"));
                CharacterMotor motor = body.characterMotor;
                KinematicCharacterMotor kinematic = motor.Motor;
                // Collisions read on only when all three of the motor's solving flags are on.
                yield return $"Motor: at {body.transform.position}  Flight: {OnOff(motor.flightParameters.channeledFlightGranterCount > 0)}"
                    + $"  Anti-gravity: {OnOff(motor.gravityParameters.environmentalAntiGravityGranterCount > 0)}  Air control: {motor.airControl:0.##}"
                    + $"  Jumps: {motor.jumpCount}/{body.maxJumpCount}  Collisions: {OnOff(kinematic.capsuleCollisionsActive && kinematic.movementCollisionsSolvingActive && kinematic.groundSolvingActive)}";
                yield return $"Stats: move speed {body.moveSpeed:0.##}  damage {body.damage:0.##}  attack speed {body.attackSpeed:0.##}";
            }
            SceneDef next = Run.instance.nextStageScene;
            // The stage number is the clear count plus one, so a run with no cleared stage shows
            // stage 1.
            yield return $"Stage: {Content.Name(Run.instance.currentSceneDef.nameToken)} (stage {Run.instance.stageClearCount + 1})  Next: {(next ? Content.Name(next.nameToken) : "none")}";
            yield return $"Time scale: {Time.timeScale:0.##}  Enemy spawns: {OnOff(!CombatDirector.cvDirectorCombatDisable.value)}";
            // Every other body counts as a monster here, including the player's own minions, which
            // are tagged "yours".
            IEnumerable<CharacterBody> others = Object.FindObjectsOfType<CharacterBody>().Where(b => b != body);
            yield return "Monsters: " + List(others.Select(b => $"{Content.Name(b.baseNameToken)} ({b.teamComponent.teamIndex}"
                + (b.inventory && b.inventory.currentEquipmentIndex != EquipmentIndex.None ? ", " + Content.Name(EquipmentCatalog.GetEquipmentDef(b.inventory.currentEquipmentIndex).nameToken) : "")
                + (b.inventory && Items(b.inventory) != "none" ? ", " + Items(b.inventory) : "")
                + (b.master && b.master.minionOwnerMaster ? ", yours" : "") + ")"));
            yield return "Interactables: " + List(Object.FindObjectsOfType<Interactable>().Select(i => $"{i.displayName} at {i.transform.position}"));
            yield return "Droplets: " + List(Object.FindObjectsOfType<PickupDropletController>().Select(d => PickupName(d.pickup.pickupIndex)));
            TeleporterInteraction teleporter = TeleporterInteraction.instance;
            if (teleporter)
            {
                // Charged wins over charging. The charge prints with P0, so 0.42 shows as 42
                // percent in the current culture's percent format.
                string state = teleporter.isCharged ? "charged" : teleporter.isCharging ? $"charging {teleporter.holdoutZoneController.charge:P0}" : "idle";
                // Each portal name is kept only when its flag on the teleporter is set.
                IEnumerable<string> portals = new[] { ("blue", teleporter.shouldAttemptToSpawnShopPortal), ("gold", teleporter.shouldAttemptToSpawnGoldshoresPortal), ("celestial", teleporter.shouldAttemptToSpawnMSPortal) }
                    .Where(p => p.Item2).Select(p => p.Item1);
                yield return $"Teleporter: {state}  Portals: {List(portals)}";
            }
        }

        private static string OnOff(bool on) => on ? "on" : "off";

        private static string List(IEnumerable<string> parts)
        {
            string[] all = parts.ToArray();
            // Equal entries are merged in order of first appearance, so ["A", "A", "B"] gives "A
            // x2, B"; an empty list gives "none".
            return all.Length == 0 ? "none" : string.Join(", ", all.GroupBy(p => p).Select(g => g.Count() > 1 ? $"{g.Key} x{g.Count()}" : g.Key));
        }

        private static string Items(Inventory inventory)
        {
            // Goes through the item catalog in order, hidden items included, and counts permanent
            // stacks only; two Swift Feathers give "Swift Feather x2".
            IEnumerable<string> held = Content.Items
                .Where(def => inventory.GetItemCountPermanent(def.itemIndex) > 0)
                .Select(def => $"{Content.Name(def.nameToken)} x{inventory.GetItemCountPermanent(def.itemIndex)}");
            // The query runs again inside Join, so the counts are read a second time.
            return held.Any() ? string.Join(", ", held) : "none";
        }

        private static string PickupName(PickupIndex pickup)
        {
            // The item lookup is tried first; a pickup with neither an item def nor an equipment
            // def reads "nothing".
            ItemDef item = ItemCatalog.GetItemDef(PickupCatalog.GetItemIndex(pickup));
            EquipmentDef equipment = EquipmentCatalog.GetEquipmentDef(PickupCatalog.GetEquipmentIndex(pickup));
            return item ? Content.Name(item.nameToken) : equipment ? Content.Name(equipment.nameToken) : "nothing";
        }

        /// <summary>
        /// Runs one command line; returns what it prints.
        /// </summary>
        public static IEnumerable<string> Command(string line)
        {
            // The line splits once, at its first space, so "drag 10 20 5 -3" gives verb "drag",
            // rest "10 20 5 -3" and numbers 10, 20, 5, -3. Words that aren't numbers become NaN,
            // so the usage checks reject them.
            string[] parts = line.Trim().Split(new[] { ' ' }, 2);
            string verb = parts[0].ToLowerInvariant();
            string rest = parts.Length > 1 ? parts[1] : "";
            float[] numbers = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries)
                .Select(n => float.TryParse(n, NumberStyles.Float, CultureInfo.InvariantCulture, out float v) ? v : float.NaN).ToArray();
            switch (verb)
            {
                case "key":
                case "hold":
                case "release":
                    // Key names match without regard to case; Enum.TryParse also accepts a plain
                    // number, which becomes that key code.
                    if (!Enum.TryParse(rest, true, out KeyCode key))
                    {
                        return new[] { "Unknown key: " + rest };
                    }
                    (verb == "key" ? (Action<KeyCode>)Key : verb == "hold" ? Hold : Release)(key);
                    return new string[0];
                case "click":
                case "rclick":
                case "shift-rclick":
                    // Click presses the left button and both other verbs the right one, with shift
                    // held only for shift-rclick; the text is matched as typed, case included.
                    return Click(rest, verb == "click" ? 0 : 1, verb == "shift-rclick") ? new string[0] : new[] { "Nothing on the screen reads \"" + rest + "\"." };
                case "clickat":
                case "drag":
                    // Drag needs exactly four numbers and clickat two, none of them NaN.
                    if (numbers.Length != (verb == "drag" ? 4 : 2) || numbers.Any(float.IsNaN))
                    {
                        return new[] { verb == "drag" ? "Usage: drag X Y DX DY" : "Usage: clickat X Y" };
                    }
                    if (verb == "drag")
                    {
                        Drag(new Vector2(numbers[0], numbers[1]), new Vector2(numbers[2], numbers[3]));
                    }
                    else
                    {
                        Press(new Vector2(numbers[0], numbers[1]));
                    }
                    return new string[0];
                case "type":
                    Type(rest);
                    return new string[0];
                case "frames":
                    // A single non-negative number is truncated to a frame count, so "frames 2.7"
                    // plays 2; anything else, NaN included, plays 1.
                    Frames(numbers.Length == 1 && numbers[0] >= 0 ? (int)numbers[0] : 1);
                    return new string[0];
                case "screen":
                    return Engine.DrawnScreen.Count > 0 ? Screen().ToList() : new List<string> { "Nothing is drawn." };
                case "hud":
                    return Hud().ToList();
                // A blank line leaves the verb empty, since splitting an empty string gives one
                // empty part; it prints nothing.
                case "":
                    return new string[0];
                default:
                    return new[] { "Unknown command: " + verb };
            }
        }
    }
}
