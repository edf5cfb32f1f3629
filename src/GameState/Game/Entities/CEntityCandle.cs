/*
 * A stationary candle hazard that, on each Update, asks the world to burn the player and flags
 * burn collisions at three points above its top, and that reports itself solid inside its
 * width-by-height box. Positions are in hundredths of a drawn pixel, as Draw divides them by 100.
 * When the entity is wrapping, a second copy is drawn and collision-tested at the wrapped
 * position.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DALRIREN.Core;

namespace DALRIREN.GameState.Game.Entities
{
    class CEntityCandle : CEntity
    {
        private Texture2D texture;
        private int width;
        private int height;
        private int type;

        public CEntityCandle(SEntityParameters parameters, int _type) : base(parameters, 0, 0, 0, 0)
        {
            type = _type;

            // Only type 0 sets a size: 3200 by 6400 units, that is 32 by 64 px.
            switch (type)
            {
                case 0:
                    width = 3200;
                    height = 6400;
                    break;
            }

            texture = world.contentManager.Load<Texture2D>("Textures\\Entities\\Candle");
            wrapWidthLeft = 1600;
            wrapWidthRight = width + wrapWidthLeft;
            wrapWidthTop = 3200;
            wrapWidthBottom = height;
        }

        public override void Draw()
        {
            // The 64 by 128 sprite is placed 16 px left and 32 px above the 32 by 64 px box, so
            // the sprite extends past the box on every side.
            C2DRenderer.DrawSprite(texture, x / 100 - 16, y / 100 - 32, 0, 64, 128, false);

            if (isWrapping())
            {
                C2DRenderer.DrawSprite(texture, wrappedX() / 100 - 16, wrappedY() / 100 - 32, 0, 64, 128, false);
            }
        }

        public override void Update()
        {
            base.Update();

			// The three points sit 8, 16 and 24 px in from the left edge and 4 px above the top.
			world.killPlayer(x + 800, y - 400, EPlayerKillType.ePlayerKillTypeBurn);
			world.killPlayer(x + 1600, y - 400, EPlayerKillType.ePlayerKillTypeBurn);
			world.killPlayer(x + 2400, y - 400, EPlayerKillType.ePlayerKillTypeBurn);

			world.checkCollision(x + 800, y - 400, ECollisionType.eCollisionTypeBurn);
			world.checkCollision(x + 1600, y - 400, ECollisionType.eCollisionTypeBurn);
			world.checkCollision(x + 2400, y - 400, ECollisionType.eCollisionTypeBurn);

        }

        public override bool checkCollision(int checkX, int checkY, ECollisionType collisionType)
        {
            // The box is half-open: the left and top edges hit, the right and bottom edges do not.
            if (checkX >= x && checkY >= y && checkX < x + width && checkY < y + height)
            {
                return true;
            }
            if (isWrapping())
            {
                int wrapX = wrappedX();
                int wrapY = wrappedY();

                if (checkX >= wrapX && checkY >= wrapY && checkX < wrapX + width && checkY < wrapY + height)
                {
                    return true;
                }
            }

            return false;
        }
    };
}
