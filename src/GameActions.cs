/*
 * Carries out the menu's run-changing commands on the host: inventory and equipment edits, droplet
 * drops, money, lunar coins and levels, healing and respawning, spawning monsters and
 * interactables, killing enemies, teleporter and portal requests, and stage travel. Apart from
 * SetEnemySpawning, each command first passes a guard in Helpers that checks for a run and an
 * active server and, where needed, resolves the local master or a live body. Results are reported
 * through Notifier. The only state kept between frames is a flag: ChargeTeleporter sets it, and
 * Update, called each frame by the plugin, clears it after filling the teleporter's holdout zone
 * once charging has begun.
 */
using System.Collections.Generic;
using BepInEx.Configuration;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace NotCreative
{
    /// <summary>
    /// Everything that changes the run: items, equipment, spawns, money, travel.
    /// </summary>
    internal static class GameActions
    {
        /// <summary>
        /// Upper bound on droplets per DropPickup call; larger counts are clamped to it.
        /// </summary>
        private const int MaxDroplets = 100;

        /// <summary>
        /// Random source passed to every DirectorSpawnRequest in SpawnInteractable, seeded once
        /// from the current clock ticks.
        /// </summary>
        private static readonly Xoroshiro128Plus Rng = new Xoroshiro128Plus((ulong)System.DateTime.Now.Ticks);

        // Set by ChargeTeleporter; the zone is fully charged once the teleporter starts charging.
        private static bool chargeTeleporterWhenReady;

        /// <summary>
        /// Does nothing until ChargeTeleporter sets the flag. While it is set, the flag is cleared
        /// without charging if the teleporter or the run has gone, so a stale request is dropped
        /// rather than kept.
        /// </summary>
        public static void Update()
        {
            if (!chargeTeleporterWhenReady)
            {
                return;
            }

            var tp = TeleporterInteraction.instance;
            if (!tp || !Run.instance)
            {
                chargeTeleporterWhenReady = false;
                return;
            }

            // Until isCharging turns true, the flag stays set and this check repeats every frame.
            // Once it does, the zone is filled a single time and the flag is cleared.
            if (tp.isCharging)
            {
                tp.holdoutZoneController.FullyChargeHoldoutZone();
                chargeTeleporterWhenReady = false;
            }
        }

        // ---- inventory ----

        public static void GiveItem(ItemEntry item, int count)
        {
            CharacterMaster master;
            if (!Helpers.CheckMaster(out master))
            {
                return;
            }
            // Items from an expansion that is turned off in this run are refused rather than
            // added.
            if (Run.instance.IsItemExpansionLocked(item.Index))
            {
                Notifier.Error(item.Name + " needs a DLC that is turned off in this run.");
                return;
            }
            master.inventory.GiveItemPermanent(item.Index, count);
            Notifier.Info("+" + count + " " + item.Name);
        }

        /// Gives `count` of every item in the list. Used by the "all" buttons.
        public static void GiveItems(IList<ItemEntry> items, int count)
        {
            CharacterMaster master;
            if (!Helpers.CheckMaster(out master))
            {
                return;
            }
            // Counts only the items actually given, so expansion-locked items skipped below are
            // left out of the message. An empty list reports 0 items.
            int given = 0;
            foreach (var item in items)
            {
                if (Run.instance.IsItemExpansionLocked(item.Index))
                {
                    continue;
                }
                master.inventory.GiveItemPermanent(item.Index, count);
                given++;
            }
            Notifier.Info("Gave " + count + "x of " + given + " items.");
        }

        public static void RemoveItem(ItemEntry item, int count)
        {
            CharacterMaster master;
            if (!Helpers.CheckMaster(out master))
            {
                return;
            }
            int have = master.inventory.GetItemCountPermanent(item.Index);
            if (have <= 0)
            {
                Notifier.Error("You don't have " + item.Name + ".");
                return;
            }
            // Clamps to the stack held: asking to remove 5 while holding 3 removes 3 and reports
            // -3.
            int amount = System.Math.Min(count, have);
            master.inventory.RemoveItemPermanent(item.Index, amount);
            Notifier.Info("-" + amount + " " + item.Name);
        }

        public static void ClearInventory()
        {
            CharacterMaster master;
            if (!Helpers.CheckMaster(out master))
            {
                return;
            }
            master.inventory.CleanInventory();
            Notifier.Info("Inventory cleared.");
        }

        public static void SetEquipment(EquipmentEntry equipment)
        {
            CharacterMaster master;
            if (!Helpers.CheckMaster(out master))
            {
                return;
            }
            // Equipment from a disabled expansion is refused before the inventory is touched.
            if (Run.instance.IsEquipmentExpansionLocked(equipment.Index))
            {
                Notifier.Error(equipment.Name + " needs a DLC that is turned off in this run.");
                return;
            }
            Equip(master.inventory, equipment.Index);
            Notifier.Info("Equipment: " + equipment.Name);
        }

        public static void RemoveEquipment()
        {
            CharacterMaster master;
            if (!Helpers.CheckMaster(out master))
            {
                return;
            }
            // EquipmentIndex.None written through the shared Equip path is how equipment is
            // removed, the same path SetEquipment and elite spawns use.
            Equip(master.inventory, EquipmentIndex.None);
            Notifier.Info("Equipment removed.");
        }

        /// <summary>
        /// Targets the inventory's currently active equipment location rather than a fixed slot.
        /// </summary>
        private static void Equip(Inventory inventory, EquipmentIndex index)
        {
            EquipmentLocation slot = inventory.activeEquipmentLocation;
            inventory.SetEquipmentIndex(index, ref slot);
        }

        /// <summary>
        /// Fires count droplets, at most 100, from 1.5 units above the body's core, spread evenly
        /// around a horizontal circle that starts at the aim direction. PickupIndex.none is refused
        /// before anything drops.
        /// </summary>
        public static void DropPickup(PickupIndex pickup, string name, int count)
        {
            CharacterBody body;
            if (!Helpers.CheckBody(out body))
            {
                return;
            }
            if (pickup == PickupIndex.none)
            {
                Notifier.Error(name + " can't be dropped.");
                return;
            }

            count = System.Math.Min(count, MaxDroplets);

            // Aim is flattened to the horizontal. Looking almost straight up or down leaves nearly
            // no length, so the world's forward axis is used instead.
            Vector3 forward = body.inputBank ? body.inputBank.aimDirection : body.transform.forward;
            forward.y = 0f;
            forward = forward.sqrMagnitude > 0.001f ? forward.normalized : Vector3.forward;
            Vector3 origin = body.corePosition + Vector3.up * 1.5f;

            for (int i = 0; i < count; i++)
            {
                // Even spread: with count 4 the angles are 0, 90, 180 and 270 degrees.
                Vector3 dir = Quaternion.AngleAxis(360f * i / count, Vector3.up) * forward;
                // Outward speed grows with the count so larger rings spread wider: 20 droplets get
                // 4 + 20 × 0.15 = 7, and a single droplet gets 5. Every droplet also gets 20
                // upward.
                float speed = count > 1 ? 4f + count * 0.15f : 5f;
                PickupDropletController.CreatePickupDroplet(new UniquePickup(pickup), origin, Vector3.up * 20f + dir * speed, false);
            }

            Notifier.Info("Dropped " + count + "x " + name);
        }

        public static void GiveMoney(uint amount)
        {
            CharacterMaster master;
            if (!Helpers.CheckMaster(out master))
            {
                return;
            }
            master.GiveMoney(amount, true);
            Notifier.Info("+$" + amount);
        }

        public static void GiveLunarCoins(uint amount)
        {
            if (!Helpers.CheckServer())
            {
                return;
            }
            // Lunar coins go to the local user's network user rather than the master, so only the
            // run and server are checked first.
            var user = Helpers.LocalUser?.currentNetworkUser;
            if (!user)
            {
                Notifier.Error("No network user found.");
                return;
            }
            user.AwardLunarCoins(amount);
            Notifier.Info("+" + amount + " lunar coins");
        }

        public static void AddLevels(uint levels)
        {
            if (!Helpers.CheckServer() || !TeamManager.instance)
            {
                return;
            }
            TeamManager tm = TeamManager.instance;
            // Works in experience, not levels. It takes the experience needed for the current
            // level plus levels and gives only the difference. At level 3 with levels 2, it tops
            // the team up to level 5's experience. If the team already has at least that much (for
            // example with levels 0), nothing is given.
            ulong target = TeamManager.GetExperienceForLevel(tm.GetTeamLevel(TeamIndex.Player) + levels);
            ulong have = tm.GetTeamExperience(TeamIndex.Player);
            if (target > have)
            {
                tm.GiveTeamExperience(TeamIndex.Player, target - have);
            }
            // Reads the level again after the grant, so the message shows the resulting level.
            Notifier.Info("Level " + tm.GetTeamLevel(TeamIndex.Player));
        }

        // ---- player ----

        public static void Heal()
        {
            CharacterBody body;
            if (!Helpers.CheckBody(out body) || !body.healthComponent)
            {
                return;
            }
            // A fraction of 1 restores full health; shields are refilled by the separate call
            // below.
            body.healthComponent.HealFraction(1f, default(ProcChainMask));
            body.healthComponent.RechargeShieldFull();
            Notifier.Info("Fully healed.");
        }

        public static void Revive()
        {
            CharacterMaster master;
            if (!Helpers.CheckMaster(out master))
            {
                return;
            }
            CharacterBody body = master.GetBody();
            // A body that is present and alive means there is nothing to revive.
            if (body && body.healthComponent && body.healthComponent.alive)
            {
                Notifier.Info("You're already alive.");
                return;
            }
            // A zero death position is treated as none recorded, so the stage's own respawn is
            // used instead of the death spot.
            if (master.deathFootPosition != Vector3.zero)
            {
                master.Respawn(master.deathFootPosition, Quaternion.identity, false);
            }
            else if (Stage.instance)
            {
                Stage.instance.RespawnCharacter(master);
            }
            Notifier.Info("Revived.");
        }

        public static void ChangeSurvivor(SurvivorEntry survivor)
        {
            CharacterMaster master;
            if (!Helpers.CheckMaster(out master))
            {
                return;
            }
            CharacterBody body = master.GetBody();
            // The prefab is swapped before respawning so the respawn below uses the new survivor.
            // It appears at the old body's feet with the same facing when a body exists.
            master.bodyPrefab = survivor.Def.bodyPrefab;
            if (body)
            {
                master.Respawn(body.footPosition, body.transform.rotation, false);
            }
            else if (Stage.instance)
            {
                Stage.instance.RespawnCharacter(master);
            }
            Notifier.Info("You are now " + survivor.Name + ".");
        }

        // ---- spawning ----

        /// Spawns at the crosshair. `ally` makes a pet, otherwise it's the enemy side.
        public static void SpawnMonster(MonsterEntry monster, int count, bool ally, EliteDef elite)
        {
            CharacterBody body;
            if (!Helpers.CheckBody(out body))
            {
                return;
            }
            Vector3 point = Helpers.GetSpawnPoint(body);
            int spawned = 0;

            for (int i = 0; i < count; i++)
            {
                // A single spawn lands exactly on the crosshair point. Groups scatter at random
                // within a disc of radius 2 + 0.4 × count (for example, 5 monsters within 4
                // units), offset only horizontally.
                Vector3 where = point;
                if (count > 1)
                {
                    Vector2 ring = Random.insideUnitCircle * (2f + count * 0.4f);
                    where += new Vector3(ring.x, 0f, ring.y);
                }

                // Allies join the player team with the player's body as summoner; enemies join the
                // monster team with no summoner. The team member limit is bypassed, and level
                // follows the ambient level.
                CharacterMaster master = new MasterSummon
                {
                    masterPrefab = monster.MasterPrefab.gameObject,
                    position = where,
                    rotation = Helpers.FacePlayer(where, body),
                    teamIndexOverride = ally ? TeamIndex.Player : TeamIndex.Monster,
                    summonerBodyObject = ally ? body.gameObject : null,
                    ignoreTeamMemberLimit = true,
                    useAmbientLevel = true,
                }.Perform();

                // A failed summon is skipped, so spawned can end up below count.
                if (!master)
                {
                    continue;
                }
                spawned++;

                // Elites get the elite's equipment plus BoostHp and BoostDamage stacks of
                // round((coefficient − 1) × 10). A coefficient of 4 gives 30 stacks; a coefficient
                // of 1 gives none.
                if (elite && master.inventory)
                {
                    Equip(master.inventory, elite.eliteEquipmentDef.equipmentIndex);
                    master.inventory.GiveItemPermanent(RoR2Content.Items.BoostHp,
                        Mathf.RoundToInt((elite.healthBoostCoefficient - 1f) * 10f));
                    master.inventory.GiveItemPermanent(RoR2Content.Items.BoostDamage,
                        Mathf.RoundToInt((elite.damageBoostCoefficient - 1f) * 10f));
                }
            }

            if (spawned == 0)
            {
                Notifier.Error("Could not spawn " + monster.Name + ".");
                return;
            }
            Notifier.Info("Spawned " + spawned + "x " + monster.Name + (ally ? " (ally)" : ""));
        }

        public static void SpawnInteractable(InteractableEntry entry, int count)
        {
            CharacterBody body;
            if (!Helpers.CheckBody(out body))
            {
                return;
            }
            // A missing card or prefab ends the call before anything spawns.
            InteractableSpawnCard card = Catalogs.LoadCard(entry);
            if (!card || !card.prefab)
            {
                Notifier.Error("Could not load " + entry.Name + ".");
                return;
            }

            Vector3 point = Helpers.GetSpawnPoint(body);
            int spawned = 0;
            for (int i = 0; i < count; i++)
            {
                Vector3 where = point;
                if (count > 1)
                {
                    // Groups go on an even ring rather than at random. For example, 4 objects sit
                    // 90 degrees apart at 2.5 + 4 × 0.5 = 4.5 units. Each is then moved onto the
                    // first world surface found within 50 units below a point 5 units above it.
                    float angle = 360f * i / count;
                    where += Quaternion.AngleAxis(angle, Vector3.up) * Vector3.forward * (2.5f + count * 0.5f);
                    // Snap back onto the ground.
                    if (Physics.Raycast(where + Vector3.up * 5f, Vector3.down, out var ground, 50f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                    {
                        where = ground.point;
                    }
                }

                // Direct placement spawns at the given position instead of letting the director
                // search for a spot.
                var spawnRequest = new DirectorSpawnRequest(card,
                    new DirectorPlacementRule { placementMode = DirectorPlacementRule.PlacementMode.Direct, position = where }, Rng);
                // Only spawn results reporting success count toward the total.
                if (card.DoSpawn(where, Helpers.FacePlayer(where, body), spawnRequest).success)
                {
                    spawned++;
                }
            }

            if (spawned == 0)
            {
                Notifier.Error("Could not spawn " + entry.Name + ".");
                return;
            }
            Notifier.Info("Spawned " + spawned + "x " + entry.Name);
        }

        public static void KillAllEnemies()
        {
            if (!Helpers.CheckServer())
            {
                return;
            }
            int killed = 0;
            // Monster, Lunar and Void teams count as enemies; the player team is untouched.
            foreach (TeamIndex team in new[] { TeamIndex.Monster, TeamIndex.Lunar, TeamIndex.Void })
            {
                // Iterates a copy of each team's member list, so changes to that list while bodies
                // are killed can't disturb the loop.
                foreach (var member in new List<TeamComponent>(TeamComponent.GetTeamMembers(team)))
                {
                    // Null members and dead bodies are skipped, so killed counts only bodies this
                    // call ended.
                    CharacterBody body = member ? member.body : null;
                    if (body && body.healthComponent && body.healthComponent.alive)
                    {
                        body.healthComponent.Suicide();
                        killed++;
                    }
                }
            }
            Notifier.Info("Killed " + killed + " enemies.");
        }

        public static void ChargeTeleporter()
        {
            CharacterBody body;
            if (!Helpers.CheckBody(out body))
            {
                return;
            }
            TeleporterInteraction tp = TeleporterInteraction.instance;
            if (!tp)
            {
                Notifier.Error("There's no teleporter on this stage.");
                return;
            }
            if (tp.isCharged)
            {
                Notifier.Info("The teleporter is already charged.");
                return;
            }
            // An idle teleporter is started as if the player had activated it. The zone itself is
            // filled later by Update, once charging has begun.
            if (tp.isIdle)
            {
                Interactor interactor = body.GetComponent<Interactor>();
                tp.OnInteractionBegin(interactor);
            }
            // Also set when the teleporter is already charging; in that case the next Update fills
            // it right away.
            chargeTeleporterWhenReady = true;
            Notifier.Info("Teleporter charged. Kill the boss to finish it.");
        }

        public static void RequestPortal(string portal)
        {
            if (!Helpers.CheckServer())
            {
                return;
            }
            TeleporterInteraction tp = TeleporterInteraction.instance;
            if (!tp)
            {
                Notifier.Error("There's no teleporter on this stage.");
                return;
            }
            // Only these three names set a flag. The teleporter acts on the flag when its event
            // finishes.
            switch (portal)
            {
                case "shop": tp.shouldAttemptToSpawnShopPortal = true; break;
                case "gold": tp.shouldAttemptToSpawnGoldshoresPortal = true; break;
                case "celestial": tp.shouldAttemptToSpawnMSPortal = true; break;
            }
            Notifier.Info("The portal will open when the teleporter finishes.");
        }

        public static void SetEnemySpawning(bool enabled)
        {
            // The console variable disables the combat director, so the wanted value is inverted.
            CombatDirector.cvDirectorCombatDisable.SetBool(!enabled);
            Notifier.Info(enabled ? "Enemy spawns on." : "Enemy spawns off.");
        }

        // ---- travel ----

        public static bool GoToStage(StageEntry stage)
        {
            // Returns true only when travel was started, and false after any failed check.
            if (!Helpers.CheckServer())
            {
                return false;
            }
            RoR2.ExpansionManagement.ExpansionDef expansion = stage.Def.requiredExpansion;
            // Stages whose required expansion is off in this run are refused. Stages with no
            // required expansion always pass this check.
            if (expansion && !Run.instance.IsExpansionEnabled(expansion))
            {
                Notifier.Error(stage.Name + " needs a DLC that is turned off in this run.");
                return false;
            }
            Run.instance.AdvanceStage(stage.Def);
            Notifier.Info("Travelling to " + stage.Name + "...");
            return true;
        }

        public static bool NextStage()
        {
            if (!Helpers.CheckServer())
            {
                return false;
            }
            // Uses the stage the run has already chosen; null means none is set yet.
            SceneDef next = Run.instance.nextStageScene;
            if (!next)
            {
                Notifier.Error("The game hasn't picked a next stage.");
                return false;
            }
            Run.instance.AdvanceStage(next);
            // The display name falls back to the scene's cached name when the token has no
            // translation.
            Notifier.Info("Travelling to " + Helpers.Lang(next.nameToken, next.cachedName) + "...");
            return true;
        }
    }
}
