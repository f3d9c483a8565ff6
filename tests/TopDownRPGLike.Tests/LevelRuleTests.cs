using System.Collections.Generic;
using System.Linq;
using Enemies;
using Microsoft.Xna.Framework;
using PlayerData;
using Xunit;

namespace TopDownRPGLike.Tests
{
    /// <summary>The rules a level rests on: damage and the elements, loot, the enemy budget.</summary>
    [Collection("Game")]
    public class LevelRuleTests
    {
        private readonly GameFixture m_game;

        public LevelRuleTests(GameFixture game)
        {
            m_game = game;
        }

        /// <summary>
        /// Physical damage is attack less armour but at least a fifth of the attack; fire counts
        /// 1.3 times; ice freezes 50 ms per point taken; drain heals the enemy a tenth; poison
        /// deals its total over five seconds.
        /// </summary>
        [Theory]
        [InlineData(AttackProperties.PHYSICAL, 100, 0, 100)]
        [InlineData(AttackProperties.PHYSICAL, 100, 90, 20)]
        [InlineData(AttackProperties.FIRE, 100, 0, 130)]
        [InlineData(AttackProperties.ICE, 40, 0, 40)]
        [InlineData(AttackProperties.VAMPIRE, 100, 0, 100)]
        [InlineData(AttackProperties.POISON, 500, 0, 0)]
        public void APlayerIsHurtByEachElement(AttackProperties element, float attack, float armour, float loss)
        {
            Screens.StartScreen level = Level.Start(m_game, 1);
            Player player = Level.Arena(m_game, level)[0];
            ObjectProperties armourProps = new ObjectProperties(null, null);
            armourProps.SetProperty(AttackProperties.PHYSICAL, 0, armour);
            player.SetArmorProperties(armourProps);
            EnemyBase enemy = EnemySpawner.GenerateEnemy(ENEMY_TYPES.SKELETON, player.Position + new Vector2(5000, 5000));
            float enemyHealth = enemy.Health;
            ObjectProperties hit = new ObjectProperties(null, enemy);
            hit.SetProperty(element, attack, 0);
            player.Damage(hit);
            m_game.Frames(1);

            Assert.Equal(Player.BASE_HEALTH - loss, Level.Health(player), 1);
            Assert.Equal(element == AttackProperties.ICE, player.IsFrozen());
            Assert.InRange(Level.Get<int>(player, "m_iIceTimer"), element == AttackProperties.ICE ? 1500 : 0, element == AttackProperties.ICE ? 2000 : 0);
            Assert.Equal(enemyHealth + (element == AttackProperties.VAMPIRE ? 10 : 0), enemy.Health);
            Assert.Equal(element == AttackProperties.POISON, player.IsPoisoned());
            if (element == AttackProperties.POISON)
            {
                // 100 a second, in ticks of 20 every 200 ms of game time.
                m_game.Frames(40);
                int ticks = (5000 - Level.Get<int>(player, "m_iPoisonTimer")) / 200;
                Assert.InRange(Player.BASE_HEALTH - Level.Health(player), 20 * ticks - 20, 20 * ticks + 20);
                Assert.True(ticks > 0);
            }
        }

        /// <summary>
        /// An enemy takes the same elements (fire 1.3 times, ice freezes it, drain heals the
        /// player ten times what it took, poison ticks), once it is near a player.
        /// </summary>
        [Theory]
        [InlineData(AttackProperties.PHYSICAL, 10, 10)]
        [InlineData(AttackProperties.FIRE, 10, 13)]
        [InlineData(AttackProperties.ICE, 10, 10)]
        [InlineData(AttackProperties.VAMPIRE, 10, 10)]
        [InlineData(AttackProperties.POISON, 10, 0)]
        public void AnEnemyIsHurtByEachElement(AttackProperties element, float attack, float loss)
        {
            Screens.StartScreen level = Level.Start(m_game, 1);
            Player player = Level.Arena(m_game, level)[0];
            Level.Hit(m_game, player, AttackProperties.PHYSICAL, 500);
            EnemyBase enemy = Level.Spawn(level, ENEMY_TYPES.SKELETON, player.Position + new Vector2(0, 250));
            float health = enemy.Health;
            ObjectProperties hit = new ObjectProperties(player, null);
            hit.SetProperty(element, attack, 0);
            enemy.Damage(hit);
            m_game.Frames(1);

            Assert.Equal(health - loss, enemy.Health, 1);
            Assert.Equal(element == AttackProperties.ICE, enemy.IsFrozen());
            Assert.Equal(element == AttackProperties.POISON, enemy.IsPoisoned());
            Assert.Equal(element == AttackProperties.VAMPIRE ? 1600 : 1500, Level.Health(player));
        }

        /// <summary>
        /// Two hits queued in one frame, the first of them deadly: the enemy dies once.
        /// </summary>
        [Fact]
        public void AnEnemyKilledByTheFirstOfTwoHitsInAFrameDiesOnce()
        {
            Screens.StartScreen level = Level.Start(m_game, 1);
            Player player = Level.Arena(m_game, level)[0];
            EnemyBase enemy = Level.Spawn(level, ENEMY_TYPES.SKELETON, player.Position + new Vector2(0, 250));
            enemy.Health = 5;
            int deaths = Game1.GetEnemiesDestroyed();
            for (int i = 0; i < 2; i++)
            {
                ObjectProperties hit = new ObjectProperties(player, null);
                hit.SetProperty(AttackProperties.PHYSICAL, 10, 0);
                enemy.Damage(hit);
            }
            m_game.Frames(2);

            Assert.DoesNotContain(enemy, Level.Enemies(level));
            Assert.Equal(deaths + 1, Game1.GetEnemiesDestroyed());
        }

        /// <summary>
        /// A doll launcher fires on the shared doll clock, also when it is built with no shooting
        /// time of its own.
        /// </summary>
        [Theory]
        [InlineData(typeof(Enemies.Attachabales.ProjectileLauncher))]
        [InlineData(typeof(Enemies.Attachabales.FixedAngleProjectileLauncher))]
        public void ADollLauncherWithNoShootingTimeFiresOnTheDollClock(System.Type launcherType)
        {
            Level.Start(m_game, 1);
            EnemyBase doll = EnemySpawner.GenerateEnemy(ENEMY_TYPES.DOLLFACE, new Vector2(5000, 5000));
            Renderer.SpriteImage img = Renderer.SpriteManager.GetImage("images/fullspritesheet", new Rectangle(408, 228, 35, 35));
            Enemies.Attachabales.Attachment launcher = (Enemies.Attachabales.Attachment)System.Activator.CreateInstance(
                launcherType, doll, 0, 900f, 1000f, Vector2.Zero, 0f, img, Vector2.Zero, true);
            System.Reflection.FieldInfo clock = launcherType.GetField("m_iDollTimer", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            int shots = Level.Projectiles().Count;
            clock.SetValue(null, 1001);
            try
            {
                launcher.Update(new TimeTracker(), Vector2.UnitY);
            }
            finally
            {
                clock.SetValue(null, 0);
            }

            Assert.Equal(shots + 1, Level.Projectiles().Count);
        }

        /// <summary>
        /// The player who did most damage (poison counting for whoever poisoned, as it ticks) gets
        /// the coins and the drops; the other gets nothing, though the last blow was theirs.
        /// </summary>
        [Theory]
        [InlineData(100, 5, 0)]
        [InlineData(100, 150, 1)]
        public void LootGoesToThePlayerWhoDidMostDamage(float poisonBy0, float physicalBy1, int winner)
        {
            Screens.StartScreen level = Level.Start(m_game, 2);
            Player[] players = Level.Arena(m_game, level);
            EnemyBase enemy = Level.Spawn(level, ENEMY_TYPES.SKELETON, players[0].Position + new Vector2(0, 250));
            enemy.Health = 1000;
            ObjectProperties poison = new ObjectProperties(players[0], null);
            poison.SetProperty(AttackProperties.POISON, poisonBy0, 0);
            enemy.Damage(poison);
            m_game.Frames(70);
            ObjectProperties blow = new ObjectProperties(players[1], null);
            blow.SetProperty(AttackProperties.PHYSICAL, physicalBy1, 0);
            enemy.Damage(blow);
            m_game.Frames(1);
            enemy.Health = 0.5f;
            ObjectProperties last = new ObjectProperties(players[1 - winner], null);
            last.SetProperty(AttackProperties.PHYSICAL, 1, 0);
            enemy.Damage(last);
            m_game.Frames(2);

            Assert.DoesNotContain(enemy, Level.Enemies(level));
            Assert.True(players[winner].Coins > 0);
            Assert.Equal(0, players[1 - winner].Coins);
            Assert.Equal(10, players[1 - winner].HeldItems.Single().Count);
            Assert.Empty(players[1 - winner].FoundWeapons);
            Assert.Empty(players[1 - winner].FoundArmor);
        }

        /// <summary>
        /// Enemies are drawn by the level type's weights until their costs use up the budget, and
        /// are built at the remapped level (2 becomes 8, 3 to 14 become 15); canyons take the
        /// forest's kinds.
        /// </summary>
        [Theory]
        [InlineData(0, LEVEL_TYPES.DUNGEON, 75, 0, LEVEL_TYPES.DUNGEON)]
        [InlineData(2, LEVEL_TYPES.FOREST, 200, 8, LEVEL_TYPES.FOREST)]
        [InlineData(4, LEVEL_TYPES.ICE, 195, 15, LEVEL_TYPES.ICE)]
        [InlineData(40, LEVEL_TYPES.PYRAMID, 900, 40, LEVEL_TYPES.PYRAMID)]
        [InlineData(20, LEVEL_TYPES.CANYON, 500, 20, LEVEL_TYPES.FOREST)]
        public void EnemySpawnerSpendsTheBudget(int depth, LEVEL_TYPES type, float budget, int builtLevel, LEVEL_TYPES weights)
        {
            Screens.StartScreen level = Level.Start(m_game, 1);
            Map.MapBuilder map = Level.Get<Map.MapBuilder>(level, "mapBuilder");
            List<EnemyBase> spawned = new List<EnemyBase>();
            EnemySpawner.GenerateEnemies(depth, type, budget, map, spawned);
            EnemyProperties[] kinds = (EnemyProperties[])typeof(EnemySpawner)
                .GetField("m_properties", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
            List<float> costs = spawned.Select(e => Level.Get<float>(e, "m_fCost")).ToList();
            foreach (EnemyBase e in spawned)
            {
                e.Clear();
            }

            // A pick is charged even when the map has no free spot left for it, so the costs of
            // the enemies built add up to the budget only while spots remain.
            if (Level.Get<List<Vector2>>(map, "empties").Count > 0)
            {
                Assert.InRange(costs.Sum(), budget, budget + costs.Last() - 0.01f);
            }
            Assert.All(spawned, e => Assert.Equal(builtLevel, Level.Get<int>(e, "m_iLevel")));
            Assert.All(costs, c => Assert.Contains(kinds, k => k.Cost() == c && k.Probability(builtLevel, weights) > 0));
        }
    }
}
