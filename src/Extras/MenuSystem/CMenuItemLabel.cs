/*
 * A menu row that cannot be selected and shows two strings side by side at half font scale. It has
 * no backing panel, never reports being chosen, ignores text refreshes, and uses the same height
 * of 70 and spacing of 8 as level rows. Drawing is skipped while the hidden timer runs or once the
 * exit timer reaches zero.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using DALRIREN.Core;

namespace DALRIREN.Extras.MenuSystem
{
    class CMenuItemLabel : CMenuItem
    {
        protected string m_Text1;
        protected string m_Text2;

        public CMenuItemLabel(string text1, string text2)
            : base(0, "")
        {
            m_Text1 = text1;
            m_Text2 = text2;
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

            // These offsets match the two text columns of CMenuItemLevel, so labels line up over
            // level rows.
            m_System.Font.Draw(m_Text1, (int)x - 256 + 192, (int)y + 40 + (int)m_YOffset, 0.5f, 0.5f);
            m_System.Font.Draw(m_Text2, (int)x - 256 + 392 + 192, (int)y + 40 + (int)m_YOffset, 0.5f, 0.5f);
        }

        internal override bool Chosen()
        {
            return false;
        }

        public override int YSize()
        {
            return 70;
        }

        public override int YSpacing()
        {
            return 8;
        }

        internal override bool IsSelectable()
        {
            return false;
        }
    }
}
