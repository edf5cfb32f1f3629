/*
 * Runs the credits screen. It fills a list with title and name entries by string ID, runs confetti
 * over a background that blends from orange toward dark blue, and plays the credits music. Load
 * builds everything, Update advances it and returns the next state, and Draw renders in a 1280 x
 * 720 space with a full-screen overlay on top. The overlay starts opaque in the background colour
 * and fades out; once the credits report they are finished, it fades in as black, and the thanks
 * state is returned when m_Fade passes 1.2.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using DALRIREN.Core;
using DALRIREN.Extras;

namespace DALRIREN.GameState
{
    class CCreditsGameState : CGameState
    {
        protected Color m_BackgroundColour;
        CCreditsSystem m_Credits;
        CConfetti m_Confetti;
        /// <summary>
        /// Overlay opacity, where 1 covers the screen fully. Draw clamps values above 1, which lets
        /// the fade-in run on by 0.2 before the state is left.
        /// </summary>
        float m_Fade;
        bool m_Fading;
        float m_BackgroundChange;

        int m_CreditsMusic;

        protected override void Load()
        {
            m_BackgroundChange = 0;

            m_BackgroundColour = new Color(196, 64, 0);

            m_Fade = 1;
            m_Fading = false;

            m_Credits = new CCreditsSystem(contentManager);
            m_Credits.AddTitle(20); // Game created by

            m_Credits.AddTitle(65); // Game Designer
            m_Credits.AddName(66);
            m_Credits.AddName(67);

            m_Credits.AddTitle(68); // Programmer
            m_Credits.AddName(69);

            m_Credits.AddTitle(75); // Player 2
            m_Credits.AddName(76);

            m_Credits.AddTitle(70); // Artist
            m_Credits.AddName(71);

            m_Credits.AddTitle(159); // Artist Contributions
            m_Credits.AddName(73);

            m_Credits.AddTitle(72); // Audio
            m_Credits.AddName(162);
            m_Credits.AddName(163);
            m_Credits.AddName(164);
            m_Credits.AddName(158);
            m_Credits.AddName(160);
            m_Credits.AddName(152);

            m_Credits.AddTitle(153); // Level Partnership
            m_Credits.AddName(154);
            m_Credits.AddName(155);
            m_Credits.AddName(156);
            m_Credits.AddName(157);

            m_Credits.AddTitle(74); // Thanks to

            m_Confetti = new CConfetti(contentManager);
            // The confetti is given the same 1280 x 720 area that Draw uses for its transform and
            // overlay.
            m_Confetti.Start(300, 1280, 720);

            m_CreditsMusic = DALRIREN.Audio.CAudio.Instance.GetMusicID("Music-Credits");
            DALRIREN.Audio.CAudio.Instance.PlayMusic(m_CreditsMusic);
        }

        public override void Unload()
        {
            this.contentManager.Unload();
        }
        
        public override void Draw()
        {
            // The renderer's static draw calls use whichever batch was set last, so this state
            // hands over its own batch every frame before DrawRect is used.
            C2DRenderer.SetSpriteBatch(this.spriteBatch);

            graphics.GraphicsDevice.Clear(ClearOptions.Target, m_BackgroundColour, 1, 0);

            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None, mainGame.Get2DTransformVerticalMax(1280, 720));

            m_Confetti.Draw();

            m_Credits.Draw();

            if (m_Fade > 0)
            {
                float a = m_Fade;
                if (a > 1)
                {
                    a = 1;
                }
                Color col = Color.Black;
                // Until the credits end, the overlay matches the background, so the screen is
                // revealed from that colour rather than from black.
                if (!m_Fading)
                {
                    col = m_BackgroundColour;
                }
                col.A = (byte)(a * 255);
                C2DRenderer.DrawRect(0, 0, 1280, 720, col);
            }

            spriteBatch.End();
        }
        
        public override CJPSCGame.EState Update(float elapsedTime)
        {
            m_Confetti.Update();

            // A single true result is enough: m_Fading then stays set and the fade-in runs to
            // completion.
            if (m_Credits.Update(elapsedTime))
            {
                if (!m_Fading)
                {
                    m_Fading = true;
                }
            }

            // The blend advances 0.025 per unit of elapsed time, so it reaches 1 after 40 units.
            // At 0.5 the colour works out to (104, 59, 50).
            m_BackgroundChange += 0.025f * elapsedTime;
            if (m_BackgroundChange > 1)
            {
                m_BackgroundChange = 1;
            }

            m_BackgroundColour.R = (byte)(196 * (1.0f - m_BackgroundChange) + (13) * m_BackgroundChange);
            m_BackgroundColour.G = (byte)(64 * (1.0f - m_BackgroundChange) + (55) * m_BackgroundChange);
            m_BackgroundColour.B = (byte)(0 * (1.0f - m_BackgroundChange) + (101) * m_BackgroundChange);

            if (m_Fading)
            {
                m_Fade += elapsedTime;
                if (m_Fade > 1.2f)
                {
                    // Starting from a fully faded-out overlay at 0, this is reached a little over
                    // 1.2 units of time after fading begins.
                    return CJPSCGame.EState.thanks;
                }
            }
            else
            {
                m_Fade -= elapsedTime;
                if (m_Fade < 0)
                {
                    m_Fade = 0;
                }
            }

            return CJPSCGame.EState.none;
        }
    }
}
