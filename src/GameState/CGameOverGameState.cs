/*
 * Shows the game-over screen: it plays its music and draws a shaking picture and a message on a
 * dark red background. Once jump is hit, it fades to black and then returns the title state.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using DALRIREN.Core;
using DALRIREN.Audio;

namespace DALRIREN.GameState
{
    class CGameOverGameState : CGameState
    {
        // Instanced variables
        private CFont m_Font;
        private Color m_BackgroundColour;
        private float m_TextTimer;
        private Texture2D m_Texture;
        private CShake m_Shake;
        private float m_Fade;
        private bool m_Fading;
        private int m_GameOverMusic;

        protected override void Load()
        {
            // Initialise
            m_Font = new CFont("Content/Language/Font.xml", contentManager);
            m_BackgroundColour = new Color(128, 0, 0, 255);
            // The text timer begins at -2 and advances by the elapsed time on each Update; the
            // font draw receives it.
            m_TextTimer = -2.0f;
            m_Texture = contentManager.Load<Texture2D>("Textures/GameOver");
            m_Shake = new CShake();
            m_Shake.Init(14, 0.4f, 9);
            m_Fade = 0.0f;
            m_Fading = false;    

            // Play game over music
            m_GameOverMusic = CAudio.Instance.GetMusicID("Music-GameOver");
            CAudio.Instance.PlayMusic(m_GameOverMusic);
        }

        // Unload
        public override void Unload()
        {
            // Unload the content manager
            contentManager.Unload();
        }

        // Draw
        public override void Draw()
		{
			// Apply spritebatch
			C2DRenderer.SetSpriteBatch(spriteBatch);

			graphics.GraphicsDevice.Clear(ClearOptions.Target, m_BackgroundColour, 1.0f, 0);

            // Configure for widescreen
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState, mainGame.Get2DTransformVerticalMax(1280, 720));

            C2DRenderer.DrawSprite(m_Texture, 384, m_Shake.GetShake());
            m_Font.Draw(CLanguage.Instance.GetString(18), 640, 640, 0.5f, 0.5f,m_TextTimer);

            // m_Fade keeps growing past 1, so it is clamped here for the overlay alpha; for
            // example, a fade of 0.5 gives alpha 127.
            float fade = m_Fade;
            if (fade > 1.0f)
                fade = 1.0f;

            Color col = Color.Black;
            col.A = (byte)(fade * 255.0f);
            C2DRenderer.DrawRect(0, 0, 1280, 720,col);

            spriteBatch.End();
		}

        // Update
        public override CJPSCGame.EState Update(float elapsedTime)
        {
            m_TextTimer += elapsedTime;
            m_Shake.Update(elapsedTime);

            // Check for input
            if (CInput.Instance.PlayerState.jump.hit)
            {
                // Once set, the fade cannot be stopped, and further jump presses change nothing.
                m_Fading = true;
            }
            if (m_Fading)
            {
                m_Fade += elapsedTime;
                // The overlay is fully black at 1.0, so the screen holds black for about 0.2 more
                // before switching to the title state.
                if (m_Fade > 1.2f)
                {
                    return CJPSCGame.EState.title;
                }
            }
            // Returning none keeps this state running.
            return CJPSCGame.EState.none;
        }
    }
}
