/*
 * Runs a robot enemy as a per-tick state machine, with variants picked by ERobotoType. Most
 * variants spawn in the air, fall, and then either walk a floor (turning at walls and ledges) or,
 * for Blue, stand and fire one bullet at a time. Gold instead floats with no gravity: it idles,
 * winds up when the player is in line in front of it, charges until it hits a wall, then turns.
 * Each tick while alive, Update probes fixed points around the body to kill the player, and
 * checkCollision lets kill, burn and explosion queries destroy it through Die. Positions and
 * velocities are in hundredths of a pixel, and frame is in hundredths of a sprite cell, as Draw
 * divides both by 100.
 */
using Microsoft.Xna.Framework.Graphics;
using DALRIREN.Core;
using DALRIREN.Audio;


namespace DALRIREN.GameState.Game.Entities
{
    class CEntityRoboto : CEntity
    {
        public enum ERobotoState
        {
            eRobotoStateAir,
            eRobotoStateGround,
            eRobotoStateShoot,
            eRobotoStateHover,
            eRobotoStateChargePrepare,
            eRobotoStateCharge,
            eRobotoStateHoverTurn
        };
        public enum ERobotoType
        {
            eRobotoTypeNormal,
            eRobotoTypeBlue,
            eRobotoTypeGreen,
            eRobotoTypeGold,
            eRobotoTypeNoir
        };

        /// <summary>
        /// Maximum downward speed while falling, in position units per tick: 1100 is 11 pixels per
        /// tick.
        /// </summary>
        public const int ROBOTO_TERMINAL_VELOCITY = 1100;
        public const int ROBOTO_STAND_FRAME = 0;
        public const int ROBOTO_WALK_STARTFRAME = 100;
        public const int ROBOTO_WALK_ENDFRAME = 800;
        public const int ROBOTO_WALK_FRAMESPEED = 15;
        public const int ROBOTO_WALK_FRAMESPEED2 = 10;
        public const int ROBOTO_WALK_SPEED = 200;
        public const int ROBOTO_TURN_TIME = 30;
        public const int ROBOTO_STEPUP_XV = 80;
        public const int ROBOTO_STEPUP_YV = -600;
        public const int ROBOTO_STEPDOWN_XV = 140;
        public const int ROBOTO_STEPDOWN_YV = -600;
        /// <summary>
        /// Horizontal reach of the probes placed ahead of the robot when walking, charging and
        /// spawning bullets: 1600 is 16 pixels from the centre.
        /// </summary>
        public const int ROBOTO_COLLISION_HALFWIDTH = 1600;
        public const int ROBOTO_COLLISION_HALFWIDTHB = 400;
        public const int ROBOTO_COLLISION_VERYLOWCOLLIDE_HALFWIDTH = 400;
        public const int ROBOTO_FLOORCOLLISION_HALFWIDTH = 800;
        public const int ROBOTOBLUE_STAND_FRAME = 0;
        public const int ROBOTOBLUE_SHOOT_STARTFRAME = 100;
        public const int ROBOTOBLUE_SHOOT_ENDFRAME = 1000;
        public const int ROBOTOBLUE_SHOOT_FRAMESPEED = 15;
        public const int ROBOTOBLUE_BULLET_FRAME = 1100;
        public const int ROBOTOBLUE_SHOOT_DELAY = 160;
        public const int ROBOTOBLUE_BULLET_V = 400;
        /// <summary>
        /// Number of ticks the robot stands still after a turn pause before it starts walking
        /// again.
        /// </summary>
        public const int ROBOTO_WALK_DELAY = 2;
        public const int ROBOTOGOLD_IDLE_STARTFRAME = 0;
        public const int ROBOTOGOLD_IDLE_ENDFRAME = 300;
        public const int ROBOTOGOLD_IDLE_FRAMESPEED = 15;
        public const int ROBOTOGOLD_CHARGE_STARTFRAME = 400;
        public const int ROBOTOGOLD_CHARGE_ENDFRAME = 700;
        public const int ROBOTOGOLD_CHARGE_FRAMESPEED = 15;
        public const int ROBOTOGOLD_CHARGEPREPARE_STARTFRAME = 800;
        public const int ROBOTOGOLD_CHARGEPREPARE_ENDFRAME = 1000;
        public const int ROBOTOGOLD_CHARGEPREPARE_FRAMESPEED = 15;
        public const int ROBOTOGOLD_TURN_STARTFRAME = 1100;
        public const int ROBOTOGOLD_TURN_ENDFRAME = 1400;
        public const int ROBOTOGOLD_TURN_FRAMESPEED = 15;
        public const int ROBOTOGOLD_CHARGE_SPEED = 400;

        /// <summary>
        /// Animation counter, with the drawn cell being frame / 100. For example, starting at 100
        /// with a speed of 15, the counter reaches 205 after 7 ticks, which moves the sprite from
        /// cell 1 to cell 2.
        /// </summary>
        protected int frame;
        protected ERobotoState state;
        protected ERobotoType type;
        protected bool active;
        protected bool direction;
        /// <summary>
        /// Ticks left to stand still. Ground uses it for the pause after turning, and HoverTurn
        /// uses it for how long the turn lasts.
        /// </summary>
        protected int pauseTime;
        /// <summary>
        /// While this is above zero, the walking state zeroes xV each tick, so the robot does not
        /// move.
        /// </summary>
        protected int walkDelay;
        protected int xV, yV;
        /// <summary>
        /// Ticks until Blue may fire again. The countdown stops at 0 and waits there while a bullet
        /// is still in flight.
        /// </summary>
        protected int shootDelay;
        /// <summary>
        /// Only one bullet can exist per robot. Its position is updated and drawn even after the
        /// robot dies.
        /// </summary>
        protected bool bulletActive;
        protected int bulletX, bulletY;

        private Texture2D texture;

        private int m_ShootSound;

        /// <summary>
        /// For Blue, phase staggers the first shot as (160 / 4) * (phase + 1) ticks. Phase 0 waits
        /// 40 ticks, and phase 3 waits 160, which is one full shot period. Gold starts in Hover, so
        /// it never enters the falling state.
        /// </summary>
        public CEntityRoboto(CEntity.SEntityParameters parameters, bool _direction, ERobotoType _type, int phase = 0)
            : base(parameters, 3200, 3200, 6400, 0)
        {
            frame = 0;
            state = ERobotoState.eRobotoStateAir;
            type = _type;
            active = true;
            direction = _direction;
            pauseTime = 0;
            walkDelay = 0;
            xV = yV = 0;
            bulletActive = false;
            
            switch(type)
            {
                case ERobotoType.eRobotoTypeNormal:
                    texture = world.contentManager.Load<Texture2D>("Textures\\Entities\\Roboto");
                    break;
                case ERobotoType.eRobotoTypeGreen:
                    texture = world.contentManager.Load<Texture2D>("Textures\\Entities\\RobotoGreen");
                    break;
                case ERobotoType.eRobotoTypeBlue:
                    texture = world.contentManager.Load<Texture2D>("Textures\\Entities\\RobotoBlue");
                    frame = ROBOTOBLUE_STAND_FRAME;
                    // The integer division gives 40, so robots with different phases fire at
                    // different points in the cycle.
                    shootDelay = (ROBOTOBLUE_SHOOT_DELAY / 4) * (phase + 1);
                    break;
                case ERobotoType.eRobotoTypeGold:
                    texture = world.contentManager.Load<Texture2D>("Textures\\Entities\\RobotoGold");
                    frame = ROBOTOGOLD_IDLE_STARTFRAME;
                    // Gold is never given a vertical velocity, so it stays at its spawn height for
                    // its whole life.
                    state = ERobotoState.eRobotoStateHover;
                    break;
                case ERobotoType.eRobotoTypeNoir:
                    texture = world.contentManager.Load<Texture2D>("Textures\\Entities\\RobotoNoir");
                    break;
            }

            // The sound ID is looked up once here and then reused for every shot.
            m_ShootSound = CAudio.Instance.GetSoundID("Shoot");
        }

        /// <summary>
        /// Sprites are 64x64 and drawn at x/100 - 32 and y/100 - 64, so (x, y) is the bottom-centre
        /// of the robot. The bullet is checked outside the active test, so it is still drawn after
        /// the robot has died.
        /// </summary>
        public override void Draw()
        {
            if(active)
            {
                //Draw robot
                if (type == ERobotoType.eRobotoTypeBlue)
                {
                    // Blue draws no second copy at the wrapped position, unlike the other variants
                    // below.
                    C2DRenderer.DrawSprite(texture, x / 100 - 32, y / 100 - 64, frame / 100, 64, 64, direction);
                }
                else
                {   
                    C2DRenderer.DrawSprite(texture, x / 100 - 32, y / 100 - 64, frame / 100, 64, 64, direction);

                    // When the robot crosses a wrapping map edge, a second copy is drawn at the
                    // wrapped coordinates so both halves are visible.
                    if (isWrapping())
                        C2DRenderer.DrawSprite(texture, wrappedX() / 100 - 32, wrappedY() / 100 - 64, frame / 100, 64, 64, direction);                   
                }
            }

            //Draw bullet
            if(bulletActive)
                C2DRenderer.DrawSprite(texture, bulletX / 100 - 32, bulletY / 100 - 32, ROBOTOBLUE_BULLET_FRAME / 100, 64, 64, direction);
        }

        /// <summary>
        /// base.Update runs first. The state switch and the player-kill probes only run while the
        /// robot is alive, but the bullet block at the end runs regardless.
        /// </summary>
        public override void Update()
        {
            base.Update();

            if(active)
            {
                switch(state)
                {
                    // Falling or jumping: velocity is applied and wrapped before the floor test,
                    // so the test sees the new position.
                    case ERobotoState.eRobotoStateAir:
                    {
                        x += xV;
                        if(world.hWraps())
                            x = world.hWrapped(x);
                        y += yV;
                        if(world.vWraps())
                            y = world.vWrapped(y);

                        //Floor collision check
                        if (yV >= 0 && world.checkWidthCollision(x, y, ROBOTO_FLOORCOLLISION_HALFWIDTH, 0, ECollisionType.eCollisionTypeRoboto, this))
                        {
                            //Move up until we no longer collide
                            int i = 0;
                            // The robot is lifted one COLLISION_STEP at a time until it is clear
                            // of the floor. The loop is capped at 1280 steps so a robot buried in
                            // solid ground cannot loop forever.
                            do
                            {
                                i++;
                                if (i > 1280)
                                    break;
                                y -= COLLISION_STEP;
                            }
                            while (world.checkWidthCollision(x, y, ROBOTO_FLOORCOLLISION_HALFWIDTH, 0, ECollisionType.eCollisionTypeRoboto, this));

                            //Move one step back down
                            y += COLLISION_STEP;

                            // Blue lands into the shooting state, which has no walking; every
                            // other type lands into the walking state.
                            if(type != ERobotoType.eRobotoTypeBlue)
                                state = ERobotoState.eRobotoStateGround;
                            else
                                state = ERobotoState.eRobotoStateShoot;

                            // xV is zeroed so the walking state picks a fresh walk speed from
                            // direction on its first tick. pauseTime is cleared so walking starts
                            // at once.
                            xV = 0;
                            pauseTime = 0;
                        }
                        else
                        {
                            // Each tick in the air adds gravity to yV, capped at terminal
                            // velocity. For example, a step-up jump starts at -600 and keeps
                            // gaining gravity until yV is positive again.
                            yV += CWorld.GRAVITY;
                            if (yV > ROBOTO_TERMINAL_VELOCITY)
                                yV = ROBOTO_TERMINAL_VELOCITY;
                        }
                        break;
                    }
                    // Walking on ground. The probes ahead of the robot decide its next move, in
                    // this priority: a tall wall means turn, a low step means jump, and a ledge
                    // with no ground close below means turn (except for Green).
                    case ERobotoState.eRobotoStateGround:
                    {
                        yV = 0;

                        //Check for pause
                        if (pauseTime > 0)
                        {
                            // While paused (after a turn), the robot shows its standing frame and
                            // does not move or probe.
                            frame = ROBOTO_STAND_FRAME;
                            pauseTime--;
                        }
                        else
                        {
                            //Check for first entrace
                            if (xV == 0)
                                xV = direction ? -ROBOTO_WALK_SPEED : ROBOTO_WALK_SPEED;
                            //Check for delay to take a step
                            if (walkDelay > 0 && pauseTime == 0)
                            {
                                // Zeroing xV here stops movement this tick. On the next tick, xV
                                // is 0 again, so the line above restores the walk speed.
                                walkDelay--;
                                xV = 0;
                            }
                            //Move
                            x += xV;
                            if(world.hWraps())
                                x = world.hWrapped(x);
                            //Animate
                            if (frame < ROBOTO_WALK_STARTFRAME || frame >= ROBOTO_WALK_ENDFRAME + 100)
                                frame = ROBOTO_WALK_STARTFRAME;
                            // Cells 2 and 6 advance by 10 instead of 15, so they stay on screen
                            // for 10 ticks instead of about 7.
                            if (frame / 100 == 2 || frame / 100 == 6)
                                frame += ROBOTO_WALK_FRAMESPEED2;
                            else
                                frame += ROBOTO_WALK_FRAMESPEED;
                            if (frame >= ROBOTO_WALK_ENDFRAME + 100)
                                frame = ROBOTO_WALK_STARTFRAME;

                            // A signed unit pointing in the walking direction, used to place every
                            // probe ahead of the robot.
                            int incrementX = direction ? -1 : 1;

                            //Floor ahead collision check
                            bool hitfloor = false;
                            // Probes 8 pixels below the feet, at 16 and 4 pixels ahead. If either
                            // finds solid ground, there is no ledge directly in front.
                            if (world.checkCollision(x + incrementX * ROBOTO_COLLISION_HALFWIDTH, y + 800, ECollisionType.eCollisionTypeRoboto, this) ||
                                world.checkCollision(x + incrementX * 400, y + 800, ECollisionType.eCollisionTypeRoboto, this))
                                hitfloor = true;

                            //Collision check (to see if we need to go up one step)
                            bool stepUp = false;
                            // A solid point 4 pixels above the feet, 16 pixels ahead, means a low
                            // obstacle. The robot backs off until that probe is clear, then moves
                            // forward one step so it rests flush against the step.
                            if (world.checkCollision(x + incrementX * ROBOTO_COLLISION_HALFWIDTH, y - 400, ECollisionType.eCollisionTypeRoboto, this))
                            {
                                //We need to step up... 
                                //Move until we are no longer colliding
                                int i = 0;
                                do
                                {
                                    i++;
                                    if (i > 1280)
                                        break;
                                    x -= incrementX * COLLISION_STEP;
                                }
                                while (world.checkCollision(x + incrementX * ROBOTO_COLLISION_HALFWIDTH, y - 400, ECollisionType.eCollisionTypeRoboto, this));
                                x += incrementX * COLLISION_STEP;
                                stepUp = true;
                            }
                            //Collision check (to see if we need to go up two steps)
                            bool stepUp2 = false;
                            // A solid point 36 pixels above the feet, 16 pixels ahead, means the
                            // obstacle is too tall to climb. The same back-off-and-return leaves
                            // the robot against the wall.
                            if (world.checkCollision(x + incrementX * ROBOTO_COLLISION_HALFWIDTH, y - 3600, ECollisionType.eCollisionTypeRoboto, this))
                            {
                                //Move until we are no longer colliding
                                int i = 0;
                                do
                                {
                                    i++;
                                    if (i > 1280)
                                        break;
                                    x -= incrementX * COLLISION_STEP;
                                }
                                while (world.checkCollision(x + incrementX * ROBOTO_COLLISION_HALFWIDTH, y - 3600, ECollisionType.eCollisionTypeRoboto, this));
                                x += incrementX * COLLISION_STEP;
                                stepUp2 = true;
                            }

                            //Wall Collision check
                            if (stepUp2)
                            {
                                //Turn around
                                pauseTime = ROBOTO_TURN_TIME;
                                direction = !direction;
                                xV = 0;
                                //Take delay
                                walkDelay = ROBOTO_WALK_DELAY;
                            }
                            else if (stepUp)
                            {
                                // Climbing is a small jump through the falling state: 80 units per
                                // tick forward and -600 upward. The Air state handles gravity and
                                // landing.
                                state = ERobotoState.eRobotoStateAir;
                                xV = incrementX * ROBOTO_STEPUP_XV;
                                yV = ROBOTO_STEPUP_YV;
                            }
                            else if (!hitfloor)
                            {
                                //Check for step down collision
                                bool stepDown = false;
                                // With no floor directly ahead, a solid point up to 36 pixels
                                // below the feet counts as a drop shallow enough to walk off. The
                                // robot keeps walking, and the floor check below then switches it
                                // to Air.
                                if (world.checkCollision(x + incrementX * ROBOTO_COLLISION_HALFWIDTH, y + 3600, ECollisionType.eCollisionTypeRoboto, this))
                                    stepDown = true;

                                //If we can't step down, turn around
                                if (!stepDown && type != ERobotoType.eRobotoTypeGreen)
                                {
                                    //Turn Around
                                    pauseTime = ROBOTO_TURN_TIME;
                                    direction = !direction;
                                    xV = 0;
                                    //Take delay
                                    walkDelay = ROBOTO_WALK_DELAY;
                                }
                            }
                        }

                        //Floor collision check
                        if (!world.checkWidthCollision(x, y, ROBOTO_FLOORCOLLISION_HALFWIDTH, 0, ECollisionType.eCollisionTypeRoboto, this))
                        {
                            state = ERobotoState.eRobotoStateAir;
                            xV = 0;
                        }
                        else
                        {
                            standingOn = world.getFloorEntity(x, y, ROBOTO_FLOORCOLLISION_HALFWIDTH, 0, ECollisionType.eCollisionTypeRoboto, this);
                        }

                        // This is checked after the floor queries above. When the world reports
                        // material 3, the robot dies and ash particles are spawned at its feet.
                        if(world.GetCollisionMaterial() == 3)
                        {
                            Die();
                            world.AshParticles(x, y, 0, -1);
                        }
                        
                        break;
                    }
                    // Blue's stationary firing state. It can only leave this state by losing its
                    // floor, and on landing it comes back here.
                    case ERobotoState.eRobotoStateShoot:
                        {
                            xV = 0;
                            yV = 0;

                            if (!world.checkWidthCollision(x, y, ROBOTO_FLOORCOLLISION_HALFWIDTH, 0, ECollisionType.eCollisionTypeRoboto, this))
                            {
                                state = ERobotoState.eRobotoStateAir;
                            }
                            else
                            {
                                standingOn = world.getFloorEntity(x, y, ROBOTO_FLOORCOLLISION_HALFWIDTH, 0, ECollisionType.eCollisionTypeRoboto, this);

                                //Check if its time to shoot
                                if (shootDelay != 0)
                                    shootDelay--;

                                // A new shot needs both the countdown at 0 and no bullet in
                                // flight. The bullet spawns 16 pixels ahead and 36 pixels above
                                // the feet, and the countdown resets to 160 ticks.
                                if (shootDelay == 0 && !bulletActive)
                                {
                                    bulletActive = true;
                                    if (!direction)
                                        bulletX = x + ROBOTO_COLLISION_HALFWIDTH;
                                    else
                                        bulletX = x - ROBOTO_COLLISION_HALFWIDTH;
                                    bulletY = y - 3600;

                                    shootDelay = ROBOTOBLUE_SHOOT_DELAY;

                                    //Animate
                                    frame = ROBOTOBLUE_SHOOT_STARTFRAME;

                                    CAudio.Instance.PlaySound(m_ShootSound);
                                }

                                // The shot animation plays frames 100 to 999 once, taking 60 ticks
                                // at 15 per tick, then returns to the standing frame. The standing
                                // frame stays until the next shot, because the advance only runs
                                // when frame is not the standing frame.
                                if (frame != ROBOTOBLUE_STAND_FRAME)
                                {
                                    frame += ROBOTOBLUE_SHOOT_FRAMESPEED;
                                    if (frame >= ROBOTOBLUE_SHOOT_ENDFRAME)
                                        frame = ROBOTOBLUE_STAND_FRAME;
                                }
                            }
                            break;
                        }
                    // Gold idles on cells 0 to 3 until the player is in line in front of it.
                    case ERobotoState.eRobotoStateHover:
                        {
                            frame += ROBOTOGOLD_IDLE_FRAMESPEED;
                            if (frame >= ROBOTOGOLD_IDLE_ENDFRAME + 100)
                                frame = ROBOTOGOLD_IDLE_STARTFRAME;

                            if (PlayerInChargeRange())
                            {
                                state = ERobotoState.eRobotoStateChargePrepare;
                                frame = ROBOTOGOLD_CHARGEPREPARE_STARTFRAME;
                            }

                            break;
                        }
                    // The wind-up plays frames 800 to 1099 once (20 ticks), then the charge begins
                    // from the charge loop's first frame.
                    case ERobotoState.eRobotoStateChargePrepare:
                        {
                            frame += ROBOTOGOLD_CHARGEPREPARE_FRAMESPEED;
                            if (frame >= ROBOTOGOLD_CHARGEPREPARE_ENDFRAME + 100)
                            {
                                state = ERobotoState.eRobotoStateCharge;
                                frame = ROBOTOGOLD_CHARGE_STARTFRAME;
                            }
                            break;
                        }
                    // Gold moves 400 units (4 pixels) per tick while looping cells 4 to 7. It has
                    // no floor or gravity checks in this state.
                    case ERobotoState.eRobotoStateCharge:
                        {
                            frame += ROBOTOGOLD_CHARGE_FRAMESPEED;
                            if (frame >= ROBOTOGOLD_CHARGE_ENDFRAME + 100)
                                frame = ROBOTOGOLD_CHARGE_STARTFRAME;

                            int dir = direction ? -1 : 1;

                            x += ROBOTOGOLD_CHARGE_SPEED * dir;

                            if (world.hWraps())
                                x = world.hWrapped(x);

                            //Check if we hit a wall
                            bool stop = false;
                            // The wall probe covers a vertical span at the front edge. On a hit,
                            // the probe is repeated with a mirror collision type for the facing
                            // side; its result is discarded, so it is issued only for the query's
                            // effect in the world.
                            if (world.checkHeightCollision(x + dir * ROBOTO_COLLISION_HALFWIDTH, y - 3200, 2600, 0, ECollisionType.eCollisionTypeRoboto, this))
                            {
                                if (direction)
                                    world.checkHeightCollision(x + dir * ROBOTO_COLLISION_HALFWIDTH, y - 3200, 2600, 0, ECollisionType.eCollisionTypeRobotoMirrorRight, this);
                                else
                                    world.checkHeightCollision(x + dir * ROBOTO_COLLISION_HALFWIDTH, y - 3200, 2600, 0, ECollisionType.eCollisionTypeRobotoMirrorLeft, this);

                                //We need to step back...
                                //Move until we are no longer colliding
                                int i = 0;
                                // The robot backs off until the front probe is clear, then moves
                                // forward one step so it stays pressed against the wall. The loop
                                // is capped at 1280 iterations, as elsewhere.
                                do
                                {
                                    i++;
                                    if (i > 1280)
                                        break;
                                    x -= dir * COLLISION_STEP;
                                }
                                while (world.checkHeightCollision(x + dir * ROBOTO_COLLISION_HALFWIDTH, y - 3200, 2600, 0, ECollisionType.eCollisionTypeRoboto, this));

                                x += dir * COLLISION_STEP;

                                stop = true;
                            }

                            //Stop if we hit a wall...
                            if (stop && !PlayerInChargeRange())
                            {
                                state = ERobotoState.eRobotoStateHoverTurn;
                                // Direction is flipped here, at the start of the turn, so Hover
                                // and the next range check already face the new way.
                                direction = !direction;      
                                frame = ROBOTOGOLD_TURN_STARTFRAME;
                                pauseTime = ROBOTO_TURN_TIME;    //Set a pause
                            }

                            break;
                        }
                    // Loops the turn frames for ROBOTO_TURN_TIME ticks, then returns to idle
                    // hovering.
                    case ERobotoState.eRobotoStateHoverTurn:
                        {
                            frame += ROBOTOGOLD_TURN_FRAMESPEED;
                            if (frame >= ROBOTOGOLD_TURN_ENDFRAME + 100)
                                frame = ROBOTOGOLD_TURN_STARTFRAME;

                            //Restore from pause
                            pauseTime--;

                            if (pauseTime <= 0)
                            {
                                state = ERobotoState.eRobotoStateHover;
                                frame = ROBOTOGOLD_IDLE_STARTFRAME;
                            }

                            break;
                        }
                }

                //Kill the player!
                world.killPlayer(x + 2000, y - 400, EPlayerKillType.ePlayerKillTypeRobot);
                world.killPlayer(x - 2000, y - 400, EPlayerKillType.ePlayerKillTypeRobot);
                world.killPlayer(x + 2000, y - 2400, EPlayerKillType.ePlayerKillTypeRobot);
                world.killPlayer(x - 2000, y - 2400, EPlayerKillType.ePlayerKillTypeRobot);
                if (type != ERobotoType.eRobotoTypeGold)
                {
                    world.killPlayer(x + 2000, y + 400, EPlayerKillType.ePlayerKillTypeRobot);
                    world.killPlayer(x - 2000, y + 400, EPlayerKillType.ePlayerKillTypeRobot);
                }
                world.killPlayer(x, y + 400, EPlayerKillType.ePlayerKillTypeRobot);

            }

            // This block is outside the active check, so a bullet fired before the robot died
            // keeps flying and can still kill.
            if(bulletActive)
            {
                // The bullet's travel direction is read from the robot's direction each tick, at 4
                // pixels per tick.
                if (!direction)
                    bulletX += ROBOTOBLUE_BULLET_V;
                else
                    bulletX -= ROBOTOBLUE_BULLET_V;

                world.killPlayer(bulletX, bulletY, EPlayerKillType.ePlayerKillTypeBullet);

                // The bullet is removed when it hits solid terrain, or comes within 16 pixels of
                // either map edge. The map width in position units is MapWidth * TILE_SIZE * 100.
                // Its death particle is spawned in pixel coordinates.
                if (world.checkCollision(bulletX, bulletY, ECollisionType.eCollisionTypeRoboto, this) || bulletX < ROBOTO_COLLISION_HALFWIDTH
                    || bulletX > world.MapWidth() * CGameGameState.TILE_SIZE * 100 - ROBOTO_COLLISION_HALFWIDTH)
                {
                    bulletActive = false;
                    world.particleSystem.AddParticle(world.particleBulletDeath, 1, bulletX / 100, 0, bulletY / 100, 0, 0, 0, 0, 0, 0, 0);
                }
            }
        }

        /// <summary>
        /// Vertically, the player must be between 64 pixels above and 4 pixels below the robot's
        /// feet. Horizontally, they must be more than 24 pixels in front in the facing direction,
        /// with no upper limit. For example, at x = 10000 facing right, a player at x = 12500
        /// passes (12500 &gt; 12400).
        /// </summary>
        private bool PlayerInChargeRange()
        {
            //Check that player is in sight, in our range and that we are facing them
            int playerX = world.GetPlayerX();
            int playerY = world.GetPlayerY();

            if (playerY > y - 6400 && playerY < y + 400)
            {
                if (direction)
                {
                    if (playerX < x - 2400)
                        return true;
                }
                else
                {
                    if (playerX > x + 2400)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Answers other entities' point queries, and always returns false when the robot is
        /// inactive. The bounds are checked at both the real and the wrapped position.
        /// </summary>
        public override bool checkCollision(int checkX, int checkY, ECollisionType collisionType)
        {
            bool hit = false;
            
            if(active)
            {
                // Kill and explosion points within 32 pixels either side and 64 pixels above the
                // feet destroy the robot. It still returns false, so the caller never treats a
                // robot as solid for these types.
                if (collisionType == ECollisionType.eCollisionTypeKill || collisionType == ECollisionType.eCollisionTypeExplosion)
                {
                    if (checkX >= x - 3200 && checkY >= y - 6400 && checkX < x + 3200 && checkY < y)
                        hit = true;

                    if (isWrapping())
                    {
                        int wX = wrappedX();
                        int wY = wrappedY();
                        if (checkX >= wX - 3200 && checkY >= wY - 6400 && checkX < wX + 3200 && checkY < wY)
                            hit = true;
                    }

                    if (hit)
                        Die();

                    return false;
                }
                else if(collisionType == ECollisionType.eCollisionTypeBurn)
                {
                    // Burn works the same way, but with a narrower box of 28 pixels either side.
                    if (checkX >= x - 2800 && checkY >= y - 6400 && checkX < x + 2800 && checkY < y)
                        hit = true;

                    if (isWrapping())
                    {
                        int wX = wrappedX();
                        int wY = wrappedY();
                        if (checkX >= wX - 2800 && checkY >= wY - 6400 && checkX < wX + 2800 && checkY < wY)
                            hit = true;
                    }

                    if (hit)
                        Die();

                    return false;
                }
                else if (collisionType != ECollisionType.eCollisionTypeRoboto && collisionType != ECollisionType.eCollisionTypeFloor)
                {
                    if (checkX >= x - ROBOTO_COLLISION_HALFWIDTH && checkY >= y - 4800 && checkX < x + ROBOTO_COLLISION_HALFWIDTH && checkY < y)
                        return true;

                    if (isWrapping())
                    {
                        int wX = wrappedX();
                        int wY = wrappedY();
                        if (checkX >= wX - ROBOTO_COLLISION_HALFWIDTH && checkY >= wY - 4800 && checkX < wX + ROBOTO_COLLISION_HALFWIDTH && checkY < wY)
                            return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// When standing on a moving entity, the robot is carried by its xMovement, and that
        /// movement is recorded in newXMovement. If being carried pushes the robot into a wall, it
        /// is backed off with the same stepping loop as charging.
        /// </summary>
        public override void UpdateStandingOnMovement()
        {
            if (standingOn != null && standingOn.xMovement != 0)
            {
                x += standingOn.xMovement;
                newXMovement = standingOn.xMovement;

                int dir = standingOn.xMovement > 0 ? 1 : -1;

                if (world.checkHeightCollision(x + dir * ROBOTO_COLLISION_HALFWIDTH, y - 3200, 2600, 0, ECollisionType.eCollisionTypeRoboto, this))
                {
                    //We need to step back...
                    //Move until we are no longer colliding
                    int i = 0;
                    do
                    {
                        i++;
                        if (i > 1280)
                            break;
                        x -= dir * COLLISION_STEP;
                    }
                    while (world.checkHeightCollision(x + dir * ROBOTO_COLLISION_HALFWIDTH, y - 3200, 2600, 0, ECollisionType.eCollisionTypeRoboto, this));

                    x += dir * COLLISION_STEP;

                    //Confirm sitting on floor...
                    if (!world.checkWidthCollision(x, y, ROBOTO_FLOORCOLLISION_HALFWIDTH, 0, ECollisionType.eCollisionTypeRoboto, this))
                        standingOn.Stop();
                }
            }
        }

        /// <summary>
        /// Sends ten probes along each side of a square around the robot. The columns are at x ± 36
        /// pixels from 4 pixels below the feet upward in 7.2-pixel steps. The rows are at 4 pixels
        /// below the feet and 68 pixels above, from x - 36 pixels rightward. Passing the explosion
        /// type lets nearby entities react, including other robots, whose checkCollision calls Die
        /// for explosions.
        /// </summary>
        private void CheckCollisionAround(ECollisionType collisionType)
        {
            for(int i = 0; i < 10; i++)    //Look for kill blocks around us
            {
                world.checkCollision(x + 3600, y + 400 - (720 * i), collisionType, this);
                world.checkCollision(x - 3600, y + 400 - (720 * i), collisionType, this);
                world.checkCollision(x - 3600 + (720 * i), y + 400, collisionType, this);
                world.checkCollision(x - 3600 + (720 * i), y - 6800, collisionType, this);
            }
        }

        /// <summary>
        /// Can be reached many times, from checkCollision, the material check and explosions. The
        /// active guard ensures the stats, enemy count and explosion happen only once per robot.
        /// </summary>
        private void Die()
        {
            if(active)
            {
                // The total robot count is always incremented, along with exactly one counter for
                // this robot's type.
                CRuntimeState.Data.Stats.Robots++;
                switch (type)
                {
                    case ERobotoType.eRobotoTypeNormal:
                        CRuntimeState.Data.Stats.RedRobots++;
                        break;

                    case ERobotoType.eRobotoTypeGreen:
                        CRuntimeState.Data.Stats.GreenRobots++;
                        break;

                    case ERobotoType.eRobotoTypeBlue:
                        CRuntimeState.Data.Stats.BlueRobots++;
                        break;

                    case ERobotoType.eRobotoTypeGold:
                        CRuntimeState.Data.Stats.GoldRobots++;
                        break;

                    case ERobotoType.eRobotoTypeNoir:
                        CRuntimeState.Data.Stats.NoirRobots++;
                        break;
                }

                active = false;
                // The robot is marked inactive before the explosion probes below. This way, a
                // chain of explosions reaching this robot again ends at the guard.
                world.DecreaseEnemies();

                CInput.Instance.AddVibration(0.5f, 0.0f, 0.2f);

                if(type == ERobotoType.eRobotoTypeNoir)
                {
                    // Noir sets off a big explosion centred 32 pixels above its feet, probes
                    // around itself with the explosion type, and sets the kill collision response.
                    // Other types use a normal explosion and the bounce response.
                    world.BigExplosion(x, y - 3200);
                    CheckCollisionAround(ECollisionType.eCollisionTypeExplosion);    //Look for kill blocks around us
                    world.setCollisionResponse(ECollisionResponse.eCollisionResponseKill);
                }
                else
                {
                    world.Explosion(x, y - 3200);
                    world.setCollisionResponse(ECollisionResponse.eCollisionResponseBounce);
                }
            }
        }
    }
}
