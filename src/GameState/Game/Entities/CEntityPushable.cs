/*
 * A block entity whose behaviour is picked by the integer type passed to the constructor: it can
 * be pushed, can burn, can carry a fuse, can be broken by explosions, or can just stand still.
 * Positions and sizes are in hundredths of a pixel; Draw divides by 100, and x is the bottom
 * centre. checkCollision is where collision probes touch the block. It records pushes, burns and
 * blasts in newXV, beingPushed, burnedThisFrame and bombedThisFrame. Update reads those on its
 * next run and then clears them. A health of 0 means destroyed: the block is no longer drawn,
 * updated or hit.
 */
using DALRIREN;
using DALRIREN.Core;
using DALRIREN.GameState.Game;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DALRIREN.GameState.Game.Entities;

internal class CEntityPushable : CEntity
{
	/// <summary>
	/// Cap on yV. A landing at exactly this speed also throws a puff of smoke.
	/// </summary>
	public const int CRATE_TERMINAL_VELOCITY = 1100;

	/// <summary>
	/// Per-frame x step given to a non-rolling block while a push probe touches it.
	/// </summary>
	public const int CRATE_PUSH_V = 100;

	public const int ROLLER_PUSH_V = 130;

	public const int ICE_SLOWDOWN = 0;

	/// <summary>
	/// Velocities in position units per Update.
	/// </summary>
	private int xV;

	private int yV;

	/// <summary>
	/// Frame counter so a sliding crate puffs smoke once every six frames.
	/// </summary>
	private int particleDelay;

	private int hotBitsDelay;

	/// <summary>
	/// Size in position units, so 6400 is 64 pixels.
	/// </summary>
	private int width;

	private int height;

	private int type;

	/// <summary>
	/// Velocity for the next Update. Push probes write it, Update copies it into xV, and Update
	/// stores the final xV back here at the end.
	/// </summary>
	private int newXV;

	/// <summary>
	/// For type 4 this holds a value scaled by 100, because Draw divides the sum by 100.
	/// </summary>
	private int frame;

	private int burningFrame;

	private Vector2 frameSize;

	private bool roller;

	/// <summary>
	/// Rolling angle, with 25500 units per turn. Draw turns it into radians as angle / 25500 *
	/// -6.28.
	/// </summary>
	private int angle;

	/// <summary>
	/// Counts blocked frames for a roller falling faster than gravity; it stops once this reaches
	/// 30.
	/// </summary>
	private int straightenCount;

	/// <summary>
	/// Set to 3 while moving and decays by one each still frame. For those frames a roller treats
	/// an opposing push as a stop rather than a reversal.
	/// </summary>
	private int movingCount;

	private bool burnable;

	private bool burnedThisFrame;

	/// <summary>
	/// Heat that rises on each frame the block is burned and falls otherwise. The block ignites
	/// once heat passes burnResistance.
	/// </summary>
	private int burningCount;

	private bool burning;

	private int burnResistance;

	private bool flamesWhenBurning;

	private bool burnOthers;

	private bool hasFuse;

	private int fuse;

	private bool bombedThisFrame;

	private bool bombable;

	/// <summary>
	/// -1 means burning never wears it down; 0 means destroyed.
	/// </summary>
	private int health;

	private bool falls;

	private bool pushable;

	private bool ice;

	private Texture2D texture;

	private int m_FuseLitSound;

	private int m_ThudSound;

	private int m_BreakSound;

	private int m_PushSound;

	/// <summary>
	/// Saved by Stop so ContinueIfJustStopped can restore motion within 15 frames.
	/// </summary>
	private int justStoppedTimer;

	private int justStoppedXV;

	private int justStoppedNewXV;

	/// <summary>
	/// Counts slow-falling frames before player floor collision is switched off for this block's
	/// floor probes.
	/// </summary>
	private int playerDisableTimer;

	private bool beingPushed;

	/// <summary>
	/// Sets defaults, then the type switch overrides them. Types 0–3 share a texture, and type 3
	/// slides as ice. Type 4 is a rolling bomb with a fuse. Type 5 is a rolling block that burns
	/// with flames. Type 6 is double size. Types 7–8 break under blasts and neither fall nor move.
	/// Type 9 stands still and burns away.
	/// </summary>
	public CEntityPushable(SEntityParameters parameters, int _type)
		: base(parameters, 0, 0, 0, 0)
	{
		xV = (yV = 0);
		particleDelay = 0;
		hotBitsDelay = 0;
		type = _type;
		frame = type;
		burningFrame = frame;
		frameSize = new Vector2(64f, 96f);
		width = 6400;
		height = 6400;
		roller = false;
		angle = 0;
		straightenCount = 0;
		movingCount = 0;
		burnable = false;
		burningCount = 0;
		burning = false;
		burnedThisFrame = false;
		burnResistance = 12;
		flamesWhenBurning = false;
		burnOthers = true;
		hasFuse = false;
		fuse = 0;
		bombable = false;
		health = -1;
		falls = true;
		pushable = true;
		ice = false;
		bombedThisFrame = false;
		burnedThisFrame = false;
		switch (type)
		{
		case 0:
		case 1:
		case 2:
			texture = base.world.contentManager.Load<Texture2D>("Textures\\Entities\\Present");
			break;
		case 3:
			texture = base.world.contentManager.Load<Texture2D>("Textures\\Entities\\Present");
			ice = true;
			break;
		case 4:
			texture = base.world.contentManager.Load<Texture2D>("Textures\\Entities\\Bomb");
			roller = true;
			burnable = true;
			hasFuse = true;
			frameSize = new Vector2(128f, 128f);
			burnOthers = false;
			break;
		case 5:
			texture = base.world.contentManager.Load<Texture2D>("Textures\\Entities\\Pudding");
			roller = true;
			burnable = true;
			frameSize = new Vector2(128f, 128f);
			frame = 0;
			burningFrame = 1;
			flamesWhenBurning = true;
			break;
		case 6:
			texture = base.world.contentManager.Load<Texture2D>("Textures\\Entities\\Fattenberg");
			width = 12800;
			height = 12800;
			frameSize = new Vector2(128f, 128f);
			break;
		case 7:
		case 8:
			texture = base.world.contentManager.Load<Texture2D>("Textures\\Entities\\Starblock");
			width = 6400;
			height = 6400;
			bombable = true;
			// Type 7 takes two hits and type 8 takes one. frame starts at 0 or 1 and goes up by
			// one per hit, so the sprite shows the damage.
			health = ((type == 7) ? 2 : 1);
			frame = type - 7;
			frameSize = new Vector2(64f, 64f);
			falls = false;
			pushable = false;
			break;
		case 9:
			texture = base.world.contentManager.Load<Texture2D>("Textures\\Entities\\Present");
			burnable = true;
			burnResistance = 60;
			flamesWhenBurning = true;
			falls = false;
			pushable = false;
			frame = 4;
			burningFrame = 5;
			// Once lit, Update takes one health per frame, so this block lasts 160 burning frames
			// before vanishing.
			health = 160;
			break;
		}
		// The bounds match the anchor: half the width on each side and the full height above y.
		wrapWidthLeft = width / 2;
		wrapWidthRight = width / 2;
		wrapWidthTop = height;
		wrapWidthBottom = 0;
		m_FuseLitSound = DALRIREN.Audio.CAudio.Instance.GetSoundID("FuseLit");
		m_ThudSound = DALRIREN.Audio.CAudio.Instance.GetSoundID("Thud");
		m_BreakSound = DALRIREN.Audio.CAudio.Instance.GetSoundID("Break");
		m_PushSound = DALRIREN.Audio.CAudio.Instance.GetSoundID("Push");
	}

	public override void Draw()
	{
		if (health == 0)
		{
			return;
		}
		// The second pass runs only while the block is wrapping and draws the copy at the wrapped
		// position.
		for (int pass = 0; pass < 2; pass++)
		{
			if (pass == 1 && !isWrapping())
			{
				break;
			}
			int drawX = ((pass == 1) ? wrappedX() : x);
			int drawY = ((pass == 1) ? wrappedY() : y);
			switch (type)
			{
			case 4:
			{
				int fuseFrameOffset = 0;
				// With no fuse, frame 100 shows sprite 1 while heat builds and sprite 0 otherwise.
				if (fuse == 0)
				{
					if (burningCount > 0)
					{
						frame = 100;
					}
					else
					{
						frame = 0;
					}
				}
				else if (fuse > 280)
				{
					// The offset flashes by 300, which is three sprites. For example, fuse 252
					// gives 252/4=63, which is odd, so the offset is 300 + 300 = 600. Below 280
					// the offset alternates between 0 and 300, and below 200 it flashes at a third
					// of the speed.
					fuseFrameOffset = fuse / 4 % 2 * 300 + 300;
				}
				else if (fuse > 200)
				{
					fuseFrameOffset = fuse / 4 % 2 * 300;
				}
				else if (fuse > 0)
				{
					fuseFrameOffset = fuse / 12 % 2 * 300;
				}
				C2DRenderer.DrawSprite(texture, drawX / 100, drawY / 100 - 32, (frame + fuseFrameOffset) / 100, frameSize.X, frameSize.Y, angle / 25500f * -6.28f);
				continue;
			}
			case 6:
				C2DRenderer.DrawSprite(texture, drawX / 100 - 64, drawY / 100 - 128, 0, frameSize.X, frameSize.Y, mirrored: false);
				continue;
			}
			// Rollers are drawn rotated about their centre, 32 pixels up. Other blocks are drawn
			// from their bottom centre.
			if (roller)
			{
				C2DRenderer.DrawSprite(texture, drawX / 100, drawY / 100 - 32, burning ? burningFrame : frame, frameSize.X, frameSize.Y, angle / 25500f * -6.28f);
			}
			else
			{
				C2DRenderer.DrawSprite(texture, drawX / 100 - 32, drawY / 100 - frameSize.Y, burning ? burningFrame : frame, frameSize.X, frameSize.Y, mirrored: false);
			}
		}
	}

	public override void Update()
	{
		// The base update runs first. A destroyed block then skips all of its own logic.
		base.Update();
		if (health == 0)
		{
			return;
		}
		if (justStoppedTimer > 0)
		{
			justStoppedTimer--;
		}
		if (beingPushed)
		{
			beingPushed = false;
			DALRIREN.Audio.CAudio.Instance.LoopSound(m_PushSound);
		}
		// Takes the velocity left by the last frame's pushes; without a new push, a crate gets
		// zeroed again below.
		xV = newXV;
		int oldX = x;
		// A burn is flagged by a probe or by resting on material 3. That flag is set after the
		// clear below, so it counts on the next Update. With resistance 12, the block ignites on
		// the 13th net heating frame.
		if (burnedThisFrame && burnable && !burning)
		{
			burningCount++;
			if (burningCount > burnResistance)
			{
				burning = true;
				base.world.particleSystem.AddParticle(base.world.particleLightBomb, 1, x / 100, 0f, y / 100 - 32, 0f, 0f, 0f, 0f, 0f, 0f, 0f);
				DALRIREN.Audio.CAudio.Instance.PlaySound(m_FuseLitSound);
				if (type == 5)
				{
					CRuntimeState.Data.Stats.Puddings++;
				}
			}
		}
		else if (burningCount > 0)
		{
			burningCount--;
		}
		// Cleared so that a burn has to be signalled again every frame.
		burnedThisFrame = false;
		if (burning)
		{
			if (flamesWhenBurning)
			{
				hotBitsDelay++;
				if (hotBitsDelay >= 10)
				{
					base.world.particleSystem.AddParticle(base.world.particleHotBits, 1, x / 100, width / 200, (y - height / 2) / 100, height / 200, 0f, 0f, 0f, 0f, 0f, 0f);
					hotBitsDelay = 0;
				}
			}
			if (health != -1)
			{
				health--;
			}
			if (burnOthers)
			{
				CheckCollisionAround(ECollisionType.eCollisionTypeBurn, 200);
			}
		}
		if (bombedThisFrame && bombable)
		{
			health--;
			frame++;
			DALRIREN.Audio.CAudio.Instance.PlaySound(m_BreakSound);
			base.world.particleSystem.AddParticle(base.world.particleStarBits, 20, x / 100, 32f, y / 100 - 32, 32f, 0f, 5f, -10f, 5f, 0f, 0f);
		}
		bombedThisFrame = false;
		// Only type 4 has a fuse. After 360 burning frames it probes 800 units around itself,
		// removes itself and sets off a big explosion.
		if (burning && hasFuse)
		{
			fuse++;
			if (type == 4)
			{
				// Steps the bomb sprite by 0.2 each frame. Past 500 it wraps back by 300, so it
				// cycles between 200 and 480.
				frame += 20;
				if (frame >= 500)
				{
					frame -= 300;
				}
			}
			if (fuse > 360)
			{
				CheckCollisionAround(ECollisionType.eCollisionTypeExplosion, 800);
				health = 0;
				base.world.BigExplosion(x, y - height / 2);
				CRuntimeState.Data.Stats.Bombs++;
			}
		}
		if (pushable)
		{
			x += xV;
			if (base.world.hWraps())
			{
				x = base.world.hWrapped(x);
			}
			if (xV != 0)
			{
				movingCount = 3;
			}
			else if (movingCount > 0)
			{
				movingCount--;
			}
			if (!roller)
			{
				if (xV < 0)
				{
					particleDelay++;
					if (particleDelay >= 6)
					{
						particleDelay = 0;
						base.world.particleSystem.AddParticle(base.world.particleSmoke, 1, x / 100 + 30, 0f, y / 100 - 2, 0f, 0f, 0f, 0f, 0f, 0f, 0f);
					}
				}
				else if (xV > 0)
				{
					particleDelay++;
					if (particleDelay >= 6)
					{
						particleDelay = 0;
						base.world.particleSystem.AddParticle(base.world.particleSmoke, 1, x / 100 - 30, 0f, y / 100 - 2, 0f, 0f, 0f, 0f, 0f, 0f, 0f);
					}
				}
			}
			// When the leading edge hits something or the player, x backs off one COLLISION_STEP
			// at a time until the probe clears. The loop is capped at 1280 steps, then shifted by
			// one step. Rollers use the push type on their first probe, so they push blocks in
			// front of them.
			bool blocked = false;
			if (xV > 0)
			{
				if (base.world.checkHeightCollision(x + width / 2, y, height / 2 - 200, -(height / 2), roller ? ECollisionType.eCollisionTypePushRight : ECollisionType.eCollisionTypeNormal, this) || base.world.playerInTheWay(x + width / 2, y - height / 2))
				{
					int steps = 0;
					do
					{
						steps++;
						if (steps > 1280)
						{
							break;
						}
						x -= COLLISION_STEP;
					}
					while (base.world.checkHeightCollision(x + width / 2, y, height / 2 - 200, -(height / 2), ECollisionType.eCollisionTypeNormal, this) || base.world.playerInTheWay(x + width / 2, y - height / 2));
					x += COLLISION_STEP;
					blocked = true;
				}
			}
			else if (xV < 0 && (base.world.checkHeightCollision(x - width / 2, y, height / 2 - 200, -(height / 2), roller ? ECollisionType.eCollisionTypePushLeft : ECollisionType.eCollisionTypeNormal, this) || base.world.playerInTheWay(x - width / 2, y - height / 2)))
			{
				int steps = 0;
				do
				{
					steps++;
					if (steps > 1280)
					{
						break;
					}
					x += COLLISION_STEP;
				}
				while (base.world.checkHeightCollision(x - width / 2, y, height / 2 - 200, -(height / 2), ECollisionType.eCollisionTypeNormal, this) || base.world.playerInTheWay(x - width / 2, y - height / 2));
				x -= COLLISION_STEP;
				blocked = true;
			}
			// The floor material decides whether the block keeps sliding. GetMaterial returns 3
			// for a burning block and 2 for ice.
			int material = 0;
			if (falls)
			{
				base.world.checkWidthCollision(x, y, width / 2 - 220, 0, ECollisionType.eCollisionTypeFloor, this);
				material = base.world.GetCollisionMaterial();
			}
			if (material == 3)
			{
				burnedThisFrame = true;
			}
			if (roller)
			{
				if (blocked)
				{
					// A blocked roller that is not falling fast stops at once. In the air it keeps
					// pressing for 30 blocked frames.
					if (yV <= CWorld.GRAVITY)
					{
						xV = 0;
					}
					else
					{
						straightenCount++;
						if (straightenCount >= 30)
						{
							xV = 0;
							straightenCount = 0;
						}
					}
				}
				else if (straightenCount > 0)
				{
					straightenCount -= 5;
					if (straightenCount < 0)
					{
						straightenCount = 0;
					}
				}
			}
			else if (material == 2 || ice)
			{
				if (blocked)
				{
					xV = 0;
				}
			}
			else
			{
				xV = 0;
			}
			if (roller)
			{
				// Two angle units per unit moved, with rightward motion turning the angle
				// negative. A 130 step takes 260 units off.
				angle -= (x - oldX) * 2;
				while (angle < 0)
				{
					angle += 25500;
				}
				while (angle > 25500)
				{
					angle -= 25500;
				}
			}
			// Passed on to whatever rides on this block. A roller reports twice its movement.
			xMovement = x - oldX;
			if (roller)
			{
				xMovement *= 2;
			}
		}
		if (falls)
		{
			y += yV;
			if (base.world.vWraps())
			{
				y = base.world.vWrapped(y);
			}
			// After five slow frames, player floor collision is off for this block's floor probes,
			// so the player no longer counts as floor. The timer holds at 5, and collision is
			// switched back on after the landing section.
			if (yV < CWorld.GRAVITY * 2)
			{
				playerDisableTimer++;
				if (playerDisableTimer > 5)
				{
					base.world.DisablePlayerFloorCollision();
					playerDisableTimer = 5;
				}
			}
			else
			{
				playerDisableTimer = 0;
			}
			// Landing backs the block up in COLLISION_STEP increments until the floor probe
			// clears, capped at 1280.
			if (base.world.checkWidthCollision(x, y, width / 2 - 220, 0, ECollisionType.eCollisionTypeFloor, this))
			{
				int steps = 0;
				do
				{
					steps++;
					if (steps > 1280)
					{
						break;
					}
					y -= COLLISION_STEP;
				}
				while (base.world.checkWidthCollision(x, y, width / 2 - 220, 0, ECollisionType.eCollisionTypeFloor, this));
				y += COLLISION_STEP;
				if (yV == CRATE_TERMINAL_VELOCITY)
				{
					base.world.particleSystem.AddParticle(base.world.particleSmoke, 10, x / 100, width / 200, y / 100 - 2, 0f, 0f, 0.7f, -0.05f, 0.01f, 0f, 0f);
				}
				if (yV > CWorld.GRAVITY * 2)
				{
					DALRIREN.Audio.CAudio.Instance.PlaySound(m_ThudSound);
				}
				yV = 0;
				// If the middle of the roller has no floor, two 1800-wide strips near its edges
				// are tested. When only the left is supported it rolls right, and when only the
				// right is supported it rolls left, off the ledge.
				if (roller && !base.world.checkWidthCollision(x, y + 100, width / 2 - 220 - 1800, 0, ECollisionType.eCollisionTypeFloor, this))
				{
					bool leftSupported = base.world.checkWidthCollision(x, y + 100, 1800, -(width / 2) + 220 + 900, ECollisionType.eCollisionTypeFloor, this);
					bool rightSupported = base.world.checkWidthCollision(x, y + 100, 1800, width / 2 - 1120, ECollisionType.eCollisionTypeFloor, this);
					if (leftSupported && !rightSupported)
					{
						xV = ROLLER_PUSH_V;
					}
					if (rightSupported && !leftSupported)
					{
						xV = -ROLLER_PUSH_V;
					}
				}
				// The block the block rests on is told, through HoldMe, that it is carrying
				// weight. Resting on the player resets the disable timer.
				standingOn = base.world.getFloorEntity(x, y, width / 2 - 220, 0, ECollisionType.eCollisionTypeFloor, this, standingOn);
				if (standingOn != null)
				{
					standingOn.HoldMe();
					if (standingOn == base.world.Player)
					{
						playerDisableTimer = 0;
					}
				}
			}
			base.world.EnablePlayerFloorCollision();
			base.world.setCollisionResponse();
			// Probed 4 pixels above the base. Floating stops the fall and takes 1600 off
			// horizontal speed toward zero, so a 130 push drops straight to 0.
			base.world.checkWidthCollision(x, y - 400, width / 2 - 200, 0, ECollisionType.eCollisionTypeFloatable, this);
			if (base.world.getCollisionResponse() == ECollisionResponse.eCollisionResponseFloat)
			{
				yV = 0;
				if (xV > 0)
				{
					xV -= 1600;
					if (xV < 0)
					{
						xV = 0;
					}
				}
				if (xV < 0)
				{
					xV += 1600;
					if (xV > 0)
					{
						xV = 0;
					}
				}
			}
			// While falling, kill probes sit at the left edge, the centre and the right edge of
			// the base.
			if (yV > 0)
			{
				base.world.checkCollision(x - width / 2, y, ECollisionType.eCollisionTypeKill, this);
				base.world.checkCollision(x, y, ECollisionType.eCollisionTypeKill, this);
				base.world.checkCollision(x + width / 2, y, ECollisionType.eCollisionTypeKill, this);
			}
			// Gravity is added after the probes, so this frame's checks use the speed it fell
			// with.
			yV += CWorld.GRAVITY;
			if (yV > CRATE_TERMINAL_VELOCITY)
			{
				yV = CRATE_TERMINAL_VELOCITY;
			}
		}
		// Carries the velocity over, so a roller or ice block keeps moving with no new push.
		newXV = xV;
	}

	/// <summary>
	/// Probes a ring of points around the block, pushed out by distance, with segments+1 points on
	/// each side. The count is 5 under optimiseMe. For example, width 6400 and distance 800 give a
	/// step of (6400+1600)/10=800.
	/// </summary>
	private void CheckCollisionAround(ECollisionType collisionType, int distance)
	{
		bool isExplosion = collisionType == ECollisionType.eCollisionTypeExplosion;
		int segments = 10;
		if (base.world.optimiseMe)
		{
			segments = 4;
		}
		for (int i = 0; i <= segments; i++)
		{
			base.world.checkCollision(x + (width / 2 + distance), y + distance - i * ((height + distance * 2) / segments), collisionType, this, isExplosion);
			base.world.checkCollision(x - (width / 2 + distance), y + distance - i * ((height + distance * 2) / segments), collisionType, this, isExplosion);
			base.world.checkCollision(x - (width / 2 + distance) + i * ((width + distance * 2) / segments), y + distance, collisionType, this, isExplosion);
			base.world.checkCollision(x - (width / 2 + distance) + i * ((width + distance * 2) / segments), y - (height + distance), collisionType, this, isExplosion);
		}
	}

	/// <summary>
	/// A half-open rectangle test on the real position and then on any wrapped copy. A hit returns
	/// true for any collision type, and only records the push, burn or blast.
	/// </summary>
	public override bool checkCollision(int checkX, int checkY, ECollisionType collisionType)
	{
		if (health == 0)
		{
			return false;
		}
		if (checkX >= x - width / 2 && checkY >= y - height && checkX < x + width / 2 && checkY < y)
		{
			if (collisionType == ECollisionType.eCollisionTypePushRight && pushable)
			{
				if (roller)
				{
					// A roller that moved left within the last three frames stops when pushed
					// right, rather than reversing straight away.
					if (movingCount > 0 && xV < 0)
					{
						newXV = 0;
					}
					else
					{
						newXV = ROLLER_PUSH_V;
					}
				}
				else
				{
					newXV = CRATE_PUSH_V;
					beingPushed = true;
				}
			}
			else if (collisionType == ECollisionType.eCollisionTypePushLeft && pushable)
			{
				if (roller)
				{
					if (movingCount > 0 && xV > 0)
					{
						newXV = 0;
					}
					else
					{
						newXV = -ROLLER_PUSH_V;
					}
				}
				else
				{
					newXV = -CRATE_PUSH_V;
					beingPushed = true;
				}
			}
			if (collisionType == ECollisionType.eCollisionTypeBurn)
			{
				burnedThisFrame = true;
			}
			if (collisionType == ECollisionType.eCollisionTypeExplosion)
			{
				bombedThisFrame = true;
			}
			return true;
		}
		if (isWrapping())
		{
			int wrapX = wrappedX();
			int wrapY = wrappedY();
			if (checkX >= wrapX - width / 2 && checkY >= wrapY - height && checkX < wrapX + width / 2 && checkY < wrapY)
			{
				if (collisionType == ECollisionType.eCollisionTypePushRight && pushable)
				{
					if (roller)
					{
						if (movingCount > 0 && xV < 0)
						{
							newXV = 0;
						}
						else
						{
							newXV = ROLLER_PUSH_V;
						}
					}
					else
					{
						newXV = CRATE_PUSH_V;
						beingPushed = true;
					}
				}
				else if (collisionType == ECollisionType.eCollisionTypePushLeft && pushable)
				{
					if (roller)
					{
						if (movingCount > 0 && xV > 0)
						{
							newXV = 0;
						}
						else
						{
							newXV = -ROLLER_PUSH_V;
						}
					}
					else
					{
						newXV = -CRATE_PUSH_V;
						beingPushed = true;
					}
				}
				if (collisionType == ECollisionType.eCollisionTypeBurn)
				{
					burnedThisFrame = true;
				}
				if (collisionType == ECollisionType.eCollisionTypeExplosion)
				{
					bombedThisFrame = true;
				}
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Moves the block by its support's xMovement, with the same wall push-back as Update but
	/// without the blocked flag, and reports the result in newXMovement.
	/// </summary>
	public override void UpdateStandingOnMovement()
	{
		if (standingOn != null && standingOn.xMovement != 0)
		{
			int oldX = x;
			x += standingOn.xMovement;
			if (standingOn.xMovement > 0)
			{
				if (base.world.checkHeightCollision(x + width / 2, y, height / 2 - 200, -(height / 2), roller ? ECollisionType.eCollisionTypePushRight : ECollisionType.eCollisionTypeNormal, this) || base.world.playerInTheWay(x + width / 2, y - height / 2))
				{
					int steps = 0;
					do
					{
						steps++;
						if (steps > 1280)
						{
							break;
						}
						x -= COLLISION_STEP;
					}
					while (base.world.checkHeightCollision(x + width / 2, y, height / 2 - 200, -(height / 2), ECollisionType.eCollisionTypeNormal, this) || base.world.playerInTheWay(x + width / 2, y - height / 2));
					x += COLLISION_STEP;
				}
			}
			else if (standingOn.xMovement < 0 && (base.world.checkHeightCollision(x - width / 2, y, height / 2 - 200, -(height / 2), roller ? ECollisionType.eCollisionTypePushLeft : ECollisionType.eCollisionTypeNormal, this) || base.world.playerInTheWay(x - width / 2, y - height / 2)))
			{
				int steps = 0;
				do
				{
					steps++;
					if (steps > 1280)
					{
						break;
					}
					x += COLLISION_STEP;
				}
				while (base.world.checkHeightCollision(x - width / 2, y, height / 2 - 200, -(height / 2), ECollisionType.eCollisionTypeNormal, this) || base.world.playerInTheWay(x - width / 2, y - height / 2));
				x -= COLLISION_STEP;
			}
			newXMovement = x - oldX;
		}
	}

	/// <summary>
	/// These values are what Update reads back from floor probes: 3 heats a block resting on it,
	/// and 2 keeps it sliding. A lit bomb still reports 1, because burnOthers is false.
	/// </summary>
	public override int GetMaterial()
	{
		if (ice)
		{
			return 2;
		}
		if (burning && burnOthers)
		{
			return 3;
		}
		return 1;
	}

	public override void Stop()
	{
		// Saves both velocities for 15 frames, which are counted down at the start of Update.
		justStoppedTimer = 15;
		justStoppedXV = xV;
		justStoppedNewXV = newXV;
		xV = (newXV = 0);
	}

	public override void ContinueIfJustStopped()
	{
		if (justStoppedTimer > 0)
		{
			xV = justStoppedXV;
			newXV = justStoppedNewXV;
		}
	}
}
