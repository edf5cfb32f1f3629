/*
 * Base for objects in a CWorld, holding a position in units where the map spans
 * MapWidth*TILE_SIZE*100 by MapHeight*TILE_SIZE*100. Subclasses override Update, Draw, collision
 * and the movement hooks; the base Update clears contact and movement for the frame, so overrides
 * call it first. The wrap helpers give the mirrored position on the far side of a wrapping map
 * when the entity sits within its wrap margins of an edge.
 */
using DALRIREN.GameState.Game;

namespace DALRIREN.GameState.Game.Entities
{
	internal abstract class CEntity
	{
		public CEntity(CEntity.SEntityParameters parameters, int _wrapWidthLeft, int _wrapWidthRight, int _wrapWidthTop, int _wrapWidthBottom)
		{
			this.world = parameters.world;
			this.x = parameters.x;
			this.y = parameters.y;
			this.wrapWidthLeft = _wrapWidthLeft;
			this.wrapWidthRight = _wrapWidthRight;
			this.wrapWidthTop = _wrapWidthTop;
			this.wrapWidthBottom = _wrapWidthBottom;
		}

		public virtual void Update()
		{
			// standingOn and the movement values are cleared every frame, and the collision code
			// that runs afterwards has to set them again.
			this.standingOn = null;
			this.xMovement = 0;
			this.newXMovement = 0;
		}

		public virtual void Draw()
		{
		}

		public virtual void DrawFinal()
		{
		}

		public virtual bool checkCollision(int checkX, int checkY, CEntity.ECollisionType collisionType)
		{
			return false;
		}

		protected int wrappedX()
		{
			int result = this.x;
			// Inside the left margin the result is shifted one map width right; inside the right
			// margin it is shifted one width left. If the map extent were 128000, x 500 with a
			// left margin of 1000 would give 128500.
			if (this.world.hWraps())
			{
				if (this.x < this.wrapWidthLeft)
				{
					result = this.x + this.world.MapWidth() * CGameGameState.TILE_SIZE * 100;
				}
				else if (this.x > this.world.MapWidth() * CGameGameState.TILE_SIZE * 100 - this.wrapWidthRight)
				{
					result = this.x - this.world.MapWidth() * CGameGameState.TILE_SIZE * 100;
				}
			}
			return result;
		}

		protected int wrappedY()
		{
			int result = this.y;
			if (this.world.vWraps())
			{
				if (this.y < this.wrapWidthTop)
				{
					result = this.y + this.world.MapHeight() * CGameGameState.TILE_SIZE * 100;
				}
				else if (this.y > this.world.MapHeight() * CGameGameState.TILE_SIZE * 100 - this.wrapWidthBottom)
				{
					result = this.y - this.world.MapHeight() * CGameGameState.TILE_SIZE * 100;
				}
			}
			return result;
		}

		protected bool isWrapping()
		{
			// True when, on either wrapping axis, the entity is inside a margin; these are the
			// same tests wrappedX and wrappedY use to decide whether to shift.
			return (this.world.hWraps() && (this.x < this.wrapWidthLeft || this.x > this.world.MapWidth() * CGameGameState.TILE_SIZE * 100 - this.wrapWidthRight)) || (this.world.vWraps() && (this.y < this.wrapWidthTop || this.y > this.world.MapHeight() * CGameGameState.TILE_SIZE * 100 - this.wrapWidthBottom));
		}

		public virtual void UpdateStandingOnMovement()
		{
		}

		/// <summary>
		/// The default material is 1 for subclasses that do not override it.
		/// </summary>
		public virtual int GetMaterial()
		{
			return 1;
		}

		public virtual void Stop()
		{
		}

		public virtual void ContinueIfJustStopped()
		{
		}

		public virtual void HoldMe()
		{
		}

		public static int COLLISION_STEP = 5;

		protected CWorld world;

		protected int x;

		protected int y;

		protected int wrapWidthRight;

		protected int wrapWidthLeft;

		protected int wrapWidthTop;

		protected int wrapWidthBottom;

		protected CEntity standingOn;

		public int xMovement;

		public int newXMovement;

		public bool standardDraw = true;

		public bool standardUpdate = true;

		public enum ECollisionType
		{
			eCollisionTypeNormal,
			eCollisionTypeFloor,
			eCollisionTypeCollect,
			eCollisionTypePushRight,
			eCollisionTypePushLeft,
			eCollisionTypeKill,
			eCollisionTypeRoboto,
			eCollisionTypeFloatable,
			eCollisionTypePlayerCheck,
			eCollisionTypeBurn,
			eCollisionTypeExplosion,
			eCollisionTypeRobotoMirrorRight,
			eCollisionTypeRobotoMirrorLeft
		}

		public enum EPlayerKillType
		{
			ePlayerKillTypeNormal,
			ePlayerKillTypeWater,
			ePlayerKillTypeCrush,
			ePlayerKillTypeBurn,
			ePlayerKillTypeBullet,
			ePlayerKillTypeExplosion,
			ePlayerKillTypeRobot,
			ePlayerKillTypeSpikes
		}

		public enum ECollisionResponse
		{
			eCollisionResponseNormal,
			eCollisionResponseBounce,
			eCollisionResponseKill,
			eCollisionResponseFloat
		}

		public struct SEntityParameters
		{
			public CWorld world;

			public int x;

			public int y;
		}
	}
}
