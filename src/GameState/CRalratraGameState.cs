/*
 * Plays a logo splash before the title screen. Update steps a small state machine of pause, fade
 * in, hold and fade out. It drives logoFade, which Draw turns into the logo's alpha. Update
 * returns the title state when the sequence ends or when any A button is pressed, and returns none
 * while the splash is still running.
 */
using DALRIREN.Core;
using Microsoft.Xna.Framework.Graphics;

namespace DALRIREN.GameState
{
    internal class CRalratraGameState : CGameState
    {
        /// <summary>
        /// The stages run in declared order, and Update only ever moves forward through them.
        /// </summary>
        private enum ELogoState
        {
            pause,
            fadeIn,
            idle,
            fadeOut
        };

        Texture2D logo;

        float logoFade;
        ELogoState logoState;
        /// <summary>
        /// Shared countdown reused by three stages: 1 for the initial pause, 3 for the hold, and 1
        /// again for the pause after fading out.
        /// </summary>
        float idleTimer = 1;    //Initial pause.
        Color colour = Color.White;

        protected override void Load()
        {
            logo = contentManager.Load<Texture2D>(@"Textures\LogoHD");
        }

        public override void Unload()
        {
            contentManager.Unload();
        }

        public override void Draw()
        {
            // Clearing to black makes the fading logo blend against black.
            graphics.GraphicsDevice.Clear(ClearOptions.Target, Color.Black, 1.0f, 0);

            C2DRenderer.SetSpriteBatch(spriteBatch);

            // The sprite coordinates below belong to the 1920 by 1080 layout passed to the
            // transform.
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None, CJPSCGame.Instance.Get2DTransformVerticalMax(1920, 1080));

            // Maps logoFade from 0 to 1 onto alpha 0 to 255; for example 0.5 gives 127.
            colour.A = (byte)(logoFade * 255);
            C2DRenderer.DrawSprite(logo, 160, 303, colour);

            spriteBatch.End();            

        }

        public override CJPSCGame.EState Update(float elapsedTime)
        {
            bool move = false;

            // Skipping works from every stage, including the initial pause.
            if (CInput.Instance.AnyAButtonHit())
            {
                move = true;
            }

            switch (logoState)
            {
                case ELogoState.pause:
                    idleTimer -= elapsedTime;
                    if (idleTimer < 0)
                    {
                        logoState = ELogoState.fadeIn;
                    }
                    break;
                case ELogoState.fadeIn:
                    // Fades at a rate of 1 per unit of elapsed time, then clamps to exactly 1
                    // before the hold.
                    logoFade += elapsedTime;
                    if (logoFade > 1)
                    {
                        logoFade = 1;
                        logoState = ELogoState.idle;
                        idleTimer = 3;
                    }
                    break;
                case ELogoState.idle:
                    idleTimer -= elapsedTime;
                    if (idleTimer < 0)
                    {
                        logoState = ELogoState.fadeOut;
                        idleTimer = 1;    //Final pause.
                    }
                    break;
                case ELogoState.fadeOut:
                    logoFade -= elapsedTime;
                    // Once the fade passes below zero, each later update also dips below zero and
                    // lands here again, so the final pause counts down only after the logo is
                    // fully gone.
                    if (logoFade < 0)
                    {
                        logoFade = 0;
                        idleTimer -= elapsedTime;
                        if (idleTimer < 0)
                        {
                            move = true; 
                        }
                    }
                    break;
            }

            if (move)
            {
                return CJPSCGame.EState.title;
            }

            // Returning none keeps this state active for another frame.
            return CJPSCGame.EState.none;
        }
    }
}
