/*
 * Fills a level with random enemies until a cost budget runs out. GenerateEnemies first turns the
 * level number and type into one weight per enemy type. It then repeats a weighted random pick,
 * asks the map for a free spot, builds the enemy through GenerateEnemy, and charges that type's
 * cost against the budget. GenerateEnemy maps each enemy type to a constructor. Elemental variants
 * reuse one class with a different attack property.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Renderer;
using Map;

namespace Enemies
{
    public static partial class EnemySpawner
    {
        /// <summary>
        /// Adds to the caller's list instead of replacing it, and a cost of zero or less adds
        /// nothing. The level number is remapped first, so every enemy stores the remapped value,
        /// not the one passed in.
        /// </summary>
        public static void GenerateEnemies(int levelNum, 
            LEVEL_TYPES levelType, float cost, 
            MapBuilder map, List<EnemyBase> enemies)
        {
            // Canyon levels draw enemies from the forest weights.
            if (levelType == LEVEL_TYPES.CANYON)
                levelType = LEVEL_TYPES.FOREST;
            // One slot per enemy type, indexed by the enum value, so m_properties needs an entry
            // for every type below MAX_ENEMY.
            float[] weights = new float[(int)ENEMY_TYPES.MAX_ENEMY];
            // Levels above 99 clamp to 99, level 2 becomes 8, and levels 3 through 14 become 15.
            // For example, level 5 is weighted and stored as level 15, while 1 and 15 to 99 pass
            // through unchanged.
            if (levelNum > 99)
                levelNum = 99;
            else if (levelNum == 2)
                //level 2 goblins are too weak
                levelNum = 8;
            else if (levelNum > 2 && levelNum < 15)
                //make forest levels much harder
                levelNum = 15;
            // The sum of all weights is the upper bound of each roll, so a type with weight zero
            // can never be picked.
            float totalWeight = 0f;
            int i;
            for (i = 0; i < weights.Count(); ++i)
            {
                float weight = m_properties[i].Probability(levelNum, levelType);
                totalWeight += weight;
                weights[i] = weight;
            }
            // Each pass picks at most one type; a roll that lands in no bucket leaves cost
            // unchanged and just rolls again.
            while (cost > 0)
            {
                // Roulette pick: walk the running sum until it passes roll. With weights 1 and 3
                // the total is 4, and roll = 2.5 picks index 1.
                float roll = SceneRenderer.GetRand(0, totalWeight);
                float runningWeight = 0;
                for (int j = 0; j < weights.Count(); ++j)
                {
                    runningWeight += weights[j];
                    if (roll < runningWeight)
                    {
                        // A position with X at or below -100 counts as no free spot, so no enemy
                        // is added for this pick.
                        Vector2 pos = map.PullEmpty();
                        if (pos.X > -100)
                        {
                            enemies.Add(GenerateEnemy((ENEMY_TYPES)j, pos));
                            // Last() is the enemy just added; it gets the remapped level and its
                            // type's cost and first-appearance level.
                            enemies.Last().SetLevelNum(levelNum);
                            enemies.Last().SetCost(m_properties[j].Cost(), m_properties[j].FirstAppearanceLevel());
                        }
                        // The cost is charged even when no spot was found, so a full map still
                        // uses up the budget and the loop ends.
                        cost -= m_properties[j].Cost();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Maps an enemy type to a new instance at pos; any type without a branch, including
        /// MAX_ENEMY, falls back to Mouse.
        /// </summary>
        public static EnemyBase GenerateEnemy(ENEMY_TYPES e, Vector2 pos)
        {
            // The base cyclops, skeleton and slime entries use the physical attack, and the later
            // elemental entries build the same classes with ice, fire or poison. TRAILER builds
            // BlockTrail and SPINSHIELD builds BlockSwing.
            if (e == ENEMY_TYPES.BLOB)
                return new Blob(pos);
            else if (e == ENEMY_TYPES.BOAR)
                return new Boar(pos);
            else if (e == ENEMY_TYPES.BULL)
                return new Bull(pos);
            else if (e == ENEMY_TYPES.CYCLOPS_BASE)
                return new Cyclops(pos, PlayerData.AttackProperties.PHYSICAL);
            else if (e == ENEMY_TYPES.EYEBALL)
                return new Eyeball(pos);
            else if (e == ENEMY_TYPES.GOBLIN_HELM)
                return new Goblin(pos);
            else if (e == ENEMY_TYPES.ICE_SPRAY)
                return new ElementShooter(pos, PlayerData.AttackProperties.ICE);
            else if (e == ENEMY_TYPES.MUMMY)
                return new Mummy(pos);
            else if (e == ENEMY_TYPES.RABBIT)
                return new Bunny(pos);
            else if (e == ENEMY_TYPES.RAT)
                return new Mouse(pos);
            else if (e == ENEMY_TYPES.ROBO_3SHOT)
                return new RoboShooter(pos);
            else if (e == ENEMY_TYPES.SEAL)
                return new Seal(pos);
            else if (e == ENEMY_TYPES.SKELETON)
                return new Skeleton(pos, PlayerData.AttackProperties.PHYSICAL);
            else if (e == ENEMY_TYPES.SLIME_BASE)
                return new SlickSlime(pos, PlayerData.AttackProperties.PHYSICAL);
            else if (e == ENEMY_TYPES.TRAILER)
                return new BlockTrail(pos);
            else if (e == ENEMY_TYPES.SPINSHIELD)
                return new BlockSwing(pos);
            else if (e == ENEMY_TYPES.TURRET)
                return new Turret(pos);
            else if (e == ENEMY_TYPES.YETI)
                return new Yeti(pos);
            else if (e == ENEMY_TYPES.SPIN_BLADE)
                return new SpinBlade(pos);
            else if (e == ENEMY_TYPES.DOLLFACE)
                return new Dollface(pos);
            else if (e == ENEMY_TYPES.DARKLING)
                return new Darkling(pos);
            else if (e == ENEMY_TYPES.SHORT_SHIELD)
                return new ShortShield(pos);
            else if (e == ENEMY_TYPES.EIGHT_SHOT)
                return new EightShot(pos);
            else if (e == ENEMY_TYPES.CULTIST)
                return new Cultist(pos);
            else if (e == ENEMY_TYPES.ICE_CYCLOPS)
                return new Cyclops(pos, PlayerData.AttackProperties.ICE);
            else if (e == ENEMY_TYPES.FIRE_CYCLOPS)
                return new Cyclops(pos, PlayerData.AttackProperties.FIRE);
            else if (e == ENEMY_TYPES.POISON_CYCLOPS)
                return new Cyclops(pos, PlayerData.AttackProperties.POISON);
            else if (e == ENEMY_TYPES.FIRE_SKELETON)
                return new Skeleton(pos, PlayerData.AttackProperties.FIRE);
            else if (e == ENEMY_TYPES.ICE_SKELETON)
                return new Skeleton(pos, PlayerData.AttackProperties.ICE);
            else if (e == ENEMY_TYPES.POISON_SKELETON)
                return new Skeleton(pos, PlayerData.AttackProperties.POISON);
            else if (e == ENEMY_TYPES.ICE_SLIME)
                return new SlickSlime(pos, PlayerData.AttackProperties.ICE);
            else if (e == ENEMY_TYPES.FIRE_SLIME)
                return new SlickSlime(pos, PlayerData.AttackProperties.FIRE);
            else if (e == ENEMY_TYPES.POISON_SLIME)
                return new SlickSlime(pos, PlayerData.AttackProperties.POISON);
            else if (e == ENEMY_TYPES.FIRE_SPRAY)
                return new ElementShooter(pos, PlayerData.AttackProperties.FIRE);
            else if (e == ENEMY_TYPES.POISON_SPRAY)
                return new ElementShooter(pos, PlayerData.AttackProperties.POISON);
            else if (e == ENEMY_TYPES.BEAR)
                return new Bear(pos);
            else if (e == ENEMY_TYPES.SIDE_SHOOTER)
                return new SideShooter(pos);
            else if (e == ENEMY_TYPES.SCARAB)
                return new Scarab(pos);
            else if (e == ENEMY_TYPES.FROG)
                return new Frog(pos);
            else if (e == ENEMY_TYPES.ROACH)
                return new Roach(pos);
            else if (e == ENEMY_TYPES.GODDESS)
                return new Goddess(pos);
            else
                return new Mouse(pos);
        }
    }
}
