using System.Linq;
using Example;
using RoR2;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class EquipmentTests : Session
    {
        private static EquipmentIndex Current => Host.Master.inventory.currentEquipmentIndex;

        [Fact]
        public void ALeftClickEquipsIntoTheActiveSlotButNotALockedOne()
        {
            Open("Equipment");
            Shown("Normal  2");
            Shown("Lunar  1");
            Shown("Boss  1");
            Shown("Elite aspects  2");
            Click("Signal Flare");
            Assert.Equal(Equipment("Signal Flare").equipmentIndex, Current);
            Assert.Equal("Signal Flare", After("Equipped").First().Text);
            Assert.True(Outlined(Drawn.Last(r => r.Text == "Signal Flare")));
            Assert.False(Outlined(Shown("War Drum")));

            Click("Time Bell");
            Assert.Equal("Time Bell needs a DLC that is turned off in this run.", Message);
            Assert.Equal(Equipment("Signal Flare").equipmentIndex, Current);

            Click("Elite aspects");
            Click("Frost Aspect");
            Assert.Equal(Equipment("Frost Aspect").equipmentIndex, Current);
        }

        [Fact]
        public void DropLaunchesOneDroplet()
        {
            Open("Equipment");
            Click("Drop");
            Click("War Drum");
            PickupDropletController droplet = Object.FindObjectsOfType<PickupDropletController>().Single();
            Assert.Equal(PickupCatalog.FindPickupIndex(Equipment("War Drum").equipmentIndex), droplet.pickup.pickupIndex);
            Assert.Equal(EquipmentIndex.None, Current);
        }

        [Fact]
        public void RemoveEmptiesTheSlot()
        {
            Open("Equipment");
            Click("Eclipse Mirror");
            Click("Remove");
            Assert.Equal(EquipmentIndex.None, Current);
            Assert.Equal("Equipment removed.", Message);
            Assert.Equal("Nothing", After("Equipped").First().Text);
        }
    }
}
