/*
 * Tests what happens when players leave a level and what carries over. One test makes a real run
 * from the exit through the loot text and the shop into the next level. Others drive the shop's
 * EquipPurchase directly, check gear values and the save record, and read the join room's depth
 * button. Shop tests skip the level: NewPlayer builds a bare Player, Shop opens its equip screen,
 * and Select writes the highlighted column and row before EquipItem, KeepItem or SellItem runs.
 * Tests that write saves or leave trial mode delete the saves and restore Guide.IsTrialMode in
 * finally blocks.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using PlayerData;
using Weapons;
using Xunit;

namespace TopDownRPGLike.Tests
{
    /// <summary>
    /// Leaving a level: the loot screen, the shop (EquipPurchase) and its rules, the save record,
    /// the next level two depths on, the win screen after the last, and the depth button a later
    /// join builds from the save.
    /// </summary>
    [Collection("Game")]
    public class NextLevelTests
    {
        /// <summary>
        /// Unlike Level.Field, these flags also find public fields, but only on the type itself and
        /// not on its base types.
        /// </summary>
        private const BindingFlags ANY = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;
        private readonly GameFixture m_game;

        public NextLevelTests(GameFixture game)
        {
            m_game = game;
        }

        [Fact]
        public void ALevelLeftThroughLootAndShopIsSavedAndTheNextLevelStartsWithItsGear()
        {
            Screens.StartScreen level = Level.Start(m_game, 1);
            Player player = Level.Players(level)[0];
            // The 500 coins plus a found bow, sword and boots give the loot screen known lines to
            // check.
            player.AwardCoins(500);
            PlayerWeapon bow = Weapon(WeaponTypes.WEAP_BOW, 30);
            PlayerWeapon sword = Weapon(WeaponTypes.WEAP_SWORD, 7);
            PlayerArmor armor = Armor(ArmorTypes.ARMOR_BOOTS, 3);
            player.AwardWeapon(bow);
            player.AwardWeapon(sword);
            player.AwardArmor(armor);

            // Standing on the map's end point passes the level, and sixty frames let the loot text
            // build.
            player.Position = Level.Get<Vector2>(Level.Get<object>(level, "mapBuilder"), "m_vEndPoint");
            m_game.Frames(60);
            Assert.True(player.HasPassed);
            Assert.Equal(new[] { "Gold coins: 500", "Net Worth: 500", "1 armor found", "2 weapons found" },
                Level.Get<List<string>>(player, "m_lootText"));

            // A opens the shop; then: equip the found boots, keep the bow (the found sword stays
            // for sale), buy a health potion, and Start readies.
            m_game.Press(Keys.Space);
            Keys[] keys = { Keys.D, Keys.Space, Keys.D, Keys.D, Keys.D, Keys.B, Keys.D, Keys.D, Keys.D, Keys.Space, Keys.Enter };
            foreach (Keys key in keys)
            {
                m_game.Press(key);
            }
            Assert.True(player.HasCompletedShop);
            // Waits up to 120 frames for the next level, which puts a new Player object in the
            // same slot.
            for (int i = 0; i < 120 && Level.Players(level)[0] == player; i++)
            {
                m_game.Frames(1);
            }

            Assert.Same(level, m_game.Top<Screens.StartScreen>());
            Assert.Equal(2, Game1.GetCurrentLevel());
            Player next = Level.Players(level)[0];
            Assert.NotSame(player, next);
            // Coins are 500, minus 100 for the bought potion, plus the sold sword's value.
            // GlobalCoins counts only earnings, so the potion's price is not taken off.
            Assert.Equal(400 + sword.CoinValue(), next.Coins);
            Assert.Equal(500 + sword.CoinValue(), next.GlobalCoins);
            Assert.Same(armor, Assert.Single(next.HeldArmor));
            // The kept bow becomes an old weapon and the boots stay worn, and both are the same
            // objects as before.
            Assert.Same(bow, Assert.Single(next.OldWeapons));
            // The ten starting potions plus the one bought make 11.
            Assert.Equal(11, next.HeldItems.Single(item => item is Items.HealthPotion).Count);

            // The save holds the new coin total, level 2, and only the kept bow and the worn boots
            // with their defence values.
            PlayerSaveData save = Load(0);
            Assert.Equal(500 + sword.CoinValue(), save.GetCoins());
            Assert.Equal(2, save.GetLevel());
            Assert.Equal(new[] { (int)WeaponTypes.WEAP_BOW }, save.m_lWeaponTypes);
            Assert.Equal(new[] { (int)ArmorTypes.ARMOR_BOOTS }, save.m_lArmorTypes);
            Assert.Equal(armor.Properties.GetDefenseProperties(), save.m_lArmorProperties[0]);
        }

        /// <summary>
        /// From the depth before the last (a save at internal depth 98, out of trial), the exit
        /// and the shop lead to the win screen, which lets A back to the join room only after its
        /// five-second wait.
        /// </summary>
        [Fact]
        public void LeavingTheLastDepthOpensTheWinScreenWhichReturnsToTheJoinRoomAfterItsWait()
        {
            Level.DeleteSaves(m_game);
            PlayerSaveData saved = new PlayerSaveData();
            // A record at level 98 is written for controller 0 so that the join starts the level
            // there.
            saved.SetLevel(98);
            bool retrieving;
            saved.SaveData(Game1.GetStorageDevice(out retrieving), 0);
            Guide.IsTrialMode = false;
            try
            {
                Level.Join(m_game, 1).StartGame();
                m_game.Frames(2);
                Screens.StartScreen level = m_game.Top<Screens.StartScreen>();
                Assert.Equal(98, Game1.GetCurrentLevel());
                Player player = Level.Players(level)[0];
                player.Position = Level.Get<Vector2>(Level.Get<object>(level, "mapBuilder"), "m_vEndPoint");
                m_game.Frames(60);
                m_game.Press(Keys.Space);
                m_game.Press(Keys.Enter);
                for (int i = 0; i < 120 && !(Game1.PeekScreen() is Screens.WinScreen); i++)
                {
                    m_game.Frames(1);
                }
                Screens.WinScreen win = m_game.Top<Screens.WinScreen>();
                // Opening the win screen moves the saved level two depths on, from 98 to 100.
                Assert.Equal(100, Load(0).GetLevel());

                // The first Space is ignored while spawnTimer is under its wait. Setting the timer
                // to 5001 lets the next Space return to the join room.
                m_game.Press(Keys.Space);
                Assert.Same(win, Game1.PeekScreen());
                Level.Set(win, "spawnTimer", 5001);
                m_game.Press(Keys.Space);
                m_game.Top<Screens.JoinScreen>();
            }
            finally
            {
                Guide.IsTrialMode = true;
                Level.DeleteSaves(m_game);
            }
        }

        [Theory]
        [InlineData(0, 100, 10, 0, 11)]
        [InlineData(0, 99, 10, 99, 10)]
        [InlineData(0, 500, 20, 500, 20)]
        [InlineData(1, 50, 10, 0, 1)]
        [InlineData(4, 120, 10, 20, 1)]
        public void BuyingTakesThePriceOnlyWhenAffordableAndStacksUpToTwenty(int row, int coins, int potions, int coinsLeft, int countOfType)
        {
            // The cases fix the prices. Row 0 costs 100: 100 coins buy one potion and 99 buy
            // nothing. Row 1 costs 50. Row 4 costs 100, so 120 leaves 20. With 20 potions already
            // held the purchase is refused and no coins are taken.
            Player player = NewPlayer();
            EquipPurchase shop = Shop(player);
            player.Coins = coins;
            player.HeldItems[0].Count = potions;
            Select(shop, 7, row);
            shop.EquipItem();
            // The bought kind is read from the shop's own list, so the count sums every stack of
            // that type.
            System.Type bought = Level.Get<List<Items.ItemBase>>(shop, "m_lPurchasableItems")[row].GetType();
            Assert.Equal(coinsLeft, player.Coins);
            Assert.Equal(countOfType, player.HeldItems.Where(item => item.GetType() == bought).Sum(item => item.Count));
        }

        [Fact]
        public void TheShopCapsKeptAndEquippedWeaponsAtTwentyAndKeepsOneSwordEquipped()
        {
            Player player = NewPlayer();
            // Nineteen kept bows plus the starter sword make 20 weapons, the cap.
            for (int i = 0; i < 19; i++)
            {
                player.OldWeapons.Add(Weapon(WeaponTypes.WEAP_BOW, i));
            }
            PlayerWeapon found = Weapon(WeaponTypes.WEAP_SWORD, 9);
            player.AwardWeapon(found);
            EquipPurchase shop = Shop(player);

            // At the cap, both keeping and equipping the found sword fail: it stays found and the
            // fail sprite shows at full alpha.
            Select(shop, 4, 0);
            shop.KeepItem();
            shop.EquipItem();
            Assert.Same(found, Assert.Single(player.FoundWeapons));
            Assert.Equal(1f, Level.Get<Renderer.RenderSprite>(shop, "m_failSpr").Alpha);

            // Selling or keeping the held starter weapon leaves it held.
            Select(shop, 5, 0);
            shop.SellItem();
            shop.KeepItem();
            Assert.True(Assert.Single(player.HeldWeapons).StarterWeapon);

            // Selling a kept bow makes room; equipping the found sword drops the starter one.
            Select(shop, 3, 0);
            shop.SellItem();
            Select(shop, 4, 0);
            shop.EquipItem();
            Assert.Same(found, Assert.Single(player.HeldWeapons));
            Assert.Equal(18, player.OldWeapons.Count);
        }

        [Theory]
        [InlineData(ArmorTypes.ARMOR_CHEST, 2, 1)]
        [InlineData(ArmorTypes.ARMOR_RING, 2, 2)]
        [InlineData(ArmorTypes.ARMOR_RING, 3, 2)]
        public void EquippingArmorSwapsOutTheSameTypeButRingsTakeTwo(ArmorTypes type, int equipped, int worn)
        {
            Player player = NewPlayer();
            for (int i = 0; i < equipped; i++)
            {
                player.OldArmor.Add(Armor(type, i + 1));
            }
            EquipPurchase shop = Shop(player);
            // Each equip takes the first old piece. Two chests end with one worn and one back in
            // OldArmor. Two rings are both worn. A third ring swaps with a worn one, leaving two
            // worn and one old.
            for (int i = 0; i < equipped; i++)
            {
                Select(shop, 0, 0);
                shop.EquipItem();
            }
            Assert.Equal(worn, player.HeldArmor.Count);
            Assert.Equal(equipped - worn, player.OldArmor.Count);
        }

        /// <summary>
        /// With a ring slot free, the shop shows a ring's own defence as its gain, whatever else
        /// is worn; a third ring is compared with the ring it would replace.
        /// </summary>
        [Theory]
        [InlineData(1, "  /  +3 def")]
        [InlineData(2, "  /   +1 def")]
        public void TheShopShowsWhatARingWouldAddToTheDefence(int rings, string gain)
        {
            Player player = NewPlayer();
            player.OldArmor.Add(Armor(ArmorTypes.ARMOR_CHEST, 0, 4));
            for (int i = 0; i < rings; i++)
            {
                player.OldArmor.Add(Armor(ArmorTypes.ARMOR_RING, 0, 2));
            }
            EquipPurchase shop = Shop(player);
            // The chest and then each ring are equipped in turn, rings + 1 equips in all.
            for (int i = 0; i <= rings; i++)
            {
                Select(shop, 0, 0);
                shop.EquipItem();
            }

            // The new ring has fire 3. With one ring worn, the free slot shows its full +3. With
            // two worn it would replace a fire-2 ring, so the gain is +1.
            Assert.Equal(gain, shop.PropertyText(Armor(ArmorTypes.ARMOR_RING, 0, 3), AttackProperties.FIRE));
        }

        [Theory]
        [InlineData(WeaponTypes.WEAP_SWORD, 30f, 5.5f, 55)]
        [InlineData(WeaponTypes.WEAP_BOW, 30f, 5.5f, 45)]
        [InlineData(WeaponTypes.WEAP_BOW, 0f, 0f, 10)]
        public void FoundGearIsWorthABasePlusItsTruncatedPowers(WeaponTypes type, float physical, float fire, int value)
        {
            ObjectProperties props = new ObjectProperties(null, null);
            // Both values are set equal, so the gear reads the same power whichever value it uses.
            props.SetProperty(AttackProperties.PHYSICAL, physical, physical);
            props.SetProperty(AttackProperties.FIRE, fire, fire);
            // A weapon is worth its base plus its truncated powers: a bow is 10 + 30 + 5 = 45, a
            // sword 20 + 30 + 5 = 55, and a bow with no powers is its base of 10.
            Assert.Equal(value, new PlayerWeapon(type, 0, props, false, false).CoinValue());
            // Hands armor with the same powers is worth 10 + 35 = 45 in both power cases and 10
            // with none, which is ten less only where the weapon was a sword.
            Assert.Equal(value - (type == WeaponTypes.WEAP_SWORD ? 10 : 0), new PlayerArmor(ArmorTypes.ARMOR_HANDS, 0, props, false).CoinValue());
        }

        [Fact]
        public void TheSaveRecordRoundTripsGearCoinsAndLevelPerPlayer()
        {
            Level.DeleteSaves(m_game);
            PlayerSaveData save = new PlayerSaveData();
            PlayerWeapon bow = Weapon(WeaponTypes.WEAP_BOW, 4);
            // A vampire attack value checks that more than the physical value survives the round
            // trip.
            bow.Properties.SetProperty(AttackProperties.VAMPIRE, 2.5f, 0);
            save.AddWeapon(bow);
            save.AddArmor(Armor(ArmorTypes.ARMOR_RING, 6));
            save.SetCoins(1234);
            save.SetLevel(14);
            bool retrieving;
            save.SaveData(Game1.GetStorageDevice(out retrieving), 1);

            // The record is read back into a fresh instance, and loaded weapons come back marked
            // FromStorage.
            PlayerSaveData loaded = Load(1);
            Assert.Equal(1234, loaded.GetCoins());
            Assert.Equal(14, loaded.GetLevel());
            PlayerWeapon weapon = Assert.Single(loaded.GetWeapons(null));
            Assert.Equal(WeaponTypes.WEAP_BOW, weapon.Type);
            Assert.Equal(bow.SubType, weapon.SubType);
            Assert.Equal(bow.Properties.GetAttackProperties(), weapon.Properties.GetAttackProperties());
            Assert.True(weapon.FromStorage);
            PlayerArmor armor = Assert.Single(loaded.GetArmors(null));
            Assert.Equal(ArmorTypes.ARMOR_RING, armor.Type);
            Assert.Equal(new float[] { 6, 0, 0, 0, 0 }, armor.Properties.GetDefenseProperties());

            // Player one has no file: the record keeps its defaults.
            PlayerSaveData none = Load(0);
            // -2 is the level a record keeps when no file is read for its controller.
            Assert.Equal(-2, none.GetLevel());
            Assert.Empty(none.m_lWeaponTypes);
        }

        [Theory]
        [InlineData(2, -1, 2)]
        [InlineData(100, -1, 99)]
        [InlineData(-2, -1, 0)]
        [InlineData(8, 4, 8)]
        public void AJoinSetsTheDepthButtonToTheDeepestSavedLevelAndItWraps(int level1, int level2, int maxDepth)
        {
            // Each case saves two players' levels. The join takes the deeper one, clamping 100 to
            // 99 and raising -2 to 0. The button starts at half of it with integer division: 2
            // shows 1, 99 shows 49, 0 shows 0 and 8 shows 4.
            Level.DeleteSaves(m_game);
            int[] levels = { level1, level2 };
            for (int i = 0; i < 2; i++)
            {
                PlayerSaveData save = new PlayerSaveData();
                save.SetLevel(levels[i]);
                save.SetCoins(100 + i);
                bool retrieving;
                save.SaveData(Game1.GetStorageDevice(out retrieving), i);
            }
            Guide.IsTrialMode = false;
            try
            {
                Screens.JoinScreen join = Level.Join(m_game, 2);
                Assert.Equal(new[] { "Net Worth: 100", "Net Worth: 101" }, Level.Get<string[]>(join, "netWorths").Take(2));
                Assert.Equal(maxDepth, Level.Get<int>(join, "max_depth"));
                Assert.Equal("Depth: " + maxDepth / 2, DepthText(join));
                // DepthUp from the starting depth wraps to 0, and DepthDown from 0 wraps back to
                // the starting depth.
                join.DepthUp(0);
                Assert.Equal("Depth: 0", DepthText(join));
                join.DepthDown(0);
                Assert.Equal("Depth: " + maxDepth / 2, DepthText(join));
            }
            finally
            {
                Guide.IsTrialMode = true;
                Level.DeleteSaves(m_game);
            }
        }

        private Player NewPlayer()
        {
            m_game.NewJoinRoom();
            return new Player(0, new Vector2(), null, false, 0, 1, 0);
        }

        private static EquipPurchase Shop(Player player)
        {
            // Opens the player's equip screen and returns the EquipPurchase stored in the player's
            // private field.
            player.SpawnEquipScreen(true, 1, 0);
            return Level.Get<EquipPurchase>(player, "m_EquipScreen");
        }

        private static void Select(EquipPurchase shop, int column, int row)
        {
            // Sets the highlighted column, then the selected row held for that column.
            typeof(EquipPurchase).GetField("m_iHighlightedIndex", ANY).SetValue(shop, column);
            Level.Get<int[]>(shop, "m_SelectedIndex")[column] = row;
        }

        private static PlayerWeapon Weapon(WeaponTypes type, int physical)
        {
            ObjectProperties props = new ObjectProperties(null, null);
            // The physical power goes into the attack value, the second argument.
            props.SetProperty(AttackProperties.PHYSICAL, physical, 0);
            return new PlayerWeapon(type, 2, props, false, false);
        }

        private static PlayerArmor Armor(ArmorTypes type, int physical, int fire = 0)
        {
            ObjectProperties props = new ObjectProperties(null, null);
            // Armor powers go into the defence value, the third argument, which
            // GetDefenseProperties reads back.
            props.SetProperty(AttackProperties.PHYSICAL, 0, physical);
            props.SetProperty(AttackProperties.FIRE, 0, fire);
            return new PlayerArmor(type, 1, props, false);
        }

        private static PlayerSaveData Load(int controller)
        {
            bool retrieving;
            StorageDevice device = Game1.GetStorageDevice(out retrieving);
            // Opens the container, loads one controller's record, then disposes the container. A
            // controller with no file leaves the record's defaults.
            StorageContainer container = device.OpenContainer("MegaMonsterManiaStorage");
            PlayerSaveData save = new PlayerSaveData();
            save.LoadData(device, container, controller);
            container.Dispose();
            return save;
        }

        private static string DepthText(Screens.JoinScreen join)
        {
            return Level.Get<string>(Level.Get<object>(join, "depthButton"), "m_text");
        }
    }
}
