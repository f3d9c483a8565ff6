/*
 * Runs one player's equipment screen. Armor and weapons each get a page with kept, to-sell and
 * equipped columns, and items get a page with held and for-sale columns; the player moves entries
 * between these columns with the controller. The caller's lists are stored by reference, so every
 * move made here changes the caller's lists directly. HandleInput reads the pad, moves the cursor
 * or calls KeepItem, EquipItem or SellItem, and then rebuilds the description text that Draw
 * shows. Update only advances the arrow pulse, and SaveData writes the kept and equipped gear and
 * the coin total once.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Renderer;
using System;
using System.Collections.Generic;
using System.Linq;
using TopDownRPGLike;

namespace PlayerData
{
    /// <summary>
    /// Column numbers 0 to 7 index every per-column array and switch here: 0 kept armor, 1 armor to
    /// sell, 2 equipped armor, 3 kept weapons, 4 weapons to sell, 5 equipped weapons, 6 held items,
    /// 7 items for sale. Dividing a column number by 3 gives its page, and the remainder gives its
    /// screen column (left, middle or right).
    /// </summary>
    class EquipPurchase
    {
        /// <summary>
        /// Cap on kept plus equipped armor. It is checked only when an armor enters those two lists
        /// from the sell column, because moves between kept and equipped leave the sum unchanged.
        /// </summary>
        private const int MAX_ARMORS = 20;
        /// <summary>
        /// Same cap for weapons, counted over kept plus equipped weapons.
        /// </summary>
        private const int MAX_WEAPONS = 20;

        /// <summary>
        /// Weapons marked for sale (column 4), filled from the newWeapons argument.
        /// </summary>
        private List<Weapons.PlayerWeapon> m_lSellWeapons;
        /// <summary>
        /// Kept but unequipped weapons (column 3); SaveData writes all of them.
        /// </summary>
        private List<Weapons.PlayerWeapon> m_lKeepWeapons;
        /// <summary>
        /// Equipped weapons (column 5). KeepItem and SellItem use SwordCountEquipped so that at
        /// least one sword stays in this list.
        /// </summary>
        private List<Weapons.PlayerWeapon> m_lEquippedWeapons;

        /// <summary>
        /// Armor marked for sale (column 1), filled from the newArmors argument.
        /// </summary>
        private List<Weapons.PlayerArmor> m_lSellArmors;
        /// <summary>
        /// Kept but unequipped armor (column 0); it also receives any piece that EquipArmor
        /// displaces.
        /// </summary>
        private List<Weapons.PlayerArmor> m_lKeepArmors;
        /// <summary>
        /// Equipped armor (column 2). It holds one piece per type, except rings, where up to two
        /// may be worn.
        /// </summary>
        private List<Weapons.PlayerArmor> m_lEquippedArmors;

        /// <summary>
        /// Items the player holds (column 6). A purchase raises the Count of the entry with the
        /// same runtime type, or appends a new entry.
        /// </summary>
        private List<Items.ItemBase> m_lHeldItems;
        /// <summary>
        /// Shop stock (column 7). Its entries act as templates, and buying never lowers their Count
        /// of 999.
        /// </summary>
        private List<Items.ItemBase> m_lPurchasableItems;

        /// <summary>
        /// Current column, from 0 to 7; the class comment lists what each number means.
        /// </summary>
        private int m_iHighlightedIndex;

        private RenderSprite m_highlight;
        /// <summary>
        /// Cursor sprite. Draw places it on the selected row and tints it gray over storage gear
        /// that cannot be equipped.
        /// </summary>
        private RenderSprite m_select;

        /// <summary>
        /// Selected row for each column, kept separately so that every column remembers its place
        /// while the cursor is elsewhere.
        /// </summary>
        private int[] m_SelectedIndex;
        /// <summary>
        /// Vertical scroll for each column in pixels, either zero or negative. Rows are 60 px
        /// apart, so an offset of -120 shifts a column up by two rows.
        /// </summary>
        private int[] m_offsets;

        /// <summary>
        /// Pad index passed to every ControlManager query and to the save call.
        /// </summary>
        private int m_iController;

        private string m_equippedString;

        private bool m_bCompleted;
        /// <summary>
        /// Set from outside through ForceCompleted. It only hides the Cancel button on the ready
        /// screen.
        /// </summary>
        private bool m_bForced;

        private RenderSprite m_back;

        /// <summary>
        /// Stays true until SaveData makes its attempt, and becomes true again only when the
        /// storage lookup asks for a retry. HasSaved returns its inverse.
        /// </summary>
        private bool m_bSave;

        private RenderSprite m_propertyCard;

        private RenderSprite m_KeepButton;
        private RenderSprite m_BuyButton;
        private RenderSprite m_SellButton;
        private RenderSprite m_EquippedButton;
        private RenderSprite m_HeldButton;

        private RenderSprite m_ReadyButton;
        private RenderSprite m_CancelButton;

        /// <summary>
        /// Description lines for the selected entry, rebuilt by GenerateSelectedText.
        /// m_activeTextColors holds the color of each line at the same index, and Draw reads both
        /// lists by that index.
        /// </summary>
        private List<string> m_activeText;
        private List<Color> m_activeTextColors;

        private Player m_player;

        /// <summary>
        /// Comes from canUseStash. When it is false, kept or to-sell gear with FromStorage set
        /// cannot be equipped, and the cursor turns gray over it.
        /// </summary>
        private bool m_bUseOld;

        //failure dialog stuff
        private RenderSprite m_failSpr;
        /// <summary>
        /// Text of the current failure dialog. The dialog counts as open while m_failSpr.Alpha is
        /// above zero, and while it is open it blocks all other input.
        /// </summary>
        private List<string> m_failMsg;

        private SoundEffect m_unequipSound;
        private SoundEffect m_equipSound;
        private SoundEffect m_sellSound;
        private SoundEffect m_failSound;

        /// <summary>
        /// Price and coin total for the selected item. GenerateTextItem sets it, and only the items
        /// page draws it.
        /// </summary>
        private string m_coinText;

        private RenderSprite m_forwardArrow;
        private RenderSprite m_backArrow;

        private string m_armorText;
        private string m_weaponText;
        private string m_itemText;

        /// <summary>
        /// True with three or more players. It moves the description onto a separate wood panel at
        /// a larger scale and lowers the scroll bound from 4 rows to 3.
        /// </summary>
        private bool m_textDouble;
        private RenderSprite m_woodBlock;

        /// <summary>
        /// Player count and this player's slot; together they decide where Draw offsets the panel
        /// on screen.
        /// </summary>
        private int m_iNumPlayers;
        private int m_iPlayerNum;

        private RenderSprite m_readyText;


        /// <summary>
        /// Kept and to-sell armor are sorted with armorComparer, while equipped armor uses
        /// armorTypeComparer. All three weapon lists use weaponComparer.
        /// </summary>
        private ArmorComparer armorComparer;
        private ArmorTypeComparer armorTypeComparer;
        private WeaponComparer weaponComparer;

        private RenderSprite m_lButton;
        private RenderSprite m_rButton;

        /// <summary>
        /// Accumulated time that drives the sine pulse of the page arrows and the trigger icons.
        /// </summary>
        private float m_fSideScaler;

        /// <summary>
        /// Stores the lists it is given as they are, without copying, so every change made here
        /// shows in the caller's lists. The stock list is the only list built here. The screen
        /// starts on column 0, row 0, not completed, with a save pending.
        /// </summary>
        public EquipPurchase(Player p,
                             List<Weapons.PlayerArmor> newArmors,
                             List<Weapons.PlayerWeapon> newWeapons,
                             List<Items.ItemBase> heldItems,
                             List<Weapons.PlayerArmor> oldArmor,
                             List<Weapons.PlayerWeapon> oldWeapons,
                             List<Weapons.PlayerArmor> heldArmor,
                             List<Weapons.PlayerWeapon> heldWeapons,
                             int controllerIndex,
                             bool canUseStash,
                             int numPlayers, int playerNum)
        {
            m_bForced = false;

            armorComparer = new ArmorComparer();
            armorTypeComparer = new ArmorTypeComparer();
            weaponComparer = new WeaponComparer();

            m_iNumPlayers = numPlayers;
            m_iPlayerNum = playerNum;
            // Three or four players share the screen, so the description moves to the wood panel
            // and uses larger text.
            m_textDouble = numPlayers >= 3;

            m_woodBlock = SpriteManager.GetSprite("images/shop/woodblock2", SceneRenderer.GetScreenDim() / 2, 2000.5f);
            m_woodBlock.WidthScale *= 1.2f;

            m_coinText = "";

            m_bUseOld = canUseStash;
            m_player = p;

            m_lSellArmors = newArmors;
            m_lSellWeapons = newWeapons;
            m_lHeldItems = heldItems;

            m_lKeepArmors = oldArmor;
            m_lKeepWeapons = oldWeapons;

            m_lEquippedArmors = heldArmor;
            m_lEquippedWeapons = heldWeapons;

            m_iController = controllerIndex;

            m_bSave = true;

            //initialize the indexes
            m_SelectedIndex = new int[8];
            m_offsets = new int[8];

            for (int i = 0; i < m_SelectedIndex.Length; i++)
            {
                m_SelectedIndex[i] = 0;
                m_offsets[i] = 0;
            }

            // Stock is built in a fixed order, and that order sets each item's row in column 7.
            // Each item gets a Count of 999, which purchases never change.
            m_lPurchasableItems = new List<Items.ItemBase>();

            m_lPurchasableItems.Add(new Items.HealthPotion());
            m_lPurchasableItems.Last().Count = 999;
            m_lPurchasableItems.Add(new Items.Repulse());
            m_lPurchasableItems.Last().Count = 999;
            m_lPurchasableItems.Add(new Items.ElementalPotion());
            m_lPurchasableItems.Last().Count = 999;
            m_lPurchasableItems.Add(new Items.HastePotion());
            m_lPurchasableItems.Last().Count = 999;

            m_lPurchasableItems.Add(new Items.BombyPotion());
            m_lPurchasableItems.Last().Count = 999;

            m_highlight = SpriteManager.GetSprite("images/whitesquare", new Vector2(), -100f);
            m_select = SpriteManager.GetSprite("images/shop/select", new Vector2(), -99.9f);

            m_iHighlightedIndex = 0;

            m_back = SpriteManager.GetSprite("images/shop/shopback", SceneRenderer.GetScreenDim() / 2, -105f);

            // Each button is a 168x69 cell from one sheet. The top row holds Keep, Sell and
            // Equipped, the second row holds Buy, Held and Ready, and Cancel sits below Ready.
            m_KeepButton = SpriteManager.GetSprite("images/shop/shopbuttons",
                                                    new Rectangle(0, 2, 168, 69),
                                                    SceneRenderer.GetScreenDim() / 2,
                                                    1006f);
            m_SellButton = SpriteManager.GetSprite("images/shop/shopbuttons",
                                                    new Rectangle(168, 2, 168, 69),
                                                    SceneRenderer.GetScreenDim() / 2,
                                                    1006f);
            m_EquippedButton = SpriteManager.GetSprite("images/shop/shopbuttons",
                                                    new Rectangle(336, 2, 168, 69),
                                                    SceneRenderer.GetScreenDim() / 2,
                                                    1006f);
            m_BuyButton = SpriteManager.GetSprite("images/shop/shopbuttons",
                                                    new Rectangle(0, 76, 168, 69),
                                                    SceneRenderer.GetScreenDim() / 2,
                                                    1006f);
            m_HeldButton = SpriteManager.GetSprite("images/shop/shopbuttons",
                                                    new Rectangle(168, 76, 168, 69),
                                                    SceneRenderer.GetScreenDim() / 2,
                                                    1006f);
            m_ReadyButton = SpriteManager.GetSprite("images/shop/shopbuttons",
                                                    new Rectangle(336, 76, 168, 69),
                                                    SceneRenderer.GetScreenDim() / 2,
                                                    2001.1f);
            m_CancelButton = SpriteManager.GetSprite("images/shop/shopbuttons",
                                                    new Rectangle(336, 150, 168, 69),
                                                    SceneRenderer.GetScreenDim() / 2,
                                                    2001.1f);

            // All seven buttons are drawn at 80% of their cell size.
            m_KeepButton.SurfaceScale *= 0.8f;
            m_SellButton.SurfaceScale *= 0.8f;
            m_EquippedButton.SurfaceScale *= 0.8f;
            m_BuyButton.SurfaceScale *= 0.8f;
            m_HeldButton.SurfaceScale *= 0.8f;
            m_ReadyButton.SurfaceScale *= 0.8f;
            m_CancelButton.SurfaceScale *= 0.8f;

            m_equippedString = "Equipped";

            m_bCompleted = false;

            m_activeText = new List<string>(10);
            m_activeTextColors = new List<Color>(10);

            // This call must come after m_activeText and m_activeTextColors are created, because
            // it clears and fills both. With the cursor on column 0, row 0, it describes the first
            // kept armor, or leaves both lists empty if there is none.
            GenerateSelectedText(m_activeText);

            m_propertyCard = SpriteManager.GetSprite("images/whitesquare",
                                                        SceneRenderer.GetScreenDim() / 2 + new Vector2(0, 200),
                                                        2000f);

            // The card is a white square scaled to 340x150. When the wood panel is not in use,
            // Draw starts the description text at the card's top-left corner.
            m_propertyCard.SurfaceScale = new Vector2(340, 150);

            //failure message thing
            m_failSpr = SpriteManager.GetSprite("images/shop/woodblock", SceneRenderer.GetScreenDim() / 2, 2100f);
            // Alpha also serves as the failure dialog's open flag: the Show* methods set it to 1,
            // and HandleInput sets it back to 0.
            m_failSpr.Alpha = 0;
            m_failMsg = new List<string>();

            m_unequipSound = SoundManager.GetSoundEffect("sounds/menus/click2");
            m_equipSound = SoundManager.GetSoundEffect("sounds/menus/click3");

            m_sellSound = SoundManager.GetSoundEffect("sounds/coin");

            m_failSound = SoundManager.GetSoundEffect("sounds/menus/fail");

            m_forwardArrow = SpriteManager.GetSprite("images/shop/shopArrowButton", new Vector2(), 1001f);
            m_backArrow = SpriteManager.GetSprite("images/shop/shopArrowButtonLeft", new Vector2(), 1001f);

            m_armorText = "Armor";
            m_weaponText = "Weapons";
            m_itemText = "Items";

            m_readyText = SpriteManager.GetSprite("images/shop/readyGraphic", new Vector2(), m_ReadyButton.Depth);

            // With two players each half of the screen is narrower, so the ready graphic is drawn
            // at half width.
            if (m_iNumPlayers == 2)
            {
                m_readyText.WidthScale *= 0.5f;
            }

            m_fSideScaler = 0f;

            m_lButton = SpriteManager.GetSprite("images/Buttons-Small/small_trigger_left", new Vector2(), 1000.99f);
            m_rButton= SpriteManager.GetSprite("images/Buttons-Small/small_trigger_right", new Vector2(), 1000.99f);

        }

        /// <summary>
        /// Rebuilds the description of the selected row in the highlighted column, clearing text
        /// and m_activeTextColors first. An empty column leaves both lists empty. The method relies
        /// on the selected row being in range, which the wrapping in HandleInput and the clamping
        /// in ReconfigureSelected maintain for non-empty columns.
        /// </summary>
        public void GenerateSelectedText(List<string> text)
        {
            text.Clear();
            m_activeTextColors.Clear();

            if (m_iHighlightedIndex == 0)
            {
                if (m_lKeepArmors.Count > 0)
                {
                    GenerateTextArmor(text, m_lKeepArmors[m_SelectedIndex[m_iHighlightedIndex]]);
                }
            }
            else if (m_iHighlightedIndex == 1)
            {
                if (m_lSellArmors.Count > 0)
                {
                    GenerateTextArmor(text, m_lSellArmors[m_SelectedIndex[m_iHighlightedIndex]]);
                }
            }
            else if (m_iHighlightedIndex == 2)
            {
                if (m_lEquippedArmors.Count > 0)
                {
                    GenerateTextArmor(text, m_lEquippedArmors[m_SelectedIndex[m_iHighlightedIndex]]);
                }
            }
            else if (m_iHighlightedIndex == 3)
            {
                if (m_lKeepWeapons.Count > 0)
                {
                    GenerateTextWeapon(text, m_lKeepWeapons[m_SelectedIndex[m_iHighlightedIndex]]);
                }
            }
            else if (m_iHighlightedIndex == 4)
            {
                if (m_lSellWeapons.Count > 0)
                {
                    GenerateTextWeapon(text, m_lSellWeapons[m_SelectedIndex[m_iHighlightedIndex]]);
                }
            }
            else if (m_iHighlightedIndex == 5)
            {
                if (m_lEquippedWeapons.Count > 0)
                {
                    GenerateTextWeapon(text, m_lEquippedWeapons[m_SelectedIndex[m_iHighlightedIndex]]);
                }
            }
            else if (m_iHighlightedIndex == 6)
            {
                if (m_lHeldItems.Count > 0)
                {
                    GenerateTextItem(text, m_lHeldItems[m_SelectedIndex[m_iHighlightedIndex]]);
                }
            }
            else if (m_iHighlightedIndex == 7)
            {
                if (m_lPurchasableItems.Count > 0)
                {
                    GenerateTextItem(text, m_lPurchasableItems[m_SelectedIndex[m_iHighlightedIndex]]);
                }
            }
        }

        /// <summary>
        /// Builds the suffix that compares a candidate armor with the equipped set for one attack
        /// property. sum is the current equipped total, and equip is the total if the candidate
        /// replaced the first equipped piece of its type. Example: an equipped helm with fire 5 and
        /// a chest with fire 3, against a candidate helm with fire 8, gives sum 8 and equip 8+3 =
        /// 11, so the result is "  /   +3 def".
        /// </summary>
        public string PropertyText(Weapons.PlayerArmor armor, AttackProperties p)
        {
            // An armor that is already equipped has nothing to be compared with.
            if (m_lEquippedArmors.Contains(armor))
            {
                return "";
            }

            int sum = 0;
            int equip = 0;

            equip += (int)armor.Properties.GetDefenseProperty(p);

            // Marks that the first equipped piece of the candidate's type has been skipped, so
            // that only that one piece counts as replaced.
            bool added = false;

            // Counts equipped rings. The count only rises when the candidate is itself a ring, and
            // a count of 2 means both ring slots are taken.
            int countTypeEquipped = 0;

            foreach (Weapons.PlayerArmor a in m_lEquippedArmors)
            {
                sum += (int)a.Properties.GetDefenseProperty(p);

                if (a.Type == armor.Type)
                {
                    if (a.Type == Weapons.ArmorTypes.ARMOR_RING)
                    {
                        countTypeEquipped++;
                    }
                }

                if (!added && a.Type == armor.Type)
                {
                    added = true;
                }
                else
                {
                    equip += (int)a.Properties.GetDefenseProperty(p);
                }
            }

            

            // Here nothing would change and the candidate has none of this defence, so there is no
            // suffix. This also covers a zero-value candidate with no equipped piece of its type,
            // because then equip equals sum plus zero.
            if (sum == equip && armor.Properties.GetDefenseProperty(p) == 0)
            {
                return "";
            }

            // A ring with a free slot adds to everything equipped instead of replacing anything,
            // so its gain is its own defence.
            if (armor.Type == Weapons.ArmorTypes.ARMOR_RING && countTypeEquipped != 2)
            {
                if (armor.Properties.GetDefenseProperty(p) == 0)
                {
                    return "";
                }

                return "  /  +" + (int)armor.Properties.GetDefenseProperty(p) + " def";
            }

            // For a loss, equip - sum is negative and already carries its minus sign, so no plus
            // sign is added. Equal totals fall through to the else branch and show +0.
            if (sum > equip)
            {
                return "  /   " + (equip - sum) + " def";
            }
            else
            {
                return "  /   +" + (equip - sum) + " def";
            }
        }

        /// <summary>
        /// Adds the name, then physical defence (skipped for rings), then each elemental defence
        /// that is above zero or would change the equipped total, then the sell price, with one
        /// color per line. Because of the suffix, an element the armor lacks still shows, for
        /// example "Fire: 0  /   -5 def" when the candidate would replace a helm with fire 5.
        /// </summary>
        public void GenerateTextArmor(List<string> text, Weapons.PlayerArmor armor)
        {
            text.Add(armor.GetName());
            m_activeTextColors.Add(Color.White);

            float fire = armor.Properties.GetDefenseProperty(AttackProperties.FIRE);
            float ice = armor.Properties.GetDefenseProperty(AttackProperties.ICE);
            float poison = armor.Properties.GetDefenseProperty(AttackProperties.POISON);
            float vamp = armor.Properties.GetDefenseProperty(AttackProperties.VAMPIRE);

            if (armor.Type != Weapons.ArmorTypes.ARMOR_RING)
            {
                text.Add("Physical: " + (int)armor.Properties.GetDefenseProperty(AttackProperties.PHYSICAL) +
                    PropertyText(armor, AttackProperties.PHYSICAL));
                m_activeTextColors.Add(Color.White);
            }

            string fireText = PropertyText(armor, AttackProperties.FIRE);

            if (fire > 0 || !fireText.Equals(""))
            {

                text.Add("Fire: " + (int)fire + fireText);
                m_activeTextColors.Add(Color.Red);
            }

            string iceText = PropertyText(armor, AttackProperties.ICE);

            if (ice > 0 || !iceText.Equals(""))
            {
                text.Add("Ice: " + (int)ice + iceText);
                m_activeTextColors.Add(Color.Cyan);
            }

            string poisonText = PropertyText(armor, AttackProperties.POISON);

            if (poison > 0 || !poisonText.Equals(""))
            {
                text.Add("Poison: " + (int)poison + poisonText);
                m_activeTextColors.Add(Color.LimeGreen);
            }

            string vampText = PropertyText(armor, AttackProperties.VAMPIRE);

            if (vamp > 0 || !vampText.Equals(""))
            {
                text.Add("Drain: " + (int)vamp + vampText);
                m_activeTextColors.Add(Color.Purple);
            }

            text.Add("Sell price: " + armor.CoinValue() + " coins");
            m_activeTextColors.Add(Color.Yellow);
        }

        /// <summary>
        /// Weapons get no comparison suffix. Physical attack is always listed, each element only
        /// when it is above zero, and the sell price last, with one color per line as for armor.
        /// The values are cast to int, so fractions are dropped.
        /// </summary>
        public void GenerateTextWeapon(List<string> text, Weapons.PlayerWeapon weap)
        {
            text.Add(weap.GetName());
            m_activeTextColors.Add(Color.White);

            float fire = weap.Properties.GetAttackProperty(AttackProperties.FIRE);
            float ice = weap.Properties.GetAttackProperty(AttackProperties.ICE);
            float poison = weap.Properties.GetAttackProperty(AttackProperties.POISON);
            float vamp = weap.Properties.GetAttackProperty(AttackProperties.VAMPIRE);

            text.Add("Physical: " + (int)weap.Properties.GetAttackProperty(AttackProperties.PHYSICAL));
            m_activeTextColors.Add(Color.White);

            if (fire > 0)
            {
                text.Add("Fire: " + (int)fire);
                m_activeTextColors.Add(Color.Red);
            }

            if (ice > 0)
            {
                text.Add("Ice: " + (int)ice);
                m_activeTextColors.Add(Color.Cyan);
            }

            if (poison > 0)
            {
                text.Add("Poison: " + (int)poison);
                m_activeTextColors.Add(Color.LimeGreen);
            }

            if (vamp > 0)
            {
                text.Add("Drain: " + (int)vamp);
                m_activeTextColors.Add(Color.Purple);
            }

            text.Add("Sell price: " + weap.CoinValue() + " coins");
            m_activeTextColors.Add(Color.Yellow);
        }

        /// <summary>
        /// Adds fixed description lines chosen by the item's runtime type. It then refreshes
        /// m_coinText with the item's price and the player's current coins.
        /// </summary>
        public void GenerateTextItem(List<string> text, Items.ItemBase item)
        {
            if (item is Items.HealthPotion)
            {
                text.Add("Health Potion");
                m_activeTextColors.Add(Color.White);

                text.Add("Recovers health");
                m_activeTextColors.Add(Color.White);
            }
            else if (item is Items.HastePotion)
            {
                text.Add("Haste");
                m_activeTextColors.Add(Color.White);

                text.Add("Gives a temporary");
                m_activeTextColors.Add(Color.White);

                text.Add("speed boost");
                m_activeTextColors.Add(Color.White);
            }
            else if (item is Items.ElementalPotion)
            {
                text.Add("Elemental Immunity");
                m_activeTextColors.Add(Color.White);

                text.Add("Causes temporary");
                m_activeTextColors.Add(Color.White);

                text.Add("immunity to all");
                m_activeTextColors.Add(Color.White);

                text.Add("elemental attacks and");
                m_activeTextColors.Add(Color.White);

                text.Add("cures freezing and poison");
                m_activeTextColors.Add(Color.White);
            }
            else if (item is Items.Repulse)
            {
                text.Add("Repulse");
                m_activeTextColors.Add(Color.White);

                text.Add("Pushes nearby enemies");
                m_activeTextColors.Add(Color.White);

                text.Add("away maintaining a");
                m_activeTextColors.Add(Color.White);

                text.Add("safe perimeter");
                m_activeTextColors.Add(Color.White);
            }
            else if (item is Items.BombyPotion)
            {
                text.Add("Shrapnel Bomb");
                m_activeTextColors.Add(Color.White);

                text.Add("Create a ring of blades");
                m_activeTextColors.Add(Color.White);

                text.Add("that do damage equal to");
                m_activeTextColors.Add(Color.White);

                text.Add("your equipped weapon");
                m_activeTextColors.Add(Color.White);
            }

            // A multiline string that DrawItems renders in the right-hand column of the items
            // page.
            m_coinText = "Cost:\n" + GetItemCost(item) + " coins\n\nCoins:\n" + m_player.Coins;

            m_activeTextColors.Add(Color.Yellow);
        }

        /// <summary>
        /// Draws one frame of this player's panel around a camera position shifted for the player's
        /// slot. It draws the description, the cursor, the current page's columns, the page arrows,
        /// the failure dialog, and finally the Ready or Cancel controls. drawArrows turns the
        /// arrows, the trigger icons and their labels on or off.
        /// </summary>
        public void Draw(TimeTracker gameTime, bool drawArrows)
        {

            // Offsets the panel by player count and slot. With three or four players, slots 0 and
            // 1 move 94 px down and the others 56 px up. A single player moves 30 px down. With
            // two players, slot 0 moves 30 px right and slot 1 30 px left, both 30 px down.
            Vector2 camPos = SceneRenderer.GetCameraPosition();

            if (m_iNumPlayers >= 3)
            {
                if (m_iPlayerNum < 2)
                {
                    camPos += new Vector2(0, 94);
                }
                else
                {
                    camPos -= new Vector2(0, 56);
                }
            }
            else if (m_iNumPlayers == 1)
            {
                camPos += new Vector2(0, 30);
            }
            else
            {
                if (m_iPlayerNum == 0)
                {
                    camPos += new Vector2(30, 30);
                }
                else
                {
                    camPos += new Vector2(-30, 30);
                }
            }

            m_back.Position = camPos;
            m_back.Draw(gameTime);

            m_highlight.SurfaceScale = new Vector2(100, 800);
            // The cursor tint resets to white every frame, and the column checks below may turn it
            // gray.
            m_select.Color = Color.White;

            if (m_textDouble)
            {
                m_woodBlock.Position = camPos + new Vector2(0, 130);
                m_woodBlock.Draw(gameTime);
            }

            m_propertyCard.Position = camPos + new Vector2(0, 160);

            // Description scale is 0.9, or 1.5 on the wood panel, and is then multiplied by 0.8
            // when there are more than five lines. For example, a six-line armor card on the panel
            // uses 1.5 × 0.8 = 1.2. Lines are spaced 30 px times the scale.
            float scale = 0.9f;
            if (m_textDouble)
            {
                scale = 1.5f;
            }
            if (m_activeText.Count > 5)
            {
                scale *= 0.8f;
            }

            for (int i = 0; i < m_activeText.Count; i++)
            {
                // Lines start at the card's top-left corner, or 40 px in from the wood panel's
                // corner when the panel is used.
                Vector2 pcCorner = m_propertyCard.Position + new Vector2(-m_propertyCard.SurfaceScale.X / 2, -m_propertyCard.SurfaceScale.Y / 2 + 30 * scale * i);

                if (m_textDouble)
                {
                    pcCorner = m_woodBlock.Position + new Vector2(-m_woodBlock.SurfaceScale.X / 2 + 40, -m_woodBlock.SurfaceScale.Y / 2 + 40 + 30 * scale * i);
                }

                SceneRenderer.DrawString(fonts.MenuText, m_activeText[i], pcCorner, m_activeTextColors[i], new Vector2(scale), 2001f);

            }

            // The remainder by 3 puts the cursor in the left (-150), middle (0) or right (+150)
            // column, the same x positions the three column-drawing methods use.
            int column = m_iHighlightedIndex % 3;

            if (column == 0)
            {
                m_highlight.Position = camPos + new Vector2(-150, 0);

                // The cursor's y matches the row's drawn y: -250, plus 60 per row, plus the
                // column's scroll offset.
                m_select.Position = camPos + new Vector2(-150, m_offsets[m_iHighlightedIndex] - 250 + 60 * m_SelectedIndex[m_iHighlightedIndex]);
                // With the stash off, the cursor turns gray over kept or to-sell storage gear,
                // which are exactly the rows that EquipItem refuses.
                if (!m_bUseOld)
                {
                    if ((m_iHighlightedIndex == 0 && m_lKeepArmors.Count > 0 && m_lKeepArmors[m_SelectedIndex[m_iHighlightedIndex]].FromStorage) ||
                        (m_iHighlightedIndex == 3 && m_lKeepWeapons.Count > 0 && m_lKeepWeapons[m_SelectedIndex[m_iHighlightedIndex]].FromStorage))
                    {
                        m_select.Color = Color.Gray;
                    }
                }
            }
            else if (column == 1)
            {
                m_highlight.Position = camPos;

                m_select.Position = camPos + new Vector2(0, m_offsets[m_iHighlightedIndex] - 250 + 60 * m_SelectedIndex[m_iHighlightedIndex]);
                if (!m_bUseOld)
                {
                    if ((m_iHighlightedIndex == 1 && m_lSellArmors.Count > 0 && m_lSellArmors[m_SelectedIndex[m_iHighlightedIndex]].FromStorage) ||
                        (m_iHighlightedIndex == 4 && m_lSellWeapons.Count > 0 && m_lSellWeapons[m_SelectedIndex[m_iHighlightedIndex]].FromStorage))
                    {
                        m_select.Color = Color.Gray;
                    }
                }
            }
            else
            {
                m_highlight.Position = camPos + new Vector2(200, 0);

                m_select.Position = camPos + new Vector2(150, m_offsets[m_iHighlightedIndex] - 250 + 60 * m_SelectedIndex[m_iHighlightedIndex]);
            }

            scale = 1;
            if (m_textDouble)
            {
                scale = 1.5f;
            }

            // Pulses between 1 and 1.25: sin lies in [-1, 1], so (1 + sin) / 8 lies in [0, 0.25].
            // The cycle repeats each time m_fSideScaler grows by pi.
            float subScale = 1 + (1 + (float)Math.Sin(m_fSideScaler * 2)) / 8;

            if (drawArrows)
            {
                m_forwardArrow.WidthScale = m_forwardArrow.GetSpriteImage().Width * subScale;
                m_backArrow.WidthScale = m_backArrow.GetSpriteImage().Width * subScale;

                m_lButton.WidthScale = m_lButton.GetSpriteImage().Width * subScale;
                m_rButton.WidthScale = m_rButton.GetSpriteImage().Width * subScale;

                m_forwardArrow.Position = camPos + new Vector2(260, -90);
                m_forwardArrow.Draw(gameTime);

                m_backArrow.Position = camPos + new Vector2(-260, -90);
                m_backArrow.Draw(gameTime);

                m_lButton.Position = m_backArrow.Position + new Vector2(0, -50);
                m_lButton.Draw(gameTime);

                m_rButton.Position = m_forwardArrow.Position + new Vector2(0, -50);
                m_rButton.Draw(gameTime);

            }
            // Only the highlighted column's page is drawn: 0–2 armor, 3–5 weapons, 6–7 items.
            // Arrow labels, shown only for a single player, name the page each arrow leads to,
            // with items wrapping round to armor.
            if (m_iHighlightedIndex < 3)
            {
                DrawArmors(gameTime, camPos);

                if (drawArrows)
                {
                    if (m_iNumPlayers == 1)
                    {
                        SceneRenderer.DrawString(fonts.MenuText, m_weaponText, m_forwardArrow.Position - new Vector2(subScale * scale * SceneRenderer.GetStringWidth(fonts.MenuText, m_weaponText) / 2, -30 + 10 * subScale), Color.White, new Vector2(scale * subScale), m_forwardArrow.Depth + 0.01f);
                    }
                    
                    if (m_iNumPlayers == 1)
                    {
                        SceneRenderer.DrawString(fonts.MenuText, m_itemText, m_backArrow.Position - new Vector2(subScale * scale * SceneRenderer.GetStringWidth(fonts.MenuText, m_itemText) / 2, -30 + 10 * subScale), Color.White, new Vector2(scale * subScale), m_forwardArrow.Depth + 0.01f);
                    }
                }
            }
            else if (m_iHighlightedIndex < 6)
            {
                DrawWeapons(gameTime, camPos);

                if (drawArrows)
                {
                    if (m_iNumPlayers == 1)
                    {
                        SceneRenderer.DrawString(fonts.MenuText, m_itemText, m_forwardArrow.Position - new Vector2(subScale * scale * SceneRenderer.GetStringWidth(fonts.MenuText, m_itemText) / 2, -30 + 10 * subScale), Color.White, new Vector2(scale * subScale), m_forwardArrow.Depth + 0.01f);
                    }
                    
                    if (m_iNumPlayers == 1)
                    {
                        SceneRenderer.DrawString(fonts.MenuText, m_armorText, m_backArrow.Position - new Vector2(subScale * scale * SceneRenderer.GetStringWidth(fonts.MenuText, m_armorText) / 2, -30 + 10 * subScale), Color.White, new Vector2(scale * subScale), m_forwardArrow.Depth + 0.01f);
                    }
                }
            }
            else if (m_iHighlightedIndex < 8)
            {
                DrawItems(gameTime, camPos);

                if (drawArrows)
                {
                    if (m_iNumPlayers == 1)
                    {
                        SceneRenderer.DrawString(fonts.MenuText, m_armorText, m_forwardArrow.Position - new Vector2(subScale * scale * SceneRenderer.GetStringWidth(fonts.MenuText, m_armorText) / 2, -30 + 10 * subScale), Color.White, new Vector2(scale * subScale), m_forwardArrow.Depth + 0.01f);
                    }
                    
                    if (m_iNumPlayers == 1)
                    {
                        SceneRenderer.DrawString(fonts.MenuText, m_weaponText, m_backArrow.Position - new Vector2(subScale * scale * SceneRenderer.GetStringWidth(fonts.MenuText, m_weaponText) / 2, -30 + 10 * subScale), Color.White, new Vector2(scale * subScale), m_forwardArrow.Depth + 0.01f);
                    }
                }
            }

            m_select.Draw(gameTime);

            if (m_failSpr.Alpha > 0)
            {
                m_failSpr.Position = camPos;
                m_failSpr.Draw(gameTime);
                for (int i = 0; i < m_failMsg.Count; i++)
                {
                    // Lines stack upward from the dialog's centre. Line i is raised by
                    // (count-1-i)*30 px, so the last line sits at the centre and the first is
                    // highest.
                    SceneRenderer.DrawString(fonts.MenuText, m_failMsg[i], m_failSpr.Position - new Vector2(SceneRenderer.GetStringWidth(fonts.MenuText, m_failMsg[i]) / 2, (m_failMsg.Count - 1 - i) * 30), Color.White, m_failSpr.Depth + 100);
                }
            }

            // Before the player is ready, the Ready button shows. Once ready, a multiplayer panel
            // shows the ready graphic, plus Cancel unless ForceCompleted is set. A single player
            // who is ready gets neither.
            if (!IsCompleted)
            {
                m_ReadyButton.Position = camPos + new Vector2(140, 60);
                if (m_textDouble)
                {
                    m_ReadyButton.Position = camPos + new Vector2(250, 0);
                }
                m_ReadyButton.Draw(gameTime);
            }
            else
            {
                if (m_iNumPlayers > 1)
                {
                    m_readyText.Position = camPos;
                    m_readyText.Draw(gameTime);

                    if (!ForceCompleted)
                    {
                        m_CancelButton.Position = camPos + new Vector2(140, 60);
                        if (m_textDouble)
                        {
                            m_CancelButton.Position = camPos + new Vector2(250, 0);
                        }
                        m_CancelButton.Draw(gameTime);
                    }
                }
            }
        }

        /// <summary>
        /// Lays out the three armor columns at x -150, 0 and +150, with rows 60 px apart from y
        /// -250 plus each column's scroll offset, and each column's button 50 px above its first
        /// row. Every entry's Position is updated, but only rows between 100 and 450 px below the
        /// screen top are drawn.
        /// </summary>
        public void DrawArmors(TimeTracker gameTime, Vector2 camPos)
        {
            Vector2 currPos = new Vector2(-150, -250);

            float screenTop = camPos.Y - SceneRenderer.GetScreenDim().Y / 2;

            m_KeepButton.Position = camPos + currPos + new Vector2(0, -50);
            m_KeepButton.Draw(gameTime);

            foreach (Weapons.PlayerArmor a in m_lKeepArmors)
            {
                a.Position = camPos + currPos + new Vector2(0, m_offsets[0]);
                currPos += new Vector2(0, 60);
                if (a.Position.Y - screenTop > 100 && a.Position.Y - screenTop < 450)
                {
                    a.Draw(gameTime);
                }
            }

            currPos = new Vector2(0, -250);

            m_SellButton.Position = camPos + currPos + new Vector2(0, -50);
            m_SellButton.Draw(gameTime);

            foreach (Weapons.PlayerArmor a in m_lSellArmors)
            {
                a.Position = camPos + currPos + new Vector2(0, m_offsets[1]);
                currPos += new Vector2(0, 60);
                if (a.Position.Y - screenTop > 100 && a.Position.Y - screenTop < 450)
                {
                    a.Draw(gameTime);
                }
            }

            currPos = new Vector2(150, -250);

            m_EquippedButton.Position = camPos + currPos + new Vector2(0, -50);

            m_EquippedButton.Draw(gameTime);
            foreach (Weapons.PlayerArmor a in m_lEquippedArmors)
            {
                a.Position = camPos + currPos + new Vector2(0, m_offsets[2]);
                currPos += new Vector2(0, 60);
                if (a.Position.Y - screenTop > 100 && a.Position.Y - screenTop < 450)
                {
                    a.Draw(gameTime);
                }
                
            }
        }

        /// <summary>
        /// Uses the same layout and visible band as DrawArmors for the three weapon columns, with
        /// scroll offsets 3 to 5, and passes false to each weapon's Draw.
        /// </summary>
        public void DrawWeapons(TimeTracker gameTime, Vector2 camPos)
        {
            Vector2 currPos = new Vector2(-150, -250);

            float screenTop = camPos.Y - SceneRenderer.GetScreenDim().Y / 2;

            m_KeepButton.Position = camPos + currPos + new Vector2(0, -50);
            m_KeepButton.Draw(gameTime);

            foreach (Weapons.PlayerWeapon a in m_lKeepWeapons)
            {
                a.Position = camPos + currPos + new Vector2(0, m_offsets[3]);
                currPos += new Vector2(0, 60);
                if (a.Position.Y - screenTop > 100 && a.Position.Y - screenTop < 450)
                {
                    a.Draw(gameTime, false);
                }
            }

            currPos = new Vector2(0, -250);

            m_SellButton.Position = camPos + currPos + new Vector2(0, -50);
            m_SellButton.Draw(gameTime);

            foreach (Weapons.PlayerWeapon a in m_lSellWeapons)
            {
                a.Position = camPos + currPos + new Vector2(0, m_offsets[4]);
                currPos += new Vector2(0, 60);
                if (a.Position.Y - screenTop > 100 && a.Position.Y - screenTop < 450)
                {
                    a.Draw(gameTime, false);
                }
            }

            currPos = new Vector2(150, -250);

            m_EquippedButton.Position = camPos + currPos + new Vector2(0, -50);

            m_EquippedButton.Draw(gameTime);
            foreach (Weapons.PlayerWeapon a in m_lEquippedWeapons)
            {
                a.Position = camPos + currPos + new Vector2(0, m_offsets[5]);
                currPos += new Vector2(0, 60);
                if (a.Position.Y - screenTop > 100 && a.Position.Y - screenTop < 450)
                {
                    a.Draw(gameTime, false);
                }
            }
        }

        /// <summary>
        /// Held items and stock take the left and middle columns, with scroll offsets 6 and 7. The
        /// right column shows m_coinText instead, raised by 70 px and drawn at 1.3 scale with three
        /// or more players.
        /// </summary>
        public void DrawItems(TimeTracker gameTime, Vector2 camPos)
        {
            Vector2 currPos = new Vector2(-150, -250);

            float screenTop = camPos.Y - SceneRenderer.GetScreenDim().Y / 2;

            m_HeldButton.Position = camPos + currPos + new Vector2(0, -50);
            m_HeldButton.Draw(gameTime);

            foreach (Items.ItemBase a in m_lHeldItems)
            {
                a.Position = camPos + currPos + new Vector2(0, m_offsets[6]);
                currPos += new Vector2(0, 60);
                if (a.Position.Y - screenTop > 100 && a.Position.Y - screenTop < 450)
                {
                    a.Draw(gameTime, true);
                }
            }

            currPos = new Vector2(0, -250);

            m_BuyButton.Position = camPos + currPos + new Vector2(0, -50);
            m_BuyButton.Draw(gameTime);

            foreach (Items.ItemBase a in m_lPurchasableItems)
            {
                a.Position = camPos + currPos + new Vector2(0, m_offsets[7]);
                currPos += new Vector2(0, 60);
                if (a.Position.Y - screenTop > 100 && a.Position.Y - screenTop < 450)
                {
                    a.Draw(gameTime, true);
                }
            }

            currPos = new Vector2(150, -250);

            if (m_textDouble)
            {
                currPos -= new Vector2(0, 70);
            }

            float scale = 1;

            if (m_textDouble)
            {
                scale = 1.3f;
            }

            SceneRenderer.DrawString(fonts.MenuText, m_coinText, camPos + currPos + new Vector2(-100, 50), Color.White, new Vector2(scale), DepthConsts.TEXT_DEPTH);
        }

        /// <summary>
        /// Entry count of the highlighted column, which HandleInput uses to wrap the row cursor.
        /// </summary>
        public int CountColumn()
        {
            return ColumnCount(m_iHighlightedIndex);
        }

        /// <summary>
        /// Handles one frame of this player's pad. While an open failure dialog is showing, only
        /// the four closing buttons work. Otherwise, at most one of left, left trigger, right or
        /// right trigger changes the column. Up and down then move the row in the column that is
        /// now current. After that, B, A and X keep, equip or sell, and Start marks the player
        /// ready. Once the player is ready, B or Back cancels it.
        /// </summary>
        public void HandleInput(TimeTracker gameTime)
        {
            if (!IsCompleted)
            {
                if (m_failSpr.Alpha > 0)
                {
                    if (ControlManager.PressedActivate(m_iController) ||
                        ControlManager.PressedStart(m_iController) ||
                        ControlManager.PressedBackButton(m_iController) ||
                        ControlManager.PressedButton(m_iController, Buttons.B))
                    {
                        m_failSpr.Alpha = 0;
                    }
                }
                else
                {
                    if (ControlManager.PressedLeft(m_iController))
                    {
                        // Left wraps from column 0 to 7, crossing pages.
                        m_iHighlightedIndex--;
                        if (m_iHighlightedIndex < 0)
                        {
                            m_iHighlightedIndex = 7;
                        }

                        GenerateSelectedText(m_activeText);
                    }
                    else if (ControlManager.PressedButton(m_iController, Buttons.LeftTrigger))
                    {
                        // Left trigger jumps to the first column of the previous page: armor to
                        // items (6), weapons to armor (0), items to weapons (3).
                        if (m_iHighlightedIndex <= 2)
                        {
                            m_iHighlightedIndex = 6;
                        }
                        else if (m_iHighlightedIndex <= 5)
                        {
                            m_iHighlightedIndex = 0;
                        }
                        else if (m_iHighlightedIndex <= 8)
                        {
                            m_iHighlightedIndex = 3;
                        }

                        GenerateSelectedText(m_activeText);
                    }
                    else if (ControlManager.PressedRight(m_iController))
                    {
                        // Right wraps from column 7 back to 0.
                        m_iHighlightedIndex = (m_iHighlightedIndex + 1) % 8;
                        GenerateSelectedText(m_activeText);
                    }
                    else if (ControlManager.PressedButton(m_iController, Buttons.RightTrigger))
                    {
                        // Right trigger jumps to the first column of the next page: armor to
                        // weapons (3), weapons to items (6), items to armor (0).
                        if (m_iHighlightedIndex <= 2)
                        {
                            m_iHighlightedIndex = 3;
                        }
                        else if (m_iHighlightedIndex <= 5)
                        {
                            m_iHighlightedIndex = 6;
                        }
                        else if (m_iHighlightedIndex <= 8)
                        {
                            m_iHighlightedIndex = 0;
                        }

                        GenerateSelectedText(m_activeText);
                    }

                    // Row at which scrolling begins: rows 0–3 stay put, or rows 0–2 when the
                    // larger shared-screen text is used.
                    int highBoundDown = 4;

                    if (m_textDouble)
                    {
                        highBoundDown = 3;
                    }

                    if (ControlManager.PressedUp(m_iController))
                    {
                        m_SelectedIndex[m_iHighlightedIndex]--;
                        if (m_SelectedIndex[m_iHighlightedIndex] < 0)
                        {
                            // Moving up from row 0 wraps to the last row. Math.Max keeps an empty
                            // column at 0 instead of -1.
                            m_SelectedIndex[m_iHighlightedIndex] = Math.Max(0, CountColumn() - 1);
                        }

                        if (m_SelectedIndex[m_iHighlightedIndex] >= highBoundDown)
                        {
                            // Pins the selected row at the bound. With bound 4 and row 6, the
                            // offset is -6*60 + 240 = -120, which puts the cursor at -250 - 120 +
                            // 360 = -10, the fifth row slot.
                            m_offsets[m_iHighlightedIndex] = -m_SelectedIndex[m_iHighlightedIndex] * 60 + highBoundDown * 60;
                        }
                        else
                        {
                            m_offsets[m_iHighlightedIndex] = 0;
                        }

                        GenerateSelectedText(m_activeText);
                    }

                    if (ControlManager.PressedDown(m_iController))
                    {
                        m_SelectedIndex[m_iHighlightedIndex]++;
                        // Moving down past the last row wraps to the top. On an empty column the
                        // count is 0, so the row goes straight back to 0.
                        if (m_SelectedIndex[m_iHighlightedIndex] >= CountColumn())
                        {
                            m_SelectedIndex[m_iHighlightedIndex] = 0;
                        }

                        if (m_SelectedIndex[m_iHighlightedIndex] >= highBoundDown)
                        {
                            m_offsets[m_iHighlightedIndex] = -m_SelectedIndex[m_iHighlightedIndex] * 60 + highBoundDown * 60;
                        }
                        else
                        {
                            m_offsets[m_iHighlightedIndex] = 0;
                        }

                        GenerateSelectedText(m_activeText);
                    }

                    // These checks are separate ifs, so several actions can run in the same frame,
                    // and each refreshes the description for whatever row is selected afterwards.
                    if (ControlManager.PressedButton(m_iController, Buttons.B))
                    {
                        KeepItem();
                        GenerateSelectedText(m_activeText);
                    }

                    if (ControlManager.PressedButton(m_iController, Buttons.A))
                    {
                        EquipItem();
                        GenerateSelectedText(m_activeText);
                    }

                    if (ControlManager.PressedButton(m_iController, Buttons.X))
                    {
                        SellItem();
                        GenerateSelectedText(m_activeText);
                    }

                    // Start only sets the ready flag; nothing in this method saves or leaves the
                    // screen.
                    if (ControlManager.PressedStart(m_iController))
                    {
                        m_bCompleted = true;
                    }
                }
            }
            else
            {
                // While the player is ready, B or Back clears the flag and returns to editing.
                if (ControlManager.PressedButton(m_iController, Buttons.B) ||
                    ControlManager.PressedBackButton(m_iController))
                {
                    m_bCompleted = false;
                }
            }
        }

        /// <summary>
        /// Each Show* method replaces the dialog text, opens the dialog by setting alpha to 1 and
        /// queues the fail sound. HandleInput then ignores other input until the dialog is closed.
        /// </summary>
        public void ShowFailArmor()
        {
            m_failMsg.Clear();
            m_failMsg.Add("Armors in inventory/equipped");
            m_failMsg.Add("at maximum. You must sell");
            m_failMsg.Add("some armor to equip new items.");
            m_failSpr.Alpha = 1;

            SoundManager.AddSoundToPlay(m_failSound);
        }

        public void ShowFailWeapon()
        {
            m_failMsg.Clear();
            m_failMsg.Add("Weapons in inventory/equipped");
            m_failMsg.Add("at maximum. You must sell");
            m_failMsg.Add("some weapons to equip new items.");
            m_failSpr.Alpha = 1;

            SoundManager.AddSoundToPlay(m_failSound);
        }

        /// <summary>
        /// Shown when an action would leave no sword equipped.
        /// </summary>
        public void ShowFailSword()
        {
            m_failMsg.Clear();
            m_failMsg.Add("You must have at least");
            m_failMsg.Add("one sword equipped.");
            m_failSpr.Alpha = 1;

            SoundManager.AddSoundToPlay(m_failSound);
        }

        /// <summary>
        /// Counts equipped swords. A sword may leave the equipped column only while this count is 2
        /// or more.
        /// </summary>
        public int SwordCountEquipped()
        {
            int count = 0;
            foreach (Weapons.PlayerWeapon w in m_lEquippedWeapons)
            {
                if (w.Type == Weapons.WeaponTypes.WEAP_SWORD)
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Handles B by moving the selected entry into the kept column of its page. It does nothing
        /// for the kept columns themselves or for the items page. Every branch ends with
        /// ReconfigureSelected, which pulls back cursors left past the end of a column that shrank.
        /// </summary>
        public void KeepItem()
        {
            if (ColumnCount(m_iHighlightedIndex) > 0)
            {
                if (m_iHighlightedIndex == 0)
                {
                    //keeping a kept armor 
                }
                else if (m_iHighlightedIndex == 1)
                {
                    //keeping a sold armor

                    if (m_lKeepArmors.Count + m_lEquippedArmors.Count < MAX_ARMORS)
                    {
                        // Adds the entry, sorts the kept list, then removes by index from the sell
                        // list. Sorting the kept list leaves the sell list unchanged, so the index
                        // still points at the same entry.
                        m_lKeepArmors.Add(m_lSellArmors[m_SelectedIndex[m_iHighlightedIndex]]);
                        m_lKeepArmors.Sort(armorComparer);
                        m_lSellArmors.RemoveAt(m_SelectedIndex[m_iHighlightedIndex]);

                        SoundManager.AddSoundToPlay(m_unequipSound);

                    }
                    else
                    {
                        // Kept plus equipped armor is already at MAX_ARMORS (20), so the armor
                        // stays in the sell column.
                        ShowFailArmor();
                    }
                }
                else if (m_iHighlightedIndex == 2)
                {
                    //unequipping an equipped armor

                    m_lKeepArmors.Add(m_lEquippedArmors[m_SelectedIndex[m_iHighlightedIndex]]);
                    // Unequipping needs no cap check, because the armor only moves from equipped
                    // to kept and the total stays the same.
                    m_lKeepArmors.Sort(armorComparer);
                    m_lEquippedArmors.RemoveAt(m_SelectedIndex[m_iHighlightedIndex]);

                    SoundManager.AddSoundToPlay(m_unequipSound);

                }
                else if (m_iHighlightedIndex == 3)
                {
                    //keeping a kept weapon
                }
                else if (m_iHighlightedIndex == 4)
                {
                    //keeping a sold weapon

                    if (m_lKeepWeapons.Count + m_lEquippedWeapons.Count < MAX_WEAPONS)
                    {
                        m_lKeepWeapons.Add(m_lSellWeapons[m_SelectedIndex[m_iHighlightedIndex]]);
                        m_lKeepWeapons.Sort(weaponComparer);
                        m_lSellWeapons.RemoveAt(m_SelectedIndex[m_iHighlightedIndex]);

                        SoundManager.AddSoundToPlay(m_unequipSound);

                    }
                    else
                    {
                        ShowFailWeapon();
                    }
                }
                else if (m_iHighlightedIndex == 5)
                {
                    //unequipping an equipped weapon

                    if (SwordCountEquipped() >= 2 || m_lEquippedWeapons[m_SelectedIndex[m_iHighlightedIndex]].Type != Weapons.WeaponTypes.WEAP_SWORD)
                    {
                        // This runs when another sword stays equipped or the selected weapon is
                        // not a sword. For example, with one sword and one bow equipped, the bow
                        // can be unequipped but the sword cannot.
                        m_lKeepWeapons.Add(m_lEquippedWeapons[m_SelectedIndex[m_iHighlightedIndex]]);
                        m_lKeepWeapons.Sort(weaponComparer);
                        m_lEquippedWeapons.RemoveAt(m_SelectedIndex[m_iHighlightedIndex]);

                        SoundManager.AddSoundToPlay(m_unequipSound);
                    }
                    else
                    {
                        ShowFailSword();
                    }
                }


                // Runs after every branch, including those that did nothing or showed a failure.
                ReconfigureSelected();
            }

        }

        /// <summary>
        /// Maps a column number to the count of its list; any number outside 0–7 counts as 0.
        /// </summary>
        public int ColumnCount(int i)
        {
            if (i == 0)
            {
                return m_lKeepArmors.Count;
            }
            else if (i == 1)
            {
                return m_lSellArmors.Count;
            }
            else if (i == 2)
            {
                return m_lEquippedArmors.Count;
            }
            else if (i == 3)
            {
                return m_lKeepWeapons.Count;
            }
            else if (i == 4)
            {
                return m_lSellWeapons.Count;
            }
            else if (i == 5)
            {
                return m_lEquippedWeapons.Count;
            }
            else if (i == 6)
            {
                return m_lHeldItems.Count;
            }
            else if (i == 7)
            {
                return m_lPurchasableItems.Count;
            }

            return 0;
        }

        /// <summary>
        /// Clamps each column's row to its last entry after a list shrank; for example, row 2 in a
        /// column now holding 2 entries becomes row 1. A row of 0 is left alone. Afterwards it
        /// re-pins the scroll of the highlighted column, but only when that row is at or past the
        /// bound; a lower row keeps its current offset.
        /// </summary>
        public void ReconfigureSelected()
        {
            int highBoundDown = 4;

            if (m_textDouble)
            {
                highBoundDown = 3;
            }

            for (int i = 0; i < m_SelectedIndex.Length; i++)
            {
                if (m_SelectedIndex[i] > 0 && m_SelectedIndex[i] >= ColumnCount(i))
                {
                    m_SelectedIndex[i] = ColumnCount(i) - 1;
                }
            }
            if (m_SelectedIndex[m_iHighlightedIndex] >= highBoundDown)
            {
                m_offsets[m_iHighlightedIndex] = -m_SelectedIndex[m_iHighlightedIndex] * 60 + highBoundDown * 60;
            }
        }

        /// <summary>
        /// Adds armor to the equipped list, first moving the first equipped piece of the same type
        /// to kept. Rings are the exception: two can be worn, so a ring is only displaced when two
        /// are already equipped. The caller removes armor from its source list afterwards.
        /// </summary>
        public void EquipArmor(Weapons.PlayerArmor armor)
        {
            Weapons.PlayerArmor unequip = null;
            int numRingsEquipped = 0;
            foreach (Weapons.PlayerArmor a in m_lEquippedArmors)
            {
                if (a.Type == armor.Type)
                {
                    if (unequip == null)
                    {
                        unequip = a;
                    }

                    // Counts rings only, and only when the new armor is a ring, because the outer
                    // test already matched its type.
                    if (a.Type == Weapons.ArmorTypes.ARMOR_RING)
                    {
                        numRingsEquipped++;
                    }
                }
            }

            if (unequip != null)
            {
                if (unequip.Type == Weapons.ArmorTypes.ARMOR_RING)
                {
                    if (numRingsEquipped == 2)
                    {
                        m_lKeepArmors.Add(unequip);
                        m_lKeepArmors.Sort(armorComparer);
                        m_lEquippedArmors.Remove(unequip);
                    }
                }
                else
                {
                    m_lKeepArmors.Add(unequip);
                    m_lKeepArmors.Sort(armorComparer);
                    m_lEquippedArmors.Remove(unequip);
                }
            }

            m_lEquippedArmors.Add(armor);
            // Equipped armor is ordered with the type comparer rather than the comparer used for
            // the other armor lists.
            m_lEquippedArmors.Sort(armorTypeComparer);
        }

        /// <summary>
        /// Handles A. Kept or to-sell gear moves into the equipped column; it is silently refused
        /// for storage gear when the stash is off, and to-sell gear also needs room under the cap.
        /// Equipped columns and held items do nothing, and the stock column buys one item.
        /// ReconfigureSelected then corrects the cursors.
        /// </summary>
        public void EquipItem()
        {
            if (ColumnCount(m_iHighlightedIndex) > 0)
            {
                if (m_iHighlightedIndex == 0)
                {
                    if (m_bUseOld || !m_lKeepArmors[m_SelectedIndex[m_iHighlightedIndex]].FromStorage)
                    {
                        // Kept in a local because EquipArmor may push a displaced piece into this
                        // same kept list and re-sort it. The selected armor is therefore removed
                        // by reference, not by its old index.
                        Weapons.PlayerArmor armor = m_lKeepArmors[m_SelectedIndex[m_iHighlightedIndex]];
                        EquipArmor(armor);
                        m_lKeepArmors.Remove(armor);

                        SoundManager.AddSoundToPlay(m_equipSound);
                    }
                }
                else if (m_iHighlightedIndex == 1)
                {
                    if (m_bUseOld || !m_lSellArmors[m_SelectedIndex[m_iHighlightedIndex]].FromStorage)
                    {
                        // Equipping from the sell column always adds one to kept plus equipped,
                        // even when it displaces a piece into kept, so the cap applies here.
                        if (m_lKeepArmors.Count + m_lEquippedArmors.Count < MAX_ARMORS)
                        {
                            EquipArmor(m_lSellArmors[m_SelectedIndex[m_iHighlightedIndex]]);
                            m_lSellArmors.RemoveAt(m_SelectedIndex[m_iHighlightedIndex]);

                            SoundManager.AddSoundToPlay(m_equipSound);

                        }
                        else
                        {
                            ShowFailArmor();
                        }
                    }
                }
                else if (m_iHighlightedIndex == 2)
                {
                    //do nothing
                }
                else if (m_iHighlightedIndex == 3)
                {
                    if (m_bUseOld || !m_lKeepWeapons[m_SelectedIndex[m_iHighlightedIndex]].FromStorage)
                    {
                        // Weapons are added without displacing anything, so moving one from kept
                        // to equipped needs no cap check.
                        m_lEquippedWeapons.Add(m_lKeepWeapons[m_SelectedIndex[m_iHighlightedIndex]]);

                        // If the new weapon is a sword and the first equipped weapon before
                        // sorting is a starter weapon, that starter is removed from the equipped
                        // list and not moved to kept.
                        if (m_lEquippedWeapons.Last().Type == Weapons.WeaponTypes.WEAP_SWORD && m_lEquippedWeapons[0].StarterWeapon)
                        {
                            m_lEquippedWeapons.RemoveAt(0);
                        }

                        m_lEquippedWeapons.Sort(weaponComparer);

                        // The kept list has not changed in this branch, so the selected index
                        // still names the weapon just equipped.
                        m_lKeepWeapons.RemoveAt(m_SelectedIndex[m_iHighlightedIndex]);

                        SoundManager.AddSoundToPlay(m_equipSound);
                    }
                }
                else if (m_iHighlightedIndex == 4)
                {
                    if (m_bUseOld || !m_lSellWeapons[m_SelectedIndex[m_iHighlightedIndex]].FromStorage)
                    {
                        if (m_lKeepWeapons.Count + m_lEquippedWeapons.Count < MAX_WEAPONS)
                        {
                            m_lEquippedWeapons.Add(m_lSellWeapons[m_SelectedIndex[m_iHighlightedIndex]]);

                            if (m_lEquippedWeapons.Last().Type == Weapons.WeaponTypes.WEAP_SWORD && m_lEquippedWeapons[0].StarterWeapon)
                            {
                                m_lEquippedWeapons.RemoveAt(0);
                            }

                            m_lEquippedWeapons.Sort(weaponComparer);
                            m_lSellWeapons.RemoveAt(m_SelectedIndex[m_iHighlightedIndex]);

                            SoundManager.AddSoundToPlay(m_equipSound);
                        }
                        else
                        {
                            ShowFailWeapon();
                        }
                    }
                }
                else if (m_iHighlightedIndex == 5)
                {
                    //do nothing
                }
                else if (m_iHighlightedIndex == 6)
                {
                    //do nothing
                }
                else if (m_iHighlightedIndex == 7)
                {
                    //purchasing things
                    bool madeSale = false;

                    // Stock entries always match one of GetItemCost's priced types.
                    int cost = GetItemCost(m_lPurchasableItems[m_SelectedIndex[m_iHighlightedIndex]]);

                    // A purchase needs the full price. madeSale records whether an item was
                    // actually added, so coins are taken only in that case.
                    if (m_player.Coins >= cost)
                    {
                        bool found = false;
                        // Matching uses the exact runtime type. A match whose Count is already 20
                        // sets found without a sale, so the stack limit blocks the purchase and
                        // the coins stay.
                        for (int i = 0; i < m_lHeldItems.Count; i++)
                        {
                            if (m_lPurchasableItems[m_SelectedIndex[m_iHighlightedIndex]].GetType() == m_lHeldItems[i].GetType())
                            {
                                if (m_lHeldItems[i].Count < 20)
                                {
                                    m_lHeldItems[i].Count += 1;

                                    madeSale = true;
                                }
                                found = true;
                                
                            }
                        }
                        // When there is no stack yet, a new instance of the same type is added
                        // with Count 1.
                        if (!found)
                        {
                            if (m_lPurchasableItems[m_SelectedIndex[m_iHighlightedIndex]] is Items.HealthPotion)
                            {
                                m_lHeldItems.Add(new Items.HealthPotion());
                            }
                            else if (m_lPurchasableItems[m_SelectedIndex[m_iHighlightedIndex]] is Items.Repulse)
                            {
                                m_lHeldItems.Add(new Items.Repulse());
                            }
                            else if (m_lPurchasableItems[m_SelectedIndex[m_iHighlightedIndex]] is Items.ElementalPotion)
                            {
                                m_lHeldItems.Add(new Items.ElementalPotion());
                            }
                            else if (m_lPurchasableItems[m_SelectedIndex[m_iHighlightedIndex]] is Items.HastePotion)
                            {
                                m_lHeldItems.Add(new Items.HastePotion());
                            }
                            else if (m_lPurchasableItems[m_SelectedIndex[m_iHighlightedIndex]] is Items.BombyPotion)
                            {
                                m_lHeldItems.Add(new Items.BombyPotion());
                            }
                            m_lHeldItems.Last().Count = 1;

                            madeSale = true;
                        }
                    }

                    if (madeSale)
                    {
                        // Coins were checked against the price above, so this subtraction cannot
                        // take the balance below zero.
                        m_player.Coins -= cost;

                        SoundManager.AddSoundToPlay(m_sellSound);
                    }
                }

                ReconfigureSelected();
            }
        }

        /// <summary>
        /// Fixed prices by runtime type: 100 for health, haste and bomb, 50 for repulse and
        /// elemental, and 20 for any other type.
        /// </summary>
        public int GetItemCost(Items.ItemBase item)
        {
            if (item is Items.HealthPotion)
            {
                return 100;
            }
            else if (item is Items.Repulse)
            {
                return 50;
            }
            else if (item is Items.ElementalPotion)
            {
                return 50;
            }
            else if (item is Items.HastePotion)
            {
                return 100;
            }
            else if (item is Items.BombyPotion)
            {
                return 100;
            }

            return 20;
        }

        /// <summary>
        /// Handles X by moving the selected kept or equipped entry into its page's sell column,
        /// then re-sorting that column. Sell columns and the items page do nothing, and no coins
        /// change here. Equipped weapons follow the same last-sword rule as in KeepItem.
        /// </summary>
        public void SellItem()
        {
            if (ColumnCount(m_iHighlightedIndex) > 0)
            {
                if (m_iHighlightedIndex == 0)
                {
                    m_lSellArmors.Add(m_lKeepArmors[m_SelectedIndex[m_iHighlightedIndex]]);
                    // Here the source entry is removed before the sort; this order is fine because
                    // the two lists are separate.
                    m_lKeepArmors.RemoveAt(m_SelectedIndex[m_iHighlightedIndex]);
                    m_lSellArmors.Sort(armorComparer);

                    SoundManager.AddSoundToPlay(m_sellSound);
                }
                else if (m_iHighlightedIndex == 1)
                {
                    //do nothing
                }
                else if (m_iHighlightedIndex == 2)
                {
                    m_lSellArmors.Add(m_lEquippedArmors[m_SelectedIndex[m_iHighlightedIndex]]);
                    m_lEquippedArmors.RemoveAt(m_SelectedIndex[m_iHighlightedIndex]);
                    m_lSellArmors.Sort(armorComparer);

                    SoundManager.AddSoundToPlay(m_sellSound);
                }
                else if (m_iHighlightedIndex == 3)
                {
                    m_lSellWeapons.Add(m_lKeepWeapons[m_SelectedIndex[m_iHighlightedIndex]]);
                    m_lKeepWeapons.RemoveAt(m_SelectedIndex[m_iHighlightedIndex]);
                    m_lSellWeapons.Sort(weaponComparer);

                    SoundManager.AddSoundToPlay(m_sellSound);
                }
                else if (m_iHighlightedIndex == 4)
                {
                    //do nothing
                }
                else if (m_iHighlightedIndex == 5)
                {

                    if (SwordCountEquipped() >= 2 || m_lEquippedWeapons[m_SelectedIndex[m_iHighlightedIndex]].Type != Weapons.WeaponTypes.WEAP_SWORD)
                    {
                        m_lSellWeapons.Add(m_lEquippedWeapons[m_SelectedIndex[m_iHighlightedIndex]]);
                        m_lEquippedWeapons.RemoveAt(m_SelectedIndex[m_iHighlightedIndex]);
                        m_lSellWeapons.Sort(weaponComparer);

                        SoundManager.AddSoundToPlay(m_sellSound);
                    }
                    else
                    {
                        ShowFailSword();
                    }
                }

                ReconfigureSelected();
            }

        }

        /// <summary>
        /// Only advances the arrow pulse; all input is read in HandleInput.
        /// </summary>
        public void Update(TimeTracker gameTime)
        {
            m_fSideScaler += gameTime.FractionOfSecond;
        }

        /// <summary>
        /// Makes one save attempt per screen. m_bSave is cleared first, so later calls do nothing
        /// unless the storage lookup reports a retry, which sets it again. Saving needs a connected
        /// device with more than 256,000 bytes free. The method adds the coin value of every found
        /// weapon and armor to GlobalCoins, then writes that total, the level, equipped non-starter
        /// weapons, kept weapons, and all equipped and kept armor. To-sell gear and held items are
        /// not written.
        /// </summary>
        public void SaveData(int level)
        {
            if (m_bSave)
            {
                m_bSave = false;

                bool retry = false;
                StorageDevice device = Game1.GetStorageDevice(out retry);


                // There are three outcomes: a usable device proceeds to save; a missing or
                // disconnected device without a retry shows the save failure; and a retry request
                // re-arms m_bSave for the next call.
                if (!retry && device != null && device.IsConnected)
                {
                    try
                    {
                        long freeSpace = device.FreeSpace;

                        if (freeSpace > 256 * 1000)
                        {
                            if (device != null && device.IsConnected)
                            {
                                Weapons.PlayerSaveData toSave = new Weapons.PlayerSaveData();

                                // Every weapon and armor in the found lists adds its coin value to
                                // the global total, whichever column it ended up in.
                                foreach (Weapons.PlayerWeapon w in m_player.FoundWeapons)
                                {
                                    m_player.GlobalCoins += w.CoinValue();
                                }

                                foreach (Weapons.PlayerArmor a in m_player.FoundArmor)
                                {
                                    m_player.GlobalCoins += a.CoinValue();
                                }

                                toSave.SetCoins(m_player.GlobalCoins);
                                toSave.SetLevel(level);
                                foreach (Weapons.PlayerWeapon w in m_lEquippedWeapons)
                                {
                                    // Starter weapons are not written.
                                    if (!w.StarterWeapon)
                                    {
                                        toSave.AddWeapon(w);
                                    }
                                }
                                foreach (Weapons.PlayerWeapon w in m_lKeepWeapons)
                                {
                                    toSave.AddWeapon(w);

                                }
                                foreach (Weapons.PlayerArmor a in m_lEquippedArmors)
                                {
                                    toSave.AddArmor(a);
                                }
                                foreach (Weapons.PlayerArmor a in m_lKeepArmors)
                                {
                                    toSave.AddArmor(a);

                                }
                                toSave.SaveData(device, m_iController);
                            }
                        }
                        else
                        {
                            new Screens.GenericErrScreen(-1, "         Storage device is too low on space\n          to save");
                        }
                    }
                    catch (Exception)
                    {
                        // Any exception raised while reading free space or writing becomes an
                        // error screen. m_bSave stays false, so HasSaved is true even in this
                        // case.
                        new Screens.GenericErrScreen(-1, "         An error has occurred\n          while saving");
                    }
                }
                else if (!retry)
                {
                    Game1.DisplaySaveFailure();
                }
                else if (retry)
                {
                    m_bSave = true;
                }
            }
        }

        /// <summary>
        /// Becomes true when the player presses Start. HandleInput clears it on B or Back, and the
        /// setter lets the caller change it directly.
        /// </summary>
        public bool IsCompleted
        {
            get
            {
                return m_bCompleted;
            }
            set
            {
                m_bCompleted = value;
            }
        }

        /// <summary>
        /// Only affects drawing: while it and IsCompleted are both set, the Cancel button is
        /// hidden. HandleInput still lets B or Back undo the ready state.
        /// </summary>
        public bool ForceCompleted
        {
            get
            {
                return m_bForced;
            }
            set
            {
                m_bForced = value;
            }
        }

        /// <summary>
        /// True after SaveData has made its attempt, whether or not the write succeeded, unless a
        /// retry request set m_bSave again.
        /// </summary>
        public bool HasSaved
        {
            get
            {
                return !m_bSave;
            }
        }
    }
}
