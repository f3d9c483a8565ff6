/*
 * Enumerates weapon kinds: sword is 0 and bow is 1.
 */
namespace Weapons
{
    public enum WeaponTypes
    {
        WEAP_SWORD,
        WEAP_BOW,
    }
}
