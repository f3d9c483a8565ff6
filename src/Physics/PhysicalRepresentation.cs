using Microsoft.Xna.Framework;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Factories;

namespace Physics
{
    /// <summary>
    /// One body and its geom in the physics world, as the player, the enemies, the weapons and
    /// the walls hold them. PhysicsObjectManager.CreatePhysicalRepresentation makes them.
    /// </summary>
    public class PhysicalRepresentation
    {
        /// <summary>
        /// Every body weighs the same, so a push splits evenly between two bodies.
        /// </summary>
        private const float BODY_MASS = 1;

        /// <summary>
        /// Turns GroundDrag and RotationalDrag into drag per second: at the default drag of 1 a
        /// body loses a quarter of its speed in a 60th of a second, so the player's walking force
        /// of 6000 moves it about 400 units a second.
        /// </summary>
        private const float DRAG_SCALE = 20;

        private const float DEFAULT_DRAG = 1;
        private const float DEFAULT_FRICTION = 0.2f;

        private PhysicsSimulator m_simulator;
        private Body m_body;
        private Geom m_geom;
        private float m_fGroundDrag;
        private float m_fRotationalDrag;
        private bool m_bProjectileEnabled;

        /// <summary>
        /// The outline is in the body's frame; the body starts at position.
        /// </summary>
        public PhysicalRepresentation(PhysicsSimulator simulator, Vertices outline, Vector2 position, CollisionCategory group)
        {
            m_simulator = simulator;
            m_body = BodyFactory.CreateBody(simulator, BODY_MASS);
            m_body.Position = position;
            m_geom = GeomFactory.CreatePolygonGeom(simulator, m_body, outline);
            m_geom.CollisionCategories = group;
            m_geom.FrictionCoefficient = DEFAULT_FRICTION;
            GroundDrag = DEFAULT_DRAG;
            RotationalDrag = DEFAULT_DRAG;
            ProjectileEnabled = true;
        }

        public Vector2 Position
        {
            get { return m_body.Position; }
            set { m_body.Position = value; }
        }

        /// <summary>
        /// Radians in [0, 2π), clockwise on screen like a sprite's Rotation.
        /// </summary>
        public float Rotation
        {
            get { return m_body.Rotation; }
            set { m_body.Rotation = value; }
        }

        /// <summary>
        /// Sets the body's spin, in radians per second, that the next step turns it by; the
        /// callers pass their turn rate times the frame's seconds, so a turn rate of 1000 turns a
        /// 60th of a second frame by about 0.28. Rotate(0) stops the body spinning.
        /// </summary>
        public void Rotate(float spin)
        {
            m_body.AngularVelocity = spin;
        }

        /// <summary>
        /// Changes the velocity by the impulse at once (every body weighs 1).
        /// </summary>
        public void ApplyImpulse(Vector2 impulse)
        {
            m_body.ApplyImpulse(impulse);
        }

        /// <summary>
        /// How fast the body slows down on its own: 1 by default, higher stops it sooner, lower
        /// lets it slide.
        /// </summary>
        public float GroundDrag
        {
            get { return m_fGroundDrag; }
            set
            {
                m_fGroundDrag = value;
                m_body.LinearDragCoefficient = value * DRAG_SCALE;
            }
        }

        /// <summary>
        /// The same as GroundDrag for the spin.
        /// </summary>
        public float RotationalDrag
        {
            get { return m_fRotationalDrag; }
            set
            {
                m_fRotationalDrag = value;
                m_body.RotationalDragCoefficient = value * DRAG_SCALE;
            }
        }

        /// <summary>
        /// How much touching something slows sliding along it (0.2 by default).
        /// </summary>
        public float BounceFriction
        {
            get { return m_geom.FrictionCoefficient; }
            set { m_geom.FrictionCoefficient = value; }
        }

        /// <summary>
        /// A static body stays put and is never pushed; making it static stops it.
        /// </summary>
        public bool Static
        {
            get { return m_body.IsStatic; }
            set { m_body.IsStatic = value; }
        }

        /// <summary>
        /// A sensor reports its overlaps to the handlers without pushing or being pushed.
        /// </summary>
        public bool Sensor
        {
            get { return m_geom.IsSensor; }
            set { m_geom.IsSensor = value; }
        }

        /// <summary>
        /// A disabled body is out of the step: it neither moves nor collides.
        /// </summary>
        public bool Enabled
        {
            get { return m_body.Enabled; }
            set { m_body.Enabled = value; }
        }

        /// <summary>
        /// Whether PhysicsObjectManager.GetCollision, the projectiles' point test, finds this
        /// geom. It is separate from Enabled: the map keeps walls that are out of the step
        /// solid to projectiles.
        /// </summary>
        public bool ProjectileEnabled
        {
            get { return m_bProjectileEnabled; }
            set
            {
                m_bProjectileEnabled = value;
                PhysicsObjectManager.SetProjectileTarget(this, value);
            }
        }

        /// <summary>
        /// Off, the geom neither collides nor calls its handler; the body still moves.
        /// </summary>
        public bool CollisionsEnabled
        {
            get { return m_geom.CollisionEnabled; }
            set { m_geom.CollisionEnabled = value; }
        }

        /// <summary>
        /// The groups this geom meets; all of them by default.
        /// </summary>
        public CollisionCategory CollidesWith
        {
            get { return m_geom.CollidesWith; }
            set { m_geom.CollidesWith = value; }
        }

        /// <summary>
        /// The handler is called in each step in which the geom overlaps another, with this geom
        /// first; returning false lets the two pass through each other for that step.
        /// </summary>
        public void SetCollisionHandler(CollisionEventHandler handler)
        {
            m_geom.OnCollision = handler;
        }

        /// <summary>
        /// From now on this body keeps its present place and angle relative to other's body and
        /// moves with it (the boar's and bull's tusks). Setting its Position or Rotation then
        /// does nothing, it never collides with other's parts, and it pushes without being
        /// pushed.
        /// </summary>
        public void RigidAttach(PhysicalRepresentation other)
        {
            m_body.AttachTo(other.m_body);
        }

        public Geom GetGeom()
        {
            return m_geom;
        }

        /// <summary>
        /// Takes the body and geom out of the world they were made in, and out of the manager's
        /// lists.
        /// </summary>
        public void CleanObject()
        {
            m_simulator.Remove(m_geom);
            m_simulator.Remove(m_body);
            PhysicsObjectManager.Forget(this);
        }
    }
}
