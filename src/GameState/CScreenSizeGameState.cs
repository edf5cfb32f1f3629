/*
 * Lets the player shrink the drawn area to between 80 and 100 percent and keeps the value in
 * CRuntimeState.Data.ScreenScale. Update turns held left and right into repeated steps with a
 * beep, and after 120 updates a jump press starts a fade to black that ends by returning the title
 * state. Draw lays out text, the canvas and four corner markers, inset by the current scale, on a
 * virtual canvas 720 units high.
 */
using DALRIREN.Audio;
using DALRIREN.Core;
using DALRIREN.Extras;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace DALRIREN.GameState
{
	internal class CScreenSizeGameState : CGameState
	{
		protected override void Load()
		{
			this.m_Font = new CFont("Content/Language/Font.xml", this.contentManager);
			this.m_BackgroundColour = new Color(64, 192, 128);
			// The text timer starts below zero and rises 1.3 per second; the font and canvas draws
			// both take it.
			this.m_TextTimer = -0.5f;
			this.m_Canvas = new CCanvas(700, 512, CLanguage.Instance.GetString(29), this.m_Font);
			this.m_Texture = this.contentManager.Load<Texture2D>("Textures/ReductionCoffee");
			this.m_Fade = 1f;
			this.m_Fading = false;
			// Zero is read as unset and replaced by full size.
			if (CRuntimeState.Data.ScreenScale == 0)
			{
				CRuntimeState.Data.ScreenScale = 100;
			}
			this.m_RepeatInput = new CRepeatInput(0.35f, 0.05f);
			this.m_Beep1Sound = CAudio.Instance.GetSoundID("Beep1");
			this.m_Beep2Sound = CAudio.Instance.GetSoundID("Beep2");
		}

		public override void Unload()
		{
			this.contentManager.Unload();
		}

		public override void Draw()
		{
			int width = C2DRenderer.ScreenWidth;
			int height = C2DRenderer.ScreenHeight;
			// The virtual width keeps the screen's aspect at height 720, so 1920x1080 gives 1280.
			// At scale 90 the insets are (1280-1152)/2 = 64 and (720-648)/2 = 36.
			width = (int)((float)width / height * 720f);
			height = 720;
			int xOffset = (width - (int)(width * (CRuntimeState.Data.ScreenScale / 100f))) / 2;
			int yOffset = (height - (int)(height * (CRuntimeState.Data.ScreenScale / 100f))) / 2;
			C2DRenderer.SetSpriteBatch(this.spriteBatch);
			this.graphics.GraphicsDevice.Clear(ClearOptions.Target, this.m_BackgroundColour, 1f, 0);
			this.spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None, this.mainGame.Get2DTransform(width, height));
			this.m_Font.Draw(CLanguage.Instance.GetString(28), width / 2, height / 6, 0.5f, 0.5f, this.m_TextTimer);
			this.m_Canvas.Draw(width / 2 - 350, height / 6 * 3 - 256, 1f, this.m_TextTimer);
			this.m_Font.Draw(CRuntimeState.Data.ScreenScale.ToString() + "%", width / 2, height / 6 * 5, 0.5f, 0.5f, this.m_TextTimer);
			C2DRenderer.DrawSprite(this.m_Texture, xOffset, yOffset);
			// The right and bottom markers are pulled in by 64 and 96 so they land inside the
			// inset edges.
			C2DRenderer.DrawSprite(this.m_Texture, width - 64 - xOffset, yOffset);
			C2DRenderer.DrawSprite(this.m_Texture, xOffset, height - 96 - yOffset);
			C2DRenderer.DrawSprite(this.m_Texture, width - 64 - xOffset, height - 96 - yOffset);
			// m_Fade can reach 1.2 while fading out; the clamp keeps the alpha byte in range, so
			// the screen holds full black for the last stretch.
			float fade = this.m_Fade;
			if (fade > 1f)
			{
				fade = 1f;
			}
			Color color = Color.Black;
			color.A = (byte)(fade * 255f);
			C2DRenderer.DrawRect(0f, 0f, width, height, color);
			this.spriteBatch.End();
		}

		public override CJPSCGame.EState Update(float elapsedTime)
		{
			// This counts update calls, not seconds, so the 120-call wait before jump is accepted
			// depends on the frame rate.
			this.m_AdvanceTimer++;
			this.m_TextTimer += elapsedTime * 1.3f;
			CRepeatInput.ERepeatState repeatState = this.m_RepeatInput.Update(elapsedTime, CInput.Instance.PlayerState.left.down, CInput.Instance.PlayerState.right.down);
			if (repeatState == CRepeatInput.ERepeatState.Decrease)
			{
				// Steps stop at 80 and 100, and the beep plays only when the value actually
				// changes.
				if (CRuntimeState.Data.ScreenScale > 80)
				{
					CRuntimeState.Data.ScreenScale--;
					CAudio.Instance.PlaySound(this.m_Beep1Sound);
				}
			}
			else if (repeatState == CRepeatInput.ERepeatState.Increase && CRuntimeState.Data.ScreenScale < 100)
			{
				CRuntimeState.Data.ScreenScale++;
				CAudio.Instance.PlaySound(this.m_Beep1Sound);
			}
			if (this.m_AdvanceTimer > 120 && CInput.Instance.PlayerState.jump.hit && !this.m_Fading)
			{
				this.m_Fading = true;
				CAudio.Instance.PlaySound(this.m_Beep2Sound);
			}
			if (this.m_Fading)
			{
				// At 2 per second the fade goes from 0 past 1.2 in about 0.6 s, and then the title
				// state is requested.
				this.m_Fade += elapsedTime * 2f;
				if (this.m_Fade > 1.2f)
				{
					return CJPSCGame.EState.title;
				}
			}
			else
			{
				// Before a jump, the screen fades in from the black set in Load and is fully clear
				// after half a second.
				this.m_Fade -= elapsedTime * 2f;
				if (this.m_Fade < 0f)
				{
					this.m_Fade = 0f;
				}
			}
			return CJPSCGame.EState.none;
		}

		private CFont m_Font;

		private Color m_BackgroundColour;

		private float m_TextTimer;

		private CCanvas m_Canvas;

		private Texture2D m_Texture;

		private float m_Fade;

		private bool m_Fading;

		private CRepeatInput m_RepeatInput;

		private int m_Beep1Sound;

		private int m_Beep2Sound;

		private int m_AdvanceTimer;
	}
}
