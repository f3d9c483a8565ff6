/*
 * Triangle-outlined enemy built entirely in its constructor: it makes a three-point outline,
 * subdivides its edges and takes its centroid, lines the sprite up on that centroid, passes the
 * outline to Initialize in place of a size vector, then adds a Trailer attachment drawn from a
 * second sprite-sheet image.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Renderer;
using FarseerGames.FarseerPhysics.Collisions;

namespace Enemies
{
    public class BlockTrail : Enemies.SteadyMover
    {
        public BlockTrail(Vector2 pos)
        {
            m_properties.SetProperty(PlayerData.AttackProperties.PHYSICAL, 12, 0);
            List<Vector2> points = new List<Vector2>();
            points.Add(new Vector2(8, 0));
            points.Add(new Vector2(0, 31));
            points.Add(new Vector2(17, 31));
            Vertices verts = new Vertices(points);
            verts.SubDivideEdges(10);
            Vector2 origin = verts.GetCentroid();
            RenderSprite spr = SpriteManager.GetSprite("images/fullspritesheet", new Rectangle(65, 837, 18, 32), Vector2.Zero, DepthConsts.ENEMY_DEPTH);
            // The origin is the centroid offset by half the sprite's SurfaceScale, so the sprite
            // follows the subdivided outline.
            spr.Origin = origin - (spr.SurfaceScale / 2);
            Initialize(pos, spr, verts, 2000, 1000, 2000, 0, 70, BASE_ATTACK_SPEED);
            SpriteImage img = SpriteManager.GetImage("images/fullspritesheet", new Rectangle(718, 223, 40, 40));
            AddAttachment(new Enemies.Attachabales.Trailer(this, img, 2000,400, 20));
        }
    }
}
