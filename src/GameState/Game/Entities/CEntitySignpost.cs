using Microsoft.Xna.Framework.Graphics;
using DALRIREN.Core;

namespace DALRIREN.GameState.Game.Entities
{
	/// <summary>
	/// A sign the player reads: pressing read while standing at it shows its text. x is the centre
	/// and y the bottom of the 64x64 sprite; type 0 is Johnny's sign and 1 Jenny's.
	/// </summary>
	class CEntitySignpost : CEntity
	{
		Texture2D texture;
		int textID;
		int type;

		public CEntitySignpost(SEntityParameters parameters, int _textID, int _type) : base(parameters, 0, 0, 0, 0)
		{
			textID = _textID;
			type = _type;
			texture = world.contentManager.Load<Texture2D>("Textures/Entities/Signpost");
		}

		public override void Draw()
		{
			C2DRenderer.DrawSprite(texture, x / 100 - 32, y / 100 - 64, type, 64, 64, false);
		}

		public override void Update()
		{
			base.Update();

			// The player is at the sign when its body covers a point 16 pixels above the sign's
			// foot.
			if (CInput.Instance.PlayerState.read.hit && world.playerInTheWay(x, y - 1600))
			{
				world.StartSignpost(textID, type);
			}
		}
	}
}
