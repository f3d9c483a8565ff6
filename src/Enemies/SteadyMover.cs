/*
 * Shared behaviour for ground enemies that chase the nearest player. A subclass sets m_properties,
 * then calls one Initialize overload (polygon, box or circle) to add its main body and run
 * InitializeInner. Only after that may it call AddAttachment, because InitializeInner creates the
 * attachment list. Each Update first sets Enabled and Visible from the home tile and the distance
 * to the target. While enabled, it applies hits queued by Damage, counts down the attack cooldown,
 * walks and leaps along the facing, updates attachments and turns toward the goal angle.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

using FarseerGames.FarseerPhysics.Collisions;

using Renderer;

using PlayerData;

using Physics;

using Map;


using MathTools;

namespace Enemies
{
    public abstract class SteadyMover : EnemyBase
    {
        /// <summary>
        /// This value is in milliseconds, since the timers that use it advance by ElapsedMilli. So
        /// 1000 means one leap or one contact hit per second.
        /// </summary>
        protected const int BASE_ATTACK_SPEED = 1000;

        /// <summary>
        /// Both values are static and shared by every enemy. Each InitializeInner overwrites them
        /// with the screen diagonal, so 640 and 650 only hold until the first enemy is initialized.
        /// </summary>
        public static float ENABLED_DIST = 640; //Distance the direct line of the player characters to the outside corners of the screen.
        public static float VISIBLE_DIST = 650;

        float m_fMovementSpeed;
        float m_fTurnSpeed;
        /// <summary>
        /// In radians. UpdateWalk sets it to the angle of the enemy-minus-target vector plus π/2,
        /// and HandlePlayerRotation turns m_lBlock[0] toward it.
        /// </summary>
        float m_fGoalAngle;

        int m_iLeapWait;
        int m_iLeapTimer;
        float m_fLeapIneria;

        PlayerData.Player m_target;

        /// <summary>
        /// Cooldown in milliseconds shared by every contact handler, including subclass ones like
        /// Boar's tusks. All parts of one enemy together hit a player at most once per
        /// m_iAttackWait.
        /// </summary>
        protected int m_iAttackWait;
        protected int m_iAttackTimer;

        private const int NUM_BLEEDS = 5;

        SoundEffect m_deathSound;
        SpriteImage m_bloodImage;

        List<Attachabales.Attachment> m_attachments;

        /// <summary>
        /// Hits queued by Damage and applied in Update in arrival order, so health changes and
        /// death effects always happen in Update.
        /// </summary>
        List<ObjectProperties> m_lDamages;

        public SteadyMover()
        {
        }

        public void Initialize(Vector2 pos, RenderSprite character, Vertices points, float moveSpeed, float turnSpeed, int leapWait, float leapInertia, int health, int attackWait)
        {
            m_lBlock.Add(PhysicsObjectManager.CreatePhysicalRepresentation(points, pos, PhysicsObjectManager.EnemyCollisionGroup()));
            InitializeInner(pos, character, moveSpeed, turnSpeed, leapWait, leapInertia, health, attackWait);
        }

        public void Initialize(Vector2 pos, RenderSprite character, Vector2 scale, float moveSpeed, float turnSpeed, int leapWait, float leapInertia, int health, int attackWait)
        {
            // The rectangle is shifted by half of scale. For example, pos (100, 100) with scale
            // (32, 32) gives Rectangle(116, 116, 32, 32); the int casts drop any fractions.
            m_lBlock.Add(PhysicsObjectManager.CreatePhysicalRepresentation(new Rectangle((int)(pos.X + scale.X / 2), (int)(pos.Y + scale.Y / 2), (int)scale.X, (int)scale.Y), PhysicsObjectManager.EnemyCollisionGroup()));
            InitializeInner(pos, character, moveSpeed, turnSpeed, leapWait, leapInertia, health, attackWait);
        }

        public void Initialize(Vector2 pos, RenderSprite character, int radius, float moveSpeed, float turnSpeed, int leapWait, float leapInertia, int health, int attackWait)
        {
            m_lBlock.Add(PhysicsObjectManager.CreatePhysicalRepresentation(radius, pos, PhysicsObjectManager.EnemyCollisionGroup()));
            InitializeInner(pos, character, moveSpeed, turnSpeed, leapWait, leapInertia, health, attackWait);
        }

        private void InitializeInner(Vector2 pos, RenderSprite character, float moveSpeed, float turnSpeed, int leapWait, float leapInertia, int health, int attackWait)
        {

            // 640 squared plus 360 squared is 539200, so ENABLED_DIST becomes about 734.3 and
            // VISIBLE_DIST about 834.3.
            float screenDiagonal = (float)Math.Sqrt(640 * 640 + 360 * 360);

            ENABLED_DIST = screenDiagonal;
            VISIBLE_DIST = screenDiagonal + 100;

            m_lBlock.Last().SetCollisionHandler(new CollisionEventHandler(CollisionHandler));

            m_attachments = new List<Attachabales.Attachment>();

            m_bloodImage = SpriteManager.GetImage("images/fullspritesheet", new Rectangle(626, 3, 28, 28));
            m_deathSound = SoundManager.GetSoundEffect("sounds/deadenemy2");

            float dist;
            // This target is only the starting choice. UpdateEnabled picks a new one whenever the
            // current target is out of range, dead or disabled.
            m_target = PhysicsObjectManager.FindClosestPlayer(pos, ENABLED_DIST, out dist);

            m_lSprCharacter.Add(character);
            m_lSprCharacter.Last().Position = m_lBlock.Last().Position;


            PhysicsObjectManager.AddEnemyGeom(m_lBlock.Last(), this);

            m_fMovementSpeed = moveSpeed;
            m_fTurnSpeed = turnSpeed;
            m_fGoalAngle = 0f;

            m_iLeapWait = leapWait;
            // A random start between 0 and leapWait keeps enemies created together from leaping in
            // step.
            m_iLeapTimer = (int)SceneRenderer.GetRand(0, leapWait);
            m_fLeapIneria = leapInertia;

            Health = health;

            // Starting at 0 lets the first contact with a player deal damage at once.
            m_iAttackTimer = 0;
            m_iAttackWait = attackWait;

            m_DmgParticleSpawner = new CharacterParticleSpawner(m_lSprCharacter[0], 200);

            m_lDamages = new List<ObjectProperties>(1);

            UpdateHomeTile();

        }

        public void AddAttachment(Attachabales.Attachment a)
        {
            m_attachments.Add(a);
        }

        /// <summary>
        /// Returns true for every pair, so player contacts still resolve physically while damage
        /// waits on the cooldown.
        /// </summary>
        public bool CollisionHandler(Geom g1, Geom g2, ContactList l)
        {
            if (g2.CollisionCategories == PhysicsObjectManager.PlayerCollisionGroup() && m_iAttackTimer <= 0) //If character is colliding with our belt...
            {
                PhysicsObjectManager.GetPlayer(g2).Damage(m_properties);

                m_iAttackTimer = m_iAttackWait;
            }

            return true;
        }

        private void Bleed(Vector2 attackerPos)
        {

            // Blood flies away from the attacker as five particles within ±1 radian of that
            // direction. Each moves at a speed of 100 to 200 and lives 700 to 1300 ms.
            Vector2 shootDir = Position - attackerPos;
            shootDir.Normalize();

            float baseAngle = VectorTools.GetAngleFromVector(shootDir);

            for (int j = 0; j < NUM_BLEEDS; j++)
            {
                float shootAngle = baseAngle + SceneRenderer.GetRand(-1, 1);
                shootDir = new Vector2((float)Math.Cos(shootAngle), (float)Math.Sin(shootAngle));

                shootDir *= SceneRenderer.GetRand(100, 200);

                AnimateParticle particle = ParticleManager.GetParticle();
                particle.Initialize(m_bloodImage, m_lSprCharacter[0].Position, DepthConsts.BLOOD_DEPTH, (int)SceneRenderer.GetRand(700, 1300),
                    shootDir, true, Color.White, Color.White, 10, 200, false, Vector2.Zero, SceneRenderer.GetRand(0, MathHelper.TwoPi), 0f, Vector2.Zero);
            }
        }

        /// <summary>
        /// Only queues the hit. Health does not change until the next Update in which this enemy is
        /// enabled.
        /// </summary>
        public override void Damage(ObjectProperties properties)
        {
            m_lDamages.Add(properties);
        }

        /// <summary>
        /// Death is called after every hit and checks IsAlive itself, so only a hit that leaves the
        /// enemy not alive triggers the death effects.
        /// </summary>
        private void DamageInner(ObjectProperties properties)
        {
            base.Damage(properties);
            Bleed(properties.GetPlayerOwner().Position);
            Death();
        }

        public override void Death()
        {


            // On death every sprite is hidden and replaced by a 500 ms fade particle with the same
            // image and pose, and then loot and the death count are handled. base.Death runs
            // either way.
            if (!IsAlive())
            {
                SoundManager.AddSoundToPlay(m_deathSound, 1f, 0f, 0);

                foreach (RenderSprite dw in m_lSprCharacter)
                {
                    dw.Alpha = 0; //Invisible.
                }

                CreateFadeout();

                ApplyLoot();

                TopDownRPGLike.Game1.RegisterEnemyDeath();
            }

            base.Death();
        }

        private void CreateFadeout()
        {
            AnimateParticle particle;

            foreach (RenderSprite dw in m_lSprCharacter)
            {
                particle = ParticleManager.GetParticle();
                particle.Initialize(dw.GetSpriteImage(), dw.Position, dw.Depth, 500, Vector2.Zero, true, Color.White, Color.White, dw.WidthScale, dw.WidthScale, false, Vector2.Zero, dw.Rotation, 0, dw.Origin);
            }
        }

        public void Push(Vector2 dir)
        {
            m_lBlock[0].ApplyImpulse(dir);
        }

        private void UpdateEnabled()
        {
            if (MapBuilder.IsInEnabledRange(m_vHomeTile))
            {
                // Compares squared distances to avoid a square root. For example, 600 pixels away
                // gives 360000, which is under the limit of about 539200.
                float dist2 = (Position - m_target.Position).LengthSquared();

                if (dist2 <= ENABLED_DIST * ENABLED_DIST && m_target.IsAlive() && m_target.IsEnabled())
                {
                    Enabled = true;
                }
                else
                {
                    // Looks for the nearest player within VISIBLE_DIST. A negative dist2 is
                    // treated as no player found, which disables and hides the enemy.
                    m_target = PhysicsObjectManager.FindClosestPlayer(Position, VISIBLE_DIST, out dist2);

                    if (dist2 > ENABLED_DIST * ENABLED_DIST || dist2 < 0)
                    {
                        Enabled = false;
                    }
                    else
                    {
                        Enabled = true;
                    }
                }

                // Visibility uses the dist2 from whichever branch ran. An enemy between about 734
                // and 834 pixels from its target is therefore visible but disabled.
                if (dist2 > VISIBLE_DIST * VISIBLE_DIST || dist2 < 0)
                {
                    Visible = false;
                }
                else
                {
                    Visible = true;
                }
            }
            else
            {
                Enabled = Visible = false;
            }
        }

        private void UpdateWalk(TimeTracker gameTime, float moveMod, Vector2 dirMove)
        {
            Vector2 dirToTarget = m_lBlock[0].Position - m_target.Position;

            // A zero vector cannot be normalized, so an enemy standing exactly on its target gets
            // a small X offset instead.
            if (dirToTarget.X == dirToTarget.Y && dirToTarget.X == 0)
                dirToTarget.X = 0.1f;

            dirToTarget.Normalize();
            m_fGoalAngle = VectorTools.GetAngleFromVector(dirToTarget);
            m_fGoalAngle += (float)Math.PI / 2;

            // The impulse follows the current facing, not the line to the target, so the enemy
            // only closes in as HandlePlayerRotation turns it. For example, speed 2000 with a
            // fraction of 0.016 pushes 32, or 16 when frozen.
            m_lBlock[0].ApplyImpulse(-dirMove * m_fMovementSpeed * gameTime.PhysicsFractionOfSecond * moveMod);
        }

        private void UpdateLeap(TimeTracker gameTime, float moveMod, Vector2 dirMove)
        {
            m_iLeapTimer += gameTime.ElapsedMilli;

            if (m_iLeapTimer > m_iLeapWait)
            {
                // Subtracting the wait keeps the overshoot. With a wait of 300, a timer at 290
                // plus 20 ms reaches 310, leaps, and restarts at 10.
                m_iLeapTimer -= m_iLeapWait;
                m_lBlock[0].ApplyImpulse(-dirMove * m_fLeapIneria * gameTime.PhysicsFractionOfSecond * moveMod);
            }
        }

        public override void Draw(TimeTracker gameTime)
        {

            if (Enabled)
            {
                foreach (Attachabales.Attachment a in m_attachments)
                {
                    a.Draw(gameTime);
                }
            }

            base.Draw(gameTime);
        }

        public override void Update(TimeTracker gameTime)
        {
            UpdateEnabled();

            if (Enabled)
            {

                // Queued hits are applied only while enabled. Hits received while disabled wait in
                // the list until the enemy is enabled again. Hits after a deadly one are dropped,
                // so the enemy dies once.
                for (int i = 0; i < m_lDamages.Count && IsAlive(); i++)
                {
                    DamageInner(m_lDamages[i]);
                }

                m_lDamages.Clear();

                m_DmgParticleSpawner.Update(gameTime);

                float moveMod = 1f;
                if (IsFrozen())
                {
                    moveMod = 0.5f;
                }


                if (m_iAttackTimer > 0)
                {
                    m_iAttackTimer-=gameTime.ElapsedMilli;
                }

                // Unit facing vector built from the body rotation: rotation 0 gives (0, -1) and
                // π/2 gives (1, 0). Movement pushes along its negation, and attachments receive it
                // unchanged.
                Vector2 dirMove = new Vector2((float)Math.Sin(m_lBlock[0].Rotation), -(float)Math.Cos(m_lBlock[0].Rotation));

                //Update Movement
                if (m_target.IsAlive() && m_target.IsEnabled() && IsAlive())
                {
                    // Walking and leaping stop while the target is dead or disabled, or this enemy
                    // is dead. Attachments and turning still run.
                    UpdateWalk(gameTime, moveMod, dirMove);

                    UpdateLeap(gameTime, moveMod, dirMove);
                }

                foreach (Attachabales.Attachment a in m_attachments)
                {
                    a.Update(gameTime, dirMove);
                }

                HandlePlayerRotation(gameTime);
            }

            base.Update(gameTime);
        }

        public void HandlePlayerRotation(TimeTracker gameTime)
        {

            float rotationToAdd = 0f;

            //Smooth out the player rotation so that no method can produce a player turning
            //too quickly, or conversely, too slowly.
            float threshold = 0.5f;
            // With diff = |rotation - goal|, a diff above 0.5 and below 2π - 0.5 turns at full
            // m_fTurnSpeed. A diff within 0.5 scales the speed by diff, so the turn eases in. A
            // diff within 0.5 of a full turn scales it by 2π - diff.
            if (Math.Abs(m_lBlock[0].Rotation - m_fGoalAngle) > threshold
                && Math.Abs(m_lBlock[0].Rotation - m_fGoalAngle) < MathHelper.TwoPi - threshold)
            { //far from the angle, rotate at full speed.

                rotationToAdd = m_fTurnSpeed;

            }
            else if (Math.Abs(m_lBlock[0].Rotation - m_fGoalAngle) <= threshold)
            { //close to the angle, rotate slowly
                rotationToAdd = m_fTurnSpeed * Math.Abs(m_lBlock[0].Rotation - m_fGoalAngle);

            }
            else
            { //almost a full rotation away, rotate quickly
                rotationToAdd = m_fTurnSpeed * (MathHelper.TwoPi - Math.Abs(m_lBlock[0].Rotation - m_fGoalAngle));

            }

            // Below π the direct way is the shortest; otherwise the turn wraps. For example,
            // rotation 0.1 and goal 6.0 give diff 5.9 and a speed of m_fTurnSpeed × 0.383. Because
            // the goal is above π, the body turns negative, back through 0.
            if (Math.Abs(m_lBlock[0].Rotation - m_fGoalAngle) < Math.PI)
            {
                m_lBlock[0].Rotate(Math.Sign(m_fGoalAngle - m_lBlock[0].Rotation) * rotationToAdd * gameTime.FractionOfSecond);
            }
            else
            {
                if (m_fGoalAngle > Math.PI)
                {
                    m_lBlock[0].Rotate(-rotationToAdd * gameTime.PhysicsFractionOfSecond);
                }
                else
                {
                    m_lBlock[0].Rotate(rotationToAdd * gameTime.PhysicsFractionOfSecond);
                }
            }
        }
    }
}
