namespace Renderer
{
    /// <summary>
    /// A fixed pool of particles. GetParticle hands out a free one for the caller to Initialize;
    /// Update moves the live ones and Draw queues those of a draw pass, after the screen's own
    /// sprites of that pass.
    /// </summary>
    public static class ParticleManager
    {
        /// <summary>
        /// Bursts are small (5 drops of blood a hit, 20 for a potion, 40 coins for a chest) and
        /// live a second or two, so a few thousand is far more than are ever alive at once.
        /// </summary>
        private const int NUM_PARTICLES = 2048;

        private static AnimateParticle[] sm_particles;
        private static int sm_iNext;

        public static void Initialize()
        {
            sm_particles = new AnimateParticle[NUM_PARTICLES];
            for (int i = 0; i < NUM_PARTICLES; i++)
            {
                sm_particles[i] = new AnimateParticle();
            }
            sm_iNext = 0;
        }

        /// <summary>
        /// The next free particle after the last one handed out. If every one is alive, the next
        /// one in turn is taken from its life, which is the one handed out longest ago.
        /// </summary>
        public static AnimateParticle GetParticle()
        {
            int iIndex = sm_iNext;
            for (int i = 0; i < NUM_PARTICLES; i++)
            {
                int iTry = (sm_iNext + i) % NUM_PARTICLES;
                if (!sm_particles[iTry].Alive)
                {
                    iIndex = iTry;
                    break;
                }
            }
            sm_iNext = (iIndex + 1) % NUM_PARTICLES;
            return sm_particles[iIndex];
        }

        public static void Update(TimeTracker gameTime)
        {
            for (int i = 0; i < NUM_PARTICLES; i++)
            {
                if (sm_particles[i].Alive)
                {
                    sm_particles[i].Update(gameTime);
                }
            }
        }

        /// <summary>
        /// Queues the live particles of this pass, and those that show in every pass (Pass -1).
        /// </summary>
        public static void Draw(TimeTracker gameTime, int pass)
        {
            for (int i = 0; i < NUM_PARTICLES; i++)
            {
                AnimateParticle particle = sm_particles[i];
                if (particle.Alive && (particle.Pass == -1 || particle.Pass == pass))
                {
                    particle.Draw(gameTime);
                }
            }
        }
    }
}
