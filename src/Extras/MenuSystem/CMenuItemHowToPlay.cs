/*
 * A menu item that shows paged help text over a darkened full-screen backdrop; left and right step
 * through the language strings from FirstPage to LastPage. The item reports that it is changeable
 * but not selectable, not movable and never chosen. It reads input only while m_Selected is set,
 * and it rebuilds its canvas whenever the page changes.
 */
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace DALRIREN.Extras.MenuSystem
{
    class CMenuItemHowToPlay : CMenuItem
    {
        /// <summary>
        /// Inclusive range of language string IDs, so there are six pages.
        /// </summary>
        const int FirstPage = 111;
        const int LastPage = 116;

        int m_Page;
        CRepeatInput m_RepeatInput;
        float m_Fade;
        Color m_BackgroundColour;

        public CMenuItemHowToPlay() : base( 0, "" )
        {
            m_Page = FirstPage;
            m_RepeatInput = new CRepeatInput( 0.35f, 0.1f );
            m_Fade = 0.0f;
            m_BackgroundColour = Color.Black;
            m_BackgroundColour.A = 0;
        }
            
        public override void RefreshText( )
        {
            // The canvas is 800 by 480, which matches YSize and the half-width offset of 400 used
            // in Draw.
            m_Canvas = new Core.CCanvas( 800, 480, Core.CLanguage.Instance.GetString( m_Page ), m_System.Font );
        }

        internal override bool Chosen( )
        {
            return false;
        }

        public override void Update( float elapsedTime, bool selected )
        {
            base.Update( elapsedTime, selected );

            // The backdrop fades in at 0.8 per second up to 0.6, which takes 0.75 seconds and ends
            // at an alpha of 153.
            if( m_Fade < 0.6f )
            {
                m_Fade += elapsedTime * 0.8f;
                if( m_Fade > 0.6f )
                {
                    m_Fade = 0.6f;
                }
                m_BackgroundColour.A = (byte)( m_Fade * 255.0f );
            }

            if( m_Selected )
            {
                CRepeatInput.ERepeatState repeatState = m_RepeatInput.Update( elapsedTime, Core.CInput.Instance.PlayerState.left.down, Core.CInput.Instance.PlayerState.right.down );
                bool change = false;
                bool close = false;

                // Any left or right step sets close, even at the first or last page, where the
                // page stays the same and no beep is played.
                if( repeatState == CRepeatInput.ERepeatState.Decrease )
                {
                    close = true;
                    if( m_Page > FirstPage )
                    {
                        m_Page--;
                        change = true;
                    }
                }
                else if( repeatState == CRepeatInput.ERepeatState.Increase )
                {
                    close = true;
                    if( m_Page < LastPage )
                    {
                        m_Page++;
                        change = true;
                    }
                }

                if( change )
                {
                    Audio.CAudio.Instance.PlaySound( m_System.Beep1Sound );
                    RefreshText( );
                }

                if( close )
                {
                    // Restarts the vertical offset at 0 with a velocity of -360 on each step.
                    m_YOffset = 0.0f;
                    m_YOffsetV = -360.0f;
                }
            }
        }

        /// <summary>
        /// Draws nothing while the hidden timer is positive or while the exit timer is exactly 0.
        /// The backdrop covers 1920x1080, and the canvas is centred on x.
        /// </summary>
        public override void Draw( float x, float y )
        {
            if( m_HiddenTimer > 0.0f )
                return;

            if( m_ExitTimer == 0.0f )
                return;

            Core.C2DRenderer.DrawRect( 0.0f, 0.0f, 1920.0f, 1080.0f, m_BackgroundColour );

            m_Canvas.Draw( (int)( x - 400 ), (int)( y + m_YOffset ) + 3, 1.0f );
        }

        internal override bool IsSelectable( )
        {
            return false;
        }

        internal override bool IsChangeable( )
        {
            return true;
        }

        internal override bool IsMovable( )
        {
            return false;
        }

        public override int YSize( )
        {
            return 480;
        }
    }
}
