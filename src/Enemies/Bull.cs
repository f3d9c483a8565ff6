/*
 * Large enemy made of three physical pieces: a six-point body and two five-point tusk shapes, one
 * on each side. The constructor calls Initialize for the body first, because each tusk is tied to
 * m_lBlock[0]. Each tusk is then built in the wall collision group, set to ignore the body's geom,
 * placed at pos minus the body centroid, added to m_lBlock, rigidly attached to the body, and
 * paired with a 2 by 2 sprite in m_lSprCharacter. Contacts on either tusk go to
 * TuskCollisionHandler.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FarseerGames.FarseerPhysics.Collisions;
using Renderer;

namespace Enemies
{
    /// <summary>
    /// The giant bull enemy
    /// </summary>
    public class Bull : SteadyMover
    {
        public Bull(Vector2 pos)
        {
            m_properties.SetProperty(PlayerData.AttackProperties.PHYSICAL, 30, 0);
            List<Vector2> points = new List<Vector2>();
            points.Add(new Vector2(31, 19));
            points.Add(new Vector2(68, 19));
            points.Add(new Vector2(84, 51));
            points.Add(new Vector2(84, 86));
            points.Add(new Vector2(16, 86));
            points.Add(new Vector2(16, 51));
            Vertices verts = new Vertices(points);
            Vector2 origin = verts.GetCentroid();
            RenderSprite spr = SpriteManager.GetSprite("images/fullspritesheet",new Rectangle(484,892,100,132),Vector2.Zero,DepthConsts.ENEMY_DEPTH);
            spr.Origin = origin-(spr.SurfaceScale/2);
            Initialize(pos,spr,verts,8000,2000,3000,200000,120,BASE_ATTACK_SPEED);
            points = new List<Vector2>();
            points.Add(new Vector2(16, 56));
            points.Add(new Vector2(0, 104));
            points.Add(new Vector2(12, 131));
            points.Add(new Vector2(9, 110));
            points.Add(new Vector2(34, 63));
            verts = new Vertices(points);
            verts.SubDivideEdges(10);
            Physics.PhysicalRepresentation physRep = Physics.PhysicsObjectManager.CreatePhysicalRepresentation(verts,pos,Physics.PhysicsObjectManager.WallCollisionGroup());
            // Without this, the tusk and the body it is welded to would collide with each other.
            physRep.GetGeom().IgnoreCollisionWith(m_lBlock[0].GetGeom());
            physRep.SetCollisionHandler(TuskCollisionHandler);
            // Both tusks use the body's centroid, so their outline coordinates stay in the same
            // frame as the body's points.
            physRep.Position = pos-origin;
            m_lBlock.Add(physRep);
            physRep.RigidAttach(m_lBlock[0]);
            // Each tusk sprite sits 0.001 below the depth of the sprite before it: the first is
            // body depth minus 0.001, the second, built from the first, is body depth minus 0.002.
            spr = SpriteManager.GetSprite("images/fullspritesheet",new Rectangle(524,995,2,2),Vector2.Zero,spr.Depth-0.001f);
            m_lSprCharacter.Add(spr);
            points = new List<Vector2>();
            points.Add(new Vector2(84, 56));
            points.Add(new Vector2(100, 104));
            points.Add(new Vector2(88, 131));
            points.Add(new Vector2(91, 110));
            points.Add(new Vector2(66, 63));
            verts = new Vertices(points);
            verts.SubDivideEdges(10);
            physRep = Physics.PhysicsObjectManager.CreatePhysicalRepresentation(verts, pos, Physics.PhysicsObjectManager.WallCollisionGroup());
            physRep.GetGeom().IgnoreCollisionWith(m_lBlock[0].GetGeom());
            physRep.SetCollisionHandler(TuskCollisionHandler);
            physRep.Position = pos - origin;
            m_lBlock.Add(physRep);
            physRep.RigidAttach(m_lBlock[0]);
            spr = SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(524, 995, 2, 2), Vector2.Zero, spr.Depth - 0.001f);
            m_lSprCharacter.Add(spr);
        }
        /// <summary>
        /// Returning false from a Farseer collision handler drops the contact, so tusks pass
        /// through walls; every other contact, player included, returns true and is kept.
        /// </summary>
        public bool TuskCollisionHandler(Geom g1, Geom g2, ContactList l)
        {
            if (g2.CollisionCategories == Physics.PhysicsObjectManager.PlayerCollisionGroup())
            {
                // Contacts while the timer is above zero are still kept but deal no damage;
                // resetting it to m_iAttackWait after a hit stops repeated contacts from hitting
                // on each one.
                if (m_iAttackTimer <= 0)
                {
                    Physics.PhysicsObjectManager.GetPlayer(g2).Damage(m_properties);
                    m_iAttackTimer = m_iAttackWait;
                }
            }
            else if (g2.CollisionCategories == Physics.PhysicsObjectManager.WallCollisionGroup())
            {
                return false;
            }
            return true;
        }
    }
}
