/*
 * A menu row for one level. It draws a tinted backing panel with the level label, an optional
 * second panel with recorded lives and coffees or a time, and an R marker when a replay exists.
 * Colour cycles every five levels through red, blue and green; it is lighter when the row is
 * selected and white once it is chosen. Drawing is skipped while the hidden timer runs or after
 * the exit timer reaches zero, and height and spacing are fixed at 70 and 8.
 */
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using DALRIREN.Core;

namespace DALRIREN.Extras.MenuSystem
{
    class CMenuItemLevel : CMenuItem
    {
        protected int m_Level;
        public int Level
        {
            get
            {
                return m_Level;
            }
        }

        protected int m_Lives;
        protected int m_Coffees;
        protected int m_Time;
        protected bool m_HasReplay;

        public CMenuItemLevel(int level, int lives, int coffees, int time, string ID, bool hasReplay)
            : base(0, ID)
        {
            m_Level = level;
            m_Lives = lives;
            m_Coffees = coffees;
            m_Time = time;
            m_HasReplay = hasReplay;
        }

        public override void RefreshText()
        {
        }

        public override void Draw(float x, float y)
        {
            if (m_HiddenTimer > 0)
            {
                return;
            }

            if (m_ExitTimer == 0)
            {
                return;
            }

            Color col;

            // Levels 1 to 5 give 0 (red), 6 to 10 give 1 (blue) and 11 to 15 give 2 (green); level
            // 16 starts red again.
            switch (((m_Level - 1) / 5) % 3)
            {
                case 0:
                    {
                        if (m_Selected)
                        {
                            col = Color.LightPink;
                        }
                        else
                        {
                            col = Color.Red;
                        }
                    }
                    break;
                case 1:
                    {
                        if (m_Selected)
                        {
                            col = Color.LightBlue;
                        }
                        else
                        {
                            col = Color.Blue;
                        }
                    }
                    break;
                default:
                    {
                        if (m_Selected)
                        {
                            col = Color.LightGreen;
                        }
                        else
                        {
                            col = Color.Green;
                        }
                    }
                    break;
            }

            if (m_Chosen)
            {
                col = Color.White;
            }

            // Draws frame 1 of a backing sheet cut into 512 x 128 frames, starting 256 left of x
            // so the panel is centred on x. The label text sits 192 into the panel.
            C2DRenderer.DrawSprite(m_System.BackingTexture, x - 256, y + m_YOffset, 1, 512, 128, col);

            m_System.Font.Draw(CLanguage.Instance.GetString(15) + " " + m_Level.ToString(), (int)x - 256 + 192, (int)y + 40 + (int)m_YOffset, 0.5f, 0.5f);

            // The second panel appears when lives are recorded or a time other than the NotSet
            // marker exists; lives take priority over time.
            if (m_Lives >= 0 || m_Time != DALRIREN.GameState.CRuntimeState.NotSet)
            {
                C2DRenderer.DrawSprite(m_System.BackingTexture, x - 256 + 392, y + m_YOffset, 1, 512, 128, col);

                // Lives and coffees are drawn 80 units to either side of the second panel's text
                // centre.
                if (m_Lives >= 0)
                {
                    m_System.Font.Draw("®" + m_Lives.ToString(), (int)x - 256 + 392 + 192 - 80, (int)y + 40 + (int)m_YOffset, 0.5f, 0.5f);
                    m_System.Font.Draw("©" + m_Coffees.ToString(), (int)x - 256 + 392 + 192 + 80, (int)y + 40 + (int)m_YOffset, 0.5f, 0.5f);
                }
                else
                {
                    m_System.Font.Draw(DALRIREN.GameState.Game.CHUD.TimeFormat(m_Time), (int)x - 256 + 392 + 192, (int)y + 40 + (int)m_YOffset, 0.5f, 0.5f);
                }
            }

            if (m_HasReplay)
            {
                // The replay marker sits just left of the first panel's edge.
                m_System.Font.Draw("R", (int)x - 280, (int)y + 40 + (int)m_YOffset, 0.5f, 0.5f);
            }
        }

        public override int YSize()
        {
            return 70;
        }

        public override int YSpacing()
        {
            return 8;
        }
    }
}
