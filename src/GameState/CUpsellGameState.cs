using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DALRIREN.Core;

namespace DALRIREN.GameState
{
    /// <summary>
    /// Shows the message for when buying is not possible; a jump press returns to the title.
    /// Nothing switches to this state.
    /// </summary>
    class CUpsellGameState : CGameState
    {
        private CCanvas m_Canvas;

        protected override void Load()
        {
            m_Canvas = new CCanvas(1000, 600, CLanguage.Instance.GetString(63), new CFont("Content/Language/Font.xml", contentManager));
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

            // The canvas is centred on the 1280x720 screen.
            m_Canvas.Draw(140, 60, 1.0f);

            spriteBatch.End();
        }

        public override CJPSCGame.EState Update(float elapsedTime)
        {
            if (CInput.Instance.PlayerState.jump.hit)
            {
                return CJPSCGame.EState.title;
            }
            return CJPSCGame.EState.none;
        }
    }
}
