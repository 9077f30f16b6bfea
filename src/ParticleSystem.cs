/*
 * Keeps a fixed-capacity pool of point-sprite particles for an XNA game. CreateParticle claims the
 * first inactive slot and writes simulation state into Particles and render state into CPUVertices
 * at the same index. Update is meant to run once per frame: it ages each live particle by its
 * TimeStep, retires it at age 1, applies the motion, size and fade rules for its behavior, then
 * copies the survivors into GPUVertices. Draw submits that packed range as a point list using the
 * caller's effect and vertex declaration. Draw only sees what the most recent Update packed, so a
 * particle created after Update shows up one Update later.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PhysCoop
{
    public class ParticleSystem
    {
        /// <summary>
        /// Simulation state kept in step with CPUVertices by index. Age is normalized lifetime from
        /// 0 to 1, and TimeStep is added to it on each Update, so a TimeStep of 0.05 gives about 20
        /// updates of life. A default struct has IsActive false, so a freshly allocated array
        /// starts with every slot free.
        /// </summary>
        private struct Particle
        {
            public Boolean IsActive;
            public ParticleBehavior Type;
            public float TimeStep;
            public float Age;
            public Vector3 Velocity;
        }

        /// <summary>
        /// Capacity of the pool, used to size all three arrays; it never changes after
        /// construction.
        /// </summary>
        int MAXPARTICLES;
        /// <summary>
        /// Count of vertices packed at the front of GPUVertices by the last Update; Draw reads only
        /// this many.
        /// </summary>
        int numParticlesToDraw = 0;

        /// <summary>
        /// Indexed by slot, not packed. A retired slot keeps its last vertex until CreateParticle
        /// reuses it.
        /// </summary>
        ParticleVertexFormat[] CPUVertices;
        Particle[] Particles;

        /// <summary>
        /// Rebuilt on every Update as a compacted copy of the live CPUVertices entries; it is the
        /// array Draw hands to the device.
        /// </summary>
        public ParticleVertexFormat[] GPUVertices;

        public bool IsAdditive;

        /// <summary>
        /// All three arrays are allocated once here. A capacity of zero means CreateParticle never
        /// finds a slot and Draw never issues a call.
        /// </summary>
        public ParticleSystem(int maxParticles)
        {
            MAXPARTICLES = maxParticles;
            CPUVertices = new ParticleVertexFormat[MAXPARTICLES];
            GPUVertices = new ParticleVertexFormat[MAXPARTICLES];
            Particles = new Particle[MAXPARTICLES];
        }

        public void Update()
        {
            // The count is rebuilt from scratch, so particles retired this frame simply drop out
            // of the packed range.
            numParticlesToDraw = 0;

            for (int i = 0; i < MAXPARTICLES; i++)
            {
                if (Particles[i].IsActive == false)
                    continue;

                // Age advances before the retirement test. With a TimeStep of 0.25 the particle
                // updates at ages 0.25, 0.5 and 0.75, then reaches 1.0 and is retired without
                // being packed that frame.
                Particles[i].Age += Particles[i].TimeStep;

                if (Particles[i].Age >= 1.0f)
                {
                    Particles[i].IsActive = false;
                    continue;
                }

                // Each case mutates the slot's velocity and vertex in place. A behavior with no
                // matching case keeps its vertex unchanged but is still packed and drawn, as
                // Static is.
                switch (Particles[i].Type)
                {
                    case ParticleBehavior.Static:
                        break;

                    case ParticleBehavior.HitDust:
                        // Uniform damping with no gravity; at 0.9 per update, a speed falls to
                        // about 0.35 of its start after 10 updates.
                        Particles[i].Velocity.X *= 0.9f;
                        Particles[i].Velocity.Y *= 0.9f;
                        Particles[i].Velocity.Z *= 0.9f;

                        CPUVertices[i].Position.X += Particles[i].Velocity.X;
                        CPUVertices[i].Position.Y += Particles[i].Velocity.Y;
                        CPUVertices[i].Position.Z += Particles[i].Velocity.Z;

                        // Size eases toward 22 at a rate scaled by Age, so growth speeds up later
                        // in life. For example, size 10 at age 0.5 becomes 10 + 12 × 0.05 = 10.6.
                        CPUVertices[i].Size += (22.0f - CPUVertices[i].Size) * 0.1f * Particles[i].Age;

                        // Info.Z, the transparency, ramps from 0 to 1 over the first fifth of life
                        // and then falls linearly to 0 at age 1. At age 0.6 it is 1 − 0.4/0.8 =
                        // 0.5. This overwrites the initial transparency from the first update.
                        if (Particles[i].Age <= 0.2f)
                            CPUVertices[i].Info.Z = Particles[i].Age / 0.2f;
                        else
                            CPUVertices[i].Info.Z = 1.0f - (Particles[i].Age - 0.2f) / 0.8f;
                        break;

                    case ParticleBehavior.HitCementPiece:
                        // Drag applies only to the horizontal axes, while Y loses 0.2 per update
                        // as gravity.
                        Particles[i].Velocity.X *= 0.96f;
                        Particles[i].Velocity.Z *= 0.96f;
                        Particles[i].Velocity.Y -= 0.2f;

                        CPUVertices[i].Position.X += Particles[i].Velocity.X;
                        CPUVertices[i].Position.Y += Particles[i].Velocity.Y;
                        CPUVertices[i].Position.Z += Particles[i].Velocity.Z;

                        // The ground plane is Y = 0. Crossing it flips and halves the vertical
                        // speed, so −2 becomes +1, and resets Y to 0.1 so the next update does not
                        // count another crossing at once.
                        if (CPUVertices[i].Position.Y < 0.0f)
                        {
                            Particles[i].Velocity.Y *= -0.5f;
                            CPUVertices[i].Position.Y = 0.1f;
                        }

                        // The initial transparency holds until age 0.6, then falls linearly to 0
                        // at age 1. Age 0.8 gives 1 − 0.2/0.4 = 0.5.
                        if (Particles[i].Age > 0.6f)
                            CPUVertices[i].Info.Z = 1.0f - (Particles[i].Age - 0.6f) / 0.4f;
                        break;

                    // Same bounce and late fade as the cement piece, but with stronger gravity
                    // (0.3) and stronger horizontal drag (0.9).
                    case ParticleBehavior.Spark:
                        Particles[i].Velocity.X *= 0.9f;
                        Particles[i].Velocity.Z *= 0.9f;
                        Particles[i].Velocity.Y -= 0.3f;

                        CPUVertices[i].Position.X += Particles[i].Velocity.X;
                        CPUVertices[i].Position.Y += Particles[i].Velocity.Y;
                        CPUVertices[i].Position.Z += Particles[i].Velocity.Z;

                        if (CPUVertices[i].Position.Y < 0.0f)
                        {
                            Particles[i].Velocity.Y *= -0.5f;
                            CPUVertices[i].Position.Y = 0.1f;
                        }

                        if (Particles[i].Age > 0.6f)
                            CPUVertices[i].Info.Z = 1.0f - (Particles[i].Age - 0.6f) / 0.4f;
                        break;

                    // Lighter gravity (0.1) than the spark, so fragments stay airborne longer
                    // before bouncing.
                    case ParticleBehavior.WindowShatter:
                        Particles[i].Velocity.X *= 0.9f;
                        Particles[i].Velocity.Z *= 0.9f;
                        Particles[i].Velocity.Y -= 0.1f;

                        CPUVertices[i].Position.X += Particles[i].Velocity.X;
                        CPUVertices[i].Position.Y += Particles[i].Velocity.Y;
                        CPUVertices[i].Position.Z += Particles[i].Velocity.Z;

                        if (CPUVertices[i].Position.Y < 0.0f)
                        {
                            Particles[i].Velocity.Y *= -0.5f;
                            CPUVertices[i].Position.Y = 0.1f;
                        }

                        if (Particles[i].Age > 0.6f)
                            CPUVertices[i].Info.Z = 1.0f - (Particles[i].Age - 0.6f) / 0.4f;
                        break;

                    // Velocity is never changed here, so the smoke drifts at a constant rate while
                    // growing toward size 40 and fading in, then out.
                    case ParticleBehavior.RocketSmoke:
                        CPUVertices[i].Position.X += Particles[i].Velocity.X;
                        CPUVertices[i].Position.Y += Particles[i].Velocity.Y;
                        CPUVertices[i].Position.Z += Particles[i].Velocity.Z;

                        CPUVertices[i].Size += (40.0f - CPUVertices[i].Size) * 0.1f * Particles[i].Age;

                        if (Particles[i].Age <= 0.2f)
                            CPUVertices[i].Info.Z = Particles[i].Age / 0.2f;
                        else
                            CPUVertices[i].Info.Z = 1.0f - (Particles[i].Age - 0.2f) / 0.8f;
                        break;

                    // Heavy damping (0.75) stops the puff quickly, while size eases toward 80.
                    case ParticleBehavior.ExplosionSmoke:
                        Particles[i].Velocity.X *= 0.75f;
                        Particles[i].Velocity.Y *= 0.75f;
                        Particles[i].Velocity.Z *= 0.75f;

                        CPUVertices[i].Position.X += Particles[i].Velocity.X;
                        CPUVertices[i].Position.Y += Particles[i].Velocity.Y;
                        CPUVertices[i].Position.Z += Particles[i].Velocity.Z;

                        CPUVertices[i].Size += (80.0f - CPUVertices[i].Size) * 0.1f * Particles[i].Age;

                        if (Particles[i].Age <= 0.2f)
                            CPUVertices[i].Info.Z = Particles[i].Age / 0.2f;
                        else
                            CPUVertices[i].Info.Z = 1.0f - (Particles[i].Age - 0.2f) / 0.8f;
                        break;

                    // Numerically identical to ExplosionSmoke; only the texture corner and other
                    // creation arguments set it apart.
                    case ParticleBehavior.ExplosionFireball:
                        Particles[i].Velocity.X *= 0.75f;
                        Particles[i].Velocity.Y *= 0.75f;
                        Particles[i].Velocity.Z *= 0.75f;

                        CPUVertices[i].Position.X += Particles[i].Velocity.X;
                        CPUVertices[i].Position.Y += Particles[i].Velocity.Y;
                        CPUVertices[i].Position.Z += Particles[i].Velocity.Z;

                        CPUVertices[i].Size += (80.0f - CPUVertices[i].Size) * 0.1f * Particles[i].Age;

                        if (Particles[i].Age <= 0.2f)
                            CPUVertices[i].Info.Z = Particles[i].Age / 0.2f;
                        else
                            CPUVertices[i].Info.Z = 1.0f - (Particles[i].Age - 0.2f) / 0.8f;
                        break;

                    case ParticleBehavior.ExplosionCore:
                        // Damping at 0.49 roughly halves the speed each update, so the core barely
                        // moves after a few frames.
                        Particles[i].Velocity.X *= 0.49f;
                        Particles[i].Velocity.Y *= 0.49f;
                        Particles[i].Velocity.Z *= 0.49f;

                        CPUVertices[i].Position.X += Particles[i].Velocity.X;
                        CPUVertices[i].Position.Y += Particles[i].Velocity.Y;
                        CPUVertices[i].Position.Z += Particles[i].Velocity.Z;

                        CPUVertices[i].Size += (40.0f - CPUVertices[i].Size) * 0.1f * Particles[i].Age;

                        if (Particles[i].Age > 0.6f)
                            CPUVertices[i].Info.Z = 1.0f - (Particles[i].Age - 0.6f) / 0.4f;
                        break;

                    case ParticleBehavior.LaserHit:
                        // Uniform damping with no gravity and no ground test, so the particle can
                        // pass below Y = 0.
                        Particles[i].Velocity.X *= 0.88f;
                        Particles[i].Velocity.Y *= 0.88f;
                        Particles[i].Velocity.Z *= 0.88f;

                        CPUVertices[i].Position.X += Particles[i].Velocity.X;
                        CPUVertices[i].Position.Y += Particles[i].Velocity.Y;
                        CPUVertices[i].Position.Z += Particles[i].Velocity.Z;

                        if (Particles[i].Age > 0.6f)
                            CPUVertices[i].Info.Z = 1.0f - (Particles[i].Age - 0.6f) / 0.4f;
                        break;

                    // Same gravity, bounce and fade as Spark.
                    case ParticleBehavior.GaussHit:
                        Particles[i].Velocity.X *= 0.9f;
                        Particles[i].Velocity.Z *= 0.9f;
                        Particles[i].Velocity.Y -= 0.3f;

                        CPUVertices[i].Position.X += Particles[i].Velocity.X;
                        CPUVertices[i].Position.Y += Particles[i].Velocity.Y;
                        CPUVertices[i].Position.Z += Particles[i].Velocity.Z;

                        if (CPUVertices[i].Position.Y < 0.0f)
                        {
                            Particles[i].Velocity.Y *= -0.5f;
                            CPUVertices[i].Position.Y = 0.1f;
                        }

                        if (Particles[i].Age > 0.6f)
                            CPUVertices[i].Info.Z = 1.0f - (Particles[i].Age - 0.6f) / 0.4f;
                        break;

                    case ParticleBehavior.BlasterHit:
                        // Damped on all three axes with no gravity or ground test, unlike
                        // GaussHit.
                        Particles[i].Velocity.X *= 0.9f;
                        Particles[i].Velocity.Y *= 0.9f;
                        Particles[i].Velocity.Z *= 0.9f;

                        CPUVertices[i].Position.X += Particles[i].Velocity.X;
                        CPUVertices[i].Position.Y += Particles[i].Velocity.Y;
                        CPUVertices[i].Position.Z += Particles[i].Velocity.Z;

                        if (Particles[i].Age > 0.6f)
                            CPUVertices[i].Info.Z = 1.0f - (Particles[i].Age - 0.6f) / 0.4f;
                        break;

                    case ParticleBehavior.PlayerMoveTrail:
                        Particles[i].Velocity.X *= 0.9f;
                        Particles[i].Velocity.Y *= 0.9f;
                        Particles[i].Velocity.Z *= 0.9f;

                        CPUVertices[i].Position.X += Particles[i].Velocity.X;
                        CPUVertices[i].Position.Y += Particles[i].Velocity.Y;
                        CPUVertices[i].Position.Z += Particles[i].Velocity.Z;

                        // Growth compounds at 10% per update with no cap, so after 10 updates the
                        // size is about 2.59 times its start.
                        CPUVertices[i].Size += CPUVertices[i].Size * 0.1f;

                        // Clamped to the floor without a bounce, so the vertical velocity keeps
                        // its sign and keeps being decayed.
                        if (CPUVertices[i].Position.Y < 0.0f)
                        {
                            CPUVertices[i].Position.Y = 0.1f;
                        }

                        // The fade starts earlier than in the other cases: at age 0.65 the
                        // transparency is 1 − 0.35/0.7 = 0.5.
                        if (Particles[i].Age > 0.3f)
                            CPUVertices[i].Info.Z = 1.0f - (Particles[i].Age - 0.3f) / 0.7f;
                        break;

                    case ParticleBehavior.ScoreStar:
                        Particles[i].Velocity.X *= 0.9f;
                        Particles[i].Velocity.Z *= 0.9f;
                        Particles[i].Velocity.Y -= 0.3f;

                        CPUVertices[i].Position.X += Particles[i].Velocity.X;
                        CPUVertices[i].Position.Y += Particles[i].Velocity.Y;
                        CPUVertices[i].Position.Z += Particles[i].Velocity.Z;

                        // The floor here is Y = 2 rather than 0, and a bounce keeps 70% of the
                        // vertical speed, so stars bounce higher and longer than debris.
                        if (CPUVertices[i].Position.Y < 2.0f)
                        {
                            Particles[i].Velocity.Y *= -0.7f;
                            CPUVertices[i].Position.Y = 2.0f;
                        }

                        if (Particles[i].Age > 0.6f)
                            CPUVertices[i].Info.Z = 1.0f - (Particles[i].Age - 0.6f) / 0.4f;
                        break;

                    case ParticleBehavior.TeleportRing:

                        CPUVertices[i].Position.X += Particles[i].Velocity.X;
                        CPUVertices[i].Position.Y += Particles[i].Velocity.Y;
                        CPUVertices[i].Position.Z += Particles[i].Velocity.Z;

                        // Linear growth of 7 per update with constant velocity, so the ring
                        // expands at a steady rate.
                        CPUVertices[i].Size += 7.0f;

                        if (Particles[i].Age > 0.6f)
                            CPUVertices[i].Info.Z = 1.0f - (Particles[i].Age - 0.6f) / 0.4f;
                        break;

                    case ParticleBehavior.Fire:
                        // Strong damping (0.6) and 5% compounding growth, with the same fade in
                        // and fade out as the smoke cases.
                        Particles[i].Velocity.X *= 0.6f;
                        Particles[i].Velocity.Y *= 0.6f;
                        Particles[i].Velocity.Z *= 0.6f;

                        CPUVertices[i].Position.X += Particles[i].Velocity.X;
                        CPUVertices[i].Position.Y += Particles[i].Velocity.Y;
                        CPUVertices[i].Position.Z += Particles[i].Velocity.Z;

                        CPUVertices[i].Size += CPUVertices[i].Size * 0.05f;

                        if (Particles[i].Age <= 0.2f)
                            CPUVertices[i].Info.Z = Particles[i].Age / 0.2f;
                        else
                            CPUVertices[i].Info.Z = 1.0f - (Particles[i].Age - 0.2f) / 0.8f;
                        break;

                    case ParticleBehavior.PickupEffect:
                        // Position is never updated, so the effect stays where it was created and
                        // only grows by 5 per update.
                        CPUVertices[i].Size += 5.0f;

                        if (Particles[i].Age > 0.6f)
                            CPUVertices[i].Info.Z = 1.0f - (Particles[i].Age - 0.6f) / 0.4f;
                        break;
                }

                // Live particles are packed to the front of GPUVertices in slot order, so Draw can
                // send one contiguous range of numParticlesToDraw points. Slots past that count
                // may still hold stale vertices from earlier frames and must not be drawn.
                GPUVertices[numParticlesToDraw] = CPUVertices[i];
                numParticlesToDraw++;
            }
        }

        public void Draw(Effect effect, VertexDeclaration declaration)
        {
            // With nothing packed there is no draw call at all, and no effect Begin/End pair
            // either.
            if (numParticlesToDraw > 0)
            {
                // Only the first pass of the current technique is applied. The pass must begin
                // after the effect and end before it.
                effect.Begin();
                effect.CurrentTechnique.Passes[0].Begin();

                // The declaration should describe ParticleVertexFormat, for example one built from
                // its VertexElements, or the device will misread the stride and fields.
                PhysCoop.graphics.GraphicsDevice.VertexDeclaration = declaration;
                // For a point list the primitive count equals the vertex count, so exactly the
                // packed prefix is drawn, starting at offset 0.
                PhysCoop.graphics.GraphicsDevice.DrawUserPrimitives(PrimitiveType.PointList, GPUVertices, 0, numParticlesToDraw);

                effect.CurrentTechnique.Passes[0].End();
                effect.End();
            }
        }

        /// <summary>
        /// Scans linearly for the first inactive slot. If the pool is full, the request is dropped
        /// silently with no error. textureTL and initialTransparency go into Info.X, Info.Y and
        /// Info.Z for the shader. The new particle is not drawn until the next Update packs it.
        /// </summary>
        public void CreateParticle(ParticleBehavior type, Vector3 initialPosition, Vector3 initialVelocity, float timeStep, float initialSize, float initialTransparency, Vector2 textureTL)
        {
            for (int i = 0; i < MAXPARTICLES; i++)
            {
                if (Particles[i].IsActive == false)
                {
                    Particles[i].IsActive = true;

                    Particles[i].Velocity.X = initialVelocity.X;
                    Particles[i].Velocity.Y = initialVelocity.Y;
                    Particles[i].Velocity.Z = initialVelocity.Z;
                    // Every field is reset because the slot may still hold a retired particle's
                    // age, velocity and vertex.
                    Particles[i].Age = 0.0f;
                    Particles[i].TimeStep = timeStep;
                    Particles[i].Type = type;

                    CPUVertices[i].Size = initialSize;

                    CPUVertices[i].Position.X = initialPosition.X;
                    CPUVertices[i].Position.Y = initialPosition.Y;
                    CPUVertices[i].Position.Z = initialPosition.Z;
                    CPUVertices[i].Info.X = textureTL.X;
                    CPUVertices[i].Info.Y = textureTL.Y;
                    CPUVertices[i].Info.Z = initialTransparency;

                    // Returns after one slot is claimed, so each call creates at most one
                    // particle.
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Vertex layout of seven floats: position, point size, then Info. The field order must match
    /// the offsets in VertexElements.
    /// </summary>
    public struct ParticleVertexFormat
    {
        public Vector3 Position;
        public Single Size;
        public Vector3 Info;		// textureTL, transparency

        /// <summary>
        /// Packs the texture corner into Info.X and Info.Y and the transparency into Info.Z, the
        /// same layout CreateParticle writes.
        /// </summary>
        public ParticleVertexFormat(Vector3 position, float size, float transparency, Vector2 textureTL)
        {
            Position = position;
            Size = size;
            Info = new Vector3(textureTL.X, textureTL.Y, transparency);
        }

        /// <summary>
        /// All elements read from stream 0. Position sits at byte 0 and PointSize at byte 12. Info
        /// sits at byte 16 under the Color usage, so the shader receives the texture corner and
        /// transparency through its first color input.
        /// </summary>
        public static readonly VertexElement[] VertexElements = new VertexElement[]
        {
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, sizeof(float) * 3, VertexElementFormat.Single, VertexElementMethod.Default, VertexElementUsage.PointSize, 0),
            new VertexElement(0, sizeof(float) * 4, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Color, 0)
        };

        /// <summary>
        /// Stride of 28 bytes, from 12 + 4 + 12, which matches the struct's seven float fields.
        /// </summary>
        public static readonly int SizeInBytes = sizeof(float) * 7;
    }
}
