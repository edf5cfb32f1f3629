/*
 * Runs a message panel that hops into view, waits for jump and hops out again. Init fetches the
 * text by ID into an 800-by-345 canvas and enters Opening. Update runs every frame and moves the
 * panel with a constant-acceleration offset, changing state from Opening to Display to Closing and
 * back to Inactive. Draw shows the panel, the text being revealed and string 78. Callers poll
 * Finished after Init to learn when the panel has closed.
 */
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using DALRIREN.Core;

namespace DALRIREN.Extras
{
    class CDialogBox
    {
        enum EState
        {
            Inactive,
            Opening,
            Display,
            Closing
        }

        CFont m_Font;
        Texture2D m_Texture;
        Vector2 m_CentrePosition;

        EState m_State;
        int m_TextID;
        float m_TextTimer;
        CCanvas m_Canvas;
        float m_YOffset;
        float m_YOffsetV;
        int m_Frame;
        Color m_Colour;

        public CDialogBox(ContentManager content, CFont font, Vector2 centrePosition)
        {
            m_Texture = content.Load<Texture2D>(@"Textures\Title\Dialog");
            m_Font = font;
            m_CentrePosition = centrePosition;

            m_State = EState.Inactive;
        }

        //**
        // Start of dialog box in
        //**
        internal void Init(int textID, int frame, Color colour)
        {
            m_State = EState.Opening;
            m_TextID = textID;
            m_TextTimer = 0;
            m_Canvas = new CCanvas(800, 345, CLanguage.Instance.GetString(m_TextID), m_Font);
            m_YOffset = 0;
            // Starts moving up at 360 per second while Update adds 3600 per second squared
            // downward, so the offset reaches about -18 after 0.1 s and returns to 0 after 0.2 s.
            m_YOffsetV = -360;
            m_Frame = frame;
            m_Colour = colour;
        }
        
        internal void Update(float elapsedTime)
        {
            //**
            // Update the yoffset
            //**
            m_YOffset += m_YOffsetV * elapsedTime;
            m_YOffsetV += 3600 * elapsedTime;
            // On passing zero the offset is clamped and the velocity set to exactly 0, which is
            // what the Opening and Closing states wait for.
            if (m_YOffset > 0)
            {
                m_YOffset = 0;
                m_YOffsetV = 0;
            }

            // The text timer runs at twice real time; with the font's 0.1 step per letter, about
            // 20 letters appear per second.
            m_TextTimer += elapsedTime * 2;

            switch (m_State)
            {
                //**
                // Check if dialog box is open, then go to active state
                //**
                case EState.Opening:
                    if (m_YOffsetV == 0) m_State = EState.Display;
                    break;

                //**
                // Process user input
                //**
                case EState.Display:
                    // Jump replays the same hop to close the panel, which is still drawn until the
                    // hop ends.
                    if (CInput.Instance.PlayerState.jump.hit)
                    {
                        m_State = EState.Closing;
                        m_YOffset = 0;
                        m_YOffsetV = -360;
                    }
                    break;

                //**
                // Close dialog down
                //**
                case EState.Closing:
                    if (m_YOffsetV == 0) m_State = EState.Inactive;
                    break;
            }
        }

        internal void Draw()
        {
            // Returning while Inactive also keeps m_Canvas out of use, since it is null until
            // Init.
            if (m_State == EState.Inactive) return;

            // Draws a 1024x384 cell centred on m_CentrePosition and shifted by the hop offset;
            // m_Frame picks the cell and m_Colour tints it.
            C2DRenderer.DrawSprite(m_Texture, m_CentrePosition.X - 512, m_CentrePosition.Y - 192 + m_YOffset, m_Frame, 1024, 384, m_Colour);

            // The text box starts 400 left of centre and is 800 wide; string 78 is drawn near the
            // lower right and moves with the panel.
            m_Canvas.Draw((int)m_CentrePosition.X - 400, (int)(m_CentrePosition.Y + m_YOffset) - 180 + 8, 1, m_TextTimer);
            m_Font.Draw(CLanguage.Instance.GetString(78), (int)m_CentrePosition.X + 410,(int)m_CentrePosition.Y + 130 + (int)m_YOffset, 0.5F, 0.5F);
        }

        internal bool Finished()
        {
            return (m_State == EState.Inactive);
        }
        internal void SetCentrePosition(Vector2 position)
        {
            m_CentrePosition = position;
        }
    }
}
