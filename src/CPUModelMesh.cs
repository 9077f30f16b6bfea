/*
 * Copies an XNA model mesh's vertex and index buffers into CPU arrays and bakes a transform into
 * the positions and normals. The constructor reads the raw buffers and passes the vertices through
 * the three static extract helpers, each of which returns a new array in vertex order. It then
 * zips those arrays back into vertices and widens the indices to int.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace PhysCoop
{
    public class CPUModelMesh
    {
        public VertexPositionNormalTexture[] Vertices; 
        public int[] Indices;


        public CPUModelMesh(ModelMesh mesh, Matrix transformation)
        {
            // The vertex count comes from the buffer's byte size, so the whole buffer must hold
            // VertexPositionNormalTexture data.
            VertexPositionNormalTexture[] verts = new VertexPositionNormalTexture[mesh.VertexBuffer.SizeInBytes / VertexPositionNormalTexture.SizeInBytes];
            mesh.VertexBuffer.GetData<VertexPositionNormalTexture>(verts);


            Vertices = new VertexPositionNormalTexture[verts.Length];

            // A zero offset makes the translation step a no-op, so only the transformation matrix
            // applies.
            Vector3[] trafPos = ExtractTransformedPosition(ref verts, ref transformation, Vector3.Zero);
            Vector3[] trafNorm = ExtractRotatedNormal(ref verts, ref transformation);
            Vector2[] trafTex = ExtractUV(ref verts);


            // The index buffer is read as 16-bit values.
            short[] tmpInd = new short[mesh.IndexBuffer.SizeInBytes / sizeof(short)]; 
            mesh.IndexBuffer.GetData<short>(tmpInd); // Retrieve Index data 

            Indices = new int[tmpInd.Length];
            for (int i = 0; i < tmpInd.Length; i++)
                Indices[i] = (ushort)tmpInd[i];

            for (int i = 0; i < trafTex.Length; i++)
            {
                Vertices[i] = new VertexPositionNormalTexture(trafPos[i], trafNorm[i], trafTex[i]);
            }
        }


        public static Vector3[] ExtractTransformedPosition(ref VertexPositionNormalTexture[] verts, ref Matrix rot, Vector3 pos)
        {
            Vector3[] returnArray = new Vector3[verts.Length];

            for (int i = 0; i < verts.Length; i++)
            {
                returnArray[i] = verts[i].Position;
            }

            // Transforms in place, then applies the pos offset as a second pass.
            Vector3.Transform(returnArray, ref rot, returnArray);
            Matrix posTranslation = Matrix.CreateTranslation(pos);
            Vector3.Transform(returnArray, ref posTranslation, returnArray);

            return returnArray;
        }

        public static Vector3[] ExtractRotatedNormal(ref VertexPositionNormalTexture[] verts, ref Matrix rot)
        {
            Vector3[] returnArray = new Vector3[verts.Length];

            for (int i = 0; i < verts.Length; i++)
            {
                returnArray[i] = verts[i].Normal;
            }

            // TransformNormal ignores translation, and renormalising restores unit length when the
            // matrix scales.
            Vector3.TransformNormal(returnArray, ref rot, returnArray);

            for (int i = 0; i < returnArray.Length; i++)
                returnArray[i].Normalize();

            return returnArray;
        }


        public static Vector2[] ExtractUV(ref VertexPositionNormalTexture[] verts)
        {
            Vector2[] returnArray = new Vector2[verts.Length];

            for (int i = 0; i < verts.Length; i++)
            {
                returnArray[i] = verts[i].TextureCoordinate;
            }

            return returnArray;
        }
    }
}
