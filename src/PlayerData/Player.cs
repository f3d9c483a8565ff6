/*
 * Runs one player character: input, movement, facing, combat effects, death and revival, the HUD
 * and the loot and equip screens shown after the player passes. The constructor builds a
 * projectile pool and then calls Initialize, which sets up the sprites, physics bodies, starting
 * gear and save data. Each frame the game should call HandleInput, then Update, then Draw or
 * DrawLootScreen. Damage from callbacks is queued by Damage and applied at the start of Update.
 * Death removes a heart and drops loot through DeathLoss, and DeathUpdate revives the player after
 * a timed ghost phase while hearts remain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Factories;
using FarseerGames.FarseerPhysics.Mathematics;
using FarseerGames.FarseerPhysics.Collisions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Renderer;
using Weapons;
using Enemies;
using PlayerData;
using Physics;
using Items;
using Microsoft.Xna.Framework.Input;
using Screens;
using MathTools;
using TopDownRPGLike;

namespace PlayerData
{
    public class Player
    {
        /// <summary>
        /// Side length of the square physics body. Update also uses it as the distance at which a
        /// remembered overlapping player is forgotten.
        /// </summary>
        public const float PLAYER_WIDTH = 32;
        /// <summary>
        /// Full health. Revival and Heal both use it, and the health bar and the red warning
        /// overlay measure health as a fraction of it.
        /// </summary>
        public const float BASE_HEALTH = 2000;
        /// <summary>
        /// Base movement impulse per second, scaled in HandleMovement by the freeze, ghost and
        /// haste modifiers.
        /// </summary>
        const float BASE_SPEED = 6000;
        /// <summary>
        /// Seconds after a weapon swap during which firing is blocked.
        /// </summary>
        const float SWAP_SPEED = 0.5f;
        const float TURN_SPEED = 1000;
        const float FREEZE_MOD = 0.3f;
        const float GHOST_MOD = 0.3f;
        /// <summary>
        /// Health fraction below which DrawStats pulses the red overlay (700 health with a 2000
        /// maximum).
        /// </summary>
        const float RED_LIMIT = 0.35f;
        /// <summary>
        /// Haste particles are spawned by comparing the haste timer modulo this value before and
        /// after each frame.
        /// </summary>
        const int HASTE_PARTICLE_TIME = 100;
        const int NUM_BLEEDS = 5;
        /// <summary>
        /// Milliseconds between poison damage ticks.
        /// </summary>
        const int POISON_ITER = 200;
        const string DEATH_TEXT = "YOU DIED";
        const string RESPAWN_TEXT1 = "Find a safe place to hide.";
        const string RESPAWN_TEXT2 = "You will revive in...";
        /// <summary>
        /// Milliseconds after death before the ghost phase starts: the respawn text appears and
        /// movement is allowed again.
        /// </summary>
        const int DEATH_WAIT = 5000;
        /// <summary>
        /// Length of the ghost phase in milliseconds. Revival happens once the dead timer passes
        /// DEATH_WAIT + DEATH_GHOST.
        /// </summary>
        const int DEATH_GHOST = 10000;
        /// <summary>
        /// Radius of the repulse sensor, and also the base rate at which the repulse ring sprite
        /// grows.
        /// </summary>
        const int REPULSE_RADIUS = 300;
        const float PUSH_POW = 5000;
        /// <summary>
        /// Scroll speed of the loot list, in offset units per second at full stick deflection.
        /// </summary>
        const int LOOTOFFSETSPEED = 800;
        /// <summary>
        /// Milliseconds after the right stick is released during which the left stick may not
        /// change facing.
        /// </summary>
        const int FOCUS_TURN_TIME = 500;

        /// <summary>
        /// Controller index. It selects input, vibration, the name colour and the player name.
        /// </summary>
        int m_iControlIndex;

        string m_name;
        float m_fHealth;
        float m_fMovementSpeed;
        float m_fWeaponSwitchSpeed;
        int m_iEquippedWeapon;
        List<Weapon> m_lWeapons;

        /// <summary>
        /// Facing angle that HandlePlayerRotation turns the body toward.
        /// </summary>
        float m_fGoalAngle;
        float m_fTurnSpeed;
        /// <summary>
        /// Physics body. Its position and rotation are copied onto the sprites every Update.
        /// </summary>
        PhysicalRepresentation m_oBlock;
        RenderSprite m_sprCharacter;
        RenderSprite m_sprCharacterBlink;
        /// <summary>
        /// Countdown in ms until the next blink. When it runs out, m_iBlinkTime starts a 150 ms
        /// blink.
        /// </summary>
        int m_iBlinkTimer;
        int m_iBlinkTime;

        /// <summary>
        /// Remaining poison duration in ms. The player counts as poisoned while it is positive.
        /// </summary>
        int m_iPoisonTimer = 0;
        /// <summary>
        /// Poison damage per second, applied in POISON_ITER slices by PoisonUpdate.
        /// </summary>
        float m_fPoisonDamage = 0;
        /// <summary>
        /// Remaining freeze in ms. It can go negative after overshooting zero, which ApplyFreeze
        /// handles.
        /// </summary>
        int m_iIceTimer = 0;
        int m_iPoisonIterTimer;

        RenderSprite m_redPass;
        RenderSprite m_whitePass;
        RenderSprite m_continueButton;

        /// <summary>
        /// Text produced by DeathLoss at the moment of death and drawn while dead.
        /// </summary>
        string m_deathLossText;

        SpriteImage m_projectileImg;

        /// <summary>
        /// Countdown text rebuilt by DeathUpdate and drawn under the respawn lines.
        /// </summary>
        string respawn_text_timer;

        ObjectProperties m_properties;
        /// <summary>
        /// Defensive properties used instead of m_properties while m_iImmuneTimer is positive.
        /// CreateElementalImmunity sets both.
        /// </summary>
        ObjectProperties m_PotionedProperties;

        int m_iImmuneTimer;
        int m_iHaste;

        SoundEffect m_hurtSound;

        /// <summary>
        /// Milliseconds since death. Drives the fades, the ghost phase, the revive sound and
        /// revival.
        /// </summary>
        int m_iDeadTimer;

        List<PlayerWeapon> m_heldWeapons;
        List<PlayerArmor> m_heldArmor;

        /// <summary>
        /// Usable items. m_iEquippedItem indexes it, and stacks are removed when their count
        /// reaches zero.
        /// </summary>
        List<ItemBase> m_heldItems;
        int m_iEquippedItem;

        /// <summary>
        /// Loot picked up in the current level, shown on the loot screen and exposed to losses in
        /// DeathLoss.
        /// </summary>
        List<PlayerWeapon> m_foundWeapons;
        List<PlayerArmor> m_foundArmor;
        /// <summary>
        /// Total coins including saved ones. Awards add to it and death losses subtract from it.
        /// </summary>
        int m_iGlobalCoins;
        /// <summary>
        /// Coins found this level, shown in the HUD through m_strCoins.
        /// </summary>
        int m_iCoinsFound;
        /// <summary>
        /// Coins gathered since this object was initialized. DeathLoss takes its percentage from
        /// this value and, with no hearts left, subtracts all of it.
        /// </summary>
        int m_iCoinsFoundImmediate;
        string m_strCoins;
        SoundEffect m_reviveSound;

        SpriteImage m_bloodImage;

        PhysicalRepresentation m_oRepulse;
        /// <summary>
        /// Remaining repulse time in ms. The repulse sensor and ring are active while it is
        /// positive.
        /// </summary>
        int m_iRepulseTimer;
        /// <summary>
        /// Enemies touched by the repulse sensor during the physics step. RepulseUpdate pushes them
        /// and then clears the list.
        /// </summary>
        List<EnemyBase> m_lEnemiesRepulsed;
        RenderSprite m_repulseSpr;

        RenderSprite m_hudHealthSpr;
        RenderSprite m_hudHealthSprBg;
        RenderSprite m_hudItemCountSprBg;
        RenderSprite m_hudMoneyBagSpr;
        RenderSprite m_hudMoneyCountBg;
        RenderSprite m_hudRechargeSpr;
        RenderSprite m_hudRechargeSprBg;
        RenderSprite m_lootBg;

        bool m_bHasPassed;
        /// <summary>
        /// Vertical scroll of the loot list. It is never above zero and is clamped in HandleInput.
        /// </summary>
        int m_iLootOffset;
        EquipPurchase m_EquipScreen;

        /// <summary>
        /// Gear from save data, sorted, offered to the equip screen alongside the new loot.
        /// </summary>
        List<PlayerWeapon> m_oldWeapons;
        List<PlayerArmor> m_oldArmor;

        TransitionHelper m_transitionHelper;

        CharacterParticleSpawner m_DmgParticleSpawner;
        CharacterParticleSpawner m_ImmunePotionParticleSpawner;

        bool m_bUseFromStash;

        int m_iLevelReached;

        /// <summary>
        /// Reusable projectiles for ActivateBomb. GetProjectile hands out destroyed ones and grows
        /// the pool when none are free.
        /// </summary>
        List<PointProjectile> m_projectiles;

        List<string> m_lootText;

        SoundEffect m_stepSound;
        /// <summary>
        /// Distance walked since the last full step cycle, used by UpdateWalk to time step sounds.
        /// </summary>
        float stepCount;
        Vector2 m_vPreviousPos;

        /// <summary>
        /// Remaining lives. A heart is removed on each death, and revival only proceeds while any
        /// remain.
        /// </summary>
        List<RenderSprite> m_hearts;

        int m_numPlayers;
        int m_playerNum;
        bool m_bAutoFire;
        /// <summary>
        /// Damage queued by Damage and applied in order at the start of the next Update.
        /// </summary>
        List<ObjectProperties> m_lDamages;

        /// <summary>
        /// Sprite position before the most recent move. Initialize sets it to a far-off point.
        /// </summary>
        Vector2 m_vLastPos;

        /// <summary>
        /// Countdown that keeps facing locked to the right stick after it is released.
        /// </summary>
        int m_iFocusedTurn;

        /// <summary>
        /// Phase of the cosine pulse of the red low-health overlay. UpdateHealthBar resets it when
        /// health rises above RED_LIMIT.
        /// </summary>
        float m_fDyingTimer;

        /// <summary>
        /// Another player's geom that this body currently overlaps. CollisionHandler ignores
        /// contacts with it until Update finds them at least PLAYER_WIDTH apart.
        /// </summary>
        Geom m_collideGeom;

        /// <summary>
        /// Consecutive frames the body has spent off clear ground, checked against a limit in
        /// Update.
        /// </summary>
        int m_iNumFramesNotClear;

        /// <summary>
        /// Last position seen on clear ground, where the body is put back after too many frames off
        /// it.
        /// </summary>
        Vector2 m_vLastSafePosition;

        /// <summary>
        /// Milliseconds accumulated toward the next auto-fire shot.
        /// </summary>
        int attackTimer;

        public Player(int controllerId, Vector2 pos, PlayerSaveData saveData, bool useFromStash, int levelReached, int numPlayers,
            int playerNum)
        {
            m_bAutoFire = true;
            m_playerNum = playerNum;
            m_numPlayers = numPlayers;
            m_lootBg = SpriteManager.GetSprite("images/shop/shoprewards", new Vector2(), -100f);
            m_projectileImg = SpriteManager.GetImage("images/fullspritesheet", new Rectangle(313, 234, 20, 20));
            m_continueButton = SpriteManager.GetSprite("images/shop/shopbuttons", new Rectangle(0, 149, 168, 69), new Vector2(), 1505f);
            // Twenty projectiles are built up front so ActivateBomb, which fires twenty at once,
            // usually needs no new objects.
            m_projectiles = new List<PointProjectile>(20);
            for (int i = 0; i < 20; i++)
            {
                RenderSprite spr = new RenderSprite(m_projectileImg, new Vector2(), DepthConsts.PROJECTILE_DEPTH);
                // Origin on the left edge at half height, so each projectile sprite extends
                // forward from its position.
                spr.Origin = new Vector2(0, spr.SurfaceScale.Y / 2);
                m_projectiles.Add(new PointProjectile(spr));
            }
            m_stepSound = SoundManager.GetSoundEffect("sounds/step");
            stepCount = 0;
            m_vPreviousPos = pos;

            m_lDamages = new List<ObjectProperties>(10);

            // No overlapping player is remembered at spawn.
            m_collideGeom = null;

            m_iNumFramesNotClear = 0;
            // The spawn point serves as the first fallback position for the clear-ground check in
            // Update.
            m_vLastSafePosition = pos;
            // The remaining setup is in Initialize, which can be called again later to reset the
            // player.
            Initialize(controllerId, pos, saveData, useFromStash, levelReached);
        }

        public bool AutoAttack
        {
            get
            {
                return m_bAutoFire;
            }
            set
            {
                m_bAutoFire = value;
            }
        }

        /// <summary>
        /// Lives are the remaining hearts: three after Initialize, one fewer per death.
        /// </summary>
        public int Lives()
        {
            return m_hearts.Count;
        }

        /// <summary>
        /// Passes each defense value of the given properties to m_properties.AddProperty, using the
        /// array index cast to AttackProperties as the property. GenerateArmor calls this once for
        /// each held armor piece.
        /// </summary>
        public void SetArmorProperties(ObjectProperties properties)
        {
            float[] props = properties.GetDefenseProperties();
            for (int i = 0; i < props.Length; i++)
            {
                m_properties.AddProperty((AttackProperties)i, 0, props[i]);
            }
        }

        /// <summary>
        /// Starts a random 2000–10000 ms wait before the next blink and clears any blink in
        /// progress.
        /// </summary>
        public void InitBlinkTime()
        {
            m_iBlinkTime = 0;
            m_iBlinkTimer = (int)SceneRenderer.GetRand(2000, 10000);
        }

        /// <summary>
        /// Resets the player to a fresh state: timers cleared, full health, ten health potions, and
        /// a single sword with 30 physical attack. Save data, when present, supplies the sorted old
        /// gear, the coins and the level reached. GenerateWeapons must run before the equipped
        /// weapon is enabled, because it builds m_lWeapons and picks the starting sword's index.
        /// </summary>
        public void Initialize(int controllerId, Vector2 pos, PlayerSaveData saveData, bool useFromStash, int levelReached)
        {
            InitBlinkTime();
            m_iFocusedTurn = FOCUS_TURN_TIME;
            m_fDyingTimer = 0;
            m_iImmuneTimer = 0;
            m_iHaste = 0;
            m_bUseFromStash = useFromStash;
            m_iLootOffset = 0;
            m_bloodImage = SpriteManager.GetImage("images/fullspritesheet", new Rectangle(626, 3, 28, 28));
            m_hurtSound = SoundManager.GetSoundEffect("sounds/hurt");
            m_reviveSound = SoundManager.GetSoundEffect("sounds/revive");
            m_redPass = SpriteManager.GetSprite("images/whitesquare", new Vector2(), DepthConsts.REDOVERLAY_DEPTH);
            m_redPass.Color = Color.Crimson;
            m_redPass.Alpha = 0;
            m_redPass.SurfaceScale = new Vector2(1280, 1280);
            m_whitePass = SpriteManager.GetSprite("images/whitesquare", new Vector2(), DepthConsts.WHITEOVERLAY_DEPTH);
            m_whitePass.Alpha = 0;
            m_whitePass.SurfaceScale = new Vector2(1280, 1280);
            m_properties = new ObjectProperties(this, null);
            m_iPoisonTimer = 0;
            m_fPoisonDamage = 0;
            m_iIceTimer = 0;
            m_iPoisonIterTimer = 0;
            m_iControlIndex = controllerId;
            m_name = Game1.GetPlayerName(controllerId);
            m_fHealth = BASE_HEALTH;
            m_fMovementSpeed = BASE_SPEED;
            m_fWeaponSwitchSpeed = 0;
            m_iEquippedWeapon = 0;
            m_lWeapons = new List<Weapon>();
            m_heldItems = new List<ItemBase>();
            m_heldItems.Add(new HealthPotion());
            // The starting health potion stack holds ten.
            m_heldItems.Last().Count = 10;
            m_iEquippedItem = 0;
            m_heldWeapons = new List<PlayerWeapon>();
            m_heldArmor = new List<PlayerArmor>();
            m_foundWeapons = new List<PlayerWeapon>();
            m_foundArmor = new List<PlayerArmor>();
            m_iCoinsFound = 0;
            m_iCoinsFoundImmediate = 0;
            m_strCoins = "0";
            m_oldArmor = new List<PlayerArmor>();
            m_oldWeapons = new List<PlayerWeapon>();
            ObjectProperties swordProps = new ObjectProperties(this, null);
            swordProps.SetProperty(AttackProperties.PHYSICAL, 30, 0);
            m_heldWeapons.Add(new PlayerWeapon(WeaponTypes.WEAP_SWORD, 2, swordProps, true, true));
            if (saveData != null)
            {
                // Saved gear replaces the empty lists created above. Sorting fixes the order in
                // which the equip screen sees it.
                m_oldWeapons = saveData.GetWeapons(this);
                m_oldArmor = saveData.GetArmors(this);
                m_oldWeapons.Sort(new WeaponComparer());
                m_oldArmor.Sort(new ArmorComparer());
                m_iGlobalCoins = saveData.GetCoins();
                m_iLevelReached = saveData.GetLevel();
            }
            else
            {
                m_iGlobalCoins = 0;
                m_iLevelReached = levelReached;
            }
            // Builds the runtime weapons from m_heldWeapons and sets m_iEquippedWeapon to the
            // first sword, which here is the starter sword.
            GenerateWeapons();
            m_lWeapons[m_iEquippedWeapon].Enable();
            m_fGoalAngle = 0;
            m_fTurnSpeed = TURN_SPEED;
            m_sprCharacter = SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(176, 371, 32, 32), new Vector2(), DepthConsts.PLAYER_DEPTH);
            m_sprCharacterBlink = SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(176, 371, 32, 32), new Vector2(), DepthConsts.PLAYER_DEPTH);
            // The square body is registered with the physics manager against this player, and its
            // collision callback lets other players pass through when stacked.
            m_oBlock = PhysicsObjectManager.CreatePhysicalRepresentation(pos, new Vector2(PLAYER_WIDTH, PLAYER_WIDTH), PhysicsObjectManager.PlayerCollisionGroup());
            m_oBlock.SetCollisionHandler(CollisionHandler);
            m_sprCharacter.Position = m_oBlock.Position;
            m_sprCharacterBlink.Position = m_sprCharacter.Position;
            // A far-off sentinel, so LastPosition holds no meaningful point before the first move.
            m_vLastPos = new Vector2(-10000, -10000);
            PhysicsObjectManager.AddPlayerGeom(m_oBlock, this);
            m_iDeadTimer = 0;
            respawn_text_timer = "10 sec";
            // The repulse area is a sensor circle that only reports enemy contacts to
            // RepulseCollider. It stays disabled until ActivateRepulse turns it on.
            m_oRepulse = PhysicsObjectManager.CreatePhysicalRepresentation(REPULSE_RADIUS, Position, PhysicsObjectManager.WeaponCollisionGroup());
            m_oRepulse.Sensor = true;
            m_oRepulse.CollidesWith = PhysicsObjectManager.EnemyCollisionGroup();
            m_oRepulse.SetCollisionHandler(RepulseCollider);
            m_oRepulse.ProjectileEnabled = false;
            m_iRepulseTimer = 0;
            m_oRepulse.Enabled = false;
            m_repulseSpr = SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(724, 553, 300, 300), Position, DepthConsts.REPULSE_DEPTH);
            m_lEnemiesRepulsed = new List<EnemyBase>(50);
            m_hudHealthSpr = SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(225, 157, 99, 15), Position, DepthConsts.HUDHEALTH_DEPTH);
            // A negative half-width origin. UpdateHealthBar recomputes it in the same way whenever
            // the bar width changes.
            m_hudHealthSpr.Origin = new Vector2(-m_hudHealthSpr.SurfaceScale.X / 2 , 0);
            m_hudHealthSprBg = SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(220, 129, 108, 26), Position, 999.9f);
            m_hudItemCountSprBg = SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(217, 231, 78, 46), Position, 1000.9f);
            m_hudMoneyBagSpr = SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(174, 213, 35, 38), Position, DepthConsts.HUD_ITEM_DEPTH);
            m_hudMoneyCountBg = SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(216, 179, 118, 48), Position, 1000.9f);
            m_hudRechargeSpr = SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(192, 156, 16, 24 * 2), Position, DepthConsts.HUDHEALTH_DEPTH);
            m_hudRechargeSprBg = SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(165, 150, 25, 59), Position, 999.9f);
            m_bHasPassed = false;
            m_EquipScreen = null;
            m_transitionHelper = new TransitionHelper();
            // Both particle spawners are bound to the current character sprite, so SetGraphic has
            // to rebuild them when it replaces that sprite.
            m_DmgParticleSpawner = new CharacterParticleSpawner(m_sprCharacter, 200);
            m_ImmunePotionParticleSpawner = new CharacterParticleSpawner(m_sprCharacter, 200);
            m_hearts = new List<RenderSprite>();
            // Three hearts, giving three lives.
            for (int i = 0; i < 3; i++)
            {
                m_hearts.Add(SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(171, 263, 36, 38), new Vector2(), 999.9f));
            }
        }

        /// <summary>
        /// Replaces the character and blink sprites with new images while keeping the old position
        /// and rotation. The particle spawners are rebuilt because they hold the previous sprite.
        /// </summary>
        public void SetGraphic(SpriteImage img, SpriteImage blinkImg,Vector2 origin)
        {
            RenderSprite old = m_sprCharacter;
            m_sprCharacter = new RenderSprite(img, new Vector2(), DepthConsts.PLAYER_DEPTH);
            m_sprCharacter.Origin = origin;
            m_sprCharacterBlink = new RenderSprite(blinkImg, new Vector2(), DepthConsts.PLAYER_DEPTH);
            m_sprCharacterBlink.Origin = origin;
            m_sprCharacter.Position = old.Position;
            m_sprCharacter.Rotation = old.Rotation;
            m_sprCharacterBlink.Position = old.Position;
            m_sprCharacterBlink.Rotation = old.Rotation;
            m_DmgParticleSpawner = new CharacterParticleSpawner(m_sprCharacter, 200);
            m_ImmunePotionParticleSpawner = new CharacterParticleSpawner(m_sprCharacter, 200);
        }

        public bool Static
        {
            get
            {
                return m_oBlock.Static;
            }
            set
            {
                m_oBlock.Static = value;
            }
        }

        public string Name
        {
            get
            {
                return m_name;
            }
            set
            {
                m_name = value;
            }
        }

        /// <summary>
        /// Advances the player by one frame. Queued damage goes first, then the physics body is
        /// pulled back if it leaves the map or stays off clear ground. After passing, only the
        /// equip screen is updated. Otherwise timers, sprite sync, facing, weapons, status effects,
        /// death and step sounds run in that order.
        /// </summary>
        public void Update(TimeTracker gameTime, Map.MapBuilder map)
        {
            // Applying damage here rather than in Damage keeps every health change inside Update,
            // whatever raised it.
            for (int i = 0; i < m_lDamages.Count; i++)
            {
                DamageInner(m_lDamages[i]);
            }
            m_lDamages.Clear();

            m_transitionHelper.Update(gameTime);
            // Outside the map, the body's motion is reset and it returns to the sprite's position,
            // which is where it stood the frame before.
            if (!Map.MapBuilder.IsInMapRange(m_oBlock.Position))
            {
                m_oBlock.GetGeom().Body.ResetDynamics();
                m_oBlock.Position = m_sprCharacter.Position;
                m_oBlock.Rotation = m_sprCharacter.Rotation;
            }
            if (map != null && !map.IsOnClearGround(m_oBlock.Position))
            {
                m_iNumFramesNotClear++;
                // Brief contact with blocked ground is tolerated. From the sixth consecutive frame
                // off clear ground, the body is moved back to the last safe spot.
                if (m_iNumFramesNotClear > 5)
                {
                    m_oBlock.GetGeom().Body.ResetDynamics();
                    m_oBlock.Position = m_vLastSafePosition;
                }
            }
            else
            {
                m_iNumFramesNotClear = 0;
                m_vLastSafePosition = m_oBlock.Position;
            }
            // Once passed, the player stops acting. It waits on the loot list, or just runs the
            // equip screen if one exists.
            if (HasPassed && m_EquipScreen == null)
            {
                return;
            }
            else if (HasPassed)
            {
                m_EquipScreen.Update(gameTime);
                return;
            }

            // Three-phase blink cycle: count down the wait, show the blink for 150 ms, then roll a
            // new wait.
            if (m_iBlinkTimer > 0)
            {
                m_iBlinkTimer -= gameTime.ElapsedMilli;
                if (m_iBlinkTimer <= 0)
                    m_iBlinkTime = 150;
            }
            else if (m_iBlinkTime > 0)
            {
                m_iBlinkTime -= gameTime.ElapsedMilli;
            }
            else
            {
                InitBlinkTime();
            }
            if (m_iImmuneTimer > 0)
            {
                m_iImmuneTimer -= gameTime.ElapsedMilli;
                // When the immunity runs out, the potion's particle effects are switched off.
                if (m_iImmuneTimer <= 0)
                {
                    m_ImmunePotionParticleSpawner.SetVamp(0);
                    m_ImmunePotionParticleSpawner.SetIce(0);
                    m_ImmunePotionParticleSpawner.SetFire(0);
                    m_ImmunePotionParticleSpawner.SetPoison(0);
                }
            }
            if (m_iHaste > 0)
            {
                int prevTime = m_iHaste;
                m_iHaste -= gameTime.ElapsedMilli;
                // Compares the timer modulo HASTE_PARTICLE_TIME before and after the frame. For
                // example 1230 → 1214 gives 30 > 14 and spawns an after-image, while 1205 → 1189
                // gives 5 > 89, which is false.
                if (prevTime % HASTE_PARTICLE_TIME > m_iHaste % HASTE_PARTICLE_TIME)
                {
                    Renderer.ParticleManager.GetParticle().Initialize(m_sprCharacter.GetSpriteImage(), m_sprCharacter.Position, m_sprCharacter.Depth - .01f, HASTE_PARTICLE_TIME * 4, new Vector2(), true, Color.White, Color.White, m_sprCharacter.WidthScale, m_sprCharacter.WidthScale, false, new Vector2(), m_sprCharacter.Rotation, 0, m_sprCharacter.Origin);
                }
            }

            m_DmgParticleSpawner.Update(gameTime);
            m_ImmunePotionParticleSpawner.Update(gameTime);

            // The old sprite position is kept as LastPosition before the sprite takes the body's
            // new position.
            m_vLastPos = m_sprCharacter.Position;
            m_sprCharacter.Position = m_oBlock.Position;
            m_sprCharacter.Rotation = m_oBlock.Rotation;
            m_sprCharacterBlink.Position = m_sprCharacter.Position;
            m_sprCharacterBlink.Rotation = m_sprCharacter.Rotation;

            // Facing is handled after the sprite sync, so this frame's sprite shows the rotation
            // from before the turn.
            HandlePlayerRotation(gameTime);
            UpdateWeaponState(gameTime);

            if (m_heldItems.Count > 0)
            {
                // Keeps the equipped item positioned relative to the character. DrawStats
                // repositions it into the HUD when stats are drawn.
                m_heldItems[m_iEquippedItem].Position = m_sprCharacter.Position + new Vector2(-100, -200);
            }
            IceUpdate(gameTime);
            PoisonUpdate(gameTime);
            RepulseUpdate(gameTime);
            DeathUpdate(gameTime);

            UpdateWalk(gameTime);
            // The remembered overlapping player is forgotten once the centres are at least
            // PLAYER_WIDTH apart (32 units), so normal collisions between the two resume.
            if (m_collideGeom != null)
            {
                if ((m_collideGeom.Position - Position).LengthSquared() >= PLAYER_WIDTH * PLAYER_WIDTH)
                {
                    m_collideGeom = null;
                }
            }
        }

        /// <summary>
        /// Adds up distance walked and plays a step every 300 units, alternating the sign of the
        /// third sound argument. For example, going from 250 to 310 plays the -.3 step, and going
        /// from 590 to 610 plays the .3 step and wraps the count to 10.
        /// </summary>
        public void UpdateWalk(TimeTracker gameTime)
        {
            float prevStep = stepCount;
            stepCount += (m_vPreviousPos - m_sprCharacter.Position).Length();
            if (stepCount > 600)
            {
                SoundManager.AddSoundToPlay(m_stepSound, .7f, .3f, 1);
                stepCount -= 600;
            }
            else if (prevStep < 300 && stepCount > 300)
                SoundManager.AddSoundToPlay(m_stepSound, .7f, -.3f, 1);
            m_vPreviousPos = m_sprCharacter.Position;
        }

        /// <summary>
        /// Draws the HUD at the screen corner given by camPos: weapon icon, health bar, item, coins
        /// and hearts, each placed relative to the one before. It also draws the white flash, the
        /// low-health red pulse, and the death overlay with its texts.
        /// </summary>
        private void DrawStats(TimeTracker gameTime)
        {
            m_transitionHelper.Draw(gameTime);
            float dispX = SceneRenderer.GetViewportDim().X / SceneRenderer.GetCameraZoom();
            float dispY = SceneRenderer.GetViewportDim().Y / SceneRenderer.GetCameraZoom();
            // Camera position moved by half the visible area to the right and up, then inset by
            // 10% of the screen size, both divided by the zoom so the HUD stays at a fixed screen
            // spot.
            Vector2 camPos = SceneRenderer.GetCameraPosition() + new Vector2(dispX, -dispY) / 2 +
                new Vector2(-SceneRenderer.GetScreenDim().X * .1f / SceneRenderer.GetCameraZoom(), SceneRenderer.GetScreenDim().Y * .1f / SceneRenderer.GetCameraZoom());
            int iconOffsetX = 0;
            // Weapons with more than two text entries move their icon 50 units further left to
            // make room.
            if (m_heldWeapons[m_iEquippedWeapon].TextCount() > 2)
            {
                iconOffsetX = -50;
            }

            m_heldWeapons[m_iEquippedWeapon].Position = camPos + new Vector2(-85 + iconOffsetX, 30);
            m_heldWeapons[m_iEquippedWeapon].Draw(gameTime, true);

            m_hudHealthSprBg.Position = camPos + new Vector2(-58, 73);
            m_hudHealthSprBg.Draw(gameTime);

            m_hudHealthSpr.Position = m_hudHealthSprBg.Position - new Vector2(m_hudHealthSprBg.SurfaceScale.X / 2 - 5, 0);
            m_hudHealthSpr.Draw(gameTime);

            m_hudItemCountSprBg.Position = m_hudHealthSprBg.Position + new Vector2(-35, 37) + 
                new Vector2(48, 0);
            // The item icon and its count background are only drawn when the equipped index points
            // to an existing item.
            if (m_heldItems.Count > m_iEquippedItem)
            {
                m_heldItems[m_iEquippedItem].Position = m_hudHealthSprBg.Position + new Vector2(-35, 37);
                m_heldItems[m_iEquippedItem].Draw(gameTime, false);
                m_hudItemCountSprBg.Draw(gameTime);
            }

            m_hudMoneyBagSpr.Position = m_hudItemCountSprBg.Position + new Vector2(-70, 45);
            m_hudMoneyBagSpr.Draw(gameTime);
            m_hudMoneyCountBg.Position = m_hudMoneyBagSpr.Position + new Vector2(75, 0);
            m_hudMoneyCountBg.Draw(gameTime);
            SceneRenderer.DrawString(fonts.InfoFont, m_strCoins, m_hudMoneyCountBg.Position - new Vector2(50, 20), Color.Black, DepthConsts.HUD_ITEM_TEXT_DEPTH);

            for (int i = 0; i < m_hearts.Count; i++)
            {
                m_hearts[i].Position = m_hudMoneyCountBg.Position + new Vector2(-45 + 35 * i, 50);
                m_hearts[i].Draw(gameTime);
            }
            if (m_fHealth > 0)
            {
                m_whitePass.Position = Position;
                m_whitePass.Alpha -= gameTime.FractionOfSecond*3;
                if (m_whitePass.Alpha < 0)
                    m_whitePass.Alpha = 0;
                m_whitePass.Draw(gameTime);
                // Below 35% health the red overlay alpha follows a cosine between .1 and .2. The
                // phase advances 6 rad/s, so one pulse lasts about 1.05 s.
                if (m_fHealth / BASE_HEALTH < RED_LIMIT)
                {
                    m_redPass.Position = Position;
                    m_fDyingTimer += gameTime.FractionOfSecond*6;
                    m_redPass.Alpha = .1f + .1f*(-(float)Math.Cos(m_fDyingTimer) + 1) / 2;
                    m_redPass.Draw(gameTime);
                }
                else if (m_redPass.Alpha > 0)
                {
                    m_redPass.Position = Position;
                    m_redPass.Alpha -= gameTime.FractionOfSecond * 3;
                    if (m_redPass.Alpha < 0)
                        m_redPass.Alpha = 0;
                    m_redPass.Draw(gameTime);
                }
            }
            else
            {
                m_redPass.Position = Position;
                m_whitePass.Position = Position;
                // While dead, the red overlay darkens at .2 alpha per second up to .7, which it
                // reaches 3.5 s after death. The character colour is scaled by 1 - alpha.
                m_redPass.Alpha += gameTime.FractionOfSecond / 5;
                if (m_redPass.Alpha > .7f)
                    m_redPass.Alpha = .7f;
                m_redPass.Draw(gameTime);
                m_sprCharacter.Color = new Color(Color.White.ToVector3()*(1 - m_redPass.Alpha));
                m_sprCharacterBlink.Color = m_sprCharacter.Color;

                Color c = Color.Black;
                // Death text opacity follows the red overlay scaled to full at .7. For example,
                // alpha .35 gives A = 127.
                c.A = (byte)((255 * m_redPass.Alpha / .7f));

                SceneRenderer.DrawString(fonts.PlayerTextFont, m_deathLossText, Position - new Vector2(SceneRenderer.GetStringWidth(fonts.PlayerTextFont, m_deathLossText) / 2, 50), c, DepthConsts.DEATH_TEXT_DEPTH);
                SceneRenderer.DrawString(fonts.PlayerTextFont, DEATH_TEXT, Position - new Vector2(SceneRenderer.GetStringWidth(fonts.PlayerTextFont, DEATH_TEXT) / 2, 100), c, DepthConsts.DEATH_TEXT_DEPTH);
                if (m_iDeadTimer > DEATH_WAIT)
                {
                    c = Color.Black;
                    // The respawn text fades in over 1000 ms after DEATH_WAIT. Its
                    // full block only shows while a heart remains.
                    c.A = (byte)Math.Min(255, 255 * (m_iDeadTimer - DEATH_WAIT) / 1000f);
                    if (m_hearts.Count > 0)
                    {
                        SceneRenderer.DrawString(fonts.PlayerTextFont, RESPAWN_TEXT1,
                            Position - new Vector2(SceneRenderer.GetStringWidth(fonts.PlayerTextFont, RESPAWN_TEXT1) / 2, -50),
                            c, DepthConsts.DEATH_TEXT_DEPTH);
                        SceneRenderer.DrawString(fonts.PlayerTextFont, RESPAWN_TEXT2,
                            Position - new Vector2(SceneRenderer.GetStringWidth(fonts.PlayerTextFont, RESPAWN_TEXT2) / 2, -100),
                            c, DepthConsts.DEATH_TEXT_DEPTH);
                        SceneRenderer.DrawString(fonts.PlayerTextFont, respawn_text_timer,
                            Position - new Vector2(SceneRenderer.GetStringWidth(fonts.PlayerTextFont, respawn_text_timer) / 2, -150),
                            c, DepthConsts.DEATH_TEXT_DEPTH);
                    }
                }
                // The white overlay ramps from 0 at 12000 ms to 1 at 15000 ms of death, the moment
                // DeathUpdate restores health. Once alive, the branch above fades it back out.
                m_whitePass.Alpha = (m_iDeadTimer - 12000f) / 3000;
                if (m_whitePass.Alpha < 0)
                    m_whitePass.Alpha = 0;
                m_whitePass.Draw(gameTime);
            }
            return;
        }

        /// <summary>
        /// Draws the equip screen, which must exist. The flag passed is true for any player count
        /// other than two.
        /// </summary>
        public void DrawEquipScreen(TimeTracker gameTime, int numTotalPlayers)
        {
            m_EquipScreen.Draw(gameTime, numTotalPlayers != 2);
        }

        /// <summary>
        /// Shows the loot summary until an equip screen exists and the transition has finished
        /// coming in, and shows the equip screen after that. The rows start below the text lines
        /// and are pushed by m_iLootOffset, with armor in a left column and weapons in a right one,
        /// each row 60 units tall.
        /// </summary>
        public void DrawLootScreen(TimeTracker gameTime, int numPlayers)
        {
            m_transitionHelper.Draw(gameTime);
            if (m_EquipScreen == null || !m_transitionHelper.IsTransitionedIn)
            {
                Vector2 camPos = SceneRenderer.GetCameraPosition();
                m_lootBg.Position = camPos;
                m_lootBg.Draw(gameTime);
                int startHeight = (int)camPos.Y - 270 + m_iLootOffset;
                for (int i = 0; i < m_lootText.Count; i++)
                {
                    SceneRenderer.DrawString(fonts.NormalFont, m_lootText[i], new Vector2(camPos.X - SceneRenderer.GetStringWidth(fonts.NormalFont, m_lootText[i]) / 2, startHeight + i * 30), Color.White, 1500f);
                }
                m_continueButton.Position = camPos + new Vector2(0, 250);
                m_continueButton.Draw(gameTime);
                startHeight = (int)camPos.Y - 200 + m_iLootOffset + (m_lootText.Count - 1) * 30;
                for (int i = 0; i < m_foundArmor.Count; i++)
                {
                    Weapons.PlayerArmor armor = m_foundArmor[i];
                    armor.Position = new Vector2(camPos.X - 140, startHeight);
                    Color c = Color.White;
                    float[] props = armor.Properties.GetDefenseProperties();
                    bool improvement = false;
                    // Index 0 is skipped. A name turns lime if any later defense value is
                    // positive.
                    for (int j = 1; j < props.Length; j++)
                    {
                        if (props[j] > 0)
                        {
                            improvement = true;
                        }
                    }
                    if (improvement)
                    {
                        c = Color.Lime;
                    }
                    SceneRenderer.DrawString(fonts.NormalFont, armor.GetName(), armor.Position + new Vector2(50, -20), c, 1500f);
                    startHeight += 60;
                    armor.Draw(gameTime);
                }
                startHeight = (int)camPos.Y - 200 + m_iLootOffset + (m_lootText.Count - 1) * 30;
                for (int i = 0; i < m_foundWeapons.Count; i++)
                {
                    Weapons.PlayerWeapon wep = m_foundWeapons[i];
                    wep.Position = new Vector2(camPos.X + 50, startHeight);
                    Color c = Color.White;
                    float[] props = wep.Properties.GetAttackProperties();
                    bool improvement = false;
                    // Weapons use the same rule: lime when any attack property after index 0 is
                    // positive.
                    for (int j = 1; j < props.Length; j++)
                    {
                        if (props[j] > 0)
                        {
                            improvement = true;
                        }
                    }
                    if (improvement)
                    {
                        c = Color.Lime;
                    }
                    SceneRenderer.DrawString(fonts.NormalFont, wep.GetName(), wep.Position + new Vector2(50, -20), c, 1500f);
                    startHeight += 60;
                    wep.Draw(gameTime, false);
                }
            }
            else
                DrawEquipScreen(gameTime, numPlayers);
        }

        /// <summary>
        /// Draws the blink sprite during a blink and the normal sprite otherwise, then the HUD if
        /// asked, the equipped weapon, the repulse ring while active, and optionally the name in
        /// the controller's colour.
        /// </summary>
        public void Draw(TimeTracker gameTime, bool drawStats, bool drawName)
        {
            if (m_iBlinkTime > 0)
                m_sprCharacterBlink.Draw(gameTime);
            else
                m_sprCharacter.Draw(gameTime);
            if (drawStats)
                DrawStats(gameTime);
            m_lWeapons[m_iEquippedWeapon].Draw(gameTime);
            if (m_iRepulseTimer > 0)
            {
                m_repulseSpr.Draw(gameTime);
            }

            if (drawName)
            {
                SceneRenderer.DrawString(fonts.PlayerNameFont, m_name, Position + new Vector2(-SceneRenderer.GetStringWidth(fonts.PlayerNameFont, m_name) / 2, 10),
                    GSymbols.PLAYER_COLORS[m_iControlIndex], DepthConsts.PLAYER_DEPTH_TEXT + m_iControlIndex / 10.0f);
            }
        }

        /// <summary>
        /// Reading it needs both the flag and either a completed transition or an existing equip
        /// screen, so it stays false while the fade starts. Setting it to true the first time
        /// disables the body, starts the transition, builds the four loot summary lines, plays the
        /// stairs sound and sorts the found gear. Setting it to false only clears the flag.
        /// </summary>
        public bool HasPassed
        {
            get
            {
                return m_bHasPassed && (m_transitionHelper.IsTransitionedIn || m_EquipScreen != null);
            }
            set
            {
                if (value != m_bHasPassed)
                {
                    if (value)
                    {
                        m_oBlock.Enabled = false;
                        m_transitionHelper.StartTransition();
                        m_lootText = new List<string>();
                        string coinString = "Gold coins: " + m_iCoinsFound;
                        string netString = "Net Worth: " + m_iGlobalCoins;
                        string armorString = m_foundArmor.Count + " armor found";
                        string weaponsString = m_foundWeapons.Count + " weapons found";
                        m_lootText.Add(coinString);
                        m_lootText.Add(netString);
                        m_lootText.Add(armorString);
                        m_lootText.Add(weaponsString);
                        SoundEffect sound = SoundManager.GetSoundEffect("sounds/stairs");
                        SoundManager.AddSoundToPlay(sound, 1.0f, 0.0f, 0);
                        m_foundArmor.Sort(new ArmorComparer());
                        m_foundWeapons.Sort(new WeaponComparer());
                    }
                }
                m_bHasPassed = value;
            }
        }

        /// <summary>
        /// Marks an existing equip screen as completed and forced complete. It does nothing before
        /// one is spawned.
        /// </summary>
        public void ForceEnd()
        {
            if (m_EquipScreen != null)
            {
                m_EquipScreen.IsCompleted = true;
                m_EquipScreen.ForceCompleted = true;
            }
        }

        /// <summary>
        /// True only once the player has passed and the equip screen reports completion.
        /// </summary>
        public bool HasCompletedShop
        {
            get
            {
                return (HasPassed && m_EquipScreen != null && m_EquipScreen.IsCompleted);
            }
        }

        public bool HasSavedShop
        {
            get
            {
                return (HasPassed && m_EquipScreen != null && m_EquipScreen.HasSaved);
            }
        }

        /// <summary>
        /// Saves through the equip screen with the higher of the given level and the level reached.
        /// It does nothing before the screen exists.
        /// </summary>
        public void SaveData(int level)
        {
            if (m_EquipScreen != null)
            {
                m_EquipScreen.SaveData(Math.Max(level, m_iLevelReached));
            }
        }

        /// <summary>
        /// The equip screen receives this player's list objects themselves, not copies, along with
        /// controller, stash and player-count settings. Its transition is started right away.
        /// </summary>
        public void SpawnEquipScreen(bool canUseOld, int numPlayers, int playerNum)
        {
            m_EquipScreen = new EquipPurchase(this, m_foundArmor, m_foundWeapons, m_heldItems, m_oldArmor, m_oldWeapons, m_heldArmor,
                m_heldWeapons, m_iControlIndex, canUseOld, numPlayers, playerNum);
            m_transitionHelper.StartTransition();
        }

        /// <summary>
        /// Routes input by state. The loot list scrolls and continues on activate, an equip screen
        /// takes the input, a living player fights, uses items and moves, and a dead player can
        /// only move once DEATH_WAIT has passed. Before that there is no input.
        /// </summary>
        public void HandleInput(TimeTracker gameTime)
        {
            if (HasPassed && m_EquipScreen == null)
            {
                // Down minus up, so holding down gives a positive speed and lowers the offset,
                // which moves the list up.
                float speed = ControlManager.HoldingDown(m_iControlIndex) - ControlManager.HoldingUp(m_iControlIndex);
                m_iLootOffset -= (int)(speed * gameTime.FractionOfSecond * LOOTOFFSETSPEED);
                if (m_iLootOffset > 0)
                    m_iLootOffset = 0;
                // The loot list can scroll up by the longer column's height (60 units per row)
                // minus 300. With 10 items the limit is -300. The Min keeps the limit
                // at zero for short lists, so they do not scroll at all.
                if (m_iLootOffset < -(Math.Max(m_foundArmor.Count, m_foundWeapons.Count) * 60) + 300)
                {
                    m_iLootOffset = Math.Min(-(Math.Max(m_foundArmor.Count, m_foundWeapons.Count) * 60) + 300, 0);
                }
                if (ControlManager.PressedActivate(m_iControlIndex))
                {
                    SpawnEquipScreen(m_bUseFromStash, m_numPlayers, m_playerNum);
                }
            }
            else if (HasPassed && m_EquipScreen != null)
            {
                m_EquipScreen.HandleInput(gameTime);
            }
            else if (IsAlive())
            {
                HandleWeapons(gameTime);
                HandleItems(gameTime);
                HandleMovement(gameTime);
            }
            else if (m_iDeadTimer > DEATH_WAIT)
                HandleMovement(gameTime);
        }

        /// <summary>
        /// Physics callback for the player body. Returning false ignores a contact when the centres
        /// are within 10 units or the other geom is the remembered overlap, so stacked players can
        /// separate instead of locking. Other contacts return true and collide normally.
        /// </summary>
        public bool CollisionHandler(Geom g1, Geom g2, ContactList l)
        {
            float lengthSqr = (g1.Position - g2.Position).LengthSquared();
            if (lengthSqr <= 10 * 10 || m_collideGeom == g2)
            {
                // Only other players are remembered, so Update's distance check can later
                // re-enable collisions with them.
                if (g2.CollisionCategories == PhysicsObjectManager.PlayerCollisionGroup())
                {
                    m_collideGeom = g2;
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// Moves with the D-pad style inputs and aims with the sticks. The right stick sets facing
        /// and, with auto-attack on, fires every 100 ms. The left stick sets facing only after the
        /// focus delay runs out. The impulse is scaled by state: frozen or ghost .3, haste doubles,
        /// so frozen and hasted gives .6.
        /// </summary>
        public void HandleMovement(TimeTracker gameTime)
        {
            float vert = -ControlManager.HoldingUp(m_iControlIndex) + ControlManager.HoldingDown(m_iControlIndex);
            float horz = -ControlManager.HoldingLeft(m_iControlIndex) + ControlManager.HoldingRight(m_iControlIndex);
            Vector2 stick = ControlManager.RightStick(m_iControlIndex);
            float angle = stick.GetAngleFromVector();
            float modifier = stick.Length();
            if (m_bAutoFire && modifier >= .3f && IsAlive() && !HasPassed)
            {
                attackTimer += gameTime.ElapsedMilli;
                // The timer keeps its remainder, so with 16 ms frames a shot fires roughly every
                // seventh frame without drifting.
                if (attackTimer > 100)
                {
                    attackTimer -= 100;
                    if (m_fWeaponSwitchSpeed <= 0)
                    {
                        m_lWeapons[m_iEquippedWeapon].Fire();
                    }
                }
            }
           if (modifier >= .3f)
            {
                m_iFocusedTurn = FOCUS_TURN_TIME;
                // The stick angle is mirrored and offset by 1.5π to convert it into the body's
                // rotation convention.
                m_fGoalAngle = (float)(Math.PI * 1.5f + -angle);
            }
            else if (m_iFocusedTurn > 0)
            {
                m_iFocusedTurn -= gameTime.ElapsedMilli;
            }
            else
            {
                stick = ControlManager.LeftStick(m_iControlIndex);
                if (stick.Length() > .3f)
                {
                    angle = stick.GetAngleFromVector();
                    m_fGoalAngle = (float)(Math.PI * 1.5f + -angle);
                }
            }
            float modified = 1;
            if (IsFrozen())
                modified = FREEZE_MOD;
            // Ghost speed overrides the freeze modifier, since a dead player is not slowed further
            // by ice.
            if (!IsAlive())
                modified = GHOST_MOD;
            if (m_iHaste > 0)
                modified *= 2;
            m_oBlock.ApplyImpulse(modified * new Vector2(horz, vert) * m_fMovementSpeed * gameTime.PhysicsFractionOfSecond);
        }

        /// <summary>
        /// Counts down the swap cooldown, cycles to the next weapon on the shoulder button with a
        /// wrap at the end, and fires on the trigger once the cooldown is over. The old weapon is
        /// disabled before the new one is enabled.
        /// </summary>
        public void HandleWeapons(TimeTracker gameTime)
        {
            if (m_fWeaponSwitchSpeed > 0)
                m_fWeaponSwitchSpeed -= gameTime.FractionOfSecond;
            if (PressedChangeWeap())
            {
                m_lWeapons[m_iEquippedWeapon].Disable();
                m_iEquippedWeapon++;
                m_iEquippedWeapon %= m_lWeapons.Count();
                m_lWeapons[m_iEquippedWeapon].Enable();
                m_fWeaponSwitchSpeed = SWAP_SPEED;
            }
            if (PressedFire() && m_fWeaponSwitchSpeed <= 0)
            {
                m_lWeapons[m_iEquippedWeapon].Fire();
            }
        }

        /// <summary>
        /// Cycles the equipped item and uses it. A stack that drops to zero is removed and the
        /// index moves on. For example, using up item 1 of [A, B, C] leaves [A, C] and index (1 +
        /// 1) % 2 = 0, which is A.
        /// </summary>
        public void HandleItems(TimeTracker gameTime)
        {
            if (PressedChangeItem() && m_heldItems.Count > 0)
            {
                m_iEquippedItem++;
                m_iEquippedItem %= m_heldItems.Count();
            }
            if (PressedUseItem() && m_iEquippedItem < m_heldItems.Count())
            {
                m_heldItems[m_iEquippedItem].Activate(this);
                if (m_heldItems[m_iEquippedItem].Count <= 0)
                {
                    m_heldItems.RemoveAt(m_iEquippedItem);
                    if (m_heldItems.Count > 0)
                    {
                        m_iEquippedItem++;
                        m_iEquippedItem %= m_heldItems.Count();
                    }
                }
            }
        }

        public bool PressedFire()
        {
            return ControlManager.PressedButton(m_iControlIndex, Buttons.RightTrigger);
        }

        public bool PressedChangeWeap()
        {
            return ControlManager.PressedButton(m_iControlIndex, Buttons.RightShoulder);
        }

        public bool PressedUseItem()
        {
            return ControlManager.PressedButton(m_iControlIndex, Buttons.LeftTrigger);
        }

        public bool PressedChangeItem()
        {
            return ControlManager.PressedButton(m_iControlIndex, Buttons.LeftShoulder);
        }

        /// <summary>
        /// Updates every held weapon, telling each whether it is equipped. This relies on
        /// m_heldWeapons and m_lWeapons sharing indices, which GenerateWeapons sets up. Only the
        /// equipped runtime weapon gets the character's position and rotation.
        /// </summary>
        private void UpdateWeaponState(TimeTracker gameTime)
        {
            foreach (PlayerWeapon w in m_heldWeapons)
            {
                w.Update(gameTime, w == m_heldWeapons[m_iEquippedWeapon]);
            }
            m_lWeapons[m_iEquippedWeapon].SetParameters(m_sprCharacter.Position, m_sprCharacter.Rotation);
            foreach (Weapon w in m_lWeapons)
            {
                w.Update(gameTime);
            }
        }

        /// <summary>
        /// Counts the freeze down and switches off the ice particles on the frame it ends.
        /// </summary>
        private void IceUpdate(TimeTracker gameTime)
        {
            if (IsFrozen())
            {
                m_iIceTimer -= gameTime.ElapsedMilli;
                if (!IsFrozen())
                {
                    m_DmgParticleSpawner.SetIce(0);
                }
            }
        }

        /// <summary>
        /// Counts the poison down and deals m_fPoisonDamage * .2 every 200 ms, with the same death
        /// handling as DamageInner. When the poison ends, the tick timer and particles are reset.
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
                    ApplyBasicDamage(m_fPoisonDamage * .2f);
                    UpdateHealthBar();
                    if (m_fHealth <= 0)
                    {
                        ResetTimers();
                        m_hearts.RemoveAt(0);
                        m_deathLossText = DeathLoss();
                        Game1.PlayerDeath();
                    }
                }
                if (!IsPoisoned())
                {
                    m_iPoisonIterTimer = 0;
                    m_DmgParticleSpawner.SetPoison(0);
                }
            }
        }

        /// <summary>
        /// While the repulse timer runs, a new ring pulse starts whenever the timer crosses a 500
        /// ms boundary. For example, 1004 → 988 crosses one and resets the ring, while 1020 → 1004
        /// does not and grows it by 1200 units per second while fading. Enemies collected this
        /// frame are pushed straight away from the player.
        /// </summary>
        private void RepulseUpdate(TimeTracker gameTime)
        {
            if (m_iRepulseTimer > 0)
            {
                int time = m_iRepulseTimer;
                m_iRepulseTimer -= gameTime.ElapsedMilli;
                if (time / 500 != m_iRepulseTimer / 500)
                {
                    m_repulseSpr.WidthScale = 30;
                    m_repulseSpr.Alpha = 1f;
                }
                else
                {
                    m_repulseSpr.WidthScale += gameTime.FractionOfSecond * REPULSE_RADIUS * 4;
                    m_repulseSpr.Alpha -= gameTime.FractionOfSecond * 2;
                }
                m_repulseSpr.Position = Position;
                m_oRepulse.Position = Position;
                foreach (EnemyBase enemy in m_lEnemiesRepulsed)
                {
                    Vector2 direction = enemy.Position - Position;
                    direction.Normalize();
                    enemy.GetPhysicsObjects()[0].ApplyImpulse(gameTime.PhysicsFractionOfSecond * PUSH_POW * direction);
                }
                // The list is cleared each frame, so only enemies that touched the sensor during
                // the latest physics step are pushed.
                m_lEnemiesRepulsed.Clear();
            }
            else if (m_oRepulse.Enabled)
            {
                m_oRepulse.Enabled = false;
            }
        }

        /// <summary>
        /// Sensor callback that records each touching enemy at most once per frame for
        /// RepulseUpdate.
        /// </summary>
        private bool RepulseCollider(Geom g1, Geom g2, ContactList l)
        {
            if (g2.CollisionCategories == PhysicsObjectManager.EnemyCollisionGroup())
            {
                EnemyBase enemy = PhysicsObjectManager.GetEnemy(g2);
                if (!m_lEnemiesRepulsed.Contains(enemy))
                {
                    m_lEnemiesRepulsed.Add(enemy);
                }
            }
            return true;
        }

        /// <summary>
        /// Subtracts positive damage and returns only the health actually lost, without counting
        /// overkill below zero. For example, health 30 and damage 50 leave -20 and return 30. Zero
        /// or negative amounts change nothing and return 0.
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
        /// Physical damage is attack minus defense, but never below 20% of the attack. For example,
        /// attack 30 against defense 50 gives max(6, -20) = 6. Other elements subtract ten times
        /// the defense and can come out negative, which ApplyBasicDamage then ignores. During
        /// immunity the potion properties supply the defense.
        /// </summary>
        private float GetDamage(ObjectProperties attacker, AttackProperties property)
        {
            ObjectProperties props = m_properties;
            if (m_iImmuneTimer > 0)
                props = m_PotionedProperties;
            if (property == AttackProperties.PHYSICAL)
                return Math.Max(attacker.GetAttackProperty(property) * .2f, attacker.GetAttackProperty(property) - props.GetDefenseProperty(property));
            else
                return attacker.GetAttackProperty(property) - props.GetDefenseProperty(property) * 10;
        }

        private void ApplyFreeze(int timer)
        {
            // A negative timer, left over from overshooting zero, is replaced rather than added
            // to, so the new freeze is not shortened. The total freeze is capped at 5000 ms.
            if (m_iIceTimer < 0)
                m_iIceTimer = timer;
            else
                m_iIceTimer += timer;
            // Caps the total freeze at 5000 ms.
            m_iIceTimer = Math.Min(5000, m_iIceTimer);
            if (m_iIceTimer > 0)
                m_DmgParticleSpawner.SetIce(1);
        }

        /// <summary>
        /// A new poison spreads its total damage over 5 s, but only replaces the current one if it
        /// would deal more than what is left. For example, with 2500 ms left at 20 per second, 50
        /// is pending, so a 40 total is ignored and a 60 total starts at 12 per second.
        /// </summary>
        private void HandlePoisoning(ObjectProperties properties)
        {
            int poisonTime = 5000;
            float totalDmg = GetDamage(properties, AttackProperties.POISON);
            if (m_iPoisonTimer / 1000f * m_fPoisonDamage < totalDmg)
            {
                m_iPoisonTimer = poisonTime;
                m_iPoisonIterTimer = 0;
                m_fPoisonDamage = totalDmg / (poisonTime / 1000f);
                m_DmgParticleSpawner.SetPoison(1);
            }
        }

        /// <summary>
        /// Advances the dead timer and handles the ghost phase. With no hearts left, the timer
        /// stops just past 6000 ms, so the later stages and revival never come. The character fades
        /// to half alpha after DEATH_WAIT, the revive sound plays as the timer crosses 12000 ms,
        /// and health is restored past 15000 ms.
        /// </summary>
        private void DeathUpdate(TimeTracker gameTime)
        {
            if (!IsAlive())
            {
                if (m_hearts.Count > 0 || m_iDeadTimer < 6000)
                    m_iDeadTimer += gameTime.ElapsedMilli;
                if (m_iDeadTimer - gameTime.ElapsedMilli / 1000 > m_iDeadTimer / 1000)
                {
                    // Seconds left until revival. For example, at 7500 ms this gives (15000 -
                    // 7500) / 1000 = 7 sec.
                    respawn_text_timer = ((DEATH_GHOST + DEATH_WAIT - m_iDeadTimer) / 1000) + " sec";
                }
                if (m_iDeadTimer > DEATH_WAIT)
                {
                    m_sprCharacter.Alpha -= gameTime.FractionOfSecond / 4;
                    if (m_sprCharacter.Alpha < .5f)
                        m_sprCharacter.Alpha = .5f;
                    m_sprCharacterBlink.Alpha = m_sprCharacter.Alpha;
                }
                if (m_iDeadTimer > 12000 && m_iDeadTimer - gameTime.ElapsedMilli <= 12000)
                {
                    SoundManager.AddSoundToPlay(m_reviveSound, 1.0f, 0.0f, 0);
                }
                if (m_iDeadTimer > DEATH_WAIT + DEATH_GHOST)
                {
                    m_fHealth = BASE_HEALTH;
                    UpdateHealthBar();
                    m_sprCharacter.Color = Color.White;
                    m_sprCharacter.Alpha = 1;
                    m_sprCharacterBlink.Color = m_sprCharacter.Color;
                    m_sprCharacterBlink.Alpha = m_sprCharacter.Alpha;
                }
            }
        }

        /// <summary>
        /// Turns the body toward m_fGoalAngle. The rate is m_fTurnSpeed while far from the goal and
        /// shrinks with the remaining gap when within .5 rad of it, with the gap measured across
        /// the 2π wrap when that is shorter. The turn goes the direct way when the raw difference
        /// is under π, and the other way around otherwise.
        /// </summary>
        public void HandlePlayerRotation(TimeTracker gameTime)
        {
            //Angle change
            float angleChange = 0;
            float slowLim = .5f;
            if (Math.Abs(m_oBlock.Rotation - m_fGoalAngle) > slowLim && Math.Abs(m_oBlock.Rotation - m_fGoalAngle) < Math.PI * 2 - slowLim)
            {
                angleChange = m_fTurnSpeed;
            }
            else if (Math.Abs(m_oBlock.Rotation - m_fGoalAngle) <= slowLim)
            {
                angleChange = m_fTurnSpeed * Math.Abs(m_oBlock.Rotation - m_fGoalAngle);
            }
            else
            {
                angleChange = m_fTurnSpeed * (2 * (float)Math.PI - Math.Abs(m_oBlock.Rotation - m_fGoalAngle));
            }

            if (Math.Abs(m_oBlock.Rotation - m_fGoalAngle) < Math.PI)
                m_oBlock.Rotate(Math.Sign(m_fGoalAngle - m_oBlock.Rotation) * angleChange * gameTime.FractionOfSecond);
            else if (m_fGoalAngle > Math.PI)
                m_oBlock.Rotate(-angleChange * gameTime.PhysicsFractionOfSecond);
            else
                m_oBlock.Rotate(angleChange * gameTime.PhysicsFractionOfSecond);
        }

        /// <summary>
        /// Sets the bar width to 99 * health / BASE_HEALTH, clamped at zero, so 1000 health gives
        /// 49.5. The scale and origin are then recomputed from that width. Above RED_LIMIT the red
        /// pulse phase is reset, so the next pulse starts at alpha .1.
        /// </summary>
        public void UpdateHealthBar()
        {
            m_hudHealthSpr.GetSpriteImage().Width = Math.Max(0, 99 * m_fHealth / BASE_HEALTH);
            m_hudHealthSpr.SurfaceScale = new Vector2(m_hudHealthSpr.GetSpriteImage().Width, m_hudHealthSpr.GetSpriteImage().Height);
            m_hudHealthSpr.Origin = new Vector2(-m_hudHealthSpr.SurfaceScale.X / 2, 0);
            if (m_fHealth / BASE_HEALTH > RED_LIMIT)
                m_fDyingTimer = 0;
        }

        public int GetControllerId()
        {
            return m_iControlIndex;
        }

        /// <summary>
        /// Reads the sprite position. Setting it teleports the body and both sprites together and
        /// resets the step tracker, so UpdateWalk does not count the jump as walking.
        /// </summary>
        public Vector2 Position
        {
            get
            {
                return m_sprCharacter.Position;
            }
            set
            {
                m_vLastPos = m_sprCharacter.Position;
                m_oBlock.Position = value;
                m_sprCharacter.Position = value;
                m_sprCharacterBlink.Position = value;
                m_vPreviousPos = value;
            }
        }

        public Vector2 LastPosition
        {
            get
            {
                return m_vLastPos;
            }
        }

        /// <summary>
        /// Sprays NUM_BLEEDS blood particles away from the attacker, each within about one radian
        /// of the direct line and at a random speed, then plays the hurt sound.
        /// </summary>
        void Bleed(Vector2 attackerPos)
        {
            Vector2 dir = Position - attackerPos;
            dir.Normalize();
            float ang = dir.GetAngleFromVector();
            for (int i = 0; i < NUM_BLEEDS; i++)
            {
                float angle = ang + SceneRenderer.GetRand(-1, 1);

                dir = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
                dir *= SceneRenderer.GetRand(100, 200);
                ParticleManager.GetParticle().Initialize(m_bloodImage, m_sprCharacter.Position, DepthConsts.BLOOD_DEPTH, (int)SceneRenderer.GetRand(700, 1300),
                    dir, true, Color.White, Color.White, 10, 200, false, new Vector2(), SceneRenderer.GetRand(0, (float)Math.PI * 2), 0, new Vector2());
            }
            SoundManager.AddSoundToPlay(m_hurtSound, 1.0f, 0.0f, 0);
        }

        /// <summary>
        /// Only queues the hit. Update applies it, so damage raised inside callbacks lands at a
        /// fixed point in the frame.
        /// </summary>
        public void Damage(ObjectProperties properties)
        {
            m_lDamages.Add(properties);
        }

        /// <summary>
        /// Applies one queued hit to a living player who has not passed. Physical, fire (×1.3),
        /// ice, and vampire damage are applied in turn, then poison, bleeding, bar refresh and
        /// vibration. Each step uses the health actually removed, so overkill gives no freeze or
        /// enemy healing. Reaching zero resets timers, removes a heart, rolls the loss and reports
        /// the death.
        /// </summary>
        private void DamageInner(ObjectProperties properties)
        {
            if (IsAlive() && !HasPassed)
            {
                ApplyBasicDamage(GetDamage(properties, AttackProperties.PHYSICAL));
                ApplyBasicDamage(GetDamage(properties, AttackProperties.FIRE) * 1.3f);
                // The health actually removed by ice is turned into freeze time. For example, 40
                // health removed gives 40 * 500 / 10 = 2000 ms, and ApplyFreeze then caps the
                // total at 5000 ms.
                float healthRemoved = ApplyBasicDamage(GetDamage(properties, AttackProperties.ICE));
                ApplyFreeze((int)(healthRemoved * 500 / 10));
                healthRemoved = ApplyBasicDamage(GetDamage(properties, AttackProperties.VAMPIRE));
                // The enemy that owns the attack heals one tenth of the health the vampire damage
                // took.
                properties.GetEnemyOwner().Heal(healthRemoved / 10);
                HandlePoisoning(properties);
                Bleed(properties.GetEnemyOwner().Position);
                UpdateHealthBar();
                ControlManager.SetVibration(m_iControlIndex, .2f);
                if (m_fHealth <= 0)
                {
                    ResetTimers();
                    m_hearts.RemoveAt(0);
                    m_deathLossText = DeathLoss();
                    Game1.PlayerDeath();
                }
            }
        }

        /// <summary>
        /// Ends all effects on death. Timers set to 1 expire on the next update pass, which runs
        /// each effect's end-of-effect cleanup. The dead timer restarts from zero.
        /// </summary>
        public void ResetTimers()
        {
            m_iDeadTimer = 0;
            m_iIceTimer = 1;
            m_iPoisonTimer = 1;
            m_iPoisonIterTimer = 0;
            m_iHaste = 1;
            m_iImmuneTimer = 1;
            m_iRepulseTimer = 0;
        }

        public void AwardWeapon(PlayerWeapon w)
        {
            m_foundWeapons.Add(w);
        }

        public void AwardArmor(PlayerArmor a)
        {
            m_foundArmor.Add(a);
        }

        /// <summary>
        /// Adds one to the stack chosen by type index: 0 health, 1 repulse, 2 elemental, 3 haste, 4
        /// bomb. A missing type starts a new stack of one. It returns false when that stack already
        /// holds 20 or the index is unknown.
        /// </summary>
        public bool AwardItem(int i)
        {
            if (i == 0)
            {
                foreach (ItemBase item in m_heldItems)
                {
                    if (item is HealthPotion)
                    {
                        if (item.Count < 20)
                        {
                            item.Count++;
                            return true;
                        }
                        else
                            return false;
                    }
                }
                m_heldItems.Add(new HealthPotion());
                m_heldItems.Last().Count = 1;
                return true;
            }
            else if (i == 1)
            {
                foreach (ItemBase item in m_heldItems)
                {
                    if (item is Repulse)
                    {
                        if (item.Count < 20)
                        {
                            item.Count++;
                            return true;
                        }
                        else
                            return false;
                    }
                }
                m_heldItems.Add(new Repulse());
                m_heldItems.Last().Count = 1;
                return true;
            }
            else if (i == 2)
            {
                foreach (ItemBase item in m_heldItems)
                {
                    if (item is ElementalPotion)
                    {
                        if (item.Count < 20)
                        {
                            item.Count++;
                            return true;
                        }
                        else
                            return false;
                    }
                }
                m_heldItems.Add(new ElementalPotion());
                m_heldItems.Last().Count = 1;
                return true;
            }
            else if (i == 3)
            {
                foreach (ItemBase item in m_heldItems)
                {
                    if (item is HastePotion)
                    {
                        if (item.Count < 20)
                        {
                            item.Count++;
                            return true;
                        }
                        else
                            return false;
                    }
                }
                m_heldItems.Add(new HastePotion());
                m_heldItems.Last().Count = 1;
                return true;
            }
            else if (i == 4)
            {
                foreach (ItemBase item in m_heldItems)
                {
                    if (item is BombyPotion)
                    {
                        if (item.Count < 20)
                        {
                            item.Count++;
                            return true;
                        }
                        else
                            return false;
                    }
                }
                m_heldItems.Add(new BombyPotion());
                m_heldItems.Last().Count = 1;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Rolls the loss after a heart is removed. With hearts left, it drops one random found
        /// weapon or armor piece and 10–30% of the immediate coins, and returns the message. With
        /// none left, it clears all found gear, takes all immediate coins and returns an empty
        /// string. Found, immediate and global coins all drop by the same amount.
        /// </summary>
        public string DeathLoss()
        {
            int numObj = m_foundWeapons.Count + m_foundArmor.Count;
            int goldLost = (int)(m_iCoinsFoundImmediate * SceneRenderer.GetRand(.1f, .3f));
            string ret = "";
            if (m_hearts.Count > 0)
            {
                if (numObj > 0)
                {
                    // One index spans both lists: first the weapons, then the armor, offset by the
                    // weapon count.
                    int ind = (int)Math.Floor(SceneRenderer.GetRand(0, numObj));
                    if (ind < m_foundWeapons.Count)
                    {
                        ret = "You lost: " + m_foundWeapons[ind].GetName() + " and " + goldLost + " coins";
                        m_foundWeapons.RemoveAt(ind);
                    }
                    else if (ind < m_foundWeapons.Count + m_foundArmor.Count)
                    {
                        ret = "You lost: " + m_foundArmor[ind - m_foundWeapons.Count].GetName() + " and " + goldLost + " coins";
                        m_foundArmor.RemoveAt(ind - m_foundWeapons.Count);
                    }
                }
                else
                {
                    ret = "You lost: " + goldLost + " coins";
                }
            }
            else
            {
                m_foundArmor.Clear();
                m_foundWeapons.Clear();
                goldLost = m_iCoinsFoundImmediate;
            }
            m_iCoinsFound -= goldLost;
            m_iCoinsFoundImmediate -= goldLost;
            m_iGlobalCoins -= goldLost;
            m_strCoins = m_iCoinsFound.ToString();
            return ret;
        }

        /// <summary>
        /// Adds to the level, immediate and global coin counts, and updates the HUD string and the
        /// game's coin display.
        /// </summary>
        public void AwardCoins(int c)
        {
            m_iCoinsFound += c;
            m_iCoinsFoundImmediate += c;
            m_iGlobalCoins += c;
            m_strCoins = m_iCoinsFound.ToString();
            Game1.SetCoin(m_iCoinsFound);
        }

        public int Coins
        {
            get
            {
                return m_iCoinsFound;
            }
            // Sets only the level's found coins. The global and immediate counts are left
            // unchanged.
            set
            {
                m_iCoinsFound = value;
                m_strCoins = m_iCoinsFound.ToString();
                Game1.SetCoin(m_iCoinsFound);
            }
        }

        public bool IsAlive()
        {
            return m_fHealth > 0;
        }

        public bool IsEnabled()
        {
            return m_oBlock.Enabled;
        }

        public bool IsFrozen()
        {
            return m_iIceTimer > 0;
        }

        public bool IsPoisoned()
        {
            return m_iPoisonTimer > 0;
        }

        /// <summary>
        /// Adds health up to BASE_HEALTH and refreshes the bar, which may also reset the red pulse.
        /// </summary>
        public void Heal(float value)
        {
            m_fHealth += value;
            if (m_fHealth > BASE_HEALTH)
            {
                m_fHealth = BASE_HEALTH;
            }
            UpdateHealthBar();
        }

        public PhysicalRepresentation GetPhysicsObj()
        {
            return m_oBlock;
        }

        /// <summary>
        /// Keeps the longer of the current and new repulse times, and enables the sensor at the
        /// player.
        /// </summary>
        public void ActivateRepulse(int time)
        {
            m_iRepulseTimer = Math.Max(m_iRepulseTimer, time);
            m_oRepulse.Position = Position;
            m_oRepulse.Enabled = true;
        }

        public List<Weapons.PlayerWeapon> HeldWeapons
        {
            get
            {
                return m_heldWeapons;
            }
            // Replacing the held weapons rebuilds the runtime weapons and resets the equipped
            // index to the first sword.
            set
            {
                m_heldWeapons = value;
                GenerateWeapons();
            }
        }

        public List<Weapons.PlayerArmor> HeldArmor
        {
            get
            {
                return m_heldArmor;
            }
            // Replacing the held armor adds each piece's defense through SetArmorProperties.
            set
            {
                m_heldArmor = value;
                GenerateArmor();
            }
        }

        public List<Weapons.PlayerWeapon> FoundWeapons
        {
            get
            {
                return m_foundWeapons;
            }
            set
            {
                m_foundWeapons = value;
            }
        }

        public List<Weapons.PlayerArmor> FoundArmor
        {
            get
            {
                return m_foundArmor;
            }
            set
            {
                m_foundArmor = value;
            }
        }

        public List<Items.ItemBase> HeldItems
        {
            get
            {
                return m_heldItems;
            }
            set
            {
                m_heldItems = value;
            }
        }

        public List<Weapons.PlayerWeapon> OldWeapons
        {
            get
            {
                return m_oldWeapons;
            }
            set
            {
                m_oldWeapons = value;
            }
        }

        public List<Weapons.PlayerArmor> OldArmor
        {
            get
            {
                return m_oldArmor;
            }
            set
            {
                m_oldArmor = value;
            }
        }

        /// <summary>
        /// Builds one runtime weapon per held weapon in the same order and equips the first sword.
        /// Without a sword, m_iEquippedWeapon keeps its previous value.
        /// </summary>
        public void GenerateWeapons()
        {
            m_lWeapons.Clear();
            bool foundStart = false;
            int count = 0;
            foreach (PlayerWeapon pw in m_heldWeapons)
            {
                if (!foundStart && pw.Type == WeaponTypes.WEAP_SWORD)
                {
                    m_iEquippedWeapon = count;
                    foundStart = true;
                }
                m_lWeapons.Add(pw.GenerateWeapon(this));
                count++;
            }
        }

        /// <summary>
        /// Replaces all held weapons with one level-based weapon and rebuilds the runtime list.
        /// </summary>
        public void SetStarterWeapon(int level)
        {
            m_heldWeapons.Clear();
            m_heldWeapons.Add(new PlayerWeapon(level));
            GenerateWeapons();
        }

        public int GlobalCoins
        {
            get
            {
                return m_iGlobalCoins;
            }
            set
            {
                m_iGlobalCoins = value;
            }
        }

        public void GenerateArmor()
        {
            foreach (PlayerArmor pa in m_heldArmor)
            {
                SetArmorProperties(pa.Properties);
            }
        }

        /// <summary>
        /// Builds potion defenses that keep the current physical defense and set 500 for each
        /// element. Because elemental damage subtracts ten times the defense, attacks under 5000
        /// deal nothing. Current ice and poison are cut to 1 ms so they end on the next update with
        /// their cleanup.
        /// </summary>
        public void CreateElementalImmunity(int time)
        {
            m_PotionedProperties = new ObjectProperties(this, null);
            m_PotionedProperties.SetProperty(AttackProperties.PHYSICAL, 0, m_properties.GetDefenseProperty(AttackProperties.PHYSICAL));
            m_PotionedProperties.SetProperty(AttackProperties.FIRE, 0, 500);
            m_PotionedProperties.SetProperty(AttackProperties.ICE, 0, 500);
            m_PotionedProperties.SetProperty(AttackProperties.POISON, 0, 500);
            m_PotionedProperties.SetProperty(AttackProperties.VAMPIRE, 0, 500);
            if (m_iIceTimer > 0)
                m_iIceTimer = 1;
            if (m_iPoisonTimer > 0)
                m_iPoisonTimer = 1;
            m_iImmuneTimer = time;
            m_ImmunePotionParticleSpawner.SetFire(10);
            m_ImmunePotionParticleSpawner.SetIce(10);
            m_ImmunePotionParticleSpawner.SetPoison(10);
            m_ImmunePotionParticleSpawner.SetVamp(10);
        }

        public void ActivateHaste(int time)
        {
            m_iHaste = time;
        }

        /// <summary>
        /// Fires 20 projectiles outward in steps of 2π/20 at speed 300 with duration 1000, using
        /// the equipped weapon's properties. Each ignores the geom of the properties' player owner.
        /// </summary>
        public void ActivateBomb()
        {
            int numProj = 20;
            float speed = 300;
            float dur = 1000;

            for (float i = 0; i < 2 * Math.PI; i += (float)(2 * Math.PI / numProj))
            {
                PointProjectile proj = GetProjectile(m_projectileImg);
                proj.Initialize(speed * new Vector2(-(float)Math.Sin(i), (float)Math.Cos(i)), m_lWeapons[m_iEquippedWeapon].Properties, dur, false, true, true, true, Position);
                proj.AddIgnoreGeom(m_properties.GetPlayerOwner().GetPhysicsObj().GetGeom());
            }
        }

        /// <summary>
        /// Reuses the first destroyed projectile in the pool with the new image, or adds a new one
        /// when all are in use. The pool only grows.
        /// </summary>
        public PointProjectile GetProjectile(SpriteImage img)
        {
            for (int i = 0; i < m_projectiles.Count; i++)
            {
                if (m_projectiles[i].Destroyed)
                {
                    m_projectiles[i].SetImage(img);
                    return m_projectiles[i];
                }
            }
            RenderSprite spr = new RenderSprite(img, new Vector2(), DepthConsts.PROJECTILE_DEPTH);
            spr.Origin = new Vector2(0, spr.SurfaceScale.Y / 2);
            m_projectiles.Add(new PointProjectile(spr));
            return m_projectiles.Last();
        }
    }
}
