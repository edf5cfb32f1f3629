/*
 * Runs saving and loading as a small state machine that Update steps once per frame, shows a save
 * icon while a save runs, and raises yes/no menu prompts when a save or load fails or needs
 * confirming. BeginSave, BeginSaveFresh and BeginLoad only mark work as pending. Update then moves
 * from None to DoAction, where a save runs on a background thread and a load runs on the game
 * thread inside Update. The worker thread reports back by setting m_SaveComplete or m_State, and
 * Update reads these on later frames. A failure moves to the error prompt, whose answer either
 * retries the work or gives it up by marking both operations complete. The state file and the
 * per-level replay files are kept in a Save folder next to the executing assembly.
 */
using System;
using System.Text;
using System.Reflection;
using System.IO;
using System.Threading;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using DALRIREN.Extras.MenuSystem;
using DALRIREN.GameState;
using DALRIRENRebirth.Extras;

namespace DALRIREN.Core
{
    /// <summary>
    /// The fields below are shared between the game thread and the save worker thread, which sets
    /// m_SaveComplete or m_State when it ends.
    /// </summary>
    class CSaveSystem
    {
        /// <summary>
        /// Each Start state builds its menu during one Update call and then moves to its Confirm
        /// state, which polls that menu on every later frame; DoAction performs the pending save or
        /// load.
        /// </summary>
        enum EState
        {
            None,
            StartConfirmCancel,
            ConfirmCancel,
            StartConfirmError,
            ConfirmError,
            DoAction
        };

        /// <summary>
        /// Set by the constructor, so it refers to the most recently constructed save system.
        /// </summary>
        public static CSaveSystem Instance;

        private ContentManager m_ContentManager;
        private CFont m_Font;
        private Texture2D m_SaveIcon;
        private CMenuSystem m_MenuSystem;
        /// <summary>
        /// Replay written by the running save, and the level number that goes into its file name;
        /// when the replay is null, only the state file is written.
        /// </summary>
        private CReplay m_ReplayToSave;
        private int m_ReplayLevelNumber;
        /// <summary>
        /// Replay and level for a save requested while another was running, used once m_QueuedSave
        /// is set and that save completes.
        /// </summary>
        private CReplay m_QueuedReplay;
        private int m_QueuedReplayLevelNumber;
        private bool m_QueuedSave;
        private bool m_StartSignIn;
        private int m_SignInWaitTimer;
        /// <summary>
        /// Advances by 0.02 on every Update and is passed to the font when the save text is drawn.
        /// </summary>
        private float m_TextTimer;
        /// <summary>
        /// Update calls left before the save icon hides; counted down once per Update, so the icon
        /// stays up for at least 120 calls even when the save ends at once.
        /// </summary>
        private int m_SaveDisplayTimer;
        /// <summary>
        /// Ensures UpdateDoSave starts only one worker thread each time DoAction is entered.
        /// </summary>
        private bool m_ThreadStarted;
        /// <summary>
        /// Set when the player confirms a cancel; BeginSave and BeginLoad do nothing until
        /// BeginSaveFresh clears it.
        /// </summary>
        private bool m_SaveCancelled;
        /// <summary>
        /// Alpha of the dark overlay, kept between 0 and 0.8.
        /// </summary>
        private float m_Fade;

        private EState m_State;

        /// <summary>
        /// Both flags start true, so the system stays idle until a Begin call clears one of them.
        /// </summary>
        private bool m_SaveComplete = true;
        private bool m_LoadComplete = true;

        /// <summary>
        /// One colour is reused on every draw, and only its alpha is rewritten.
        /// </summary>
        Color m_FadeColour = Color.Black;

        /// <summary>
        /// Creates its own content manager, font, icon and menu, and sizes the menu to the fixed
        /// 1280x720 space that Draw also uses.
        /// </summary>
        public CSaveSystem()
        {
            Instance = this;

            m_ContentManager = new ContentManager( CJPSCGame.Instance.Services, "Content" );
            m_Font = new CFont( "Content/Language/Font.xml", m_ContentManager );
            m_SaveIcon = m_ContentManager.Load<Texture2D>( "Textures/HUD/Save" );
            m_MenuSystem = new CMenuSystem( m_ContentManager, m_Font );
            m_MenuSystem.ScreenWidth = 1280;
            m_MenuSystem.ScreenHeight = 720;
        }

        /// <summary>
        /// True while a save or a load is pending, including while one of the prompts waits for an
        /// answer.
        /// </summary>
        public bool IsBusy( )
        {
            return !m_SaveComplete || !m_LoadComplete;
        }

        public bool IsBlockingBusy( )
        {
            if( m_SaveComplete && m_LoadComplete )
                return false;

            // The game is only blocked while the cancel-confirmation or error prompt is up; a save
            // or load running in the background is not blocking.
            return ( !m_SaveComplete || !m_LoadComplete ) && ( m_State == EState.ConfirmCancel || m_State == EState.ConfirmError );
        }

        /// <summary>
        /// Saves state only; the level number 0 is never used, because the replay is null.
        /// </summary>
        public void BeginSave( )
        {
            BeginSave( null, 0 );
        }

        public void BeginSave( CReplay saveReplay, int replayLevel )
        {
            // Once a cancel has been confirmed, saves are ignored until BeginSaveFresh is called.
            if( m_SaveCancelled )
                return;

            // If a save is already running, this one is queued and started once the current one
            // finishes, with its own replay and level; the running save keeps its own. Only the
            // newest queued replay and level are kept.
            if( m_SaveComplete )
            {
                m_ReplayToSave = saveReplay;
                m_ReplayLevelNumber = replayLevel;
                // The last save's worker has ended, so a new one is started even when Update has
                // not yet gone back to None.
                m_ThreadStarted = false;
                m_SaveComplete = false;
                m_TextTimer = 0.0f;
                m_SaveDisplayTimer = 120;
                m_QueuedSave = false;
            }
            else
            {
                m_QueuedReplay = saveReplay;
                m_QueuedReplayLevelNumber = replayLevel;
                m_QueuedSave = true;
            }
        }

        /// <summary>
        /// Clears the cancel flag and starts a save of state only, but only when no save is
        /// running; unlike BeginSave it does not queue, so a call made during a save does nothing.
        /// </summary>
        public void BeginSaveFresh( )
        {
            if( m_SaveComplete )
            {
                m_SaveCancelled = false;
                // A fresh save writes no replay, so an earlier one's buffer is not written again.
                m_ReplayToSave = null;
                m_ThreadStarted = false;
                m_SaveComplete = false;
                m_TextTimer = 0.0f;
                m_SaveDisplayTimer = 120;
                m_QueuedSave = false;
            }
        }

        /// <summary>
        /// Only marks the load as pending; the file is read later in UpdateDoLoad.
        /// </summary>
        public void BeginLoad( )
        {
            if( m_SaveCancelled )
                return;

            m_LoadComplete = false;
        }

        /// <summary>
        /// Call once per frame: it advances the timers, steps the state machine while work is
        /// pending, and otherwise returns to None and starts any queued save.
        /// </summary>
        public void Update( )
        {
            m_TextTimer += 0.02f;
            if( m_SaveDisplayTimer > 0 )
                m_SaveDisplayTimer--;

            if( !m_SaveComplete || !m_LoadComplete )
            {
                switch( m_State )
                {
                    // None lasts for one Update only, so work starts on the frame after a Begin
                    // call.
                    case EState.None:
                    {
                        m_State = EState.DoAction;
                        m_ThreadStarted = false;

                        break;
                    }
                    case EState.StartConfirmCancel:
                    {
                        UpdateStartConfirmCancel( );
                        break;
                    }
                    case EState.ConfirmCancel:
                    {
                        UpdateConfirmCancel( );
                        break;
                    }
                    case EState.StartConfirmError:
                    {
                        UpdateStartConfirmError( );
                        break;
                    }
                    case EState.ConfirmError:
                    {
                        UpdateConfirmError( );
                        break;
                    }
                    // A pending save is handled before a pending load, so the load runs only after
                    // the save has completed.
                    case EState.DoAction:
                    {
                        if( !m_SaveComplete )
                            UpdateDoSave( );
                        else
                            UpdateDoLoad( );

                        break;
                    }
                }
            }
            else
            {
                m_State = EState.None;

                // if we have queued a save, make it happen now.
                if( m_QueuedSave )
                {
                    // m_SaveComplete is true at this point, so BeginSave starts the queued save at
                    // once and clears m_QueuedSave. After a confirmed cancel it returns early
                    // instead, and the queued save is not started.
                    BeginSave( m_QueuedReplay, m_QueuedReplayLevelNumber );
                }
            }

            // The overlay rises by 0.025 per frame while the cancel prompt is up, taking 32 frames
            // to go from 0 to 0.8, and falls back at the same rate otherwise.
            if( m_State == EState.ConfirmCancel )
            {
                m_Fade += 0.025f;
                if( m_Fade > 0.8f ) m_Fade = 0.8f;
            }
            else
            {
                m_Fade -= 0.025f;
                if( m_Fade < 0.0f ) m_Fade = 0.0f;
            }

            // The menu is advanced by a fixed step of about 1/60 second, whatever the real frame
            // time is.
            m_MenuSystem.Update( 0.01666f );
        }

        /// <summary>
        /// Uses its own Begin and End on the given sprite batch, with a 1280x720 virtual transform.
        /// </summary>
        public void Draw( SpriteBatch spriteBatch )
        {
            spriteBatch.Begin( SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None, CJPSCGame.Instance.Get2DTransformVerticalMax( 1280.0f, 720.0f ) );
            C2DRenderer.SetSpriteBatch( spriteBatch );

            // The icon is shown while a save runs and afterwards until the display timer runs out.
            if( !m_SaveComplete || m_SaveDisplayTimer > 0 )
            {
                // aspectScale compares the screen's aspect ratio to 16:9, so that the save icon stays
                // 576 units left of centre in the scaled space.
                float aspectScale = (float)C2DRenderer.ScreenWidth / (float)C2DRenderer.ScreenHeight;
                aspectScale /= ( 1280.0f / 720.0f );
                // On a 16:9 screen aspectScale is 1, so x is 64; on a 4:3 screen aspectScale is
                // 1.333/1.778 = 0.75, so x = 640 - 432 = 208.
                float x = 640.0f - 576.0f * aspectScale;
                C2DRenderer.DrawSprite( m_SaveIcon, x, 550 );
                // The text is drawn 128 units to the right of the icon.
                m_Font.Draw( CLanguage.Instance.GetString( 62 ), (int)x + 128, 590, 0.0f, 0.0f, m_TextTimer );
            }

            if( m_Fade > 0.0f )
            {
                // An m_Fade of 0.8 gives an alpha of 204.
                m_FadeColour.A = (byte)( m_Fade * 255.0f );
                C2DRenderer.DrawRect( 0.0f, 0.0f, 1280.0f, 720.0f, m_FadeColour );
            }

            // The menu is drawn last, so any prompt appears on top of the overlay.
            m_MenuSystem.Draw( );

            spriteBatch.End( );
        }

        /// <summary>
        /// Builds the yes/no prompt. Its heading string depends on whether a load is pending
        /// (m_SaveComplete true) or a save is pending.
        /// </summary>
        private void UpdateStartConfirmCancel( )
        {
            m_MenuSystem.ClearAll( );
            m_MenuSystem.PushLayer( false, m_SaveComplete ? 59 : 58 );
            m_MenuSystem.AddOption( new CMenuItem( 60, "yes" ) );
            m_MenuSystem.AddOption( new CMenuItem( 61, "no" ) );
            m_MenuSystem.FinaliseLayer( );
            m_State = EState.ConfirmCancel;
        }

        /// <summary>
        /// ChosenOptionID returns null until the player picks an option, so the prompt stays up.
        /// </summary>
        private void UpdateConfirmCancel( )
        {
            String option = m_MenuSystem.ChosenOptionID( );
            if( option != null )
            {
                switch( option )
                {
                    // Gives up: both flags are marked complete so the next Update returns to None,
                    // and m_SaveCancelled blocks further saves and loads.
                    case "yes":
                    {
                        m_MenuSystem.ExitLayer( );
                        m_SaveComplete = true;
                        m_LoadComplete = true;
                        m_SaveCancelled = true;
                        break;
                    }
                    case "no":
                    {
                        m_MenuSystem.ExitLayer( );
                        // Resumes the work; clearing m_ThreadStarted lets UpdateDoSave start a new
                        // worker.
                        m_State = EState.DoAction;
                        m_ThreadStarted = false;
                        break;
                    }
                }
            }
        }

        private void UpdateStartConfirmError( )
        {
            m_MenuSystem.ClearAll( );
            m_MenuSystem.PushLayer( false, m_SaveComplete ? 149 : 150 );
            m_MenuSystem.AddOption( new CMenuItem( 60, "yes" ) );
            m_MenuSystem.AddOption( new CMenuItem( 61, "no" ) );
            m_MenuSystem.FinaliseLayer( );
            m_State = EState.ConfirmError;
        }

        /// <summary>
        /// Here "yes" retries and "no" gives up. Giving up does not set m_SaveCancelled, so later
        /// saves still run.
        /// </summary>
        private void UpdateConfirmError( )
        {
            String option = m_MenuSystem.ChosenOptionID( );
            if( option != null )
            {
                switch( option )
                {
                    case "no":
                    {
                        m_MenuSystem.ExitLayer( );
                        m_SaveComplete = true;
                        m_LoadComplete = true;
                        break;
                    }
                    case "yes":
                    {
                        m_MenuSystem.ExitLayer( );
                        m_State = EState.DoAction;
                        m_ThreadStarted = false;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Starts at most one worker for each entry into DoAction; Update sees the result on a
        /// later frame through m_SaveComplete or m_State.
        /// </summary>
        private void UpdateDoSave( )
        {
            if( !m_ThreadStarted )
            {
                Thread thread = new Thread( DoSave );
                thread.Start( );

                m_ThreadStarted = true;
            }
        }

        /// <summary>
        /// Runs on the worker thread. It writes the state file, then the replay if one is set, and
        /// marks the save complete only when every write succeeds. Any exception leaves
        /// m_SaveComplete false and switches to the error prompt.
        /// </summary>
        private void DoSave( )
        {
            string location = System.IO.Path.GetDirectoryName( Assembly.GetExecutingAssembly( ).Location );
            location = System.IO.Path.Combine( location, "Save" );

            try
            {
                string filePath = System.IO.Path.Combine( location, "save.sav" );
                // FileMode.Create replaces any earlier save file. The stream is disposed even when
                // writing throws, so a retry can open the file again.
                using( FileStream fs = System.IO.File.Open( filePath, FileMode.Create, FileAccess.Write ) )
                {
                    if( fs != null )
                    {
                        CRuntimeState.Save( fs );
                    }
                }

                if( m_ReplayToSave != null )
                {
                    // For example, level 3 is written to "3Replay.rep".
                    filePath = System.IO.Path.Combine( location, m_ReplayLevelNumber.ToString( ) + "Replay.rep" );
                    using( FileStream fs = System.IO.File.Open( filePath, FileMode.Create, FileAccess.Write ) )
                    {
                        if( fs != null )
                        {
                            m_ReplayToSave.Save( fs );
                        }
                    }
                }

                m_SaveComplete = true;
            }
            catch
            {
                m_State = EState.StartConfirmError;
                return;
            }
        }

        /// <summary>
        /// Runs on the game thread within a single Update call. A missing save file counts as
        /// success, and no state is loaded.
        /// </summary>
        void UpdateDoLoad( )
        {
            string location = System.IO.Path.GetDirectoryName( Assembly.GetExecutingAssembly( ).Location );
            location = System.IO.Path.Combine( location, "Save" );

            try
            {
                string filePath = System.IO.Path.Combine( location, "save.sav" );
                if( System.IO.File.Exists( filePath ) )
                {
                    // Disposed even when Load throws, so a retry can open the file again.
                    using( FileStream fs = System.IO.File.Open( filePath, FileMode.Open, FileAccess.Read ) )
                    {
                        CRuntimeState.Load( fs );
                    }
                }

                m_LoadComplete = true;
            }
            catch
            {
                m_State = EState.StartConfirmError;
                return;
            }
        }

        /// <summary>
        /// Fills the first numLevels entries, so hasReplay must hold at least that many. Any
        /// exception marks every level as having no replay.
        /// </summary>
        internal void CheckReplayExistence( ref bool[] hasReplay, int numLevels )
        {
            string location = System.IO.Path.GetDirectoryName( Assembly.GetExecutingAssembly( ).Location );
            location = System.IO.Path.Combine( location, "Save" );

            try
            {
                for( int a = 0; a < numLevels; a++ )
                {
                    string filePath = System.IO.Path.Combine( location, a.ToString( ) + "Replay.rep" );
                    hasReplay[a] = System.IO.File.Exists( filePath );
                }
            }
            catch
            {
                for( int a = 0; a < numLevels; a++ )
                {
                    hasReplay[a] = false;
                }
            }
        }

        /// <summary>
        /// Returns true only when the replay file exists and replay.Load returns without throwing.
        /// A missing file or any exception returns false.
        /// </summary>
        internal bool LoadReplay( CReplay replay, int level )
        {
            string location = System.IO.Path.GetDirectoryName( Assembly.GetExecutingAssembly( ).Location );
            location = System.IO.Path.Combine( location, "Save" );

            bool loaded = false;
            try
            {
                string filePath = System.IO.Path.Combine( location, level.ToString( ) + "Replay.rep" );
                if( System.IO.File.Exists( filePath ) )
                {
                    // Disposed even when Load throws, so the replay can be saved over later.
                    using( FileStream fs = System.IO.File.Open( filePath, FileMode.Open, FileAccess.Read ) )
                    {
                        if( fs != null )
                        {
                            replay.Load( fs );
                            loaded = true;
                        }
                    }
                }

                return loaded;
            }
            catch
            {
                return false;
            }
        }
    }
}
