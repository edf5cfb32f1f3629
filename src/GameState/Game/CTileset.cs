using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace DALRIREN.GameState.Game
{
	/// <summary>
	/// One tileset: background and foreground sheets of 32x32 tiles (frame = tile number) and the
	/// collision material of each tile's four 16x16 quarters.
	/// </summary>
	class CTileset
	{
		public Texture2D background;
		public Texture2D foreground;

		/// <summary>
		/// "Content/Tilesets/Collision&lt;n&gt;.txt" holds one line per tile, 0 to 255, of four
		/// digits: top-left, top-right, bottom-left and bottom-right quarter.
		/// </summary>
		string[] collision;

		public CTileset(int index, ContentManager contentManager)
		{
			background = contentManager.Load<Texture2D>("Textures/Tilesets/Background" + index);
			foreground = contentManager.Load<Texture2D>("Textures/Tilesets/Foreground" + index);
			collision = System.IO.File.ReadAllLines("Content/Tilesets/Collision" + index + ".txt");
		}

		/// <summary>
		/// 0 is empty and above 0 solid; 2 is ice and 3 hot coals.
		/// </summary>
		public int GetCollision(int tile, int subX, int subY)
		{
			return collision[tile][subY * 2 + subX] - '0';
		}
	}
}
