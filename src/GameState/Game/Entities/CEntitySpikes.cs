/*
 * Animates a spike sprite and, on every Update, passes nine points along its top to
 * world.killPlayer with the spikes kill type. checkCollision reports a box 6400 by 3200 in size.
 * Positions are in hundredths of a draw unit, because Draw divides them by 100.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using DALRIREN.Core;
using DALRIREN.Audio;
using DALRIREN.GameState;
using DALRIREN.GameState.Game;

namespace DALRIREN.GameState.Game.Entities
{
    class CEntitySpikes : CEntity
    {
        protected int frame;

        Texture2D texture;

        public CEntitySpikes( SEntityParameters parameters ) : base( parameters, 0, 6400, 3200, 3200 )
        {
            frame = 0;
            texture = world.contentManager.Load<Texture2D>( "Textures\\Entities\\Spikes" );
        }

        public override void Draw()
        {
            // The 64x64 sprite is drawn 32 units above y / 100, and frame / 100 picks one of cells
            // 0 to 3.
            C2DRenderer.DrawSprite( texture, x / 100, y / 100 - 32, frame / 100, 64, 64, false );
            if( isWrapping( ) )
            {
                C2DRenderer.DrawSprite( texture, wrappedX( ) / 100, wrappedY( ) / 100 - 32, frame / 100, 64, 64, false );
            }
        }

        public override void Update()
        {
            base.Update();

            // Advancing by 15 per frame and wrapping at 400, each cell shows for about 7 frames,
            // and a full cycle takes 27 frames.
            frame += 15;
            if( frame >= 400 ) frame = 0;

            // The points sit 500 units (5 draw units) above y, from x + 150 to x + 6350, all
            // within the 6400 width.
            world.killPlayer( x + 150, y - 500, EPlayerKillType.ePlayerKillTypeSpikes );
            world.killPlayer( x + 1000, y - 500, EPlayerKillType.ePlayerKillTypeSpikes );
            world.killPlayer( x + 1800, y - 500, EPlayerKillType.ePlayerKillTypeSpikes );
            world.killPlayer( x + 2600, y - 500, EPlayerKillType.ePlayerKillTypeSpikes );
            world.killPlayer( x + 3400, y - 500, EPlayerKillType.ePlayerKillTypeSpikes );
            world.killPlayer( x + 4200, y - 500, EPlayerKillType.ePlayerKillTypeSpikes );
            world.killPlayer( x + 5000, y - 500, EPlayerKillType.ePlayerKillTypeSpikes );
            world.killPlayer( x + 5600, y - 500, EPlayerKillType.ePlayerKillTypeSpikes );
            world.killPlayer( x + 6350, y - 500, EPlayerKillType.ePlayerKillTypeSpikes );
        }

        public override bool checkCollision(int checkX, int checkY, ECollisionType collisionType)
        {
            // Half-open box: x <= checkX < x + 6400 and y <= checkY < y + 3200. Every collision
            // type gets the same answer.
            if( ( ( checkX >= x ) && ( checkY >= y ) && ( checkX < ( x + 6400 ) ) && ( checkY < ( y + 3200 ) ) ) )
            {
                return true;
            }
            return false;
        }
    }
}
