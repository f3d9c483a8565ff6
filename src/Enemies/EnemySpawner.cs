/*
 * Builds a static table of enemy property records and fills it with weights for each level type.
 * Initialize first allocates one slot for each ENEMY_TYPES value below MAX_ENEMY. It then
 * constructs a record for each kind with a single numeric argument, and feeds rows of seven
 * numbers through Weights. Weights hands each number to that kind's record, together with the
 * matching entry of WEIGHT_LEVELS and the row's level type. All of this state lives in the static
 * m_properties array, which each call to Initialize replaces as a whole.
 */
using Microsoft.Xna.Framework.Graphics;
namespace Enemies
{
    /// <summary>
    /// Intended to map enemy IDs with their properties
    /// </summary>
    public static partial class EnemySpawner
    {
        /// <summary>
        /// Registry array of property records, indexed by the ENEMY_TYPES number; Initialize fills
        /// one per kind (41) and GenerateEnemies reads them.
        /// </summary>
        private static EnemyProperties[] m_properties;

        /// <summary>
        /// The levels at which Weights gives a kind's weights; EnemyProperties.Probability
        /// interpolates between them. GenerateEnemies asks for level 0, 8 and 15 to 99.
        /// </summary>
        private static readonly int[] WEIGHT_LEVELS = { 0, 8, 15, 30, 50, 75, 99 };

        /// <summary>
        /// Called once by Game1.LoadContent. Sets each kind's cost (what it takes from a level's
        /// budget, and its loot share) and its weight per level type at each of WEIGHT_LEVELS.
        /// Kinds live where their nature puts them: vermin, undead and machines in the dungeon,
        /// beasts and poison in the forest, snow kinds and ice elements on ice, scarabs, mummies
        /// and fire elements in the pyramid. CANYON reads FOREST's weights. Every level type has a
        /// kind with a positive weight at every level, or GenerateEnemies' loop would never end.
        /// </summary>
        public static void Initialize()
        {
            // The array length comes from MAX_ENEMY, so every enum value below it has a slot.
            // Slots not assigned below stay null, and a Weights call for such a kind would throw a
            // NullReferenceException, so every construction line must run before the Weights rows.
            // Calling Initialize again discards all earlier records and weights.
            m_properties = new EnemyProperties[(int)ENEMY_TYPES.MAX_ENEMY];
            // Each index is assigned once; assigning the same index a second time would replace
            // the first record. The constructor argument runs from 4 (RAT, RABBIT) up to 100
            // (GODDESS).
            m_properties[(int)ENEMY_TYPES.RAT] = new EnemyProperties(4);
            m_properties[(int)ENEMY_TYPES.RABBIT] = new EnemyProperties(4);
            m_properties[(int)ENEMY_TYPES.TURRET] = new EnemyProperties(8);
            m_properties[(int)ENEMY_TYPES.SPINSHIELD] = new EnemyProperties(12);
            m_properties[(int)ENEMY_TYPES.BOAR] = new EnemyProperties(10);
            m_properties[(int)ENEMY_TYPES.SLIME_BASE] = new EnemyProperties(6);
            m_properties[(int)ENEMY_TYPES.BLOB] = new EnemyProperties(6);
            m_properties[(int)ENEMY_TYPES.SKELETON] = new EnemyProperties(8);
            m_properties[(int)ENEMY_TYPES.CYCLOPS_BASE] = new EnemyProperties(20);
            m_properties[(int)ENEMY_TYPES.ROBO_3SHOT] = new EnemyProperties(15);
            m_properties[(int)ENEMY_TYPES.SEAL] = new EnemyProperties(6);
            m_properties[(int)ENEMY_TYPES.TRAILER] = new EnemyProperties(12);
            m_properties[(int)ENEMY_TYPES.BULL] = new EnemyProperties(40);
            m_properties[(int)ENEMY_TYPES.YETI] = new EnemyProperties(25);
            m_properties[(int)ENEMY_TYPES.EYEBALL] = new EnemyProperties(20);
            m_properties[(int)ENEMY_TYPES.GOBLIN_HELM] = new EnemyProperties(6);
            m_properties[(int)ENEMY_TYPES.ICE_SPRAY] = new EnemyProperties(20);
            m_properties[(int)ENEMY_TYPES.MUMMY] = new EnemyProperties(10);
            m_properties[(int)ENEMY_TYPES.SPIN_BLADE] = new EnemyProperties(10);
            m_properties[(int)ENEMY_TYPES.DOLLFACE] = new EnemyProperties(15);
            m_properties[(int)ENEMY_TYPES.DARKLING] = new EnemyProperties(15);
            m_properties[(int)ENEMY_TYPES.SHORT_SHIELD] = new EnemyProperties(18);
            m_properties[(int)ENEMY_TYPES.EIGHT_SHOT] = new EnemyProperties(20);
            m_properties[(int)ENEMY_TYPES.CULTIST] = new EnemyProperties(25);
            // The elemental cyclops variants take 25, above CYCLOPS_BASE's 20. The elemental
            // skeletons below take 12 against SKELETON's 8, and the elemental slimes take 8
            // against SLIME_BASE's 6.
            m_properties[(int)ENEMY_TYPES.ICE_CYCLOPS] = new EnemyProperties(25);
            m_properties[(int)ENEMY_TYPES.FIRE_CYCLOPS] = new EnemyProperties(25);
            m_properties[(int)ENEMY_TYPES.POISON_CYCLOPS] = new EnemyProperties(25);
            m_properties[(int)ENEMY_TYPES.ICE_SKELETON] = new EnemyProperties(12);
            m_properties[(int)ENEMY_TYPES.FIRE_SKELETON] = new EnemyProperties(12);
            m_properties[(int)ENEMY_TYPES.POISON_SKELETON] = new EnemyProperties(12);
            m_properties[(int)ENEMY_TYPES.ICE_SLIME] = new EnemyProperties(8);
            m_properties[(int)ENEMY_TYPES.FIRE_SLIME] = new EnemyProperties(8);
            m_properties[(int)ENEMY_TYPES.POISON_SLIME] = new EnemyProperties(8);
            m_properties[(int)ENEMY_TYPES.FIRE_SPRAY] = new EnemyProperties(20);
            m_properties[(int)ENEMY_TYPES.POISON_SPRAY] = new EnemyProperties(20);
            m_properties[(int)ENEMY_TYPES.BEAR] = new EnemyProperties(30);
            m_properties[(int)ENEMY_TYPES.SIDE_SHOOTER] = new EnemyProperties(20);
            m_properties[(int)ENEMY_TYPES.SCARAB] = new EnemyProperties(5);
            m_properties[(int)ENEMY_TYPES.FROG] = new EnemyProperties(6);
            m_properties[(int)ENEMY_TYPES.ROACH] = new EnemyProperties(8);
            // GODDESS's 100 is the largest value in the table; every other kind stays at or below
            // BULL's 40.
            m_properties[(int)ENEMY_TYPES.GODDESS] = new EnemyProperties(100);

            //                                                         0   8  15  30  50  75  99
            Weights(ENEMY_TYPES.RAT, LEVEL_TYPES.DUNGEON,             10,  6,  4,  2,  0,  0,  0);
            // Each row's seven numbers go to levels 0, 8, 15, 30, 50, 75 and 99 in order. The
            // level-0 column of this block sums to 24 (RAT 10, SLIME_BASE 6, BLOB 5, SKELETON 2,
            // TURRET 1), and only those five kinds are nonzero there.
            Weights(ENEMY_TYPES.SLIME_BASE, LEVEL_TYPES.DUNGEON,       6,  6,  5,  3,  1,  0,  0);
            Weights(ENEMY_TYPES.BLOB, LEVEL_TYPES.DUNGEON,             5,  5,  5,  3,  1,  0,  0);
            Weights(ENEMY_TYPES.SKELETON, LEVEL_TYPES.DUNGEON,         2,  4,  5,  4,  2,  1,  0);
            Weights(ENEMY_TYPES.TURRET, LEVEL_TYPES.DUNGEON,           1,  2,  3,  3,  2,  1,  1);
            // SPINSHIELD and ROACH are the first dungeon kinds that are zero at level 0 but
            // nonzero at level 8.
            Weights(ENEMY_TYPES.SPINSHIELD, LEVEL_TYPES.DUNGEON,       0,  1,  2,  3,  3,  2,  1);
            Weights(ENEMY_TYPES.ROACH, LEVEL_TYPES.DUNGEON,            0,  2,  3,  3,  2,  1,  0);
            // TRAILER, ROBO_3SHOT, SPIN_BLADE and DARKLING are zero at levels 0 and 8 and first
            // take weight at level 15.
            Weights(ENEMY_TYPES.TRAILER, LEVEL_TYPES.DUNGEON,          0,  0,  2,  3,  3,  2,  2);
            Weights(ENEMY_TYPES.ROBO_3SHOT, LEVEL_TYPES.DUNGEON,       0,  0,  1,  3,  3,  3,  2);
            Weights(ENEMY_TYPES.SPIN_BLADE, LEVEL_TYPES.DUNGEON,       0,  0,  1,  2,  2,  2,  2);
            Weights(ENEMY_TYPES.DARKLING, LEVEL_TYPES.DUNGEON,         0,  0,  1,  2,  3,  3,  3);
            // From EYEBALL to the end of this block, every kind is zero at levels 0, 8 and 15.
            Weights(ENEMY_TYPES.EYEBALL, LEVEL_TYPES.DUNGEON,          0,  0,  0,  2,  3,  3,  3);
            Weights(ENEMY_TYPES.DOLLFACE, LEVEL_TYPES.DUNGEON,         0,  0,  0,  2,  3,  3,  3);
            Weights(ENEMY_TYPES.SHORT_SHIELD, LEVEL_TYPES.DUNGEON,     0,  0,  0,  1,  3,  3,  3);
            Weights(ENEMY_TYPES.EIGHT_SHOT, LEVEL_TYPES.DUNGEON,       0,  0,  0,  1,  2,  3,  3);
            Weights(ENEMY_TYPES.CYCLOPS_BASE, LEVEL_TYPES.DUNGEON,     0,  0,  0,  1,  2,  3,  3);
            Weights(ENEMY_TYPES.FIRE_SKELETON, LEVEL_TYPES.DUNGEON,    0,  0,  0,  1,  2,  2,  2);
            Weights(ENEMY_TYPES.POISON_SKELETON, LEVEL_TYPES.DUNGEON,  0,  0,  0,  1,  2,  2,  2);
            // CULTIST holds the largest dungeon weight at level 99: 4 out of a column total of 38.
            Weights(ENEMY_TYPES.CULTIST, LEVEL_TYPES.DUNGEON,          0,  0,  0,  0,  2,  3,  4);
            Weights(ENEMY_TYPES.SIDE_SHOOTER, LEVEL_TYPES.DUNGEON,     0,  0,  0,  0,  1,  2,  3);
            // GODDESS gets this same row, zero through level 50 and 1 at levels 75 and 99, in all
            // four level types set here.
            Weights(ENEMY_TYPES.GODDESS, LEVEL_TYPES.DUNGEON,          0,  0,  0,  0,  0,  1,  1);

            // Goblins lead level 8, the number GenerateEnemies gives the first forest (depth 2).
            Weights(ENEMY_TYPES.RABBIT, LEVEL_TYPES.FOREST,           10,  6,  4,  2,  0,  0,  0);
            // At level 8 the forest column sums to 28, and GOBLIN_HELM's 8 is the largest part of
            // it.
            Weights(ENEMY_TYPES.GOBLIN_HELM, LEVEL_TYPES.FOREST,       4,  8,  6,  4,  2,  1,  0);
            // SLIME_BASE and BLOB already received dungeon rows above. These calls reach the same
            // records but pass FOREST as the level type.
            Weights(ENEMY_TYPES.SLIME_BASE, LEVEL_TYPES.FOREST,        5,  4,  3,  2,  0,  0,  0);
            Weights(ENEMY_TYPES.BLOB, LEVEL_TYPES.FOREST,              5,  4,  3,  2,  1,  0,  0);
            Weights(ENEMY_TYPES.FROG, LEVEL_TYPES.FOREST,              1,  3,  4,  3,  2,  1,  0);
            Weights(ENEMY_TYPES.BOAR, LEVEL_TYPES.FOREST,              0,  2,  4,  4,  3,  2,  1);
            Weights(ENEMY_TYPES.POISON_SLIME, LEVEL_TYPES.FOREST,      0,  1,  3,  3,  2,  1,  1);
            Weights(ENEMY_TYPES.CYCLOPS_BASE, LEVEL_TYPES.FOREST,      0,  0,  1,  2,  2,  2,  2);
            Weights(ENEMY_TYPES.POISON_SKELETON, LEVEL_TYPES.FOREST,   0,  0,  1,  2,  2,  2,  1);
            Weights(ENEMY_TYPES.BEAR, LEVEL_TYPES.FOREST,              0,  0,  1,  2,  3,  3,  3);
            Weights(ENEMY_TYPES.BULL, LEVEL_TYPES.FOREST,              0,  0,  0,  1,  2,  3,  3);
            Weights(ENEMY_TYPES.POISON_SPRAY, LEVEL_TYPES.FOREST,      0,  0,  0,  1,  2,  3,  3);
            Weights(ENEMY_TYPES.POISON_CYCLOPS, LEVEL_TYPES.FOREST,    0,  0,  0,  1,  2,  3,  3);
            Weights(ENEMY_TYPES.GODDESS, LEVEL_TYPES.FOREST,           0,  0,  0,  0,  0,  1,  1);

            // The ice block's level-0 column sums to 18 (SEAL 10, ICE_SLIME 4, RABBIT 3,
            // SPIN_BLADE 1).
            Weights(ENEMY_TYPES.SEAL, LEVEL_TYPES.ICE,                10,  8,  6,  3,  1,  0,  0);
            Weights(ENEMY_TYPES.ICE_SLIME, LEVEL_TYPES.ICE,            4,  5,  5,  4,  2,  1,  0);
            // RABBIT's ice row reaches zero at level 30 and stays there. Its forest row is a
            // separate call with FOREST.
            Weights(ENEMY_TYPES.RABBIT, LEVEL_TYPES.ICE,               3,  2,  1,  0,  0,  0,  0);
            Weights(ENEMY_TYPES.SPIN_BLADE, LEVEL_TYPES.ICE,           1,  2,  3,  3,  2,  2,  1);
            Weights(ENEMY_TYPES.ICE_SKELETON, LEVEL_TYPES.ICE,         0,  1,  3,  4,  3,  2,  1);
            Weights(ENEMY_TYPES.YETI, LEVEL_TYPES.ICE,                 0,  0,  1,  2,  3,  3,  3);
            Weights(ENEMY_TYPES.ICE_SPRAY, LEVEL_TYPES.ICE,            0,  0,  1,  2,  3,  3,  3);
            Weights(ENEMY_TYPES.ICE_CYCLOPS, LEVEL_TYPES.ICE,          0,  0,  0,  1,  2,  3,  3);
            // BEAR also has a forest row above. This ice row peaks at 2, against 3 in the forest.
            Weights(ENEMY_TYPES.BEAR, LEVEL_TYPES.ICE,                 0,  0,  0,  1,  2,  2,  2);
            Weights(ENEMY_TYPES.GODDESS, LEVEL_TYPES.ICE,              0,  0,  0,  0,  0,  1,  1);

            // The pyramid block's level-0 column sums to 20 (SCARAB 10, RAT 4, MUMMY 2, SKELETON
            // 2, ROACH 2). SCARAB keeps 1 at level 99, while RAT, RABBIT and SEAL fall to 0 by
            // then in the blocks they lead.
            Weights(ENEMY_TYPES.SCARAB, LEVEL_TYPES.PYRAMID,          10,  8,  6,  4,  2,  1,  1);
            // RAT's pyramid row drops to zero from level 30 onward. Its dungeon row is a separate
            // call with DUNGEON.
            Weights(ENEMY_TYPES.RAT, LEVEL_TYPES.PYRAMID,              4,  3,  2,  0,  0,  0,  0);
            Weights(ENEMY_TYPES.MUMMY, LEVEL_TYPES.PYRAMID,            2,  4,  5,  4,  3,  2,  1);
            Weights(ENEMY_TYPES.SKELETON, LEVEL_TYPES.PYRAMID,         2,  3,  3,  2,  1,  0,  0);
            Weights(ENEMY_TYPES.ROACH, LEVEL_TYPES.PYRAMID,            2,  3,  3,  2,  1,  0,  0);
            Weights(ENEMY_TYPES.FIRE_SLIME, LEVEL_TYPES.PYRAMID,       0,  1,  3,  3,  2,  1,  1);
            Weights(ENEMY_TYPES.TURRET, LEVEL_TYPES.PYRAMID,           0,  1,  2,  2,  2,  1,  1);
            Weights(ENEMY_TYPES.TRAILER, LEVEL_TYPES.PYRAMID,          0,  0,  1,  2,  2,  2,  2);
            Weights(ENEMY_TYPES.FIRE_SKELETON, LEVEL_TYPES.PYRAMID,    0,  0,  1,  3,  3,  2,  2);
            // SHORT_SHIELD and the kinds after it are zero through level 15. CULTIST and GODDESS
            // start later still, at 50 and 75.
            Weights(ENEMY_TYPES.SHORT_SHIELD, LEVEL_TYPES.PYRAMID,     0,  0,  0,  1,  2,  2,  2);
            Weights(ENEMY_TYPES.SIDE_SHOOTER, LEVEL_TYPES.PYRAMID,     0,  0,  0,  1,  2,  3,  3);
            Weights(ENEMY_TYPES.FIRE_SPRAY, LEVEL_TYPES.PYRAMID,       0,  0,  0,  1,  2,  3,  3);
            Weights(ENEMY_TYPES.FIRE_CYCLOPS, LEVEL_TYPES.PYRAMID,     0,  0,  0,  1,  2,  3,  3);
            Weights(ENEMY_TYPES.EIGHT_SHOT, LEVEL_TYPES.PYRAMID,       0,  0,  0,  1,  2,  2,  3);
            Weights(ENEMY_TYPES.CULTIST, LEVEL_TYPES.PYRAMID,          0,  0,  0,  0,  2,  3,  3);
            Weights(ENEMY_TYPES.GODDESS, LEVEL_TYPES.PYRAMID,          0,  0,  0,  0,  0,  1,  1);
        }

        /// <summary>
        /// Gives one kind's weight in one level type at each of WEIGHT_LEVELS, in that order.
        /// </summary>
        private static void Weights(ENEMY_TYPES e, LEVEL_TYPES type, params float[] weights)
        {
            // The loop length comes from WEIGHT_LEVELS, not from the weights argument. Passing
            // fewer than seven numbers throws IndexOutOfRangeException, and any numbers past the
            // seventh are ignored. Every row in Initialize passes exactly seven.
            for (int i = 0; i < WEIGHT_LEVELS.Length; i++)
            {
                // The RAT dungeon row 10, 6, 4, 2, 0, 0, 0 makes seven calls in order: (0,
                // DUNGEON, 10), (8, DUNGEON, 6), (15, DUNGEON, 4), (30, DUNGEON, 2), then level
                // 50, 75 and 99 each with 0. Zero weights are passed like any other value rather
                // than skipped. The integer literals in each row become floats through the params
                // array.
                m_properties[(int)e].SetLevelProbabilities(WEIGHT_LEVELS[i], type, weights[i]);
            }
        }
    }
}
