/*
 * Keeps a growable pool of three-fin beam meshes for rendering. The constructor builds one
 * 18-vertex template per beam type with CreateBeamDefinition. CreateBeam claims a slot and writes
 * that template's vertices, transformed into world space. UpdateBeam and BeamTransparency rewrite
 * a slot's vertices in place, and Draw copies the active slots together and submits them as one
 * triangle list. Three arrays indexed by slot stay parallel: cpubeams holds the flags and template
 * references, while CPUBeamsVertices and ToGPUBeams hold 18 vertices per slot, starting at
 * slot*18.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace PhysCoop
{
    public class BeamSystem{
        /// <summary>
        /// Per-type template meshes of 18 vertices in beam-local space, each built from its own
        /// texture tile column. Beams keep a reference to one of these and are re-transformed from
        /// it, so editing a template changes every beam using it on its next UpdateBeam.
        /// </summary>
        public BeamVertexFormat[] BallisticGunFlame,
            LaserBeam,
            GaussBeam,
            BlasterBeam,
            E01_RedLaserBeam,
            E03_YellowArchLaserBeam,
            E04_SniperGaussBeam,
            E09_BigYellowBlasterBeam,
            E11_4GaussBeam,
            E12_RedBlasterBeam;

        /// <summary>Contains unscaled beam vertices for all the beams this system stores</summary>
        private CPUBeam[] cpubeams;

        /// <summary>Contains transformed beam vertices for the beams, in another format for rendering</summary>
        private BeamVertexFormat[] CPUBeamsVertices;

        /// <summary>Contains potentially-rendered beam vertices, refilled every frame.</summary>
        private BeamVertexFormat[] ToGPUBeams;

        /// <summary>
        /// Vertices per beam: three fins, each a quad of two triangles (3 x 2 x 3 = 18); every
        /// slot's vertices start at slot * BEAMVERTICES.
        /// </summary>
        private const int BEAMVERTICES = 18;

        public BeamSystem(int initialBeamsMax)
        {
            cpubeams = new CPUBeam[initialBeamsMax];
            CPUBeamsVertices = new BeamVertexFormat[BEAMVERTICES * initialBeamsMax];
            ToGPUBeams = new BeamVertexFormat[BEAMVERTICES * initialBeamsMax];
            // Every slot and vertex is allocated up front, so CreateBeam and Draw never meet an
            // empty CPUBeam entry.
            for (int i = 0; i < cpubeams.Length; i++)
            {
                cpubeams[i] = new CPUBeam();
                for (int j = 0; j < BEAMVERTICES; j++)
                {
                    CPUBeamsVertices[i * BEAMVERTICES + j] = new BeamVertexFormat();
                    ToGPUBeams[i * BEAMVERTICES + j] = new BeamVertexFormat();
                }
            }

            // Arguments are texture tile column, tile row counted from the bottom, and how much
            // the fin heights shrink (0 keeps all three fins at full height).
            BallisticGunFlame = CreateBeamDefinition(1, 1, 0.7f);
            LaserBeam = CreateBeamDefinition(5, 1, 0f);
            GaussBeam = CreateBeamDefinition(6, 1, 0f);
            BlasterBeam = CreateBeamDefinition(7, 1, 0.3f);
            E01_RedLaserBeam = CreateBeamDefinition(14, 1, 0f);
            E03_YellowArchLaserBeam = CreateBeamDefinition(21, 1, 0f);
            E04_SniperGaussBeam = CreateBeamDefinition(22, 1, 0f);
            E09_BigYellowBlasterBeam = CreateBeamDefinition(15, 1, 0.1f);
            E11_4GaussBeam = CreateBeamDefinition(19, 1, 0f);
            E12_RedBlasterBeam = CreateBeamDefinition(20, 1, 0f);
        }

        /// <summary>
        /// Only clears the flag: the slot's vertices stay in place but Draw skips them, and the
        /// next CreateBeam may reuse the slot, so the caller must stop using this index.
        /// </summary>
        public void RemoveBeam(int beamIndex)
        {
            cpubeams[beamIndex].IsActive = false;
        }

        /// <summary>
        /// Claims the lowest inactive slot, growing capacity by 10 when every slot is in use, and
        /// returns that index. Example: with 5 slots all active, index becomes 5, capacity becomes
        /// 15 and both vertex arrays grow to 270 entries.
        /// </summary>
        public int CreateBeam(BeamVertexFormat[] typeVertices, 
            Vector3 LHWscale, float rotationY, Vector3 origin, float transparency)
        {
            int index = -1; // -1 means no free slot found
            int j;
            for (j = 0; j < cpubeams.Length; j++)
                if (!cpubeams[j].IsActive)
                {
                    index = j;
                    break;
                }
            if (index == -1) // we need more space
            {
                index = cpubeams.Length; // save first index of added
                int newCapacity = cpubeams.Length + 10;
                // Array.Resize keeps existing entries, so live beams keep their indices; only the
                // new tail slots need fresh objects below.
                Array.Resize(ref cpubeams, newCapacity);
                Array.Resize(ref CPUBeamsVertices, newCapacity * BEAMVERTICES);
                Array.Resize(ref ToGPUBeams, newCapacity * BEAMVERTICES);
                for (int i = index; i < newCapacity; i++)
                {
                    cpubeams[i] = new CPUBeam();
                    for (j = 0; j < BEAMVERTICES; j++)
                    {
                        CPUBeamsVertices[i * BEAMVERTICES + j] = new BeamVertexFormat();
                        ToGPUBeams[i * BEAMVERTICES + j] = new BeamVertexFormat();
                    }
                }
            }

            Matrix transform =
                Matrix.CreateScale(LHWscale) *
                Matrix.CreateRotationY(rotationY) *
                Matrix.CreateTranslation(origin);

            cpubeams[index].IsActive = true;
            // Kept so UpdateBeam can rebuild positions from beam-local space instead of
            // compounding transforms on already-moved vertices.
            cpubeams[index].TypeReference = typeVertices;
            for (j = 0; j < BEAMVERTICES; j++)
            {
                BeamVertexFormat bvf = new BeamVertexFormat();
                bvf.Position = Vector3.Transform(typeVertices[j].Position, transform);
                bvf.TexTransp = typeVertices[j].TexTransp;
                // Texture coordinates come from the template, but Z is overwritten with this
                // beam's transparency.
                bvf.TexTransp.Z = transparency;
                CPUBeamsVertices[index * BEAMVERTICES + j] = bvf;
            }
            return index;
        }

        /// <summary>
        /// Rebuilds every vertex of the slot from its template. beamIndex must be a slot that
        /// CreateBeam has filled, because positions are read through its TypeReference. IsActive is
        /// neither checked nor changed.
        /// </summary>
        public void UpdateBeam(int beamIndex, Vector3 origin, float rotationY, Vector3 LHWscale, 
            float transparency, float spinRotation)
        {
            Matrix trans;
            Matrix scaling =                Matrix.CreateScale(LHWscale); // ABC
            Matrix circleRot =              Matrix.CreateRotationZ(spinRotation); // X
            Matrix aimRot =                 Matrix.CreateRotationY(rotationY); // D
            Matrix position =               Matrix.CreateTranslation(origin); // E
            
            // Spin about Z is applied after scaling and before aiming, so the beam rolls around
            // its own length axis (the fins run along local Z) before it is turned about Y and
            // moved to origin.
            Matrix.Multiply(ref scaling, ref circleRot, out trans); // ABC->AB
            Matrix.Multiply(ref trans, ref aimRot, out trans);
            Matrix.Multiply(ref trans, ref position, out trans); // *E
            // transform beam into position with depth for rendering
            int start = beamIndex * BEAMVERTICES;
            for (int j = 0; j < BEAMVERTICES; j++)
            {
                // BeamVertexFormat is a struct, so this is a copy and must be written back into
                // the array or the change is lost.
                BeamVertexFormat cacheMe = CPUBeamsVertices[start + j];
                cacheMe.Position = Vector3.Transform(cpubeams[beamIndex].TypeReference[j].Position, trans);
                cacheMe.TexTransp.Z = transparency;
                CPUBeamsVertices[start + j] = cacheMe;
            }
        }

        /// <summary>
        /// Changes only the transparency of the slot's vertices, leaving the positions from the
        /// last CreateBeam or UpdateBeam untouched.
        /// </summary>
        public void BeamTransparency(int beamIndex, float transparency)
        {
            int start = beamIndex * BEAMVERTICES;
            for (int j = start; j < start + BEAMVERTICES; j++)
            {
                BeamVertexFormat cacheMe = CPUBeamsVertices[j];
                cacheMe.TexTransp.Z = transparency;
                CPUBeamsVertices[j] = cacheMe;
            }
        }

        /// <summary>
        /// Packs the vertices of active slots into the front of ToGPUBeams, which is the same size
        /// as CPUBeamsVertices so they always fit, and draws only that prefix. Later entries are
        /// left from earlier frames and ignored. Example: 3 active slots give 54 vertices and 54 /
        /// 3 = 18 triangles.
        /// </summary>
        public void Draw(Effect effect, VertexDeclaration declaration)
        {
            int activeBeams = 0;
            for (int i = 0; i < cpubeams.Length; i++)
            {
                if (!cpubeams[i].IsActive) continue;
                int start = i * BEAMVERTICES;
                for (int j = 0; j < BEAMVERTICES; j++)
                    ToGPUBeams[activeBeams * BEAMVERTICES + j] = CPUBeamsVertices[start + j];
                activeBeams++;
            }

            // With nothing active, the effect is not begun and no draw call is made; only the
            // first pass of the current technique is applied.
            if (activeBeams > 0)
            {
            effect.Begin();
                effect.CurrentTechnique.Passes[0].Begin();
                PhysCoop.graphics.GraphicsDevice.VertexDeclaration = declaration;
                PhysCoop.graphics.GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleList, ToGPUBeams, 0, (activeBeams * BEAMVERTICES) / 3);
                effect.CurrentTechnique.Passes[0].End();
            effect.End();
        }
        }

        /// <summary>
        /// Per-slot state: IsActive starts false, so a new slot is free, and TypeReference is null
        /// until CreateBeam sets it.
        /// </summary>
        public class CPUBeam
        {
            public BeamVertexFormat[] TypeReference;
            public bool IsActive;

            public CPUBeam()
            {
            }

        }

        /// <summary>
        /// Builds three fins rotated 0, 120 and 240 degrees about Z. Each is a rectangle in the YZ
        /// plane from the axis (Y = 0) out to height 1 - scale*k, with k of 0.3, 0.6 and 0.2,
        /// spanning Z from 0 to 1. Example: NonUniformScale 0.7 gives heights of 0.79, 0.58 and
        /// 0.86. Texture X runs from xcoo at Z = 0 to xcoo2 at Z = 1.
        /// </summary>
        BeamVertexFormat[] CreateBeamDefinition(int TileX, int TileYFromBottom, float NonUniformScale)
        {
            // Clamping to 0..1 keeps every fin height between 0.4 and 1.
            float trailScale = MathHelper.Clamp(NonUniformScale, 0, 1);
            // Tile bounds are shrunk by INSET on each side, and Y is computed down from 1 because
            // TileYFromBottom counts rows up from the bottom.
            float xcoo = TileX * ParticleEffectManager.TILE + ParticleEffectManager.INSET;
            float xcoo2 = TileX * ParticleEffectManager.TILE + ParticleEffectManager.TILE - ParticleEffectManager.INSET;
            float ycoo = 1f - TileYFromBottom * ParticleEffectManager.TILE + ParticleEffectManager.INSET;
            float ymid = 1f - TileYFromBottom * ParticleEffectManager.TILE + 0.015625f + ParticleEffectManager.INSET;
            float ycoo2 = 1f - TileYFromBottom * ParticleEffectManager.TILE + ParticleEffectManager.TILE - ParticleEffectManager.INSET;
            List<BeamVertexFormat> returnMe = new List<BeamVertexFormat>();

            // Each fin is the triangles (0,0,0)-(0,h,0)-(0,h,1) and (0,0,0)-(0,h,1)-(0,0,1).
            // Texture Y is ymid along the axis and a tile edge at the outer edge: ycoo for the
            // first two fins and ycoo2 for the third.
            returnMe.Add(new BeamVertexFormat(Vector3.Zero, 1, new Vector2(xcoo, ymid)));
            returnMe.Add(new BeamVertexFormat(Vector3.Transform(new Vector3(0f, 1f - trailScale * 0.3f, 0f), Matrix.CreateRotationZ(MathHelper.ToRadians(0f))), 1, new Vector2(xcoo, ycoo + ParticleEffectManager.INSET)));
            returnMe.Add(new BeamVertexFormat(Vector3.Transform(new Vector3(0f, 1f - trailScale * 0.3f, 1f), Matrix.CreateRotationZ(MathHelper.ToRadians(0))), 1, new Vector2(xcoo2, ycoo + ParticleEffectManager.INSET)));
            returnMe.Add(new BeamVertexFormat(Vector3.Zero, 1, new Vector2(xcoo, ymid)));
            returnMe.Add(new BeamVertexFormat(Vector3.Transform(new Vector3(0f, 1f - trailScale * 0.3f, 1f), Matrix.CreateRotationZ(MathHelper.ToRadians(0f))), 1, new Vector2(xcoo2, ycoo + ParticleEffectManager.INSET)));
            returnMe.Add(new BeamVertexFormat(Vector3.Transform(new Vector3(0, 0, 1), Matrix.CreateRotationZ(MathHelper.ToRadians(0))), 1, new Vector2(xcoo2, ymid)));

            returnMe.Add(new BeamVertexFormat(Vector3.Zero, 1, new Vector2(xcoo, ymid)));
            returnMe.Add(new BeamVertexFormat(Vector3.Transform(new Vector3(0, 1f - trailScale * 0.6f, 0), Matrix.CreateRotationZ(MathHelper.ToRadians(120))), 1, new Vector2(xcoo, ycoo + ParticleEffectManager.INSET)));
            returnMe.Add(new BeamVertexFormat(Vector3.Transform(new Vector3(0, 1f - trailScale * 0.6f, 1), Matrix.CreateRotationZ(MathHelper.ToRadians(120))), 1, new Vector2(xcoo2, ycoo + ParticleEffectManager.INSET)));
            returnMe.Add(new BeamVertexFormat(Vector3.Zero, 1, new Vector2(xcoo, ymid)));
            returnMe.Add(new BeamVertexFormat(Vector3.Transform(new Vector3(0, 1f - trailScale * 0.6f, 1), Matrix.CreateRotationZ(MathHelper.ToRadians(120))), 1, new Vector2(xcoo2, ycoo + ParticleEffectManager.INSET)));
            returnMe.Add(new BeamVertexFormat(Vector3.Transform(new Vector3(0, 0, 1), Matrix.CreateRotationZ(MathHelper.ToRadians(120))), 1, new Vector2(xcoo2, ymid)));

            returnMe.Add(new BeamVertexFormat(Vector3.Zero, 1, new Vector2(xcoo, ymid)));
            returnMe.Add(new BeamVertexFormat(Vector3.Transform(new Vector3(0, 1f - trailScale * 0.2f, 0), Matrix.CreateRotationZ(MathHelper.ToRadians(240))), 1, new Vector2(xcoo, ycoo2 + ParticleEffectManager.INSET)));
            returnMe.Add(new BeamVertexFormat(Vector3.Transform(new Vector3(0, 1f - trailScale * 0.2f, 1), Matrix.CreateRotationZ(MathHelper.ToRadians(240))), 1, new Vector2(xcoo2, ycoo2 + ParticleEffectManager.INSET)));
            returnMe.Add(new BeamVertexFormat(Vector3.Zero, 1, new Vector2(xcoo, ymid)));
            returnMe.Add(new BeamVertexFormat(Vector3.Transform(new Vector3(0, 1f - trailScale * 0.2f, 1), Matrix.CreateRotationZ(MathHelper.ToRadians(240))), 1, new Vector2(xcoo2, ycoo2 + ParticleEffectManager.INSET)));
            returnMe.Add(new BeamVertexFormat(Vector3.Transform(new Vector3(0, 0, 1), Matrix.CreateRotationZ(MathHelper.ToRadians(240))), 1, new Vector2(xcoo2, ymid)));

            return returnMe.ToArray();
        }
    }
}
