/*
 * Draws 2D shapes and sprite-sheet frames through one shared SpriteBatch, and keeps an off-screen
 * render target with its own depth buffer. The static draw methods need SetSpriteBatch to have
 * been called first; rectangles and lines also need SetPixelTexture. Each static draw method
 * writes its arguments into shared static scratch rectangles and vectors, then calls
 * SpriteBatch.Draw. The instance side is used in this order: construct it, call
 * SetRenderTargetSize to create the target, call ApplyRenderTarget(true) to draw into it, call
 * ApplyRenderTarget(false) to restore the screen and the previous depth buffer, then read the
 * result with GetRenderTargetTexture.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace DALRIREN.Core
{
    class C2DRenderer
    {
        /// <summary>
        /// Holds whichever renderer was constructed most recently.
        /// </summary>
        public static C2DRenderer instance = null;
        protected static Texture2D pixel = null;
        private static SpriteBatch spriteBatch = null;

        protected RenderTarget2D renderTarget = null;
        /// <summary>
        /// depthStencil is paired with renderTarget and recreated with it. oldDepthStencil holds
        /// the device's own buffer while the target is applied, so it can be put back afterwards.
        /// </summary>
        protected DepthStencilBuffer depthStencil = null, oldDepthStencil = null;
        /// <summary>
        /// Starts false and becomes true once target creation fails. It is never reset, so every
        /// later size is rounded up.
        /// </summary>
        protected bool mustUsePowerOfTwoRenderTargets = false;
        /// <summary>
        /// Ratio of texels to drawn units. Frame sizes are multiplied by it to find source
        /// rectangles in the texture, while destination sizes use the unscaled values; at 1.0 the
        /// two match.
        /// </summary>
        static float sizeScale = 1.0f;

        /// <summary>
        /// Creates or recreates the render target and its matching depth buffer at the requested
        /// size. It does nothing if the current target already has that size, and it needs the
        /// game's graphics device to exist.
        /// </summary>
        public void SetRenderTargetSize(int width, int height)
        {
            // Each dimension rounds up to the next power of two between 64 and 4096, so 800 x 600
            // becomes 1024 x 1024 and 50 becomes 64. Values above 4096 pass through unchanged.
            if (mustUsePowerOfTwoRenderTargets)
            {
                if (width <= 64)
                {
                    width = 64;
                }
                else if (width <= 128)
                {
                    width = 128;
                }
                else if (width <= 256)
                {
                    width = 256;
                }
                else if (width <= 512)
                {
                    width = 512;
                }
                else if (width <= 1024)
                {
                    width = 1024;
                }
                else if (width <= 2048)
                {
                    width = 2048;
                }
                else if (width <= 4096)
                {
                    width = 4096;
                }

                if (height <= 64)
                {
                    height = 64;
                }
                else if (height <= 128)
                {
                    height = 128;
                }
                else if (height <= 256)
                {
                    height = 256;
                }
                else if (height <= 512)
                {
                    height = 512;
                }
                else if (height <= 1024)
                {
                    height = 1024;
                }
                else if (height <= 2048)
                {
                    height = 2048;
                }
                else if (height <= 4096)
                {
                    height = 4096;
                }
            }

            // The comparison uses the rounded size, so in power-of-two mode a request for 700 x
            // 700 matches an existing 1024 x 1024 target and keeps it.
            if (null != renderTarget)
            {
                if (renderTarget.Width == width && renderTarget.Height == height)
                {
                    return;
                }

                // The old target and depth buffer are released before the new ones below overwrite
                // both fields.
                renderTarget.Dispose();

                if (depthStencil != null)
                {
                    depthStencil.Dispose();
                }
            }

            try
            {
                renderTarget = new RenderTarget2D(CJPSCGame.Instance.GraphicsDevice, width, height, false, CJPSCGame.Instance.GraphicsDevice.DisplayMode.Format, DepthFormat.Depth24);
                // The depth buffer takes the target's multisample type and quality, so the two can
                // be bound together in ApplyRenderTarget.
                depthStencil = new DepthStencilBuffer(CJPSCGame.Instance.GraphicsDevice, width, height, DepthFormat.Depth24, renderTarget.MultiSampleType, renderTarget.MultiSampleQuality);
            }
            catch (Exception ex)
            {
                // The first failure switches to power-of-two sizes and retries once with the same
                // request. The retry runs with the flag already set, so a second failure reaches
                // the else branch and is rethrown to the caller.
                if (!mustUsePowerOfTwoRenderTargets)
                {
                    mustUsePowerOfTwoRenderTargets = true;
                    // A target made before the depth buffer failed is disposed (disposing the old
                    // one again does nothing), then cleared so the retry does not compare against
                    // or dispose it.
                    if (renderTarget != null)
                    {
                        renderTarget.Dispose();
                    }
                    renderTarget = null;
                    depthStencil = null;
                    SetRenderTargetSize(width, height);
                }
                else
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Registers itself as the static instance and detaches the device's depth buffer. No
        /// render target exists until SetRenderTargetSize runs.
        /// </summary>
        public C2DRenderer()
        {
            instance = this;
            CJPSCGame.Instance.GraphicsDevice.DepthStencilBuffer = null;
        }

        /// <summary>
        /// Calls must come in pairs. true binds the target to slot 0 and swaps in its depth buffer,
        /// remembering the device's current one; false unbinds the target and restores the
        /// remembered buffer. Two true calls in a row would remember this renderer's own buffer,
        /// and the earlier one could not be restored.
        /// </summary>
        public void ApplyRenderTarget(bool apply)
        {
            if (apply)
            {
                CJPSCGame.Instance.GraphicsDevice.SetRenderTarget(0, renderTarget);
                oldDepthStencil = CJPSCGame.Instance.GraphicsDevice.DepthStencilBuffer;
                CJPSCGame.Instance.GraphicsDevice.DepthStencilBuffer = depthStencil;
            }
            else
            {
                CJPSCGame.Instance.GraphicsDevice.SetRenderTarget(0, null);
                CJPSCGame.Instance.GraphicsDevice.DepthStencilBuffer = oldDepthStencil;
            }
        }

        /// <summary>
        /// Returns the target's contents as a texture. SetRenderTargetSize must have run first,
        /// because renderTarget starts null.
        /// </summary>
        public Texture2D GetRenderTargetTexture()
        {
            return renderTarget.GetTexture();
        }

        /// <summary>
        /// Both setters store the shared objects that the static draw methods use. They must be set
        /// before any of those methods is called, and every later call draws through whatever was
        /// set last.
        /// </summary>
        public static void SetPixelTexture(Texture2D _pixel)
        {
            pixel = _pixel;
        }
        public static void SetSpriteBatch(SpriteBatch _spriteBatch)
        {
            spriteBatch = _spriteBatch;
        }

        public static int ScreenWidth = 800;
        public static int ScreenHeight = 600;
        public static float AspectSquash = 1;

        /// <summary>
        /// Static scratch values reused by the draw methods. Each call overwrites the fields it
        /// needs before drawing.
        /// </summary>
        static Rectangle drawRect = new Rectangle();
        static Vector2 line = new Vector2();

        /// <summary>
        /// Fills a rectangle by stretching the pixel texture. Coordinates and sizes are truncated
        /// toward zero, so 10.7 becomes 10.
        /// </summary>
        public static void DrawRect(float positionX, float positionY, float sizeX, float sizeY, Color color)
        {
            drawRect.X = (int)positionX;
            drawRect.Y = (int)positionY;
            drawRect.Width = (int)sizeX;
            drawRect.Height = (int)sizeY;

            spriteBatch.Draw(pixel, drawRect, color);
        }

        /// <summary>
        /// Draws a line one unit thick by stretching the pixel texture along X to the line length
        /// and rotating it about the start point.
        /// </summary>
        public static void DrawLine(float startX, float startY, float endX, float endY, Color color)
        {
            line.X = endX - startX;
            line.Y = endY - startY;

            float lineLength = line.Length();
            line.Normalize();
            // This is the angle from +Y, between 0 and pi; negating it when X is negative
            // separates left from right. The next two lines turn it into pi/2 minus that angle,
            // which is the rotation from +X. For example, a line along +X gives pi/2 here and a
            // rotation of 0; a line along -X gives -pi/2 here and a rotation of pi.
            float lineAngle = (float)Math.Acos(Vector2.Dot(line, Vector2.UnitY));

            if (line.X < 0)
            {
                lineAngle = -lineAngle;
            }
            lineAngle += (0.5f * (float)Math.PI);
            lineAngle = -lineAngle + (float)Math.PI;

            position.X = startX;
            position.Y = startY;
            origin.X = 0.0f;
            // An origin at half the texture height centres the line's thickness on the start
            // point. The X scale equals the length, which spans the line exactly when the pixel
            // texture is one texel wide.
            origin.Y = 0.5f;
            scale.X = lineLength;
            scale.Y = 1;

            spriteBatch.Draw(pixel, position, null, color, lineAngle, origin, scale, SpriteEffects.None, 0.0f);
        }

        /// <summary>
        /// More shared scratch values; DrawLine also writes position, origin and scale.
        /// </summary>
        static Rectangle destination = new Rectangle();
        static Rectangle source = new Rectangle();
        static Vector2 position = new Vector2();
        static Vector2 origin = new Vector2();
        static Vector2 scale = new Vector2();

        /// <summary>
        /// The three short overloads draw frame 0 with the frame size set to the texture size
        /// divided by sizeScale. The longer overloads multiply that back, so the whole texture
        /// becomes one frame; a 64-texel texture at sizeScale 1 gives a 64 x 64 frame with one
        /// frame per row.
        /// </summary>
        public static void DrawSprite(Texture2D texture, float positionX, float positionY)
        {
            DrawSprite(texture, positionX, positionY, 0, texture.Width / sizeScale, texture.Height / sizeScale, false);
        }

        public static void DrawSprite(Texture2D texture, float positionX, float positionY, Color colour)
        {
            DrawSprite(texture, positionX, positionY, 0, texture.Width / sizeScale, texture.Height / sizeScale, colour);
        }

        public static void DrawSprite(Texture2D texture, float positionX, float positionY, float rotation)
        {
            DrawSprite(texture, positionX, positionY, 0, texture.Width / sizeScale, texture.Height / sizeScale, rotation);
        }

        public static void DrawSprite(Texture2D texture, float positionX, float positionY, int frame, float frameSizeX, float frameSizeY, bool mirrored)
        {
            DrawSprite(texture, positionX, positionY, frame, frameSizeX, frameSizeY, mirrored, Color.White);
        }

        /// <summary>
        /// Picks a frame from a sheet laid out left to right, then top to bottom. The frame is
        /// drawn with its top-left at the truncated position and a size of frameSizeX x frameSizeY.
        /// </summary>
        public static void DrawSprite(Texture2D texture, float positionX, float positionY, int frame, float frameSizeX, float frameSizeY, bool mirrored, Color colour)
        {
            positionX = (int)positionX;
            positionY = (int)positionY;

            Vector2 frameSize;
            frameSize.X = (int)(frameSizeX * sizeScale);
            frameSize.Y = (int)(frameSizeY * sizeScale);

            // The frame width in texels is a divisor, so it must be at least one. For example, a
            // 512-texel sheet with 128-texel frames has 4 frames per row, so frame 5 is column 1,
            // row 1, read from (128, 128).
            int numPerRow = texture.Width / (int)frameSize.X;

            int frameX = frame % numPerRow;
            int frameY = frame / numPerRow;

            destination.X = (int)(positionX);
            destination.Y = (int)(positionY);
            destination.Width = (int)(frameSizeX);
            destination.Height = (int)(frameSizeY);

            source.Y = (int)(frameY * frameSize.Y);
            source.Height = (int)(frameSize.Y);
            // Mirroring starts the source at the frame's right edge with a negative width, so the
            // frame is read right to left.
            if (mirrored)
            {
                source.X = (int)((frameX + 1) * frameSize.X);
                source.Width = -(int)(frameSize.X);
            }
            else
            {
                source.X = (int)(frameX * frameSize.X);
                source.Width = (int)(frameSize.X);
            }

            spriteBatch.Draw(texture, destination, source, colour);
        }

        /// <summary>
        /// Uses the same frame selection as the mirrored overload, without mirroring, and tints by
        /// colour.
        /// </summary>
        public static void DrawSprite(Texture2D texture, float positionX, float positionY, int frame, float frameSizeX, float frameSizeY, Color colour)
        {
            positionX = (int)positionX;
            positionY = (int)positionY;

            Vector2 frameSize;
            frameSize.X = (int)(frameSizeX * sizeScale);
            frameSize.Y = (int)(frameSizeY * sizeScale);

            int numPerRow = texture.Width / (int)frameSize.X;

            int frameX = frame % numPerRow;
            int frameY = frame / numPerRow;

            destination.X = (int)(positionX);
            destination.Y = (int)(positionY);
            destination.Width = (int)(frameSizeX);
            destination.Height = (int)(frameSizeY);

            source.X = (int)(frameX * frameSize.X);
            source.Y = (int)(frameY * frameSize.Y);
            source.Width = (int)(frameSize.X);
            source.Height = (int)(frameSize.Y);

            spriteBatch.Draw(texture, destination, source, colour);
        }

        /// <summary>
        /// The origin is the frame centre in texel units, and SpriteBatch places it at the
        /// destination's top-left. The frame is therefore centred on the given position and turns
        /// about it by rotation radians; the tint is always white.
        /// </summary>
        public static void DrawSprite(Texture2D texture, float positionX, float positionY, int frame, float frameSizeX, float frameSizeY, float rotation)
        {
            positionX = (int)positionX;
            positionY = (int)positionY;

            Vector2 frameSize;
            frameSize.X = (int)(frameSizeX * sizeScale);
            frameSize.Y = (int)(frameSizeY * sizeScale);

            int numPerRow = texture.Width / (int)frameSize.X;

            int frameX = frame % numPerRow;
            int frameY = frame / numPerRow;

            destination.X = (int)(positionX);
            destination.Y = (int)(positionY);
            destination.Width = (int)(frameSizeX);
            destination.Height = (int)(frameSizeY);

            source.X = (int)(frameX * frameSize.X);
            source.Y = (int)(frameY * frameSize.Y);
            source.Width = (int)(frameSize.X);
            source.Height = (int)(frameSize.Y);

            origin.X = frameSize.X / 2.0f;
            origin.Y = frameSize.Y / 2.0f;

            spriteBatch.Draw(texture, destination, source, Color.White, rotation, origin, SpriteEffects.None, 0.0f);
        }

        /// <summary>
        /// Same as the previous overload, but tinted by colour.
        /// </summary>
        public static void DrawSprite(Texture2D texture, float positionX, float positionY, int frame, float frameSizeX, float frameSizeY, float rotation, Color colour)
        {
            positionX = (int)positionX;
            positionY = (int)positionY;

            Vector2 frameSize;
            frameSize.X = (int)(frameSizeX * sizeScale);
            frameSize.Y = (int)(frameSizeY * sizeScale);

            int numPerRow = texture.Width / (int)frameSize.X;

            int frameX = frame % numPerRow;
            int frameY = frame / numPerRow;

            destination.X = (int)(positionX);
            destination.Y = (int)(positionY);
            destination.Width = (int)(frameSizeX);
            destination.Height = (int)(frameSizeY);

            source.X = (int)(frameX * frameSize.X);
            source.Y = (int)(frameY * frameSize.Y);
            source.Width = (int)(frameSize.X);
            source.Height = (int)(frameSize.Y);

            origin.X = frameSize.X / 2.0f;
            origin.Y = frameSize.Y / 2.0f;

            spriteBatch.Draw(texture, destination, source, colour, rotation, origin, SpriteEffects.None, 0.0f);
        }

        /// <summary>
        /// Draws by position and scale instead of a destination rectangle. Half the frame size is
        /// added to the position so that, with the origin at the frame centre, an unrotated frame
        /// at scale 1 keeps its top-left at the given point: positionX 100 with a 64-wide frame
        /// becomes 132, and subtracting the origin of 32 gives 100.
        /// </summary>
        public static void DrawSprite(Texture2D texture, float positionX, float positionY, int frame, float frameSizeX, float frameSizeY, float rotation, Color colour, float scale)
        {
            // Only the incoming position is truncated before the half size is added; the sum is
            // truncated again when copied into position.
            positionX = (int)positionX + (frameSizeX / 2.0f);
            positionY = (int)positionY + (frameSizeY / 2.0f);

            Vector2 frameSize;
            frameSize.X = (int)(frameSizeX * sizeScale);
            frameSize.Y = (int)(frameSizeY * sizeScale);

            int numPerRow = texture.Width / (int)frameSize.X;

            int frameX = frame % numPerRow;
            int frameY = frame / numPerRow;

            position.X = (int)(positionX);
            position.Y = (int)(positionY);

            source.X = (int)(frameX * frameSize.X);
            source.Y = (int)(frameY * frameSize.Y);
            source.Width = (int)(frameSize.X);
            source.Height = (int)(frameSize.Y);

            origin.X = frameSize.X / 2.0f;
            origin.Y = frameSize.Y / 2.0f;

            spriteBatch.Draw(texture, position, source, colour, rotation, origin, scale, SpriteEffects.None, 0.0f);
        }
    }
};
