// Stand-in for XNA Game Studio 3.1: the Microsoft.Xna.Framework.Graphics enumerations (renderer stand-in).
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// Each enumeration declares only some of the members that XNA's has.
    /// </summary>
    public enum Blend
    {
        Zero = 1,
        One = 2,
        SourceAlpha = 5,
        InverseSourceAlpha = 6,
    }

    public enum BlendFunction
    {
        Add = 1,
    }

    public enum BufferUsage
    {
        WriteOnly = 8,
    }

    [Flags]
    public enum ClearOptions
    {
        Target = 1,
        DepthBuffer = 2,
        Stencil = 4,
    }

    [Flags]
    public enum ColorWriteChannels
    {
        None = 0,
        All = 15,
    }

    public enum CompareFunction
    {
        Equal = 3,
        NotEqual = 6,
        Always = 8,
    }

    public enum CullMode
    {
        None = 1,
        CullCounterClockwiseFace = 3,
    }

    public enum DepthFormat
    {
        Depth24Stencil8 = 1,
        Depth24Stencil8Single = 2,
    }

    public enum FillMode
    {
        WireFrame = 2,
        Solid = 3,
    }

    public enum MultiSampleType
    {
        None = 0,
        FourSamples = 4,
    }

    public enum PrimitiveType
    {
        PointList = 1,
        TriangleList = 4,
    }

    public enum SaveStateMode
    {
        None = 0,
    }

    public enum SpriteBlendMode
    {
        None = 0,
        AlphaBlend = 1,
        Additive = 2,
    }

    [Flags]
    public enum SpriteEffects
    {
        None = 0,
        FlipHorizontally = 1,
    }

    public enum SpriteSortMode
    {
        Deferred = 0,
    }

    public enum StencilOperation
    {
        Keep = 1,
        Zero = 2,
    }

    public enum SurfaceFormat
    {
        Color = 1,
        Single = 2,
    }

    public enum TextureAddressMode
    {
        Wrap = 1,
    }

    public enum TextureFilter
    {
        Linear = 2,
        Anisotropic = 3,
    }

    public enum VertexElementFormat
    {
        Single = 0,
        Vector2 = 1,
        Vector3 = 2,
        Vector4 = 3,
    }

    public enum VertexElementMethod
    {
        Default = 0,
    }

    public enum VertexElementUsage
    {
        Position = 0,
        Normal = 3,
        PointSize = 4,
        TextureCoordinate = 5,
        Color = 10,
    }
}
