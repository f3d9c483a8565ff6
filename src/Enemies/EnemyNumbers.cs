/*
 * Defines enumerations for enemy kinds and level themes. Each member's integer value comes from
 * its position, as the marker comments note, so inserting or reordering members shifts every later
 * value. The final members equal the number of real entries and can serve as counts or loop
 * bounds.
 */
namespace Enemies
{
    public enum ENEMY_TYPES
    {
        RAT,
        RABBIT,
        TURRET,
        SPINSHIELD,
        BOAR,
        SLIME_BASE,
        BLOB,
        SKELETON,
        CYCLOPS_BASE,
        ROBO_3SHOT,
        SEAL, // 10
        TRAILER,
        BULL,
        YETI,

        EYEBALL,
        GOBLIN_HELM,
        ICE_SPRAY,
        MUMMY,
        SPIN_BLADE,
        DOLLFACE,
        DARKLING, // 20
        SHORT_SHIELD,
        EIGHT_SHOT,

        CULTIST,
        ICE_CYCLOPS,
        FIRE_CYCLOPS,
        POISON_CYCLOPS,
        ICE_SKELETON,
        FIRE_SKELETON,
        POISON_SKELETON,

        ICE_SLIME, // 30
        FIRE_SLIME,
        POISON_SLIME,

        FIRE_SPRAY,
        POISON_SPRAY,

        BEAR,
        SIDE_SHOOTER,
        SCARAB,
        FROG,
        ROACH,
        GODDESS,

        /// <summary>
        /// With GODDESS at 40, MAX_ENEMY equals 41.
        /// </summary>
        MAX_ENEMY
    };

    public enum LEVEL_TYPES
    {
        DUNGEON,
        FOREST,
        ICE,
        PYRAMID,
        CANYON,
        MAX_TYPE
    };
}
