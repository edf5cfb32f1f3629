/*
 * Shows a full-screen thanks image that fades in from black. A jump press starts a fade back out,
 * and when that fade ends the game switches to the stats state. Update moves the shared m_Fade
 * value, and Draw turns it into the sprite's alpha.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using DALRIREN.Core;
using DALRIRENRebirth.Extras;

namespace DALRIREN.GameState
{
    class CThanksGameState : CGameState
    {
        /// <summary>
        /// 1 means fully hidden (black screen) and 0 means fully visible; Update can push it past 1
        /// while fading out.
        /// </summary>
        private float m_Fade;
        private bool m_Fading;

        private Texture2D m_Background;

        protected override void Load()
        {
            // Starting at 1 makes the image fade in from black over about one second.
            m_Fade = 1.0f;
            m_Fading = false;

            m_Background = contentManager.Load<Texture2D>( @"Textures//Credits//Thanks" );
        }

        public override void Unload()
        {
            contentManager.Unload();
        }

        public override void Draw()
        {
            C2DRenderer.SetSpriteBatch( spriteBatch );
            graphics.GraphicsDevice.Clear( ClearOptions.Target, Color.Black, 1.0f, 0 );
            spriteBatch.Begin( SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None, mainGame.Get2DTransform( 1280, 720 ) );

            float fade = m_Fade;
            // Clamping keeps the alpha byte in 0..255 while m_Fade overshoots toward 1.2, so the
            // last 0.2 seconds show plain black.
            if ( fade > 1.0f ) fade = 1.0f;
            if ( fade < 0.0f ) fade = 0.0f;
            Color color = Color.White;
            color.A = ( byte )( ( 1.0f - fade ) * 255 );
            C2DRenderer.DrawSprite( m_Background, 0, 0, color );

            spriteBatch.End();
        }

        public override CJPSCGame.EState Update( float elapsedTime )
        {
            // A press during the fade-in switches direction at once; from m_Fade 0.4 it takes 0.8
            // seconds to reach black and 0.2 more to leave.
            if ( CInput.Instance.PlayerState.jump.hit )
            {
                m_Fading = true;
            }

            if ( m_Fading )
            {
                m_Fade += elapsedTime;
                if ( m_Fade > 1.2f )
                {
                    return CJPSCGame.EState.stats;
                }
            }
            else
            {
                m_Fade -= elapsedTime;
                if ( m_Fade < 0.0f ) m_Fade = 0.0f;
            }

            // Returning none keeps this state active for another frame.
            return CJPSCGame.EState.none;
        }
    }
}
