/*
 * Holds many copies of a few meshes in one CPU vertex array and draws every live copy with one
 * user-primitive call. Each instance owns a fixed slot of IndexCount unindexed vertices. Reserving
 * takes the first free slot or grows every array by one slot. Updating writes world-space vertices
 * into the slot, and deleting only marks it free. Draw packs live slots to the front of a second
 * array, sets the world matrix to identity and draws reservedCount * IndexCount / 3 triangles.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace PhysCoop
{
    //used for the big numbers of near identical small models that are CPU animated
    public class InstancedCPUModelCollection
    {
        GameplayScreen screen;
        List<CPUModelMesh> variationReferences = new List<CPUModelMesh>();
        /// <summary>
        /// Vertices per slot, because each mesh is expanded by its index list into a plain triangle
        /// list.
        /// </summary>
        int IndexCount;

        /// <summary>
        /// Variation index per slot; -1 marks a free slot.
        /// </summary>
        int[] IsType;

        VertexPositionNormalTexture[] CPUVertices;
        /// <summary>
        /// Compacted copy rebuilt on each Draw so live slots sit contiguously from the start.
        /// </summary>
        VertexPositionNormalTexture[] ToGpuVertices;

        /// <summary>
        /// Count of live slots; sets how many vertices Draw sends.
        /// </summary>
        int reservedCount;

        public InstancedCPUModelCollection(Model[] modelVariations, GameplayScreen scr, int initialReservedCount)
        {
            screen = scr;
            for (int i = 0; i < modelVariations.Length; i++)
                variationReferences.Add(new CPUModelMesh(modelVariations[i].Meshes[0], Matrix.Identity));

            IndexCount = variationReferences[0].Indices.Length;

            for (int i = 0; i < variationReferences.Count; i++)
            {
                // Slots have a fixed size, so every variation must expand to the same vertex
                // count.
                if (IndexCount != variationReferences[i].Indices.Length) throw new Exception("All meshes must have the same INDEX count");
            }
            IsType = new int[initialReservedCount];
            for (int i = 0; i < IsType.Length; i++)
                IsType[i] = -1;

            CPUVertices = new VertexPositionNormalTexture[initialReservedCount * IndexCount];
            ToGpuVertices = new VertexPositionNormalTexture[initialReservedCount * IndexCount];

            reservedCount = 0;
        }
        /// <summary>
        /// The slot's old vertices stay in CPUVertices, but Draw skips them and the next
        /// reservation reuses the slot.
        /// </summary>
        public void DeleteReservedModel(int index)
        {
            IsType[index] = -1;
            reservedCount--;
        }

        public int CreateReservedInstance(Matrix Transformations)
        {
            return NewReservedInstance(Transformations, screen.rnd.Next(variationReferences.Count));
        }
        public int CreateReservedInstance(Matrix Transformations, int Type)
        {
            return NewReservedInstance(Transformations, Type);
        }

        private int NewReservedInstance(Matrix Transformations, int type)
        {
            // Out-of-range types fall back to the last variation; with 3 variations, type 5
            // becomes 2.
            if (type >= variationReferences.Count) type = variationReferences.Count - 1;

            int i = -1;
            for (int ii = 0; ii < IsType.Length; ii++)
                if (IsType[ii] == -1)
                {
                    i = ii;
                    break;
                }
            // With no free slot, IsType grows by one slot and both vertex arrays by IndexCount
            // vertices.
            if (i == -1)
            {
                i = IsType.Length;
                Array.Resize(ref IsType, IsType.Length + 1);
                Array.Resize(ref ToGpuVertices, ToGpuVertices.Length + IndexCount);
                Array.Resize(ref CPUVertices, CPUVertices.Length + IndexCount);
            }

            IsType[i] = type;
            // Vertices are written before returning so the slot is drawable at once.
            UpdateReservedInstance(i, Transformations);

            reservedCount++;

            return i;
        }

        public void UpdateReservedInstance(int index, Matrix Transformations)
        {
            for (int i = 0; i < IndexCount; ++i)
            {
                // Slot vertex i is the reference vertex named by index i. Normals skip translation
                // and are renormalized so scaling does not change their length.
                VertexPositionNormalTexture vert = variationReferences[IsType[index]].Vertices[variationReferences[IsType[index]].Indices[i]];

                Vector3.Transform(ref vert.Position, ref Transformations, out vert.Position);
                Vector3.TransformNormal(ref vert.Normal, ref Transformations, out vert.Normal);
                vert.Normal.Normalize();
                CPUVertices[i + (index * IndexCount)] = vert;
            }
        }

        public void Draw(Effect effect, VertexDeclaration declaration)
        {
            if (reservedCount > 0)
            {
                int offset = 0;
                for (int i = 0; i < IsType.Length; i++)
                {
                    if (IsType[i] == -1) continue;
                    // Live slots are packed in order; with slots 0 and 2 live, slot 0 goes to
                    // offset 0 and slot 2 to offset 1.
                    Array.Copy(CPUVertices, i * IndexCount, ToGpuVertices, offset * IndexCount, IndexCount);
                    offset++;
                }

                // Identity, because vertices were already transformed into world space.
                effect.Parameters["World"].SetValue(Matrix.Identity);
                effect.Begin();
                effect.CurrentTechnique.Passes[0].Begin();
                PhysCoop.graphics.GraphicsDevice.VertexDeclaration = declaration;
                PhysCoop.graphics.GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleList, ToGpuVertices, 0, reservedCount * IndexCount / 3);
                effect.CurrentTechnique.Passes[0].End();
                effect.End();
            }

        }



    }
}
