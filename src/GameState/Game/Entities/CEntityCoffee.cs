/*
 * Implements a collectible coffee that animates while active. On its first collect-type contact it
 * deactivates, spawns particles, adds to the world's coffee count and vibrates the controller, and
 * it never reports a blocking collision.
 */
using DALRIREN.Core;
using Microsoft.Xna.Framework.Graphics;

namespace DALRIREN.GameState.Game.Entities
{
    internal class CEntityCoffee : CEntity
    {
        int frame;
        bool active;
        Texture2D texture;
        public CEntityCoffee(SEntityParameters parameters) : base(parameters, 0, 0, 0, 0)
        {
            frame = 0;
            active = true;
            texture = world.contentManager.Load<Texture2D>(@"Textures\Entities\Coffee");
        }

        public override void Draw()
        {
            if (active)
            {
                // Positions are stored at 100 units per pixel. Adding x/20 and y/20 offsets the
                // phase of the frame counter (0 to 799), so neighbouring coffees show different
                // frames among the 8 frames of 100 each.
                C2DRenderer.DrawSprite(texture, x / 100 - 16, y / 100, ((frame + x / 20 + y / 20) % 800) / 100, 64, 32, false);
            }
        }

        public override void Update()
        {
            base.Update();

            if (active)
            {
                // Advances by 15 per update and wraps at 800, so each of the 8 frames lasts about
                // 6.7 updates.
                frame += 15;
                if (frame >= 800)
                {
                    frame -= 800;
                }
            }
        }

        public override bool checkCollision(int checkX, int checkY, ECollisionType collisionType)
        {
            // The 3200 by 3200 box is 32 by 32 pixels at the 100-per-pixel scale; inactive coffees
            // never collide.
            if (active && checkX >= x && checkY >= y && checkX < x + 3200 && checkY < y + 3200)
            {
                if (collisionType == ECollisionType.eCollisionTypeCollect)
                {
                    active = false;
                    world.particleSystem.AddParticle(world.particleCoffee, 5, (x + 800) / 100, 0, (y + 800) / 100, 0, 0, 1.3f, 0, 1.3f, 0, 0);
                    world.AddCoffee();
                    DALRIREN.Core.CInput.Instance.AddVibration(0, 0.2f, 0.2f);
                }
                // Even a collecting hit reports false, so the coffee never blocks movement.
                return false;
            }
            return false;
        }
    }
}
