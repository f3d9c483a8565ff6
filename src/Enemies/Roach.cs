/*
 * Builds an enemy that moves steadily and deals physical damage. Its collision shape is a
 * hand-traced polygon outline instead of a box. The sprite's origin is placed from that outline's
 * centroid, so the drawn image lines up with the physics shape.
 */
using System.Collections.Generic;
using FarseerGames.FarseerPhysics.Collisions;
using Microsoft.Xna.Framework;
using Renderer;

namespace Enemies
{
    public class Roach : SteadyMover
    {
        public Roach(Vector2 pos)
        {
            m_properties.SetProperty(PlayerData.AttackProperties.PHYSICAL, 20, 0);

            // The outline points run in order around the shape and span about 43 units wide by 40
            // tall. Changing or reordering them changes the collision shape.
            List<Vector2> list = new List<Vector2>();
            list.Add(new Vector2(6, 0));
            list.Add(new Vector2(5, 13));
            list.Add(new Vector2(7, 27));
            list.Add(new Vector2(16, 39));
            list.Add(new Vector2(24, 40));
            list.Add(new Vector2(32, 38));
            list.Add(new Vector2(39, 31));
            list.Add(new Vector2(43, 20));
            list.Add(new Vector2(43, 4));
            list.Add(new Vector2(40, 0));
            Vertices verts = new Vertices(list);
            // Adds points along any edge longer than 10 units, which gives the physics shape more
            // vertices to collide with.
            verts.SubDivideEdges(10);
            Vector2 center = verts.GetCentroid();

            RenderSprite spr = SpriteManager.GetSprite("images/fullspritesheet",
                new Rectangle(234, 824, 50, 52), new Vector2(), DepthConsts.ENEMY_DEPTH);
            // The origin comes from the outline's centroid, offset by half the sprite's surface
            // scale. This keeps the sprite centred on the same point as the polygon.
            spr.Origin = center - (spr.SurfaceScale / 2);
            
            Initialize(pos, spr, verts, 2400f, 2000f,
                BASE_ATTACK_SPEED, 0f, 70, 1);
        }
    }
}
