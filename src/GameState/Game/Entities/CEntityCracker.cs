using Microsoft.Xna.Framework.Graphics;
using DALRIREN.Core;

namespace DALRIREN.GameState.Game.Entities
{
	/// <summary>
	/// A cracker that snaps once when the player runs through it. x is the centre and y the bottom
	/// of the 64x64 sprite; type 0 is blue and 1 red.
	/// </summary>
	class CEntityCracker : CEntity
	{
		Texture2D texture;
		int type;
		bool snapped;

		public CEntityCracker(SEntityParameters parameters, int _type) : base(parameters, 0, 0, 0, 0)
		{
			type = _type;
			snapped = false;
			texture = world.contentManager.Load<Texture2D>("Textures/Entities/Cracker");
		}

		public override void Draw()
		{
			C2DRenderer.DrawSprite(texture, x / 100 - 32, y / 100 - 64, type * 2 + (snapped ? 1 : 0), 64, 64, false);
		}

		public override bool checkCollision(int checkX, int checkY, ECollisionType collisionType)
		{
			// Only the player's collect checks set it off, and it never blocks.
			if (!snapped && collisionType == ECollisionType.eCollisionTypeCollect && checkX >= x - 3200 && checkY >= y - 6400 && checkX < x + 3200 && checkY < y)
			{
				snapped = true;
				world.particleSystem.AddParticle(world.particleCrackerSnap, 1, x / 100, 0, y / 100 - 32, 0, 0, 0, 0, 0, 0, 0);
				world.particleSystem.AddParticle(world.particleGlitter, 10, x / 100, 16, y / 100 - 32, 16, 0, 2, -1, 2, 0, 0);
				CRuntimeState.Data.Stats.Crackers++;
				world.PlayCrackerVoice();
			}
			return false;
		}
	}
}
