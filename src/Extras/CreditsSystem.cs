/*
 * Produces scrolling credits. CCreditsSystem stacks text items downward from 750, leaves an extra
 * 200 before each title, and moves a camera down at 100 units per second. Each CCreditItem wraps
 * its text in a 600-wide canvas and draws it relative to the camera. Update returns true once the
 * camera passes the end of the last item.
 */
using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using DALRIREN.Core;

namespace DALRIREN.Extras
{
    class CCreditItem
    {
        const int CanvasHalfWidth = 300;

        CCanvas m_Canvas;
        CCreditsSystem m_System;
        int m_TextID;
        int m_Y;

        public CCreditItem(CCreditsSystem system, int textID, int y)
        {
            m_System = system;
            m_TextID = textID;
            m_Y = y;

            // With a height of 0 the canvas centres its lines on m_Y, so a multi-line item reaches
            // above and below that point.
            m_Canvas = new CCanvas(600, 0, CLanguage.Instance.GetString(textID), m_System.Font);
        }

        public void Draw(int cameraX, int cameraY, bool finalItem)
        {
            int y = m_Y - cameraY;
            // The last item stops at y 360 and stays on screen while the others scroll away.
            if (finalItem && y < 360) y = 360;
            // Left edge at -300 minus cameraX; with the -640 passed by the system that is x 340,
            // so the 600-wide box is centred on 640.
            m_Canvas.Draw(-CanvasHalfWidth - cameraX, y, 1);
        }

        internal int Height()
        {
            return m_Canvas.TextHeight();
        }
    }
    class CCreditsSystem
    {
        CFont m_Font;
        List<CCreditItem> m_Items;

        float m_CameraY;
        int m_NextItemY;

        public CFont Font { get { return m_Font; } }

        public CCreditsSystem(ContentManager contentManager)
        {
            m_Font = new CFont(@"Content/Language/Font.xml", contentManager);
            m_Items = new List<CCreditItem>();

            m_NextItemY = 750;
        }

        internal void AddTitle(int textID)
        {
            m_NextItemY += 200;
            m_Items.Add(new CCreditItem(this, textID, m_NextItemY));
            // Moves the layout position on by the item's unscaled text height.
            m_NextItemY += m_Items[m_Items.Count - 1].Height();
        }

        internal void AddName(int textID)
        {
            m_Items.Add(new CCreditItem(this, textID, m_NextItemY));
            m_NextItemY += m_Items[m_Items.Count - 1].Height();
        }

        internal void Draw()
        {
            for (int i = 0; i < m_Items.Count; i++)
            {
                m_Items[i].Draw(-640, (int)m_CameraY, i == m_Items.Count - 1);
            }
        }

        internal bool Update(float elapsedTime)
        {
            m_CameraY += elapsedTime * 2 * 50;

            if (m_CameraY > m_NextItemY)
                return true;

            return false;
        }

        internal bool Finished()
        {
            return false;
        }
    }
}
