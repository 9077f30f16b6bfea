/*
 * Vertex layout for beams: a position plus a Vector3 carrying texture X and Y with transparency in
 * Z. Both are declared to the device as Vector3 elements at byte offsets 0 and 12.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace PhysCoop
{
    public struct BeamVertexFormat
    {
        public Vector3 Position;
        public Vector3 TexTransp; 

        public BeamVertexFormat(Vector3 position, float transparency, Vector2 texCoords)
        {
            Position = position;
            TexTransp = new Vector3(texCoords.X, texCoords.Y, transparency);
        }

        public static readonly VertexElement[] VertexElements = new VertexElement[] {
            new VertexElement(0,  0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, 12, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0),
        };

        /// <summary>
        /// Must equal the element offsets above: 12 + 12 = 24 bytes per vertex.
        /// </summary>
        public static readonly int SizeInBytes = 3 * 4 // 3 floats * 4 bytes
             + 3 * 4; // 3 floats * 4 bytes
    }
}
