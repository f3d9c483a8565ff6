// Stand-in for Farseer Physics 2's PhysicsSimulator (FarseerGames.FarseerPhysics): the world that
// steps bodies and resolves their geoms' contacts. Written from the game's calls, not from
// Farseer's source.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;

namespace FarseerGames.FarseerPhysics
{
    /// <summary>
    /// A 2D world with no gravity. Each Update moves the enabled bodies, finds the geoms that
    /// overlap (bounding boxes swept along x, then separating axes), calls both geoms' handlers,
    /// and pushes apart the pairs that neither a sensor nor a handler excused.
    /// </summary>
    public class PhysicsSimulator
    {
        // Every handler gets this one list: it stays empty, since no contact points are computed.
        private static readonly ContactList m_noContacts = new ContactList();

        private List<Body> m_lBodies;
        private List<Geom> m_lGeoms;
        private List<Geom> m_lActive;
        private List<Geom> m_lPairs;
        private List<Action> m_lDeferred;
        private bool m_bStepping;
        private int m_iIterations;
        private int m_iMaxContacts;

        public PhysicsSimulator()
        {
            m_lBodies = new List<Body>();
            m_lGeoms = new List<Geom>();
            m_lActive = new List<Geom>();
            m_lPairs = new List<Geom>();
            m_lDeferred = new List<Action>();
            m_iIterations = 5;
            m_iMaxContacts = 10;
        }

        /// <summary>
        /// How many times a step goes over the touching pairs, each time measuring the overlap
        /// again: more passes settle crowds and corners better.
        /// </summary>
        public int Iterations
        {
            get { return m_iIterations; }
            set { m_iIterations = value; }
        }

        /// <summary>
        /// The most contact points for one pair, kept as a plain value for the options menu: no
        /// contact points are computed, so it changes nothing.
        /// </summary>
        public int MaxContactsToDetect
        {
            get { return m_iMaxContacts; }
            set { m_iMaxContacts = value; }
        }

        // Handlers run inside a step; what they add or remove joins or leaves the world once the
        // step is over, so the lists being walked never change under it.
        public void Add(Body body)
        {
            Change(() => m_lBodies.Add(body));
        }

        public void Add(Geom geom)
        {
            Change(() => m_lGeoms.Add(geom));
        }

        public void Remove(Body body)
        {
            Change(() => m_lBodies.Remove(body));
        }

        public void Remove(Geom geom)
        {
            Change(() => m_lGeoms.Remove(geom));
        }

        private void Change(Action change)
        {
            if (m_bStepping)
            {
                m_lDeferred.Add(change);
            }
            else
            {
                change();
            }
        }

        /// <summary>
        /// Advances the world by dt seconds.
        /// </summary>
        public void Update(float dt)
        {
            m_bStepping = true;
            foreach (Body body in m_lBodies)
            {
                if (body.Enabled)
                {
                    body.Integrate(dt);
                }
            }
            FindPairs();
            Solve();
            m_bStepping = false;
            foreach (Action change in m_lDeferred)
            {
                change();
            }
            m_lDeferred.Clear();
        }

        /// <summary>
        /// Collects the overlapping pairs into m_lPairs (two entries each), calling the handlers
        /// of every overlap and keeping only the pairs to push apart.
        /// </summary>
        private void FindPairs()
        {
            m_lActive.Clear();
            m_lPairs.Clear();
            foreach (Geom geom in m_lGeoms)
            {
                if (geom.Body.Enabled && geom.CollisionEnabled)
                {
                    geom.Update();
                    m_lActive.Add(geom);
                }
            }
            m_lActive.Sort((p, q) => p.AabbMin.X.CompareTo(q.AabbMin.X));
            for (int i = 0; i < m_lActive.Count; i++)
            {
                Geom a = m_lActive[i];
                for (int j = i + 1; j < m_lActive.Count && m_lActive[j].AabbMin.X <= a.AabbMax.X; j++)
                {
                    Geom b = m_lActive[j];
                    if (b.AabbMin.Y > a.AabbMax.Y || b.AabbMax.Y < a.AabbMin.Y || !CanCollide(a, b))
                    {
                        continue;
                    }
                    // Solve measures the overlap again, so only whether there is one counts here.
                    if (!Geom.Intersect(a, b, out _, out _))
                    {
                        continue;
                    }
                    // Both handlers always hear of the overlap; either one can cancel the push.
                    bool bPush = true;
                    if (a.OnCollision != null)
                    {
                        bPush &= a.OnCollision(a, b, m_noContacts);
                    }
                    if (b.OnCollision != null)
                    {
                        bPush &= b.OnCollision(b, a, m_noContacts);
                    }
                    if (bPush && !a.IsSensor && !b.IsSensor)
                    {
                        m_lPairs.Add(a);
                        m_lPairs.Add(b);
                    }
                }
            }
        }

        private static bool CanCollide(Geom a, Geom b)
        {
            return (a.CollisionCategories & b.CollidesWith) != 0
                && (b.CollisionCategories & a.CollidesWith) != 0
                && !(a.Body.IsImmovable && b.Body.IsImmovable)
                && a.Body.Root != b.Body.Root
                && !a.Ignores(b) && !b.Ignores(a);
        }

        /// <summary>
        /// Each pass measures every kept pair again and, if it still overlaps, removes the speed
        /// at which the two approach (less the friction along the contact) and moves them apart
        /// by the overlap, shared by their inverse masses: a static or attached body takes none.
        /// </summary>
        private void Solve()
        {
            for (int iPass = 0; iPass < m_iIterations; iPass++)
            {
                for (int i = 0; i < m_lPairs.Count; i += 2)
                {
                    Geom a = m_lPairs[i];
                    Geom b = m_lPairs[i + 1];
                    a.Update();
                    b.Update();
                    Vector2 vNormal;
                    float fDepth;
                    if (Geom.Intersect(a, b, out vNormal, out fDepth))
                    {
                        Push(a.Body, b.Body, vNormal, fDepth, (float)Math.Sqrt(a.FrictionCoefficient * b.FrictionCoefficient));
                    }
                }
            }
        }

        private static void Push(Body a, Body b, Vector2 normal, float depth, float friction)
        {
            float fInvA = a.IsImmovable ? 0 : 1 / a.Mass;
            float fInvB = b.IsImmovable ? 0 : 1 / b.Mass;
            float fInvSum = fInvA + fInvB;
            if (fInvSum == 0)
            {
                return;
            }
            Vector2 vRelative = b.LinearVelocity - a.LinearVelocity;
            float fApproach = Vector2.Dot(vRelative, normal);
            if (fApproach < 0)
            {
                float fImpulse = -fApproach / fInvSum;
                Vector2 vImpulse = normal * fImpulse;
                Vector2 vSlide = vRelative - normal * fApproach;
                float fSlide = vSlide.Length();
                if (fSlide > 1e-6f)
                {
                    // Friction takes at most all of the sliding speed.
                    vImpulse -= vSlide / fSlide * Math.Min(fSlide / fInvSum, friction * fImpulse);
                }
                a.LinearVelocity -= vImpulse * fInvA;
                b.LinearVelocity += vImpulse * fInvB;
            }
            Vector2 vCorrection = normal * depth / fInvSum;
            a.Position -= vCorrection * fInvA;
            b.Position += vCorrection * fInvB;
        }
    }
}
