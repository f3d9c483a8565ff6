/*
 * Enumerates armor kinds, valued 0 to 4 in declaration order.
 */
namespace Weapons
{
    public enum ArmorTypes
    {
        ARMOR_CHEST,
        ARMOR_RING,
        ARMOR_SHIELD,
        ARMOR_HANDS,
        ARMOR_BOOTS
    }
}
