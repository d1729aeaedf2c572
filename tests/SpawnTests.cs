/*
 * Spawns monsters and interactables from the Spawn tab and checks where they land, which team they
 * join, how they face and what they carry, then clears enemies with the kill button on two tabs.
 * Positions are checked against Crosshair, the ground point the player aims at, and facing is
 * checked against the player's feet through FacesThePlayer. Summon places a golem directly through
 * the game's summon API, so the kill count can include lunar and void members that the menu did
 * not spawn.
 */
using System.Linq;
using Example;
using RoR2;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class SpawnTests : Session
    {
        // The player stands at the origin looking ahead and down: the crosshair meets the ground here.
        private static readonly Vector3 Crosshair = new Vector3(0f, 0f, 4f);

        /// <summary>
        /// Returns true when the forward axis lies within about 2.6 degrees of the direction to the
        /// feet, since cos 2.6° ≈ 0.999.
        /// </summary>
        private static bool FacesThePlayer(Transform t)
            => Vector3.Dot(t.forward, (Body.footPosition - t.position).normalized) > 0.999f;

        [Fact]
        public void MonstersSpawnAtTheCrosshairAsAlliedElitesOrEnemies()
        {
            Open("Spawn");
            // The count, team and elite choices are set first and apply to the next spawn click.
            Click("3");
            Click("Ally");
            Click("Blazing");
            Click("Stone Beetle");
            Assert.Equal("Spawned 3x Stone Beetle (ally)", Message);
            CharacterBody[] beetles = Bodies("Stone Beetle");
            Assert.Equal(3, beetles.Length);
            Assert.All(beetles, beetle =>
            {
                Assert.Equal(TeamIndex.Player, beetle.teamComponent.teamIndex);
                Assert.Same(Host.Master, beetle.master.minionOwnerMaster);
                // A group of three may spread up to 2 + 3 × 0.4 = 3.2 units from the crosshair,
                // with every member on the ground plane.
                Assert.True((beetle.transform.position - Crosshair).magnitude <= 2f + 3 * 0.4f);
                Assert.Equal(0f, beetle.transform.position.y);
                Assert.True(FacesThePlayer(beetle.transform));
                Inventory inventory = beetle.master.inventory;
                // The elite choice gives each spawn the aspect equipment plus 30 BoostHp and 10
                // BoostDamage.
                Assert.Equal(Equipment("Ember Aspect").equipmentIndex, inventory.currentEquipmentIndex);
                Assert.Equal(30, inventory.GetItemCountPermanent(RoR2Content.Items.BoostHp.itemIndex));
                Assert.Equal(10, inventory.GetItemCountPermanent(RoR2Content.Items.BoostDamage.itemIndex));
            });

            Click("1");
            Click("Enemy");
            Click("No elite");
            Click("Rock Imp");
            CharacterBody imp = Bodies("Rock Imp").Single();
            // A single spawn lands exactly on the crosshair, with no spread.
            Assert.Equal(Crosshair, imp.transform.position);
            Assert.True(FacesThePlayer(imp.transform));
            Assert.Equal(TeamIndex.Monster, imp.teamComponent.teamIndex);
            Assert.Null(imp.master.minionOwnerMaster);
            Assert.Equal(EquipmentIndex.None, imp.master.inventory.currentEquipmentIndex);
        }

        [Fact]
        public void InteractablesAreListedOnceEachByCategoryAndSpawnOnARing()
        {
            string[] all = { "Barrel 1", "Broken Drone", "Chest 1", "Duplicator", "Scrapper", "Shop Portal", "Shrine Chance" };
            Open("Spawn");
            Click("Interactables");
            // Filtering the drawn text by the known names and comparing the whole array checks
            // both the order and that no card is listed twice.
            Assert.Equal(all, Drawn.Select(r => r.Text).Where(all.Contains).ToArray());
            // The chip counts add up: All 7 is 2 + 1 + 1 + 1 + 1 + 1.
            foreach (string chip in new[] { "All  7", "Chests  2", "Shrines  1", "Drones  1", "Printers  1", "Portals  1", "Other  1" })
            {
                Shown(chip);
            }
            Click("Chests");
            Assert.Equal(new[] { "Barrel 1", "Chest 1" }, Drawn.Select(r => r.Text).Where(all.Contains).ToArray());

            Click("3");
            Click("Chest 1");
            Assert.Equal("Spawned 3x Chest 1", Message);
            Interactable[] chests = Object.FindObjectsOfType<Interactable>();
            Assert.Equal(3, chests.Length);
            Assert.All(chests, chest =>
            {
                // displayName holds the card name without the space shown in the list.
                Assert.Equal("Chest1", chest.displayName);
                // The three chests sit on a ring of radius 2.5 + 3 × 0.5 = 4 around the crosshair,
                // checked to three decimals.
                Assert.Equal(2.5f + 3 * 0.5f, (chest.transform.position - Crosshair).magnitude, 3);
                Assert.Equal(0f, chest.transform.position.y);
                Assert.True(FacesThePlayer(chest.transform));
            });

            // A card found only under a legacy path loads through that path.
            Click("All");
            // The count goes back to 1 so the portal lands on the crosshair itself.
            Click("1");
            Click("Shop Portal");
            Assert.Equal(Crosshair, Object.FindObjectsOfType<Interactable>().Single(i => i.displayName == "ShopPortal").transform.position);
        }

        [Fact]
        public void KillAllEnemiesKillsEveryMonsterLunarAndVoidMemberButNotAllies()
        {
            Open("Spawn");
            Click("3");
            Click("Stone Beetle");
            Click("1");
            Click("Ally");
            Click("Rock Imp");
            Summon(TeamIndex.Lunar);
            // Four die: the three beetles and the lunar golem. The allied imp is spared.
            Click("Kill all enemies");
            Assert.Equal("Killed 4 enemies.", Message);
            Assert.Empty(Bodies("Stone Beetle"));
            Assert.Empty(Bodies("Ancient Golem"));
            Assert.Single(Bodies("Rock Imp"));

            Summon(TeamIndex.Void);
            // The World tab has its own kill button, and it finds the one void golem.
            Click("World");
            Click("Kill all enemies");
            Assert.Equal("Killed 1 enemies.", Message);
            Assert.Empty(Bodies("Ancient Golem"));
        }

        /// <summary>
        /// The golem stands at (10, 0, 10), away from the crosshair, and joins whichever team is
        /// passed in.
        /// </summary>
        private static void Summon(TeamIndex team) => new MasterSummon
        {
            masterPrefab = MasterCatalog.allAiMasters.Single(m => m.name == "GolemMaster").gameObject,
            position = new Vector3(10f, 0f, 10f),
            rotation = Quaternion.identity,
            teamIndexOverride = team
        }.Perform();
    }
}
