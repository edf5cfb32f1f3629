/*
 * Hosts the XNA game loop and runs one screen-level state object at a time. The constructor sets
 * the back buffer and publishes its size to C2DRenderer; Initialize creates the renderer, audio,
 * language and save singletons, and LoadContent creates the shared sprite batch and pixel texture.
 * Each Update advances input, saving and audio, then UpdateGameState swaps the active CGameState
 * whenever that state's Update returns something other than none. Draw renders the active state
 * and then the save system's overlay. The two transform helpers fit a fixed virtual canvas onto
 * the real screen, for states to pass to SpriteBatch.Begin.
 */
using System;
using System.IO;
using DALRIREN.Audio;
using DALRIREN.Core;
using DALRIREN.GameState;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace DALRIREN
{
	public class CJPSCGame : Game
	{
		public CJPSCGame(int width, int height, bool fullscreen)
		{
			// The static Instance is set before anything else, so code reached during construction
			// and in later frames can find the game.
			CJPSCGame.Instance = this;
			this.graphics = new GraphicsDeviceManager(this);
			// Either dimension given as -1 falls back to 1280x720, and the renderer's static size
			// is copied from the final values.
			if (width == -1 || height == -1)
			{
				width = 1280;
				height = 720;
			}
			this.graphics.PreferredBackBufferWidth = width;
			this.graphics.PreferredBackBufferHeight = height;
			this.graphics.IsFullScreen = fullscreen;
			C2DRenderer.ScreenWidth = width;
			C2DRenderer.ScreenHeight = height;
			base.Content.RootDirectory = "Content";
			base.IsFixedTimeStep = true;
		}

		protected override void Initialize()
		{
			this.renderer = new C2DRenderer();
			this.audioSystem = new CAudio();
			this.language = new CLanguage(CLanguage.Language.English);
			this.saveSystem = new CSaveSystem();
			base.Initialize();
		}

		protected override void LoadContent()
		{
			this.spriteBatch = new SpriteBatch(base.GraphicsDevice);
			C2DRenderer.SetPixelTexture(base.Content.Load<Texture2D>("Textures\\Pixel"));
		}

		protected override void UnloadContent()
		{
		}

		protected override void Update(GameTime gameTime)
		{
			try
			{
				// Milliseconds become seconds (16 ms gives 0.016) and are capped at 0.05, so a
				// stall never moves the game more than 50 ms in one step.
				this.elapsedTime = 0.001f * gameTime.ElapsedGameTime.Milliseconds;
				if (this.elapsedTime > 0.05f)
				{
					this.elapsedTime = 0.05f;
				}
				// Input is read before the state update so the state sees this frame's presses.
				this.input.Update(this.elapsedTime);
				this.saveSystem.Update();
				this.audioSystem.Update();
				this.UpdateGameState();
			}
			catch
			{
			}
			base.Update(gameTime);
		}

		private void UpdateGameState()
		{
			try
			{
				if (this.gameState != null)
				{
					// A state asks for a switch by returning anything other than none; it is
					// unloaded at once and its replacement is built in this same call.
					this.nextState = this.gameState.Update(this.elapsedTime);
					if (this.nextState != CJPSCGame.EState.none)
					{
						this.gameState.Unload();
						this.gameState = null;
					}
				}
				// Reached with gameState null after a switch, on the first frame (nextState starts
				// as ralratra), or after a load failure queued the failed state again.
				if (this.gameState == null && this.nextState != CJPSCGame.EState.none)
				{
					CRuntimeState.ClearTempBestLivesAndCoffees();
					// While unlock messages are waiting, a request for the title screen is sent to
					// the unlock screen instead, unless ShowFullTitle is set.
					if (CRuntimeState.AreUnlockMessagesPending() && this.nextState == CJPSCGame.EState.title && !CRuntimeState.ShowFullTitle)
					{
						this.nextState = CJPSCGame.EState.unlock;
					}
					switch (this.nextState)
					{
					case CJPSCGame.EState.ralratra:
						this.gameState = new CRalratraGameState();
						break;
					case CJPSCGame.EState.title:
						this.gameState = new CTitleGameState();
						break;
					case CJPSCGame.EState.game:
						this.gameState = new DALRIREN.GameState.Game.CGameGameState();
						break;
					case CJPSCGame.EState.gameOver:
						this.gameState = new CGameOverGameState();
						break;
					case CJPSCGame.EState.credits:
						this.gameState = new CCreditsGameState();
						break;
					case CJPSCGame.EState.thanks:
						this.gameState = new CThanksGameState();
						break;
					case CJPSCGame.EState.stats:
						this.gameState = new CStatsGameState();
						break;
					case CJPSCGame.EState.upsell:
						this.gameState = new CUpsellGameState();
						break;
					case CJPSCGame.EState.unlock:
						this.gameState = new CUnlockGameState();
						break;
					case CJPSCGame.EState.screensize:
						this.gameState = new CScreenSizeGameState();
						break;
					case CJPSCGame.EState.quit:
						// If the save system is busy, nothing is created and nextState stays quit,
						// so every later frame retries the exit until saving finishes.
						if (!CSaveSystem.Instance.IsBusy())
						{
							base.Exit();
						}
						break;
					}
					if (this.gameState != null)
					{
						this.gameState.setMainGame(this);
						// Each state gets its own ContentManager, so a state's Unload can release
						// all of its content without touching what the game or the next state
						// loaded.
						this.gameState.Load(this.graphics, new ContentManager(base.Services, "Content"));
						this.currentState = this.nextState;
						this.nextState = CJPSCGame.EState.none;
					}
				}
			}
			catch (Exception ex)
			{
				// The log file is rewritten on each failure and keeps only the latest exception.
				StreamWriter streamWriter = new StreamWriter("ErrorLog.txt");
				streamWriter.WriteLine(ex.Message);
				streamWriter.WriteLine(ex.Source);
				streamWriter.WriteLine(ex.StackTrace);
				streamWriter.WriteLine(ex.TargetSite.Name);
				streamWriter.Close();
				// The failed state is queued to be built again on the next frame, and currentState
				// stays none until that load succeeds.
				this.nextState = this.currentState;
				this.currentState = CJPSCGame.EState.none;
				CGameState failedState = this.gameState;
				this.gameState = null;
				// The failed state's own content is released before it is loaded again.
				if (failedState != null)
				{
					failedState.Unload();
				}
			}
		}

		protected override void Draw(GameTime gameTime)
		{
			try
			{
				if (this.gameState != null)
				{
					this.gameState.Draw();
				}
				// The save overlay is drawn after the state so it sits on top.
				this.saveSystem.Draw(this.spriteBatch);
			}
			catch
			{
			}
			base.Draw(gameTime);
		}

		public Matrix Get2DTransform(float desiredWidth, float desiredHeight)
		{
			float screenWidth = C2DRenderer.ScreenWidth;
			float screenHeight = C2DRenderer.ScreenHeight;
			Matrix transform = Matrix.Identity;
			float screenAspect = screenWidth / screenHeight;
			float desiredAspect = desiredWidth / desiredHeight;
			// A screen wider than the canvas fits by height and centres horizontally: a 1920x1080
			// screen with a 1280x960 canvas gives scale 1.125 and offset (1920-1440)/2 = 240.
			// Otherwise the canvas fits by width and centres vertically.
			if (desiredAspect < screenAspect)
			{
				float scale = screenHeight / desiredHeight;
				float offset = (screenWidth - desiredWidth * scale) * 0.5f;
				transform = Matrix.CreateScale(scale, scale, 1f) * Matrix.CreateTranslation(offset, 0f, 0f);
			}
			else
			{
				float scale = screenWidth / desiredWidth;
				float offset = (screenHeight - desiredHeight * scale) * 0.5f;
				transform = Matrix.CreateScale(scale, scale, 1f) * Matrix.CreateTranslation(0f, offset, 0f);
			}
			// AspectSquash is applied last and scales the already placed result along x only.
			return transform * Matrix.CreateScale(C2DRenderer.AspectSquash, 1f, 1f);
		}

		internal Matrix Get2DTransformVerticalMax(float desiredWidth, float desiredHeight)
		{
			float screenWidth = C2DRenderer.ScreenWidth;
			float screenHeight = C2DRenderer.ScreenHeight;
			Matrix transform = Matrix.Identity;
			// Height always fills the screen; a canvas wider than the screen's aspect gets a
			// negative offset and its sides fall off screen.
			float scale = screenHeight / desiredHeight;
			float offset = (screenWidth - desiredWidth * scale) * 0.5f;
			transform = Matrix.CreateScale(scale) * Matrix.CreateTranslation(offset, 0f, 0f);
			return transform * Matrix.CreateScale(C2DRenderer.AspectSquash, 1f, 1f);
		}

		public PlayerIndex GetCurrentPlayerIndex()
		{
			PlayerIndex result = PlayerIndex.One;
			// Controller numbers 0 to 3 map to the four players; any other value keeps the default
			// of player one.
			switch (CInput.Instance.ActiveController)
			{
			case 0:
				result = PlayerIndex.One;
				break;
			case 1:
				result = PlayerIndex.Two;
				break;
			case 2:
				result = PlayerIndex.Three;
				break;
			case 3:
				result = PlayerIndex.Four;
				break;
			}
			return result;
		}

		public bool CanPlayerBuyGame()
		{
			return false;
		}

		public static CJPSCGame Instance;

		private GraphicsDeviceManager graphics;

		private SpriteBatch spriteBatch;

		private C2DRenderer renderer;

		private CLanguage language;

		private CSaveSystem saveSystem;

		private CAudio audioSystem;

		private CGameState gameState;

		/// <summary>
		/// Starts at ralratra so the first Update builds that state.
		/// </summary>
		private CJPSCGame.EState nextState = CJPSCGame.EState.ralratra;

		private CJPSCGame.EState currentState = CJPSCGame.EState.none;

		public CInput input = new CInput();

		public float elapsedTime;

		public enum EState
		{
			none,
			ralratra,
			title,
			game,
			gameOver,
			credits,
			thanks,
			stats,
			upsell,
			unlock,
			screensize,
			quit
		}
	}
}
