/*
 * Describes one piece of equipment: its slot type, its sub type, its defensive and magic
 * properties, and a sprite cut from the shared sprite sheet. The first constructor rebuilds an
 * item from known values and marks where it came from. The level constructor rolls a random item:
 * it chooses the slot and sub type, scales physical defense with the level through GetDefVal, and
 * may add element values through SetMagicProperties. The sprite and display name are fixed at
 * construction. Later reads of sprite, name and coin value only use that stored state.
 */
using Microsoft.Xna.Framework.Graphics;
using Renderer;
using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Weapons
{
    /// <summary>
    /// A piece of armor with its type, sub type, properties and sprite.
    /// </summary>
    public class PlayerArmor
    {
        private ArmorTypes m_ArmorType;
        private int m_iSubType;
        private PlayerData.ObjectProperties m_properties;
        private Renderer.RenderSprite m_sprite;
        private string m_name;

        /// <summary>
        /// Supplied by the caller of the first constructor and exposed through FromStorage;
        /// randomly made items always set it to false.
        /// </summary>
        private bool m_bFromStorage;

        /// <summary>
        /// Builds an item from known parts, using the properties object as passed, then picks the
        /// sprite and name from the type and sub type.
        /// </summary>
        public PlayerArmor(ArmorTypes type, int subType, PlayerData.ObjectProperties properties, bool fromStorage)
        {
            m_bFromStorage = fromStorage;

            m_ArmorType = type;
            m_iSubType = subType;
            m_properties = properties;

            m_sprite = GetArmorSprite(m_ArmorType, m_iSubType);
            m_name = GetNameInternal();
        }

        /// <summary>
        /// Random loot for a level. The level drives both the defense range and the strength of any
        /// magic values.
        /// </summary>
        public PlayerArmor(int level)
        {
            float randval = SceneRenderer.GetRand(0, 1);

            PlayerData.ObjectProperties properties = new PlayerData.ObjectProperties(null, null);
            // One roll splits into five bands of 0.2 each: chest, gloves, boots, shield, then ring
            // for anything from 0.8 up.
            if (randval < 0.2f)
            {
                m_ArmorType = ArmorTypes.ARMOR_CHEST;
                // The result is truncated to an int, and the same number sets both the defense
                // blend and the chest sprite variant.
                m_iSubType = (int)SceneRenderer.GetRandSqr(0, 8);

                // At level 50 with sub type 4, low = 5 + (int)12.5 = 17 and high = 13 + (int)20.5
                // = 33. The blend weight 4/8 then gives 25.
                int value = GetDefVal(5, 13, 30, 54, level, m_iSubType, 8);
                properties.SetProperty(PlayerData.AttackProperties.PHYSICAL, 0, value);
                SetMagicProperties(0.2f, 0.5f, level, properties);
            }
            else if (randval < 0.4f)
            {
                m_ArmorType = ArmorTypes.ARMOR_HANDS;
                m_iSubType = (int)SceneRenderer.GetRandSqr(0, 3);

                int value = GetDefVal(3, 5, 10, 20, level, m_iSubType, 3);
                properties.SetProperty(PlayerData.AttackProperties.PHYSICAL, 0, value);
                SetMagicProperties(0.2f, 0.3f, level, properties);
            }
            else if (randval < 0.6f)
            {
                m_ArmorType = ArmorTypes.ARMOR_BOOTS;
                m_iSubType = (int)SceneRenderer.GetRandSqr(0, 3);

                int value = GetDefVal(3, 5, 10, 20, level, m_iSubType, 3);
                properties.SetProperty(PlayerData.AttackProperties.PHYSICAL, 0, value);
                SetMagicProperties(0.2f, 0.3f, level, properties);
            }
            else if (randval < 0.8f)
            {
                m_ArmorType = ArmorTypes.ARMOR_SHIELD;
                m_iSubType = (int)SceneRenderer.GetRandSqr(0, 3);

                int value = GetDefVal(5, 8, 20, 26, level, m_iSubType, 3);
                properties.SetProperty(PlayerData.AttackProperties.PHYSICAL, 0, value);
                SetMagicProperties(0.2f, 0.3f, level, properties);
            }
            else
            {
                m_ArmorType = ArmorTypes.ARMOR_RING;
                m_iSubType = 0;

                // Rings carry no physical defense. With probability 1.0 the imbue check passes for
                // any roll up to 1, and rings get the largest strength factor.
                SetMagicProperties(1.0f, 0.6f, level, properties);
            }

            // Properties are assigned after the branches so that every slot shares one set of
            // property-building steps.
            m_properties = properties;

            m_bFromStorage = false;

            m_sprite = GetArmorSprite(m_ArmorType, m_iSubType);
            m_name = GetNameInternal();
        }

        /// <summary>
        /// With chance imbuedProbability, picks one magic type that always gets a value. Every
        /// other property index from 1 up to MAX_PROPERTY gets one only on its own 5% roll. When
        /// the first check fails, the properties are left as they are.
        /// </summary>
        private void SetMagicProperties(float imbuedProbability, float imbueStrengthFactor, int level, PlayerData.ObjectProperties properties)
        {
            float imbuedProbabilityCheck = SceneRenderer.GetRand(0, 1);
            if (imbuedProbabilityCheck <= imbuedProbability)
            {
                // The float roll is truncated to an int, so the chosen index comes from the low
                // end of the 1..5 range.
                int magicType = (int)SceneRenderer.GetRand(1, 5);

                for (int i = 1; i < (int)PlayerData.AttackProperties.MAX_PROPERTY; i++)
                {
                    if (i != magicType)
                    {
                        // Each index other than the chosen one gets an independent 5% chance, so
                        // an item may end up with several element values.
                        if (SceneRenderer.GetRand(0, 1) < 0.05f)
                        {
                            // The value is 1 plus a roll scaled by the strength factor; level / 4
                            // uses integer division. At level 40 with factor 0.5 the roll spans
                            // 0..20, and a roll of 12 gives 1 + 6 = 7.
                            int value = (int)(1 + SceneRenderer.GetRand(0, 10 + (level / 4)) * imbueStrengthFactor);
                            properties.SetProperty((PlayerData.AttackProperties)i, 0, value);
                        }
                    }
                    else
                    {
                        int value = (int)(1 + SceneRenderer.GetRand(0, 10 + (level / 4)) * imbueStrengthFactor);
                        properties.SetProperty((PlayerData.AttackProperties)i, 0, value);
                    }
                }
            }
        }

        /// <summary>
        /// Two-step linear interpolation. First, level / 100 moves the low and high bounds from
        /// their start values toward their end values; levels above 100 go past the end values.
        /// Then type / maxType blends from low to high.
        /// </summary>
        private int GetDefVal(int startLow, int startHigh, int endLow, int endHigh, int level, int type, int maxType)
        {
            float factor = level / 100.0f;

            int low = startLow + (int)(factor * (endLow - startLow));
            int high = startHigh + (int)(factor * (endHigh - startHigh));

            // With a type of 0 the result is exactly low. A larger type moves it toward high in
            // proportion, and the result is truncated to an int.
            return (int)((1 - (float)type / maxType) * low + ((float)type / maxType) * high);
        }

        public RenderSprite GetSprite()
        {
            return m_sprite;
        }

        public PlayerData.ObjectProperties Properties
        {
            get { return m_properties; }
        }

        public bool FromStorage
        {
            get { return m_bFromStorage; }
        }

        /// <summary>
        /// Price is a base of 10 plus the sum of the defense property values, truncated to an int.
        /// </summary>
        public int CoinValue()
        {
            int value = 0;

            if (m_ArmorType == ArmorTypes.ARMOR_CHEST)
            {
                value += 10;
            }
            else
            {
                value += 10;
            }

            // GetDefenseProperties is summed through LINQ, so both the physical value and the
            // magic values raise the price.
            value += (int)m_properties.GetDefenseProperties().Sum();

            return value;
        }

        public int SubType { get { return m_iSubType; } }
        public ArmorTypes Type { get { return m_ArmorType; } }

        #region rendering

        /// <summary>
        /// Updates the armor
        /// </summary>
        /// <param name="gameTime"></param>
        public void Update(TimeTracker gameTime)
        {

        }

        /// <summary>
        /// Draw
        /// </summary>
        /// <param name="gameTime"></param>
        public void Draw(TimeTracker gameTime)
        {
            m_sprite.Draw(gameTime);
        }

        /// <summary>
        /// Gets a sprite for this armor
        /// </summary>
        public static Renderer.RenderSprite GetArmorSprite(ArmorTypes type, int subType)
        {
            // Each type and sub type maps to its own region of the shared sheet. All of them use a
            // zero origin vector and the same 101f argument.
            switch (type)
            {
                case ArmorTypes.ARMOR_BOOTS:
                    switch(subType)
                    {
                        case 0: return SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(4, 507, 50, 45), new Vector2(), 101f);
                        case 1: return SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(63, 500, 47, 52), new Vector2(), 101f);
                        case 2: return SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(116, 501, 41, 52), new Vector2(), 101f);
                        // A sub type with no region of its own falls back to that slot's first
                        // variant rather than failing.
                        default: return SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(4, 507, 50, 45), new Vector2(), 101f);
                    }
                case ArmorTypes.ARMOR_CHEST:
                    switch(subType)
                    {
                        case 0: return SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(8, 345, 37, 45), new Vector2(), 101f);
                        case 1: return SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(47, 345, 36, 46), new Vector2(), 101f);
                        case 2: return SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(7, 393, 36, 46), new Vector2(), 101f);
                        case 3: return SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(86, 394, 36, 46), new Vector2(), 101f);
                        case 4: return SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(46, 395, 36, 46), new Vector2(), 101f);
                        case 5: return SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(86, 345, 36, 46), new Vector2(), 101f);
                        case 6: return SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(124, 345, 36, 46), new Vector2(), 101f);
                        case 7: return SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(125, 392, 36, 48), new Vector2(), 101f);
                        default: return SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(47, 345, 36, 46), new Vector2(), 101f);
                    }
                case ArmorTypes.ARMOR_HANDS:
                    switch (subType)
                    {
                        case 0: return SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(9, 555, 42, 55), new Vector2(), 101f);
                        case 1: return SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(60, 555, 42, 55), new Vector2(), 101f);
                        case 2: return SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(118, 555, 42, 55), new Vector2(), 101f);
                        default: return SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(9, 555, 42, 55), new Vector2(), 101f);
                    }
                case ArmorTypes.ARMOR_RING:
                    return SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(4, 446, 38, 38), new Vector2(), 101f);
                case ArmorTypes.ARMOR_SHIELD:
                    switch (subType)
                    {
                        case 0: return SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(135, 454, 43, 43), new Vector2(), 101f);
                        case 1: return SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(92, 454, 39, 39), new Vector2(), 101f);
                        case 2: return SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(47, 449, 34, 45), new Vector2(), 101f);
                        default: return SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(135, 454, 43, 43), new Vector2(), 101f);
                    }
                // Any type not listed falls back to the first shield region.
                default:
                    return SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(135, 454, 43, 43), new Vector2(), 101f);
            }
        }

        #endregion rendering

        #region images

        #region positioning

        /// <summary>
        /// The position of the armor sprite
        /// </summary>
        public Vector2 Position
        {
            // Position is not stored separately; reading or setting it goes straight to the sprite
            // used by Draw.
            get { return m_sprite.Position; }
            set { m_sprite.Position = value; }
        }

        #endregion

        #endregion

        public string GetName()
        {
            return m_name;
        }

        /// <summary>
        /// Called once from each constructor; the result is cached in m_name because the type never
        /// changes afterwards.
        /// </summary>
        private string GetNameInternal()
        {
            if (m_ArmorType == ArmorTypes.ARMOR_CHEST)
            {
                return "Chest";
            }
            else if (m_ArmorType == ArmorTypes.ARMOR_HANDS)
            {
                return "Gloves";
            }
            else if (m_ArmorType == ArmorTypes.ARMOR_BOOTS)
            {
                return "Boots";
            }
            else if (m_ArmorType == ArmorTypes.ARMOR_SHIELD)
            {
                return "Shield";
            }
            else if (m_ArmorType == ArmorTypes.ARMOR_RING)
            {
                return "Ring";
            }
            else
            {
                // Fallback for any type not listed above.
                return "Armor";
            }
        }
    }
}
