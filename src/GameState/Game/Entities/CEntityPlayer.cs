/*
 * Drives the player character as a state machine over EPlayerState. Each Update call runs one
 * tick: it moves x and y by xv and yv, in hundredths of a pixel since Draw divides by 100. It
 * resolves walls through xCollision and floors and ceilings inline, reads input from CInput, and
 * picks the animation frame. The constructor picks one of two character types and retunes the
 * instance-level timing fields. Other entities reach the player through checkCollision, kill,
 * HoldMe and UpdateStandingOnMovement; while midUpdate is raised, checkCollision answers false to
 * every query type except explosion and player checks. Static counters rotate voice lines across
 * deaths, kills and crackers.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using DALRIREN.Core;

namespace DALRIREN.GameState.Game.Entities
{
    class CEntityPlayer : CEntity
    {
        /// <summary>
        /// Air covers jumping and falling under gravity. Ground handles running, crouching,
        /// pushing, holding, restarting and the exit test. Rolling moves sideways at a fixed y.
        /// Yay, Dead and Restarting only loop animations; kill has no effect in them, and
        /// checkCollision then answers only explosion and player-check queries.
        /// </summary>
        public enum EPlayerState
        {
            ePlayerStateAir,
            ePlayerStateGround,
            ePlayerStateYay,
            ePlayerStateDead,
            ePlayerStateRestarting,
            ePlayerStateRolling
        }

        /// <summary>
        /// Speeds and accelerations use the same hundredth-of-a-pixel units as x and y and are
        /// applied once per Update. PLAYER_RUN_SPEED 300 is 3 pixels a tick, reached from rest in a
        /// single tick because PLAYER_RUN_SPEEDUP is also 300. PLAYER_RUN_FRAMESPEED is an instance
        /// field rather than a constant so that the constructor can lower it for type 1.
        /// </summary>
        public const int PLAYER_RUN_SPEEDUP = 300;
        public int PLAYER_RUN_FRAMESPEED = 45;
        public const int PLAYER_RUN_SPEED = 300;
        public const int PLAYER_RUN_SLOWDOWN = 100;

        /// <summary>
        /// Used where GetCollisionMaterial returns 2. Speeding up by 10 takes 30 ticks to reach
        /// 300, and slowing by 4 takes 75 ticks to stop from 300. PLAYER_ICE_LAND_SPEED is the
        /// least slide speed given in the facing direction when landing there.
        /// </summary>
        public const int PLAYER_ICE_SPEEDUP = 10;
        public const int PLAYER_ICE_SLOWDOWN = 4;
        public const int PLAYER_ICE_LAND_SPEED = 80;

        /// <summary>
        /// A jump sets yv to -560. For PLAYER_JUMP_TIME ticks while the button stays down, it also
        /// adds -80 before gravity, so holding jump gives up to 6 × -80 = -480 of extra lift on top
        /// of the start value.
        /// </summary>
        public const int PLAYER_JUMP_YV = -560;
        public const int PLAYER_JUMP_YA = -80;
        public const int PLAYER_JUMP_TIME = 6;

        /// <summary>
        /// Knockback speed for hot coals, 1024 + 256 = 1280; HotHotCoals multiplies it by the
        /// direction it is given on each axis.
        /// </summary>
        public const int PLAYER_HOTHOTCOALS_V = 1024 + 256;

        /// <summary>
        /// Ticks that hotCoalsTimer runs after a knockback. Touching material 3 again before it
        /// reaches zero is a burn death, and while it runs the sprite is tinted dark gray and ash
        /// is emitted every tick.
        /// </summary>
        public const int PLAYER_HOTCOALS_TIMER = 90;

        /// <summary>
        /// A double jump is offered only while yv is below 800, so it is lost once the fall speed
        /// reaches that value. It sets yv to -400 and can be extended for 4 ticks by -80 each while
        /// jump is held.
        /// </summary>
        public const int PLAYER_DOUBLEJUMP_THRESHOLD = 800;
        public const int PLAYER_DOUBLEJUMP_YV = -400;
        public const int PLAYER_DOUBLEJUMP_YA = -80;
        public const int PLAYER_DOUBLEJUMP_TIME = 4;

        /// <summary>
        /// Upward speed given when a downward kill-type probe reports a bounce response.
        /// </summary>
        public const int PLAYER_BOUNCE_YV = -600;

        /// <summary>
        /// Air steering moves xv 40 per tick toward the held direction, capped at ±300, or 40 per
        /// tick back toward zero when no direction is held. From rest it takes 8 ticks to reach the
        /// cap (7 × 40 = 280, then 320 clamped to 300).
        /// </summary>
        public const int PLAYER_AIR_XA = 40;

        /// <summary>
        /// Horizontal roll speed. At 580 it is nearly twice the run cap, and the Rolling case keeps
        /// it constant because it applies no slowdown; only a wall hit in xCollision changes it.
        /// </summary>
        public const int PLAYER_ROLL_XV = 580;

        /// <summary>
        /// Fall speed clamp. Holding down raises it to 1200 for that tick and holding up lowers it
        /// to 1000; holding both leaves 1100.
        /// </summary>
        public const int PLAYER_TERMINAL_VELOCITY = 1100;

        /// <summary>
        /// Number of ticks the landing frame is shown after touching down, unless crouch, holding
        /// or restart animations take priority.
        /// </summary>
        public const int PLAYER_LAND_TIME = 4;

        /// <summary>
        /// Body size for collision. xCollision probes at x ± 800 and passes half height 1400 and
        /// offset -1600 to checkHeightCollision. The floor and head probes use the half width minus
        /// 100, that is 700.
        /// </summary>
        public const int PLAYER_COLLISION_HALFWIDTH = 800;
        public const int PLAYER_COLLISION_HALFHEIGHT = 1400;
        public const int PLAYER_COLLISION_HEIGHTOFFSET = -1600;

        /// <summary>
        /// Head probe offsets from the feet: -1600 × 2 = -3200, and -1600 - 1400 × 2 = -4400. The
        /// air case tests the first offset and falls back to the second only when the first is
        /// clear.
        /// </summary>
        public const int PLAYER_HEADHEIGHT1 = (PLAYER_COLLISION_HEIGHTOFFSET * 2);
        public const int PLAYER_HEADHEIGHT2 = (PLAYER_COLLISION_HEIGHTOFFSET - PLAYER_COLLISION_HALFHEIGHT * 2);

        /// <summary>
        /// Animation frames are stored as sprite cell × 100, and Draw shows cell frame / 100, so
        /// each FRAMESPEED is hundredths of a cell per tick. Standing cells 0–1 advance 25 a tick,
        /// one cell every 4 ticks, and wrap when frame reaches the next animation's start.
        /// </summary>
        public const int PLAYER_STAND_STARTFRAME = 0;
        public const int PLAYER_STAND_ENDFRAME = 1 * 100;
        public const int PLAYER_STAND_FRAMESPEED = 25;

        /// <summary>
        /// Run cells are 2–11. At 45 a tick the 1000-unit loop takes about 22 ticks; at the type-1
        /// value of 19 it takes about 53.
        /// </summary>
        public const int PLAYER_RUN_STARTFRAME = 2 * 100;
        public const int PLAYER_RUN_ENDFRAME = 11 * 100;

        /// <summary>
        /// Jump cells 12–15 play at 15 a tick and then hold on the fall cell 16, which is reached
        /// after 400 / 15, about 27 ticks.
        /// </summary>
        public const int PLAYER_JUMP_STARTFRAME = 12 * 100;
        public const int PLAYER_JUMP_ENDFRAME = 15 * 100;
        public const int PLAYER_JUMP_FRAMESPEED = 15;

        public const int PLAYER_FALL_FRAME = 16 * 100;

        public const int PLAYER_LAND_FRAME = 17 * 100;

        /// <summary>
        /// Crouch plays upward from 1800 at 20 a tick and holds cell 19 while down is held. On
        /// release it plays backward to 1800 before the standing loop takes over.
        /// </summary>
        public const int PLAYER_CROUCH_STARTFRAME = 18 * 100;
        public const int PLAYER_CROUCH_ENDFRAME = 19 * 100;
        public const int PLAYER_CROUCH_FRAMESPEED = 20;

        public const int PLAYER_PUSH_STARTFRAME = 20 * 100;
        public const int PLAYER_PUSH_ENDFRAME = 25 * 100;
        public const int PLAYER_PUSH_FRAMESPEED = 10;

        /// <summary>
        /// Yay cells loop until frame reaches the end frame + 100. Type 1 lowers the non-constant
        /// end by one cell and uses the crouch speed of 20, so its loop runs from 2600 up to 3000.
        /// </summary>
        public const int PLAYER_YAY_STARTFRAME = 26 * 100;
        public const int PLAYER_YAY_ENDFRAME = 30 * 100;
        public int PLAYER_YAY_ENDFRAME_NONCONST = 30 * 100;
        public int PLAYER_YAY_FRAMESPEED = 13;

        /// <summary>
        /// Dead cells 31–50 play once at 15 a tick. Frame then stays on cell 50, because it snaps
        /// back to 5000 every time it reaches 5100.
        /// </summary>
        public const int PLAYER_DEAD_STARTFRAME = 31 * 100;
        public const int PLAYER_DEAD_ENDFRAME = 50 * 100;
        public const int PLAYER_DEAD_FRAMESPEED = 15;

        /// <summary>
        /// Holding cells 51–52 and restart cells 53–56 loop while on the ground. The restart loop
        /// also plays in the Restarting state.
        /// </summary>
        public const int PLAYER_HOLDING_STARTFRAME = 51 * 100;
        public const int PLAYER_HOLDING_ENDFRAME = 52 * 100;
        public const int PLAYER_HOLDING_FRAMESPEED = 15;

        public const int PLAYER_RESTART_STARTFRAME = 53 * 100;
        public const int PLAYER_RESTART_ENDFRAME = 56 * 100;
        public const int PLAYER_RESTART_FRAMESPEED = 15;

        /// <summary>
        /// A roll advances 34 a tick from 5700 and ends once frame reaches 6600, on the 27th tick
        /// (5700 + 27 × 34 = 6618). It leaves frame at 6500 and the player in the Air state.
        /// </summary>
        public const int PLAYER_ROLLING_STARTFRAME = 57 * 100;
        public const int PLAYER_ROLLING_ENDFRAME = 65 * 100;
        public const int PLAYER_ROLLING_FRAMESPEED = 34;

        /// <summary>
        /// Shown in the air while the wall-jump window is open for a character with canWallJump.
        /// </summary>
        public const int PLAYER_WALLJUMP_FRAME = 66 * 100;

        /// <summary>
        /// Spin cells play after a double jump; once frame passes PLAYER_HSPIN_ENDFRAME + 100 the
        /// fall cell takes over. The end frame and speed are fields so that type 1 can stop at cell
        /// 74 and spin at speed 25.
        /// </summary>
        public const int PLAYER_HSPIN_STARTFRAME = 67 * 100;
        public const int PLAYER_HSPIN_ENDFRAME_CONST = 78 * 100;
        public int PLAYER_HSPIN_ENDFRAME = 78 * 100;
        public int PLAYER_HSPIN_FRAMESPEED = 37;

        /// <summary>
        /// Carry cells 79–84 loop at 33 a tick while holding and moving.
        /// </summary>
        public const int PLAYER_CARRY_STARTFRAME = 79 * 100;
        public const int PLAYER_CARRY_ENDFRAME = 84 * 100;
        public const int PLAYER_CARRY_FRAMESPEED = 33;

        public const int PLAYER_HOLDING_TIME = 120;

        /// <summary>
        /// jumpLeeway is set to this on every ground and rolling tick and is counted down once per
        /// Update. A jump pressed within a few ticks of leaving the ground is therefore still
        /// accepted in the air.
        /// </summary>
        public const int PLAYER_JUMP_LEEWAY = 10;

        /// <summary>
        /// Length of the wall-jump window in ticks. Update counts it down only in the Air state and
        /// zeroes it in every other state.
        /// </summary>
        public const int PLAYER_WALL_JUMP_TIME = 16;

        /// <summary>
        /// Number of air ticks after a bounce during which a roll press still starts a roll.
        /// </summary>
        public const int PLAYER_BOUNCE_ROLL_LEEWAY = 6;

        /// <summary>
        /// Boxes used by checkCollision. All of them reach 1600 either side of x. Explosion and
        /// player-check boxes reach 5600 above the feet. The floor box spans from y - 6400 down to
        /// y - 1600; those last two sizes come from the half width, not the half height.
        /// </summary>
        public const int CHECK_COLLISION_WIDTH = PLAYER_COLLISION_HALFWIDTH * 2;
        public const int CHECK_COLLISION_HEIGHT = PLAYER_COLLISION_HALFHEIGHT * 4;
        public const int CHECK_COLLISION_HEIGHT_FULL = PLAYER_COLLISION_HALFWIDTH * 8;
        public const int CHECK_COLLISION_BOTTOM_HEIGHT = PLAYER_COLLISION_HALFWIDTH * 2;

        /// <summary>
        /// Stays null for any type other than 0 or 1, since the constructor switch has no default
        /// case.
        /// </summary>
        private Texture2D texture = null;

        /// <summary>
        /// Per-tick velocities. Positive yv points down, as gravity is added to it each air tick.
        /// </summary>
        protected int xv;
        protected int yv;
        protected int frame;
        private EPlayerState state;
        /// <summary>
        /// True means facing left, since the left inputs and left rolls set it. Draw passes it on
        /// to DrawSprite.
        /// </summary>
        protected bool direction;
        /// <summary>
        /// True after being blocked on the left and false after being blocked on the right. While
        /// pushing is still above zero, pressing that same direction again snaps ground speed
        /// straight to the cap.
        /// </summary>
        protected bool pushingDirection;
        /// <summary>
        /// Set while a direction is held on the ground and throughout a roll. xCollision only
        /// starts a push when it is true.
        /// </summary>
        protected bool canPush;
        protected int jumpTime;
        protected bool jumped;
        protected bool doubleJumped;
        protected bool crouching;
        /// <summary>
        /// Set to 2 by xCollision on a blocked push and decremented at the start of each ground
        /// tick before xCollision runs, so a steady push keeps it at 2. Non-ground states clear it
        /// at the end of Update.
        /// </summary>
        protected int pushing;
        /// <summary>
        /// Raised by HoldMe and cleared at the end of every Update, so it lasts a single tick
        /// unless HoldMe is called again before the next one.
        /// </summary>
        protected bool holding;
        /// <summary>
        /// Starts true, so the reset button has to be seen released before a restart can begin
        /// counting.
        /// </summary>
        protected bool resetHeld = true;
        protected int holdTime;
        protected int sparkleDelay = 20;
        /// <summary>
        /// Counts pushing ticks up to 150 and is cleared whenever pushing is zero at the end of
        /// Update.
        /// </summary>
        protected int sweatCounter;
        protected bool restarting;
        protected int restartCounter;
        /// <summary>
        /// Number of consecutive ticks reset must be held: 60 by default, 3 for type 1.
        /// </summary>
        private int restartLength = 60;
        protected int landTime;
        protected int jumpLeeway;
        protected int particleDelay;
        protected bool midUpdate;
        protected bool canWallJump;
        protected int wallJumpTime;
        protected int bounceRollLeeway;
        /// <summary>
        /// When false, checkCollision answers false to floor queries; EnableFloorCollision and
        /// DisableFloorCollision switch it.
        /// </summary>
        private bool collideAsFloor = true;
        /// <summary>
        /// True during a roll and false on the ground. A leeway jump in the air after a roll shows
        /// the double-jump particle.
        /// </summary>
        bool rolledLast;

        private int hotCoalsTimer = 0;

        /// <summary>
        /// Type 1 sets this, letting the reset hold count in any state instead of only while
        /// standing still on the ground.
        /// </summary>
        bool restartAnywhere = false;

        /// <summary>
        /// The entity underfoot that UpdateStandingOnMovement stopped at an edge.
        /// ContinueIfJustStopped is called on it, and the field is cleared, on a jump, on a double
        /// jump, or when the player stands on it again.
        /// </summary>
        private CEntity m_StoppedEntity;

        /// <summary>
        /// These counters are static, so they are shared by every player instance. Nothing in this
        /// class resets them, so their rotation carries over between levels and restarts.
        /// </summary>
        private static int m_BurnDeathCounter = 0;
        private static int m_StandardDeathCounter = 0;

        /// <summary>
        /// Starts at 5, so the first enemy-kill voice can play on the sixth call, once the counter
        /// exceeds 10.
        /// </summary>
        private static int m_EnemyKillCounter1 = 5;
        private static int m_EnemyKillCounter2 = 0;

        private static int m_PushCounter = 0;

        private static int m_CrackerCounter = 0;

        /// <summary>
        /// Passes 3200, 3200, 6400 and 0, all derived from PLAYER_COLLISION_HALFWIDTH, to the base.
        /// Then it loads the texture for the type and looks up every sound id. Type 0 keeps the
        /// defaults. Voice enabling is set on the shared CAudio instance, so creating a player
        /// switches it for all later voice calls.
        /// </summary>
        public CEntityPlayer(SEntityParameters parameters, int type)
            : base(parameters, PLAYER_COLLISION_HALFWIDTH * 4, PLAYER_COLLISION_HALFWIDTH * 4, PLAYER_COLLISION_HALFWIDTH * 8, 0)
        {
            switch (type)
            {
                case 0:
                    texture = world.contentManager.Load<Texture2D>("Textures\\Entities\\Johnny");
                    canWallJump = false;
                    Audio.CAudio.Instance.SetVoiceEnabled(true);
                    break;

                // Type 1 enables wall jumps, restarts from anywhere after 3 held ticks, runs its
                // run animation at 19, and uses shorter and slower spin and yay loops.
                case 1:
                    texture = world.contentManager.Load<Texture2D>("Textures\\Entities\\Jenny");
                    canWallJump = true;
                    restartLength = 3;
                    restartAnywhere = true;
                    PLAYER_RUN_FRAMESPEED = 19;
                    PLAYER_HSPIN_ENDFRAME = 74 * 100;
                    PLAYER_HSPIN_FRAMESPEED = PLAYER_STAND_FRAMESPEED;
                    PLAYER_YAY_ENDFRAME_NONCONST -= 100;
                    PLAYER_YAY_FRAMESPEED = PLAYER_CROUCH_FRAMESPEED;
                    Audio.CAudio.Instance.SetVoiceEnabled(false);
                    break;
            }

            // Sound and voice ids are looked up by name once, here, and kept in the fields below
            // for the Play calls in Update and kill.
            m_JumpSound = Audio.CAudio.Instance.GetSoundID("Jump");
            m_DoubleJumpSound = Audio.CAudio.Instance.GetSoundID("DoubleJump");
            m_RollDownSound = Audio.CAudio.Instance.GetSoundID("RollDown");
            m_RollUpSound = Audio.CAudio.Instance.GetSoundID("RollUp");
            m_LandSound = Audio.CAudio.Instance.GetSoundID("Land");
            m_BrrVoice = Audio.CAudio.Instance.GetVoiceID("Brr");
            m_CheersVoice = Audio.CAudio.Instance.GetVoiceID("Cheers");
            m_CoalVoice = Audio.CAudio.Instance.GetVoiceID("Coal");
            m_CrackinVoice = Audio.CAudio.Instance.GetVoiceID("Crackin");
            m_HaggardVoice = Audio.CAudio.Instance.GetVoiceID("Haggard");
            m_HaveItVoice = Audio.CAudio.Instance.GetVoiceID("HaveIt");
            m_NaughtyListVoice = Audio.CAudio.Instance.GetVoiceID("NaughtyList");
            m_OvenVoice = Audio.CAudio.Instance.GetVoiceID("Oven");
            m_PigsInBlanketsVoice = Audio.CAudio.Instance.GetVoiceID("PigsInBlankets");
            m_PuddingVoice = Audio.CAudio.Instance.GetVoiceID("Pudding");
            m_PushVoice = Audio.CAudio.Instance.GetVoiceID("Push");
            m_SantaVoice = Audio.CAudio.Instance.GetVoiceID("Santa");
            m_SproutsVoice = Audio.CAudio.Instance.GetVoiceID("Sprouts");
            m_StuffedVoice = Audio.CAudio.Instance.GetVoiceID("Stuffed");
            m_TurkeyVoice = Audio.CAudio.Instance.GetVoiceID("Turkey");
            m_YeahVoice = Audio.CAudio.Instance.GetVoiceID("Yeah");
            m_YuletidePigVoice = Audio.CAudio.Instance.GetVoiceID("YuletidePig");
        }

        private int m_JumpSound;
        private int m_DoubleJumpSound;
        private int m_RollDownSound;
        private int m_RollUpSound;
        private int m_LandSound;
        private int m_BrrVoice;
        private int m_CheersVoice;
        private int m_CoalVoice;
        private int m_CrackinVoice;
        private int m_HaggardVoice;
        private int m_HaveItVoice;
        private int m_NaughtyListVoice;
        private int m_OvenVoice;
        private int m_PigsInBlanketsVoice;
        private int m_PuddingVoice;
        private int m_PushVoice;
        private int m_SantaVoice;
        private int m_SproutsVoice;
        private int m_StuffedVoice;
        private int m_TurkeyVoice;
        private int m_YeahVoice;
        private int m_YuletidePigVoice;

        /// <summary>
        /// m_PushSoundPlay counts consecutive pushing ticks and is held at 31 after the trigger, so
        /// the check for 30 fires only once per continuous push. m_PushSoundCount caps push voices
        /// at three for this instance.
        /// </summary>
        private int m_PushSoundPlay = 0;
        private int m_PushSoundCount = 0;

        /// <summary>
        /// Runs one tick in three parts. First the shared timers and the anywhere-restart, then the
        /// state switch, then cleanup that depends on the resulting state, followed by hot-coal ash
        /// and the collect probes. A break inside a case leaves the whole switch: it skips the rest
        /// of that state's logic but not the cleanup after it.
        /// </summary>
        public override void Update()
        {
            base.Update();

            // While set, checkCollision answers false to most query types, so world queries made
            // during this tick do not report the player itself.
            midUpdate = true;

            if (sparkleDelay != 0)
            {
                sparkleDelay--;
                if (sparkleDelay == 0)
                {
                    for (int i = 0; i < 36; i++)
                    {

                    }
                }
            }

            // The wall-jump window only counts down in the air; in any other state it closes at
            // once.
            if (state != EPlayerState.ePlayerStateAir)
            {
                wallJumpTime = 0;
            }
            else if (wallJumpTime > 0)
            {
                wallJumpTime--;
            }

            if (state != EPlayerState.ePlayerStateAir)
            {
                bounceRollLeeway = 0;
            }

            // For restartAnywhere, the reset hold counts in every state. With restartLength 3, the
            // level restarts on the third consecutive held tick. Letting go zeroes the count and
            // clears resetHeld.
            if (restartAnywhere)
            {
                if ((Core.CInput.Instance.PlayerState.reset.down) && (!resetHeld))
                {
                    restarting = true;
                    restartCounter++;
                    Core.CInput.Instance.AddVibration(0.03f, 0.0f, 0.4f);
                    if (restartCounter >= restartLength)
                    {
                        world.RestartLevel(true);
                        state = EPlayerState.ePlayerStateRestarting;
                        Core.CInput.Instance.AddVibration(0.0f, 1.0f, 0.5f);
                    }
                }
                else
                {
                    restarting = false;
                    restartCounter = 0;
                    if (!Core.CInput.Instance.PlayerState.reset.down)
                    {
                        resetHeld = false;
                    }
                }
            }


            switch (state)
            {
                case EPlayerState.ePlayerStateAir:
                    {
                        // Pushing is a ground and roll action, so it is switched off for the whole
                        // air tick.
                        canPush = false;

                        // Horizontal movement and wall resolution run before the vertical move, so
                        // a wall hit zeroes xv before the wall-slide probe reads it.
                        x += xv;
                        if (world.hWraps())
                        {
                            x = world.hWrapped(x);
                        }

                        // xCollision can kill through HotHotCoals on a material-3 wall, hence the
                        // Dead check before anything else moves.
                        xCollision(false);
                        if (state != EPlayerState.ePlayerStateDead)
                        {
                            // With canWallJump, a normal-type collision 200 beyond the body edge
                            // opposite the direction of travel, at y - 1400, does four things: it
                            // zeroes xv, opens the 16-tick wall-jump window, puffs smoke and caps
                            // the fall speed at 100.
                            if (canWallJump)
                            {
                                if (xv > 0)
                                {
                                    if (world.checkCollision(
                                        x - PLAYER_COLLISION_HALFWIDTH - 200, y - PLAYER_COLLISION_HALFHEIGHT,
                                        ECollisionType.eCollisionTypeNormal, this))
                                    {
                                        xv = 0;
                                        wallJumpTime = PLAYER_WALL_JUMP_TIME;
                                        world.particleSystem.AddParticle(world.particleSmoke, 1,
                                            x / 100 - 8, 0.0f, y / 100, 0.0f,
                                            0.1f, 0.0f, 0.0f, 0.0f,
                                            0.0f, 0.0f);
                                        if (yv > 100)
                                        {
                                            yv = 100;
                                        }
                                    }
                                }
                                if (xv < 0)
                                {
                                    if (world.checkCollision(
                                        x + PLAYER_COLLISION_HALFWIDTH + 200, y - PLAYER_COLLISION_HALFHEIGHT,
                                        ECollisionType.eCollisionTypeNormal, this))
                                    {
                                        xv = 0;
                                        wallJumpTime = PLAYER_WALL_JUMP_TIME;
                                        world.particleSystem.AddParticle(world.particleSmoke, 1,
                                            x / 100 + 8, 0.0f, y / 100, 0.0f,
                                            0.1f, 0.0f, 0.0f, 0.0f,
                                            0.0f, 0.0f);
                                        if (yv > 100)
                                        {
                                            yv = 100;
                                        }
                                    }
                                }
                            }

                            // y moves only after the horizontal work, and it is wrapped when the
                            // world wraps vertically.
                            y += yv;
                            if (world.vWraps())
                            {
                                y = world.vWrapped(y);
                            }

                            // Only while falling: the collision response is reset to normal, then
                            // three kill-type probes run at the feet, at the left edge, the centre
                            // and the right edge (each edge widened by 100). A bounce or kill
                            // response reported by them is read below.
                            if (yv > 0)
                            {
                                world.setCollisionResponse(ECollisionResponse.eCollisionResponseNormal);

                                world.checkCollision(x - PLAYER_COLLISION_HALFWIDTH - 100, y,
                                                    ECollisionType.eCollisionTypeKill);
                                world.checkCollision(x, y,
                                                    ECollisionType.eCollisionTypeKill);
                                world.checkCollision(x + PLAYER_COLLISION_HALFWIDTH + 100, y,
                                                    ECollisionType.eCollisionTypeKill);

                                // One of the probes may have killed the player; the rest of the
                                // air tick is skipped then.
                                if (state == EPlayerState.ePlayerStateDead)
                                {
                                    break;
                                }

                                // A bounce relaunches the player as if after a fresh jump: it
                                // re-allows the double jump and opens the bounce-roll leeway.
                                if (world.getCollisionResponse() == ECollisionResponse.eCollisionResponseBounce)
                                {
                                    yv = PLAYER_BOUNCE_YV;
                                    jumpTime = 0;
                                    jumped = true;
                                    doubleJumped = false;
                                    bounceRollLeeway = PLAYER_BOUNCE_ROLL_LEEWAY;
                                    frame = PLAYER_JUMP_STARTFRAME;
                                    Core.CInput.Instance.AddVibration(0.0f, 1.0f, 0.2f);

                                    // Holding a roll button (down, not just hit) at the moment of
                                    // the bounce turns it straight into a roll. Otherwise
                                    // bounceRollLeeway gives 6 more ticks to press one.
                                    if (Core.CInput.Instance.PlayerState.rollLeft.down)
                                    {
                                        CRuntimeState.Data.Stats.Rolls++;
                                        CRuntimeState.Data.Stats.LeftRolls++;
                                        CRuntimeState.Data.Stats.RobotRolls++;
                                        direction = true;
                                        state = EPlayerState.ePlayerStateRolling;
                                        frame = PLAYER_ROLLING_STARTFRAME;
                                        xv = -PLAYER_ROLL_XV;
                                        break;
                                    }
                                    if (Core.CInput.Instance.PlayerState.rollRight.down)
                                    {
                                        CRuntimeState.Data.Stats.Rolls++;
                                        CRuntimeState.Data.Stats.RightRolls++;
                                        CRuntimeState.Data.Stats.RobotRolls++;
                                        direction = false;
                                        state = EPlayerState.ePlayerStateRolling;
                                        frame = PLAYER_ROLLING_STARTFRAME;
                                        xv = PLAYER_ROLL_XV;
                                        break;
                                    }
                                }
                                // A kill response from the probes kills with the explosion type at
                                // the player's own position, which always lies inside kill's hit
                                // band.
                                if (world.getCollisionResponse() == ECollisionResponse.eCollisionResponseKill)
                                {
                                    kill(x, y - 300, EPlayerKillType.ePlayerKillTypeExplosion);
                                    break;
                                }
                            }

                            // A ceiling above the head pushes the player down one COLLISION_STEP
                            // at a time until clear, and cancels any upward speed. After 1280
                            // steps the loop restores the old y and gives up.
                            int count = 0;
                            int oldY = y;
                            if (world.checkWidthCollision(x, y + PLAYER_HEADHEIGHT1, PLAYER_COLLISION_HALFWIDTH - 100))
                            {
                                while (world.checkWidthCollision(x, y + PLAYER_HEADHEIGHT1, PLAYER_COLLISION_HALFWIDTH - 100))
                                {
                                    count++;
                                    if (count >= 1280)
                                    {
                                        y = oldY;
                                        break;
                                    }
                                    y += COLLISION_STEP;
                                }
                                if (yv < 0)
                                {
                                    yv = 0;
                                }
                            }
                            else if ((world.checkWidthCollision(x, y + PLAYER_HEADHEIGHT2, PLAYER_COLLISION_HALFWIDTH - 100)))
                            {
                                while (world.checkWidthCollision(x, y + PLAYER_HEADHEIGHT2, PLAYER_COLLISION_HALFWIDTH - 100))
                                {
                                    count++;
                                    if (count >= 1280)
                                    {
                                        y = oldY;
                                        break;
                                    }
                                    y += COLLISION_STEP;
                                }
                                if (yv < 0)
                                {
                                    yv = 0;
                                }
                            }
                            // Landing needs yv >= 0 and a floor-type hit under the feet. The loop
                            // lifts y out of any collision, then steps back down by one
                            // COLLISION_STEP. That leaves the feet one step inside the floor, so
                            // the Ground case's floor test at y keeps passing on the next tick.
                            if ((yv >= 0) && (world.checkWidthCollision(x, y, PLAYER_COLLISION_HALFWIDTH - 100, 0, ECollisionType.eCollisionTypeFloor)))
                            {
                                count = 0;
                                oldY = y;
                                // The material is read right after the floor probe, before the
                                // loop below issues more collision queries.
                                int collisionMaterial = world.GetCollisionMaterial();
                                while (world.checkWidthCollision(x, y, PLAYER_COLLISION_HALFWIDTH - 100))
                                {
                                    count++;
                                    if (count >= 1280)
                                    {
                                        y = oldY;
                                        break;
                                    }
                                    y -= COLLISION_STEP;
                                }
                                y += COLLISION_STEP;
                                state = EPlayerState.ePlayerStateGround;
                                landTime = PLAYER_LAND_TIME;
                                // Dust and the landing sound play only when falling faster than
                                // twice gravity, so small drops land silently.
                                if (yv > (CWorld.GRAVITY * 2))
                                {
                                    world.particleSystem.AddParticle(world.particleSmoke, 5,
                                        x / 100, 8.0f, y / 100, 3.0f,
                                        0.0f, 0.4f, 0.0f, 0.0f,
                                        0.0f, 0.0f);

                                    Audio.CAudio.Instance.PlaySound(m_LandSound);
                                }
                                yv = 0;
                                // On material 2 a slow landing is turned into a slide in the
                                // facing direction. For example, a player facing right who lands
                                // with xv 0 gets xv 80, which ice friction of 4 per tick removes
                                // over 20 ticks.
                                if (collisionMaterial == 2)
                                {
                                    if (direction)
                                    {
                                        if ((xv > -PLAYER_ICE_LAND_SPEED) && (xv <= 0))
                                        {
                                            xv = -PLAYER_ICE_LAND_SPEED;
                                        }
                                    }
                                    else
                                    {
                                        if ((xv < PLAYER_ICE_LAND_SPEED) && (xv >= 0))
                                        {
                                            xv = PLAYER_ICE_LAND_SPEED;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // jumpTime was set by the jump, so extra lift applies only in the
                                // first few air ticks and only while jump is still held.
                                if (jumpTime > 0)
                                {
                                    jumpTime--;
                                    if (Core.CInput.Instance.PlayerState.jump.down)
                                    {
                                        yv += PLAYER_JUMP_YA;
                                    }
                                }
                                // Gravity is added after the position update, so the new speed
                                // moves the player on the next tick.
                                yv += CWorld.GRAVITY;
                                int terminal_velocity = PLAYER_TERMINAL_VELOCITY;
                                if (Core.CInput.Instance.PlayerState.down.down)
                                {
                                    terminal_velocity += 100;
                                }
                                if (Core.CInput.Instance.PlayerState.up.down)
                                {
                                    terminal_velocity -= 100;
                                }
                                if (yv > terminal_velocity)
                                {
                                    yv = terminal_velocity;
                                }

                                // Held input overrides drift. A speed above 300, such as 580 left
                                // over from a roll, is clamped to 300 in one tick when the same
                                // direction is held, but decays by only 40 a tick when nothing is
                                // held.
                                if (Core.CInput.Instance.PlayerState.right.down)
                                {
                                    xv += PLAYER_AIR_XA;
                                    if (xv > 300)
                                    {
                                        xv = 300;
                                    }
                                    if (xv > 0)
                                    {
                                        direction = false;
                                    }
                                }
                                else if (Core.CInput.Instance.PlayerState.left.down)
                                {
                                    xv -= PLAYER_AIR_XA;
                                    if (xv < -300)
                                    {
                                        xv = -300;
                                    }
                                    if (xv < 0)
                                    {
                                        direction = true;
                                    }
                                }
                                else
                                {
                                    if (xv > 0)
                                    {
                                        xv -= PLAYER_AIR_XA;
                                        if (xv < 0)
                                        {
                                            xv = 0;
                                        }
                                    }
                                    else if (xv < 0)
                                    {
                                        xv += PLAYER_AIR_XA;
                                        if (xv > 0)
                                        {
                                            xv = 0;
                                        }
                                    }
                                }

                                // Air animation priority: the wall-jump frame while the window is
                                // open (the landing sound marks the first tick of it); then the
                                // spin until it passes its end; then the jump frames toward the
                                // fall frame; otherwise the fall frame.
                                if ((wallJumpTime > 0) && (canWallJump))
                                {
                                    if (frame != PLAYER_WALLJUMP_FRAME)
                                    {
                                        Audio.CAudio.Instance.PlaySound(m_LandSound);
                                    }
                                    frame = PLAYER_WALLJUMP_FRAME;
                                }
                                else if ((frame >= PLAYER_HSPIN_STARTFRAME) && (frame <= PLAYER_HSPIN_ENDFRAME))
                                {
                                    frame += PLAYER_HSPIN_FRAMESPEED;
                                    if (frame >= (PLAYER_HSPIN_ENDFRAME + 100))
                                    {
                                        frame = PLAYER_FALL_FRAME;
                                    }
                                }
                                else if (jumped)
                                {
                                    frame += PLAYER_JUMP_FRAMESPEED;
                                    if (frame >= PLAYER_FALL_FRAME)
                                    {
                                        frame = PLAYER_FALL_FRAME;
                                    }
                                }
                                else
                                {
                                    frame = PLAYER_FALL_FRAME;
                                }

                                // A jump pressed in the air counts as a normal jump while
                                // jumpLeeway remains after leaving the ground or a roll, or as a
                                // wall jump while the wall window is open. It resets doubleJumped,
                                // so a double jump can follow.
                                if (Core.CInput.Instance.PlayerState.jump.hit)
                                {
                                    if ((jumpLeeway != 0) || ((wallJumpTime > 0) && (canWallJump)))
                                    {
                                        CRuntimeState.Data.Stats.Jumps++;
                                        if ((wallJumpTime > 0) && (canWallJump))
                                        {
                                            CRuntimeState.Data.Stats.WallJumps++;
                                        }
                                        else
                                        {
                                            CRuntimeState.Data.Stats.SingleJumps++;
                                        }

                                        state = EPlayerState.ePlayerStateAir;
                                        yv = PLAYER_JUMP_YV;
                                        jumpTime = PLAYER_JUMP_TIME;
                                        frame = PLAYER_JUMP_STARTFRAME;
                                        jumped = true;
                                        jumpLeeway = 0;
                                        doubleJumped = false;

                                        Audio.CAudio.Instance.PlaySound(m_JumpSound);

                                        // Jumping releases any entity that
                                        // UpdateStandingOnMovement had stopped.
                                        if (m_StoppedEntity != null)
                                        {
                                            m_StoppedEntity.ContinueIfJustStopped();
                                            m_StoppedEntity = null;
                                        }

                                        // A leeway jump right after a roll shows the double-jump
                                        // burst; a wall jump shows its own burst instead.
                                        if ((wallJumpTime <= 0) || (!canWallJump))
                                        {
                                            if (rolledLast)
                                            {
                                                world.particleSystem.AddParticle(world.particleDoubleJump, 1,
                                                    x / 100, 0.0f, y / 100, 0.0f,
                                                    0.0f, 0.0f, 0.0f, 0.0f,
                                                    0.0f, 0.0f);
                                            }
                                        }
                                        // The wall-jump burst sits 12 pixels to the side given by
                                        // direction. The window closes so the same wall contact
                                        // cannot be used twice.
                                        if ((wallJumpTime > 0) && (canWallJump))
                                        {
                                            world.particleSystem.AddParticle(world.particleWallJump, 1,
                                                x / 100 + (direction ? 12 : -12), 0.0f, y / 100 - 20, 0.0f,
                                                0.0f, 0.0f, 0.0f, 0.0f,
                                                0.0f, 0.0f);
                                            wallJumpTime = 0;
                                        }

                                        break;
                                    }
                                }

                                // Jump sparks are emitted every tick while a double jump is still
                                // available. That needs jumped, so walking off a ledge without
                                // jumping gives none, while bounces and hot-coal launches, which
                                // set jumped, do.
                                if ((jumped) && (!doubleJumped))
                                {
                                    if (yv < PLAYER_DOUBLEJUMP_THRESHOLD)
                                    {
                                        if (canWallJump)
                                        {
                                            world.particleSystem.AddParticle(world.particleJumpSparks, 1,
                                                x / 100 - 6, 3.0f, y / 100 - 2, 3.0f,
                                                0.1f, 0.1f, 0.0f, 0.0f,
                                                0.0f, 0.0f);

                                            world.particleSystem.AddParticle(world.particleJumpSparks, 1,
                                                x / 100 + 6, 3.0f, y / 100 - 2, 3.0f,
                                                0.1f, 0.1f, 0.0f, 0.0f,
                                                0.0f, 0.0f);
                                        }
                                        else
                                        {
                                            world.particleSystem.AddParticle(world.particleJumpSparks, 1,
                                                x / 100 - 11, 3.0f, y / 100 - 2, 3.0f,
                                                0.1f, 0.1f, 0.0f, 0.0f,
                                                0.0f, 0.0f);

                                            world.particleSystem.AddParticle(world.particleJumpSparks, 1,
                                                x / 100 + 11, 3.0f, y / 100 - 2, 3.0f,
                                                0.1f, 0.1f, 0.0f, 0.0f,
                                                0.0f, 0.0f);
                                        }



                                        // A double jump starts the spin animation and releases a
                                        // stopped entity, like a normal jump.
                                        if (Core.CInput.Instance.PlayerState.jump.hit)
                                        {
                                            CRuntimeState.Data.Stats.Jumps++;
                                            CRuntimeState.Data.Stats.DoubleJumps++;
                                            yv = PLAYER_DOUBLEJUMP_YV;
                                            jumpTime = PLAYER_DOUBLEJUMP_TIME;
                                            frame = PLAYER_HSPIN_STARTFRAME;
                                            doubleJumped = true;

                                            Audio.CAudio.Instance.PlaySound(m_DoubleJumpSound);
                                            if (m_StoppedEntity != null)
                                            {
                                                m_StoppedEntity.ContinueIfJustStopped();
                                                m_StoppedEntity = null;
                                            }
                                            
                                            world.particleSystem.AddParticle(world.particleDoubleJump, 1,
                                                x / 100, 0.0f, y / 100, 0.0f,
                                                0.0f, 0.0f, 0.0f, 0.0f,
                                                0.0f, 0.0f);
                                            break;
                                        }
                                    }
                                }

                                // A roll out of the wall window needs a roll press and xv already
                                // moving in the roll's direction, which air steering can produce
                                // after the probe zeroed it. The burst appears on the wall side.
                                if ((Core.CInput.Instance.PlayerState.rollLeft.hit) && (wallJumpTime > 0) && (canWallJump) && (xv < 0))
                                {
                                    CRuntimeState.Data.Stats.Rolls++;
                                    CRuntimeState.Data.Stats.LeftRolls++;
                                    CRuntimeState.Data.Stats.WallRolls++;
                                    direction = true;
                                    state = EPlayerState.ePlayerStateRolling;
                                    frame = PLAYER_ROLLING_STARTFRAME;
                                    xv = -PLAYER_ROLL_XV;

                                    world.particleSystem.AddParticle(world.particleWallJump, 1,
                                        x / 100 + 12, 0.0f, y / 100 - 4, 0.0f,
                                        0.0f, 0.0f, 0.0f, 0.0f,
                                        0.0f, 0.0f);

                                }
                                else if ((Core.CInput.Instance.PlayerState.rollRight.hit) && (wallJumpTime > 0) && (canWallJump) && (xv > 0))
                                {
                                    CRuntimeState.Data.Stats.Rolls++;
                                    CRuntimeState.Data.Stats.RightRolls++;
                                    CRuntimeState.Data.Stats.WallRolls++;
                                    direction = false;
                                    state = EPlayerState.ePlayerStateRolling;
                                    frame = PLAYER_ROLLING_STARTFRAME;
                                    xv = PLAYER_ROLL_XV;

                                    world.particleSystem.AddParticle(world.particleWallJump, 1,
                                        x / 100 - 12, 0.0f, y / 100 - 4, 0.0f,
                                        0.0f, 0.0f, 0.0f, 0.0f,
                                        0.0f, 0.0f);
                                }

                                // During the bounce leeway a roll press starts a roll, and is
                                // counted as a robot roll like the roll taken at the bounce
                                // itself.
                                if ( bounceRollLeeway > 0 )
                                {
                                    bounceRollLeeway--;
                                    if (Core.CInput.Instance.PlayerState.rollLeft.hit)
                                    {
                                        CRuntimeState.Data.Stats.Rolls++;
                                        CRuntimeState.Data.Stats.LeftRolls++;
                                        CRuntimeState.Data.Stats.RobotRolls++;
                                        direction = true;
                                        state = EPlayerState.ePlayerStateRolling;
                                        frame = PLAYER_ROLLING_STARTFRAME;
                                        xv = -PLAYER_ROLL_XV;
                                    }
                                    else if (Core.CInput.Instance.PlayerState.rollRight.hit)
                                    {
                                        CRuntimeState.Data.Stats.Rolls++;
                                        CRuntimeState.Data.Stats.RightRolls++;
                                        CRuntimeState.Data.Stats.RobotRolls++;
                                        direction = false;
                                        state = EPlayerState.ePlayerStateRolling;
                                        frame = PLAYER_ROLLING_STARTFRAME;
                                        xv = PLAYER_ROLL_XV;
                                    }
                                }
                            }
                        }
                    }
                    break;

                case EPlayerState.ePlayerStateGround:
                    {
                        // Touching ground ends the after-roll state, so a later leeway jump shows
                        // no roll burst.
                        rolledLast = false;

                        world.CancelEnemyChain();

                        // yv is zeroed on every ground tick, so the yv >= 0 test below always
                        // passes here.
                        yv = 0;

                        x += xv;
                        // Records this tick's horizontal move in xMovement, the same field that
                        // UpdateStandingOnMovement reads from an entity underfoot.
                        xMovement = xv;
                        if (world.hWraps())
                        {
                            x = world.hWrapped(x);
                        }

                        // Decremented before xCollision, which sets it back to 2 when the push is
                        // still blocked, so it only reaches zero a tick after the block ends.
                        if (pushing != 0)
                        {
                            pushing--;
                        }

                        // Passing true makes the first wall probe use the push collision types. A
                        // material-3 wall can kill or launch the player through HotHotCoals.
                        xCollision(true);
                        if (state != EPlayerState.ePlayerStateDead)
                        {
                            if (yv >= 0)
                            {
                                // No floor under the feet switches to Air, and the rest of the
                                // ground logic is skipped for this tick.
                                if (!world.checkWidthCollision(x, y, PLAYER_COLLISION_HALFWIDTH - 100, 0, ECollisionType.eCollisionTypeFloor))
                                {
                                    state = EPlayerState.ePlayerStateAir;
                                }
                                else
                                {
                                    // The floor entity is refreshed every ground tick. Standing
                                    // again on an entity that was stopped lets it continue.
                                    standingOn = world.getFloorEntity(x, y, PLAYER_COLLISION_HALFWIDTH - 100, 0, ECollisionType.eCollisionTypeFloor, null, null);
                                    if ((standingOn != null) && (standingOn == m_StoppedEntity))
                                    {
                                        m_StoppedEntity.ContinueIfJustStopped();
                                        m_StoppedEntity = null;
                                    }

                                    if (resetHeld && !Core.CInput.Instance.PlayerState.reset.down)
                                    {
                                        resetHeld = false;
                                    }

                                    // A ground restart needs reset held while not holding, at zero
                                    // speed, after a release, and only for characters without
                                    // restartAnywhere. On the tick the count reaches
                                    // restartLength, the level restarts and the state becomes
                                    // Restarting.
                                    if ((Core.CInput.Instance.PlayerState.reset.down) && (!holding) && (xv == 0) && (!resetHeld) && (!restartAnywhere))
                                    {
                                        restarting = true;
                                        restartCounter++;
                                        Core.CInput.Instance.AddVibration(0.03f, 0.0f, 0.4f);
                                        if (restartCounter >= restartLength)
                                        {
                                            world.RestartLevel(true);
                                            state = EPlayerState.ePlayerStateRestarting;
                                            Core.CInput.Instance.AddVibration(0.0f, 1.0f, 0.5f);
                                        }
                                    }
                                    else
                                    {
                                        if (!restartAnywhere)
                                        {
                                            restarting = false;
                                            restartCounter = 0;
                                        }

                                        // Crouching is chosen only when not restarting. It
                                        // restarts the crouch animation only on the tick it
                                        // begins, and it blocks the run input below.
                                        if ((Core.CInput.Instance.PlayerState.down.down) && (!holding))
                                        {
                                            if (!crouching)
                                            {
                                                frame = PLAYER_CROUCH_STARTFRAME;
                                            }
                                            crouching = true;
                                        }
                                        else
                                        {
                                            crouching = false;

                                            // Ground acceleration: each frame adds run_speedup
                                            // (300, or 10 on ice) toward the input direction,
                                            // capped at run_speed (300, or 150 while holding).
                                            // Starting from a push, the speed is snapped straight
                                            // to the cap.
                                            int run_speed = PLAYER_RUN_SPEED;
                                            int run_speedup = PLAYER_RUN_SPEEDUP;
                                            if (world.GetCollisionMaterial() == 2)
                                            {
                                                run_speedup = PLAYER_ICE_SPEEDUP;
                                            }
                                            if (holding)
                                            {
                                                run_speed >>= 1;
                                            }

                                            if (Core.CInput.Instance.PlayerState.right.down)
                                            {
                                                canPush = true;
                                                // Acceleration applies only at or below the cap. A
                                                // speed already above it, for example after a roll,
                                                // is left for the slowdown below to bring down.
                                                if (xv <= run_speed)
                                                {
                                                    xv += run_speedup;
                                                    // After being blocked on the right (pushing above
                                                    // zero, pushingDirection false), pressing right
                                                    // again jumps straight to the cap and skips the ice
                                                    // ramp.
                                                    if ((pushing > 0) && (!pushingDirection))
                                                    {
                                                        xv = run_speed;
                                                    }
                                                    if (xv > run_speed)
                                                    {
                                                        xv = run_speed;
                                                    }
                                                }
                                                direction = false;
                                            }
                                            else if (Core.CInput.Instance.PlayerState.left.down)
                                            {
                                                canPush = true;
                                                // Mirror of the right-hand case: blocked on the left
                                                // with pushingDirection true snaps to -run_speed.
                                                if (xv >= -run_speed)
                                                {
                                                    xv -= run_speedup;
                                                    if ((pushing > 0) && (pushingDirection))
                                                    {
                                                        xv = -run_speed;
                                                    }
                                                    if (xv < -run_speed)
                                                    {
                                                        xv = -run_speed;
                                                    }
                                                }
                                                direction = true;
                                            }
                                            else
                                            {
                                                canPush = false;
                                            }
                                        }
                                    }

                                    // Friction applies when no direction is held, when down is
                                    // held, or when the speed is beyond the cap, which is halved
                                    // while holding. From 300 it stops in 3 ticks of 100, or in 75
                                    // ticks of 4 on material 2.
                                    bool normalSpeed = false;
                                    if ((!Core.CInput.Instance.PlayerState.right.down) && (!Core.CInput.Instance.PlayerState.left.down) || (Core.CInput.Instance.PlayerState.down.down))
                                    {
                                        normalSpeed = true;
                                    }

                                    int run_speed2 = PLAYER_RUN_SPEED;
                                    if (holding)
                                    {
                                        run_speed2 >>= 1;
                                    }

                                    if ((normalSpeed) || (xv > run_speed2) || (xv < -run_speed2))
                                    {
                                        if (xv > 0)
                                        {
                                            if (world.GetCollisionMaterial() == 2)
                                            {
                                                xv -= PLAYER_ICE_SLOWDOWN;
                                            }
                                            else
                                            {
                                                xv -= PLAYER_RUN_SLOWDOWN;
                                            }
                                            if (xv < 0)
                                            {
                                                xv = 0;
                                            }
                                        }
                                        else if (xv < 0)
                                        {
                                            if (world.GetCollisionMaterial() == 2)
                                            {
                                                xv += PLAYER_ICE_SLOWDOWN;
                                            }
                                            else
                                            {
                                                xv += PLAYER_RUN_SLOWDOWN;
                                            }
                                            if (xv > 0)
                                            {
                                                xv = 0;
                                            }
                                        }
                                    }

                                    // Ground animation priority: restart loop, then holding or
                                    // carrying, crouching down, crouch release, landing, pushing,
                                    // running, and finally standing. Each loop resets frame when
                                    // it enters from outside its own range.
                                    if (restarting)
                                    {
                                        if ((frame < PLAYER_RESTART_STARTFRAME) || (frame >= PLAYER_ROLLING_STARTFRAME))
                                        {
                                            frame = PLAYER_RESTART_STARTFRAME;
                                            
                                        }
                                        frame += PLAYER_RESTART_FRAMESPEED;
                                        if (frame >= PLAYER_ROLLING_STARTFRAME)
                                        {
                                            frame = PLAYER_RESTART_STARTFRAME;
                                        }
                                    }
                                    else if (holding)
                                    {
                                        if (xv != 0)
                                        {
                                            if ((frame < PLAYER_CARRY_STARTFRAME) || (frame >= PLAYER_CARRY_ENDFRAME + 100))
                                            {
                                                frame = PLAYER_CARRY_STARTFRAME;
                                            }
                                            frame += PLAYER_CARRY_FRAMESPEED;
                                            if (frame >= PLAYER_CARRY_ENDFRAME + 100)
                                            {
                                                frame = PLAYER_CARRY_STARTFRAME;
                                            }
                                        }
                                        else
                                        {
                                            if ((frame < PLAYER_HOLDING_STARTFRAME) || (frame >= PLAYER_RESTART_STARTFRAME))
                                            {
                                                frame = PLAYER_HOLDING_STARTFRAME;

                                            }
                                            frame += PLAYER_HOLDING_FRAMESPEED;
                                            if (frame >= PLAYER_RESTART_STARTFRAME)
                                            {
                                                frame = PLAYER_HOLDING_STARTFRAME;
                                            }
                                        }

                                        particleDelay++;
                                        if (particleDelay >= 8)
                                        {
                                            particleDelay = 0;
                                        }
                                    }
                                    else if (crouching)
                                    {
                                        frame += PLAYER_CROUCH_FRAMESPEED;
                                        if (frame >= PLAYER_PUSH_STARTFRAME)
                                        {
                                            frame = PLAYER_CROUCH_ENDFRAME;
                                        }
                                    }
                                    else if ((frame > PLAYER_CROUCH_STARTFRAME) && (frame < PLAYER_PUSH_STARTFRAME))
                                    {
                                        frame -= PLAYER_CROUCH_FRAMESPEED;
                                        if (frame < PLAYER_CROUCH_STARTFRAME)
                                        {
                                            frame = PLAYER_CROUCH_STARTFRAME;
                                        }
                                    }
                                    else if (landTime > 0)
                                    {
                                        landTime--;
                                        frame = PLAYER_LAND_FRAME;
                                    }
                                    else if (pushing != 0)
                                    {
                                        // The push loop covers 2000 to 2599 at 10 a tick; the
                                        // sweat counter fills to 150 first.
                                        if ((frame < PLAYER_PUSH_STARTFRAME) || (frame >= PLAYER_YAY_STARTFRAME))
                                        {
                                            frame = PLAYER_PUSH_STARTFRAME;
                                        }
                                        frame += PLAYER_PUSH_FRAMESPEED;
                                        if (frame >= PLAYER_YAY_STARTFRAME)
                                        {
                                            frame = PLAYER_PUSH_STARTFRAME;
                                        }

                                        if (sweatCounter >= 150)
                                        {
                                            if (xv < 0)
                                            {
                                                particleDelay++;
                                                if (particleDelay >= 8)
                                                {
                                                    particleDelay = 0;
                                                }
                                            }
                                            else if (xv > 0)
                                            {
                                                particleDelay++;
                                                if (particleDelay >= 8)
                                                {
                                                    particleDelay = 0;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            sweatCounter++;
                                        }
                                    }
                                    else if ((xv != 0) && (!normalSpeed))
                                    {
                                        if (frame < PLAYER_RUN_STARTFRAME)
                                        {
                                            frame = PLAYER_RUN_STARTFRAME;
                                        }
                                        frame += PLAYER_RUN_FRAMESPEED;
                                        if (frame >= PLAYER_JUMP_STARTFRAME)
                                        {
                                            frame = PLAYER_RUN_STARTFRAME;
                                        }
                                    }
                                    else
                                    {
                                        frame += PLAYER_STAND_FRAMESPEED;
                                        if (frame >= PLAYER_RUN_STARTFRAME)
                                        {
                                            frame = PLAYER_STAND_STARTFRAME;
                                        }
                                    }

                                    // Material 3 under the feet launches the player upward, or
                                    // burns them if the hot-coal timer is still running. Either
                                    // way the jump, roll and exit checks are skipped.
                                    if (world.GetCollisionMaterial() == 3)
                                    {
                                        HotHotCoals(0, -1);
                                        break;
                                    }

                                    // Refreshed every ground tick, so a jump still works for a few
                                    // ticks after walking off an edge.
                                    jumpLeeway = PLAYER_JUMP_LEEWAY;
                                    // No jump while holding. The jump resets jump timing and the
                                    // animation, and releases a stopped entity.
                                    if ((Core.CInput.Instance.PlayerState.jump.hit) && (!holding))
                                    {
                                        CRuntimeState.Data.Stats.Jumps++;
                                        CRuntimeState.Data.Stats.SingleJumps++;
                                        state = EPlayerState.ePlayerStateAir;
                                        yv = PLAYER_JUMP_YV;
                                        jumpTime = PLAYER_JUMP_TIME;
                                        frame = PLAYER_JUMP_STARTFRAME;
                                        jumped = true;
                                        jumpLeeway = 0;

                                        Audio.CAudio.Instance.PlaySound(m_JumpSound);

                                        if (m_StoppedEntity != null)
                                        {
                                            m_StoppedEntity.ContinueIfJustStopped();
                                            m_StoppedEntity = null;
                                        }
                                    }
                                    else
                                    {
                                        // A ground roll keeps the current speed on material 2
                                        // instead of setting 580, so on that floor a roll from
                                        // standing does not move the player.
                                        if ((Core.CInput.Instance.PlayerState.rollLeft.hit))
                                        {
                                            CRuntimeState.Data.Stats.Rolls++;
                                            CRuntimeState.Data.Stats.LeftRolls++;
                                            CRuntimeState.Data.Stats.NormalRolls++;
                                            direction = true;
                                            state = EPlayerState.ePlayerStateRolling;
                                            frame = PLAYER_ROLLING_STARTFRAME;
                                            if (world.GetCollisionMaterial() != 2)
                                            {
                                                xv = -PLAYER_ROLL_XV;
                                            }

                                        }
                                        else if ((Core.CInput.Instance.PlayerState.rollRight.hit))
                                        {
                                            CRuntimeState.Data.Stats.Rolls++;
                                            CRuntimeState.Data.Stats.RightRolls++;
                                            CRuntimeState.Data.Stats.NormalRolls++;
                                            direction = false;
                                            state = EPlayerState.ePlayerStateRolling;
                                            frame = PLAYER_ROLLING_STARTFRAME;
                                            if (world.GetCollisionMaterial() != 2)
                                            {
                                                xv = PLAYER_ROLL_XV;
                                            }
                                        }

                                        // The exit test runs even when a roll started just above,
                                        // and then overrides the state with Yay.
                                        if (world.InExit(x, y))
                                        {
                                            state = EPlayerState.ePlayerStateYay;
                                            frame = PLAYER_YAY_STARTFRAME;
                                            Core.CInput.Instance.AddVibration(0.0f, 0.5f, 0.4f);

                                            // Voice choice: Santa for level 99, YuletidePig on a
                                            // checkpoint level, Cheers when the HUD reports enough
                                            // coffees for a life, otherwise Yeah.
                                            if (CRuntimeState.Level == 99)
                                            {
                                                Audio.CAudio.Instance.PlayVoice(m_SantaVoice);
                                            }
                                            else if (CRuntimeState.IsLevelCheckpoint())
                                            {
                                                Audio.CAudio.Instance.PlayVoice(m_YuletidePigVoice);
                                            }
                                            else if (CHUD.Instance.EnoughCoffeesForLife())
                                            {
                                                Audio.CAudio.Instance.PlayVoice(m_CheersVoice);
                                            }
                                            else
                                            {
                                                Audio.CAudio.Instance.PlayVoice(m_YeahVoice);
                                            }

                                            world.FinishedLevel();
                                        }
                                    }
                                }
                            }
                        }
                    }
                    break;

                case EPlayerState.ePlayerStateYay:
                    {
                        // Loops the yay cells until the end frame + 100, using the per-type end
                        // and speed.
                        frame += PLAYER_YAY_FRAMESPEED;
                        if (frame >= (PLAYER_YAY_ENDFRAME_NONCONST + 100))
                        {
                            frame = PLAYER_YAY_STARTFRAME;
                        }
                    }
                    break;

                case EPlayerState.ePlayerStateDead:
                    {
                        frame += PLAYER_DEAD_FRAMESPEED;
                        if (frame >= PLAYER_HOLDING_STARTFRAME)
                        {
                            frame = PLAYER_DEAD_ENDFRAME;
                        }
                    }
                    break;

                case EPlayerState.ePlayerStateRestarting:
                    {
                        frame += PLAYER_RESTART_FRAMESPEED;
                        if (frame >= PLAYER_ROLLING_STARTFRAME)
                        {
                            frame = PLAYER_RESTART_STARTFRAME;
                        }
                    }
                    break;

                case EPlayerState.ePlayerStateRolling:
                    {
                        // Rolling changes only x. y stays fixed and there is no floor test, so a
                        // roll carries straight across gaps until it ends or hits a wall.
                        rolledLast = true;
                        crouching = false;

                        canPush = true;

                        yv = 0;

                        x += xv;
                        if (world.hWraps())
                        {
                            x = world.hWrapped(x);
                        }

                        // The previous frame is kept so the roll sounds can fire on the tick frame
                        // first crosses a mark.
                        int oldFrame = frame;

                        // A finished roll puts the player in the air with frame 6500; the code
                        // below still runs this tick.
                        frame += PLAYER_ROLLING_FRAMESPEED;
                        if (frame >= PLAYER_WALLJUMP_FRAME)
                        {
                            frame = PLAYER_ROLLING_ENDFRAME;
                            state = EPlayerState.ePlayerStateAir;
                        }

                        // pushing is cleared before xCollision, so a value above zero afterwards
                        // means a wall stopped this roll, which ends it in the Air state.
                        pushing = 0;
                        xCollision(true);
                        if (state != EPlayerState.ePlayerStateDead)
                        {
                            if (pushing > 0)
                            {
                                state = EPlayerState.ePlayerStateAir;
                            }
                            else
                            {
                                jumpLeeway = PLAYER_JUMP_LEEWAY;
                                if (Core.CInput.Instance.PlayerState.jump.hit)
                                {
                                    CRuntimeState.Data.Stats.Jumps++;
                                    CRuntimeState.Data.Stats.RollJumps++;

                                    state = EPlayerState.ePlayerStateAir;
                                    yv = PLAYER_JUMP_YV;
                                    jumpTime = PLAYER_JUMP_TIME;
                                    frame = PLAYER_JUMP_STARTFRAME;
                                    jumped = true;
                                    jumpLeeway = 0;

                                    Audio.CAudio.Instance.PlaySound(m_JumpSound);
                                    if (m_StoppedEntity != null)
                                    {
                                        m_StoppedEntity.ContinueIfJustStopped();
                                        m_StoppedEntity = null;
                                    }
                                    
                                    // The roll-jump burst shows only when there is no normal
                                    // collision 100 below the feet, that is, when the jump starts
                                    // off the ground.
                                    if (!world.checkCollision(x, y + 100, ECollisionType.eCollisionTypeNormal, this))
                                    {
                                        world.particleSystem.AddParticle(world.particleDoubleJump, 1,
                                            x / 100, 0.0f, y / 100, 0.0f,
                                            0.0f, 0.0f, 0.0f, 0.0f,
                                            0.0f, 0.0f);
                                    }
                                }
                                else
                                {
                                    // The down sound fires on the first roll tick (5700 to 5734
                                    // crosses 5710), and the up sound on the 15th tick, when 5700
                                    // + 15 × 34 = 6210 first passes 6200.
                                    if ((oldFrame < (PLAYER_ROLLING_STARTFRAME + 10)) && (frame >= (PLAYER_ROLLING_STARTFRAME + 10)))
                                    {
                                        Audio.CAudio.Instance.PlaySound(m_RollDownSound);
                                    }
                                    if ((oldFrame < (PLAYER_ROLLING_STARTFRAME + (5 * 100))) && (frame >= (PLAYER_ROLLING_STARTFRAME + (5 * 100))))
                                    {
                                        Audio.CAudio.Instance.PlaySound(m_RollUpSound);
                                    }
                                }
                            }
                        }
                    }
                    break;
            }

            // holding is a one-tick flag; clearing it here means HoldMe must be called again for
            // the next tick to see it.
            if (holding)
            {
                holding = false;
                crouching = false;
                pushing = 0;
            }

            // Leaving the ground cancels landing, crouching, pushing and holding time. canPush
            // survives only in a roll, and a ground restart in progress is abandoned.
            if (state != EPlayerState.ePlayerStateGround)
            {
                landTime = 0;
                crouching = false;
                pushing = 0;
                holdTime = 0;
                if (state != EPlayerState.ePlayerStateRolling)
                {
                    canPush = false;
                }
                if (!restartAnywhere)
                {
                    restarting = false;
                    restartCounter = 0;
                }
            }
            if (pushing == 0)
            {
                sweatCounter = 0;
                m_PushSoundPlay = 0;
            }
            else
            {
                // Push voice: on the 30th push tick the shared m_PushCounter advances, and every
                // second such push plays the voice, at most three times for this instance.
                m_PushSoundPlay++;
                if ((m_PushSoundPlay == 30) && (m_PushSoundCount < 3))
                {
                    m_PushCounter++;
                    if (m_PushCounter == 2)
                    {
                        Audio.CAudio.Instance.PlayVoice(m_PushVoice);
                        m_PushCounter = 0;
                        m_PushSoundCount++;
                    }
                }
                else if (m_PushSoundPlay > 31)
                {
                    m_PushSoundPlay = 31;
                }
            }
            // Every state except Air clears the jump flags, so after a roll or a landing a double
            // jump needs a fresh jump first.
            if (state != EPlayerState.ePlayerStateAir)
            {
                jumpTime = 0;
                jumped = false;
                doubleJumped = false;
            }
            // Counted down after the switch, so a value of 10 set on a ground tick is 9 when the
            // next tick begins.
            if (jumpLeeway != 0)
            {
                jumpLeeway--;
            }

            // While the hot-coal timer runs, ash rises from 24 pixels above the feet every tick.
            if (hotCoalsTimer > 0)
            {
                hotCoalsTimer--;

                world.particleSystem.AddParticle(world.particleAsh, 1,
                    x / 100, 10.0f, (y - 2400) / 100, 16.0f,
                    0.0f, 0.01f, 0.0f, 0.01f,
                    0.0f, 0.0f);
            }

            // Collect checks run last, after movement, at both sides of the body and at two
            // heights (2000 and 4000 above the feet).
            world.checkCollision(x - PLAYER_COLLISION_HALFWIDTH, y - 2000, ECollisionType.eCollisionTypeCollect);
            world.checkCollision(x - PLAYER_COLLISION_HALFWIDTH, y - 4000, ECollisionType.eCollisionTypeCollect);
            world.checkCollision(x + PLAYER_COLLISION_HALFWIDTH, y - 2000, ECollisionType.eCollisionTypeCollect);
            world.checkCollision(x + PLAYER_COLLISION_HALFWIDTH, y - 4000, ECollisionType.eCollisionTypeCollect);

            // Lowered only at the end of Update, after the collect probes, so all of this tick's
            // own queries see it raised.
            midUpdate = false;
        }

        /// <summary>
        /// Emits ash at head height for a sideways push or at the feet for an upward one. If the
        /// timer is idle, it launches the player at 1280 per axis direction and starts the 90-tick
        /// timer. A wall launch also gets yv -256; for example, a wall hit on the right gives xv
        /// -1280 and yv -256. With the timer still running, it kills with the burn type instead.
        /// </summary>
        private void HotHotCoals(int xDirection, int yDirection)
        {
            if (yDirection == 0)
            {
                world.AshParticles(x, y - 2400, xDirection, yDirection);
            }
            else
            {
                world.AshParticles(x, y, xDirection, yDirection);
            }

            if (hotCoalsTimer == 0)
            {
                state = EPlayerState.ePlayerStateAir;
                xv = PLAYER_HOTHOTCOALS_V * xDirection;
                yv = PLAYER_HOTHOTCOALS_V * yDirection;
                if (yDirection == 0)
                {
                    yv -= 256;
                }
                jumpTime = 0;
                frame = PLAYER_JUMP_STARTFRAME;
                jumped = true;
                jumpLeeway = 0;

                hotCoalsTimer = PLAYER_HOTCOALS_TIMER;
                Core.CInput.Instance.AddVibration(0.0f, 1.0f, 0.3f);
            }
            else
            {
                kill(x, y - 300, EPlayerKillType.ePlayerKillTypeBurn);
            }
        }

        /// <summary>
        /// Resolves a wall hit on the side xv moves toward. It steps x back one COLLISION_STEP at a
        /// time until clear, zeroes xv, and records a push when canPush is set. stop records the
        /// side (1 right, 2 left) so that a material-3 wall can launch the player away from it.
        /// Callers check for Dead afterwards, since HotHotCoals may kill.
        /// </summary>
        protected void xCollision(bool _pushing)
        {
            int stop = 0;
            int mat = 0;
            int oldX = x;
            if (xv > 0)
            {
                // Only the first probe uses the push types when _pushing is true; the step-back
                // loop uses the overload without a type.
                if (world.checkHeightCollision(x + PLAYER_COLLISION_HALFWIDTH, y, PLAYER_COLLISION_HALFHEIGHT, PLAYER_COLLISION_HEIGHTOFFSET, _pushing ? ECollisionType.eCollisionTypePushRight : ECollisionType.eCollisionTypeNormal))
                {
                    int count = 0;
                    mat = world.GetCollisionMaterial();
                    // Gives up after 1280 steps and restores the original
                    // x. This keeps a player buried inside geometry from being dragged a long way
                    // or spinning forever, but it leaves the overlap unresolved.
                    while (world.checkHeightCollision(x + PLAYER_COLLISION_HALFWIDTH, y, PLAYER_COLLISION_HALFHEIGHT, PLAYER_COLLISION_HEIGHTOFFSET))
                    {
                        x -= COLLISION_STEP;
                        count++;
                        if (count >= 1280)
                        {
                            x = oldX;
                            break;
                        }
                    }
                    xv = 0;
                    // pushing 2 survives the next ground tick's decrement, and pushingDirection
                    // false records that the block is on the right.
                    if (canPush)
                    {
                        pushing = 2;
                        pushingDirection = false;
                    }
                    stop = 1;
                }
            }
            else if (xv < 0)
            {
                if (world.checkHeightCollision(x - PLAYER_COLLISION_HALFWIDTH, y, PLAYER_COLLISION_HALFHEIGHT, PLAYER_COLLISION_HEIGHTOFFSET, _pushing ? ECollisionType.eCollisionTypePushLeft : ECollisionType.eCollisionTypeNormal))
                {
                    int count = 0;
                    mat = world.GetCollisionMaterial();
                    while (world.checkHeightCollision(x - PLAYER_COLLISION_HALFWIDTH, y, PLAYER_COLLISION_HALFHEIGHT, PLAYER_COLLISION_HEIGHTOFFSET))
                    {
                        x += COLLISION_STEP;
                        count++;
                        if (count >= 1280)
                        {
                            x = oldX;
                            break;
                        }
                    }
                    xv = 0;
                    if (canPush)
                    {
                        pushing = 2;
                        pushingDirection = true;
                    }
                    stop = 2;
                }
            }
            // A material-3 wall pushes the player the opposite way: a block on the right launches
            // left, a block on the left launches right.
            if ((stop != 0) && (mat == 3))
            {
                if (stop == 1)
                {
                    HotHotCoals(-1, 0);
                }
                else
                {
                    HotHotCoals(1, 0);
                }
            }
        }

        /// <summary>
        /// Draws cell frame / 100 as a 64 × 64 sprite whose bottom centre sits at the feet, from a
        /// position in hundredths of a pixel. A second copy is drawn at the wrapped position when
        /// the entity straddles a wrap edge.
        /// </summary>
        public override void Draw()
        {
            C2DRenderer.DrawSprite(texture, x / 100 - 32, y / 100 - 64,
                frame / 100, 64, 64, direction, hotCoalsTimer > 0 ? Color.DarkGray : Color.White);
            if (isWrapping())
            {
                C2DRenderer.DrawSprite(texture, wrappedX() / 100 - 32, wrappedY() / 100 - 64,
                    frame / 100, 64, 64, direction, hotCoalsTimer > 0 ? Color.DarkGray : Color.White);
            }
        }

        /// <summary>
        /// Answers collision queries from the world and other entities. A dead player answers
        /// nothing. Explosion and player-check boxes are tested before the midUpdate and state
        /// guard, so they still answer during the player's own Update and in Yay or Restarting. The
        /// floor box is offered only while on the ground.
        /// </summary>
        public override bool checkCollision(int checkX, int checkY, ECollisionType collisionType)
        {
            if (state == EPlayerState.ePlayerStateDead)
            {
                return false;
            }

            if ((collisionType == ECollisionType.eCollisionTypeFloor) && (!collideAsFloor))
            {
                return false;
            }

            // An explosion point inside the 1600 × 5600 box above the feet, or inside its wrapped
            // copy, kills with the explosion type. kill itself may still refuse, for example in
            // Yay, while this still returns true.
            if (collisionType == ECollisionType.eCollisionTypeExplosion)
            {
                bool explodable = false;
                if ((checkX >= x - CHECK_COLLISION_WIDTH) && (checkY >= y - CHECK_COLLISION_HEIGHT) && (checkX < x + CHECK_COLLISION_WIDTH) && (checkY < y))
                {
                    explodable = true;
                }
                else if (isWrapping())
                {
                    int wX = wrappedX();
                    int wY = wrappedY();
                    if ((checkX >= wX - CHECK_COLLISION_WIDTH) && (checkY >= wY - CHECK_COLLISION_HEIGHT) && (checkX < wX + CHECK_COLLISION_WIDTH) && (checkY < wY))
                    {
                        explodable = true;
                    }
                }
                
                if (explodable)
                {
                    kill(x, y - 300, EPlayerKillType.ePlayerKillTypeExplosion);
                    return true;
                }
                return false;
            }

            // A point outside the player-check box does not return here; it falls through to the
            // guards below, which end in false for this type.
            if (collisionType == ECollisionType.eCollisionTypePlayerCheck)
            {
                if ((checkX >= x - CHECK_COLLISION_WIDTH) && (checkY >= y - CHECK_COLLISION_HEIGHT) && (checkX < x + CHECK_COLLISION_WIDTH) && (checkY < y))
                {
                    return true;
                }
                else if (isWrapping())
                {
                    int wX = wrappedX();
                    int wY = wrappedY();
                    if ((checkX >= wX - CHECK_COLLISION_WIDTH) && (checkY >= wY - CHECK_COLLISION_HEIGHT) && (checkX < wX + CHECK_COLLISION_WIDTH) && (checkY < wY))
                    {
                        return true;
                    }
                }
            }

            if ((midUpdate) || (state == EPlayerState.ePlayerStateDead) || (state == EPlayerState.ePlayerStateYay) || (state == EPlayerState.ePlayerStateRestarting))
            {
                return false;
            }

            // While grounded, the player offers itself as floor to points from 6400 to 1600 above
            // the feet within 1600 of x.
            if ((collisionType == ECollisionType.eCollisionTypeFloor) && (state == EPlayerState.ePlayerStateGround))
            {
                if ((checkX >= x - CHECK_COLLISION_WIDTH) && (checkY >= y - CHECK_COLLISION_HEIGHT_FULL) && (checkX < x + CHECK_COLLISION_WIDTH) && (checkY < y - (CHECK_COLLISION_BOTTOM_HEIGHT)))
                {
                    return true;
                }
                else if (isWrapping())
                {
                    int wX = wrappedX();
                    int wY = wrappedY();
                    if ((checkX >= wX - CHECK_COLLISION_WIDTH) && (checkY >= wY - CHECK_COLLISION_HEIGHT_FULL) && (checkX < wX + CHECK_COLLISION_WIDTH) && (checkY < wY - (CHECK_COLLISION_BOTTOM_HEIGHT)))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true only when the player dies now. Crush kills are ignored, and so are calls
        /// made while dead, in Yay or while Restarting. The point has to fall within 800 of x and
        /// between 200 and 4800 above the feet, or 2400 while crouching. Callers in this class pass
        /// (x, y - 300), which always falls inside.
        /// </summary>
        public bool kill(int checkX, int checkY, EPlayerKillType type)
        {
            if (type == EPlayerKillType.ePlayerKillTypeCrush)
            {
                return false;
            }

            if (state == EPlayerState.ePlayerStateDead)
            {
                return false;
            }

            bool killed = false;
            if ((state != EPlayerState.ePlayerStateYay) && (state != EPlayerState.ePlayerStateDead) && (state != EPlayerState.ePlayerStateRestarting))
            {
                if (!crouching)
                {
                    if ((checkX < x + PLAYER_COLLISION_HALFWIDTH) && (checkX > x - PLAYER_COLLISION_HALFWIDTH) && (checkY < y - 200) && (checkY > y - 4800))
                    {
                        state = EPlayerState.ePlayerStateDead;
                        frame = PLAYER_DEAD_STARTFRAME;
                        killed = true;
                    }
                }
                else
                {
                    if ((checkX < x + PLAYER_COLLISION_HALFWIDTH) && (checkX > x - PLAYER_COLLISION_HALFWIDTH) && (checkY < y - 200) && (checkY > y - 2400))
                    {
                        state = EPlayerState.ePlayerStateDead;
                        frame = PLAYER_DEAD_STARTFRAME;
                        killed = true;
                    }
                }

            }

            // A death restarts the level with RestartLevel(false), rumbles both motors, and counts
            // it in Stats.Lives and in the stat for its type.
            if (killed)
            {
                Core.CInput.Instance.AddVibration(1.0f, 1.0f, 0.5f);
                world.RestartLevel(false);
                CRuntimeState.Data.Stats.Lives++;

                bool talk = true;
                switch (type)
                {
                    case EPlayerKillType.ePlayerKillTypeBurn:
                        CRuntimeState.Data.Stats.LivesBurnt++;
                        // Burn deaths alternate voices through the shared counter: the first plays
                        // Oven, the next Turkey.
                        m_BurnDeathCounter++;
                        m_BurnDeathCounter %= 2;
                        if (m_BurnDeathCounter == 0)
                        {
                            Audio.CAudio.Instance.PlayVoice(m_TurkeyVoice);
                        }
                        else
                        {
                            Audio.CAudio.Instance.PlayVoice(m_OvenVoice);
                        }

                        talk = false;
                        break;
                    case EPlayerKillType.ePlayerKillTypeWater:
                        CRuntimeState.Data.Stats.LivesDrowned++;
                        break;
                    case EPlayerKillType.ePlayerKillTypeBullet:
                        CRuntimeState.Data.Stats.LivesShot++;
                        break;
                    case EPlayerKillType.ePlayerKillTypeExplosion:
                        CRuntimeState.Data.Stats.LivesBlownUp++;
                        break;
                    case EPlayerKillType.ePlayerKillTypeRobot:
                        CRuntimeState.Data.Stats.LivesRobot++;
                        break;
                    case EPlayerKillType.ePlayerKillTypeSpikes:
                        CRuntimeState.Data.Stats.LivesSpikes++;
                        Audio.CAudio.Instance.PlayVoice(m_BrrVoice);
                        talk = false;
                        break;
                }

                // Other deaths have a 4 in 100 chance (Next(100) giving 96–99) of the Pudding
                // voice, without advancing the rotation. Otherwise the rotation goes Stuffed,
                // Sprouts, Haggard, starting from Stuffed on the first death.
                if (talk)
                {
                    if (Core.CToolbox.Random.Next(100) > 95)
                    {
                        Audio.CAudio.Instance.PlayVoice(m_PuddingVoice);
                    }
                    else
                    {
                        m_StandardDeathCounter++;
                        m_StandardDeathCounter %= 3;
                        if (m_StandardDeathCounter == 0)
                        {
                            Audio.CAudio.Instance.PlayVoice(m_HaggardVoice);
                        }
                        else if (m_StandardDeathCounter == 1)
                        {
                            Audio.CAudio.Instance.PlayVoice(m_StuffedVoice);
                        }
                        else
                        {
                            Audio.CAudio.Instance.PlayVoice(m_SproutsVoice);
                        }
                    }
                }

                // Per-level death counts are kept only for a level index inside the table and only
                // until that level is completed.
                if ((CRuntimeState.Level >= 0) && (CRuntimeState.Level < CRuntimeState.NumLevels))
                {
                    if (!CRuntimeState.Data.Stats.LevelCompleted[CRuntimeState.Level])
                    {
                        CRuntimeState.Data.Stats.LivesPerLevel[CRuntimeState.Level]++;
                    }
                }
            }

            return killed;
        }

        internal int GetX()
        {
            return x;
        }
        internal int GetY()
        {
            return y;
        }

        /// <summary>
        /// Carries the player by the xMovement of the entity underfoot, using xCollision with xv
        /// set to that movement and restoring xv afterwards. If the player is idle and there is no
        /// floor one move further along, the entity is stopped and remembered in m_StoppedEntity,
        /// and the player is moved twice its movement again. For example, with xMovement 200 that
        /// is 200 plus a further 400.
        /// </summary>
        public override void UpdateStandingOnMovement()
        {
            if ((standingOn != null) && (standingOn.xMovement != 0))
            {
                x += standingOn.xMovement;
                newXMovement = standingOn.xMovement;
                int oldXV = xv;
                xv = standingOn.xMovement;
                xCollision(false);
                xv = oldXV;

                if ((!world.checkWidthCollision(x + standingOn.xMovement, y, PLAYER_COLLISION_HALFWIDTH, 0, ECollisionType.eCollisionTypeFloor)) && (xv == 0))
                {
                    standingOn.Stop();
                    m_StoppedEntity = standingOn;
                    oldXV = xv;
                    xv = standingOn.xMovement * 2;
                    x += xv;
                    xCollision(false);
                    xv = oldXV;
                }
            }
        }

        /// <summary>
        /// Raises holding for the current tick only, since Update clears it at its end.
        /// </summary>
        public override void HoldMe()
        {
            holding = true;
        }

        /// <summary>
        /// Lets checkCollision answer floor queries again after DisableFloorCollision.
        /// </summary>
        internal void EnableFloorCollision()
        {
            collideAsFloor = true;
        }

        internal void DisableFloorCollision()
        {
            collideAsFloor = false;
        }

        /// <summary>
        /// Each call advances a shared counter. Once it exceeds 10, each call has a 19 in 100
        /// chance (Next(100) giving 81–99) of playing a voice and resetting the counter. Voices
        /// rotate HaveIt, PigsInBlankets, NaughtyList, Coal.
        /// </summary>
        internal void PlayEnemyKillVoice()
        {
            m_EnemyKillCounter1++;
            if ((m_EnemyKillCounter1 > 10) && (Core.CToolbox.Random.Next(100) > 80))
            {
                m_EnemyKillCounter1 = 0;
                m_EnemyKillCounter2++;
                m_EnemyKillCounter2 %= 4;
                if (m_EnemyKillCounter2 == 0)
                {
                    Audio.CAudio.Instance.PlayVoice(m_CoalVoice);
                }
                else if (m_EnemyKillCounter2 == 1)
                {
                    Audio.CAudio.Instance.PlayVoice(m_HaveItVoice);
                }
                else if (m_EnemyKillCounter2 == 2)
                {
                    Audio.CAudio.Instance.PlayVoice(m_PigsInBlanketsVoice);
                }
                else
                {
                    Audio.CAudio.Instance.PlayVoice(m_NaughtyListVoice);
                }
            }
        }

        /// <summary>
        /// Plays the cracker voice on every 12th call, counted across all player instances.
        /// </summary>
        internal void PlayCrackerVoice()
        {
            m_CrackerCounter++;
            if (m_CrackerCounter == 12)
            {
                m_CrackerCounter = 0;
                Audio.CAudio.Instance.PlayVoice(m_CrackinVoice);
            }
        }
    }
}
