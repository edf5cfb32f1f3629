/*
 * Runs a one-tile hazard that fires a two-tile flame in one of four directions: never, always, or
 * on a repeating cycle. Positions and sizes are in hundredths of a pixel and are divided by 100
 * for drawing. Each Update advances a four-cell flame animation and steps the cycle, playing a
 * sound when the flame lights. While lit it probes a grid of points in the flame area against the
 * player and the world. Draw and checkCollision also handle the second copy shown when the entity
 * wraps across the world edge.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using DALRIREN.Core;
using DALRIREN.Audio;

namespace DALRIREN.GameState.Game.Entities
{
    class CEntityFlamethrower : CEntity
    {
        public enum EType
        {
            Off,
            Alternate,
            On
        }

        /// <summary>
        /// Length of one Alternate cycle in updates; the flame is lit while the timer is 0 to 60,
        /// which is 61 of every 160 updates.
        /// </summary>
        public const int FLAME_DELAY = 160;

        Texture2D bodyTexture;
        Texture2D flameTexture;
        int width;
        int height;
        EType type;
        int direction;

        int flameOffsetX;
        int flameOffsetY;
        int flameSizeX;
        int flameSizeY;

        //Compiled stuff
        bool flameOn;
        /// <summary>
        /// -1 for Off and On, where the timer is never advanced.
        /// </summary>
        int flameTimer;
        int frame;

        int m_FlamethrowerSound;

        public CEntityFlamethrower(CEntity.SEntityParameters parameters, EType _type, int _direction, int phase)
            : base(parameters, 0, 0, 0, 0)
        {
            type = _type;
            direction = _direction;

            // The body covers exactly one tile.
            width = CGameGameState.TILE_SIZE * 100;
            height = CGameGameState.TILE_SIZE * 100;

            //**
            // Load Graphics
            //**
            bodyTexture = world.contentManager.Load<Texture2D>(@"Textures\Entities\FlamethrowerBody");
            flameTexture = world.contentManager.Load<Texture2D>(@"Textures\Entities\FlamethrowerFlame");

            frame = 0;

            wrapWidthLeft = 0;
            wrapWidthRight = width;
            wrapWidthTop = 0;
            wrapWidthBottom = height;
            // Direction 0 fires toward negative y, 1 toward positive y, 2 toward positive x and 3
            // toward negative x. The flame rectangle is two tiles long and one tile wide, against
            // that side of the body, and the wrap extent grows by two tiles on the same side.
            if (direction == 0)
            {
                wrapWidthTop += (CGameGameState.TILE_SIZE * 2) * 100;
                flameOffsetX = 0;
                flameOffsetY = -(CGameGameState.TILE_SIZE * 2) * 100;
                flameSizeX = CGameGameState.TILE_SIZE * 100;
                flameSizeY = (CGameGameState.TILE_SIZE * 2) * 100;
            }
            if (direction == 1)
            {
                wrapWidthBottom += (CGameGameState.TILE_SIZE * 2) * 100;
                flameOffsetX = 0;
                flameOffsetY = CGameGameState.TILE_SIZE * 100;
                flameSizeX = CGameGameState.TILE_SIZE * 100;
                flameSizeY = (CGameGameState.TILE_SIZE * 2) * 100;
            }
            if (direction == 2)
            {
                wrapWidthRight += (CGameGameState.TILE_SIZE * 2) * 100;
                flameOffsetX = CGameGameState.TILE_SIZE * 100;
                flameOffsetY = 0;
                flameSizeX = (CGameGameState.TILE_SIZE * 2) * 100;
                flameSizeY = CGameGameState.TILE_SIZE * 100;
            }
            if (direction == 3)
            {
                wrapWidthLeft += (CGameGameState.TILE_SIZE * 2) * 100;
                flameOffsetX = -(CGameGameState.TILE_SIZE * 2) * 100;
                flameOffsetY = 0;
                flameSizeX = (CGameGameState.TILE_SIZE * 2) * 100;
                flameSizeY = CGameGameState.TILE_SIZE * 100;
            }

            if (type == EType.Off)
            {
                flameOn = false;
                flameTimer = -1;
            }

            if (type == EType.Alternate)
            {
                // phase offsets the cycle in quarter steps; phase 1 starts the timer at 40,
                // putting it 40 updates ahead of phase 0.
                flameTimer = (phase * FLAME_DELAY) / 4;
            }

            if (type == EType.On)
            {
                flameOn = true;
                flameTimer = -1;
            }

            m_FlamethrowerSound = CAudio.Instance.GetSoundID("Flamethrower");
        }

        public override void Draw()
        {
            // Flame cells are in rows of 8 per direction. Columns 0-3 are the lit loop chosen by
            // frame / 100; columns 4-7 are a second loop shown for timer 131 to 159, the last
            // updates before an Alternate flame relights. At any other time an unlit flame draws
            // nothing.
            int _frame = direction * 8 + frame / 100;
            if (!flameOn)
            {
                if (flameTimer > 130)
                {
                    _frame += 4;
                }
                else
                {
                    _frame = -1;
                }
            }

            C2DRenderer.DrawSprite(bodyTexture,
                                    x / 100, y / 100,
                                    direction, 32, 32, false);

            // Off never draws a flame; the body is always drawn, using the direction as its frame.
            if (_frame != -1 && type != EType.Off)
            {
                C2DRenderer.DrawSprite(flameTexture,
                                        (x + flameOffsetX) / 100, (y + flameOffsetY) / 100,
                                        _frame, 64, 64, false);
            }

            // When the entity straddles the world edge, the body and flame are drawn again at the
            // wrapped position.
            if (isWrapping())
            {
                C2DRenderer.DrawSprite(bodyTexture,
                                      wrappedX() / 100, wrappedY() / 100,
                                      direction, 32, 32, false);

                if (_frame != -1 && type != EType.Off)
                {
                    C2DRenderer.DrawSprite(flameTexture,
                                            (wrappedX() + flameOffsetX) / 100, (wrappedY() + flameOffsetY) / 100,
                                            _frame, 64, 64, false);
                }
            }
        }

        public override void Update()
        {
            base.Update();

            // frame runs 0 to 380 in steps of 20, so each cell lasts 5 updates and the loop
            // repeats every 20.
            frame += 100 / 5;
            if (frame >= 4 * 100)
                frame -= 4 * 100;

            if (type == EType.Alternate)
            {
                flameTimer++;
                if (flameTimer >= FLAME_DELAY)
                    flameTimer -= FLAME_DELAY;

                bool oldFlame = flameOn;
                // The sound plays only when the flame turns on, so it sounds once per cycle.
                flameOn = flameTimer >= 0 && flameTimer <= 60;

                if (flameOn && !oldFlame)
                {
                    CAudio.Instance.PlaySound(m_FlamethrowerSound);
                }
            }

            if (flameOn)
            {
                // Probes are a quarter tile apart, or 1200 apart when world.optimiseMe is set,
                // starting 400 in from the flame's corner. E.g. if TILE_SIZE were 32, the step
                // would be 800 and a 6400 by 3200 flame would get 8 by 4 = 32 probes.
                int stepSize = CGameGameState.TILE_SIZE * 100 / 4;
                if (world.optimiseMe)
                    stepSize = 1200;

                for (int _y = 400; _y < flameSizeY; _y += stepSize)
                {
                    for (int _x = 400; _x < flameSizeX; _x += stepSize)
                    {
                        // Each probe point both tries to kill the player by burning and runs a
                        // burn collision on the world.
                        world.killPlayer(x + flameOffsetX + _x, y + flameOffsetY + _y, EPlayerKillType.ePlayerKillTypeBurn);
                        world.checkCollision(x + flameOffsetX + _x, y + flameOffsetY + _y, ECollisionType.eCollisionTypeBurn);
                    }
                }
            }
        }

        /// <summary>
        /// Tests only the body's one-tile box, not the flame, with left and top edges inclusive and
        /// right and bottom exclusive; the wrapped copy is tested too, and collisionType is not
        /// used.
        /// </summary>
        public override bool checkCollision(int checkX, int checkY, CEntity.ECollisionType collisionType)
        {
            //Standard check
            if (checkX >= x &&
                checkY >= y &&
                checkX < x + width &&
                checkY < y + height)
                return true;

            if (isWrapping())
            {
                //Check wrapped
                int wX = wrappedX();
                int wY = wrappedY();

                if (checkX >= wX &&
                   checkY >= wY &&
                   checkX < wX + width &&
                   checkY < wY + height)
                    return true;
            }

            return false;
        }
    }
}
