using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DALRIREN.Core;

namespace DALRIREN.GameState
{
    /// <summary>
    /// Lists the lifetime statistics in two columns of fifteen, fading in, then fading out after a
    /// jump press and returning to the title.
    /// </summary>
    class CStatsGameState : CGameState
    {
        private CFont m_Font;
        private float m_Fade;
        private bool m_Fading;

        /// <summary>
        /// One value per label, in the order of the language strings 117..146.
        /// </summary>
        private int[] m_Values;

        protected override void Load()
        {
            m_Font = new CFont("Content/Language/Font.xml", contentManager);
            m_Fade = 1.0f;
            m_Fading = false;

            CStats stats = CRuntimeState.Data.Stats;
            int levelsCompleted = 0;
            foreach (bool completed in stats.LevelCompleted)
            {
                if (completed)
                {
                    levelsCompleted++;
                }
            }

            m_Values = new int[] {
                stats.Jumps, stats.SingleJumps, stats.DoubleJumps, stats.RollJumps, stats.WallJumps,
                stats.Rolls, stats.LeftRolls, stats.RightRolls, stats.NormalRolls, stats.RobotRolls, stats.WallRolls,
                stats.Robots, stats.RedRobots, stats.BlueRobots, stats.GreenRobots, stats.GoldRobots, stats.NoirRobots,
                stats.Coffees,
                stats.GameOvers, stats.Lives, stats.LivesBurnt, stats.LivesBlownUp, stats.LivesDrowned, stats.LivesShot, stats.LivesRobot, stats.LivesSpikes,
                stats.Bombs, stats.Crackers, stats.Puddings,
                levelsCompleted };
        }

        public override void Unload()
        {
            contentManager.Unload();
        }

        public override void Draw()
        {
            C2DRenderer.SetSpriteBatch(spriteBatch);
            graphics.GraphicsDevice.Clear(ClearOptions.Target, Color.Black, 1.0f, 0);
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None, mainGame.Get2DTransform(1280, 720));

            m_Font.Draw(CLanguage.Instance.GetString(147), 640, 48, 0.5f, 0.5f);

            // Rows are 40 apart from y = 120, so the fifteenth sits at 680. Each column is 520
            // wide, the label at its left edge and the number right aligned at its right edge.
            for (int i = 0; i < m_Values.Length; i++)
            {
                int x = 80 + (i / 15) * 640;
                int y = 120 + (i % 15) * 40;
                string value = m_Values[i].ToString();
                m_Font.Draw(CLanguage.Instance.GetString(117 + i), x, y, 0.0f, 0.5f);
                m_Font.Draw(value, x + 520 - m_Font.Width(value), y, 0.0f, 0.5f);
            }

            // m_Fade runs to 1.2 before the state changes, so it is clamped to keep the alpha
            // within a byte.
            float fade = m_Fade;
            if (fade > 1.0f)
            {
                fade = 1.0f;
            }
            Color col = Color.Black;
            col.A = (byte)(fade * 255.0f);
            C2DRenderer.DrawRect(0, 0, 1280, 720, col);

            spriteBatch.End();
        }

        public override CJPSCGame.EState Update(float elapsedTime)
        {
            if (CInput.Instance.PlayerState.jump.hit)
            {
                m_Fading = true;
            }

            if (m_Fading)
            {
                // The 0.2 past full black holds the screen dark before the title, which fades
                // back into the main menu.
                m_Fade += elapsedTime;
                if (m_Fade > 1.2f)
                {
                    return CJPSCGame.EState.title;
                }
            }
            else
            {
                m_Fade -= elapsedTime;
                if (m_Fade < 0.0f)
                {
                    m_Fade = 0.0f;
                }
            }

            return CJPSCGame.EState.none;
        }
    }
}
