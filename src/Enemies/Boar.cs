/*
 * Builds a charging enemy from a box body and two triangular tusk shapes rigidly attached to it,
 * each tusk drawn by its own sprite. The body uses SteadyMover's walking and contact handling. The
 * tusks use TuskCollisionHandler, which damages players on the same cooldown timer as the body and
 * returns false for wall contacts.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

using FarseerGames.FarseerPhysics.Collisions;

using Renderer;

using PlayerData;

using Physics;

namespace Enemies
{
    public class Boar : SteadyMover
    {
        public Boar(Vector2 pos)
        {
            m_properties.SetProperty(AttackProperties.PHYSICAL, 15, 0);

            RenderSprite character = SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(890, 980, 37, 44), Vector2.Zero, DepthConsts.ENEMY_DEPTH);
            character.Origin = -character.SurfaceScale / 2 + new Vector2(18, 24);

            // With a leap wait of 300 and a leap inertia of 100000, UpdateLeap applies a large
            // impulse each time its timer passes 300 ms.
            Initialize(pos, character, new Vector2(32, 32), 1200f, 700f, 300, 100000f, 65, BASE_ATTACK_SPEED);
            m_lBlock[0].GroundDrag = 2f;

            // The triangle is 9 wide and 34 long, the same size as the 9 by 34 tusk sprite cut
            // below.
            List<Vector2> points = new List<Vector2>();
            points.Add(new Vector2(4.5f, 0f));
            points.Add(new Vector2(0f, 34));
            points.Add(new Vector2(-4.5f, 0f));

            PhysicalRepresentation tusk = PhysicsObjectManager.CreatePhysicalRepresentation(points, pos, PhysicsObjectManager.WallCollisionGroup());
            // Each tusk ignores its own body, so the enemy's attached parts make no contacts with
            // each other.
            tusk.GetGeom().IgnoreCollisionWith(m_lBlock[0].GetGeom());
            tusk.SetCollisionHandler(new CollisionEventHandler(TuskCollisionHandler));
            tusk.Position = pos + new Vector2(20, 42);
            tusk.Rotation = (float)Math.PI / 8;

            m_lBlock.Add(tusk);
            // The tusks are added after Initialize, so they sit at indexes 1 and 2. m_lBlock[0]
            // stays the body that SteadyMover moves and rotates.
            tusk.RigidAttach(m_lBlock[0]);

            character = SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(927, 989, 9, 34), Vector2.Zero, character.Depth - 0.001f);
            character.Origin = new Vector2(0, -character.SurfaceScale.Y / 2);

            m_lSprCharacter.Add(character);

            tusk = PhysicsObjectManager.CreatePhysicalRepresentation(points, pos, PhysicsObjectManager.WallCollisionGroup());
            tusk.GetGeom().IgnoreCollisionWith(m_lBlock[0].GetGeom());
            tusk.SetCollisionHandler(new CollisionEventHandler(TuskCollisionHandler));
            tusk.Position = pos + new Vector2(45, 42);
            tusk.Rotation = -(float)Math.PI / 8;

            m_lBlock.Add(tusk);
            tusk.RigidAttach(m_lBlock[0]);

            // Here character still holds the first tusk sprite, so the second tusk is drawn at
            // ENEMY_DEPTH minus 0.002.
            character = SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(927, 989, 9, 34), Vector2.Zero, character.Depth - 0.001f);
            character.Origin = new Vector2(0, -character.SurfaceScale.Y / 2);

            m_lSprCharacter.Add(character);
            
        }

        /// <summary>
        /// Shares m_iAttackTimer with SteadyMover.CollisionHandler, so body and tusks together hit
        /// a player at most once per m_iAttackWait. Returning false for a wall pair tells Farseer
        /// to skip the collision response for that contact; every other contact returns true.
        /// </summary>
        public bool TuskCollisionHandler(Geom g1, Geom g2, ContactList l)
        {
            if (g2.CollisionCategories == PhysicsObjectManager.PlayerCollisionGroup()) //If character is colliding with our belt...
            {
                if (m_iAttackTimer <= 0)
                {
                    PhysicsObjectManager.GetPlayer(g2).Damage(m_properties);

                    m_iAttackTimer = m_iAttackWait;
                }
            }
            else if (g2.CollisionCategories == PhysicsObjectManager.WallCollisionGroup())
            {
                return false;
            }

            return true;
        }
    }
}
