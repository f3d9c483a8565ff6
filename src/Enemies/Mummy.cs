/*
 * Mummy enemy with a four-point outline that spans 0 to 48 at y = 0 and narrows to 12 to 36 at y =
 * 48. Its centroid, taken after SubDivideEdges(10), sets the sprite origin relative to half the
 * sprite's SurfaceScale, and the same vertices go to Initialize.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Renderer;
using FarseerGames.FarseerPhysics.Collisions;

namespace Enemies
{
    public class Mummy : Enemies.SteadyMover
    {
        public Mummy(Vector2 pos)
        {
            m_properties.SetProperty(PlayerData.AttackProperties.PHYSICAL, 25, 0);
            List<Vector2> points = new List<Vector2>();
            points.Add(new Vector2(12, 48));
            points.Add(new Vector2(36, 48));
            points.Add(new Vector2(48, 0));
            points.Add(new Vector2(0, 0));
            Vertices verts = new Vertices(points);
            verts.SubDivideEdges(10);
            Vector2 origin = verts.GetCentroid();
            RenderSprite spr = SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(144, 976, 48, 48), Vector2.Zero, DepthConsts.ENEMY_DEPTH);
            spr.Origin = origin - (spr.SurfaceScale / 2);
            Initialize(pos, spr, verts, 1200, 1000, BASE_ATTACK_SPEED, 0, 80, BASE_ATTACK_SPEED);
        }
    }
}
