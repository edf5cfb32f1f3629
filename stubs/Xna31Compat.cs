// Stand-in: the XNA 3.1 graphics members the game calls that MonoGame 3.8 (XNA 4's API) lacks.
// Each one hands on to MonoGame; nothing here draws by itself.
using System.Runtime.CompilerServices;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>XNA 3.1 blend choice for SpriteBatch.Begin.</summary>
    public enum SpriteBlendMode
    {
        None,
        AlphaBlend
    }

    /// <summary>XNA 3.1 device-state saving choice; MonoGame sets its own states on each Begin.</summary>
    public enum SaveStateMode
    {
        None,
        SaveState
    }

    /// <summary>XNA 3.1 depth buffer. MonoGame keeps a depth buffer with each render target, so this holds nothing.</summary>
    public class DepthStencilBuffer
    {
        public DepthStencilBuffer(GraphicsDevice device, int width, int height, DepthFormat format, int multiSampleType, int multiSampleQuality)
        {
        }

        public void Dispose()
        {
        }
    }

    public static class Xna31Compat
    {
        static readonly ConditionalWeakTable<GraphicsDevice, DepthStencilBuffer> depthBuffers = new ConditionalWeakTable<GraphicsDevice, DepthStencilBuffer>();

        static BlendState ToBlendState(SpriteBlendMode blendMode)
        {
            // XNA 3.1 textures and blending are straight alpha.
            return blendMode == SpriteBlendMode.None ? BlendState.Opaque : BlendState.NonPremultiplied;
        }

        public static void Begin(this SpriteBatch spriteBatch, SpriteBlendMode blendMode, SpriteSortMode sortMode, SaveStateMode stateMode)
        {
            spriteBatch.Begin(sortMode, ToBlendState(blendMode));
        }

        public static void Begin(this SpriteBatch spriteBatch, SpriteBlendMode blendMode, SpriteSortMode sortMode, SaveStateMode stateMode, Matrix transformMatrix)
        {
            spriteBatch.Begin(sortMode, ToBlendState(blendMode), null, null, null, null, transformMatrix);
        }

        public static void SetRenderTarget(this GraphicsDevice device, int renderTargetIndex, RenderTarget2D renderTarget)
        {
            device.SetRenderTarget(renderTarget);
        }

        public static Texture2D GetTexture(this RenderTarget2D renderTarget)
        {
            return renderTarget;
        }

        extension(GraphicsDevice device)
        {
            public DepthStencilBuffer DepthStencilBuffer
            {
                get { return depthBuffers.TryGetValue(device, out DepthStencilBuffer buffer) ? buffer : null; }
                set { depthBuffers.AddOrUpdate(device, value); }
            }
        }

        extension(RenderTarget2D renderTarget)
        {
            public int MultiSampleType
            {
                get { return renderTarget.MultiSampleCount; }
            }

            public int MultiSampleQuality
            {
                get { return 0; }
            }
        }
    }
}
