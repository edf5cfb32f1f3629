/*
 * Animates a confetti burst. Start spawns particles near the screen centre with staggered delays.
 * Update moves, spins and animates each particle, grows it each time its animation loops, and
 * respawns it at the centre once it leaves the screen. Draw renders the particles in size order
 * from a sprite sheet.
 */
#region Using Directives

using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

#endregion

namespace DALRIREN.Extras
{
	/// <summary>
	/// Holds per-particle state; Size ranges from 0 to 3 and also selects the sprite-sheet row and
	/// the draw pass.
	/// </summary>
	class CConfettiParticle
	{
		public float Frame;
		public float Size;
		public float AnimSpeed;

		public Vector2 Position;
		public Vector2 Velocity;

		public float Rotation;
		public float RotationVelocity;

		public int Colour;
		public int Delay;
	}

	public class CConfetti
	{
		private const int SIZE = 64;
		private const int HALFSIZE = 32;

		private const int ANIM_LENGTH = 9;

		private Texture2D m_Texture;

		private int m_Width;
		private int m_Height;

		Color[] m_Colours = new Color[7];

		List<CConfettiParticle> m_Particles = new List<CConfettiParticle>();


		public CConfetti(ContentManager contentManager)
		{
			m_Texture = contentManager.Load<Texture2D>("Textures//Particle//Confetti");

			m_Colours[0] = Color.Red;
			m_Colours[1] = Color.Orange;
			m_Colours[2] = Color.Yellow;
			m_Colours[3] = Color.Lime;
			m_Colours[4] = Color.Cyan;
			m_Colours[5] = Color.Blue;
			m_Colours[6] = Color.Magenta;
		}

		
		/// <summary>
		/// New particles are added to any that already exist rather than replacing them, so call
		/// Stop first to reset.
		/// </summary>
		public void Start( int count, int width, int height )
		{
			m_Width = width;
			m_Height = height;

			Random random = DALRIREN.Core.CToolbox.Random;
			for( int i=0; i<count; ++i )
			{
				CConfettiParticle p = new CConfettiParticle();
				p.Frame = random.Next(ANIM_LENGTH);
				p.Size = 0;
				p.AnimSpeed = 0.1f + (float)(random.NextDouble()*0.1f);

				p.Position.X = m_Width/2 + random.Next(SIZE) - HALFSIZE;
				p.Position.Y = m_Height/2 + random.Next(SIZE) - HALFSIZE;

				float angle = (float)(random.NextDouble() * Math.PI * 2.0);
				float speed = 0.25f + (float)random.NextDouble()*0.5f;
				p.Velocity.X = (float)Math.Sin( angle )*speed;
				p.Velocity.Y = (float)Math.Cos( angle )*speed;

				p.Rotation = (float)(random.NextDouble() * Math.PI * 2.0);
				// Spin ranges from -0.045 to 0.045 radians per update.
				p.RotationVelocity = (float)(random.NextDouble()-0.5f) * 0.09f;

				p.Colour = random.Next( 7 );

				// Staggers the release: particle i waits i*1.25 Update calls, truncated, so
				// particle 8 waits 10.
				p.Delay = (int)(i*1.25f);

				m_Particles.Add( p );
			}
		}


		public void Stop()
		{
			m_Particles.Clear();
		}

		public void Update()
		{
			foreach( CConfettiParticle p in m_Particles )
			{
				if (p.Delay > 0)
				{
					p.Delay--;
					continue;
				}

				// Larger particles move faster because speed is scaled by Size+1, up to 4 times
				// the base speed at Size 3.
				p.Position += p.Velocity*(p.Size+1.0f);
				p.Rotation += p.RotationVelocity;

				p.Frame += p.AnimSpeed;

				if (p.Frame >= ANIM_LENGTH)
				{
					p.Frame -= ANIM_LENGTH;
					// Each completed animation loop grows the particle by 0.3, up to the cap of 3.
					p.Size += 0.3f;

					if (p.Size > 3.0f)
					{
						p.Size = 3.0f;
					}
				}

				// move back to the center when off screen
				if ( p.Position.X < -SIZE*2 || p.Position.X > m_Width+SIZE*2 || p.Position.Y < -SIZE*2 || p.Position.Y > m_Height+SIZE*2 )
				{
					Random random = DALRIREN.Core.CToolbox.Random;
					// A respawn resets size, position and direction but keeps the frame, rotation,
					// colour and spin.
					p.Size = 0;

					p.Position.X = m_Width/2 + random.Next(SIZE) - HALFSIZE;
					p.Position.Y = m_Height/2 + random.Next(SIZE) - HALFSIZE;

					float angle = (float)(random.NextDouble() * Math.PI * 2.0);
					float speed = 0.25f + (float)random.NextDouble()*0.5f;
					p.Velocity.X = (float)Math.Sin( angle )*speed;
					p.Velocity.Y = (float)Math.Cos( angle )*speed;
				}
			}
		}

		public void Draw()
		{
			// Particles with integer size 0 are drawn first and size 3 last, so bigger ones appear
			// on top.
			for( int i=0; i<4; ++i )		// z sort (max size 3)
			{
				foreach( CConfettiParticle p in m_Particles )
				{
					if ((int)p.Size != i)
					{
						continue;
					}

					if (p.Delay > 0)
					{
						continue;
					}

					// The frame index picks one of four rows of ANIM_LENGTH frames: size 0 uses
					// row 3 (frames 27-35) and size 3 uses row 0.
					DALRIREN.Core.C2DRenderer.DrawSprite( m_Texture, p.Position.X-HALFSIZE, p.Position.Y-HALFSIZE, (int)p.Frame + ((3-(int)p.Size)*ANIM_LENGTH), SIZE, SIZE, p.Rotation, m_Colours[p.Colour] );
				}
			}
		}
	}
}
