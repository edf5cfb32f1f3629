/*
 * An exit in the level that animates while closed or open, spawns sparkles while open and reports
 * whether a point is inside it. Animation frames are kept at 100 times the sheet frame, and x and
 * y at 100 times the drawn position.
 */
using DALRIREN.Audio;
using DALRIREN.Core;
using DALRIREN.GameState.Game;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DALRIREN.GameState.Game.Entities
{
	internal class CEntityExit : CEntity
	{
		public CEntityExit(CEntity.SEntityParameters parameters, bool _closed) : base(parameters, 0, 0, 0, 0)
		{
			this.frame = 0;
			this.frameAdd = 0;
			this.closed = _closed;
			this.closedAnimReversed = false;
			this.particleDelay = 0;
			// An exit built open starts at frame 1500, the open frame that is held.
			if (!this.closed)
			{
				this.frame = EXIT_OPEN_ENDFRAME;
			}
			if (CRuntimeState.IsLevelCheckpoint())
			{
				// Checkpoint levels use sheet frames that start 16 further on.
				this.frameAdd = 16;
			}
			this.texture = this.world.contentManager.Load<Texture2D>("Textures\\Entities\\Exit");
			this.m_ExitOpenSound = CAudio.Instance.GetSoundID("ExitOpen");
			this.m_SoundTimer = 10;
		}

		public override void Update()
		{
			base.Update();
			if (this.closed)
			{
				// While closed, the frame swings between 0 and 299 at 15 per update, showing sheet
				// frames 0 to 2 and back.
				if (this.closedAnimReversed)
				{
					this.frame -= EXIT_CLOSED_FRAMESPEED;
					if (this.frame < EXIT_CLOSED_STARTFRAME)
					{
						this.frame = EXIT_CLOSED_STARTFRAME;
						this.closedAnimReversed = false;
					}
				}
				else
				{
					this.frame += EXIT_CLOSED_FRAMESPEED;
					if (this.frame > 299)
					{
						this.frame = 299;
						this.closedAnimReversed = true;
					}
				}
			}
			else
			{
				this.particleDelay++;
				// One sparkle every 12 updates, placed around the exit within 40 across and 32 up,
				// drifting upward.
				if (this.particleDelay >= 12)
				{
					this.particleDelay = 0;
					this.world.particleSystem.AddParticle(this.world.particleSparkle, 1, this.x / 100, 40f, this.y / 100 - 32, 32f, 0f, 0f, -1f, 0.1f, 0f, 0f);
				}
				// After open() the frame climbs from wherever the closed swing left it, at 20 per
				// update; on reaching 1600 it drops back to 1500, so sheet frame 15 holds.
				this.frame += EXIT_OPEN_FRAMESPEED;
				if (this.frame >= 1600)
				{
					this.frame = EXIT_OPEN_ENDFRAME;
				}
			}
			if (this.m_SoundTimer > 0)
			{
				this.m_SoundTimer--;
			}
		}

		public override void Draw()
		{
			// Drawn 64x128 with its base centred on the position.
			C2DRenderer.DrawSprite(this.texture, this.x / 100 - 32, this.y / 100 - 128, this.frame / 100 + this.frameAdd, 64f, 128f, false);
		}

		public void setPosition(int newX, int newY)
		{
			this.x = newX;
			this.y = newY;
		}

		public bool inExit(int checkX, int checkY)
		{
			// Only an open exit counts; the box reaches 1600 either side in x and 200 in y, in
			// stored units, with the edges excluded.
			return !this.closed && (checkX < this.x + 1600 && checkX > this.x - 1600 && checkY < this.y + 200 && checkY > this.y - 200);
		}

		public void open()
		{
			// The sound plays only on a real change from closed to open after the first 10
			// updates, so exits opened at level start stay silent.
			if (this.closed && this.m_SoundTimer == 0)
			{
				CAudio.Instance.PlaySound(this.m_ExitOpenSound);
			}
			this.closed = false;
		}

		public const int EXIT_CLOSED_STARTFRAME = 0;

		public const int EXIT_CLOSED_ENDFRAME = 200;

		public const int EXIT_CLOSED_FRAMESPEED = 15;

		public const int EXIT_OPEN_STARTFRAME = 300;

		public const int EXIT_OPEN_ENDFRAME = 1500;

		public const int EXIT_OPEN_FRAMESPEED = 20;

		private Texture2D texture;

		private int frame;

		private int frameAdd;

		private bool closed;

		private bool closedAnimReversed;

		private int particleDelay;

		private int m_SoundTimer;

		private int m_ExitOpenSound;
	}
}
