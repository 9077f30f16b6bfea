// Stand-in for XNA Game Studio 3.1: Microsoft.Xna.Framework.Graphics.Model and its meshes and parts (renderer stand-in: empty buffers, nothing is drawn).
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Graphics
{
    public sealed class Model
    {
        private readonly ModelMeshCollection meshes;

        internal Model(IList<ModelMesh> meshes)
        {
            this.meshes = new ModelMeshCollection(meshes);
        }

        public ModelMeshCollection Meshes { get { return meshes; } }
    }

    public sealed class ModelMeshCollection
    {
        private readonly ModelMesh[] meshes;

        internal ModelMeshCollection(IList<ModelMesh> meshes)
        {
            this.meshes = new ModelMesh[meshes.Count];
            meshes.CopyTo(this.meshes, 0);
        }

        public ModelMesh this[int index] { get { return meshes[index]; } }
    }

    public sealed class ModelMesh
    {
        private readonly ModelMeshPartCollection meshParts;
        private readonly VertexBuffer vertexBuffer;
        private readonly IndexBuffer indexBuffer;

        internal ModelMesh(VertexBuffer vertexBuffer, IndexBuffer indexBuffer, IList<ModelMeshPart> meshParts)
        {
            this.vertexBuffer = vertexBuffer;
            this.indexBuffer = indexBuffer;
            this.meshParts = new ModelMeshPartCollection(meshParts);
        }

        public ModelMeshPartCollection MeshParts { get { return meshParts; } }
        public VertexBuffer VertexBuffer { get { return vertexBuffer; } }
        public IndexBuffer IndexBuffer { get { return indexBuffer; } }

        /// <summary>
        /// Draws nothing in this stub, unlike XNA, where Draw renders each part of the mesh with
        /// its effect.
        /// </summary>
        public void Draw()
        {
        }
    }

    public sealed class ModelMeshPartCollection
    {
        private readonly ModelMeshPart[] parts;

        internal ModelMeshPartCollection(IList<ModelMeshPart> parts)
        {
            this.parts = new ModelMeshPart[parts.Count];
            parts.CopyTo(this.parts, 0);
        }

        public ModelMeshPart this[int index] { get { return parts[index]; } }
    }

    public sealed class ModelMeshPart
    {
        internal ModelMeshPart(Effect effect)
        {
            Effect = effect;
        }

        public Effect Effect { get; set; }
    }
}
