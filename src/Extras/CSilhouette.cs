/*
 * Draws a transition overlay: a 256-pixel sprite frame scaled by a factor taken from fade, plus
 * four coloured rectangles that fill the screen around it. As fade rises from 0 to 1 the scale
 * falls from 15 to 0, so the uncovered area shrinks to the centre. ScreenWidth and ScreenHeight
 * must be set before drawing, because the rectangles are sized from them.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using DALRIREN.Core;

namespace DALRIREN.Extras
{
    public class CSilhouette
    {
        Texture2D texture;
        int screenWidth, screenHeight;

        public float fade;

        public int ScreenWidth { set { screenWidth = value; } }
        public int ScreenHeight { set { screenHeight = value; } }

        public CSilhouette(ContentManager contentManager)
        {
            texture = contentManager.Load<Texture2D>("Textures/Silhouette");
        }

        public void Draw(int frame, float _fade, int xCentre, int yCentre, Color colour)
        {
            fade = _fade;
            Draw(frame, xCentre, yCentre, colour);
        }

        public void Draw(int frame, int xCentre, int yCentre, Color colour)
        {
            if (fade <= 0) return;

            // E.g. fade 0.5: 1 - 0.5 = 0.5, squared 0.25, times 15 gives 3.75, which makes the
            // square 960 pixels wide; fades of 1 or more give scale 0.
            float scale = fade;
            if (scale > 1) scale = 1;
            scale = 1 - scale;
            scale *= scale;
            scale *= 15;
            if (scale < 0) scale = 0;

            C2DRenderer.DrawSprite(texture, xCentre - 128, yCentre - 128, frame, 256, 256, 0, colour, scale);

            float x0 = xCentre - 128 * scale;
            float x1 = xCentre + 128 * scale;
            float y0 = yCentre - 128 * scale;
            float y1 = yCentre + 128 * scale;

            // Bands above, below, left and right of the scaled square, each padded by 2 pixels so
            // no gap shows at the square's edges or the screen borders.
            C2DRenderer.DrawRect(-2, -2, screenWidth + 4, (y0 + 4), colour);
            C2DRenderer.DrawRect(-2, (y1 - 2), screenWidth + 4, screenHeight - y1 + 4, colour);
            C2DRenderer.DrawRect(-2, -2, x0 + 4, screenHeight + 4, colour);
            C2DRenderer.DrawRect(x1 - 2, -2, screenWidth - x1 + 4, screenHeight + 4, colour);

        }
    }
}
