/*
 * Runs a simple snow effect. Start scatters particles over the screen area plus a margin. Update
 * moves and spins them by a fixed step per call and wraps them around the edges, and Draw renders
 * each one centred on its position. The first half of the particles use the back colour and the
 * rest the front colour, giving two layers of snow.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using DALRIREN.Core;

namespace DALRIREN.Extras
{
    class CSnowParticle
    {
        public int Frame;
        public Vector2 Position;
        public Vector2 Velocity;
        public float Rotation;
        public float RotationVelocity;
        public bool Background;
    }

    public class CSnow
    {
        /// <summary>
        /// Margin around the screen in which particles may sit; HALFSIZE is half of it.
        /// </summary>
        private const int SIZE = 356;
        private const int HALFSIZE = 178;

        private Texture2D m_Texture;
        private Color m_FrontColour = new Color(255, 255, 255, 255);
        /// <summary>
        /// The back layer defaults to half alpha; the second constructor overrides both alphas.
        /// </summary>
        private Color m_BackColour = new Color(255, 255, 255, 128);
        private int m_Width;
        private int m_Height;

        // Particle list
        private List<CSnowParticle> m_Particles = new List<CSnowParticle>();
        #region Public Interface Methods
        public CSnow(ContentManager contentManager)
        {
            m_Texture = contentManager.Load<Texture2D>("Textures//Particle//Snow");

        }
        public CSnow(ContentManager contentManager, byte frontAlpha, byte backAlpha)
        {
            m_Texture = contentManager.Load<Texture2D>("Textures//Particle//Snow");
            m_FrontColour.A = frontAlpha;
            m_BackColour.A = backAlpha;
        }
        /// <summary>
        /// Adds to any existing particles, so call Stop first to replace them rather than add more.
        /// </summary>
        public void Start(int count, int width, int height, bool initiallyFilled)
        {
            m_Width = width;
            m_Height = height;

            System.Random rand = CToolbox.Random;

            // Create particles
            for (int i = 0; i < count; i++)
            {
                CSnowParticle particle = new CSnowParticle();
                particle.Frame = rand.Next(0);
                // X and Y start up to HALFSIZE beyond each edge; for example, width 1280 gives X
                // from -178 to 1457.
                particle.Position.X = rand.Next(m_Width + SIZE) - HALFSIZE;
                particle.Position.Y = rand.Next(m_Height + SIZE) - HALFSIZE;
                particle.Velocity.X = (float)(rand.NextDouble() - 0.5) * 2.0f;
                // Each flake drifts down between 0.6 and 2.9 per Update and sideways up to 1 in
                // either direction.
                particle.Velocity.Y = 0.6f + (float)rand.NextDouble() * 2.3f;
                particle.Rotation = (float)rand.NextDouble() * MathHelper.Pi * 2.0f;
                particle.RotationVelocity = (float)(rand.NextDouble() - 0.5) * 0.03f;
                particle.Background = i < count / 2;

                // Moving the flakes up by the height plus HALFSIZE puts them all above the screen,
                // so the snow starts from empty.
                if (!initiallyFilled)
                    particle.Position.Y -= m_Height + HALFSIZE;

                m_Particles.Add(particle);
            }
        }

        public void Stop()
        {
            m_Particles.Clear();
        }


        // Update function, called per-frame
        public void Update()
        {
            // Update each particle
            foreach (CSnowParticle particle in m_Particles)
            {
                // Move particle
                particle.Position += particle.Velocity;
                particle.Rotation += particle.RotationVelocity;

                // Check wrapping
                if (particle.Position.X < -SIZE)
                    particle.Position.X += m_Width + (SIZE * 2);

                // X wraps by the full width plus both margins, so a flake drifting past one side
                // reappears past the other.
                if (particle.Position.X > m_Width + SIZE)
                    particle.Position.X -= m_Width + (SIZE * 2);

                // Flakes only fall, so only the bottom is checked. For example, with height 720, a
                // flake at 1077 moves to -177, just inside the top margin.
                if (particle.Position.Y > m_Height + SIZE)
                    particle.Position.Y -= m_Height + SIZE + HALFSIZE;
            }
        }


        // Draw function, draws the system into a texture
        public void Draw()
        {
            // Draw each particle
            foreach (CSnowParticle particle in m_Particles)
            {
                // The 256-pixel sprite is drawn 128 up and left so that its centre sits on the
                // particle position.
                C2DRenderer.DrawSprite(m_Texture, particle.Position.X - 128, particle.Position.Y - 128, particle.Frame, 256, 256, particle.Rotation, particle.Background ? m_BackColour : m_FrontColour);
            }
        }
        #endregion
    }
}
