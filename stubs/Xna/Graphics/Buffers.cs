// Stand-in for XNA Game Studio 3.1: Microsoft.Xna.Framework.Graphics vertex and index buffers and vertex formats (renderer stand-in: buffers keep a copy of their data).
using System;
using System.Runtime.InteropServices;

namespace Microsoft.Xna.Framework.Graphics
{
    internal static class BufferBytes
    {
        internal static byte[] Copy<T>(T[] data) where T : struct
        {
            if (data == null)
                throw new ArgumentNullException("data");
            return MemoryMarshal.AsBytes(new Span<T>(data)).ToArray();
        }

        internal static void CopyBack<T>(byte[] stored, T[] data) where T : struct
        {
            if (data == null)
                throw new ArgumentNullException("data");
            Span<byte> target = MemoryMarshal.AsBytes(new Span<T>(data));
            int count = Math.Min(stored.Length, target.Length);
            new ReadOnlySpan<byte>(stored, 0, count).CopyTo(target);
        }
    }

    public class VertexBuffer
    {
        private readonly int sizeInBytes;
        private byte[] bytes = new byte[0];

        /// <summary>
        /// A null graphicsDevice is accepted here, unlike XNA, which throws ArgumentNullException.
        /// </summary>
        public VertexBuffer(GraphicsDevice graphicsDevice, int sizeInBytes, BufferUsage usage)
        {
            if (sizeInBytes < 0)
                throw new ArgumentOutOfRangeException("sizeInBytes");
            this.sizeInBytes = sizeInBytes;
        }

        public int SizeInBytes { get { return sizeInBytes; } }

        public void SetData<T>(T[] data) where T : struct
        {
            // Data of any length is taken and replaces what was stored, without the check XNA
            // makes against the buffer's size.
            bytes = BufferBytes.Copy(data);
        }

        public void GetData<T>(T[] data) where T : struct
        {
            BufferBytes.CopyBack(bytes, data);
        }
    }

    public class IndexBuffer
    {
        private readonly int sizeInBytes;
        private byte[] bytes = new byte[0];

        public IndexBuffer(GraphicsDevice graphicsDevice, Type indexType, int elementCount, BufferUsage usage)
        {
            if (indexType == null)
                throw new ArgumentNullException("indexType");
            if (elementCount < 0)
                throw new ArgumentOutOfRangeException("elementCount");
            // Any marshalable type sets the element size here, whereas XNA takes only 16- or
            // 32-bit index types.
            sizeInBytes = elementCount * Marshal.SizeOf(indexType);
        }

        public int SizeInBytes { get { return sizeInBytes; } }

        public void SetData<T>(T[] data) where T : struct
        {
            // As in VertexBuffer.SetData, there is no size check here.
            bytes = BufferBytes.Copy(data);
        }

        public void GetData<T>(T[] data) where T : struct
        {
            BufferBytes.CopyBack(bytes, data);
        }
    }

    public class VertexDeclaration
    {
        public VertexDeclaration(GraphicsDevice graphicsDevice, VertexElement[] elements)
        {
            if (elements == null)
                throw new ArgumentNullException("elements");
            Elements = (VertexElement[])elements.Clone();
        }

        internal VertexElement[] Elements { get; private set; }
    }

    public struct VertexElement
    {
        internal short Stream;
        internal short Offset;
        internal VertexElementFormat Format;
        internal VertexElementMethod Method;
        internal VertexElementUsage Usage;
        internal byte UsageIndex;

        public VertexElement(short stream, short offset, VertexElementFormat elementFormat,
            VertexElementMethod elementMethod, VertexElementUsage elementUsage, byte usageIndex)
        {
            Stream = stream;
            Offset = offset;
            Format = elementFormat;
            Method = elementMethod;
            Usage = elementUsage;
            UsageIndex = usageIndex;
        }
    }

    public struct VertexPositionNormalTexture
    {
        public Vector3 Position;
        public Vector3 Normal;
        public Vector2 TextureCoordinate;

        public static readonly VertexElement[] VertexElements =
        {
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, 12, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Normal, 0),
            new VertexElement(0, 24, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0),
        };

        public VertexPositionNormalTexture(Vector3 position, Vector3 normal, Vector2 textureCoordinate)
        {
            Position = position;
            Normal = normal;
            TextureCoordinate = textureCoordinate;
        }

        public static int SizeInBytes { get { return 32; } }
    }
}
