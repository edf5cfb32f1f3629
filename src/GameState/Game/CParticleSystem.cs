/*
 * Runs a fixed pool of 150 particles whose starting values are drawn from CVariance ranges, with
 * settings for each kind kept in a list of styles. Load reads styles from XML and AddStyle appends
 * them, so a style's index is its order of addition; FindStyle maps a name to that index.
 * AddParticle fills free slots, Update steps every active particle once per call, and Draw renders
 * them in up to three layer passes from one sprite sheet per style.
 */
using System;
using System.Collections.Generic;
using DALRIREN.Core;
using DALRIREN.Extras;
using DALRIREN.GameState.Game.Entities;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace DALRIREN.GameState.Game
{
	internal class CParticleSystem
	{
		public CParticleSystem()
		{
			// A new struct array already has active false in each slot; this makes the cleared
			// state explicit.
			this.KillParticles();
		}

		public int AddStyle(CParticleSystem.SStyle newStyle)
		{
			this.styles.Add(newStyle);
			// The returned index is the value that AddParticle and each particle's style field
			// refer to.
			return this.styles.Count - 1;
		}

		public int FindStyle(string name)
		{
			for (int i = 0; i < this.styles.Count; i++)
			{
				if (this.styles[i].name == name)
				{
					return i;
				}
			}
			// An unknown name yields 0, so it quietly picks the first style.
			return 0;
		}

		public void AddParticle(int style, int count, float xMiddle, float xVariance, float yMiddle, float yVariance, float xVMiddle, float xVVariance, float yVMiddle, float yVVariance, float minDelay, float maxDelay)
		{
			// The spawn ranges live in shared fields, and each call overwrites them before drawing
			// values from them.
			this.x.middle = xMiddle;
			this.x.variance = xVariance;
			this.y.middle = yMiddle;
			this.y.variance = yVariance;
			this.xV.middle = xVMiddle;
			this.xV.variance = xVVariance;
			this.yV.middle = yVMiddle;
			this.yV.variance = yVVariance;
			// The delay range is stored as a midpoint and half-width: minDelay 2 and maxDelay 10
			// give middle 6 and variance 4.
			this.delay.middle = (minDelay + maxDelay) / 2f;
			this.delay.variance = this.delay.middle - minDelay;
			// Particles take the lowest-index inactive slots; if the pool runs out before count
			// reaches zero, the rest are dropped.
			for (int i = 0; i < MAX_PARTICLES; i++)
			{
				if (!this.particles[i].active)
				{
					this.particles[i].active = true;
					this.particles[i].style = style;
					this.particles[i].x = this.x.GetValue();
					this.particles[i].y = this.y.GetValue();
					this.particles[i].xV = this.xV.GetValue();
					this.particles[i].yV = this.yV.GetValue();
					this.particles[i].xA = this.styles[style].xA.GetValue();
					this.particles[i].yA = this.styles[style].yA.GetValue();
					this.particles[i].dampening = this.styles[style].dampening.GetValue();
					this.particles[i].frame = 0f;
					this.particles[i].frameV = this.styles[style].frameV.GetValue();
					// The variation is picked uniformly from 0 up to one less than the style's
					// variations count.
					this.particles[i].variation = this.random.Next(this.styles[style].variations);
					this.particles[i].rotation = this.styles[style].rotation.GetValue();
					this.particles[i].rotationV = this.styles[style].rotationV.GetValue();
					this.particles[i].life = this.styles[style].life.GetValue();
					this.particles[i].delay = this.delay.GetValue();
					count--;
					// Count is checked only after a slot is filled, so a count of zero or less
					// never hits zero and fills every free slot.
					if (count == 0)
					{
						return;
					}
				}
			}
		}

		public void KillParticles()
		{
			for (int i = 0; i < MAX_PARTICLES; i++)
			{
				this.particles[i].active = false;
			}
		}

		public void Update()
		{
			for (int i = 0; i < MAX_PARTICLES; i++)
			{
				if (this.particles[i].active)
				{
					// Delay counts down by one per Update call; a delayed particle neither moves
					// nor draws.
					if (this.particles[i].delay > 0f)
					{
						this.particles[i].delay -= 1f;
					}
					else
					{
						// Acceleration is added before dampening scales the velocity, and the
						// position then moves by the damped velocity.
						this.particles[i].xV += this.particles[i].xA;
						this.particles[i].yV += this.particles[i].yA;
						this.particles[i].xV *= this.particles[i].dampening;
						this.particles[i].yV *= this.particles[i].dampening;
						this.particles[i].x += this.particles[i].xV;
						this.particles[i].y += this.particles[i].yV;
						this.particles[i].rotation += this.particles[i].rotationV;
						this.particles[i].frame += this.particles[i].frameV;
						// A particle ends when its frame index reaches the style's frame count: 8
						// frames at a frameV of 0.5 last 16 updates.
						if ((int)this.particles[i].frame >= this.styles[this.particles[i].style].frames)
						{
							this.particles[i].active = false;
						}
						else if (this.particles[i].life > 0f)
						{
							this.particles[i].life -= 1f;
							if (this.particles[i].life <= 0f)
							{
								this.particles[i].active = false;
							}
						}
					}
				}
			}
		}

		public void Draw()
		{
			// Passes run from layer 2 down to 0, so layer 0 is drawn last and sits on top; a style
			// with L layers takes part only in passes below L.
			for (int i = 2; i >= 0; i--)
			{
				for (int j = 0; j < MAX_PARTICLES; j++)
				{
					if (this.particles[j].active && this.particles[j].delay <= 0f && this.styles[this.particles[j].style].layers > i)
					{
						// The sheet frame is frame + frames*(variation*2 + layer): with 8 frames,
						// variation 1, layer 0 and frame 3 it is 3 + 8*2 = 19.
						C2DRenderer.DrawSprite(this.styles[this.particles[j].style].texture, this.particles[j].x, this.particles[j].y, (int)this.particles[j].frame + this.styles[this.particles[j].style].frames * (this.particles[j].variation * 2 + i), this.styles[this.particles[j].style].frameSize.X, this.styles[this.particles[j].style].frameSize.Y, this.particles[j].rotation);
					}
				}
			}
		}

		internal void Load(string filename, ContentManager content)
		{
			System.Xml.XmlDocument xmlDocument = new System.Xml.XmlDocument();
			// With no resolver set, loading the XML does not fetch external resources.
			xmlDocument.XmlResolver = null;
			xmlDocument.Load(filename);
			foreach (System.Xml.XmlNode xmlNode in xmlDocument.DocumentElement.GetElementsByTagName("Style"))
			{
				System.Xml.XmlElement xmlElement = (System.Xml.XmlElement)xmlNode;
				CParticleSystem.SStyle newStyle = default(CParticleSystem.SStyle);
				newStyle.name = xmlElement.GetAttribute("name");
				newStyle.texture = content.Load<Texture2D>(xmlElement.GetAttribute("texture"));
				// int.Parse throws on a missing or non-numeric attribute, which stops loading
				// partway with the earlier styles already added.
				newStyle.frameSize.X = int.Parse(xmlElement.GetAttribute("width"));
				newStyle.frameSize.Y = int.Parse(xmlElement.GetAttribute("height"));
				newStyle.frames = int.Parse(xmlElement.GetAttribute("frames"));
				newStyle.frameV = CVariance.Parse(xmlElement.GetAttribute("frameV"));
				newStyle.xA = CVariance.Parse(xmlElement.GetAttribute("xA"));
				newStyle.yA = CVariance.Parse(xmlElement.GetAttribute("yA"));
				newStyle.dampening = CVariance.Parse(xmlElement.GetAttribute("dampening"));
				newStyle.life = CVariance.Parse(xmlElement.GetAttribute("life"));
				newStyle.variations = int.Parse(xmlElement.GetAttribute("variations"));
				newStyle.layers = int.Parse(xmlElement.GetAttribute("layers"));
				newStyle.rotation = CVariance.Parse(xmlElement.GetAttribute("rotation"));
				newStyle.rotationV = CVariance.Parse(xmlElement.GetAttribute("rotationV"));
				this.AddStyle(newStyle);
			}
		}

		private const int MAX_PARTICLES = 150;

		private List<CParticleSystem.SStyle> styles = new List<CParticleSystem.SStyle>();

		private CParticleSystem.SParticle[] particles = new CParticleSystem.SParticle[MAX_PARTICLES];

		private Random random = new Random();

		private CVariance x = new CVariance();

		private CVariance y = new CVariance();

		private CVariance xV = new CVariance();

		private CVariance yV = new CVariance();

		private CVariance delay = new CVariance();

		private struct SParticle
		{
			public bool active;

			public int style;

			public float x;

			public float y;

			public float xV;

			public float yV;

			public float xA;

			public float yA;

			public float dampening;

			public float frame;

			public float frameV;

			public float life;

			public float delay;

			public int variation;

			public float rotation;

			public float rotationV;
		}

		public struct SStyle
		{
			public string name;

			public Texture2D texture;

			public Vector2 frameSize;

			public int frames;

			public int variations;

			public CVariance xA;

			public CVariance yA;

			public CVariance dampening;

			public CVariance frameV;

			public CVariance life;

			public int layers;

			public CVariance rotation;

			public CVariance rotationV;
		}
	}

}
