// Stand-in for XNA Game Studio 3.1: Microsoft.Xna.Framework.Graphics.GraphicsDevice (renderer stand-in: nothing is drawn, states are kept, text is noted).
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Graphics
{
    public class GraphicsDevice
    {
        internal readonly List<string> DrawnText = new List<string>();
        internal readonly RenderTarget2D[] RenderTargets = new RenderTarget2D[4];

        private readonly PresentationParameters presentationParameters;
        private readonly RenderState renderState = new RenderState();
        private readonly SamplerStateCollection samplerStates = new SamplerStateCollection();
        private readonly VertexStreamCollection vertices = new VertexStreamCollection();
        private readonly GraphicsDeviceCapabilities capabilities = new GraphicsDeviceCapabilities();
        private Viewport? viewport;

        internal GraphicsDevice(PresentationParameters presentationParameters)
        {
            this.presentationParameters = presentationParameters ?? new PresentationParameters();
            DepthStencilBuffer = new DepthStencilBuffer(this, this.presentationParameters.BackBufferWidth,
                this.presentationParameters.BackBufferHeight, DepthFormat.Depth24Stencil8);
        }

        public PresentationParameters PresentationParameters { get { return presentationParameters; } }
        public RenderState RenderState { get { return renderState; } }
        public SamplerStateCollection SamplerStates { get { return samplerStates; } }
        public VertexStreamCollection Vertices { get { return vertices; } }
        public GraphicsDeviceCapabilities GraphicsDeviceCapabilities { get { return capabilities; } }
        public IndexBuffer Indices { get; set; }
        public VertexDeclaration VertexDeclaration { get; set; }
        public DepthStencilBuffer DepthStencilBuffer { get; set; }

        public Viewport Viewport
        {
            get
            {
                if (viewport.HasValue)
                    return viewport.Value;
                Viewport v = new Viewport();
                v.Width = presentationParameters.BackBufferWidth;
                v.Height = presentationParameters.BackBufferHeight;
                return v;
            }
            set { viewport = value; }
        }

        public void SetRenderTarget(int renderTargetIndex, RenderTarget2D renderTarget)
        {
            if (renderTargetIndex < 0 || renderTargetIndex >= RenderTargets.Length)
                throw new ArgumentOutOfRangeException("renderTargetIndex");
            RenderTargets[renderTargetIndex] = renderTarget;
        }

        /// <summary>
        /// Clears nothing in this stub, unlike XNA, where Clear fills the render target with the
        /// color.
        /// </summary>
        public void Clear(Color color)
        {
        }

        public void Clear(ClearOptions options, Color color, float depth, int stencil)
        {
        }

        /// <summary>
        /// Shows nothing in this stub, unlike XNA, where Present puts the back buffer on screen.
        /// </summary>
        public void Present()
        {
        }

        /// <summary>
        /// Copies no pixels in this stub, unlike XNA, which copies the back buffer into
        /// resolveTarget.
        /// </summary>
        public void ResolveBackBuffer(ResolveTexture2D resolveTarget)
        {
        }

        /// <summary>
        /// Draws nothing in this stub, unlike XNA, which renders primitives from the set vertex and
        /// index buffers.
        /// </summary>
        public void DrawIndexedPrimitives(PrimitiveType primitiveType, int baseVertex, int minVertexIndex,
            int numVertices, int startIndex, int primitiveCount)
        {
        }

        public void DrawUserPrimitives<T>(PrimitiveType primitiveType, T[] vertexData, int vertexOffset, int primitiveCount)
            where T : struct
        {
        }
    }
}
