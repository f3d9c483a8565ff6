using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Collisions;
using Enemies;
using PlayerData;

namespace Physics
{
    /// <summary>
    /// The physics world of the screen being played (JoinScreen's room, or StartScreen's level)
    /// and what the game asks of it: making bodies, knowing whose geom is whose, point tests for
    /// projectiles and the nearest player for the enemies. The solver settings are OptMenu's.
    /// </summary>
    public static class PhysicsObjectManager
    {
        /// <summary>
        /// The step's seconds when Scaling is off.
        /// </summary>
        private const float FIXED_STEP = 1 / 60f;

        /// <summary>
        /// Circles are regular polygons with this many corners.
        /// </summary>
        private const int CIRCLE_EDGES = 20;

        private static PhysicsSimulator m_simulator = new PhysicsSimulator();
        private static Dictionary<Geom, Player> m_dPlayers = new Dictionary<Geom, Player>();
        private static Dictionary<Geom, EnemyBase> m_dEnemies = new Dictionary<Geom, EnemyBase>();
        private static HashSet<PhysicalRepresentation> m_lProjectileTargets = new HashSet<PhysicalRepresentation>();

        private static int m_iIterations = 5;
        private static bool m_bUpdateByPlayerMode = true;
        private static bool m_bScaling = true;
        private static int m_iContacts = 10;

        /// <summary>
        /// How many passes each step makes over the touching pairs (OptMenu: 1 to 50).
        /// </summary>
        public static int Iterations
        {
            get { return m_iIterations; }
            set { m_iIterations = value; }
        }

        /// <summary>
        /// On, the map switches wall bodies on and off by what the players' views show; off, only
        /// around the positions StartScreen registers (see MapBuilder.HandlePoint). The step
        /// itself steps whatever is enabled either way.
        /// </summary>
        public static bool UpdateByPlayerMode
        {
            get { return m_bUpdateByPlayerMode; }
            set { m_bUpdateByPlayerMode = value; }
        }

        /// <summary>
        /// On, a step covers the frame's own time (TimeTracker.PhysicsFractionOfSecond); off,
        /// every step covers a 60th of a second whatever the frame took.
        /// </summary>
        public static bool Scaling
        {
            get { return m_bScaling; }
            set { m_bScaling = value; }
        }

        /// <summary>
        /// The most contact points for one touching pair (OptMenu: 4 to 20), handed to the
        /// simulator, which computes none.
        /// </summary>
        public static int Contacts
        {
            get { return m_iContacts; }
            set { m_iContacts = value; }
        }

        /// <summary>
        /// Starts a new, empty world for a screen that builds one.
        /// </summary>
        public static void Initialize()
        {
            Clear();
        }

        /// <summary>
        /// Empties the world: a new simulator takes the old one's place and the players, enemies
        /// and projectile targets are forgotten. Objects of the old world go on pointing at it, so
        /// their CleanObject still works and changes nothing here.
        /// </summary>
        public static void Clear()
        {
            m_simulator = new PhysicsSimulator();
            m_dPlayers.Clear();
            m_dEnemies.Clear();
            m_lProjectileTargets.Clear();
        }

        /// <summary>
        /// One physics step. StartScreen runs it on its own thread, but never while Update runs;
        /// handlers that add or remove objects during it take effect when it ends.
        /// </summary>
        public static void Update(TimeTracker gameTime)
        {
            m_simulator.Iterations = m_iIterations;
            m_simulator.MaxContactsToDetect = m_iContacts;
            m_simulator.Update(m_bScaling ? gameTime.PhysicsFractionOfSecond : FIXED_STEP);
        }

        /// <summary>
        /// A polygon from a Vertices outline. The body sits at the outline's area centroid
        /// (Vertices.GetCentroid) and turns about it: the enemies made this way line their
        /// sprites up on that centroid. The body starts at position.
        /// </summary>
        public static PhysicalRepresentation CreatePhysicalRepresentation(Vertices outline, Vector2 position, CollisionCategory group)
        {
            Vertices centred = new Vertices(outline);
            Vector2 vCentroid = outline.GetCentroid();
            for (int i = 0; i < centred.Count; i++)
            {
                centred[i] -= vCentroid;
            }
            return new PhysicalRepresentation(m_simulator, centred, position, group);
        }

        /// <summary>
        /// A polygon from bare points, kept as they are: the body sits at their origin and turns
        /// about it, as the sword's fan pivots on its first point (0, 0) and the boar's tusks on
        /// their root. The body starts at position.
        /// </summary>
        public static PhysicalRepresentation CreatePhysicalRepresentation(List<Vector2> points, Vector2 position, CollisionCategory group)
        {
            return new PhysicalRepresentation(m_simulator, new Vertices(points), position, group);
        }

        /// <summary>
        /// A box covering the rectangle (X and Y are its top-left corner); the body sits at its
        /// centre.
        /// </summary>
        public static PhysicalRepresentation CreatePhysicalRepresentation(Rectangle rectangle, CollisionCategory group)
        {
            return new PhysicalRepresentation(m_simulator, Vertices.CreateRectangle(rectangle.Width, rectangle.Height),
                new Vector2(rectangle.X + rectangle.Width / 2f, rectangle.Y + rectangle.Height / 2f), group);
        }

        /// <summary>
        /// A circle (as a polygon) centred on position.
        /// </summary>
        public static PhysicalRepresentation CreatePhysicalRepresentation(float radius, Vector2 position, CollisionCategory group)
        {
            return new PhysicalRepresentation(m_simulator, Vertices.CreateCircle(radius, CIRCLE_EDGES), position, group);
        }

        /// <summary>
        /// A box of the given width and height centred on position (the player's body).
        /// </summary>
        public static PhysicalRepresentation CreatePhysicalRepresentation(Vector2 position, Vector2 size, CollisionCategory group)
        {
            return new PhysicalRepresentation(m_simulator, Vertices.CreateRectangle(size.X, size.Y), position, group);
        }

        // The four groups are distinct categories, so a handler tells what touched it by
        // comparing g2.CollisionCategories with them.
        public static CollisionCategory PlayerCollisionGroup()
        {
            return CollisionCategory.Cat1;
        }

        public static CollisionCategory EnemyCollisionGroup()
        {
            return CollisionCategory.Cat2;
        }

        public static CollisionCategory WallCollisionGroup()
        {
            return CollisionCategory.Cat3;
        }

        public static CollisionCategory WeaponCollisionGroup()
        {
            return CollisionCategory.Cat4;
        }

        /// <summary>
        /// Records that the geom is this player's, for GetPlayer, GetPlayerCollision and
        /// FindClosestPlayer.
        /// </summary>
        public static void AddPlayerGeom(PhysicalRepresentation rep, Player player)
        {
            m_dPlayers[rep.GetGeom()] = player;
        }

        /// <summary>
        /// Records that the geom is this enemy's, for GetEnemy.
        /// </summary>
        public static void AddEnemyGeom(PhysicalRepresentation rep, EnemyBase enemy)
        {
            m_dEnemies[rep.GetGeom()] = enemy;
        }

        /// <summary>
        /// The player whose geom it is, or null.
        /// </summary>
        public static Player GetPlayer(Geom geom)
        {
            Player player;
            m_dPlayers.TryGetValue(geom, out player);
            return player;
        }

        /// <summary>
        /// The enemy whose geom it is, or null (an enemy records only its main body).
        /// </summary>
        public static EnemyBase GetEnemy(Geom geom)
        {
            EnemyBase enemy;
            m_dEnemies.TryGetValue(geom, out enemy);
            return enemy;
        }

        /// <summary>
        /// A geom under the point among those whose ProjectileEnabled is on, or null.
        /// </summary>
        public static Geom GetCollision(Vector2 point)
        {
            foreach (PhysicalRepresentation rep in m_lProjectileTargets)
            {
                if (rep.GetGeom().Collide(point))
                {
                    return rep.GetGeom();
                }
            }
            return null;
        }

        /// <summary>
        /// The geom of an enabled player under the point, or null.
        /// </summary>
        public static Geom GetPlayerCollision(Vector2 point)
        {
            foreach (Geom geom in m_dPlayers.Keys)
            {
                if (geom.Body.Enabled && geom.Collide(point))
                {
                    return geom;
                }
            }
            return null;
        }

        /// <summary>
        /// The nearest player to the position, with the square of its distance; null and -1 only
        /// when no player is recorded. Living players with an enabled body come first, so an
        /// enemy whose target died or left turns to another one. The answer does not stop at
        /// range: SteadyMover reads the target it gets without a null check, also for enemies in
        /// the map's enabled window that are farther than range from every player, and compares
        /// the distance with its own limits (ENABLED_DIST, VISIBLE_DIST).
        /// </summary>
        public static Player FindClosestPlayer(Vector2 position, float range, out float distance)
        {
            Player closest = null;
            Player closestAny = null;
            float fClosestAny = -1;
            distance = -1;
            foreach (KeyValuePair<Geom, Player> entry in m_dPlayers)
            {
                float fDistance = (entry.Key.Position - position).LengthSquared();
                if (entry.Key.Body.Enabled && entry.Value.IsAlive() && (closest == null || fDistance < distance))
                {
                    closest = entry.Value;
                    distance = fDistance;
                }
                if (closestAny == null || fDistance < fClosestAny)
                {
                    closestAny = entry.Value;
                    fClosestAny = fDistance;
                }
            }
            if (closest == null)
            {
                distance = fClosestAny;
                return closestAny;
            }
            return closest;
        }

        internal static void SetProjectileTarget(PhysicalRepresentation rep, bool target)
        {
            if (target)
            {
                m_lProjectileTargets.Add(rep);
            }
            else
            {
                m_lProjectileTargets.Remove(rep);
            }
        }

        internal static void Forget(PhysicalRepresentation rep)
        {
            m_lProjectileTargets.Remove(rep);
            m_dPlayers.Remove(rep.GetGeom());
            m_dEnemies.Remove(rep.GetGeom());
        }
    }
}
