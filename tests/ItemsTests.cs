using System.Linq;
using Example;
using NotCreative;
using RoR2;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class ItemsTests : Session
    {
        private static readonly string[] Shown9 =
        {
            "Iron Buckler", "Swift Feather", "Ember Charm", "Frontier Compass", "Crown of Ages",
            "Titan Heart", "Moon Glass", "Hollow Seed", "Honey Bread"
        };

        private static string[] Cells => Drawn.Where(r => r.Kind == "text").Select(r => r.Text)
            .Where(t => Content.Items.Any(def => Language.GetString(def.nameToken) == t)).ToArray();

        [Fact]
        public void ItemsAreSortedByCategoryThenNameWithCountedChips()
        {
            Open();
            Assert.Equal(Shown9, Cells);
            Shown("All  9");
            Shown("Common  2");
            Shown("Food  1");
            Shown("Other  0");
            // Each category chip carries a dot in its tier's colour.
            Assert.Equal(ColorCatalog.GetColor(ColorCatalog.ColorIndex.Tier2Item), After("Uncommon  2").First().Color);

            Click("Legendary");
            Assert.Equal(new[] { "Crown of Ages" }, Cells);
            Click("Show hidden");
            Click("Other");
            Shown("All  11");
            Assert.Equal(new[] { "Damage Boost", "Health Boost" }, Cells);
        }

        [Fact]
        public void TheSearchNarrowsByNameOrInternalNameAndItsCrossClearsIt()
        {
            Open();
            Click("Search…");
            Host.Type("moon");
            Assert.Equal(new[] { "Moon Glass" }, Cells);
            Host.Type("\b\b\b\bhoneyb");
            Assert.Equal(new[] { "Honey Bread" }, Cells);

            Rect field = Shown("honeyb").Rect;
            Host.Press(new Vector2(field.xMax - 15f, field.center.y));
            Assert.Equal(Shown9, Cells);
            Shown("Search…");
        }

        [Fact]
        public void AHoveredCellFillsTheInfoBarAndHeldCountsShowAsBadges()
        {
            Open();
            Click("5");
            Click("Swift Feather");
            Shown("Swift Feather   SwiftFeather");
            Shown("Swift Feather does what it says.");
            Rect cell = Shown("Swift Feather").Rect;
            Assert.Contains(Drawn, r => r.Text == "5" && cell.Contains(r.Rect.center));
            // An item of an expansion that is off is drawn dimmed.
            Assert.Equal(0.3f, Shown("Frontier Compass").Color.a);
            Assert.Equal(1f, Shown("Swift Feather").Color.a);
        }

        [Fact]
        public void ALeftClickGivesTheChosenAmountButNotALockedItem()
        {
            Open();
            Click("5");
            Click("Swift Feather");
            Assert.Equal(5, Held("Swift Feather"));
            Assert.Equal("+5 Swift Feather", Message);

            Click("Frontier Compass");
            Assert.Equal(0, Held("Frontier Compass"));
            Assert.Equal("Frontier Compass needs a DLC that is turned off in this run.", Message);
        }

        [Fact]
        public void DropLaunchesTheAmountAsDropletsInACircle()
        {
            Open();
            Click("Drop");
            Click("10");
            Click("Iron Buckler");
            Assert.Equal(0, Held("Iron Buckler"));
            Assert.Equal("Dropped 10x Iron Buckler", Message);
            PickupDropletController[] droplets = Object.FindObjectsOfType<PickupDropletController>();
            Assert.Equal(10, droplets.Length);
            Assert.All(droplets, d =>
            {
                Assert.Equal(PickupCatalog.FindPickupIndex(Item("Iron Buckler").itemIndex), d.pickup.pickupIndex);
                Assert.Equal(Body.corePosition + Vector3.up * 1.5f, d.transform.position);
                Assert.Equal(20f, d.velocity.y, 3);
                Assert.Equal(5.5f, new Vector3(d.velocity.x, 0f, d.velocity.z).magnitude, 3);
            });
            Assert.Equal(10, droplets.Select(d => Mathf.RoundToInt(Quaternion.LookRotation(d.velocity - Vector3.up * 20f).eulerAngles.y)).Distinct().Count());
        }

        [Fact]
        public void AHiddenItemCannotBeDropped()
        {
            Open();
            Click("Show hidden");
            Click("Drop");
            Click("Health Boost");
            Assert.Equal("Health Boost can't be dropped.", Message);
            Assert.Empty(Object.FindObjectsOfType<PickupDropletController>());
        }

        [Fact]
        public void ARightClickRemovesNoMoreThanHeldAndShiftRemovesAll()
        {
            Open();
            Click("5");
            Click("Swift Feather");
            Click("10");
            Click("Swift Feather", 1);
            Assert.Equal("-5 Swift Feather", Message);
            Assert.Equal(0, Held("Swift Feather"));
            Click("Swift Feather", 1);
            Assert.Equal("You don't have Swift Feather.", Message);

            Click("Swift Feather");
            Click("Swift Feather");
            Click("1");
            Click("Swift Feather", 1, shift: true);
            Assert.Equal("-20 Swift Feather", Message);
            Assert.Equal(0, Held("Swift Feather"));
        }

        [Fact]
        public void GiveAllShownGivesWhatTheFilterShowsSkippingLockedItems()
        {
            Open();
            Click("Uncommon");
            Click("Give all shown");
            Assert.Equal("Gave 1x of 1 items.", Message);
            Assert.Equal(1, Held("Ember Charm"));
            Assert.Equal(0, Held("Frontier Compass"));
            Assert.Equal(0, Held("Swift Feather"));
        }

        [Fact]
        public void ClearInventoryRemovesEveryItem()
        {
            Open();
            Click("Give all shown");
            Assert.Equal(1, Held("Honey Bread"));
            Click("Clear inventory");
            Assert.Equal("Inventory cleared.", Message);
            Assert.All(Content.Items, def => Assert.Equal(0, Host.Master.inventory.GetItemCountPermanent(def.itemIndex)));
        }
    }
}
