/*
 * An animated water tile that kills players and kill-collidable entities along its top edge and
 * makes floatable objects float inside it. Each update steps the animation, then probes five
 * points 6400 units above the anchor, spread from 3000 left to 3000 right. It probes first for
 * players and then for other collisions, with the world's water-checking flag set around those
 * probes. Draw divides positions by 100, so the 6400-unit extent is the 64 x 64 frame drawn above
 * the anchor.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace DALRIREN.GameState.Game.Entities
{
    class CEntityWater : CEntity
    {
        protected int frame;
        Texture2D texture;

        public CEntityWater( SEntityParameters parameters)
            : base(parameters, 0, 6400, 6400, 0)
        {
            frame = 0;
            texture = world.contentManager.Load<Texture2D>("Textures\\Entities\\Water");
        }

        public override void Draw()
        {
            DALRIREN.Core.C2DRenderer.DrawSprite(texture, x / 100 - 32, y / 100 - 64, frame / 100, 64, 64, false);
        }

        public override void Update()
        {
            base.Update();

            // frame counts in hundredths of an animation frame. Adding 15 per update gives frames
            // 0 to 5 over 40 updates, each shown for about 6.7 updates.
            frame += 15;
            if (frame >= 600)
            {
                frame = 0;
            }

            world.setCheckingWater(true);

            world.killPlayer(x - 3000, y - 6400, EPlayerKillType.ePlayerKillTypeWater);
            world.killPlayer(x - 1400, y - 6400, EPlayerKillType.ePlayerKillTypeWater);
            world.killPlayer(x + 200, y - 6400, EPlayerKillType.ePlayerKillTypeWater);
            world.killPlayer(x + 1800, y - 6400, EPlayerKillType.ePlayerKillTypeWater);
            world.killPlayer(x + 3000, y - 6400, EPlayerKillType.ePlayerKillTypeWater);

            world.checkCollision(x - 3000, y - 6400, ECollisionType.eCollisionTypeKill, this);
            world.checkCollision(x - 1400, y - 6400, ECollisionType.eCollisionTypeKill, this);
            world.checkCollision(x + 200, y - 6400, ECollisionType.eCollisionTypeKill, this);
            world.checkCollision(x + 1800, y - 6400, ECollisionType.eCollisionTypeKill, this);
            world.checkCollision(x + 3000, y - 6400, ECollisionType.eCollisionTypeKill, this);


            world.setCheckingWater(false);
        }

        public override bool checkCollision(int checkX, int checkY, ECollisionType collisionType)
        {
            if (collisionType == ECollisionType.eCollisionTypeFloatable)
            {
                // The float region is 6400 wide, centred on x, and runs from 6000 above the anchor
                // down to it. The method always returns false, so water never blocks movement; its
                // only effect is the float response.
                if (checkX >= x - 3200 && checkY >= y - 6000 && checkX < x + 3200 && checkY < y)
                {
                    world.setCollisionResponse(ECollisionResponse.eCollisionResponseFloat);
                }
            }
            return false;
        }
    }
}
