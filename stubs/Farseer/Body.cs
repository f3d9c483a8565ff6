// Stand-in for Farseer Physics 2's Body (FarseerGames.FarseerPhysics.Dynamics): a rigid body's
// position and motion. Written from the game's calls, not from Farseer's source.
using Microsoft.Xna.Framework;
using FarseerGames.FarseerPhysics.Mathematics;

namespace FarseerGames.FarseerPhysics.Dynamics
{
    /// <summary>
    /// Position, rotation and motion of one body. A static body never moves by itself and is not
    /// pushed; an attached body (AttachTo) goes wherever its parent takes it. Contacts push bodies
    /// in a straight line only, so spin comes only from AngularVelocity.
    /// </summary>
    public class Body
    {
        private float m_fMass;
        private Vector2 m_vPosition;
        private float m_fRotation;
        private Vector2 m_vLinearVelocity;
        private float m_fAngularVelocity;
        private float m_fLinearDrag;
        private float m_fRotationalDrag;
        private bool m_bStatic;
        private bool m_bEnabled;
        private Body m_parent;
        private Vector2 m_vAttachOffset;
        private float m_fAttachRotation;

        public Body(float mass)
        {
            m_fMass = mass;
            m_bEnabled = true;
        }

        public float Mass
        {
            get { return m_fMass; }
        }

        /// <summary>
        /// Setting it on an attached body does nothing: its parent places it.
        /// </summary>
        public Vector2 Position
        {
            get
            {
                if (m_parent != null)
                {
                    return m_parent.Position + Calculator.Rotate(m_vAttachOffset, m_parent.Rotation);
                }
                return m_vPosition;
            }
            set
            {
                if (m_parent == null)
                {
                    m_vPosition = value;
                }
            }
        }

        /// <summary>
        /// Radians, clockwise on screen, always kept in [0, 2π): the game compares it raw with
        /// goal angles in that range. Setting it on an attached body does nothing.
        /// </summary>
        public float Rotation
        {
            get
            {
                if (m_parent != null)
                {
                    return Calculator.WrapAngle(m_parent.Rotation + m_fAttachRotation);
                }
                return m_fRotation;
            }
            set
            {
                if (m_parent == null)
                {
                    m_fRotation = Calculator.WrapAngle(value);
                }
            }
        }

        /// <summary>
        /// Units per second. An attached body moves with its parent's velocity; a static one has
        /// none.
        /// </summary>
        public Vector2 LinearVelocity
        {
            get
            {
                if (m_parent != null)
                {
                    return m_parent.LinearVelocity;
                }
                return m_vLinearVelocity;
            }
            set { m_vLinearVelocity = value; }
        }

        /// <summary>
        /// Radians per second, clockwise on screen.
        /// </summary>
        public float AngularVelocity
        {
            get { return m_fAngularVelocity; }
            set { m_fAngularVelocity = value; }
        }

        /// <summary>
        /// The drag force per unit of velocity: each second the velocity falls as if pulled back
        /// by this times itself, divided by the mass.
        /// </summary>
        public float LinearDragCoefficient
        {
            get { return m_fLinearDrag; }
            set { m_fLinearDrag = value; }
        }

        /// <summary>
        /// The same as LinearDragCoefficient for the spin; the mass stands in for the moment of
        /// inertia.
        /// </summary>
        public float RotationalDragCoefficient
        {
            get { return m_fRotationalDrag; }
            set { m_fRotationalDrag = value; }
        }

        /// <summary>
        /// A static body stays where it is put and contacts never push it. Making a body static
        /// stops it.
        /// </summary>
        public bool IsStatic
        {
            get { return m_bStatic; }
            set
            {
                m_bStatic = value;
                if (value)
                {
                    ResetDynamics();
                }
            }
        }

        /// <summary>
        /// A disabled body is left out of the step: it neither moves nor collides.
        /// </summary>
        public bool Enabled
        {
            get { return m_bEnabled; }
            set { m_bEnabled = value; }
        }

        /// <summary>
        /// Changes the velocity by impulse / mass at once. Static and attached bodies ignore it.
        /// </summary>
        public void ApplyImpulse(Vector2 impulse)
        {
            if (!IsImmovable)
            {
                m_vLinearVelocity += impulse / m_fMass;
            }
        }

        /// <summary>
        /// Stops the body: no velocity and no spin.
        /// </summary>
        public void ResetDynamics()
        {
            m_vLinearVelocity = Vector2.Zero;
            m_fAngularVelocity = 0;
        }

        /// <summary>
        /// From now on this body keeps its present place and angle relative to the parent and
        /// moves with it. Contacts treat it as immovable, like a static body.
        /// </summary>
        public void AttachTo(Body parent)
        {
            m_vAttachOffset = Calculator.Rotate(Position - parent.Position, -parent.Rotation);
            m_fAttachRotation = Rotation - parent.Rotation;
            m_parent = parent;
            ResetDynamics();
        }

        /// <summary>
        /// Static or attached: the step does not move it and contacts do not push it.
        /// </summary>
        internal bool IsImmovable
        {
            get { return m_bStatic || m_parent != null; }
        }

        /// <summary>
        /// The body at the top of the attachment chain; parts of one root never collide.
        /// </summary>
        internal Body Root
        {
            get { return m_parent != null ? m_parent.Root : this; }
        }

        /// <summary>
        /// Moves the body by its velocity over the step, then lets drag slow it (implicitly, so a
        /// large drag stops it without overshooting).
        /// </summary>
        internal void Integrate(float dt)
        {
            if (IsImmovable)
            {
                return;
            }
            m_vPosition += m_vLinearVelocity * dt;
            m_fRotation = Calculator.WrapAngle(m_fRotation + m_fAngularVelocity * dt);
            m_vLinearVelocity /= 1 + m_fLinearDrag * dt / m_fMass;
            m_fAngularVelocity /= 1 + m_fRotationalDrag * dt / m_fMass;
        }
    }
}
