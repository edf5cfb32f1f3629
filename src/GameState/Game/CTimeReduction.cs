/*
 * A floating text for a subtracted time amount that rises, slows, and blinks for 30 Update calls.
 * CHUD keeps a pool of these and reuses an instance once Finished reports that its life is spent.
 */
using System;
using Microsoft.Xna.Framework;
using DALRIREN.Core;

namespace DALRIREN.GameState.Game
{
    class CTimeReduction
    {
        private Vector2 m_Position;
        private String m_Text;
        private int m_Life;
        private float m_YVelocity;
        private CFont m_Font;

        public CTimeReduction( CFont font )
        {
            m_Position = Vector2.Zero;
            m_Life = 0;
            m_Font = font;
        }
        
        public void Init( float x, float y, int time )
        {
            m_Position.X = x;
            m_Position.Y = y;

            // A time of exactly 100 shows the fixed text "-a"; any other value gives text such as
            // "-5s".
            if( time == 100 )
                m_Text = "-a";
            else
                m_Text = "-" + time.ToString( ) + "s";

            m_Life = 30;
            m_YVelocity = -3.0f;
        }

        public void Update( )
        {
            if( m_Life > 0 )
            {
                m_Life--;
                // The text rises by 3 and slows by 0.3 each frame, so it stops after 10 frames,
                // about 16.5 units higher.
                m_Position.Y += m_YVelocity;
                m_YVelocity += 0.3f;
                if( m_YVelocity > 0.0f )
                {
                    m_YVelocity = 0.0f;
                }
            }
        }

        public void Draw( )
        {
            // Drawn only when the life value is odd, so the text blinks every other frame.
            if( m_Life > 0 && ( m_Life % 2 ) > 0 )
            {
                m_Font.Draw( m_Text, (int)m_Position.X, (int)m_Position.Y, 0.5f, 0.5f );
            }
        }

        public bool Finished( )
        {
            return ( m_Life == 0 );
        }
    }
}
