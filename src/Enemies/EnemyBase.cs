/*
 * Holds the shared rules for enemies: health, damage by attack type from an attacker's
 * ObjectProperties, ice and poison timers, damage credit per player, and loot rewards. Damage
 * turns attack minus defense into health loss for each type, then adds freeze time, vampire
 * healing, poison and credit. Update later syncs sprites to physics blocks and counts down ice and
 * poison, and poison can kill and call Death. m_lBlock and m_lSprCharacter are paired by index,
 * and m_DmgParticleSpawner is used but not created here, so all three must be set up before Update
 * or Damage runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Physics;
using Renderer;
using Microsoft.Xna.Framework;
using PlayerData;
using Weapons;

namespace Enemies
{
    public abstract class EnemyBase
    {
        /// <summary>
        /// Poison deals one tick of damage each time more than this many milliseconds have built
        /// up.
        /// </summary>
        private const int POISON_ITER = 200;
        protected List<PhysicalRepresentation> m_lBlock; //These are the physical objects that comprise the enemy
        protected List<RenderSprite> m_lSprCharacter; //visual representation of character - may be distinct from phisics objects for good looking collision detection
        private float m_fHealth;
        private float m_fStartingHealth;
        protected ObjectProperties m_properties;
        /// <summary>
        /// Milliseconds of poison left. Together with m_fPoisonDamage, which is damage per second,
        /// it gives the poison still owed, which a new poison must beat.
        /// </summary>
        protected int m_iPoisonTimer;
        protected float m_fPoisonDamage;
        /// <summary>
        /// Milliseconds of freeze left. It can drop below zero after thawing, and ApplyFreeze
        /// treats that as zero.
        /// </summary>
        protected int m_iIceTimer;

        protected const float FREEZE_MOD = .5f;
        protected int m_iPoisonIterTimer;
        protected float m_fCost;
        protected int m_iLevel;
        private bool m_bEnabled;
        private bool m_bVisible;
        /// <summary>
        /// Damage dealt so far by each controller id 0–3, with m_Players holding the matching
        /// player, used to choose who gets loot.
        /// </summary>
        private float[] m_fPlayerDamages;
        private Player[] m_Players;
        private Player m_poisoner;
        /// <summary>
        /// Tile coordinates, not world units, refreshed by UpdateHomeTile.
        /// </summary>
        protected Vector2 m_vHomeTile;
        protected CharacterParticleSpawner m_DmgParticleSpawner;
        public EnemyBase()
        {
            InitializeBase();
        }
        /// <summary>
        /// Resets every field to defaults: level 0, cost 1, 30 health, no status effects, enabled
        /// and visible, and no damage credit.
        /// </summary>
        public void InitializeBase()
        {
            m_iLevel = 0;
            m_fCost = 1;
            m_lSprCharacter = new List<RenderSprite>();
            m_lBlock = new List<PhysicalRepresentation>();
            m_fHealth = 30;
            m_fStartingHealth = 30;
            m_properties = new ObjectProperties(null, this);
            m_iPoisonTimer = 0;
            m_fPoisonDamage = 0;
            m_iPoisonIterTimer = 0;
            m_iIceTimer = 0;
            m_bEnabled = true;
            m_bVisible = true;
            m_fPlayerDamages = new float[4];
            m_fPlayerDamages[0] = 0;
            m_fPlayerDamages[1] = 0;
            m_fPlayerDamages[2] = 0;
            m_fPlayerDamages[3] = 0;
            m_Players = new Player[4];
            m_poisoner = null;
            m_vHomeTile = new Vector2();
        }
        public ObjectProperties GetProperties()
        {
            return m_properties;
        }
        public List<PhysicalRepresentation> GetPhysicsObjects()
        {
            return m_lBlock;
        }

        public float Health
        {
            get { return m_fHealth; }
            // Assigning here also overwrites the starting health, while damage and healing change
            // m_fHealth directly.
            set 
            { 
                m_fHealth = value; 
                m_fStartingHealth = value;
            }
        }
        
        /// <summary>
        /// Returns the health actually lost, counting only down to zero. With 5 health and 8 damage
        /// the result is 5, and once health is at or below zero further hits return 0. Zero or
        /// negative amounts change nothing.
        /// </summary>
        private float ApplyBasicDamage(float amount)
        {
            if (amount > 0)
            {
                float old = m_fHealth;
                m_fHealth -= amount;
                return Math.Max(0, old) - Math.Max(0, m_fHealth);
            }
            return 0;
        }

        /// <summary>
        /// Attack minus defense for one property. Physical attacks always deal at least a fifth of
        /// the attack, so attack 10 against defense 12 gives max(2, -2) = 2. Other types can go
        /// negative, and ApplyBasicDamage then ignores them.
        /// </summary>
        private float GetDamage(ObjectProperties attacker, AttackProperties property)
        {
            if(property == AttackProperties.PHYSICAL)
                return Math.Max(attacker.GetAttackProperty(property) * .2f, attacker.GetAttackProperty(property) - m_properties.GetDefenseProperty(property));
            return attacker.GetAttackProperty(property) - m_properties.GetDefenseProperty(property);
        }

        /// <summary>
        /// Adds timer milliseconds of freeze, restarting from zero if the timer had gone negative,
        /// and caps the total at 5000 ms.
        /// </summary>
        private void ApplyFreeze(int timer)
        {
            if (m_iIceTimer < 0)
                m_iIceTimer = timer;
            else
                m_iIceTimer += timer;
            m_iIceTimer = Math.Min(5000, m_iIceTimer);
            if (m_iIceTimer > 0)
                m_DmgParticleSpawner.SetIce(1f);
        }
        /// <summary>
        /// Credits val to the player's controller slot; the id must be 0–3 to fit the four-entry
        /// arrays.
        /// </summary>
        private void RegisterDamages(Player p, float val)
        {
            m_fPlayerDamages[p.GetControllerId()] += val;
            m_Players[p.GetControllerId()] = p;
        }

        /// <summary>
        /// A new poison replaces the current one only if its damage beats what is left. 2000 ms at
        /// 3 per second leaves 6, so damage 10 restarts a 5000 ms poison at 2 per second, while
        /// damage 5 is dropped.
        /// </summary>
        private void HandlePoisoning(ObjectProperties properties)
        {
            int duration = 5000;
            float damage = GetDamage(properties, AttackProperties.POISON);
            if ((m_iPoisonTimer / 1000f) * m_fPoisonDamage < damage)
            {
                m_poisoner = properties.GetPlayerOwner();
                m_iPoisonTimer = duration;
                m_iPoisonIterTimer = 0;
                m_fPoisonDamage = damage / (duration / 1000f);
                m_DmgParticleSpawner.SetPoison(1f);
            }
        }

        /// <summary>
        /// Types are applied in turn, so once health reaches zero the later types return 0 and earn
        /// no credit or healing. Ice health lost becomes freeze time, vampire health lost heals the
        /// attacker's owner tenfold, and the summed loss is credited to that owner. Death is not
        /// triggered here.
        /// </summary>
        public virtual void Damage(ObjectProperties properties)
        {
            float physDamage = ApplyBasicDamage(GetDamage(properties, AttackProperties.PHYSICAL));
            float fireDamage = ApplyBasicDamage(1.3f*GetDamage(properties, AttackProperties.FIRE));
            float iceDamage = ApplyBasicDamage(GetDamage(properties, AttackProperties.ICE));
            ApplyFreeze((int)(iceDamage * 500)); //Convert so that 2 damage = 1 second
            float vampDamage = ApplyBasicDamage(GetDamage(properties, AttackProperties.VAMPIRE));
            properties.GetPlayerOwner().Heal(vampDamage*10);
            HandlePoisoning(properties);
            RegisterDamages(properties.GetPlayerOwner(), physDamage + fireDamage + iceDamage + vampDamage);
        }

        /// <summary>
        /// The strict comparison sends ties to the lowest controller id. With no damage recorded it
        /// returns slot 0, which is null unless that player registered damage.
        /// </summary>
        public Player MaxDamagingPlayer()
        {
            int iMax = 0;
            for (int i = 0; i < 4; i++)
            {
                if (m_fPlayerDamages[iMax] < m_fPlayerDamages[i])
                    iMax = i;
            }
            return m_Players[iMax];
        }

        /// <summary>
        /// There is no upper limit, so healing can go past the starting health.
        /// </summary>
        public void Heal(float f)
        {
            m_fHealth += f;
        }

        /// <summary>
        /// Counts the freeze down by elapsed time. On the update where it runs out, it clears the
        /// ice particles and sets every sprite back to white.
        /// </summary>
        private void IceUpdate(TimeTracker gameTime)
        {
            if (IsFrozen())
            {
                m_iIceTimer -= gameTime.ElapsedMilli;
                if (!IsFrozen())
                {
                    m_DmgParticleSpawner.SetIce(0);
                    foreach (var spr in m_lSprCharacter)
                        spr.Color = Color.White;
                }
            }
        }

        /// <summary>
        /// At most one tick fires per update, and each deals a fifth of the per-second rate, so
        /// five ticks a second add up to that rate. Leftover time carries over in
        /// m_iPoisonIterTimer. Poison can kill, so this path calls Death itself.
        /// </summary>
        private void PoisonUpdate(TimeTracker gameTime)
        {
            if (IsPoisoned())
            {
                m_iPoisonTimer -= gameTime.ElapsedMilli;
                m_iPoisonIterTimer += gameTime.ElapsedMilli;
                if (m_iPoisonIterTimer > POISON_ITER)
                {
                    m_iPoisonIterTimer -= POISON_ITER;
                    float dmg = ApplyBasicDamage(m_fPoisonDamage * .2f);
                    RegisterDamages(m_poisoner, dmg);
                }
                if (!IsPoisoned())
                {
                    m_DmgParticleSpawner.SetPoison(0);
                    m_iPoisonIterTimer = 0;
                }
                if (!IsAlive())
                {
                    Death();
                }
            }
        }
        public virtual void Death()
        {

        }
        /// <summary>
        /// Sprite i follows block i, so there must be at least as many sprites as blocks. Syncing
        /// happens only while enabled, and status effects only while alive. A dead enemy stops
        /// ticking poison, so this path calls Death at most once.
        /// </summary>
        public virtual void Update(TimeTracker gameTime)
        {
            if (Enabled)
            {
                for (int i = 0; i < m_lBlock.Count; i++)
                {
                    //This function copies the physical representation and sprite position.
                    //Child classes can redirect or add to this functionality
                    m_lSprCharacter[i].Position = m_lBlock[i].Position;
                    m_lSprCharacter[i].Rotation = m_lBlock[i].Rotation;
                }
                UpdateHomeTile();
            }
            if (IsAlive())
            {
                IceUpdate(gameTime);
                PoisonUpdate(gameTime);
            }
        }

        protected void UpdateHomeTile()
        {
            // Tiles are CELL_SIZE (200) units wide. For example, (450, 130) becomes tile (2, 0).
            m_vHomeTile = m_lSprCharacter[0].Position / Map.MapBuilder.CELL_SIZE;
            // Casting truncates toward zero, so a position of (-50, 130) also lands on tile (0,
            // 0).
            m_vHomeTile.X = (int) m_vHomeTile.X;
            m_vHomeTile.Y = (int) m_vHomeTile.Y;
        }
        public bool Enabled
        {
            get { return m_bEnabled; }
            set
            {
                // Only a real change is pushed to the physics blocks, switching both collision and
                // projectile hits.
                if (value != m_bEnabled)
                {
                    m_bEnabled = value;
                    foreach (var block in m_lBlock)
                    {
                        block.Enabled = value;
                        block.ProjectileEnabled = value;
                    }
                }
            }
        }

        public bool Visible
        {
            get { return m_bVisible; }
            set { m_bVisible = value; }
        }

        public bool IsFrozen()
        {
            return m_iIceTimer > 0;
        }

        public bool IsPoisoned()
        {
            return m_iPoisonTimer > 0;
        }

        public virtual void Draw(TimeTracker gameTime)
        {
            // Dead or hidden enemies draw nothing.
            if (Visible && IsAlive())
            {
                foreach (RenderSprite spr in m_lSprCharacter)
                {
                    spr.Draw(gameTime);
                }
            }
        }

        public void SetLevelNum(int level)
        {
            m_iLevel = level;
        }

        /// <summary>
        /// Each attack value is multiplied by 10 + 5 × startLevel/100, which is 10 at level 0 and
        /// 15 at level 100, and defense is passed back unchanged. Health grows by startLevel
        /// percent, so 30 becomes 45 at 50, and through Health this also resets the starting value.
        /// Calling it again compounds both.
        /// </summary>
        public void SetCost(float cost, int startLevel)
        {
            m_fCost = cost;
            float[] attackProps = m_properties.GetAttackProperties();
            float[] defenseProps = m_properties.GetDefenseProperties();
            float startVal = 10 + 5 * (startLevel / 100f);
            for (int i = 0; i < (int)AttackProperties.MAX_PROPERTY; i++)
                m_properties.SetProperty((AttackProperties)i, attackProps[i] * startVal, defenseProps[i]);

            Health = Health + Health * (startLevel / 100f);
        }

        public Vector2 Position
        {
            get { return m_lSprCharacter[0].Position; }
            // Moves every block and its sprite by the same offset, measured from sprite 0, so
            // their layout relative to each other is kept, then refreshes the home tile.
            set
            {
                Vector2 offset = value - Position;
                for (int i = 0; i < m_lBlock.Count; i++)
                {
                    m_lBlock[i].Position += offset;
                    m_lSprCharacter[i].Position = m_lSprCharacter[i].Position + offset;
                }
                UpdateHomeTile();
            }
        }

        public float Rotation
        {
            get { return m_lSprCharacter[0].Rotation; }
        }

        public virtual void Clear()
        {
            foreach (var PhysicsObj in m_lBlock)
                PhysicsObj.CleanObject();
        }

        public bool IsAlive()
        {
            return m_fHealth > 0;
        }

        protected void ApplyLoot()
        {
            // Cost 1 gives 6/13 ≈ 0.46, and any cost of 8 or more gives 1. Chest and Scarab
            // override this to 2, which doubles every chance threshold below.
            float lootMod = Math.Min(1, (5 + m_fCost) / 13f);
            if (this is Chest || this is Scarab)
                lootMod = 2;
            // Coins, gear and consumables all go to the top damage dealer. The LootSpawner at the
            // enemy's position shows what was given.
            Player awardedPlayer = MaxDamagingPlayer();
            int amount = (int)(SceneRenderer.GetRand(10, 100)*lootMod);
            LootSpawner loot = LootSpawnerManager.CreateManager(amount, awardedPlayer, Position);
            float random = SceneRenderer.GetRand(0, 1);
            awardedPlayer.AwardCoins(amount);
            // Sword below .12 × lootMod, otherwise bow below .2 × lootMod, so one roll gives at
            // most one weapon.
            if (random < .12f * lootMod)
            {
                PlayerWeapon newWeapon = new PlayerWeapon(WeaponTypes.WEAP_SWORD, m_iLevel);
                float[] props = newWeapon.Properties.GetAttackProperties();
                bool isMagic = false;
                // The flag is set when any attack property after index 0 is positive.
                for (int i = 1; i < props.Length; i++)
                {
                    if (props[i] > 0)
                        isMagic = true;
                }
                loot.AddItem(newWeapon, isMagic);
                awardedPlayer.AwardWeapon(newWeapon);
            }
            else if (random < .2f * lootMod)
            {
                PlayerWeapon newWeapon = new PlayerWeapon(WeaponTypes.WEAP_BOW, m_iLevel);
                float[] props = newWeapon.Properties.GetAttackProperties();
                bool found = false;
                for (int i = 1; i < props.Length; i++)
                {
                    if (props[i] > 0)
                        found = true;
                }
                loot.AddItem(newWeapon, found );
                awardedPlayer.AwardWeapon(newWeapon);
            }
            random = SceneRenderer.GetRand(0, 1);
            // Armor uses its own roll, so it can drop alongside a weapon.
            if (random < .2f * lootMod)
            {
                PlayerArmor armor = new PlayerArmor(m_iLevel);
                float[] props = armor.Properties.GetDefenseProperties();
                bool found = false;
                for (int i = 1; i < props.Length; i++)
                {
                    if (props[i] > 0)
                        found = true;
                }
                loot.AddItem(armor, found);
                awardedPlayer.AwardArmor(armor);
            }
            random = SceneRenderer.GetRand(0, 1);
            // One roll picks at most one consumable from bands 0.1 wide scaled by lootMod. The
            // item is only added to the loot display when AwardItem returns true.
            if (random < .1f * lootMod)
            {
                if (awardedPlayer.AwardItem(0))
                    loot.AddItem(SpriteManager.GetImage("images/fullspritesheet", new Rectangle(996, 0, 28, 65)), "Health Potion", false);
            }
            else if (random < .2f * lootMod)
            {
                if (awardedPlayer.AwardItem(1))
                    loot.AddItem(SpriteManager.GetImage("images/fullspritesheet", new Rectangle(990, 205, 34, 38)), "Repulse Potion", false);
            }
            else if (random < .3f * lootMod)
            {
                if (awardedPlayer.AwardItem(2))
                    loot.AddItem(SpriteManager.GetImage("images/fullspritesheet", new Rectangle(994, 141, 30, 30)), "Elemental Immunity", false);
            }
            else if (random < .4f * lootMod)
            {
                if (awardedPlayer.AwardItem(3))
                    loot.AddItem(SpriteManager.GetImage("images/fullspritesheet", new Rectangle(990, 176, 34, 21)), "Haste", false);
            }
            else if (random < .5f * lootMod)
            {
                if (awardedPlayer.AwardItem(4))
                    loot.AddItem(SpriteManager.GetImage("images/fullspritesheet", new Rectangle(994, 253, 30, 32)), "Shrapnel Bomb", false);
            }
        }
    }
}
