/*
 * Runs the title screen and the menus reached from it. Update is a frame-by-frame state machine
 * over EState: dropped letters form the title, the player presses to continue, the letters hide,
 * the save loads, and then a layered menu appears. The string IDs of the chosen menu options set
 * the game mode, level and replay flag in the static CRuntimeState. They also pick the exitTarget
 * that is returned once the silhouette fade covers the screen. Update derives the shared
 * backgroundFade into backgroundColour. Draw renders everything into a 1280 by 720 render target
 * and then draws that target scaled to the screen.
 */
using DALRIREN.Core;
using DALRIREN.Audio;
using DALRIREN.Extras.MenuSystem;

using DALRIREN.Extras;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Text;

namespace DALRIREN.GameState
{
    class CTitleGameState : CGameState
    {
        private CFont font;

        private CSnow snow;
        private Color backgroundColour;

        /// <summary>
        /// From 0 to 1 the background goes from black to a blue, and from 1 to 2 it moves on toward
        /// white. Some states set it above 1, for example 1.8 on leaving the title and 1.2 on
        /// fading back in.
        /// </summary>
        float backgroundFade;
        /// <summary>
        /// Accumulates elapsed time only while in Title and is passed to the prompt text's Draw
        /// call.
        /// </summary>
        float pressATime;

        CDropLetters letters;
        CMenuSystem menuSystem;
        CDialogBox dialogBox;
        CSilhouette silhouette;

        /// <summary>
        /// Counted in Update calls, not elapsed time, so the letters start after 100 updates.
        /// </summary>
        private int lettersDelay = 100;
        /// <summary>
        /// Normal flow is TitleIntro, Title, TitleExit, LoadWait, MainMenu, then Exit. FadeBackIn
        /// replaces the intro when the full title is not requested, and leads to MainMenu or to the
        /// unlock state.
        /// </summary>
        private enum EState
        {
            TitleIntro,
            Title,
            TitleExit,
            LoadWait,
            MainMenu,
            Exit,
            FadeBackIn
        };

        CTitleGameState.EState state;
        /// <summary>
        /// Returned from Update once the Exit fade completes; the menu cases overwrite it before
        /// entering Exit.
        /// </summary>
        CJPSCGame.EState exitTarget = CJPSCGame.EState.game;

        bool watchForTrialEnd;


        private int m_TitleIntroMusic;
        private int m_TitleMusic;
        private int m_Beep3Sound;
        private int m_TitleLandSound;
        private int m_TitleVanishSound;

        private Texture2D m_Copyright = null;
        private Color m_CopyrightColour = Color.White;
        private float m_CopyrightFade = 0.0f;

        /// <summary>
        /// m_ReplaysFound records whether the replay list has been built. m_ReplayCheckDisplay
        /// counts down updates while the dark "checking" overlay is shown.
        /// </summary>
        private bool m_ReplaysFound = false;
        private int m_ReplayCheckDisplay = 0;

        protected override void Load()
        {
            font = new CFont(@"Content/Language/Font.xml", contentManager);

            m_Copyright = contentManager.Load<Texture2D>("Textures/Title/Copyright");

            menuSystem = new CMenuSystem(contentManager, font);

            menuSystem.ScreenWidth = 1280;
            menuSystem.ScreenHeight = 720;

            dialogBox = new CDialogBox(contentManager, font, new Vector2(640, 360));

            silhouette = new CSilhouette(contentManager);
            silhouette.ScreenWidth = 1280;
            silhouette.ScreenHeight = 720;

            backgroundColour = new Color(0, 0, 0);

            backgroundFade = 0;

            letters = new CDropLetters(contentManager.Load<Texture2D>(@"Textures\Title\Letters"));

            // The last two arguments take values 0 to 2, the same ranges as the two indices given
            // to SetColours below.
            letters.Add(224, 192, 1000, 6, 0, 0);
            letters.Add(288, 192, 1000, 10, 0, 1);
            letters.Add(352, 192, 1000, 4, 0, 2);
            letters.Add(416, 192, 1000, 9, 0, 0);
            letters.Add(480, 192, 1000, 9, 0, 1);
            letters.Add(544, 224, 1000, 17, 0, 2);
            letters.Add(256, 288, 1000, 11, 1, 0);
            letters.Add(320, 288, 1000, 7, 1, 1);
            letters.Add(352, 288, 1000, 0, 1, 2);
            letters.Add(416, 288, 1000, 15, 1, 0);
            letters.Add(480, 288, 1000, 3, 1, 1);
            letters.Add(544, 288, 1000, 10, 1, 2);
            letters.Add(608, 288, 1000, 12, 1, 0);
            letters.Add(672, 288, 1000, 8, 1, 1);
            letters.Add(192, 352, 1000, 14, 2, 2);
            letters.Add(256, 352, 1000, 0, 2, 0);
            letters.Add(320, 352, 1000, 16, 2, 1);
            letters.Add(384, 352, 1000, 2, 2, 2);
            letters.Add(448, 352, 1000, 13, 2, 0);
            letters.Add(256, 448, 1000, 1, 2, 1);
            letters.Add(320, 448, 1000, 4, 2, 2);
            letters.Add(384, 448, 1000, 12, 2, 0);
            letters.Add(448, 448, 1000, 5, 2, 1);
            letters.Add(480, 448, 1000, 13, 2, 2);
            letters.Add(544, 448, 1000, 15, 2, 0);
            letters.Add(608, 448, 1000, 8, 2, 1);
            letters.Add(704, 448, 1000, 0, 2, 2);
            letters.Add(768, 448, 1000, 13, 2, 0);
            letters.Add(832, 448, 1000, 18, 2, 1);
            letters.SetDrawOffset(104, -64);
            letters.SetOffsets(256, 128, 7);

            letters.SetColours(0, 0, new Color(255, 0, 0));
            letters.SetColours(0, 1, new Color(255, 128, 0));
            letters.SetColours(0, 2, new Color(255, 255, 0));
            letters.SetColours(1, 0, new Color(0, 255, 255));
            letters.SetColours(1, 1, new Color(0, 255, 128));
            letters.SetColours(1, 2, new Color(0, 185, 0));
            letters.SetColours(2, 0, new Color(255, 0, 0));
            letters.SetColours(2, 1, new Color(255, 255, 255));
            letters.SetColours(2, 2, new Color(0, 128, 0));


            snow = new DALRIREN.Extras.CSnow(contentManager);

            snow.Start(300, 1280, 720, false);

            // Matches the 1280 by 720 layout used for the menu, silhouette and snow, since Draw
            // renders into this target.
            C2DRenderer.instance.SetRenderTargetSize(1280, 720);

            // Skipping the intro starts with the silhouette past fully covered (1.1) and the
            // background brighter than the base blue (1.2). Both then fade back.
            if (!CRuntimeState.ShowFullTitle)
            {
                state = EState.FadeBackIn;
                silhouette.fade = 1.1f;
                backgroundFade = 1.2f;
            }
            // The flag is consumed here, so the next entry skips the intro unless the flag is set
            // again first.
            CRuntimeState.ShowFullTitle = false;

            m_TitleIntroMusic = DALRIREN.Audio.CAudio.Instance.GetMusicID("Music-TitleIntro");
            m_TitleMusic = DALRIREN.Audio.CAudio.Instance.GetMusicID("Music-Title");

            // The intro piece is passed together with the title piece, and the title piece is also
            // queued to follow.
            DALRIREN.Audio.CAudio.Instance.PlayMusic(m_TitleIntroMusic, m_TitleMusic);
            DALRIREN.Audio.CAudio.Instance.QueueMusic(m_TitleMusic);

            m_Beep3Sound = DALRIREN.Audio.CAudio.Instance.GetSoundID("Beep3");
            m_TitleLandSound = DALRIREN.Audio.CAudio.Instance.GetSoundID("TitleLand");
            m_TitleVanishSound = DALRIREN.Audio.CAudio.Instance.GetSoundID("TitleVanish");

            // Cleared so that only an explicit replay choice in the menu turns replay mode on.
            CRuntimeState.ReplayMode = false;

            // When the Jenny game is already unlocked, the replay list is built now. Otherwise
            // MainMenu builds it later, behind an overlay, if the unlock happens during this
            // session.
            if (CRuntimeState.Data.Unlocks[CRuntimeState.JennyGameUnlock])
            {
                CRuntimeState.BuildReplayListFromFiles();
                m_ReplaysFound = true;
            }
        }

        public override void Unload()
        {
            contentManager.Unload();
        }

        public override void Draw()
        {
            // The whole scene is drawn into the render target first; the target is switched off
            // below and its texture drawn with the screen transform.
            C2DRenderer.instance.ApplyRenderTarget(true);
            C2DRenderer.SetSpriteBatch(spriteBatch);
            graphics.GraphicsDevice.Clear(ClearOptions.Target, backgroundColour, 1.0f, 0);

            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);

            m_CopyrightColour.A = (byte)(m_CopyrightFade * 255);
            C2DRenderer.DrawSprite(m_Copyright, 464, 600, m_CopyrightColour);

            snow.Draw();

            letters.Draw();

            if (state == EState.Title)
            {
                font.Draw(CLanguage.Instance.GetString(0), 640, 560, 0.5f, 0.5f, pressATime);
            }

            menuSystem.Draw();

            dialogBox.Draw();
            // The silhouette is drawn after the menu and dialog, so it covers them during the exit
            // and fade-back transitions.
            if (state == EState.Exit || state == EState.FadeBackIn)
            {
                silhouette.Draw(0, 640, 360, Color.Black);
            }

            // The overlay is black with alpha 192 (about 75% opaque) and is drawn last so it
            // covers everything.
            if (m_ReplayCheckDisplay > 0)
            {
                Color col = Color.Black;
                col.A = 192;
                C2DRenderer.DrawRect(0, 0, 1280, 720, col);
                font.Draw(CLanguage.Instance.GetString(148), 640, 360, 0.5f, 0.5f);
            }

            spriteBatch.End();

            // Drawing the 1280 by 720 texture through the transform scales it to the actual
            // screen.
            C2DRenderer.instance.ApplyRenderTarget(false);
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None, mainGame.Get2DTransformVerticalMax(1280, 720));
            C2DRenderer.DrawSprite(C2DRenderer.instance.GetRenderTargetTexture(), 0, 0);
            spriteBatch.End();
        }

        public override CJPSCGame.EState Update(float elapsedTime)
        {
            snow.Update();

            if (state == EState.Title)
            {
                if (m_CopyrightFade < 1.0f)
                {
                    m_CopyrightFade += elapsedTime;
                    if (m_CopyrightFade > 1.0f)
                    {
                        m_CopyrightFade = 1.0f;
                    }
                }
            }
            else
            {
                if (m_CopyrightFade > 0.0f)
                {
                    m_CopyrightFade -= elapsedTime;
                    if (m_CopyrightFade < 0.0f)
                    {
                        m_CopyrightFade = 0.0f;
                    }
                }
            }

            // While a blocking save operation runs, the state machine does not advance and menu
            // input is ignored.
            if (CSaveSystem.Instance.IsBlockingBusy())
            {
                return CJPSCGame.EState.none;
            }

            // The dialog box is modal: until it reports Finished, no state logic runs.
            dialogBox.Update(elapsedTime);
            if (!dialogBox.Finished())
            {
                return CJPSCGame.EState.none;
            }

            switch (state)
            {
                case EState.TitleIntro:
                    if (lettersDelay > 0)
                    {
                        // Decrements once per update, so the delay depends on frame rate rather
                        // than elapsedTime.
                        lettersDelay--;
                    }
                    else
                    {
                        // Rises by 0.008 per update, so it takes 125 updates to go from 0 to the
                        // full blue at 1.
                        backgroundFade += 0.008f;
                        if (backgroundFade > 1) backgroundFade = 1;

                        // A true result moves on to Title; in Title and TitleExit the same call is
                        // reused to detect when hiding finishes.
                        if (letters.Update(elapsedTime, m_TitleLandSound, m_TitleVanishSound))
                        {
                            state = EState.Title;

                        }
                        // Pressing A jumps the background and letters to their final state at
                        // once.
                        if (CInput.Instance.AnyAButtonHit())
                        {
                            backgroundFade = 1;
                            lettersDelay = 0;
                            letters.SkipToEnd();
                            state = EState.Title;
                        }
                    }
                    break;
                case EState.Title:
                    letters.Update(elapsedTime, m_TitleLandSound, m_TitleVanishSound);
                    pressATime += elapsedTime;
                    // Only a controller that this call assigns as active moves the screen on. The
                    // background jumps to 1.8 (near white) and then fades down in TitleExit.
                    if (CInput.Instance.AssignActiveController())
                    {
                        state = EState.TitleExit;
                        backgroundFade = 1.8f;
                        letters.BeginHiding(0.75f);
                        DALRIREN.Audio.CAudio.Instance.PlaySound(m_Beep3Sound);
                    }
                    break;
                case EState.TitleExit:
                    // Falls by 0.016 per update and clamps at 0.5; from 1.8 it takes about 82
                    // updates to settle, at half the base blue.
                    backgroundFade -= 0.016f;
                    if (backgroundFade < 0.5f) backgroundFade = 0.5f;

                    if (letters.Update(elapsedTime, m_TitleLandSound, m_TitleVanishSound))
                    {
                        state = EState.LoadWait;
                        // The load starts only after the letters have finished hiding; LoadWait
                        // then polls until the save system is no longer busy.
                        CSaveSystem.Instance.BeginLoad();
                    }

                    break;
                case EState.LoadWait:
                    if (!CSaveSystem.Instance.IsBusy())
                    {
                        // Order matters: an unset screen scale goes to screen sizing first, then
                        // any pending unlock messages, and only then to the menu.
                        if (CRuntimeState.Data.ScreenScale == 0)
                        {
                            state = EState.Exit;
                            exitTarget = CJPSCGame.EState.screensize;
                        }
                        else if (CRuntimeState.AreUnlockMessagesPending())
                        {
                            state = EState.Exit;
                            exitTarget = CJPSCGame.EState.unlock;
                        }
                        else
                        {
                            state = EState.MainMenu;
                            PopulateMainMenu();
                        }
                    }
                    break;
                case EState.MainMenu:
                    if (m_ReplayCheckDisplay > 0)
                    {
                        // The count runs from 100; the replay list is rebuilt when it reaches 1.
                        // The overlay has therefore been drawn for earlier frames before the
                        // rebuild, and the menu resumes once the count reaches 0.
                        m_ReplayCheckDisplay--;
                        if (m_ReplayCheckDisplay == 1)
                        {
                            CRuntimeState.BuildReplayListFromFiles();
                        }
                    }

                    if (!m_ReplaysFound)
                    {
                        // The Jenny game being unlocked after load triggers the overlay and a
                        // rebuild of the replay list.
                        if (CRuntimeState.Data.Unlocks[CRuntimeState.JennyGameUnlock])
                        {
                            m_ReplaysFound = true;
                            m_ReplayCheckDisplay = 100;
                        }
                    }

                    if (m_ReplayCheckDisplay <= 0)
                    {
                        // Continues the fade from wherever TitleExit or FadeBackIn left it, down
                        // to the 0.5 floor.
                        backgroundFade -= 0.016f;
                        if (backgroundFade < 0.5f) backgroundFade = 0.5f;
                        menuSystem.Update(elapsedTime);
                        // The IDs here match the string IDs passed to CMenuItem in the Populate
                        // methods.
                        switch (menuSystem.ChosenOptionID())
                        {
                            case "Johnny":
                                CRuntimeState.GameMode = CRuntimeState.EGameMode.Johnny;

                                // With no progress past the first level, Johnny starts level 0
                                // directly instead of showing a one-row level select.
                                if (CRuntimeState.Data.JohnnyMaxLevel == 0)
                                {
                                    CRuntimeState.Level = 0;
                                    state = EState.Exit;
                                    exitTarget = CJPSCGame.EState.game;
                                    DALRIREN.Audio.CAudio.Instance.StopMusic();
                                }
                                else
                                {
                                    PopulateLevelSelect(0);
                                }
                                break;
                            case "JennyTraining":
                                PopulateLevelSelect(1);
                                CRuntimeState.GameMode = CRuntimeState.EGameMode.JennyTraining;
                                break;
                            case "Jenny":
                                PopulateLevelSelect(2);
                                CRuntimeState.GameMode = CRuntimeState.EGameMode.Jenny;
                                break;
                            case "Options":
                                PopulateOptions();
                                break;
                            case "HowToPlay":
                                PopulateHowToPlay();
                                break;
                            case "Buy":
                                // Buy stays on the current layer, so the choice is cleared here
                                // after the optional message.
                                if (!CJPSCGame.Instance.CanPlayerBuyGame())
                                {
                                    dialogBox.Init(63, 0, Color.Red);
                                }
                                menuSystem.ClearChosen();
                                break;
                            case "Exit":
                                state = EState.Exit;
                                exitTarget = CJPSCGame.EState.quit;
                                DALRIREN.Audio.CAudio.Instance.StopMusic();
                                break;
                            case "Level":
                                CMenuItemLevel chosen = (CMenuItemLevel)menuSystem.GetChosenOption();
                                // Menu rows carry 1-based level numbers, while CRuntimeState.Level
                                // is 0-based.
                                CRuntimeState.Level = chosen.Level - 1;
                                // The play-or-replay layer appears only in Jenny mode for a level
                                // that has a replay; every other case starts the level at once.
                                if ((CRuntimeState.GetLevelHasReplay(chosen.Level - 1)) && (CRuntimeState.GameMode == CRuntimeState.EGameMode.Jenny))
                                {
                                    PopulatePlayReplay();
                                }
                                else
                                {
                                    state = EState.Exit;
                                    exitTarget = CJPSCGame.EState.game;
                                    DALRIREN.Audio.CAudio.Instance.StopMusic();
                                }
                                break;
                            case "TTPlay":
                                state = EState.Exit;
                                exitTarget = CJPSCGame.EState.game;
                                DALRIREN.Audio.CAudio.Instance.StopMusic();
                                // The next two cases differ only in the replay flag that the game
                                // state reads.
                                CRuntimeState.ReplayMode = false;
                                break;
                            case "TTReplay":
                                state = EState.Exit;
                                exitTarget = CJPSCGame.EState.game;
                                DALRIREN.Audio.CAudio.Instance.StopMusic();
                                CRuntimeState.ReplayMode = true;
                                break;
                            case "Language":
                                PopulateLanguage();
                                break;
                            // Unlike starting a game or quitting, these exits leave the music
                            // playing.
                            case "ScreenSize":
                                state = EState.Exit;
                                exitTarget = CJPSCGame.EState.screensize;
                                break;
                            case "Save":
                                menuSystem.ClearChosen();
                                CSaveSystem.Instance.BeginSaveFresh();
                                break;
                            case "Stats":
                                state = EState.Exit;
                                exitTarget = CJPSCGame.EState.stats;
                                break;
                            case "Back":
                                menuSystem.ExitLayer();
                                break;
                            case "English":
                                // After reloading the language, the language layer is popped and
                                // every remaining item refreshes its text.
                                CLanguage.Instance.Load(CLanguage.Language.English);
                                menuSystem.ExitLayer();
                                menuSystem.RefreshAllText();
                                break;
                            case "German":
                                CLanguage.Instance.Load(CLanguage.Language.German);
                                menuSystem.ExitLayer();
                                menuSystem.RefreshAllText();
                                break;
                            default:
                                break;
                        }

                        // This check runs on every menu update while only the main layer is open,
                        // not just on the update where a layer was left.
                        if (menuSystem.LayerCount() == 1)   //ie, if we exited the last layer, save out
                        {
                            CRuntimeState.StartSaveIfNecessary(true);
                        }
                    }

                    break;
                case EState.Exit:
                    // The menu keeps updating during the exit fade, and the target is returned
                    // once the silhouette fade reaches 1.
                    menuSystem.Update(elapsedTime);
                    silhouette.fade += elapsedTime;
                    if (silhouette.fade >= 1)
                    {
                        return (exitTarget);
                    }
                    break;
                case EState.FadeBackIn:
                    // Pending unlock messages take priority over finishing the fade back in.
                    if (CRuntimeState.AreUnlockMessagesPending())
                    {
                        return CJPSCGame.EState.unlock;
                    }
                    silhouette.fade -= elapsedTime;
                    if (silhouette.fade <= 0)
                    {
                        state = EState.MainMenu;
                        PopulateMainMenu();
                    }
                    break;
            }

            // Below 1 the colour scales from black to (107, 155, 201); for example 0.5 gives (53,
            // 77, 100). From 1 up it moves toward white; for example 1.8 gives (225, 235, 244). At
            // 2 it reaches (255, 255, 255).
            if (backgroundFade < 1f)
            {
                backgroundColour.R = (byte)(backgroundFade * 107f);
                backgroundColour.G = (byte)(backgroundFade * 155f);
                backgroundColour.B = (byte)(backgroundFade * 201f);
            }
            else
            {
                backgroundColour.R = (byte)(107 + (backgroundFade - 1) * 148);
                backgroundColour.G = (byte)(155 + (backgroundFade - 1) * 100);
                backgroundColour.B = (byte)(201 + (backgroundFade - 1) * 54);
            }

            return CJPSCGame.EState.none;
        }

        /// <summary>
        /// The Johnny option uses a different label once Jenny training is unlocked, but it always
        /// carries the same "Johnny" ID.
        /// </summary>
        void PopulateMainMenu()
        {
            menuSystem.PushLayer(false);
            if (CRuntimeState.Data.Unlocks[CRuntimeState.JennyTrainingUnlock])
            {
                menuSystem.AddOption(new CMenuItem((int)CString.Main_Menu.JOHNNY, "Johnny", (int)CString.TT_Help_Menu.Johnny));
                menuSystem.AddOption(new CMenuItem((int)CString.Main_Menu.JENNYTRAINING, "JennyTraining", (int)CString.TT_Help_Menu.Jenny));
            }
            else
            {
                menuSystem.AddOption(new CMenuItem((int)CString.Main_Menu.JOHNNYGAME, "Johnny", (int)CString.TT_Help_Menu.Johnny));
            }
            if (CRuntimeState.Data.Unlocks[CRuntimeState.JennyGameUnlock])
            {
                menuSystem.AddOption(new CMenuItem((int)CString.Main_Menu.JENNYFULL, "Jenny", (int)CString.TT_Help_Menu.Versus));
            }

            menuSystem.AddOption(new CMenuItem((int)CString.Main_Menu.OPTIONS, "Options", (int)CString.TT_Help_Menu.Options));
            menuSystem.AddOption(new CMenuItem((int)CString.Main_Menu.HOW_TO_PLAY, "HowToPlay", (int)CString.TT_Help_Menu.Three_Goals));

            menuSystem.AddOption(new CMenuItem((int)CString.Main_Menu.QUIT, "Exit", (int)CString.TT_Help_Menu.Quit));
            menuSystem.FinaliseLayer();
        }

        void PopulateHowToPlay()
        {
            menuSystem.PushLayer(true);
            menuSystem.AddOption(new CMenuItemHowToPlay());
            menuSystem.FinaliseLayer();
        }

        /// <summary>
        /// The Stats option appears only after Jenny training is unlocked.
        /// </summary>
        void PopulateOptions()
        {
            menuSystem.PushLayer(true);
            menuSystem.AddOption(new CMenuItemVolume((int)CString.Options_Menu.MUSIC_VOLUME, 1, (int)CString.TT_Help_Menu.Music_Volume));
            menuSystem.AddOption(new CMenuItemVolume((int)CString.Options_Menu.SOUND_VOLUME, 0, (int)CString.TT_Help_Menu.Sound_Volume));
            menuSystem.AddOption(new CMenuItemVolume((int)CString.Options_Menu.SPEECH_VOLUME, 3, (int)CString.TT_Help_Menu.Speech_Volume));
            menuSystem.AddOption(new CMenuItemVolume((int)CString.Options_Menu.VIBRATION_STRENGTH, 2, (int)CString.TT_Help_Menu.Vibration_Strength));
            menuSystem.AddOption(new CMenuItem((int)CString.Options_Menu.SCREEN_SIZE, "ScreenSize", (int)CString.TT_Help_Menu.ScreenSize));
            menuSystem.AddOption(new CMenuItem((int)CString.Options_Menu.SAVE, "Save", (int)CString.TT_Help_Menu.Save));
            if (CRuntimeState.Data.Unlocks[CRuntimeState.JennyTrainingUnlock])
            {
                menuSystem.AddOption(new CMenuItem((int)CString.Options_Menu.STATS, "Stats", (int)CString.TT_Help_Menu.Stats));
            }
            // Back carries no help string, unlike the other options.
            menuSystem.AddOption(new CMenuItem((int)CString.Main_Menu.BACK, "Back"));
            menuSystem.FinaliseLayer();
        }

        void PopulateLanguage()
        {
            menuSystem.PushLayer(true);
            menuSystem.AddOption(new CMenuItem((int)CString.Options_Menu.LANGUAGE_ENGLISH, "English"));
            menuSystem.AddOption(new CMenuItem((int)CString.Options_Menu.LANGUAGE_GERMAN, "German"));
            menuSystem.AddOption(new CMenuItem((int)CString.Main_Menu.BACK, "Back"));
            menuSystem.FinaliseLayer();
        }

        void PopulatePlayReplay()
        {
            menuSystem.PushLayer(true);
            menuSystem.AddOption(new CMenuItem((int)CString.Level_Select_Menu.TIME_TRIAL_PLAY, "TTPlay"));
            menuSystem.AddOption(new CMenuItem((int)CString.Level_Select_Menu.TIME_TRIAL_REPLAY, "TTReplay"));
            menuSystem.FinaliseLayer();
        }

        /// <summary>
        /// The game argument is 0 for Johnny, 1 for Jenny training and 2 for Jenny. Each loop adds
        /// rows for levels 0 up to and including the saved maximum.
        /// </summary>
        void PopulateLevelSelect(int game)
        {
            menuSystem.PushLayer(true);
            int lastLevel;
            int rowIndex, i, s, lastPlayedRow;
            string l;
            switch (game)
            {
                case 0: //Johnny
                    lastLevel = CRuntimeState.Data.JohnnyMaxLevel;
                    for (i = 0; i <= lastLevel; i++)
                    {
                        menuSystem.AddOption(new CMenuItemLevel(i + 1,
                                                                CRuntimeState.Data.BestLives[i],
                                                                CRuntimeState.Data.BestCoffees[i],
                                                                CRuntimeState.NotSet,
                                                                "Level", false));
                    }
                    // Johnny and training rows map one to one onto levels, so the last played
                    // level index can be used directly as the selected row.
                    menuSystem.SetSelected(CRuntimeState.JohnnyLastPlayedLevel);
                    menuSystem.SetLayerWidth(860);
                    break;
                case 1: //Jenny training
                    for (i = 0; i <= CRuntimeState.Data.JennyTrainingMaxLevel; i++)
                    {
                        menuSystem.AddOption(new CMenuItemLevel(i + 1,
                                                                -1, 
                                                                -1,
                                                                CRuntimeState.NotSet,
                                                                "Level", false));
                    }
                    menuSystem.SetSelected(CRuntimeState.JennyTrainingLastPlayedLevel);
                    menuSystem.SetLayerWidth(390);
                    break;
                case 2: //Jenny
                    rowIndex = -1;
                    lastPlayedRow = 0;
                    // Jenny items are interleaved with labels, so rowIndex counts all items to map
                    // the last played level onto a menu row.
                    for (i = 0; i <= CRuntimeState.Data.JennyMaxLevel; i++)
                    {
                        rowIndex++;
                        menuSystem.AddOption(new CMenuItemLevel(i + 1,
                                                                -1,
                                                                -1,
                                                                CRuntimeState.Data.BestTimes[i],
                                                                "Level",
                                                                CRuntimeState.GetLevelHasReplay(i)));
                
                        // Keeps the row of the highest listed level not above the last played one.
                        // For example, with last played 5, levels 0 to 4 use rows 0 to 4, the A
                        // label uses row 5, and level 5 lands on row 6.
                        if (i <= CRuntimeState.JennyLastPlayedLevel)
                        {
                            lastPlayedRow = rowIndex;
                        }

                        // After every fifth level, a section label shows the summed best times of
                        // those five levels; unset times add nothing.
                        if (((i + 1) % 5) == 0)
                        {
                            s = 0; 
                            for (int j = 0; j < 5; j++)
                            {
                                if (CRuntimeState.Data.BestTimes[i - j] != CRuntimeState.NotSet)
                                {
                                    s += CRuntimeState.Data.BestTimes[i - j];
                                }
                            }
                            // Section letters follow the level count: i = 4 gives 'A' and i = 9
                            // gives 'B'.
                            l = new string((char)('A' + ((i + 1) / 5) - 1), 1);
                            rowIndex++;
                            menuSystem.AddOption(new CMenuItemLabel(String.Format(CLanguage.Instance.GetString((int)CString.Level_Select_Menu.SECTION_COMPLETE_SUFFIX), l),
                                                                    DALRIREN.GameState.Game.CHUD.TimeFormat(s)));
                        }

                        // The whole-game total appears only once the list reaches the last level;
                        // if the maximum level is lower, the total is never added.
                        if (i == CRuntimeState.NumLevels - 1)
                        {
                            int t = 0;
                            for (int j = 0; j < CRuntimeState.NumLevels; j++)
                            {
                                if (CRuntimeState.Data.BestTimes[j] != CRuntimeState.NotSet)
                                {
                                    t += CRuntimeState.Data.BestTimes[j];
                                }
                            }
                            rowIndex++;
                            menuSystem.AddOption(new CMenuItemLabel(CLanguage.Instance.GetString((int)CString.Level_Select_Menu.GAME_COMPLETE),
                                                                    DALRIREN.GameState.Game.CHUD.TimeFormat(t)));
                        }
                    }
                    menuSystem.SetSelected(lastPlayedRow);
                    menuSystem.SetLayerWidth(800);
                    break;
            }

            menuSystem.FinaliseLayer();
        }


    }
}
