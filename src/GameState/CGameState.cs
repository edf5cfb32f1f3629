/*
 * Base for each screen the game switches between. The game calls setMainGame and then the public
 * Load, which stores the graphics manager and the per-state content manager and creates a sprite
 * batch before running the subclass's own Load, so subclass loading can use all three. Update
 * returns the next state, or none to stay.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace DALRIREN.GameState
{
	internal abstract class CGameState
	{
		public void setMainGame(CJPSCGame _mainGame)
		{
			this.mainGame = _mainGame;
		}

		public void Load(GraphicsDeviceManager _graphics, ContentManager _contentManager)
		{
			this.graphics = _graphics;
			this.contentManager = _contentManager;
			this.spriteBatch = new SpriteBatch(this.graphics.GraphicsDevice);
			this.Load();
		}

		protected abstract void Load();

		public abstract void Unload();

		public abstract void Draw();

		public abstract CJPSCGame.EState Update(float elapsedTime);

		public CJPSCGame mainGame;

		public GraphicsDeviceManager graphics;

		public ContentManager contentManager;

		public SpriteBatch spriteBatch;
	}
}
