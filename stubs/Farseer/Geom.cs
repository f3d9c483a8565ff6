// Stand-in for Farseer Physics 2's collision shapes (FarseerGames.FarseerPhysics.Collisions):
// Geom, CollisionCategory, CollisionEventHandler and ContactList. No contact points are
// computed: no handler in the game reads them. Written from the game's calls, not from
// Farseer's source.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Mathematics;

namespace FarseerGames.FarseerPhysics.Collisions
{
    /// <summary>
    /// Collision categories as bit flags. A geom belongs to CollisionCategories and meets only
    /// geoms whose categories are in its CollidesWith.
    /// </summary>
    [Flags]
    public enum CollisionCategory
    {
        None = 0,
        Cat1 = 1,
        Cat2 = 2,
        Cat3 = 4,
        Cat4 = 8,
        All = ~0
    }

    /// <summary>
    /// Called in a step for each geom that overlaps another, with its own geom first. Returning
    /// false from either geom's handler cancels the push between the two for that step.
    /// </summary>
    public delegate bool CollisionEventHandler(Geom geom1, Geom geom2, ContactList contactList);

    /// <summary>
    /// What the handlers are handed for an overlapping pair: always empty, since no handler in
    /// the game reads contact points.
    /// </summary>
    public class ContactList
    {
    }

    /// <summary>
    /// A collision shape fixed to a body. It collides as the convex outline of its vertices
    /// (separating axes), which is exact for the convex shapes the game uses.
    /// </summary>
    public class Geom
    {
        private Body m_body;
        private Vector2[] m_vLocal;
        private Vector2[] m_vWorld;
        private Vector2 m_vMin;
        private Vector2 m_vMax;
        private Vector2 m_vLastPosition;
        private float m_fLastRotation;
        private bool m_bPlaced;
        private List<Geom> m_lIgnored;

        private CollisionCategory m_eCategories;
        private CollisionCategory m_eCollidesWith;
        private bool m_bCollisionEnabled;
        private bool m_bSensor;
        private float m_fFriction;

        public CollisionEventHandler OnCollision;

        /// <summary>
        /// The vertices are in the body's frame: the body's position is their origin.
        /// </summary>
        public Geom(Body body, Vertices vertices)
        {
            m_body = body;
            m_vLocal = ConvexHull(vertices);
            m_vWorld = new Vector2[m_vLocal.Length];
            m_lIgnored = new List<Geom>();
            m_eCategories = CollisionCategory.All;
            m_eCollidesWith = CollisionCategory.All;
            m_bCollisionEnabled = true;
        }

        public Body Body
        {
            get { return m_body; }
        }

        public Vector2 Position
        {
            get { return m_body.Position; }
        }

        public CollisionCategory CollisionCategories
        {
            get { return m_eCategories; }
            set { m_eCategories = value; }
        }

        public CollisionCategory CollidesWith
        {
            get { return m_eCollidesWith; }
            set { m_eCollidesWith = value; }
        }

        /// <summary>
        /// Off, the geom takes no part in collisions; its body still moves.
        /// </summary>
        public bool CollisionEnabled
        {
            get { return m_bCollisionEnabled; }
            set { m_bCollisionEnabled = value; }
        }

        /// <summary>
        /// A sensor's overlaps call the handlers but never push anything.
        /// </summary>
        public bool IsSensor
        {
            get { return m_bSensor; }
            set { m_bSensor = value; }
        }

        /// <summary>
        /// How much a contact slows sliding along it (0 slides freely). Two geoms use the
        /// geometric mean of theirs.
        /// </summary>
        public float FrictionCoefficient
        {
            get { return m_fFriction; }
            set { m_fFriction = value; }
        }

        /// <summary>
        /// The two geoms never collide.
        /// </summary>
        public void IgnoreCollisionWith(Geom geom)
        {
            m_lIgnored.Add(geom);
        }

        internal bool Ignores(Geom geom)
        {
            return m_lIgnored.Contains(geom);
        }

        internal Vector2 AabbMin
        {
            get { return m_vMin; }
        }

        internal Vector2 AabbMax
        {
            get { return m_vMax; }
        }

        /// <summary>
        /// True when the point lies inside the geom or on its outline.
        /// </summary>
        public bool Collide(Vector2 point)
        {
            Update();
            if (point.X < m_vMin.X || point.X > m_vMax.X || point.Y < m_vMin.Y || point.Y > m_vMax.Y)
            {
                return false;
            }
            return Contains(point);
        }

        /// <summary>
        /// Brings the world outline and its bounding box up to the body's place, if it moved.
        /// </summary>
        internal void Update()
        {
            Vector2 vPosition = m_body.Position;
            float fRotation = m_body.Rotation;
            if (m_bPlaced && vPosition == m_vLastPosition && fRotation == m_fLastRotation)
            {
                return;
            }
            m_bPlaced = true;
            m_vLastPosition = vPosition;
            m_fLastRotation = fRotation;
            float fCos = (float)Math.Cos(fRotation);
            float fSin = (float)Math.Sin(fRotation);
            m_vMin = new Vector2(float.MaxValue);
            m_vMax = new Vector2(float.MinValue);
            for (int i = 0; i < m_vLocal.Length; i++)
            {
                Vector2 v = m_vLocal[i];
                m_vWorld[i] = vPosition + new Vector2(v.X * fCos - v.Y * fSin, v.X * fSin + v.Y * fCos);
                m_vMin = Vector2.Min(m_vMin, m_vWorld[i]);
                m_vMax = Vector2.Max(m_vMax, m_vWorld[i]);
            }
        }

        private bool Contains(Vector2 point)
        {
            bool bLeft = false;
            bool bRight = false;
            for (int i = 0; i < m_vWorld.Length; i++)
            {
                Vector2 a = m_vWorld[i];
                Vector2 b = m_vWorld[(i + 1) % m_vWorld.Length];
                float fSide = Calculator.Cross(b - a, point - a);
                bLeft |= fSide < 0;
                bRight |= fSide > 0;
                if (bLeft && bRight)
                {
                    return false;
                }
            }
            return m_vWorld.Length > 0;
        }

        /// <summary>
        /// Separating-axis test of two placed geoms. On overlap, normal is the unit direction that
        /// moves b out of a by the least distance, and depth is that distance.
        /// </summary>
        internal static bool Intersect(Geom a, Geom b, out Vector2 normal, out float depth)
        {
            normal = Vector2.Zero;
            depth = float.MaxValue;
            return TestAxes(a.m_vWorld, a.m_vWorld, b.m_vWorld, ref normal, ref depth)
                && TestAxes(b.m_vWorld, a.m_vWorld, b.m_vWorld, ref normal, ref depth);
        }

        private static bool TestAxes(Vector2[] edges, Vector2[] pointsA, Vector2[] pointsB, ref Vector2 normal, ref float depth)
        {
            for (int i = 0; i < edges.Length; i++)
            {
                Vector2 vEdge = edges[(i + 1) % edges.Length] - edges[i];
                Vector2 vAxis = new Vector2(-vEdge.Y, vEdge.X);
                float fLength = vAxis.Length();
                if (fLength == 0)
                {
                    continue;
                }
                vAxis /= fLength;
                float fMinA, fMaxA, fMinB, fMaxB;
                Project(pointsA, vAxis, out fMinA, out fMaxA);
                Project(pointsB, vAxis, out fMinB, out fMaxB);
                // Pushing b forward along the axis clears it by fMaxA - fMinB, backward by
                // fMaxB - fMinA; the smaller of the two is the way out along this axis.
                float fForward = fMaxA - fMinB;
                float fBackward = fMaxB - fMinA;
                if (fForward <= 0 || fBackward <= 0)
                {
                    return false;
                }
                if (fForward < depth)
                {
                    depth = fForward;
                    normal = vAxis;
                }
                if (fBackward < depth)
                {
                    depth = fBackward;
                    normal = -vAxis;
                }
            }
            return true;
        }

        private static void Project(Vector2[] points, Vector2 axis, out float min, out float max)
        {
            min = float.MaxValue;
            max = float.MinValue;
            foreach (Vector2 v in points)
            {
                float f = Vector2.Dot(v, axis);
                min = Math.Min(min, f);
                max = Math.Max(max, f);
            }
        }

        /// <summary>
        /// The convex outline of the points (Andrew's monotone chain), without points that lie
        /// on a straight edge.
        /// </summary>
        private static Vector2[] ConvexHull(List<Vector2> points)
        {
            List<Vector2> lSorted = new List<Vector2>(points);
            lSorted.Sort((p, q) => p.X != q.X ? p.X.CompareTo(q.X) : p.Y.CompareTo(q.Y));
            if (lSorted.Count < 3)
            {
                return lSorted.ToArray();
            }
            Vector2[] vHull = new Vector2[lSorted.Count * 2];
            int iCount = 0;
            for (int i = 0; i < lSorted.Count; i++)
            {
                while (iCount >= 2 && Calculator.Cross(vHull[iCount - 1] - vHull[iCount - 2], lSorted[i] - vHull[iCount - 2]) <= 0)
                {
                    iCount--;
                }
                vHull[iCount++] = lSorted[i];
            }
            int iLower = iCount + 1;
            for (int i = lSorted.Count - 2; i >= 0; i--)
            {
                while (iCount >= iLower && Calculator.Cross(vHull[iCount - 1] - vHull[iCount - 2], lSorted[i] - vHull[iCount - 2]) <= 0)
                {
                    iCount--;
                }
                vHull[iCount++] = lSorted[i];
            }
            Array.Resize(ref vHull, iCount - 1);
            return vHull;
        }
    }
}
