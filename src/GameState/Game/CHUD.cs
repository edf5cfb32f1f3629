/*
 * Holds and draws the in-game HUD: the coffee count, the lives, the level number and, in the timed
 * modes, a running timer with an optional best time. Update is called once per frame with the
 * player's position. It animates the level icon, the slide of the extra-life pickup, the timer, a
 * pool of floating time-reduction texts, and two top panels that rise out of the way when the
 * player nears the top-left or top-right corner. The value set through Mode decides what the left
 * panel shows and whether coffee can be exchanged for lives.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;
using DALRIREN.Core;
using Microsoft.Xna.Framework.Graphics;
using DALRIREN.Audio;

namespace DALRIREN.GameState.Game
{
    public class CHUD
    {
        /// <summary>
        /// Normal shows coffee and lives; Time and TimeReplay count time while the timer runs and
        /// use different icons; Simple draws no left panel and has no per-frame mode logic.
        /// </summary>
        public enum EMode
        {
            Normal,
            Simple,
            Time,
            TimeReplay
        }

        public static CHUD Instance;

        private CFont font;
        private Texture2D iconsTexture;
        private Texture2D levelTexture;
        private Texture2D livesGetTexture;

        /// <summary>
        /// levelStartCoffee holds the coffee left after the last ConsumeCoffee call, and
        /// RestoreLevelStartCoffee puts it back.
        /// </summary>
        private int coffee;
        private int levelStartCoffee;
        private int lives;
        private int level;
        /// <summary>
        /// Counted in Update calls; TimeFormat treats 60 of them as one second.
        /// </summary>
        private int time;
        private int bestTime;
        private bool timerActive;
        /// <summary>
        /// Width of the HUD, used to right-align the level number and to find the right corner; the
        /// default is 1280.
        /// </summary>
        private int width;

        /// <summary>
        /// levelFrame runs from 100 to 399 or from 400 to 699 while animating and is 0 when idle;
        /// Draw uses levelFrame / 100 as the sprite cell.
        /// </summary>
        private int levelAnimTimer;
        private int levelFrame;
        private int levelAnimCycle;

        /// <summary>
        /// Lives gained by the last exchange; while it is above 0 the pickup image is drawn and
        /// animated.
        /// </summary>
        private int livesGot;
        private float livesGetX;
        private float livesGetXV;
        private int livesGetAnim;

        /// <summary>
        /// A fixed pool of popups reused by AddTimeReduction.
        /// </summary>
        private List<CTimeReduction> timeReductions = new List<CTimeReduction>();

        private bool horizontalWrap;
        private bool verticalWrap;

        /// <summary>
        /// Panel offsets stay between -120 (fully raised) and 0 (resting).
        /// </summary>
        private float leftPanelY;
        private float leftPanelYV;
        private float rightPanelY;
        private float rightPanelYV;

        private int m_LifeGetSound;

        private EMode mode;

        public CHUD( ContentManager contentManager )
        {
            Instance = this;

            font = new CFont( "Content/Language/NumbersFont.xml", contentManager );
            iconsTexture = contentManager.Load<Texture2D>( "Textures/HUD/Icons" );
            levelTexture = contentManager.Load<Texture2D>( "Textures/HUD/Level" );
            livesGetTexture = contentManager.Load<Texture2D>( "Textures/HUD/LivesGet" );

            coffee = 0;
            levelStartCoffee = 0;
            lives = 0;
            level = 0;
            time = 0;
            // CRuntimeState.NotSet marks "no best time"; Draw and TimeFormat both check for this
            // exact value, so it must never be a real time.
            bestTime = CRuntimeState.NotSet;
            timerActive = false;
            width = 1280;

            levelAnimTimer = 0;
            levelFrame = 0;
            levelAnimCycle = 0;

            livesGot = 0;
            livesGetX = 0.0f;
            livesGetXV = 0.0f;
            livesGetAnim = 0;

            horizontalWrap = true;
            verticalWrap = false;

            leftPanelY = leftPanelYV = rightPanelY = rightPanelYV = 0.0f;

            mode = EMode.Normal;

            // Twenty popups; a request made while all of them are busy is dropped.
            for( int a = 0; a < 20; a++ )
            {
                timeReductions.Add( new CTimeReduction( font ) );
            }

            m_LifeGetSound = Audio.CAudio.Instance.GetSoundID( "LifeGet" );
        }

        /// <summary>
        /// Clamped to 0 through 99, so setting 120 stores 99 and setting -5 stores 0.
        /// </summary>
        public int Coffee
        {
            get{ return coffee; }
            set
            { 
                coffee = value;
                if( coffee < 0 )
                    coffee = 0;
                if( coffee > 99 )
                    coffee = 99;
            }
        }

        public int Level
        {
            get { return level; }
            set
            {
                level = value;
                // Clamped to 1 through 999.
                if( level < 1 )
                    level = 1;
                if( level > 999 )
                    level = 999;
            }
        }

        public int Lives
        {
            get { return lives; }
            set
            {
                lives = value;
                if( lives < 0 )
                    lives = 0;
                if( lives > 99 )
                    lives = 99;
            }
        }

        public int Time
        {
            get{ return time; }
        }

        public int BestTime
        {
            set{ bestTime = value; }
        }

        public int Width
        {
            set{ width = value; }
        }

        public bool HorizontalWrap
        {
            set{ horizontalWrap = value; }
        }

        public bool VerticalWrap
        {
            set{ verticalWrap = value; }
        }

        public EMode Mode
        {
            set{ mode = value; }
        }

        public void Update( int playerX, int playerY )
        {
            // level arrows animation
            levelAnimTimer--;
            // Every 60 frames a new arrow run starts. With both wraps the runs alternate between
            // 100 and 400 using levelAnimCycle; with one wrap the same run repeats; with neither
            // wrap levelFrame is left as it is.
            if( levelAnimTimer <= 0 )
            {
                levelAnimTimer = 60;
                if( horizontalWrap && verticalWrap )
                {
                    if( levelAnimCycle == 0 ) levelFrame = 100;
                    if( levelAnimCycle == 1 ) levelFrame = 400;
                } else
                {
                    if( horizontalWrap ) levelFrame = 100;
                    if( verticalWrap ) levelFrame = 400;
                }
                levelAnimCycle = ( levelAnimCycle + 1 ) % 2;
            }

            if( levelFrame >= 100 && levelFrame < 400 )
            {
                // Advancing by 16 per frame, a run that starts at 100 reaches 404 after 19 frames
                // and resets to 0, showing cells 1 to 3 and then idling until the next start.
                levelFrame += 16;
                if( levelFrame >= 400 )
                {
                    levelFrame = 0;
                }
            }
            else if( levelFrame >= 400 && levelFrame < 700 )
            {
                levelFrame += 16;
                if( levelFrame >= 700 )
                {
                    levelFrame = 0;
                }
            }

            // lives animation
            switch( mode )
            {
                case EMode.Normal:
                    if( livesGot > 0 )
                    {
                        // The pickup slides only while its velocity is positive. Starting at 2.0
                        // and losing 0.05 each frame, it moves for about 40 frames, and the
                        // display ends once the velocity drops below -3, about 100 frames in.
                        if( livesGetXV > 0.0f )
                        {
                            livesGetX += livesGetXV;
                        }
                        livesGetXV -= 0.05f;
                        if( livesGetXV < -3.0f )
                        {
                            livesGot = 0;
                        }
                        livesGetAnim++;
                        // The counter cycles from 0 to 15, and Draw divides it by 8, so two image
                        // frames swap every 8 frames.
                        livesGetAnim = livesGetAnim % 16;
                    } else
                    {
                        livesGetAnim = 0;
                    }
                    break;

                case EMode.Time:
                case EMode.TimeReplay:
                    if ( timerActive ) time++;
                    break;
            }

            // time reductions
            foreach( CTimeReduction timeReduction in timeReductions )
            {
                timeReduction.Update( );
            }

            // While the player is within 300 of the left and 150 of the top, the panel is pushed
            // up by 1 per frame; otherwise it falls by 0.6 per frame.
            if( playerX < 300 && playerY < 150 )
            {
                leftPanelYV -= 1.0f;
            } else
            {
                leftPanelYV += 0.6f;
            }
            leftPanelY += leftPanelYV;
            if( leftPanelY < -120.0f )
            {
                leftPanelY = -120.0f;
                leftPanelYV = 0.0f;
            }
            if( leftPanelY > 0.0f )
            {
                leftPanelY = 0.0f;
                // On landing the panel bounces back at 0.2 of its speed. Small bounces stop: a
                // landing speed of 2.0 gives -0.4, which is zeroed, while 3.0 gives -0.6, which
                // rebounds.
                leftPanelYV = leftPanelYV * -0.2f;
                if( leftPanelYV > -0.5f )
                {
                    leftPanelYV = 0.0f;
                }
            }

            // The same motion as the left panel, for the top-right corner measured from width.
            if( playerX > width - 300 && playerY < 150 )
            {
                rightPanelYV -= 1.0f;
            }
            else
            {
                rightPanelYV += 0.6f;
            }
            rightPanelY += rightPanelYV;
            if( rightPanelY < -120.0f )
            {
                rightPanelY = -120.0f;
                rightPanelYV = 0.0f;
            }
            if( rightPanelY > 0.0f )
            {
                rightPanelY = 0.0f;
                rightPanelYV = rightPanelYV * -0.2f;
                if( rightPanelYV > -0.5f )
                {
                    rightPanelYV = 0.0f;
                }
            }
        }

        public void RestoreLevelStartCoffee()
        {
            coffee = levelStartCoffee;
        }

        /// <summary>
        /// Sixteen coffee buy one life, and only in Normal mode.
        /// </summary>
        public bool EnoughCoffeesForLife()
        {
            if( mode != EMode.Normal )
                return false;

            return ( coffee >= 16 );
        }

        /// <summary>
        /// Converts every full 16 coffee into a life. For example, 37 coffee gives 2 lives and
        /// leaves 5. livesGot is reset even when nothing is gained, which ends any running pickup
        /// display.
        /// </summary>
        public void ConsumeCoffee( )
        {
            if( mode == EMode.Normal )
            {
                livesGot = 0;
                while( coffee >= 16 )
                {
                    livesGot++;
                    coffee -= 16;
                }
                if( livesGot > 0 )
                {
                    // Through the setter, so the 99 limit applies here too.
                    Lives += livesGot;
                    livesGetX = 80.0f;
                    livesGetXV = 2.0f;

                    CAudio.Instance.PlaySound( m_LifeGetSound );
                }
                // The remainder becomes the value that RestoreLevelStartCoffee returns to.
                levelStartCoffee = coffee;
            }
        }

        public void Draw( )
        {
            int livesIcon;

            switch( mode )
            {
                case EMode.Normal:
                    // Every left-panel item is offset by leftPanelY, so the panel slides as a
                    // whole.
                    C2DRenderer.DrawSprite( iconsTexture, 4, (int)leftPanelY, 0, 128, 64, false );
                    font.Draw( coffee.ToString( ), 78, 26 + (int)leftPanelY, 0.5f, 0.5f );

                    C2DRenderer.DrawSprite( iconsTexture, 4, 48 + (int)leftPanelY, 1, 128, 64, false );
                    font.Draw( lives.ToString( ), 64, 74 + (int)leftPanelY, 0.0f, 0.5f );
                    break;

                case EMode.Time:
                    C2DRenderer.DrawSprite( iconsTexture, 4, (int)leftPanelY, 2, 128, 64, false );
                    font.Draw( TimeFormat( time ), 58, 16 + (int)leftPanelY );

                    if( bestTime != CRuntimeState.NotSet )
                    {
                        C2DRenderer.DrawSprite( iconsTexture, 4, 48 + (int)leftPanelY, 3, 128, 64, false );
                        font.Draw( TimeFormat( bestTime ), 58, 64 + (int)leftPanelY );
                    }
                    break;

                case EMode.TimeReplay:
                    C2DRenderer.DrawSprite( iconsTexture, 4, (int)leftPanelY, 4, 128, 64, false );
                    font.Draw( TimeFormat( time ), 58, 16 + (int)leftPanelY );

                    if( bestTime != CRuntimeState.NotSet )
                    {
                        C2DRenderer.DrawSprite( iconsTexture, 4, 48 + (int)leftPanelY, 3, 128, 64, false );
                        font.Draw( TimeFormat( bestTime ), 58, 64 + (int)leftPanelY );
                    }
                    break;
            }

            // The level icon sits to the left of the right-aligned number, so it moves left as the
            // number gets more digits.
            C2DRenderer.DrawSprite( levelTexture, width - 48 - font.Width( level.ToString() ), 12 + (int)rightPanelY, levelFrame / 100, 32, 32, false );
            font.Draw( level.ToString( ), width - 16, 24 + (int)rightPanelY, 1.0f, 0.5f );

            if( livesGot > 0 )
            {
                // Two image cells per count, capped at four or more lives: for example, livesGot 2
                // uses cells 2 and 3.
                livesIcon = ( livesGot - 1 );
                if( livesIcon > 3 ) livesIcon = 3;

                C2DRenderer.DrawSprite( livesGetTexture, livesGetX, 24, livesIcon * 2 + livesGetAnim / 8, 64, 64, false );
            }

            foreach( CTimeReduction timeReduction in timeReductions )
            {
                timeReduction.Draw( );
            }
        }

        /// <summary>
        /// Formats minutes'seconds"hundredths, with 60 units per second. For example, 3725 gives "
        /// 01'02"08": 3725 / 3600 = 1, then 125 / 60 = 2, then 5 / 60 * 100 = 8. The leading space
        /// matches the width of the "-" on negative times, and NotSet gives an empty string.
        /// </summary>
        public static String TimeFormat( int time )
        {
            if( time == CRuntimeState.NotSet ) return "";

            int absTime = Math.Abs( time );
            string timeStr = String.Format( "{0:00}'{1:00}\"{2:00}", ( absTime / 3600 ), ( absTime % 3600 / 60 ), (int)( absTime % 60 / 60.0f * 100.0f ) );
            if( time < 0 ) timeStr = "-" + timeStr;
            else timeStr = " " + timeStr;

            return timeStr;
        }

        public void InitTimer( )
        {
            time = 0;
            timerActive = true;
        }

        public void StopTimer( )
        {
            timerActive = false;
        }

        internal void ReduceTime( int reduction )
        {
            // Can take the time below zero, which TimeFormat shows with a leading "-".
            time -= reduction;
        }

        public void AddTimeReduction( int x, int y, int time )
        {
            // Uses the first finished popup in the pool.
            foreach( CTimeReduction timeReduction in timeReductions )
            {
                if( timeReduction.Finished( ) )
                {
                    timeReduction.Init( x, y, time );
                    break;
                }
            }
        }
    }
}
