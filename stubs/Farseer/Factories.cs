// Stand-in for Farseer Physics 2's factories (FarseerGames.FarseerPhysics.Factories), which the
// game names in a using. Written from the game's calls, not from Farseer's source.
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;

namespace FarseerGames.FarseerPhysics.Factories
{
    /// <summary>
    /// Makes a body and adds it to the world.
    /// </summary>
    public static class BodyFactory
    {
        public static Body CreateBody(PhysicsSimulator simulator, float mass)
        {
            Body body = new Body(mass);
            simulator.Add(body);
            return body;
        }
    }

    /// <summary>
    /// Makes a geom on a body from an outline in the body's frame and adds it to the world.
    /// </summary>
    public static class GeomFactory
    {
        public static Geom CreatePolygonGeom(PhysicsSimulator simulator, Body body, Vertices vertices)
        {
            Geom geom = new Geom(body, vertices);
            simulator.Add(geom);
            return geom;
        }
    }
}
