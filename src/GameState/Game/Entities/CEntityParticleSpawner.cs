/*
 * Implements an invisible entity that emits one particle of a set type every m_MaxDelay updates at
 * its own position, with the given x and y variance, and never collides.
 */
namespace DALRIREN.GameState.Game.Entities
{
    class CEntityParticleSpawner : CEntity
    {
        private int m_ParticleType;
        private int m_MaxDelay;
        private int m_XVariance;
        private int m_YVariance;
        private int m_Delay;

        public CEntityParticleSpawner(SEntityParameters parameters, int particleType, int delay, int xVariance, int yVariance) : 
            base(parameters, 0, 0, 0, 0)
        {
            m_ParticleType = particleType;
            m_MaxDelay = delay;
            m_XVariance = xVariance;
            m_YVariance = yVariance;
            // Starting at 1 makes the first particle appear on the first Update.
            m_Delay = 1;
        }

        public override void Update()
        {
            m_Delay--;
            if (m_Delay <= 0)
            {
                // Adding the period rather than resetting keeps the spacing regular; with a delay
                // of 0 or less, a particle spawns on every update.
                m_Delay += m_MaxDelay;
                // Positions are stored at 100 units per pixel, so they are divided by 100 for the
                // particle system.
                world.particleSystem.AddParticle(m_ParticleType, 1, x / 100, m_XVariance, y / 100, m_YVariance, 0, 0, 0, 0, 0, 0);
            }
        }

        public override void Draw()
        {
        }

        public override bool checkCollision(int checkX, int checkY, ECollisionType collisionType)
        {
            return false;
        }
    }
}
