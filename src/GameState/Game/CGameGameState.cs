/*
 * Loads a level layout from a versioned binary map file and runs the in-game state. CMapLoad reads
 * the header fields, a full 40x40 two-layer tile grid and the entity placements. It then crops the
 * tiles to the stored bounds and moves the entity positions into the cropped space. CGameGameState
 * builds the tilesets and a CWorld in Load. Draw renders the world into a render target, scales
 * and centres it by the screen-scale setting, and draws an overlay in a fixed 1280x720 space.
 * Update turns the world's result into the next game state.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using DALRIREN.Core;
using DALRIREN.Audio;

namespace DALRIREN.GameState.Game
{
    /// <summary>
    /// Fields are filled by LoadMap; if the file can't be opened, they keep their previous values.
    /// </summary>
    class CMapLoad
    {
        public int[] background = new int[3];
        public int[] background2 = new int[3];
        /// <summary>
        /// Indexed [x, y, layer], with a fixed 40x40x2 capacity whatever the map's real width and
        /// height.
        /// </summary>
        public int[, ,] tiles = new int[CGameGameState.MAX_MAP_WIDTH, CGameGameState.MAX_MAP_HEIGHT, CGameGameState.MAP_LAYERS];
        /// <summary>
        /// Holds up to 256 entities, and -1 marks an unused slot.
        /// </summary>
        public int[] entityID = new int[256];
        public int[] entityX = new int[256];
        public int[] entityY = new int[256];
        public int tileset;
        public bool hWrap;
        public bool vWrap;
        public int width;
        public int height;
        public int tutorialTextID;
        public int jennyTutorialTextID;

        public void LoadMap(int mapNum)
        {
            string fileName = "Content/Maps/" + mapNum + ".map";
            System.IO.BinaryReader file;
            try
            {
                file = new System.IO.BinaryReader(System.IO.File.Open(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read));
            }
            catch
            {
                return;
            }

            // Read order: version, bounds (v3+), tileset (v2+), tutorial text (v4+), second
            // tutorial text (v5+), three background values, three background2 values (v1+), wrap
            // flags, tile grid, then entities. Reads must stay in this exact order.
            int version = file.ReadInt32();
            int top = 0;
            int left = 0;
            // Without stored bounds, the defaults cover the whole 40x40 grid.
            int right = 39;
            int bottom = 39;

            if (version >= 3)
            {
                top = file.ReadInt32();
                left = file.ReadInt32();
                right = file.ReadInt32();
                bottom = file.ReadInt32();
            }

            // Bounds are inclusive, so left 5 and right 24 give a width of 20.
            width = right - left + 1;
            height = bottom - top + 1;

            if (version >= 2) { tileset = file.ReadInt32(); }
            else { tileset = 0; }

            //new tutorials system
            if (version >= 4) { tutorialTextID = file.ReadInt32(); }
            else { tutorialTextID = 0; }

            if (version >= 5) { jennyTutorialTextID = file.ReadInt32(); }
            else { jennyTutorialTextID = 0; }

            background[0] = file.ReadInt32();
            background[1] = file.ReadInt32();
            background[2] = file.ReadInt32();

            if (version >= 1)
            {
                background2[0] = file.ReadInt32();
                background2[1] = file.ReadInt32();
                background2[2] = file.ReadInt32();
            }
            else
            {
                background2[0] = 0;
                background2[1] = 0;
                background2[2] = 0;
            }

            hWrap = file.ReadBoolean();
            vWrap = file.ReadBoolean();

            // Reads the full grid in the file, x outer and y inner, regardless of the bounds.
            // Layer 1 exists only from version 1.
            for (int i = 0; i < CGameGameState.MAX_MAP_WIDTH; i++)
            {
                for (int j = 0; j < CGameGameState.MAX_MAP_HEIGHT; j++)
                {
                    tiles[i, j, 0] = file.ReadInt32();
                    if (version >= 1)
                    {
                        tiles[i, j, 1] = file.ReadInt32();
                    }
                    else
                    {
                        tiles[i, j, 1] = 0;
                    }
                }
            }

            //fill in from offset
            for (int j = 0; j < height; j++)
            {
                for (int i = 0; i < width; i++)
                {
                    // Moves the bounded rectangle to the origin in place. Each source cell lies at
                    // or after its destination in the loop order, so it is read before it is
                    // overwritten.
                    tiles[i, j, 0] = tiles[i + left, j + top, 0];
                    tiles[i, j, 1] = tiles[i + left, j + top, 1];
                }
            }


            int numEntities = file.ReadInt32();
            for (int i = 0; i < 256; i++)
            {
                entityID[i] = -1;
            }
            for (int i = 0; i < numEntities; i++)
            {
                entityID[i] = file.ReadInt32();
                // File coordinates are doubled, and Y is flipped from a bottom origin. For
                // example, a file y of 100 gives 40*32 - 200 = 1080, and then top*32 is
                // subtracted.
                entityX[i] = file.ReadInt32() * 2;
                entityY[i] = (CGameGameState.MAX_MAP_HEIGHT * CGameGameState.TILE_SIZE) - file.ReadInt32() * 2;

                entityX[i] -= left * CGameGameState.TILE_SIZE;
                entityY[i] -= top * CGameGameState.TILE_SIZE;
            }

            file.Close();
        }
    }

    class CGameGameState : CGameState
    {
        public const int NUM_TILESETS = 6;
        public const int MAX_MAP_WIDTH = 40;  //40
        public const int MAX_MAP_HEIGHT = 40; //40
        public const int MAP_LAYERS = 2;

        public const int TILE_SIZE = 32;

        /// <summary>
        /// Set in Load, so it refers to the most recently loaded game state.
        /// </summary>
        public static CGameGameState instance;

        public Vector2 TILE_SIZE_VECTOR = new Vector2(TILE_SIZE, TILE_SIZE);

        public CTileset[] tilesets = new CTileset[NUM_TILESETS];
        private CWorld world;


        protected override void Load()
        {
            instance = this;

            for (int i = 0; i < NUM_TILESETS; i++)
            {
                tilesets[i] = new CTileset(i, contentManager);
            }

            world = new CWorld();
        }

        public override void Unload()
        {
            contentManager.Unload();
        }

        public override void Draw()
        {
            //draw the world to the texture
            C2DRenderer.instance.ApplyRenderTarget(true);

            // The first pass draws the world into the render target in raw world pixels, with no
            // transform.
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);

            C2DRenderer.SetSpriteBatch(spriteBatch);
            world.Draw();

            spriteBatch.End();
            
            // Switches back to the backbuffer before it is cleared and the texture is drawn.
            C2DRenderer.instance.ApplyRenderTarget(false);

            //clear the backbuffer
            graphics.GraphicsDevice.Clear(ClearOptions.Target, world.BackgroundClearColour(), 1.0f, 0);

            //determine how big the texture should be to fill the screen
            float tempWidth = (float)world.MapWidth() * TILE_SIZE * (1.0f / (CRuntimeState.Data.ScreenScale / 100.0f));
            // ScreenScale is a percentage. For example, a 20-tile map is 640 px wide; at
            // ScreenScale 80 the virtual width becomes 640 / 0.8 = 800, so the transform shows the
            // world at 80% of the screen.
            float tempHeight = (float)world.MapHeight() * TILE_SIZE * (1.0f / (CRuntimeState.Data.ScreenScale / 100.0f));

            //figure out how much space needs to be around the world
            float tempMarginX = (tempWidth - (float)world.MapWidth() * TILE_SIZE) * 0.5f;
            // Centres the world inside the larger virtual area: (800 - 640) * 0.5 = 80. The
            // vertical margin also adds the screen-shake offset.
            float tempMarginY = (tempHeight - (float)world.MapHeight() * TILE_SIZE) * 0.5f + world.screenShake.GetShake();

            // Without blending, the world texture's pixels replace the cleared background
            // outright.
            spriteBatch.Begin(SpriteBlendMode.None, SpriteSortMode.Deferred, SaveStateMode.None,
                              mainGame.Get2DTransform(tempWidth, tempHeight));

            C2DRenderer.DrawSprite(C2DRenderer.instance.GetRenderTargetTexture(), tempMarginX, tempMarginY);

            spriteBatch.End();

            // The overlay uses its own 1280x720 transform, so ScreenScale and screen shake don't
            // affect it.
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None,
                  mainGame.Get2DTransformVerticalMax(1280.0f, 720.0f));

            world.DrawOverlay();

            spriteBatch.End();
        }

        public override CJPSCGame.EState Update(float elapsedTime)
        {
            // The world is stepped once per call, and elapsedTime is not passed to it.
            switch (world.Update())
            {
                case CWorld.EResult.Quit:
                {
                    return CJPSCGame.EState.title;
                }
                case CWorld.EResult.GameOver:
                {
                    return CJPSCGame.EState.gameOver;
                }
                case CWorld.EResult.Complete:
                {
                    // Finishing the game goes to the credits only in Johnny mode; any other mode
                    // returns to the title.
                    if (CRuntimeState.GameMode == CRuntimeState.EGameMode.Johnny)
                    {
                        return (CJPSCGame.EState.credits);
                    }
                    return CJPSCGame.EState.title;
                }
                default:
                {
                    break;
                }
            }
            // Any other result keeps the game running in this state.
            return CJPSCGame.EState.none;
        }
    }
}
