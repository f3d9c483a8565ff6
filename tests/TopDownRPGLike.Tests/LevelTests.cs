/*
 * Exercises a level from end to end. Each test starts a fresh level through Level.Start, feeds
 * keys and frames to the shared GameFixture, then checks the result. The "Game" collection makes
 * xUnit run these classes one after another, since they all drive the same game and its static
 * state. Fights that need control call Level.Arena first, which clears the enemies and puts the
 * players on open floor. Private fields are read and written by name through Level.Get and
 * Level.Set, so renaming a field breaks these tests at run time, not at build time.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Enemies;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using PlayerData;
using Weapons;
using Xunit;

namespace TopDownRPGLike.Tests
{
    /// <summary>
    /// Playing a level: the join room's StartGame builds it, and the keys drive the sword, the
    /// bow, the items and a player's death.
    /// </summary>
    [Collection("Game")]
    public class LevelTests
    {
        private readonly GameFixture m_game;

        public LevelTests(GameFixture game)
        {
            m_game = game;
        }

        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        public void StartGameBuildsALevelThatRuns(int players)
        {
            Screens.StartScreen level = Level.Start(m_game, players);
            Map.MapBuilder map = Level.Get<Map.MapBuilder>(level, "mapBuilder");
            Player[] joined = Level.Players(level);
            List<EnemyBase> enemies = Level.Enemies(level);

            Assert.Equal(players, joined.Length);
            // There is one draw pass per joined player plus two more, so 1 player gives 3 passes
            // and 2 players give 4.
            Assert.Equal(players + 2, level.NumDrawPasses());
            // Exactly three spawned enemies are chests, and the total above three shows that real
            // enemies were placed as well.
            Assert.Equal(3, enemies.Count(e => e is Chest));
            Assert.True(enemies.Count > 3);
            Assert.All(enemies, e => Assert.True(map.IsOnClearGround(e.Position)));
            Assert.All(joined, pl => Assert.True(map.IsOnClearGround(pl.Position)));

            // Only the first player's key is held. The test needs only some change in position
            // that still ends on clear ground, not a set direction or distance.
            Vector2 start = joined[0].Position;
            m_game.Hold(Keys.D);
            m_game.Frames(20);
            m_game.Hold();
            Assert.NotEqual(start, joined[0].Position);
            Assert.True(map.IsOnClearGround(joined[0].Position));
        }

        [Fact]
        public void ASwordHitKillsAnEnemyAndItsLootReachesThePlayer()
        {
            Screens.StartScreen level = Level.Start(m_game, 1);
            // Arena removes every enemy, so the rat spawned next is the only target and the only
            // source of loot.
            Player player = Level.Arena(m_game, level)[0];
            // A fresh player faces down (+Y).
            EnemyBase rat = Level.Spawn(level, ENEMY_TYPES.RAT, player.Position + new Vector2(0, 45));
            // Health is lowered so that one sword hit is expected to kill the rat, and its coins
            // must reach the player within five frames.
            rat.Health = 10;
            m_game.Press(Keys.F);
            m_game.Frames(5);

            Assert.DoesNotContain(rat, Level.Enemies(level));
            Assert.True(player.Coins > 0);
        }

        [Fact]
        public void TheBowIsSwitchedToAndFiresByHandAndByAutoAttack()
        {
            Screens.StartScreen level = Level.Start(m_game, 1);
            Player player = Level.Arena(m_game, level)[0];
            ObjectProperties bowProps = new ObjectProperties(null, null);
            bowProps.SetProperty(AttackProperties.PHYSICAL, 30, 0);
            // The held weapons are copied into a new list with the bow appended. The starter
            // weapon stays at index 0 and the bow lands at index 1, the index that E is asserted
            // to equip.
            player.HeldWeapons = new List<PlayerWeapon>(player.HeldWeapons)
            {
                new PlayerWeapon(WeaponTypes.WEAP_BOW, 0, bowProps, false, false)
            };
            m_game.Press(Keys.E);
            Assert.Equal(1, Level.Get<int>(player, "m_iEquippedWeapon"));
            m_game.Frames(32);

            // A chest's body sits a full size (60) right and below the point it is given.
            Chest below = new Chest(player.Position + new Vector2(-60, 90), 0, 0);
            // The chest is given (-60, 90), so its body spans (0, 150) to (60, 210) relative to
            // the player, straight along the +Y facing.
            Level.Enemies(level).Add(below);
            m_game.Press(Keys.F);
            m_game.Frames(10);
            Assert.DoesNotContain(below, Level.Enemies(level));

            // Aiming right with the right stick (arrows) turns the player and fires on its own.
            Chest right = new Chest(player.Position + new Vector2(90, -60), 0, 0);
            // The chest is given (90, -60), so its body spans (150, 0) to (210, 60) relative to
            // the player, level with it on the right.
            Level.Enemies(level).Add(right);
            m_game.Hold(Keys.Right);
            m_game.Frames(45);
            m_game.Hold();
            Assert.DoesNotContain(right, Level.Enemies(level));
        }

        /// <summary>Q moves from the starting health potions to the item, R uses it.</summary>
        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        [InlineData(3)]
        [InlineData(4)]
        public void AnItemIsSwitchedToAndUsed(int item)
        {
            Screens.StartScreen level = Level.Start(m_game, 1);
            Player player = Level.Arena(m_game, level)[0];
            // AwardItem returns true when the item is taken. From here the player holds the
            // starting potion stack and this one item.
            Assert.True(player.AwardItem(item));
            m_game.Press(Keys.Q);
            m_game.Press(Keys.R);

            // There are two stacks before the use and one after: the used item leaves the list and
            // the potions remain.
            Assert.Single(player.HeldItems);
            switch (item)
            {
                case 1:
                    Assert.True(Level.Get<int>(player, "m_iRepulseTimer") > 2500);
                    break;
                case 2:
                    // While this item's effect is active, a 100-point ice hit neither freezes the
                    // player nor lowers its health.
                    Level.Hit(m_game, player, AttackProperties.ICE, 100);
                    Assert.False(player.IsFrozen());
                    Assert.Equal(Player.BASE_HEALTH, Level.Health(player));
                    break;
                case 3:
                    Assert.True(Level.Get<int>(player, "m_iHaste") > 9000);
                    break;
                case 4:
                    Assert.Equal(20, Level.Projectiles().Count);
                    break;
            }
        }

        [Fact]
        public void AHealthPotionHeals()
        {
            Screens.StartScreen level = Level.Start(m_game, 1);
            Player player = Level.Arena(m_game, level)[0];
            Level.Hit(m_game, player, AttackProperties.PHYSICAL, 1000);
            m_game.Press(Keys.R);

            // Health reads 1500 after the potion. One potion is used from the starting ten,
            // leaving nine.
            Assert.Equal(1500, Level.Health(player));
            Assert.Equal(9, player.HeldItems[0].Count);
        }

        [Fact]
        public void ADeadPlayerLosesALifeWalksAsAGhostAndRevives()
        {
            Screens.StartScreen level = Level.Start(m_game, 1);
            Player player = Level.Arena(m_game, level)[0];
            // 5000 physical damage kills a fresh player, which costs one life and leaves two.
            Level.Hit(m_game, player, AttackProperties.PHYSICAL, 5000);
            Assert.False(player.IsAlive());
            Assert.Equal(2, player.Lives());

            Vector2 pos = player.Position;
            // While the dead timer is low the ghost stays put: after ten frames of D, X still
            // matches its death spot to one decimal place.
            m_game.Hold(Keys.D);
            m_game.Frames(10);
            Assert.Equal(pos.X, player.Position.X, 1);

            // A dead timer of 6000 lets the ghost walk, so twenty frames of D must carry it more
            // than 10 units along X.
            Level.Set(player, "m_iDeadTimer", 6000);
            m_game.Frames(20);
            Assert.True(player.Position.X > pos.X + 10);
            m_game.Hold();

            // At 15001 the timer has passed the revive point, and within two frames the player is
            // alive again at base health.
            Level.Set(player, "m_iDeadTimer", 15001);
            m_game.Frames(2);
            Assert.True(player.IsAlive());
            Assert.Equal(Player.BASE_HEALTH, Level.Health(player));
        }
    }

    /// <summary>
    /// Starting a level through the join room, and reaching into it: the helpers every test
    /// class uses.
    /// </summary>
    internal static class Level
    {
        /// <summary>
        /// Deletes the saves, joins the players and starts their level with the join room's own
        /// StartGame (with no saved gear, so no stash screen comes first).
        /// </summary>
        public static Screens.StartScreen Start(GameFixture game, int players)
        {
            DeleteSaves(game);
            Join(game, players).StartGame();
            // The level that StartGame pushes needs two frames before it is the top screen that
            // Top reads.
            game.Frames(2);
            return game.Top<Screens.StartScreen>();
        }

        /// <summary>A new join room with these players joined (keyboard sets 0 and 1).</summary>
        public static Screens.JoinScreen Join(GameFixture game, int players)
        {
            Screens.JoinScreen join = game.NewJoinRoom();
            // The room gets forty frames before Space joins keyboard set 0. NumPad0 joins set 1
            // only when exactly two players are requested, so any other count joins one player.
            game.Frames(40);
            game.Press(Keys.Space);
            if (players == 2)
            {
                game.Press(Keys.NumPad0);
            }
            game.Frames(3);
            return join;
        }

        /// <summary>Deletes every player's save of gear, coins and depth.</summary>
        public static void DeleteSaves(GameFixture game)
        {
            // The folder is created first because Directory.GetFiles throws
            // DirectoryNotFoundException on a missing folder. The search then deletes every
            // matching save in every subfolder, covering all players.
            Directory.CreateDirectory(game.SaveRoot);
            foreach (string file in Directory.GetFiles(game.SaveRoot, "EquipmentDefinition*.sav", SearchOption.AllDirectories))
            {
                File.Delete(file);
            }
        }

        /// <summary>Clears the level's enemies and moves the players into a 3x3-cell open area.</summary>
        public static Player[] Arena(GameFixture game, Screens.StartScreen level)
        {
            // The list is copied with ToList because RemoveEnemy changes the enemies list being
            // looped over.
            foreach (EnemyBase e in Enemies(level).ToList())
            {
                level.RemoveEnemy(e);
            }
            Map.MapBuilder map = Get<Map.MapBuilder>(level, "mapBuilder");
            // A cell counts as open when it has no physics wall and does have a floor sprite.
            object[,] walls = Get<object[,]>(map, "levelMapPhysics");
            object[,] sprites = Get<object[,]>(map, "m_spr");
            Player[] players = Players(level);
            // Cells 1 to 98 are scanned so that the 3x3 block from x-1 to x+1 stays inside indices
            // 0 to 99. The first fully open block, searching x first and then y, is used.
            for (int x = 1; x < 99; x++)
            {
                for (int y = 1; y < 99; y++)
                {
                    bool open = true;
                    for (int i = -1; i <= 1; i++)
                    {
                        for (int j = -1; j <= 1; j++)
                        {
                            open &= walls[x + i, y + j] == null && sprites[x + i, y + j] != null;
                        }
                    }
                    if (open)
                    {
                        for (int i = 0; i < players.Length; i++)
                        {
                            // Player i stands at the middle of the centre cell, shifted 60 units
                            // left per index: player 0 at the middle, player 1 60 units to its
                            // left.
                            players[i].Position = new Vector2(x * Map.MapBuilder.CELL_SIZE + Map.MapBuilder.CELL_SIZE / 2 - 60 * i, y * Map.MapBuilder.CELL_SIZE + Map.MapBuilder.CELL_SIZE / 2);
                        }
                        game.Frames(2);
                        return players;
                    }
                }
            }
            // If no block is open anywhere, the test fails here rather than leaving players inside
            // walls.
            throw new Xunit.Sdk.XunitException("no open area");
        }

        public static EnemyBase Spawn(Screens.StartScreen level, ENEMY_TYPES type, Vector2 pos)
        {
            EnemyBase e = EnemySpawner.GenerateEnemy(type, pos);
            Enemies(level).Add(e);
            return e;
        }

        /// <summary>Hits the player with an enemy-owned attack of one element and runs a frame.</summary>
        public static void Hit(GameFixture game, Player player, AttackProperties element, float amount)
        {
            // The attack's owner is a Mouse placed 5000 units away on both axes, so the hit comes
            // from an enemy far off. The amount is set as the element's attack value, and one
            // frame lets the hit resolve.
            ObjectProperties attack = new ObjectProperties(null, new Enemies.Mouse(player.Position + new Vector2(5000, 5000)));
            attack.SetProperty(element, amount, 0);
            player.Damage(attack);
            game.Frames(1);
        }

        public static Player[] Players(Screens.StartScreen level)
        {
            return Get<Player[]>(level, "p");
        }

        public static List<EnemyBase> Enemies(Screens.StartScreen level)
        {
            return Get<List<EnemyBase>>(level, "enemies");
        }

        public static List<PointProjectile> Projectiles()
        {
            // m_Projectiles is a private static field, so GetValue takes null as its owner.
            return (List<PointProjectile>)typeof(PointProjectileManager)
                .GetField("m_Projectiles", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        public static float Health(Player player)
        {
            return Get<float>(player, "m_fHealth");
        }

        public static T Get<T>(object owner, string field)
        {
            // The result is cast to T, so asking for the wrong type throws InvalidCastException.
            // Value types come back as unboxed copies, so changing them does not change the owner.
            return (T)Field(owner.GetType(), field).GetValue(owner);
        }

        public static void Set(object owner, string field, object value)
        {
            Field(owner.GetType(), field).SetValue(owner, value);
        }

        private static FieldInfo Field(System.Type type, string field)
        {
            // GetField with NonPublic | Instance does not return private fields declared on a base
            // class. The search therefore climbs BaseType until some class declares the name.
            FieldInfo info = type.GetField(field, BindingFlags.NonPublic | BindingFlags.Instance);
            return info ?? Field(type.BaseType, field);
        }
    }
}
