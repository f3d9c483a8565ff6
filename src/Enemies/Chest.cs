/*
 * A breakable chest that uses the enemy physics and damage machinery. The constructor creates its
 * sprite and a physics block from the sprite's size. It registers the block as an enemy geometry
 * so weapons can hit it, and sets up a damage particle spawner. Any hit goes through the base
 * damage logic, then spawns a coin burst, queues coin sounds, applies loot and sets health to
 * zero. Every update clears the block's rotation before the base update runs.
 */
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

using PlayerData;
using Renderer;

using Physics;

namespace Enemies
{
    class Chest : EnemyBase
    {
        private const int NUM_COINS_SPAWN = 40;
        private const float GROUND_DRAG = 60f;
        private const float ROTATION_DRAG = 100f;

        private SpriteImage m_coin;
        private SoundEffect m_coinSound;
        private int m_iCoinCount;

        public Chest(Vector2 pos, int numCoins, int levelNum)
            : base()
        {
            m_coin = SpriteManager.GetImage("images/fullspritesheet", new Rectangle(965, 68, 16, 16));
            m_coinSound = SoundManager.GetSoundEffect("sounds/coin");
            m_iCoinCount = numCoins;

            m_lSprCharacter.Add(
                SpriteManager.GetSprite(
                "images/fullspritesheet",
                new Rectangle(960, 885, 60, 60),
                pos,
                DepthConsts.ENEMY_DEPTH
                ));
            // The rectangle is offset by half the sprite's surface scale; with pos (100,100) and
            // the 60x60 source it becomes (130,130,60,60).
            m_lBlock.Add(
                PhysicsObjectManager.CreatePhysicalRepresentation(
                new Rectangle(
                    (int)(pos.X + m_lSprCharacter.Last().SurfaceScale.X / 2),
                    (int)(pos.Y + m_lSprCharacter.Last().SurfaceScale.Y / 2),
                    (int)m_lSprCharacter.Last().SurfaceScale.X,
                    (int)m_lSprCharacter.Last().SurfaceScale.Y),
                PhysicsObjectManager.EnemyCollisionGroup()
                ));
            m_lBlock.Last().GroundDrag = GROUND_DRAG;
            m_lBlock.Last().RotationalDrag = ROTATION_DRAG;
            // The sprite is moved onto the block's position so that drawing and collision start
            // out aligned.
            m_lSprCharacter.Last().Position = m_lBlock.Last().Position;
            PhysicsObjectManager.AddEnemyGeom(m_lBlock.Last(), this);
            m_DmgParticleSpawner = new CharacterParticleSpawner(m_lSprCharacter[0], 200);

            SetCost(8.0f, 0);
        }

        public void AddItem()
        {
        }

        public override void Damage(ObjectProperties properties)
        {
            // Health is zeroed last, after the base damage handling, so whatever the base left,
            // one hit finishes the chest.
            base.Damage(properties);
            SpawnCoinParticles(NUM_COINS_SPAWN);
            PlayCoinSound();
            ApplyLoot();
            Health = 0;
        }

        private void PlayCoinSound()
        {
            // Five copies are queued, each with its own random arguments in the ranges 0.7–1.0,
            // -0.3–0.3 and 0–300, so the coins do not sound as one identical clip.
            for (int i = 0; i < 5; i++)
            {
                SoundManager.AddSoundToPlay(m_coinSound, SceneRenderer.GetRand(0.7f, 1.0f), SceneRenderer.GetRand(-0.3f, 0.3f), (int)SceneRenderer.GetRand(0.0f, 300f));
            }
        }

        private void SpawnCoinParticles(int count)
        {
            for (int i = 0; i < count; i++)
            {
                // Each coin gets a random lifetime argument of 800–2000, a horizontal spread of
                // ±200 with a negative (screen-upward) Y of 200–400, and a constant (0,1000)
                // vector.
                ParticleManager.GetParticle().Initialize(
                    m_coin,
                    Position,
                    DepthConsts.CHEST_COIN_DEPTH,
                    (int)SceneRenderer.GetRand(800, 2000),
                    new Vector2(SceneRenderer.GetRand(-200, 200), SceneRenderer.GetRand(-200, -400)),
                    true,
                    Color.White,
                    Color.White,
                    m_coin.GetPageRect().Width,
                    m_coin.GetPageRect().Width,
                    false,
                    new Vector2(0, 1000));
            }
        }
        public override void Update(TimeTracker gameTime)
        {
            // Zeroing rotation every frame, before the base update, keeps the chest upright
            // whatever the physics contacts do.
            m_lBlock.Last().Rotation = 0.0f;
            m_lBlock.Last().Rotate(0);
            base.Update(gameTime);
        }
    }
}
