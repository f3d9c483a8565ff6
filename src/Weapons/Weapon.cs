/*
 * Base for weapons: it keeps the owner's ObjectProperties and an enabled flag that starts false.
 * Firing, aiming, updating, drawing and recharge reporting are left to subclasses.
 */
using PlayerData;
using Microsoft.Xna.Framework;

namespace Weapons
{
    public abstract class Weapon
    {
        protected ObjectProperties m_properties;
        /// <summary>
        /// Subclasses read this flag themselves; Bow, for one, skips drawing while it is false.
        /// </summary>
        protected bool m_bEnabled;
        public abstract void Fire();
        public abstract void SetParameters(Vector2 playerPos, float rotation);
        public abstract void Update(TimeTracker gameTime);
        public abstract void Draw(TimeTracker gameTime);
        public abstract float GetRechargePercent();

        public Weapon(ObjectProperties properties)
        {
            m_properties = properties;
            m_bEnabled = false;
        }

        public virtual void Disable()
        {
            m_bEnabled = false;
        }
        public virtual void Enable()
        {
            m_bEnabled = true;
        }

        public ObjectProperties Properties
        {
            get { return m_properties; }
        }
    }
}
