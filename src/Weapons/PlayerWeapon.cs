/*
 * Describes a player's sword or bow as an inventory item: a weapon type, a subtype index and an
 * ObjectProperties bag of attack values. The level-based constructors pick a subtype from level
 * tiers with random rolls, roll physical damage and maybe magic properties, then all construction
 * funnels into Initialize, which builds the scaled inventory sprite, the property visualizer and
 * the name. GenerateWeapon later turns the item into a combat Sword or Bow, reading per-subtype
 * lookup tables for timing, radius, range and cooldown. Subtypes past the base range (swords 15 to
 * 29, bows 8 to 15) are upgraded tiers that reuse the base tables through an offset, add damage
 * and use shifted sprite-sheet regions.
 */
using Renderer;
using System;
using System.Linq;
using System.Xml.Serialization;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using PlayerData;


namespace Weapons
{
    public class PlayerWeapon 
    {
        /// <summary>
        /// Either WEAP_SWORD or WEAP_BOW in every path that reaches Initialize from the level-based
        /// constructors; GetNameInternal and CoinValue treat any non-sword as a bow.
        /// </summary>
        private WeaponTypes m_WeaponType;
        /// <summary>
        /// Index into the lookup tables: swords 0 to 14 are base and 15 to 29 are upgraded copies
        /// of them; bows 0 to 7 are base and 8 to 15 upgraded.
        /// </summary>
        private int m_iSubType;
        private ObjectProperties m_properties;
        /// <summary>
        /// Inventory display sprite, shrunk in Initialize; GenerateWeapon requests a fresh,
        /// unscaled sprite for the combat weapon instead of reusing this one.
        /// </summary>
        private RenderSprite m_sprite;
        private ItemPropVisualizer m_vis;
        private bool m_bFromStorage;
        private bool m_bStarterWeap;
        /// <summary>
        /// Cached once by Initialize, so it must run after m_WeaponType is set.
        /// </summary>
        private string m_name;

        /// <summary>
        /// Rebuilds a weapon from explicit values with no random rolls.
        /// </summary>
        public PlayerWeapon(WeaponTypes type, int subType, ObjectProperties properties, bool fromStorage, bool starterWeap)
        {
            Initialize(type, subType, properties, fromStorage, starterWeap);
        }

        /// <summary>
        /// Levels cycle every 25: level % 25 of 0-4 gives subtype 0, 5-9 gives 13, 10-14 gives 7,
        /// 15-19 gives 8 and 20-24 gives 9, with the last branch catching every remaining
        /// non-negative value.
        /// </summary>
        public PlayerWeapon(int level)
            : base()
        {
            // construct a sword based on player level. Use this to display starter weapon
            int subType = 0;
            int toAdd = 0;
            int coins = 20;

            // Any level of 25 or more moves to the upgraded copy of the same subtype; levels 50
            // and above still add only 15.
            if (level >= 25)
                toAdd = 15;

            if ((level % 25) < 5)
            {
                subType = 0 + toAdd;
            }
            else if ((level % 25) < 10)
            {
                subType = 13 + toAdd;
            }
            else if ((level % 25) < 15)
            {
                subType = 7 + toAdd;
            }
            else if ((level % 25) < 20)
            {
                subType = 8 + toAdd;
            }
            else if ((level % 25) < 25)
            {
                subType = 9 + toAdd;
            }
            // Strips the upgrade offset so the coin table below is keyed by base subtype only; the
            // coins value becomes a fixed physical damage instead of a random roll.
            int baseSubType = subType - toAdd;
            switch (baseSubType)
            {
                case 0:
                    coins = 17;
                    break;
                case 1:
                    coins = 17;
                    break;
                case 2:
                    coins = 13;
                    break;
                case 3:
                    coins = 26;
                    break;
                case 13:
                    coins = 22;
                    break;
                case 14:
                    coins = 22;
                    break;
                case 4:
                    coins = 26;
                    break;
                case 6:
                    coins = 22;
                    break;
                case 7:
                    coins = 26;
                    break;
                case 10:
                    coins = 31;
                    break;
                case 8:
                    coins = 31;
                    break;
                case 12:
                    coins = 31;
                    break;
                case 5:
                    coins = 35;
                    break;
                case 9:
                    coins = 31;
                    break;
                case 11:
                    coins = 31;
                    break;
            }

            // Upgraded starter swords get extra damage, e.g. level 30: 30 % 25 = 5 gives subtype
            // 28, base 13, coins 22, then (25 + 22) / 0.9 = 52.2, truncated to 52.
            if (subType > baseSubType)
                coins = (int)((25 + coins) / 0.9f);

            ObjectProperties props = new ObjectProperties(null, null);
            props.SetProperty(AttackProperties.PHYSICAL, coins, 0f);

            // starterWeap is true here, which makes Draw render the item translucent.
            Initialize(WeaponTypes.WEAP_SWORD, subType, props, false, true);
        }
        /// <summary>
        /// Builds a randomly rolled drop for a level; only WEAP_SWORD and WEAP_BOW are handled.
        /// </summary>
        public PlayerWeapon(WeaponTypes type, int level) : base()
        {
            if (type == WeaponTypes.WEAP_SWORD)
            {
                int subType = 0;
                // randName chooses one of three subtypes within the level's tier; the switches map
                // only 0, 1 and 2, and any other value leaves subType at 0. At level 0 the roll's
                // range is narrowed to (0, 2).
                int randName = (int)SceneRenderer.GetRand(0, 3);
                if (level == 0)
                    randName = (int)SceneRenderer.GetRand(0, 2);
                int toAdd = 0;

                // Sword tiers cycle every 40 levels, and from level 40 on the subtype moves to the
                // upgraded range.
                if (level >= 40)
                    toAdd = 15;

                // Levels 0-3 of the cycle always use the lowest tier; non-upgraded levels 4-7 get
                // it half the time and otherwise fall to the next tier. Example: level 6 gives 1,
                // 0 or 2 on a win, else 14, 13 or 3; level 46 (46 % 40 = 6, toAdd 15) skips the
                // coin flip and yields 29, 28 or 18.
                if ((level % 40) < 4 ||
                    (toAdd == 0 && (level % 40) < 8 && SceneRenderer.GetRand(0f, 1.0f) < .5f))
                {
                    switch (randName)
                    {
                        case 0:
                            subType = 1 + toAdd;
                            break;
                        case 1:
                            subType = 0 + toAdd;
                            break;
                        case 2:
                            subType = 2 + toAdd;
                            break;
                    }
                }
                else if ((level % 40) < 16)
                {
                    switch (randName)
                    {
                        case 0:
                            subType = 14 + toAdd;
                            break;
                        case 1:
                            subType = 13 + toAdd;
                            break;
                        case 2:
                            subType = 3 + toAdd;
                            break;
                    }
                }
                else if ((level % 40) < 24)
                {
                    switch (randName)
                    {
                        case 0:
                            subType = 4 + toAdd;
                            break;
                        case 1:
                            subType = 7 + toAdd;
                            break;
                        case 2:
                            subType = 6 + toAdd;
                            break;
                    }
                }
                else if ((level % 40) < 32)
                {
                    switch (randName)
                    {
                        case 0:
                            subType = 12 + toAdd;
                            break;
                        case 1:
                            subType = 10 + toAdd;
                            break;
                        case 2:
                            subType = 8 + toAdd;
                            break;
                    }
                }
                else if ((level % 40) < 40)
                {
                    switch (randName)
                    {
                        case 0:
                            subType = 11 + toAdd;
                            break;
                        case 1:
                            subType = 9 + toAdd;
                            break;
                        case 2:
                            subType = 5 + toAdd;
                            break;
                    }
                }
                // Above level 80 the tier choice is discarded and the subtype is 15 plus a roll
                // between 0 and 15, landing in the upgraded range.
                if (level > 80)
                    subType = toAdd + (int)SceneRenderer.GetRand(0, toAdd);

                ObjectProperties properties = new ObjectProperties(null, null);
                // Physical damage is rolled from the subtype's range after the subtype is final,
                // so the level-80 reroll above is reflected in it.
                properties.SetProperty(AttackProperties.PHYSICAL, GetPhysicalDamage(type, subType, level), 0f);
                // Gives a 10% chance of extra magic properties.
                SetMagicProperties(.1f, level, properties);
                Initialize(type, subType, properties, false, false);
                return;
            }
            else if (type == WeaponTypes.WEAP_BOW)
            {
                int subType = 0;
                // Bows choose between two subtypes per tier.
                int randName = (int)SceneRenderer.GetRand(0, 2);
                int toAdd = 0;

                // Bow upgrades start at 40 levels and offset by 8, matching the 8 base bow
                // subtypes.
                if (level >= 40)
                    toAdd = 8;

                // Bow tiers are 10 levels wide within each 40-level cycle: 0-9, 10-19, 20-29 and
                // 30-39.
                if ((level % 40) < 10)
                {
                    switch (randName)
                    {
                        case 0:
                            subType = toAdd;
                            break;
                        case 1:
                            subType = 2 + toAdd;
                            break;
                    }
                }
                else if ((level % 40) < 20)
                {
                    switch (randName)
                    {
                        case 0:
                            subType = 1 + toAdd;
                            break;
                        case 1:
                            subType = 5 + toAdd;
                            break;
                    }
                }
                else if ((level % 40) < 30)
                {
                    switch (randName)
                    {
                        case 0:
                            subType = 6 + toAdd;
                            break;
                        case 1:
                            subType = 3 + toAdd;
                            break;
                    }
                }
                else if ((level % 40) < 40)
                {
                    switch (randName)
                    {
                        case 0:
                            subType = 7 + toAdd;
                            break;
                        case 1:
                            subType = 4 + toAdd;
                            break;
                    }
                }
                // Above level 80 the subtype becomes 8 plus a roll between 0 and 8, within the
                // upgraded bow range.
                if (level > 80)
                    subType = toAdd + (int)SceneRenderer.GetRand(0, toAdd);

                ObjectProperties properties = new ObjectProperties(null, null);
                properties.SetProperty(AttackProperties.PHYSICAL, GetPhysicalDamage(type, subType, level), 0f);
                SetMagicProperties(.1f, level, properties);
                Initialize(type, subType, properties, false, false);
            }
        }
        /// <summary>
        /// With probability imbuedProbability, imbues magic: one index from the (1, 5) roll always
        /// gets a value, and every other property index from 1 up to MAX_PROPERTY gets one
        /// independently with a 5% chance. Index 0 is never touched by the loop.
        /// </summary>
        private void SetMagicProperties(float imbuedProbability, int level, ObjectProperties properties)
        {
            float prob = SceneRenderer.GetRand(0, 1.0f);
            if (prob <= imbuedProbability)
            {
                int propToImbue = (int)SceneRenderer.GetRand(1, 5);
                for (int j = 1; j < (int)AttackProperties.MAX_PROPERTY; j++)
                {
                    if (propToImbue != j)
                    {
                        float ranVal = SceneRenderer.GetRand(0.0f, 1.0f);
                        if (ranVal < .05f)
                        {
                            // Amounts grow with level: at level 40 the roll is 1 plus a value
                            // between 0 and 20.
                            int amtToGive = (int)(1 + SceneRenderer.GetRand(0, 10 + (level / 4)));
                            // VAMPIRE ignores the level and uses a squared-distribution roll capped
                            // near 10.
                            if ((int)AttackProperties.VAMPIRE == j)
                                amtToGive = (int)(1 + SceneRenderer.GetRandSqr(0, 9));
                            properties.SetProperty((AttackProperties)j, amtToGive, 0f);
                        }
                    }
                    else
                    {
                        // The guaranteed property uses the same amount formula, including the
                        // VAMPIRE override, as the chance-based ones.
                        int amtToGive = (int)(1 + SceneRenderer.GetRand(0, 10 + (level / 4)));
                        if ((int)AttackProperties.VAMPIRE == j)
                            amtToGive = (int)(1 + SceneRenderer.GetRandSqr(0, 9));
                        properties.SetProperty((AttackProperties)j, amtToGive, 0f);
                    }
                }
            }
        }
        /// <summary>
        /// Returns a rolled physical damage for a type and subtype; the level argument is passed
        /// through recursion but not read by the shown formulas. Sword subtypes not matched below
        /// return 0.
        /// </summary>
        public int GetPhysicalDamage(WeaponTypes type, int subType, int level)
        {
            if (type == WeaponTypes.WEAP_SWORD)
            {
                switch (subType)
                {
                    // Base swords roll from a squared distribution in the subtype's range, then
                    // take 90% of it.
                    case 0: return (int)(SceneRenderer.GetRandSqr(20, 30) * .9f);
                    case 2: return (int)(SceneRenderer.GetRandSqr(15, 30) * .9f);
                    case 1: return (int)(SceneRenderer.GetRandSqr(20, 25) * .9f);
                    case 3: return (int)(SceneRenderer.GetRandSqr(30, 40) * .9f);
                    case 13: return (int)(SceneRenderer.GetRandSqr(25, 35) * .9f);
                    case 14: return (int)(SceneRenderer.GetRandSqr(25, 35) * .9f);
                    case 4: return (int)(SceneRenderer.GetRandSqr(30, 50) * .9f);
                    case 6: return (int)(SceneRenderer.GetRandSqr(25, 40) * .9f);
                    case 7: return (int)(SceneRenderer.GetRandSqr(30, 45) * .9f);
                    case 10: return (int)(SceneRenderer.GetRandSqr(35, 60) * .9f);
                    case 8: return (int)(SceneRenderer.GetRandSqr(35, 50) * .9f);
                    case 12: return (int)(SceneRenderer.GetRandSqr(35, 55) * .9f);
                    case 5: return (int)(SceneRenderer.GetRandSqr(40, 60) * .9f);
                    case 9: return (int)(SceneRenderer.GetRandSqr(35, 55) * .9f);
                    case 11: return (int)(SceneRenderer.GetRandSqr(35, 55) * .9f);
                }
                // Upgraded swords divide the base roll by 0.9, undoing most of the 90% cut, then
                // add 25. Example: subtype 18 maps to base 3; a roll of 35 gives 31, then 31 / 0.9
                // = 34.4, truncated to 34, plus 25 = 59.
                if (subType >= 15 && subType < 30)
                    return 25 + (int)(GetPhysicalDamage(type, subType - 15, level) / 0.9f);
            }
            else if (type == WeaponTypes.WEAP_BOW)
            {
                switch (subType)
                {
                    // Bow rolls are not scaled by 0.9 as sword rolls are.
                    case 0: return (int)SceneRenderer.GetRandSqr(15, 25);
                    case 1: return (int)SceneRenderer.GetRandSqr(25, 35);
                    case 6: return (int)SceneRenderer.GetRandSqr(30, 40);
                    case 7: return (int)SceneRenderer.GetRandSqr(30, 45);
                    case 2: return (int)SceneRenderer.GetRandSqr(25, 35);
                    case 5: return (int)SceneRenderer.GetRandSqr(35, 45);
                    case 3: return (int)SceneRenderer.GetRandSqr(45, 55);
                    case 4: return (int)SceneRenderer.GetRandSqr(55, 65);
                    default:
                        // Upgraded bows 8-11 add 25 to base bows 0-3, while 12-15 add 40 to base
                        // bows 4-7.
                        if (subType >= 8 && subType < 12)
                            return 25 + GetPhysicalDamage(type, subType - 8, level);
                        else
                            return 40 + GetPhysicalDamage(type, subType - 8, level);
                }
            }
            return 0;
        }
        /// <summary>
        /// Every constructor ends here. The sprite is fetched before scaling, and m_WeaponType is
        /// set before the name is derived, since GetNameInternal reads it.
        /// </summary>
        public void Initialize(WeaponTypes type, int subType, ObjectProperties properties, bool fromStorage, bool starterWeap)
        {
            m_WeaponType = type;
            m_iSubType = subType;
            m_properties = properties;
            m_sprite = GetWeaponSprite(m_WeaponType, m_iSubType);
            // Caps the sprite height at 60: a 128-tall sprite is scaled by 60/128 = 0.469, while a
            // 38-tall one keeps factor 1 and is left unchanged.
            float scaleFactor = Math.Min(1f, 60f / m_sprite.SurfaceScale.Y);
            m_sprite.SurfaceScale *= scaleFactor;
            // The visualizer is built from the same properties object that m_properties holds.
            m_vis = new ItemPropVisualizer(properties);
            m_bFromStorage = fromStorage;
            m_bStarterWeap = starterWeap;
            m_name = GetNameInternal();
        }
        public ObjectProperties Properties
        {
            get
            {
                return m_properties;
            }
        }
        public bool FromStorage
        {
            get
            {
                return m_bFromStorage;
            }
        }
        public bool StarterWeapon
        {
            get
            {
                return m_bStarterWeap;
            }
        }
        /// <summary>
        /// Sell value: 20 for a sword or 10 otherwise, plus the truncated sum of all values
        /// returned by GetAttackProperties.
        /// </summary>
        public int CoinValue()
        {
            int toRet = 0;
            if (m_WeaponType == WeaponTypes.WEAP_SWORD)
                toRet += 20;
            else
                toRet += 10;
            toRet += (int)m_properties.GetAttackProperties().Sum();
            return toRet;
        }
        public int SubType
        {
            get
            {
                return m_iSubType;
            }
        }
        public WeaponTypes Type
        {
            get
            {
                return m_WeaponType;
            }
        }
        public RenderSprite GetSprite()
        {
            return m_sprite;
        }
        public string GetName()
        {
            return m_name;
        }
        /// <summary>
        /// Any type other than WEAP_SWORD is named "Bow".
        /// </summary>
        private string GetNameInternal()
        {
            if (m_WeaponType == WeaponTypes.WEAP_SWORD)
                return "Sword";
            return "Bow";
        }
        /// <summary>
        /// Swing duration per sword subtype; upgraded subtypes 15-29 reuse their base entry and any
        /// other subtype returns 0.
        /// </summary>
        public int GetSwordAttackTime(int subType)
        {
            switch (subType)
            {
                case 0: return 200;
                case 2: return 100;
                case 1: return 150;
                case 3: return 300;
                case 13: return 200;
                case 14: return 150;
                case 4: return 300;
                case 6: return 200;
                case 7: return 200;
                case 10: return 400;
                case 8: return 200;
                case 12: return 150;
                case 5: return 230;
                case 9: return 200;
                case 11: return 160;
            }
            if (subType >= 15 && subType < 30)
                return GetSwordAttackTime(subType - 15);
            return 0;
        }
        /// <summary>
        /// Every entry here is larger than the matching GetSwordAttackTime entry, e.g. subtype 3
        /// swings for 300 out of 800; keep that order when editing since the wait includes the
        /// swing.
        /// </summary>
        public int GetSwordWaitTime(int subType)
        {
            // get total delay between swings in milliseconds
            // wait times include the attack time!
            switch (subType)
            {
                case 0: return 300;
                case 2: return 150;
                case 1: return 200;
                case 3: return 800;
                case 13: return 300;
                case 14: return 230;
                case 4: return 400;
                case 6: return 250;
                case 7: return 300;
                case 10: return 1000;
                case 8: return 300;
                case 12: return 200;
                case 5: return 340;
                case 9: return 300;
                case 11: return 250;
            }
            if (subType >= 15 && subType < 30)
                return GetSwordWaitTime(subType - 15);
            return 0;
        }
        /// <summary>
        /// Reach value handed to Sword; upgraded subtypes share the base radius, and unknown ones
        /// get 0.
        /// </summary>
        public float GetSwordRadius(int subType)
        {
            switch (subType)
            {
                case 0: return 1.2f;
                case 1: return 1.0f;
                case 2: return 0.6f;
                case 3: return 1.7f;
                case 13: return 1.2f;
                case 14: return 1.0f;
                case 4: return 1.6f;
                case 6: return 0.7f;
                case 7: return 1.4f;
                case 10: return 1.9f;
                case 8: return 1.3f;
                case 12: return 1.5f;
                case 5: return 1.4f;
                case 9: return 1.2f;
                case 11: return 0.9f;
            }
            if (subType >= 15 && subType < 30)
                return GetSwordRadius(subType - 15);
            return 0f;
        }
        /// <summary>
        /// Base bows 0, 1, 6 and 7 reach 400 and the rest 650; upgraded bows 8-15 recurse to the
        /// same base value with no bonus.
        /// </summary>
        public float GetArrowRange(int subType)
        {
            switch (subType)
            {
                case 0: return 400f;
                case 1: return 400f;
                case 6: return 400f;
                case 7: return 400f;
                case 2: return 650f;
                case 5: return 650f;
                case 3: return 650f;
                case 4: return 650f;
            }
            return GetArrowRange(subType - 8);
        }
        /// <summary>
        /// Every subtype shoots at the same speed; the parameter is not read.
        /// </summary>
        public float GetArrowSpeed(int subType)
        {
            return 1800;
        }
        /// <summary>
        /// Like GetArrowRange, upgraded bows take the base bow's cooldown by subtracting 8.
        /// </summary>
        public int GetBowCooldown(int subType)
        {
            switch (subType)
            {
                case 0: return 500;
                case 1: return 500;
                case 6: return 430;
                case 7: return 360;
                case 2: return 800;
                case 5: return 800;
                case 3: return 800;
                case 4: return 800;
            }
            return GetBowCooldown(subType - 8);
        }
        /// <summary>
        /// Binds the properties to the player, then builds the combat weapon using the subtype's
        /// table values and a fresh sprite rather than the scaled inventory one.
        /// </summary>
        public Weapon GenerateWeapon(Player p)
        {
            m_properties.SetPlayerOwner(p);
            RenderSprite sprite;
            switch(m_WeaponType)
            {
                case WeaponTypes.WEAP_SWORD:
                    sprite = GetWeaponSprite(m_WeaponType, m_iSubType);
                    int attackTime = GetSwordAttackTime(m_iSubType);
                    int waitTime = GetSwordWaitTime(m_iSubType);
                    float radius = GetSwordRadius(m_iSubType);
                    // The sword's length argument is the unscaled sprite's SurfaceScale.Y plus 16.
                    return new Sword(m_properties, sprite, (int)sprite.SurfaceScale.Y + 16, radius, attackTime, waitTime);
                case WeaponTypes.WEAP_BOW:
                    sprite = GetWeaponSprite(m_WeaponType, m_iSubType);
                    // Shifts the bow sprite's origin before it is handed to Bow.
                    sprite.Origin = new Vector2(0f, -20f);
                    // Sheet region used for the arrow image, passed with the same sheet name to
                    // Bow.
                    Rectangle arrows = new Rectangle(998, 78, 13, 44);
                    return new Bow(m_properties, sprite, "images/fullspritesheet", arrows, GetArrowRange(m_iSubType), GetArrowSpeed(m_iSubType), GetBowCooldown(m_iSubType));
            }
            // Fallback for a type neither case handles: reuses the inventory sprite's page and
            // fixed sword stats.
            sprite = SpriteManager.GetSprite(m_sprite.GetSpriteImage().GetSpritePage().Name, new Vector2(), DepthConsts.WEAPON_DEPTH); 
            return new Sword(m_properties, sprite, 120, 1.2f, 200, 300);
        }
        public void Update(TimeTracker gameTime, bool spawnParticles)
        {
        }
        /// <summary>
        /// Starter weapons are drawn translucent; the alpha values are set again on every draw.
        /// </summary>
        public void Draw(TimeTracker gameTime, bool drawText)
        {
            if (StarterWeapon)
            {
                m_sprite.Alpha = .5f;
                m_vis.Alpha = .6f;
            }
            m_sprite.Draw(gameTime);
            m_vis.Draw(gameTime, drawText);
        }
        /// <summary>
        /// Static so callers can get a weapon image without an instance. Each subtype maps to a
        /// fixed region of the shared sprite sheet, and upgraded subtypes reuse the base region
        /// layout shifted by bonusPos.
        /// </summary>
        public static RenderSprite GetWeaponSprite(WeaponTypes type, int subType)
        {
            Vector2 bonusPos = new Vector2();
            // The offset is zero for base subtypes, so the base cases below never depend on it.
            if (subType > 14 && type == WeaponTypes.WEAP_SWORD)
                bonusPos = new Vector2(500, 320);
            else if (subType > 7 && type == WeaponTypes.WEAP_BOW)
                bonusPos = new Vector2(820, -50);
            switch (type)
            {
                case WeaponTypes.WEAP_SWORD:
                    switch (subType)
                    {
                        case 0: return SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(0, 0, 27, 72), new Vector2(), DepthConsts.WEAPON_DEPTH);
                        case 1: return SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(31, 0, 33, 128), new Vector2(), DepthConsts.WEAPON_DEPTH);
                        case 2: return SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(68, 0, 16, 38), new Vector2(), DepthConsts.WEAPON_DEPTH);
                        case 3: return SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(87, 0, 28, 120), new Vector2(), DepthConsts.WEAPON_DEPTH);
                        case 4: return SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(115, 0, 42, 65), new Vector2(), DepthConsts.WEAPON_DEPTH);
                        case 5: return SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(162, 0, 25, 85), new Vector2(), DepthConsts.WEAPON_DEPTH);
                        case 6: return SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(192, 0, 19, 123), new Vector2(), DepthConsts.WEAPON_DEPTH);
                        case 7: return SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(215, 0, 23, 88), new Vector2(), DepthConsts.WEAPON_DEPTH);
                        case 8: return SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(241, 0, 15, 81), new Vector2(), DepthConsts.WEAPON_DEPTH);
                        case 9: return SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(259, 0, 25, 84), new Vector2(), DepthConsts.WEAPON_DEPTH);
                        case 10: return SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(287, 0, 26, 116), new Vector2(), DepthConsts.WEAPON_DEPTH);
                        case 11: return SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(317, 0, 19, 69), new Vector2(), DepthConsts.WEAPON_DEPTH);
                        case 12: return SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(340, 0, 21, 48), new Vector2(), DepthConsts.WEAPON_DEPTH);
                        case 13: return SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(366, 0, 25, 90), new Vector2(), DepthConsts.WEAPON_DEPTH);
                        case 14: return SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(394, 3, 20, 65), new Vector2(), DepthConsts.WEAPON_DEPTH);
                            // 15-29
                        case 15: return SpriteManager.GetSprite("images/fullspritesheet", new Rectangle((int)bonusPos.X, (int)bonusPos.Y, 27, 72), new Vector2(), DepthConsts.WEAPON_DEPTH);
                        case 16: return SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(31 + (int)bonusPos.X, (int)bonusPos.Y, 33, 128), new Vector2(), DepthConsts.WEAPON_DEPTH);
                        case 17: return SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(68 + (int)bonusPos.X, (int)bonusPos.Y, 16, 38), new Vector2(), DepthConsts.WEAPON_DEPTH);
                        case 18: return SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(87 + (int)bonusPos.X, (int)bonusPos.Y, 28, 120), new Vector2(), DepthConsts.WEAPON_DEPTH);
                        case 19: return SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(115 + (int)bonusPos.X, (int)bonusPos.Y, 42, 65), new Vector2(), DepthConsts.WEAPON_DEPTH);
                        case 20: return SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(162 + (int)bonusPos.X, (int)bonusPos.Y, 25, 85), new Vector2(), DepthConsts.WEAPON_DEPTH);
                        case 21: return SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(192 + (int)bonusPos.X, (int)bonusPos.Y, 19, 123), new Vector2(), DepthConsts.WEAPON_DEPTH);
                        case 22: return SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(215 + (int)bonusPos.X, (int)bonusPos.Y, 23, 88), new Vector2(), DepthConsts.WEAPON_DEPTH);
                        case 23: return SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(241 + (int)bonusPos.X, (int)bonusPos.Y, 15, 81), new Vector2(), DepthConsts.WEAPON_DEPTH);
                        case 24: return SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(259 + (int)bonusPos.X, (int)bonusPos.Y, 25, 84), new Vector2(), DepthConsts.WEAPON_DEPTH);
                        case 25: return SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(287 + (int)bonusPos.X, (int)bonusPos.Y, 26, 116), new Vector2(), DepthConsts.WEAPON_DEPTH);
                        case 26: return SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(317 + (int)bonusPos.X, (int)bonusPos.Y, 19, 69), new Vector2(), DepthConsts.WEAPON_DEPTH);
                        case 27: return SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(340 + (int)bonusPos.X, (int)bonusPos.Y, 21, 48), new Vector2(), DepthConsts.WEAPON_DEPTH);
                        case 28: return SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(366 + (int)bonusPos.X, (int)bonusPos.Y, 25, 90), new Vector2(), DepthConsts.WEAPON_DEPTH);
                        case 29: return SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(394 + (int)bonusPos.X, 3 + (int)bonusPos.Y, 20, 65), new Vector2(), DepthConsts.WEAPON_DEPTH);
                    }
                    // A sword subtype outside 0-29 breaks out here and falls to the quickSword
                    // image at the end.
                    break;
                case WeaponTypes.WEAP_BOW:
                    // Bow regions are stacked down the sheet starting at y = initCoords, each case
                    // adding its own row offset.
                    int initCoords = 140;
                    switch (subType)
                    {
                        case 0: return SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(0, initCoords, 58, 19), new Vector2(), DepthConsts.WEAPON_DEPTH);
                        case 1: return SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(0, initCoords + 22, 48, 18), new Vector2(), DepthConsts.WEAPON_DEPTH);
                        case 2: return SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(0, initCoords + 41, 70, 15), new Vector2(), DepthConsts.WEAPON_DEPTH);
                        case 3: return SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(0, initCoords + 56, 90, 19), new Vector2(), DepthConsts.WEAPON_DEPTH);
                        case 4: return SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(0, initCoords + 76, 132, 18), new Vector2(), DepthConsts.WEAPON_DEPTH);
                        case 5: return SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(0, initCoords + 101, 78, 19), new Vector2(), DepthConsts.WEAPON_DEPTH);
                        case 6: return SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(0, initCoords + 122, 34, 37), new Vector2(), DepthConsts.WEAPON_DEPTH);
                        case 7: return SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(0, initCoords + 162, 48, 34), new Vector2(), DepthConsts.WEAPON_DEPTH);
                            // 8-15
                        case 8: return SpriteManager.GetSprite("images/fullspritesheet", new Rectangle((int)bonusPos.X, initCoords + (int)bonusPos.Y, 58, 19), new Vector2(), DepthConsts.WEAPON_DEPTH);
                        case 9: return SpriteManager.GetSprite("images/fullspritesheet", new Rectangle((int)bonusPos.X, initCoords + 22 + (int)bonusPos.Y, 48, 18), new Vector2(), DepthConsts.WEAPON_DEPTH);
                        case 10: return SpriteManager.GetSprite("images/fullspritesheet", new Rectangle((int)bonusPos.X, initCoords + 41 + (int)bonusPos.Y, 70, 15), new Vector2(), DepthConsts.WEAPON_DEPTH);
                        case 11: return SpriteManager.GetSprite("images/fullspritesheet", new Rectangle((int)bonusPos.X, initCoords + 56 + (int)bonusPos.Y, 90, 19), new Vector2(), DepthConsts.WEAPON_DEPTH);
                        case 12: return SpriteManager.GetSprite("images/fullspritesheet", new Rectangle((int)bonusPos.X, initCoords + 76 + (int)bonusPos.Y, 132, 18), new Vector2(), DepthConsts.WEAPON_DEPTH);
                        case 13: return SpriteManager.GetSprite("images/fullspritesheet", new Rectangle((int)bonusPos.X, initCoords + 101 + (int)bonusPos.Y, 78, 19), new Vector2(), DepthConsts.WEAPON_DEPTH);
                        case 14: return SpriteManager.GetSprite("images/fullspritesheet", new Rectangle((int)bonusPos.X, initCoords + 122 + (int)bonusPos.Y, 34, 37), new Vector2(), DepthConsts.WEAPON_DEPTH);
                        case 15: return SpriteManager.GetSprite("images/fullspritesheet", new Rectangle((int)bonusPos.X, initCoords + 162 + (int)bonusPos.Y, 48, 34), new Vector2(), DepthConsts.WEAPON_DEPTH);
                        // Bow subtypes outside 0-15 get a separate quickBow image.
                        default: return SpriteManager.GetSprite("images/units/quickBow", new Vector2(), DepthConsts.WEAPON_DEPTH);
                    }
            }
            // Reached by out-of-range sword subtypes and by any type other than sword or bow.
            return SpriteManager.GetSprite("images/units/quickSword", new Vector2(), DepthConsts.WEAPON_DEPTH);
        }
        /// <summary>
        /// Setting moves the sprite and visualizer together so the text stays with the image; the
        /// getter reads the sprite only. Both need Initialize to have run, since m_sprite and m_vis
        /// are set there.
        /// </summary>
        public Vector2 Position
        {
            set
            {
                m_sprite.Position = value;
                m_vis.SetPosition(value);
            }
            get
            {
                return m_sprite.Position;
            }
        }
        /// <summary>
        /// Delegates to the visualizer built from this weapon's properties.
        /// </summary>
        public int TextCount()
        {
            return m_vis.TextCount();
        }
    }
}
