/*
 * Declares three enums that sort items, equipment and interactables into fixed categories.
 */
using RoR2;

namespace NotCreative
{
    internal enum ItemCategory { Common, Uncommon, Legendary, Boss, Lunar, Void, Food, Other }
    internal enum EquipmentCategory { Normal, Lunar, Boss, Aspect }
    internal enum InteractableCategory { Chest, Shrine, Drone, Printer, Portal, Other }
}
