// Stand-in for XNA Game Studio 3.1: Microsoft.Xna.Framework.Graphics device states and settings (renderer stand-in: states only keep what is set).
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Graphics
{
    public class PresentationParameters
    {
        public PresentationParameters()
        {
            BackBufferWidth = 800;
            BackBufferHeight = 600;
            BackBufferFormat = SurfaceFormat.Color;
            MultiSampleType = MultiSampleType.None;
        }

        public int BackBufferWidth { get; set; }
        public int BackBufferHeight { get; set; }
        public SurfaceFormat BackBufferFormat { get; set; }
        public MultiSampleType MultiSampleType { get; set; }
        public int MultiSampleQuality { get; set; }
    }

    public sealed class GraphicsDeviceCapabilities
    {
        internal GraphicsDeviceCapabilities()
        {
        }

        /// <summary>
        /// Always 16 in this stub, unlike XNA, which reports what the graphics card supports.
        /// </summary>
        public int MaxAnisotropy { get { return 16; } }
    }

    public sealed class RenderState
    {
        /// <summary>
        /// These values only sit in properties here; unlike XNA, setting them changes no rendering.
        /// </summary>
        internal RenderState()
        {
            AlphaBlendOperation = BlendFunction.Add;
            AlphaFunction = CompareFunction.Always;
            ColorWriteChannels = ColorWriteChannels.All;
            CullMode = CullMode.CullCounterClockwiseFace;
            DepthBufferEnable = true;
            DepthBufferWriteEnable = true;
            DestinationBlend = Blend.Zero;
            FillMode = FillMode.Solid;
            SourceBlend = Blend.One;
            StencilFail = StencilOperation.Keep;
            StencilFunction = CompareFunction.Always;
            StencilPass = StencilOperation.Keep;
            StencilWriteMask = -1;
        }

        public bool AlphaBlendEnable { get; set; }
        public BlendFunction AlphaBlendOperation { get; set; }
        public CompareFunction AlphaFunction { get; set; }
        public bool AlphaTestEnable { get; set; }
        public ColorWriteChannels ColorWriteChannels { get; set; }
        public CullMode CullMode { get; set; }
        public float DepthBias { get; set; }
        public bool DepthBufferEnable { get; set; }
        public bool DepthBufferWriteEnable { get; set; }
        public Blend DestinationBlend { get; set; }
        public FillMode FillMode { get; set; }
        public bool PointSpriteEnable { get; set; }
        public int ReferenceAlpha { get; set; }
        public int ReferenceStencil { get; set; }
        public bool SeparateAlphaBlendEnabled { get; set; }
        public Blend SourceBlend { get; set; }
        public bool StencilEnable { get; set; }
        public StencilOperation StencilFail { get; set; }
        public CompareFunction StencilFunction { get; set; }
        public StencilOperation StencilPass { get; set; }
        public int StencilWriteMask { get; set; }
    }

    public sealed class SamplerState
    {
        internal SamplerState()
        {
            AddressU = TextureAddressMode.Wrap;
            AddressV = TextureAddressMode.Wrap;
            MaxAnisotropy = 1;
        }

        public TextureAddressMode AddressU { get; set; }
        public TextureAddressMode AddressV { get; set; }
        public TextureFilter MagFilter { get; set; }
        public int MaxAnisotropy { get; set; }
        public int MaxMipLevel { get; set; }
        public TextureFilter MinFilter { get; set; }
        public TextureFilter MipFilter { get; set; }
        public float MipMapLevelOfDetailBias { get; set; }
    }

    public sealed class SamplerStateCollection
    {
        private readonly Dictionary<int, SamplerState> states = new Dictionary<int, SamplerState>();

        internal SamplerStateCollection()
        {
        }

        public SamplerState this[int index]
        {
            get
            {
                if (index < 0)
                    throw new ArgumentOutOfRangeException("index");
                SamplerState state;
                if (!states.TryGetValue(index, out state))
                {
                    state = new SamplerState();
                    states[index] = state;
                }
                return state;
            }
        }
    }

    public sealed class VertexStream
    {
        internal VertexStream()
        {
        }

        internal VertexBuffer VertexBuffer { get; private set; }
        internal int OffsetInBytes { get; private set; }
        internal int VertexStride { get; private set; }

        public void SetSource(VertexBuffer vb, int offsetInBytes, int vertexStride)
        {
            VertexBuffer = vb;
            OffsetInBytes = offsetInBytes;
            VertexStride = vertexStride;
        }
    }

    public sealed class VertexStreamCollection
    {
        private readonly Dictionary<int, VertexStream> streams = new Dictionary<int, VertexStream>();

        internal VertexStreamCollection()
        {
        }

        public VertexStream this[int index]
        {
            get
            {
                if (index < 0)
                    throw new ArgumentOutOfRangeException("index");
                VertexStream stream;
                if (!streams.TryGetValue(index, out stream))
                {
                    stream = new VertexStream();
                    streams[index] = stream;
                }
                return stream;
            }
        }
    }
}
