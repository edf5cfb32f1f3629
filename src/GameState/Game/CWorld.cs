/*
 * Runs one level of a tile-based platformer. It loads a map, creates entities from the map's id
 * table, steps and draws them each frame, and answers collision queries from entities against the
 * tiles and each other. World positions are integers in hundredths of a pixel, so dividing by 100
 * gives pixels for drawing, the HUD and particles. A fade state machine in Update decides when to
 * reload the map, move to another level or return a result to the caller. checkWidthCollision and
 * checkHeightCollision reset the shared collisionMaterial, and checkCollision lowers it, so
 * GetCollisionMaterial reports on the most recent width or height query.
 */
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using DALRIREN.Core;
using DALRIREN.Audio;
using DALRIRENRebirth.Extras;

using DALRIREN.GameState.Game.Entities;
using DALRIREN.Extras;
using DALRIREN.Extras.MenuSystem;
using Microsoft.Xna.Framework.Content;

namespace DALRIREN.GameState.Game
{
	/// <summary>
	/// Holds one level at a time; StartMap reloads the next or the same map into the existing
	/// instance instead of building a new world.
	/// </summary>
	class CWorld
	{
		/// <summary>
		/// Update returns None while the level continues. The other values appear only once a
		/// fade-out has reached full cover and no save is running.
		/// </summary>
		public enum EResult
		{
			None,
			Quit,
			GameOver,
			Complete
		};

		/// <summary>
		/// Each FadeOut state raises fade towards full cover and each FadeIn state lowers it back
		/// to 0, then returns to Playing. The initial LevelFadeIn with fade at 1 makes the first
		/// map fade in from black.
		/// </summary>
		enum EState
		{
			Playing,
			RestartFadeOut,
			RestartFadeIn,
			DeadFadeOut,
			DeadFadeIn,
			GameOverFadeOut,
			GameCompleteFadeOut,
			LevelFadeOut,
			LevelFadeIn,
			ExitFadeOut
		};

		/// <summary>
		/// Map size in pixels, set by StartMap and used for every full-map rectangle in Draw and
		/// DrawTransition.
		/// </summary>
		Vector2 backgroundRectSize;
		Vector2 tilesize;
		Vector2 drawVector;

		Color backgroundColour1;
		Color backgroundColour2;
		
		CMapLoad mapData = new CMapLoad();

		/// <summary>
		/// Fixed pool of slots, of which the first entityCount are live; it includes the player and
		/// exit. StartMap walks NUM_ENTITIES map slots after ClearMap has zeroed the count, and
		/// each slot adds at most one entity, so the count cannot pass the array length.
		/// </summary>
		CEntity[] entities = new CEntity[NUM_ENTITIES];
		CEntityExit exit;
		CEntityPlayer player;
		int entityCount;
		/// <summary>
		/// Stored and returned through setCollisionResponse and getCollisionResponse; nothing else
		/// in this class reads it.
		/// </summary>
		protected CEntity.ECollisionResponse collisionResponse;
		/// <summary>
		/// Smallest positive material hit since the last reset, where 0 means none. Only the width
		/// and height checks reset it, so a direct checkCollision call keeps lowering the value
		/// left by earlier calls.
		/// </summary>
		int collisionMaterial;

		const int NUM_ENTITIES = 256;

		/// <summary>
		/// Number of Roboto entities still alive. It is counted up in StartMap and down in
		/// DecreaseEnemies, and the exit opens when it reaches 0.
		/// </summary>
		int enemies;
		/// <summary>
		/// Consecutive kill count, capped at 5, that scales the time bonus in DecreaseEnemies;
		/// StartMap and CancelEnemyChain set it back to 0.
		/// </summary>
		int enemyChain;
		bool checkingWater;
		int playerType;
		/// <summary>
		/// Frames spent in a death, game-over, completion or level fade before fade starts rising;
		/// Playing holds it at 0 so each wait starts fresh.
		/// </summary>
		int fadeDelay;

		public CShake screenShake = new CShake();
		CSilhouette silhouette;

		/// <summary>
		/// Value of -1, 0 or +1 added to CRuntimeState.Level when a RestartFadeOut completes. 0
		/// reloads the same level and also makes that fade white instead of black.
		/// </summary>
		int levelSkipDirection;

		/// <summary>
		/// The int fields below hold particle style indices looked up once in InitialiseParticles
		/// and passed to AddParticle by this class and by entities.
		/// </summary>
		public CParticleSystem particleSystem;
		public int particleSmoke;
		public int particleBigSmoke;
		public int particleExplosion;
		public int particleFire;
		public int particleDoubleJump;
		public int particleCoffee;
		public int particleLightBomb;
		public int particleAsh;
		public int particleBulletDeath;
		public int particleWallJump;
		public int particleStarBits;
		public int particleGlitter;
		public int particleCrackerSnap;
		public int particleHotBits;
		public int particleSparkle;
		public int particleJumpSparks;

		CSnow snow;

		int m_PopSound;
		int m_ExplosionSound;
		int m_Beep3Sound;
		int m_SlurpSound;
		int m_SingeSound;

		int m_Game1Music;
		int m_Game2Music;
		int m_Game3Music;
		int m_SpaceMusic;

		public ContentManager contentManager;
		CHUD hud;
		CFont font;
		/// <summary>
		/// Grows by 0.04 per playing frame while showCheckpoint is set and is passed to font.Draw
		/// for the checkpoint text.
		/// </summary>
		float checkpointTextTimer;
		bool showCheckpoint;

		CMenuSystem pauseMenu;
		bool paused;
		bool useTimer;

		CDialogBox dialogBox;

		/// <summary>
		/// Current transition state; Update advances it and DrawTransition and
		/// BackgroundClearColour read it.
		/// </summary>
		EState state = EState.LevelFadeIn;

		/// <summary>
		/// Static, so every entity sees the same value; StartMap sets it to 25 or 50 for each map.
		/// </summary>
		public static int GRAVITY = 50;
		bool useLives = true;

		/// <summary>
		/// Cover amount, where 0 shows the level and 1 fully covers it. Most states clamp it to
		/// 0..1, and only ExitFadeOut lets it reach 1.1.
		/// </summary>
		float fade = 1.0f;
		Color transitionColour = new Color();

		Color pauseColour = new Color(0, 0, 0, 128);
		/// <summary>
		/// Update ignores the first 30 frames and returns None for each of them.
		/// </summary>
		int gameStartDelay = 30;

		public CReplay replay = new CReplay();
		public CEntityPlayer Player
		{
			get { return player; }
		}
		/// <summary>
		/// Set by StartMap from the map data together with CEntity.COLLISION_STEP.
		/// </summary>
		public bool optimiseMe;
		/// <summary>
		/// recordReplays writes a replay frame every playing frame, and readReplays plays one back.
		/// The constructor sets at most one of them, and only in Jenny mode.
		/// </summary>
		bool recordReplays;
		bool readReplays;
		/// <summary>
		/// Set once a save carrying the replay has started, which stops further frames from being
		/// written to it.
		/// </summary>
		bool replaySaving;
		/// <summary>
		/// Failed replay reads counted since the last StartMap; the tenth one ends the run.
		/// </summary>
		int replayErrorCount;
		/// <summary>
		/// True only while player.Update runs, so PlayCrackerVoice reacts only to calls made during
		/// the player's own update.
		/// </summary>
		bool updatingPlayer;

		/// <summary>
		/// Order matters here. InitialiseParticles creates particleSystem and snow, and the HUD,
		/// silhouette and font are built, before StartMap uses them. The game mode then decides
		/// player type, HUD mode, lives, timer and replay direction before the first map loads.
		/// </summary>
		public CWorld()
		{
			entityCount = 0;

			tilesize = new Vector2(32.0f);
			drawVector = Vector2.Zero;

			contentManager = CGameGameState.instance.contentManager;

			checkingWater = false;

			InitialiseParticles();

			hud = new CHUD(contentManager);
			// Lives and coffee start from the best values stored for the level being entered.
			hud.Lives = CRuntimeState.Data.BestLives[CRuntimeState.Level];
			hud.Coffee = CRuntimeState.Data.BestCoffees[CRuntimeState.Level];

			silhouette = new CSilhouette(contentManager);

			font = new CFont("Content/Language/Font.xml", contentManager);

			pauseMenu = new CMenuSystem(contentManager, font);
			// The pause menu is laid out for 1280x720, matching the 640,360 centre used by the
			// dialog box and the overlay text.
			pauseMenu.ScreenWidth = 1280;
			pauseMenu.ScreenHeight = 720;
			paused = false;

			dialogBox = new CDialogBox(contentManager, font, Vector2.Zero);
			dialogBox.SetCentrePosition(new Vector2(640.0f, 360.0f));

			// A mode not listed keeps the defaults of player type 0, lives in use and no timer or
			// replays, the same as Johnny.
			switch (CRuntimeState.GameMode)
			{
				case CRuntimeState.EGameMode.JennyTraining:
					playerType = 1;
					hud.Mode = CHUD.EMode.Simple;
					useLives = false;
					break;
				case CRuntimeState.EGameMode.Jenny:
					playerType = 1;
					useTimer = true;
					useLives = false;
					// In replay mode Jenny plays back stored runs; otherwise every run is recorded
					// so a new best time can be saved together with its replay.
					if (CRuntimeState.ReplayMode)
					{
						readReplays = true;
						hud.Mode = CHUD.EMode.TimeReplay;
					}
					else
					{
						recordReplays = true;
						hud.Mode = CHUD.EMode.Time;
					}
					break;
				case CRuntimeState.EGameMode.Johnny:
					playerType = 0;
					break;
			}

			// Audio
			m_PopSound = CAudio.Instance.GetSoundID("Pop");
			m_ExplosionSound = CAudio.Instance.GetSoundID("Explosion");
			m_Beep3Sound = CAudio.Instance.GetSoundID("Beep3");
			m_SlurpSound = CAudio.Instance.GetSoundID("Slurp");
			m_SingeSound = CAudio.Instance.GetSoundID("Singe");

			m_Game1Music = CAudio.Instance.GetMusicID("Music-Game1");
			m_Game2Music = CAudio.Instance.GetMusicID("Music-Game2");
			m_Game3Music = CAudio.Instance.GetMusicID("Music-Game3");
			m_SpaceMusic = CAudio.Instance.GetMusicID("Music-Space");

			StartMap();
		}

		/// <summary>
		/// Call once per frame, since several timers assume a 0.01666-second step (about 60 per
		/// second). A blocking save, the start delay or an open dialog box each stop the frame
		/// early. The dialog box is updated before its Finished test so it can close. The fade
		/// machine then runs, and the game itself is stepped only when not paused.
		/// </summary>
		public EResult Update()
		{
			if (CSaveSystem.Instance.IsBlockingBusy())
			{
				return EResult.None;
			}

			if (gameStartDelay > 0)
			{
				gameStartDelay--;
				return EResult.None;
			}

			dialogBox.Update(0.01666f);
			if (!dialogBox.Finished())
			{
				return EResult.None;
			}

			// ExitFadeOut runs even while paused, because choosing Yes in the pause menu sets that
			// state but leaves paused true, so the level stays frozen under the fade.
			if (!paused || state == EState.ExitFadeOut)
			{
				EResult result = EResult.None;

				switch (state)
				{
					case EState.Playing:
						fadeDelay = 0;
						break;
					case EState.RestartFadeOut:
						// At 0.08 per frame, fade goes from 0 past 1 on the 13th frame (0.96 then
						// 1.04).
						fade += 0.08f;
						if (fade > 1.0f)
						{
							fade = 1.0f;
							// Fade stays clamped at 1 until any running save finishes, so the map
							// is never reloaded during a save.
							if (!CSaveSystem.Instance.IsBusy())
							{
								state = EState.RestartFadeIn;
								hud.RestoreLevelStartCoffee();
								// Applies the Next or Previous choice from UpdatePlaying, or 0 for
								// a plain restart, before reloading.
								CRuntimeState.Level += levelSkipDirection;
								levelSkipDirection = 0;
								StartMap();
							}
						}
						break;
					case EState.RestartFadeIn:
						fade -= 0.08f;
						if (fade < 0.0f)
						{
							fade = 0.0f;
							state = EState.Playing;
						}
						break;
					case EState.DeadFadeOut:
						fadeDelay++;
						// After more than 120 frames (about two seconds) the fade begins; StartMap
						// then reloads the same level because Level is unchanged.
						if (fadeDelay > 120)
						{
							fade += 0.08f;
							if (fade > 1.0f)
							{
								fade = 1.0f;
								if (!CSaveSystem.Instance.IsBusy())
								{
									state = EState.DeadFadeIn;
									StartMap();
								}
							}
						}
						break;
					case EState.DeadFadeIn:
						fade -= 0.08f;
						if (fade < 0.0f)
						{
							fade = 0.0f;
							state = EState.Playing;
						}
						break;
					case EState.GameOverFadeOut:
						fadeDelay++;
						if (fadeDelay > 120)
						{
							// The slower 0.01 step gives roughly 100 frames of fade for the
							// game-over silhouette.
							fade += 0.01f;
							if (fade > 1.0f)
							{
								fade = 1.0f;
								if (!CSaveSystem.Instance.IsBusy())
								{
									result = EResult.GameOver;
								}
							}
						}
						break;
					case EState.GameCompleteFadeOut:
						fadeDelay++;
						if (fadeDelay > 120)
						{
							fade += 0.01f;
							if (fade > 1.0f)
							{
								fade = 1.0f;
								if (!CSaveSystem.Instance.IsBusy())
								{
									result = EResult.Complete;
								}
							}
						}
						break;
					case EState.LevelFadeOut:
						fadeDelay++;
						if (fadeDelay > 120)
						{
							fade += 0.01f;
							if (fade > 1.0f)
							{
								fade = 1.0f;
								if (!CSaveSystem.Instance.IsBusy())
								{
									state = EState.LevelFadeIn;
									// Level advances before the replay check, so the check looks
									// at the level about to be loaded.
									CRuntimeState.Level++;

									// Speedrun levels don't have replays
									if (readReplays && !CRuntimeState.GetLevelHasReplay(CRuntimeState.Level))
									{
										state = EState.ExitFadeOut;
									}
									else
									{
										StartMap();
									}
								}
							}
						}
						break;
					case EState.LevelFadeIn:
						// At 0.03 per frame, fade drops from 1 below 0 on the 34th frame.
						fade -= 0.03f;
						if (fade < 0.0f)
						{
							fade = 0.0f;
							state = EState.Playing;
						}
						break;
					case EState.ExitFadeOut:
						fade += 0.03f;
						// This fade ends at 1.1 rather than 1.0, so from 0 it takes 37 frames at
						// 0.03.
						if (fade > 1.1f)
						{
							fade = 1.1f;
							if (!CSaveSystem.Instance.IsBusy())
							{
								result = EResult.Quit;
							}
						}
						break;
				}

				// A replay run removes every stat change it made before leaving, so only normal
				// play counts game overs.
				if (result != EResult.None)
				{
					// Remove any stats added by the playthrough
					if (CRuntimeState.ReplayMode)
					{
						CRuntimeState.UndoStatsChanges();
					}				
					else if (result == EResult.GameOver)
					{
						CRuntimeState.Data.Stats.GameOvers++;
					}

					return result;
				}
			}

			// The pause menu is updated even during fades, so the game can be paused while a
			// transition is on screen.
			UpdatePause();

			if (!paused)
			{
				UpdatePlaying();
				particleSystem.Update();
				snow.Update();
				// The HUD receives the player position in pixels; with no player it receives 0,0.
				hud.Update(GetPlayerX() / 100, GetPlayerY() / 100);
			}
			// Screen shake keeps settling while paused, unlike particles and snow.
			screenShake.Update(0.01666f);

			return EResult.None;
		}

		/// <summary>
		/// The first pause press builds and opens the menu. A later press leaves only the top
		/// layer, so from a sub-menu it steps back one level. Music resumes only once every layer
		/// is closed.
		/// </summary>
		void UpdatePause()
		{
			// Open or close the menu
			bool pause = false;
			if (CInput.Instance.PlayerState.pause.hit)
			{
				if (paused)
				{
					pauseMenu.ExitLayer();
				}
				else
				{
					pause = true;
				}
			}

			// Create the pause menu
			if (pause)
			{
				pauseMenu.PushLayer(false);
				// The string ids given here are matched by ChosenOptionID in the switch below.
				pauseMenu.AddOption(new CMenuItem(16, "Continue", 0));
				pauseMenu.AddOption(new CMenuItem((int)CString.Main_Menu.OPTIONS, "Options", (int)ParallaxMenus.Options));
				pauseMenu.AddOption(new CMenuItem((int)CString.Main_Menu.HOW_TO_PLAY, "HowToPlay", (int)ParallaxMenus.Tutorial)); // How to play
				pauseMenu.AddOption(new CMenuItem((int)CString.Main_Menu.QUIT, "Exit", (int)ParallaxMenus.Exit));
				pauseMenu.FinaliseLayer();
				paused = true;

				CAudio.Instance.PauseMusic();
				CAudio.Instance.PlaySound(m_Beep3Sound);
			}

			// Update it
			if (paused)
			{
				pauseMenu.Update(0.01666f);

				// Check result
				switch (pauseMenu.ChosenOptionID())
				{
					case "Continue":
						pauseMenu.ExitLayer();
						break;
					case "Exit":
						// Johnny mode and the other modes use different confirm prompts.
						pauseMenu.PushLayer(true, (int)(CRuntimeState.GameMode == CRuntimeState.EGameMode.Johnny ? ParallaxMenus.ConfirmQuit : ParallaxMenus.ConfirmQuitSpeedrun));
						pauseMenu.AddOption(new CMenuItem(60, "Yes"));
						pauseMenu.AddOption(new CMenuItem(61, "No"));
						pauseMenu.FinaliseLayer();
						break;
					case "Language":
						CLanguage.Instance.Load(CLanguage.Language.English);
						pauseMenu.ExitLayer();
						break;
					case "Options":
						pauseMenu.PushLayer(true);
						pauseMenu.AddOption(new CMenuItemVolume((int)CString.Options_Menu.SOUND_VOLUME, 0, (int)CString.TT_Help_Menu.Sound_Volume));
						pauseMenu.AddOption(new CMenuItemVolume((int)CString.Options_Menu.MUSIC_VOLUME, 1, (int)CString.TT_Help_Menu.Music_Volume));
						pauseMenu.AddOption(new CMenuItemVolume((int)CString.Options_Menu.SPEECH_VOLUME, 3, (int)CString.TT_Help_Menu.Speech_Volume)); // Voice
						pauseMenu.AddOption(new CMenuItemVolume((int)CString.Options_Menu.VIBRATION_STRENGTH, 2, (int)CString.TT_Help_Menu.Vibration_Strength)); // Vibration
						pauseMenu.FinaliseLayer();
						break;
					case "HowToPlay":
						pauseMenu.PushLayer(true);
						pauseMenu.AddOption(new CMenuItemHowToPlay());
						pauseMenu.FinaliseLayer();
						break;
					case "No":
						pauseMenu.ExitLayer();
						break;
					// Leaving closes every menu layer and starts ExitFadeOut from fade 0. The
					// restore test below then skips unpausing, so the level stays frozen while the
					// exit fade runs.
					case "Yes":
						pauseMenu.ExitAllLayers();
						state = EState.ExitFadeOut;
						fade = 0.0f;
						break;
				}

				// Restore game
				if ((pauseMenu.LayerCount() == 0) && (state != EState.ExitFadeOut))
				{
					paused = false;
					CAudio.Instance.ResumeMusic();
				}
			}
		}

		/// <summary>
		/// Replay frames are written or read before any entity updates. In Jenny mode it also
		/// handles level skipping. It then updates every standard entity before the player and
		/// repeats sideways-movement passes until none remain, then advances the checkpoint text
		/// timer.
		/// </summary>
		void UpdatePlaying()
		{
			if (recordReplays && !replaySaving)
			{
				replay.WriteFrame();
			}

			if (readReplays)
			{
				bool ok = replay.ReadFrame();

				// Read failures count only while Playing. On the tenth one the run leaves through
				// ExitFadeOut and shows dialog text 107 in red.
				if (!ok && (state == EState.Playing))
				{
					replayErrorCount++;
					if (replayErrorCount == 10)
					{
						state = EState.ExitFadeOut;
						dialogBox.Init(107, 0, Color.Red); // Prepare for version X
						return;
					}
				}
			}


			// Level select for Jenny only
			if (useTimer)
			{
				// Next
				if (CInput.Instance.PlayerState.next.hit && CRuntimeState.Level < CRuntimeState.Data.JennyMaxLevel)
				{
					// Speedrun levels are missing replays
					bool ok = true;
					if (readReplays)
					{
						if (!CRuntimeState.LevelHasReplay[CRuntimeState.Level + 1])
						{
							ok = false;
						}
					}

					if (ok)
					{
						// Restarting from fade 0 with a nonzero skip direction gives a black fade,
						// and Level changes only when the fade-out completes.
						state = EState.RestartFadeOut;
						fade = 0.0f;
						levelSkipDirection = 1;
					}
				}

				// Previous
				if (CInput.Instance.PlayerState.prev.hit && CRuntimeState.Level > 0)
				{
					// Speedrun levels are missing replays
					bool ok = true;
					if (readReplays)
					{
						if (!CRuntimeState.LevelHasReplay[CRuntimeState.Level - 1])
						{
							ok = false;
						}
					}

					if (ok)
					{
						state = EState.RestartFadeOut;
						fade = 0.0f;
						levelSkipDirection = -1;
					}
				}
			}

			// Entities with standardUpdate false are skipped. The player is one of them, so it
			// always updates after every other entity.
			for (int i = 0; i < entityCount; i++)
			{
				if (entities[i].standardUpdate)
				{
					entities[i].Update();
				}
			}

			if (player != null)
			{
				updatingPlayer = true;
				player.Update();
				updatingPlayer = false;
			}

			// Repeats passes over all entities. Each pass calls UpdateStandingOnMovement, and if
			// any entity reports a nonzero newXMovement, every newXMovement is moved into
			// xMovement and cleared before another pass. The loop ends only after a pass in which
			// every entity reports zero.
			bool again = true;
			while (again)
			{
				again = false;
				for (int i = 0; i < entityCount; i++)
				{
					entities[i].UpdateStandingOnMovement();
					if (entities[i].newXMovement != 0)
					{
						again = true;
					}
				}

				if (again == true)
				{
					for (int i = 0; i < entityCount; i++)
					{
						entities[i].xMovement = entities[i].newXMovement;
						entities[i].newXMovement = 0;
					}
				}
			}
			
			if (showCheckpoint)
			{
				checkpointTextTimer += 0.04f;
			}
		}

		/// <summary>
		/// Draws in layers: the background colour, background tiles from tile layer 1 tinted with
		/// backgroundColour1, snow, the exit, the standard entities, the player, particles, then
		/// foreground tiles from layer 0 over all of them, then each entity's DrawFinal, the HUD
		/// and the transition. The exit and player have standardDraw off so they are drawn only at
		/// their fixed places in this order.
		/// </summary>
		public void Draw()
		{
			C2DRenderer.DrawRect(0.0f, 0.0f, backgroundRectSize.X, backgroundRectSize.Y, backgroundColour2);

			for (int x = 0; x < MapWidth(); x++)
			{
				for (int y = 0; y < MapHeight(); y++)
				{
					C2DRenderer.DrawSprite(CGameGameState.instance.tilesets[mapData.tileset].background, x * CGameGameState.TILE_SIZE, y * CGameGameState.TILE_SIZE, mapData.tiles[x, y, 1], tilesize.X, tilesize.Y, backgroundColour1);
				}
			}


			snow.Draw();

			if (exit != null)
			{
				exit.Draw();
			}
			for (int i = 0; i < entityCount; i++)
			{
				if (entities[i].standardDraw)
				{
					entities[i].Draw();
				}
			}
			if (player != null)
			{
				player.Draw();
			}

			particleSystem.Draw();

			// Layer 0 is also the layer collision reads, so solid tiles are drawn over entities
			// and particles.
			for (int x = 0; x < MapWidth(); x++)
			{
				for (int y = 0; y < MapHeight(); y++)
				{
					C2DRenderer.DrawSprite(CGameGameState.instance.tilesets[mapData.tileset].foreground, x * CGameGameState.TILE_SIZE, y * CGameGameState.TILE_SIZE, mapData.tiles[x, y, 0], tilesize.X, tilesize.Y, false);
				}
			}

			for (int i = 0; i < entityCount; i++)
			{
				entities[i].DrawFinal();
			}

			hud.Draw();

			DrawTransition();
		}

		/// <summary>
		/// Draws the fade for the current state. Restart and death use a full-map rectangle whose
		/// alpha is fade times 255, for example 127 at fade 0.5. Game over, completion, level
		/// change and exit draw a silhouette at the player's pixel position 24 pixels up, using
		/// shape 1, 2 or 0.
		/// </summary>
		void DrawTransition()
		{
			switch (state)
			{
				// Only alpha is set here, so the fade-in keeps the white or black chosen by the
				// RestartFadeOut frames drawn just before it.
				case EState.RestartFadeIn:
					transitionColour.A = (byte)(fade * 255.0f);
					C2DRenderer.DrawRect(0.0f, 0.0f, backgroundRectSize.X, backgroundRectSize.Y, transitionColour);
					break;
				case EState.RestartFadeOut:
					if (levelSkipDirection == 0)
					{
						transitionColour.R = 255;
						transitionColour.G = 255;
						transitionColour.B = 255;
					}
					else
					{
						transitionColour.R = 0;
						transitionColour.G = 0;
						transitionColour.B = 0;
					}
					transitionColour.A = (byte)(fade * 255.0f);
					C2DRenderer.DrawRect(0.0f, 0.0f, backgroundRectSize.X, backgroundRectSize.Y, transitionColour);
					break;
				case EState.DeadFadeOut:
				case EState.DeadFadeIn:
					transitionColour.R = 0;
					transitionColour.G = 0;
					transitionColour.B = 0;
					transitionColour.A = (byte)(fade * 255.0f);
					C2DRenderer.DrawRect(0.0f, 0.0f, backgroundRectSize.X, backgroundRectSize.Y, transitionColour);
					break;
				case EState.GameOverFadeOut:
					transitionColour.R = 128;
					transitionColour.G = 0;
					transitionColour.B = 0;
					transitionColour.A = 255;
					if (player != null)
						silhouette.Draw(1, fade, player.GetX() / 100, player.GetY() / 100 - 24, transitionColour);
					break;
				case EState.GameCompleteFadeOut:
					// Johnny completion uses an orange tint and the other modes use black.
					if (CRuntimeState.GameMode == CRuntimeState.EGameMode.Johnny)
					{
						transitionColour.R = 196;
						transitionColour.G = 64;
					}
					else
					{
						transitionColour.R = 0;
						transitionColour.G = 0;
					}
					transitionColour.B = 0;
					transitionColour.A = 255;
					if (player != null)
						silhouette.Draw(2, fade, player.GetX() / 100, player.GetY() / 100 - 24, transitionColour);
					break;
				case EState.LevelFadeIn:
				case EState.LevelFadeOut:
				case EState.ExitFadeOut:
					transitionColour.R = 0;
					transitionColour.G = 0;
					transitionColour.B = 0;
					transitionColour.A = 255;
					if (player != null)
						silhouette.Draw(0, fade, player.GetX() / 100, player.GetY() / 100 - 24, transitionColour);
					break;
			}
		}

		/// <summary>
		/// Gives the clear colour behind the level, brightened by fade during the game-over and
		/// completion fades. For example, game over at fade 0.5 gives red 64. It writes into
		/// transitionColour, which DrawTransition also uses, and returns black in all other states.
		/// </summary>
		internal Color BackgroundClearColour()
		{
			switch (state)
			{
				case EState.GameOverFadeOut:
					transitionColour.R = (byte)(128.0f * fade);
					transitionColour.G = 0;
					transitionColour.B = 0;
					transitionColour.A = 255;
					return transitionColour;
				case EState.GameCompleteFadeOut:
					if (CRuntimeState.GameMode == CRuntimeState.EGameMode.Johnny)
					{
						transitionColour.R = (byte)(196 * fade);
						transitionColour.G = (byte)(64 * fade);
					}
					else
					{
						transitionColour.R = 0;
						transitionColour.G = 0;
					}
					transitionColour.B = 0;
					transitionColour.A = 255;
					return transitionColour;
			}

			return Color.Black;
		}

		/// <summary>
		/// Drawn after Draw in 1280x720 screen space. It shows the checkpoint or best-time text, a
		/// half-transparent dim while paused, then the pause menu and dialog box on top.
		/// </summary>
		public void DrawOverlay()
		{
			if (showCheckpoint)
			{
				// Jenny Checkpoint Text + Time
				if (CRuntimeState.GameMode == CRuntimeState.EGameMode.Jenny)
				{
					font.Draw(CLanguage.Instance.GetString(25), 640, 320, 0.5f, 0.5f, checkpointTextTimer);
					font.Draw(CHUD.TimeFormat(hud.Time), 640, 400, 0.5f, 0.5f, checkpointTextTimer);
				}
				else // Checkpoint Text
				{
					font.Draw(CLanguage.Instance.GetString(19), 640, 360, 0.5f, 0.5f, checkpointTextTimer);
				}
			}

			if (paused)
			{
				C2DRenderer.DrawRect(0.0f, 0.0f, 1920.0f, 1080.0f, pauseColour);
			}

			pauseMenu.Draw();

			dialogBox.Draw();
		}

		/// <summary>
		/// Loads the map for the current level. It first resets the replay, clears the old entities
		/// and particles, then derives collision step, gravity, music, sizes and colours from the
		/// map data. Next it creates entities from the map's id table and opens the exit if no
		/// enemies were created. It finishes by storing the starting lives and coffee and resetting
		/// the Jenny timer, which also happens on every restart.
		/// </summary>
		void StartMap()
		{
			replay.Clear();
			replaySaving = false;
			replayErrorCount = 0;
			if (readReplays)
			{
				bool ok = CSaveSystem.Instance.LoadReplay(replay, CRuntimeState.LevelForMode());

				// A missing replay starts the exit fade and shows dialog text 107, but the rest of
				// the map still loads so there is something to draw.
				if (!ok)
				{
					state = EState.ExitFadeOut;
					dialogBox.Init(107, 0, Color.Red); // Prepare for version X
				}
			}

			ClearMap();
			particleSystem.KillParticles();

			CRuntimeState.UpdateLastPlayedLevelForMode();

			mapData.LoadMap(CRuntimeState.LevelForMode());
			// A map with a negative jennyTutorialTextID sets CEntity.COLLISION_STEP to 10, and all
			// others set it to 5.
			if (mapData.jennyTutorialTextID < 0)
			{
				optimiseMe = true;
				CEntity.COLLISION_STEP = 10;
			}
			else
			{
				optimiseMe = false;
				CEntity.COLLISION_STEP = 5;
			}

			// A negative tutorialTextID selects gravity 25 and the space track. Otherwise gravity
			// is 50 and (level / 5) % 3 picks a track: levels 0-4 get track 1, 5-9 track 2, 10-14
			// track 3, and 15 starts again at track 1.
			if (mapData.tutorialTextID < 0)
			{
				GRAVITY = 25;
				CAudio.Instance.PlayMusic(m_SpaceMusic);
			}
			else
			{
				GRAVITY = 50;
				switch ((CRuntimeState.LevelForMode() / 5) % 3)
				{
					case 0: CAudio.Instance.PlayMusic(m_Game1Music); break;
					case 1: CAudio.Instance.PlayMusic(m_Game2Music); break;
					case 2: CAudio.Instance.PlayMusic(m_Game3Music); break;
				}
			}
			
			// The render target matches the map's pixel size, so full-map rectangles cover it
			// exactly.
			backgroundRectSize = new Vector2(MapWidth() * CGameGameState.TILE_SIZE, MapHeight() * CGameGameState.TILE_SIZE);
			C2DRenderer.instance.SetRenderTargetSize(MapWidth() * CGameGameState.TILE_SIZE, MapHeight() * CGameGameState.TILE_SIZE);

			backgroundColour2 = new Color(mapData.background2[0], mapData.background2[1], mapData.background2[2], 255);
			backgroundColour1 = new Color(mapData.background[0], mapData.background[1], mapData.background[2], 255);

			hud.Width = MapWidth() * CGameGameState.TILE_SIZE;
			hud.HorizontalWrap = mapData.hWrap;
			hud.VerticalWrap = mapData.vWrap;
			hud.Level = CRuntimeState.Level + 1;

			silhouette.ScreenWidth = MapWidth() * CGameGameState.TILE_SIZE;
			silhouette.ScreenHeight = MapHeight() * CGameGameState.TILE_SIZE;

			player = null;
			exit = null;

			for (int i = 0; i < NUM_ENTITIES; i++)
			{
				if (mapData.entityID[i] != -1)
				{
					CEntity.SEntityParameters parameters;
					parameters.world = this;
					// Map entity positions are scaled by 100 into the world's
					// hundredths-of-a-pixel units.
					parameters.x = mapData.entityX[i] * 100;
					parameters.y = mapData.entityY[i] * 100;

					switch (mapData.entityID[i])
					{
						case 0: // Player
							player = new CEntityPlayer(parameters, playerType);
							// The player is kept out of the standard update and draw loops so
							// UpdatePlaying and Draw can handle it after the other entities.
							player.standardDraw = false;
							player.standardUpdate = false;
							entities[entityCount++] = player;
							break;
						case 1: // Exit
							exit = new CEntityExit(parameters, true);
							// Only the exit's drawing is special-cased; it still updates in the
							// standard loop.
							exit.standardDraw = false;
							entities[entityCount++] = exit;
							break;
						case 2: // Coffee
							entities[entityCount++] = new CEntityCoffee(parameters);
							break;
						case 3: // Spikes
							entities[entityCount++] = new CEntitySpikes(parameters);
							break;
						case 4: // Water
							entities[entityCount++] = new CEntityWater(parameters);
							break;
						case 5: // Johnny signpost
							if (CRuntimeState.GameMode == CRuntimeState.EGameMode.Johnny)
							{
								// Each signpost takes the current text id and advances mapData's
								// counter, so signposts get consecutive ids in map slot order.
								// Johnny mode creates only type 5 signposts and the other modes
								// only type 7.
								entities[entityCount++] = new CEntitySignpost(parameters, mapData.tutorialTextID, 0);
								mapData.tutorialTextID++;
							}
							break;
						case 6: // Snow
							// Snow creates no entity; it starts 200 flakes over the whole map.
							snow.Start(200, MapWidth() * CGameGameState.TILE_SIZE, MapHeight() * CGameGameState.TILE_SIZE, true);
							break;
						case 7: // Jenny signpost
							if (CRuntimeState.GameMode != CRuntimeState.EGameMode.Johnny)
							{
								entities[entityCount++] = new CEntitySignpost(parameters, mapData.jennyTutorialTextID, 1);
								mapData.jennyTutorialTextID++;
							}
							break;
						case 8: // Hot Bit spawner
							{
								entities[entityCount++] = new CEntityParticleSpawner(parameters, particleHotBits, 12, 64, 32);
								break;
							}
						case 100: // Blue
						case 101: // Red
							// Ids 100 and 101 become cracker variants 0 and 1.
							entities[entityCount++] = new CEntityCracker(parameters, mapData.entityID[i] - 100);
							break;
						case 200: // Blue
						case 201: // Red
						case 202: // Green
						case 203: // Fawn
						case 204: // Nightmare
						case 205: // Blue shared
						case 206: // Red shared
						case 207: // Green shared
						case 208: // Fawn shared
						case 209: // Nightmare shared
							{
								// Ids 200 to 209 become pushable variants 0 to 9.
								entities[entityCount++] = new CEntityPushable(parameters, mapData.entityID[i] - 200);
								break;
							}
						case 301: // eRobotoTypeNormal, Immortal
						case 302: // eRobotoTypeNormal, Mortal
							// For paired Roboto ids the higher id is mortal; for example 302
							// passes true and 301 passes false. Every Roboto id adds one to
							// enemies.
							entities[entityCount++] = new CEntityRoboto(parameters, mapData.entityID[i] == 302, CEntityRoboto.ERobotoType.eRobotoTypeNormal);
							enemies++;
							break;
						case 303: // eRobotoTypeGreen, Immortal
						case 304: // eRobotoTypeGreen, Mortal
							entities[entityCount++] = new CEntityRoboto(parameters, mapData.entityID[i] == 304, CEntityRoboto.ERobotoType.eRobotoTypeGreen);
							enemies++;
							break;
						case 305: // eRobotoTypeBlue, Immortal
						case 306: // eRobotoTypeBlue, Immortal
						case 307: // eRobotoTypeBlue, Immortal
						case 308: // eRobotoTypeBlue, Immortal
							// Ids 305-308 create immortal blue Robotos with an extra index of 0-3,
							// and 309-312 create mortal ones with the same indices.
							entities[entityCount++] = new CEntityRoboto(parameters, false, CEntityRoboto.ERobotoType.eRobotoTypeBlue, mapData.entityID[i] - 305);
							enemies++;
							break;
						case 309: // eRobotoTypeBlue, Mortal
						case 310: // eRobotoTypeBlue, Mortal
						case 311: // eRobotoTypeBlue, Mortal
						case 312: // eRobotoTypeBlue, Mortal
							entities[entityCount++] = new CEntityRoboto(parameters, true, CEntityRoboto.ERobotoType.eRobotoTypeBlue, mapData.entityID[i] - 309);
							enemies++;
							break;
						case 313: // eRobotoTypeGold, Immortal
						case 314: // eRobotoTypeGold, Mortal
							entities[entityCount++] = new CEntityRoboto(parameters, mapData.entityID[i] == 314, CEntityRoboto.ERobotoType.eRobotoTypeGold);
							enemies++;
							break;
						case 315: // eRobotoTypeNoir, Immortal
						case 316: // eRobotoTypeNoir, Mortal
							entities[entityCount++] = new CEntityRoboto(parameters, mapData.entityID[i] == 316, CEntityRoboto.ERobotoType.eRobotoTypeNoir);
							enemies++;
							break;
						case 400: // Candle
							entities[entityCount++] = new CEntityCandle(parameters, 0);
							break;
						
						// Left
						case 500:
							entities[entityCount++] = new CEntityFlamethrower(parameters, CEntityFlamethrower.EType.Off, 0, 0);
							break;
						case 501:
							entities[entityCount++] = new CEntityFlamethrower(parameters, CEntityFlamethrower.EType.Alternate, 0, 0);
							break;
						case 502:
							entities[entityCount++] = new CEntityFlamethrower(parameters, CEntityFlamethrower.EType.Alternate, 0, 1);
							break;
						case 503:
							entities[entityCount++] = new CEntityFlamethrower(parameters, CEntityFlamethrower.EType.Alternate, 0, 2);
							break;
						case 504:
							entities[entityCount++] = new CEntityFlamethrower(parameters, CEntityFlamethrower.EType.Alternate, 0, 3);
							break;
						case 505:
							entities[entityCount++] = new CEntityFlamethrower(parameters, CEntityFlamethrower.EType.On, 0, 0);
							break;

						// Right
						case 506:
							entities[entityCount++] = new CEntityFlamethrower(parameters, CEntityFlamethrower.EType.Off, 1, 0);
							break;
						case 507:
							entities[entityCount++] = new CEntityFlamethrower(parameters, CEntityFlamethrower.EType.Alternate, 1, 0);
							break;
						case 508:
							entities[entityCount++] = new CEntityFlamethrower(parameters, CEntityFlamethrower.EType.Alternate, 1, 1);
							break;
						case 509:
							entities[entityCount++] = new CEntityFlamethrower(parameters, CEntityFlamethrower.EType.Alternate, 1, 2);
							break;
						case 510:
							entities[entityCount++] = new CEntityFlamethrower(parameters, CEntityFlamethrower.EType.Alternate, 1, 3);
							break;
						case 511:
							entities[entityCount++] = new CEntityFlamethrower(parameters, CEntityFlamethrower.EType.On, 1, 0);
							break;

						// Up
						case 512:
							entities[entityCount++] = new CEntityFlamethrower(parameters, CEntityFlamethrower.EType.Off, 2, 0);
							break;
						case 513:
							entities[entityCount++] = new CEntityFlamethrower(parameters, CEntityFlamethrower.EType.Alternate, 2, 0);
							break;
						case 514:
							entities[entityCount++] = new CEntityFlamethrower(parameters, CEntityFlamethrower.EType.Alternate, 2, 1);
							break;
						case 515:
							entities[entityCount++] = new CEntityFlamethrower(parameters, CEntityFlamethrower.EType.Alternate, 2, 2);
							break;
						case 516:
							entities[entityCount++] = new CEntityFlamethrower(parameters, CEntityFlamethrower.EType.Alternate, 2, 3);
							break;
						case 517:
							entities[entityCount++] = new CEntityFlamethrower(parameters, CEntityFlamethrower.EType.On, 2, 0);
							break;

						// Down
						case 518:
							entities[entityCount++] = new CEntityFlamethrower(parameters, CEntityFlamethrower.EType.Off, 3, 0);
							break;
						case 519:
							entities[entityCount++] = new CEntityFlamethrower(parameters, CEntityFlamethrower.EType.Alternate, 3, 0);
							break;
						case 520:
							entities[entityCount++] = new CEntityFlamethrower(parameters, CEntityFlamethrower.EType.Alternate, 3, 1);
							break;
						case 521:
							entities[entityCount++] = new CEntityFlamethrower(parameters, CEntityFlamethrower.EType.Alternate, 3, 2);
							break;
						case 522:
							entities[entityCount++] = new CEntityFlamethrower(parameters, CEntityFlamethrower.EType.Alternate, 3, 3);
							break;
						case 523:
							entities[entityCount++] = new CEntityFlamethrower(parameters, CEntityFlamethrower.EType.On, 3, 0);
							break;
					}
				}
			}

			// A map with no enemies opens its exit at once; otherwise DecreaseEnemies opens it
			// when the count reaches 0.
			if (enemies == 0 && exit != null)
			{
				exit.open();
			}

			showCheckpoint = false;
			enemyChain = 0;
			// Records lives and coffee as they stand on entering or re-entering the level.
			CRuntimeState.UpdateBestLivesAndCoffees(hud.Lives, hud.Coffee);
			if (useTimer)
			{
				hud.InitTimer();
				hud.BestTime = CRuntimeState.BestTime();
			}
		}

		/// <summary>
		/// Empties every entity slot and resets enemies to 0 so StartMap's count starts from zero.
		/// Snow stops until a map asks for it again.
		/// </summary>
		void ClearMap()
		{
			exit = null;
			player = null;
			for (int i = 0; i < NUM_ENTITIES; i++)
			{
				entities[i] = null;
			}
			entityCount = 0;

			enemies = 0;

			snow.Stop();
		}

		/// <summary>
		/// A white restart reloads the same level with nothing consumed. A death with lives in use
		/// consumes coffee, tests Lives before lowering it, then takes one off. With 1 life a death
		/// gives DeadFadeOut and leaves 0; the next death gives GameOverFadeOut and stops the
		/// music. Without lives every death is DeadFadeOut.
		/// </summary>
		public void RestartLevel(bool whiteFadeOut)
		{
			if (whiteFadeOut)
			{
				state = EState.RestartFadeOut;
				levelSkipDirection = 0;
			}
			else
			{
				if (useLives)
				{
					hud.ConsumeCoffee();
					if (hud.Lives == 0)
					{
						state = EState.GameOverFadeOut;
						CAudio.Instance.StopMusic();
					}
					else
					{
						state = EState.DeadFadeOut;
					}
					hud.Lives -= 1;
				}
				else
				{
					state = EState.DeadFadeOut;
				}
			}
		}

		/// <summary>
		/// Starts the level-change fade and records progress for the mode. On the last level it
		/// switches to the completion fade and may grant an unlock. In Jenny mode outside replay
		/// playback, SetTime returning true shows the time text and, if the replay still has room,
		/// saves the replay with the progress. Otherwise a normal save starts, except during replay
		/// playback.
		/// </summary>
		internal void FinishedLevel()
		{
			hud.ConsumeCoffee();
			state = EState.LevelFadeOut;

			if (CRuntimeState.GameMode == CRuntimeState.EGameMode.Johnny)
			{
				// Johnny's lives and coffee are carried forward before the last-level check, so
				// they are stored for the finale too.
				CRuntimeState.UpdateNextLevelBestLivesAndCoffees(hud.Lives, hud.Coffee);
			}

			// Start saving in the background, and set a message for the next level
			bool setMessage = false;

			if (CRuntimeState.Level == CRuntimeState.NumLevelsForMode() - 1)
			{
				state = EState.GameCompleteFadeOut;
				switch (CRuntimeState.GameMode)
				{
					case CRuntimeState.EGameMode.Johnny:
						CRuntimeState.UpdateJohnnyMaxLevel();
						CRuntimeState.ApplyBestLivesAndCoffees();
						CRuntimeState.Unlock(CRuntimeState.JennyTrainingUnlock); // Ragnarok
						break;

					case CRuntimeState.EGameMode.JennyTraining:
						CRuntimeState.UpdateJennyTrainingMaxLevel();
						CRuntimeState.Unlock(CRuntimeState.JennyGameUnlock); // Overkill
						break;

					case CRuntimeState.EGameMode.Jenny:
						hud.StopTimer();

						// Don't save speedrun results
						if (!readReplays)
						{
							if (CRuntimeState.SetTime(hud.Time))
							{
								showCheckpoint = true;
								checkpointTextTimer = 0.0f;

								// Save a new optimal replay
								if (!replay.MaxedOut)
								{
									setMessage |= true;
								}
							}
							CRuntimeState.UpdateJennyMaxLevel();
						}

						break;
				}
			}
			else
			{
				// Update state
				switch (CRuntimeState.GameMode)
				{
					case CRuntimeState.EGameMode.Johnny:
						// Update data store with maximum level reached, unless it's a repeat
						if (CRuntimeState.IsLevelCheckpoint())
						{
							// At a checkpoint a player below 3 lives is raised to 3 and coffee is
							// cleared; 3 or more are kept unchanged.
							if (hud.Lives < 3)
							{
								hud.Lives = 3;
								hud.Coffee = 0;
							}
							CRuntimeState.UpdateJohnnyMaxLevel();
							CRuntimeState.ApplyBestLivesAndCoffees();
							showCheckpoint = true;
							checkpointTextTimer = 0.0f;
						}
						break;
					case CRuntimeState.EGameMode.JennyTraining:
						CRuntimeState.UpdateJennyTrainingMaxLevel();
						break;
					case CRuntimeState.EGameMode.Jenny:
						hud.StopTimer();

						// Don't save speedrun results
						if (!readReplays)
						{
							// Update best time, and flag the message
							if (CRuntimeState.SetTime(hud.Time))
							{
								showCheckpoint = true;
								checkpointTextTimer = 0.0f;

								// Save a new optimal replay
								if (!replay.MaxedOut)
								{
									setMessage |= true;
								}
							}
							CRuntimeState.UpdateJennyMaxLevel();
						}

						break;
				}
			}

			// The replay is saved only when a recorded run set a new time. replaySaving then stops
			// UpdatePlaying from appending frames while the save is in flight.
			if (setMessage && recordReplays)
			{
				// Start a save with replay
				CRuntimeState.StartSaveWithReplay(replay);
				replaySaving = true;
			}
			else if (!readReplays)
			{
				CRuntimeState.StartSaveIfNecessary(false);
			}
		}

		/// <summary>
		/// The player is in the exit only if the exit exists and reports the point inside. The
		/// completion stat is written only for a level index inside 0..NumLevels-1.
		/// </summary>
		public bool InExit(int x, int y)
		{
			if (exit == null)
				return false;
			if (exit.inExit(x, y))
			{
				if ((CRuntimeState.Level >= 0) && (CRuntimeState.Level < CRuntimeState.NumLevels))
				{
					CRuntimeState.Data.Stats.LevelCompleted[CRuntimeState.Level] = true;
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns the tile-layer material at a world point, where greater than 0 means solid.
		/// After wrapping, the tile index comes from dividing by TILE_SIZE*100 and is clamped to
		/// the map, so points past an edge read the edge tile. subX and subY choose a 16-pixel
		/// quadrant; for example x = 5000 gives 5000/1600 = 3, and 3 % 2 = 1.
		/// </summary>
		public int collision(int x, int y)
		{
			if (mapData.hWrap)
			{
				x = hWrapped(x);
			}
			if (mapData.vWrap)
			{
				y = vWrapped(y);
			}

			int tileX = x / (CGameGameState.TILE_SIZE * 100);
			int tileY = y / (CGameGameState.TILE_SIZE * 100);
			int subX = (x / (16 * 100)) % 2;
			int subY = (y / (16 * 100)) % 2;

			if (tileX < 0)
				tileX = 0;
			if (tileX > mapData.width - 1)
				tileX = mapData.width - 1;
			if (tileY < 0)
				tileY = 0;
			if (tileY > mapData.height - 1)
				tileY = mapData.height - 1;

			return CGameGameState.instance.tilesets[mapData.tileset].GetCollision(mapData.tiles[tileX, tileY, 0], subX, subY);
		}

		public bool playerInTheWay(int x, int y)
		{
			if (player == null)
			{
				return false;
			}
			return player.checkCollision(x, y, CEntity.ECollisionType.eCollisionTypePlayerCheck);
		}

		public bool checkCollision(int x, int y)
		{
			return checkCollision(x, y, CEntity.ECollisionType.eCollisionTypeNormal, null);
		}
		public bool checkCollision(int x, int y, CEntity.ECollisionType collisionType)
		{
			return checkCollision(x, y, collisionType, null);
		}
		public bool checkCollision(int x, int y, CEntity.ECollisionType collisionType, CEntity excludedEntity)
		{
			return checkCollision(x, y, collisionType, excludedEntity, false);
		}
		/// <summary>
		/// After wrapping, points within 1,000,000 units (10,000 pixels) beyond the left, right or
		/// bottom edge are solid, and farther points fall through to the tile test. Points above
		/// the top test only tile row 0 and return without touching collisionMaterial. Entity hits
		/// skip excludedEntity and the player. The player is tested only when checkPlayer is true,
		/// which requires player to be non-null, and never changes the material.
		/// </summary>
		public bool checkCollision(int x, int y, CEntity.ECollisionType collisionType, CEntity excludedEntity, bool checkPlayer)
		{
			bool collided = false;

			if (mapData.hWrap)
			{
				x = hWrapped(x);
			}
			if (mapData.vWrap)
			{
				y = vWrapped(y);
			}

			if (x < 0 && x > -1000000)
				return true;
			if (x >= MapWidth() * CGameGameState.TILE_SIZE * 100 && x < MapWidth() * CGameGameState.TILE_SIZE * 100 + 1000000)
				return true;
			if (y >= MapHeight() * CGameGameState.TILE_SIZE * 100 && y < MapHeight() * CGameGameState.TILE_SIZE * 100 + 1000000)
				return true;
			
			// Negative Y is special
			if (y < 0)
			{
				return collision(x, 0) > 0;
			}

			// Map collision
			int material = collision(x, y);
			if (material > 0)
			{
				collided = true;
				// A smaller nonzero material wins. For example, a stored 3 and a new hit of 2
				// leave 2, while a new hit of 4 leaves 3.
				if ((collisionMaterial == 0) || (material < collisionMaterial))
					collisionMaterial = material;
			}

			// Entity collision
			for (int i = 0; i < entityCount; i++)
			{
				if ((entities[i] != excludedEntity) && (entities[i] != player) && (entities[i].checkCollision(x, y, collisionType)))
				{
					collided = true;

					material = entities[i].GetMaterial();
					if ((collisionMaterial == 0) || (material < collisionMaterial))
						collisionMaterial = material;
				}
			}

			// Player collision
			if (checkPlayer && player.checkCollision(x, y, collisionType))
			{
				collided = true;
			}

			return collided;
		}

		/// <summary>
		/// Returns the entity at a point, with collided telling two null results apart. Tiles block
		/// first and give null with collided true. Then the first matching non-player entity in
		/// array order is returned, and then the player. A point outside the map gives null with
		/// collided false, whereas checkCollision treats it as solid.
		/// </summary>
		public CEntity getCollisionEntity(int x, int y, CEntity.ECollisionType collisionType, CEntity excludedEntity, ref bool collided)
		{
			collided = true;

			if (mapData.hWrap)
			{
				x = hWrapped(x);
			}
			if (mapData.vWrap)
			{
				y = vWrapped(y);
			}

			if (x < 0 || x >= MapWidth() * CGameGameState.TILE_SIZE * 100 || y >= MapHeight() * CGameGameState.TILE_SIZE * 100)
			{
				collided = false;
				return null;
			}

			// Negative Y is special
			if (y < 0)
			{
				collided = false;
				return null;
			}

			// Map collision
			int material = collision(x, y);
			if (material > 0)
			{
				return null;
			}

			// Entity collision
			for (int i = 0; i < entityCount; i++)
			{
				if ((entities[i] != excludedEntity) && (entities[i] != player) && entities[i].checkCollision(x, y, collisionType))
				{
					return entities[i];
				}
			}

			// Player collision
			if (player != null && player.checkCollision(x, y, collisionType))
			{
				return player;
			}

			collided = false;
			return null;
		}

		public bool checkWidthCollision(int x, int y, int halfWidth)
		{
			return checkWidthCollision(x, y, halfWidth, 0, CEntity.ECollisionType.eCollisionTypeNormal, null);
		}
		public bool checkWidthCollision(int x, int y, int halfWidth, int offset)
		{
			return checkWidthCollision(x, y, halfWidth, offset, CEntity.ECollisionType.eCollisionTypeNormal, null);
		}
		public bool checkWidthCollision(int x, int y, int halfWidth, int offset, CEntity.ECollisionType collisionType)
		{
			return checkWidthCollision(x, y, halfWidth, offset, collisionType, null);
		}
		/// <summary>
		/// Resets collisionMaterial, then tests three points on one row, at x + offset minus
		/// halfWidth, at the centre and plus halfWidth. For example x 5000 with halfWidth 1200
		/// tests 3800, 5000 and 6200. The player is tested at the same points only if nothing else
		/// hit, so it never sets the material, and player must be non-null when that test is
		/// reached.
		/// </summary>
		public bool checkWidthCollision(int x, int y, int halfWidth, int offset, CEntity.ECollisionType collisionType, CEntity excludedEntity)
		{
			collisionMaterial = 0;
			bool collided = false;

			// Normal check
			if (checkCollision(x + offset - halfWidth, y, collisionType, excludedEntity))
				collided = true;
			if (checkCollision(x + offset, y, collisionType, excludedEntity))
				collided = true;
			if (checkCollision(x + offset + halfWidth, y, collisionType, excludedEntity))
				collided = true;

			// Special player check
			if (!collided)
			{
				if (player.checkCollision(x + offset - halfWidth, y, collisionType))
				{
					collided = true;
				}
				if (player.checkCollision(x + offset, y, collisionType))
				{
					collided = true;
				}
				if (player.checkCollision(x + offset + halfWidth, y, collisionType))
				{
					collided = true;
				}
			}

			return collided;
		}

		/// <summary>
		/// Samples every 400 units (4 pixels) from left to right and counts hits per thing hit.
		/// Solid tiles count as null, and only the first two distinct entities are tracked, so a
		/// third is ignored. The most-hit one is returned, and ties go to null first, then to the
		/// first entity. For example 2 tile hits and 3 hits on one entity return that entity; no
		/// hits at all return null.
		/// </summary>
		public CEntity getFloorEntity(int x, int y, int halfWidth, int offset, CEntity.ECollisionType collisionType, CEntity excludedEntity, CEntity currentEntity = null)
		{
			CEntity first = null;
			CEntity second = null;
			int firstCount = 0;
			int secondCount = 0;
			int nullCount = 0;
			for (int i = x + offset - halfWidth; i <= x + offset + halfWidth; i += 400)
			{
				bool collided = false;
				CEntity cEntity = getCollisionEntity(i, y, collisionType, excludedEntity, ref collided);

				if (collided)
				{
					if (cEntity == null)
					{
						nullCount++;
					}
					else if (cEntity == first)
					{
						firstCount++;						
					}
					else if (cEntity == second)
					{
						secondCount++;
					}
					else if (first == null)
					{
						first = cEntity;
						firstCount++;
					}
					else if (second == null)
					{
						second = cEntity;
						secondCount++;
					}
				}
			}
			if (nullCount >= firstCount && nullCount >= secondCount)
			{
				return null;
			}
			else if (firstCount >= secondCount)
			{
				return first;
			}
			return second;
		}

		public bool checkHeightCollision(int x, int y, int halfHeight)
		{
			return checkHeightCollision(x, y, halfHeight, 0, CEntity.ECollisionType.eCollisionTypeNormal, null);
		}
		public bool checkHeightCollision(int x, int y, int halfHeight, int offset)
		{
			return checkHeightCollision(x, y, halfHeight, offset, CEntity.ECollisionType.eCollisionTypeNormal, null);
		}
		public bool checkHeightCollision(int x, int y, int halfHeight, int offset, CEntity.ECollisionType collisionType)
		{
			return checkHeightCollision(x, y, halfHeight, offset, collisionType, null);
		}
		/// <summary>
		/// The vertical counterpart of checkWidthCollision: the same material reset and player
		/// rule, with the three points stacked along y.
		/// </summary>
		public bool checkHeightCollision(int x, int y, int halfHeight, int offset, CEntity.ECollisionType collisionType, CEntity excludedEntity)
		{
			collisionMaterial = 0;
			bool collided = false;

			// Normal check
			if (checkCollision(x, y + offset - halfHeight, collisionType, excludedEntity))
				collided = true;
			if (checkCollision(x, y + offset, collisionType, excludedEntity))
				collided = true;
			if (checkCollision(x, y + offset + halfHeight, collisionType, excludedEntity))
				collided = true;

			// Special player check
			if (!collided)
			{
				if (player.checkCollision(x, y + offset - halfHeight, collisionType))
				{
					collided = true;
				}
				if (player.checkCollision(x, y + offset, collisionType))
				{
					collided = true;
				}
				if (player.checkCollision(x, y + offset + halfHeight, collisionType))
				{
					collided = true;
				}
			}

			return collided;
		}

		public bool hWraps()
		{
			return mapData.hWrap;
		}

		public bool vWraps()
		{
			return mapData.vWrap;
		}

		public bool wraps()
		{
			return mapData.hWrap || mapData.vWrap;
		}

		/// <summary>
		/// Brings a horizontal position into 0 up to the map width in world units by adding or
		/// subtracting whole map widths. It returns the value unchanged on maps that do not wrap.
		/// </summary>
		public int hWrapped(int value)
		{
			if (mapData.hWrap)
			{
				while (value < 0)
					value += MapWidth() * CGameGameState.TILE_SIZE * 100;
				while (value >= MapWidth() * CGameGameState.TILE_SIZE * 100)
					value -= MapWidth() * CGameGameState.TILE_SIZE * 100;
			}
			return value;
		}

		/// <summary>
		/// The vertical counterpart of hWrapped, using the map height.
		/// </summary>
		public int vWrapped(int value)
		{
			if (mapData.vWrap)
			{
				while (value < 0)
					value += MapHeight() * CGameGameState.TILE_SIZE * 100;
				while (value >= MapHeight()* CGameGameState.TILE_SIZE * 100)
					value -= MapHeight() * CGameGameState.TILE_SIZE * 100;
			}
			return value;
		}

		/// <summary>
		/// With no argument the response returns to normal.
		/// </summary>
		public void setCollisionResponse()
		{
			collisionResponse = CEntity.ECollisionResponse.eCollisionResponseNormal;
		}

		public void setCollisionResponse(CEntity.ECollisionResponse _collisionResponse)
		{
			collisionResponse = _collisionResponse;
		}

		public CEntity.ECollisionResponse getCollisionResponse()
		{
			return collisionResponse;
		}

		public int GetCollisionMaterial()
		{
			return collisionMaterial;
		}

		/// <summary>
		/// Passes straight to the player, so the player must exist when this is called.
		/// </summary>
		public void killPlayer(int x, int y)
		{
			killPlayer(x, y, CEntity.EPlayerKillType.ePlayerKillTypeNormal);
		}
		public void killPlayer(int x, int y, CEntity.EPlayerKillType killType)
		{
			player.kill(x, y, killType);
		}

		public int MapWidth()
		{
			return mapData.width;
		}

		public int MapHeight()
		{
			return mapData.height;
		}

		/// <summary>
		/// Each kill raises the chain by one, up to 5. In timed modes it takes 60 times the chain
		/// off the clock, so the third kill in a row removes 180, and shows the bonus 64 pixels
		/// above the player. The exit opens once the count reaches 0 or below.
		/// </summary>
		public void DecreaseEnemies()
		{
			enemies--;
			enemyChain++;
			if (enemyChain > 5)
				enemyChain = 5;
			if (enemies <= 0 && exit != null)
			{
				exit.open();
			}
			if (useTimer)
			{
				hud.ReduceTime(60 * enemyChain);
				hud.AddTimeReduction(GetPlayerX() / 100, GetPlayerY() / 100 - 64, enemyChain);
			}

			if (player != null)
			{
				player.PlayEnemyKillVoice();
			}
		}

		public void CancelEnemyChain()
		{
			enemyChain = 0;
		}

		/// <summary>
		/// Updates both the level's coffee count and the lifetime stat. In timed modes it takes 30
		/// off the clock and shows the popup with the value 100.
		/// </summary>
		internal void AddCoffee()
		{
			hud.Coffee += 1;
			CRuntimeState.Data.Stats.Coffees += 1;

			CAudio.Instance.PlaySound(m_SlurpSound);
			if (useTimer)
			{
				hud.ReduceTime(30);
				hud.AddTimeReduction(GetPlayerX() / 100, GetPlayerY() / 100 - 64, 100);
			}
		}

		public void setCheckingWater(bool setting)
		{
			checkingWater = setting;
		}

		public bool getCheckingWater()
		{
			return checkingWater;
		}

		/// <summary>
		/// Also creates snow, which StartMap and ClearMap use, so this must run before the first
		/// StartMap.
		/// </summary>
		private void InitialiseParticles()
		{
			particleSystem = new CParticleSystem();
			particleSystem.Load("Content/Particle/Particles.xml", contentManager);

			particleSmoke = particleSystem.FindStyle("smoke");
			particleBigSmoke = particleSystem.FindStyle("bigsmoke");
			particleExplosion = particleSystem.FindStyle("explosion");
			particleFire = particleSystem.FindStyle("fire");
			particleDoubleJump = particleSystem.FindStyle("doublejump");
			particleCoffee = particleSystem.FindStyle("coffee");
			particleLightBomb = particleSystem.FindStyle("lightbomb");
			particleAsh = particleSystem.FindStyle("ash");
			particleBulletDeath = particleSystem.FindStyle("bulletdeath");
			particleWallJump = particleSystem.FindStyle("walljump");
			particleStarBits = particleSystem.FindStyle("starbits");
			particleGlitter = particleSystem.FindStyle("glitter");
			particleCrackerSnap = particleSystem.FindStyle("crackersnap");
			particleHotBits = particleSystem.FindStyle("hotbits");
			particleSparkle = particleSystem.FindStyle("sparkle");
			particleJumpSparks = particleSystem.FindStyle("jumpsparks");

			snow = new CSnow(contentManager, 128, 64);
		}

		/// <summary>
		/// Positions arrive in world units and are divided by 100 to give particle pixels.
		/// </summary>
		public void Explosion(int x, int y)
		{
			particleSystem.AddParticle(particleExplosion, 1, x / 100, 0, y / 100, 0, 0, 0, 0, 0, 0, 0);
			particleSystem.AddParticle(particleBigSmoke, 10, x / 100, 10, y / 100, 10, 0, 2.8f, 0, 2.8f, 6, 16);

			CAudio.Instance.PlaySound(m_PopSound);
		}

		/// <summary>
		/// Adds fire particles, screen shake and controller vibration to the smaller explosion's
		/// effects.
		/// </summary>
		public void BigExplosion(int x, int y)
		{
			particleSystem.AddParticle(particleExplosion, 1, x / 100, 0, y / 100, 0, 0, 0, 0, 0, 0, 0);
			particleSystem.AddParticle(particleBigSmoke, 20, x / 100, 10, y / 100, 10, 0, 6.8f, 0, 6.8f, 10, 20);
			particleSystem.AddParticle(particleFire, 20, x / 100, 10, y / 100, 10, 0, 8, 0, 8, 0, 0);

			screenShake.Init(20, 0.5f, 7);

			CAudio.Instance.PlaySound(m_ExplosionSound);
			CInput.Instance.AddVibration(1.0f, 0.0f, 0.2f);
		}

		internal int GetPlayerX()
		{
			if (player != null)
				return player.GetX();
			return 0;
		}

		internal int GetPlayerY()
		{
			if (player != null)
				return player.GetY();
			return 0;
		}

		/// <summary>
		/// A zero xDirection puts the direction-scaled spread in the vertical argument pair;
		/// otherwise it goes in the horizontal pair. Either way the burst is ten smoke and ten ash
		/// particles.
		/// </summary>
		internal void AshParticles(int x, int y, int xDirection, int yDirection)
		{
			if (xDirection == 0)
			{
				particleSystem.AddParticle(particleBigSmoke, 10, x / 100, 8, y / 100, 8, 0, 0.4f, yDirection * 5, 5, 0, 0);
				particleSystem.AddParticle(particleAsh, 10, x / 100, 8, y / 100, 8, 0, 0.4f, yDirection * 5, 5, 0, 0);
			}
			else
			{
				particleSystem.AddParticle(particleBigSmoke, 10, x / 100, 8, y / 100, 8, xDirection * 5, 5, 0, 0.4f, 0, 0);
				particleSystem.AddParticle(particleAsh, 10, x / 100, 8, y / 100, 8, xDirection * 5, 5, 0, 0.4f, 0, 0);
			}
			CAudio.Instance.PlaySound(m_SingeSound);
		}

		/// <summary>
		/// The dialog style is 1 plus the signpost type, for example 2 for type 1. While the box is
		/// open Update stops stepping the game.
		/// </summary>
		public void StartSignpost(int textID, int type)
		{
			dialogBox.Init(textID, 1 + type, Color.White);
		}

		internal void EnablePlayerFloorCollision()
		{
			if (player != null)
				player.EnableFloorCollision();
		}

		internal void DisablePlayerFloorCollision()
		{
			if (player != null)
				player.DisableFloorCollision();
		}

		/// <summary>
		/// Entities call this during their own updates too, but the voice plays only when the call
		/// happens inside player.Update.
		/// </summary>
		internal void PlayCrackerVoice()
		{
			if (updatingPlayer)
			{
				if (player != null)
					player.PlayCrackerVoice();
			}
		}
	}
}
