/*
 * Drives the game's visual effects: the hit, explosion, teleport and pickup methods turn one game
 * event into many particles, debris pieces or timed emitters, picking atlas cells from PTile0
 * through TexLookup. Short multi-frame effects are queued as Sequence values in activeSequences,
 * and Update emits one particle per live sequence per call before advancing every particle and
 * debris system. All randomness comes from the screen's shared Random, so effects are not
 * repeatable unless that generator is. Callers must build the manager after the screen's rnd,
 * GraphicsDevice and GGRes resources exist, and must call Update once per frame for sequences to
 * play out and expire.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;


namespace PhysCoop
{
    public class ParticleEffectManager
    {        
        /// <summary>
        /// TILE is the spacing between neighbouring PTile0 cells in texture coordinates (0.03125),
        /// and INSET (0.001953125) shifts each cell's corner slightly inside its cell.
        /// </summary>
        public const float TILE = 32f / 1024f;
        public const float INSET = 2f / 1024f;

        
        /// <summary>
        /// Each member's integer value indexes PTile0, so the order here must match the order of
        /// that array: both hold 32 entries. Adding, removing or reordering a member without
        /// editing PTile0 the same way picks the wrong cell or goes past the end of the array.
        /// </summary>
        public enum TexLookup
        {
            Fire,
            DarkSmoke,
            CementPiece,
            LightSmoke,
            Spark,
            WindowShatter,
            ExplosionCore,
            LaserHit,
            GaussHit,
            BlasterHit,
            LensFlare,
            PlayerMoveTrail,
            ScoreStar0,
            ScoreStar1,
            ScoreStar2,
            ScoreStar3,
            ScoreStarGold,
            E_RedLaser,
            E_BigYellowBlaster,
            E_RedLaserHit,
            E_YellowBlasterHit,
            E_4Gauss,
            E_RedBlaster,
            E_YellowArchFlame,
            E_FastRedGauss,
            Sparkle01_BigSplat,
            Sparkle02_HollowStar,
            Sparkle03_Firework,
            Sparkle04_MiniStar,
            TeleportRing,
            GoldStar2D,
            HealthGainedCross
        }

        /// <summary>
        /// Kinds of timed emitter handled by Update. Each kind fixes the particle behavior, the
        /// atlas cell and how many frames the emitter lives.
        /// </summary>
        public enum SequenceType
        {
            SparkTrail,
            GaussHit,
            E_GaussHit,
            EnemyParticleExplosion,
        }

        public enum EnemyDeathEffect
        {
            Explode,
            ParticleExplode
        }

        /// <summary>
        /// A short-lived emitter kept by value in activeSequences. Normal is passed to
        /// CreateParticle as the velocity of every particle the sequence emits, so all particles
        /// from one sequence leave the same point with the same velocity.
        /// </summary>
        public struct Sequence
        {
            public SequenceType Type;
            /// <summary>
            /// Number of Update calls this sequence has seen. It starts at 0 and is incremented
            /// before the sequence emits.
            /// </summary>
            public int TimeStep;
            public Vector3 Origin;
            public Vector3 Normal;

            public Sequence(SequenceType type, Vector3 origin, Vector3 normal)
            {
                TimeStep = 0;
                Type = type;
                Origin = origin;
                Normal = normal;
            }
        }

        public ScreenManager screenManager;
        GameplayScreen screen;
        /// <summary>
        /// Same Random object as screen.rnd, assigned in the constructor, so effects and the rest
        /// of the screen consume one shared stream of numbers.
        /// </summary>
        Random rnd;

        public ParticleSystem NormalParticleSystem;
        public ParticleSystem AdditiveParticleSystem;
        public BeamSystem AdditiveProjectileBeams;
        public BeamSystem GunFlameBeams;
        /// <summary>
        /// Emitters advanced by Update. Entries are structs, so any change must be written back by
        /// index, as Update does.
        /// </summary>
        public List<Sequence> activeSequences;

        public InstancedCPUModelCollection RocketProjectileModels;
        public DebrisSystem ShellDebrisSystem;
        public DebrisSystem PaperDebrisSystem;
        public DebrisSystem MetalPartsDebrisSystem;
        public ParticleSystem2D particleSystem2D;


        public VertexDeclaration ParticleVertexDeclaration;
        public VertexDeclaration BeamVertexDeclaration;

        /// <summary>
        /// Lower-left UV corner of each atlas cell, indexed by (int)TexLookup. Row 1 - TILE is the
        /// bottom row and 1 - TILE * 2 the row above it. Example: Spark is index 4, giving (2 *
        /// 0.03125 + 0.00195, 1 - 0.03125 + 0.00195) = (0.0645, 0.9707).
        /// </summary>
        public Vector2[] PTile0 = new Vector2[]
        {
            new Vector2(INSET, 1 - TILE + INSET),
            new Vector2(INSET, 1 - TILE * 2 + INSET),
            new Vector2(TILE + INSET, 1 - TILE * 2 + INSET),
            new Vector2(TILE * 2 + INSET, 1 - TILE * 2 + INSET),
            new Vector2(TILE * 2 + INSET, 1 - TILE + INSET),
            new Vector2(TILE * 4 + INSET, 1 - TILE + INSET),
            new Vector2(TILE * 8 + INSET, 1 - TILE + INSET),
            new Vector2(TILE * 9 + INSET, 1 - TILE + INSET),
            new Vector2(TILE * 10 + INSET, 1 - TILE + INSET),
            new Vector2(TILE * 11 + INSET, 1 - TILE + INSET),
            new Vector2(TILE * 12 + INSET, 1 - TILE + INSET),
            new Vector2(TILE * 13 + INSET, 1 - TILE + INSET),
            new Vector2(TILE * 3 + INSET, 1 - TILE * 2 + INSET),
            new Vector2(TILE * 4 + INSET, 1 - TILE * 2 + INSET),
            new Vector2(TILE * 5 + INSET, 1 - TILE * 2 + INSET),
            new Vector2(TILE * 6 + INSET, 1 - TILE * 2 + INSET),
            new Vector2(TILE * 7 + INSET, 1 - TILE * 2 + INSET),
            new Vector2(TILE * 14 + INSET, 1 - TILE + INSET),
            new Vector2(TILE * 15 + INSET, 1 - TILE + INSET),
            new Vector2(TILE * 17 + INSET, 1 - TILE + INSET),
            new Vector2(TILE * 18 + INSET, 1 - TILE + INSET),
            new Vector2(TILE * 19 + INSET, 1 - TILE + INSET),
            new Vector2(TILE * 20 + INSET, 1 - TILE + INSET),
            new Vector2(TILE * 21 + INSET, 1 - TILE + INSET),
            new Vector2(TILE * 22 + INSET, 1 - TILE + INSET),
            new Vector2(TILE * 23 + INSET, 1 - TILE + INSET),
            new Vector2(TILE * 24 + INSET, 1 - TILE + INSET),
            new Vector2(TILE * 25 + INSET, 1 - TILE + INSET),
            new Vector2(TILE * 26 + INSET, 1 - TILE + INSET),
            new Vector2(TILE * 27 + INSET, 1 - TILE + INSET),
            new Vector2(TILE * 28 + INSET, 1 - TILE + INSET),
            new Vector2(TILE * 29 + INSET, 1 - TILE + INSET)
        };

        /// <summary>
        /// Takes rnd from the screen, so scr.rnd must already be set. The vertex declarations need
        /// a live GraphicsDevice, and the rocket and debris models must already be loaded in GGRes.
        /// </summary>
        public ParticleEffectManager(ScreenManager sm, GameplayScreen scr)
        {           
            screen = scr;
            screenManager = sm;
            rnd = screen.rnd;
            
            ParticleVertexDeclaration = new VertexDeclaration(screenManager.GraphicsDevice, ParticleVertexFormat.VertexElements);
            NormalParticleSystem = new ParticleSystem(3000);
            AdditiveParticleSystem = new ParticleSystem(4000);
            AdditiveProjectileBeams = new BeamSystem(200);
            GunFlameBeams = new BeamSystem(8);
            BeamVertexDeclaration = new VertexDeclaration(screenManager.GraphicsDevice, BeamVertexFormat.VertexElements);
            activeSequences = new List<Sequence>();

            RocketProjectileModels = new InstancedCPUModelCollection(new Model[1] { screenManager.GGRes.m_prj_rocket }, screen, 10);
            ShellDebrisSystem = new DebrisSystem(new Model[1] { screenManager.GGRes.m_debris_shell }, screen, 8, 0.3f, 0.6f, 0.95f, null);
            PaperDebrisSystem = new DebrisSystem(new Model[1] { screenManager.GGRes.m_debris_paper01 }, screen, 8, 0.02f, 0.05f, 0.96f, null);
            MetalPartsDebrisSystem = new DebrisSystem(new Model[3] { screenManager.GGRes.m_debris_metalparts01, screenManager.GGRes.m_debris_metalparts02, screenManager.GGRes.m_debris_metalparts03 }, screen, 16, 0.2f, 0.4f, 0.97f, "MetalPartClink");

            // Not created here: the 2D system is the instance held by GGRes, and Update advances
            // that shared instance.
            particleSystem2D = screenManager.GGRes.GGRESParticleSystem2D;
        }

        /// <summary>
        /// Runs once per frame. Sequences go first, so the particles they emit are advanced by the
        /// system updates in the same call.
        /// </summary>
        public void Update()
        {

            // Walks backward so that RemoveAt(i) only shifts entries already visited. Walking
            // forward would skip the entry after each removal.
            for (int i = activeSequences.Count - 1; i >= 0; i--)
            {
                // Sequence is a struct. The incremented copy must be stored back, or TimeStep
                // would never grow and the sequence would never expire.
                Sequence seq = activeSequences[i];
                seq.TimeStep++;
                activeSequences[i] = seq;
                switch (seq.Type)
                {
                    // A spark trail emits on TimeStep 1 through 7 and is removed on the call that
                    // emits its 7th particle, so each trail yields 7 particles.
                    case SequenceType.SparkTrail:
                        AdditiveParticleSystem.CreateParticle(ParticleBehavior.Spark, seq.Origin, seq.Normal, 0.03f,
                            6, 1, PTile0[(int)(TexLookup.Spark)]);
                        if (seq.TimeStep > 6)
                            activeSequences.RemoveAt(i);
                        break;
                    // Gauss hits last longer than sparks: they emit on TimeStep 1 through 9,
                    // giving 9 particles before removal.
                    case SequenceType.GaussHit:
                        AdditiveParticleSystem.CreateParticle(ParticleBehavior.GaussHit, seq.Origin, seq.Normal,
                            0.03f, 16, 1, PTile0[(int)(TexLookup.GaussHit)]);
                        if (seq.TimeStep > 8)
                            activeSequences.RemoveAt(i);
                        break;
                    // Same timing as GaussHit (9 particles), but uses the enemy red hit cell.
                    case SequenceType.E_GaussHit:
                        AdditiveParticleSystem.CreateParticle(ParticleBehavior.GaussHit, seq.Origin, seq.Normal,
                            0.03f, 16, 1, PTile0[(int)(TexLookup.E_RedLaserHit)]);
                        if (seq.TimeStep > 8)
                            activeSequences.RemoveAt(i);
                        break;
                    // Lives 7 frames like SparkTrail, emitting mini-star particles with the
                    // GaussHit-sized fifth argument of 16.
                    case SequenceType.EnemyParticleExplosion:
                        AdditiveParticleSystem.CreateParticle(ParticleBehavior.Spark, seq.Origin, seq.Normal,
                            0.03f, 16, 1, PTile0[(int)(TexLookup.Sparkle04_MiniStar)]);
                        if (seq.TimeStep > 6)
                            activeSequences.RemoveAt(i);
                        break;
                }
            }

            NormalParticleSystem.Update();
            AdditiveParticleSystem.Update();
            ShellDebrisSystem.Update();
            PaperDebrisSystem.Update();
            MetalPartsDebrisSystem.Update();
            particleSystem2D.Update();
        }


        /// <summary>
        /// Adds an independent uniform offset in [-maxVariation, maxVariation) to each axis, then
        /// normalizes. The spread depends on dir's length: a long dir barely turns, while a small
        /// variation on a unit vector gives a narrow cone. Values like 64 on a unit vector make the
        /// result almost uniformly random. dir is a struct copy, so the caller's vector is
        /// unchanged.
        /// </summary>
        public Vector3 RndDirVariation(Vector3 dir, float maxVariation)
        {
            dir.X += (-1f + (float)rnd.NextDouble() * 2f) * maxVariation;
            dir.Y += (-1f + (float)rnd.NextDouble() * 2f) * maxVariation;
            dir.Z += (-1f + (float)rnd.NextDouble() * 2f) * maxVariation;
            dir.Normalize();
            return dir;
        }

        /// <summary>
        /// Takes a horizontal direction from an integer angle in 0..359 through Oak and overwrites
        /// Y with a uniform value in [-1, 1). It then normalizes and scales to a speed in
        /// [minVelocity, maxVelocity). With minVelocity equal to maxVelocity, the speed is exactly
        /// that value.
        /// </summary>
        Vector3 RndSphereVelocity(float minVelocity, float maxVelocity)
        {
            Vector3 velocity = Oak.V2toV3(Oak.AngleToV2(rnd.Next(360)));
            velocity.Y = (float)(screen.rnd.NextDouble() - 0.5) * 2;
            velocity.Normalize();
            velocity *= (maxVelocity - minVelocity) * (float)rnd.NextDouble() + minVelocity;

            return velocity;
        }

        /// <summary>
        /// Direction is not normalized here, so a longer Direction gives a tighter cone, because
        /// the 0.3 variation is fixed. coeff, in [0.3, 1.3), scales the dust speeds of the whole
        /// hit together.
        /// </summary>
        public void Create_GenericWallDust(Vector3 Origin, Vector3 Direction)
        {
            float coeff = 0.3f + (float)rnd.NextDouble();
            // Speed grows with the loop index (i * 0.2 plus up to 0.3), so the five puffs string
            // out along the direction instead of bunching at the origin.
            for (int i = 0; i < 5; i++)
            {
                Vector3 vel = RndDirVariation(Direction, 0.3f) * (i * 0.2f + (float)rnd.NextDouble() * 0.3f) * coeff;
                NormalParticleSystem.CreateParticle(
                ParticleBehavior.HitDust, Origin, vel, 0.017f, 10, 0, PTile0[(int)TexLookup.DarkSmoke]);
            }
            for (int i = 0; i < 10; i++)
            {
                Vector3 vel = RndDirVariation(Direction, 0.3f) * (i * 0.2f + (float)rnd.NextDouble() * 0.3f) * coeff;
                NormalParticleSystem.CreateParticle(
                ParticleBehavior.HitDust, Origin, vel, 0.015f, 8, 0, PTile0[(int)TexLookup.LightSmoke]);
            }

            // Chips get a speed in [1, 2.5). The fifth argument 8 + (i + 1) * r grows with i, so
            // the third chip can reach 11 while the first stays under 9.
            for (int i = 0; i < 3; i++)
            {
                Vector3 vel = RndDirVariation(Direction, 0.3f) * (1 + (float)rnd.NextDouble() * 1.5f);
                NormalParticleSystem.CreateParticle(
                    ParticleBehavior.HitCementPiece, Origin, vel, 0.03f, 8 + (i + 1) * (float)rnd.NextDouble(), 1, PTile0[(int)TexLookup.CementPiece]);
            }
        }

        public void Create_BallisticWallHit(Vector3 Origin, Vector3 Direction)
        {
            // Unlike the generic wall dust, the direction is normalized first, so the spread no
            // longer depends on the caller's vector length.
            Direction.Normalize();
            float coeff = 0.3f + (float)rnd.NextDouble();
            for (int i = 0; i < 25; i++)
            {
                Vector3 vel = RndDirVariation(Direction, 0.3f) * (i * 0.3f + (float)rnd.NextDouble() * 0.6f) * coeff;
                NormalParticleSystem.CreateParticle(ParticleBehavior.HitDust, Origin, vel, 0.015f, 8, 0, PTile0[(int)(TexLookup.LightSmoke)]);
            }

            for (int i = 0; i < 5; i++)
            {
                Vector3 vel = RndDirVariation(Direction, 0.3f) * (1 + (float)rnd.NextDouble() * 3);
                NormalParticleSystem.CreateParticle(ParticleBehavior.HitCementPiece, Origin, vel, 0.03f, 8 + ((i + 1) * (float)rnd.NextDouble()), 1, PTile0[(int)TexLookup.CementPiece]);
            }

            // Next(8) returns 0..7, and the loop starts at 4, so 0 to 3 spark trails are added.
            // There are none when the draw is 4 or less.
            int count = rnd.Next(8);
            for (int i = 4; i < count; i++)
                activeSequences.Add(new Sequence(SequenceType.SparkTrail, Origin, Direction + new Vector3((rnd.Next(3)), (rnd.Next(3)), (rnd.Next(3))) * (rnd.Next(1, 3))));
        }


        /// <summary>
        /// The AABB is 2D: its X maps to world X and its Y maps to world Z. IsNorthSouth picks a
        /// pane lying in the Z direction at the box's center X; otherwise the pane runs along X at
        /// the center Z.
        /// </summary>
        public void CreateWindowShatter(AABB2D AABB, bool IsNorthSouth, Vector2 shotDirection)
        {

            Vector3 Normal = Vector3.Zero;
            Vector2 Origin = new Vector2(AABB.Min.X + (AABB.Max.X - AABB.Min.X) * 0.5f,
                                            AABB.Min.Y + (AABB.Max.Y - AABB.Min.Y) * 0.5f);
            if (IsNorthSouth)
            {
                // Particles move along world X with the same sign as the shot's X component: Left
                // is -X, Right is +X.
                if (shotDirection.X < 0) Normal = Vector3.Left; else Normal = Vector3.Right;
                // Columns every 12 units with a 12-unit margin at each end. Heights 10, 22, ...,
                // 82 give 7 rows. Example: a pane spanning 0..64 gets columns 12, 24, 36 and 48,
                // so 4 × 7 = 28 shards.
                for (int x = (int)AABB.Min.Y + 12; x < (int)AABB.Max.Y - 12; x += 12)
                    for (int i = 10; i < 90; i += 12)
                    AdditiveParticleSystem.CreateParticle(
                        ParticleBehavior.WindowShatter, new Vector3(Origin.X, i, x),
                        Vector3.Normalize(Normal) * (float)(rnd.NextDouble() * 4), 0.01f, (float)rnd.Next(20, 45), 1, PTile0[(int)TexLookup.WindowShatter]);
            }
            else
            {
                // The shot's 2D Y maps to world Z: Forward is -Z, Backward is +Z.
                if (shotDirection.Y < 0) Normal = Vector3.Forward; else Normal = Vector3.Backward;
                for (int x = (int)AABB.Min.X + 12; x < (int)AABB.Max.X - 12; x += 12)
                    for (int i = 10; i < 90; i += 12)
                    AdditiveParticleSystem.CreateParticle(
                        ParticleBehavior.WindowShatter, new Vector3(x, i, Origin.Y),
                        Vector3.Normalize(Normal) * (float)(rnd.NextDouble() * 4), 0.01f, (float)rnd.Next(20, 45), 1, PTile0[(int)TexLookup.WindowShatter]);
            }

        }

        /// <summary>
        /// Particle counts grow with the square of the radius and are truncated. Example: Radius 54
        /// gives areaFactor 29.16, so 17 smoke, 52 fireball, 21 core and 1 cement particle. At
        /// Radius 10, areaFactor is 1, so only a single fireball appears, plus the flare.
        /// </summary>
        public void CreateExplosion(Vector3 Origin, float Radius)
        {
            float areaFactor = (float)Math.Pow(Radius * 0.1f, 2);

            int smokeCount = (int)(0.6f * areaFactor);
            for (int i = 0; i < smokeCount; i++)
                screen.particleEffectManager.NormalParticleSystem.CreateParticle(
                ParticleBehavior.ExplosionSmoke, Origin,
                RndSphereVelocity(Radius * 0.12f, Radius * 0.22f), 0.018f, 30, 1, PTile0[(int)TexLookup.DarkSmoke]);

            int fireballCount = (int)(1.8f * areaFactor);
            for (int i = 0; i < fireballCount; i++)
                screen.particleEffectManager.AdditiveParticleSystem.CreateParticle(
                ParticleBehavior.ExplosionFireball, Origin,
                RndSphereVelocity(Radius * 0.05f, Radius * 0.2f), 0.02f, 20, 1, PTile0[(int)TexLookup.Fire]);

            int coreCount = (int)(0.75f * areaFactor);
            for (int i = 0; i < coreCount; i++)
                screen.particleEffectManager.AdditiveParticleSystem.CreateParticle
                    (ParticleBehavior.ExplosionCore, Origin, RndSphereVelocity(Radius * 0.2f, Radius * 0.55f), 0.03f, 30, 1, PTile0[(int)TexLookup.ExplosionCore]);

            // Needs areaFactor of at least 16, meaning a radius of 40 or more, before any cement
            // piece appears.
            int cementCount = (int)(areaFactor / 16f);
            for (int i = 0; i < cementCount; i++)
                NormalParticleSystem.CreateParticle
                    (ParticleBehavior.HitCementPiece, Origin, RndSphereVelocity(Radius * 0.1f, Radius * 0.2f), 0.045f, 15 + ((i + 1) * (float)rnd.NextDouble()), 1, PTile0[(int)TexLookup.CementPiece]);

            // The flare is placed at a fixed world height of 128 above the blast's X and Z and
            // does not move.
            screen.particleEffectManager.AdditiveParticleSystem.CreateParticle(ParticleBehavior.Static,
                new Vector3(Origin.X, 128, Origin.Z), Vector3.Zero, 0.4f, 160, 1, PTile0[(int)TexLookup.LensFlare]);
        } 


        /// <summary>
        /// Fragments spread with a variation of 3.9 around a unit direction, which makes a wide
        /// cone. Later indices fly faster (i * 0.5 plus up to 1.2), all scaled by the shared coeff.
        /// </summary>
        public void Create_LaserHit(Vector3 Origin, Vector3 Direction)
        {
            Direction.Normalize();
            float coeff = 0.3f + (float)rnd.NextDouble();
            for (int i = 0; i < 6; i++)
            {
                Vector3 vel = RndDirVariation(Direction, 3.9f) * (i * 0.5f + (float)rnd.NextDouble() * 1.2f) * coeff;
                AdditiveParticleSystem.CreateParticle(
                    ParticleBehavior.LaserHit, Origin, vel, 0.05f, 25, 1, PTile0[(int)TexLookup.LaserHit]);

            }


            // A variation of 64 makes these three fragment directions almost random, at speeds of
            // 3 to 5 times coeff.
            for (int i = 0; i < 3; i++)
            {
                Vector3 vel = RndDirVariation(Direction, 64) * (3 + (float)rnd.NextDouble() * 2) * coeff;

                AdditiveParticleSystem.CreateParticle(
                        ParticleBehavior.LaserHit, Origin, vel, 0.05f, 20, 1, PTile0[(int)TexLookup.LaserHit]);
            }

            // Next(8) with a loop starting at 4 adds 0 to 3 spark trails.
            int count = rnd.Next(8);
            for (int i = 4; i < count; i++)
                activeSequences.Add(new Sequence(SequenceType.SparkTrail, Origin,
                    RndDirVariation(Direction, 64) * (1 + (float)rnd.NextDouble() * 5)));
        }

        /// <summary>
        /// Instead of single particles, this queues 1 to 3 GaussHit sequences. Each emits 9
        /// particles over 9 frames along its own velocity, so the hit streams outward over time.
        /// </summary>
        public void Create_GaussHit(Vector3 Origin, Vector3 Direction)
        {
            Direction.Normalize();
            int count = rnd.Next(3) + 1;
            for (int i = 0; i < count; i++)
            {
                float coef = 0.3f + (float)rnd.NextDouble();
                Vector3 vel = RndDirVariation(Direction, 5.5f) * (0.4f + (float)rnd.NextDouble() * 1.2f) * coef;

                activeSequences.Add(new Sequence(SequenceType.GaussHit, Origin, vel));
            }

            // Next(10) with a loop starting at 4 gives 0 to 5 spark trails.
            count = rnd.Next(10);
            for (int i = 4; i < count; i++)
                activeSequences.Add(new Sequence(SequenceType.SparkTrail, Origin, RndDirVariation(Direction, 64) * (1 + (float)rnd.NextDouble() * 4)));
        }

        /// <summary>
        /// Direction is not normalized, so its length changes both the central particle's 0.15
        /// spread and the fragments' spread. The central particle moves at up to 0.9 times coeff.
        /// </summary>
        public void Create_BlasterHit(Vector3 Origin, Vector3 Direction)
        {            
            float coeff = 0.3f + (float)rnd.NextDouble();
            Vector3 vel = RndDirVariation(Direction, 0.15f) * (float)rnd.NextDouble() * 0.9f * coeff;
            AdditiveParticleSystem.CreateParticle(
                   ParticleBehavior.BlasterHit, Origin, vel, 0.017f, 25, 1, PTile0[(int)TexLookup.BlasterHit]);

            for (int i = 0; i < 8; i++)
            {
                 vel = RndDirVariation(Direction, 64) * (3 + (float)rnd.NextDouble() * 2) * coeff;

                AdditiveParticleSystem.CreateParticle(
                        ParticleBehavior.LaserHit, Origin, vel, 0.05f, 12, 1, PTile0[(int)TexLookup.BlasterHit]);
            }                            
        }

        /// <summary>
        /// Emits one particle per call with Direction as its velocity and size as the fifth
        /// argument, so the trail's look depends on how often the caller invokes it.
        /// </summary>
        public void Create_PlayerMoveTrail(Vector3 Origin, Vector3 Direction, float size)
        {
            AdditiveParticleSystem.CreateParticle(
                       ParticleBehavior.PlayerMoveTrail, Origin, Direction, 0.1f, size, 1, PTile0[(int)TexLookup.PlayerMoveTrail]);

        }

        /// <summary>
        /// Next(3) gives 0 to 2 spark trails, each at speed 2 to 7 in a direction widely scattered
        /// around Direction.
        /// </summary>
        public void Create_CharacterHit(Vector3 Origin, Vector3 Direction)
        {
            int count = rnd.Next(3);
            for (int i = 0; i < count; i++)
                activeSequences.Add(new Sequence(SequenceType.SparkTrail, Origin, RndDirVariation(Direction,6) * (2+(float)rnd.NextDouble()*5)));
            
        } 


        /// <summary>
        /// Next(9) with a loop starting at 3 gives 0 to 5 sparks. A variation of 16 around Up
        /// leaves their directions nearly random.
        /// </summary>
        public void CreateMetalStuffHit(Vector3 Origin)
        {
            int sparks = rnd.Next(9);
            for (int i = 3; i < sparks; i++)
                activeSequences.Add(new Sequence(SequenceType.SparkTrail, Origin, RndDirVariation(Vector3.Up, 16) * (1 + (float)rnd.NextDouble() * 4)));
        }

        /// <summary>
        /// Next(10) is 0..9 and the loop starts at 8, so at most one paper piece is spawned, and
        /// only when the draw is 9 (one in ten).
        /// </summary>
        public void CreatePaperStuffHit(Vector3 Origin)
        {
            int pcount = rnd.Next(10);
            for (int j = 8; j < pcount; j++)
                PaperDebrisSystem.CreateDebris(Origin, RndDirVariation(Vector3.Up, 0.5f) * (1 + (float)rnd.NextDouble() * 4), 0.02f, (float)rnd.NextDouble() * 0.5f + 0.7f, 0.015f, rnd.Next(360), 0, false);


            // Both dust loops share one coeff. Their speeds again rise with the index, and they
            // spread with a variation of 1 around Up.
            float coeff = 0.3f + (float)rnd.NextDouble();
            for (int i = 0; i < 5; i++)
            {
                Vector3 vel = RndDirVariation(Vector3.Up, 1) * (i * 0.2f + (float)rnd.NextDouble() * 0.4f) * coeff;
                NormalParticleSystem.CreateParticle(
                ParticleBehavior.HitDust, Origin, vel, 0.015f, 8, 0, PTile0[(int)TexLookup.LightSmoke]);
            }

            for (int i = 0; i < 5; i++)
            {
                Vector3 vel = RndDirVariation(Vector3.Up, 1) * (i * 0.2f + (float)rnd.NextDouble() * 0.4f) * coeff;
                NormalParticleSystem.CreateParticle(
                ParticleBehavior.HitDust, Origin, vel, 0.015f, 8, 0, PTile0[(int)TexLookup.DarkSmoke]);
            }
        }

        /// <summary>
        /// The flare sits 150 units from Origin along the line toward the camera. It uses 0.5 for
        /// the last argument where CreateExplosion's flare uses 1.
        /// </summary>
        public void CreateGunFlameFlare(Vector3 Origin)
        {
            Vector3 flarePos = Vector3.Normalize(screen.camera.CamPos - Origin);
            flarePos = Origin + flarePos * 150;
            screen.particleEffectManager.AdditiveParticleSystem.CreateParticle(ParticleBehavior.Static,
                flarePos, Vector3.Zero, 0.4f, 160, 0.5f, PTile0[(int)TexLookup.LensFlare]);
            
        }

        /// <summary>
        /// Emits one star per score point, so a score of zero or less emits none. A playerIndex
        /// outside 0..3 matches no case and leaves the tile at (0, 0).
        /// </summary>
        void PlayerStarEffect(Vector3 Origin, int playerIndex, int score)
        {
            Vector2 colorTile = Vector2.Zero;
            switch (playerIndex)
            {
                case 0: colorTile = PTile0[(int)TexLookup.ScoreStar0]; break;
                case 1: colorTile = PTile0[(int)TexLookup.ScoreStar1]; break;
                case 2: colorTile = PTile0[(int)TexLookup.ScoreStar2]; break;
                case 3: colorTile = PTile0[(int)TexLookup.ScoreStar3]; break;
            }
            for (int i = 0; i < score; i++)
                NormalParticleSystem.CreateParticle(
                    ParticleBehavior.ScoreStar, Origin, RndSphereVelocity(4, 6), 0.01f, 28, 1, colorTile);      
        }

        /// <summary>
        /// The explosion radius is 1.8 times the half width. Next(halfwidth / 3) gives no debris
        /// when the half width is under 3, and it throws if the half width is negative.
        /// </summary>
        public void CreateEnemyExplosion(Vector3 Origin, int playerIndex, int score, int halfwidth)
        {
            // The radius is 1.8 times the half width. Example: a half width of 30 gives Radius 54
            // and the counts traced in CreateExplosion.
            CreateExplosion(Origin, halfwidth * 1.8f);            
            PlayerStarEffect(Origin, playerIndex, score);
            int pcount = rnd.Next(halfwidth / 3);
            // A half width of 30 gives a factor of 1, so debris scale lands in [0.95, 1.05). A
            // half width of 15 halves it.
            float sizeFactor = (float)halfwidth / 30f;
            for (int j = 0; j < pcount; j++)
            {
                bool LargePiece = rnd.NextDouble() < 0.8f;
                var velocity = RndSphereVelocity(3, 10);
                // Making Y non-negative keeps every metal piece moving level or upward at launch.
                velocity.Y = Math.Abs(velocity.Y);
                MetalPartsDebrisSystem.CreateDebris(Origin, velocity, (float)rnd.NextDouble() * 0.02f, (((float)rnd.NextDouble() * 0.1f + 0.95f) * sizeFactor), 0.008f + ((float)(rnd.NextDouble() * 0.004f)), MathHelper.ToRadians(rnd.Next(360)), (float)rnd.NextDouble() * 0.02f, true);
            }
            // Next(10) gives 0 to 9 spark trails. A variation of 32 on Up makes their directions
            // close to random.
            int sparks = rnd.Next(10);
            for (int i = 0; i < sparks; i++)
                activeSequences.Add(new Sequence(SequenceType.SparkTrail, Origin,
                    RndDirVariation(Vector3.Up, 32) * (3 + (float)rnd.NextDouble() * 5)));
        }

        /// <summary>
        /// Everything scales with halfwidth / 30. Example: a half width of 30 gives 24 mini-star
        /// sequences (7 particles each, 168 in all) and 16 splats moving at 10.5 to 13.5. A half
        /// width of 1 truncates both counts to 0, leaving only the score stars.
        /// </summary>
        public void CreateEnemyParticleExplosion(Vector3 Origin, int playerIndex, int score, int halfwidth)
        {
            PlayerStarEffect(Origin, playerIndex, score);
            float sizeFactor = (float)halfwidth / 30f;
            int sparks = (int)(sizeFactor * 24);
            for (int i = 0; i < sparks; i++)
                activeSequences.Add(new Sequence(SequenceType.EnemyParticleExplosion, Origin,
                    RndDirVariation(Vector3.Up, 64) * (3 + (float)rnd.NextDouble() * (6 * sizeFactor))));

            int splatCount = (int)(sizeFactor * 16);
            for (int i = 0; i < splatCount; i++)
                screen.particleEffectManager.AdditiveParticleSystem.CreateParticle
                    (ParticleBehavior.ExplosionCore, Origin, RndSphereVelocity(halfwidth * 0.35f, halfwidth * 0.45f), 0.04f, 30, 1, PTile0[(int)TexLookup.Sparkle01_BigSplat]);
        }


        /// <summary>
        /// Emits one fire particle and one smoke particle per call. scale multiplies the fifth
        /// argument of each, 12 for fire and 8 for smoke.
        /// </summary>
        public void CreateFire(Vector3 position, float scale)
        {
            AdditiveParticleSystem.CreateParticle(ParticleBehavior.Fire, position, RndSphereVelocity(1, 1.5f), 0.07f, 12 * scale, 1, PTile0[(int)TexLookup.ExplosionCore]);
            NormalParticleSystem.CreateParticle(ParticleBehavior.RocketSmoke, position, RndSphereVelocity(1, 1.5f), 0.06f, 8 * scale, 1, PTile0[(int)TexLookup.DarkSmoke]);
        }

        /// <summary>
        /// Always 32 gold stars, sent in random directions at speeds of 4 to 6.
        /// </summary>
        public void CreatePlayerGoldStarRain(Vector3 Origin)
        {
            for (int i = 0; i < 32; i++)
                NormalParticleSystem.CreateParticle(
                    ParticleBehavior.ScoreStar, Origin, RndSphereVelocity(4, 6), 0.008f, 28, 1, PTile0[(int)TexLookup.ScoreStarGold]);
        }


        /// <summary>
        /// Same structure as Create_LaserHit but with more fragments (8 and 5 instead of 6 and 3)
        /// and the enemy red cell, plus 0 to 3 spark trails.
        /// </summary>
        public void Create_E01_RedLaserHit(Vector3 Origin, Vector3 Direction)
        {
            Direction.Normalize();
            float coeff = 0.3f + (float)rnd.NextDouble();
            for (int i = 0; i < 8; i++)
            {
                Vector3 vel = RndDirVariation(Direction, 3.9f) * (i * 0.5f + (float)rnd.NextDouble() * 1.2f) * coeff;

                AdditiveParticleSystem.CreateParticle(
                    ParticleBehavior.LaserHit, Origin, vel, 0.05f, 25, 1, PTile0[(int)TexLookup.E_RedLaserHit]);
            }

            for (int i = 0; i < 5; i++)
            {
                Vector3 vel = RndDirVariation(Direction, 64) * (3 + (float)rnd.NextDouble() * 2) * coeff;

                AdditiveParticleSystem.CreateParticle(
                        ParticleBehavior.LaserHit, Origin, vel, 0.05f, 20, 1, PTile0[(int)TexLookup.E_RedLaserHit]);
            }

            int count = rnd.Next(8);
            for (int i = 4; i < count; i++)
                activeSequences.Add(new Sequence(SequenceType.SparkTrail, Origin, RndDirVariation(Direction, 64) * (1 + (float)rnd.NextDouble() * 5)));
        }
        /// <summary>
        /// similar to laser hit
        /// </summary>
        public void Create_E03_YellowArchLaserHit(Vector3 Origin, Vector3 Direction)
        {
            // Matches Create_E01_RedLaserHit except for the yellow cell and the lack of spark
            // trails.
            Direction.Normalize();
            float coeff = 0.3f + (float)rnd.NextDouble();
            for (int i = 0; i < 8; i++)
            {
                Vector3 vel = RndDirVariation(Direction, 3.9f) * (i * 0.5f + (float)rnd.NextDouble() * 1.2f) * coeff;
                AdditiveParticleSystem.CreateParticle(
                    ParticleBehavior.LaserHit, Origin, vel, 0.05f, 25, 1, PTile0[(int)TexLookup.E_YellowBlasterHit]);
            }

            for (int i = 0; i < 5; i++)
            {
                Vector3 vel = RndDirVariation(Direction, 64) * (3 + (float)rnd.NextDouble() * 2) * coeff;

                AdditiveParticleSystem.CreateParticle(
                        ParticleBehavior.LaserHit, Origin, vel, 0.05f, 20, 1, PTile0[(int)TexLookup.E_YellowBlasterHit]);
            }
        }

        /// <summary>
        /// Queues a single player-style GaussHit sequence, so 9 particles in all, at a speed of
        /// (0.4 to 2.2) times coef. It also adds 0 to 3 spark trails.
        /// </summary>
        public void Create_E04_SniperGaussHit(Vector3 Origin, Vector3 Direction)
        {
            Direction.Normalize();

            float coef = 0.3f + (float)rnd.NextDouble();

            Vector3 vel = RndDirVariation(Direction, 5.5f) * (0.4f + (float)rnd.NextDouble() * 1.8f) * coef;

            activeSequences.Add(new Sequence(SequenceType.GaussHit, Origin, vel));


            int count = rnd.Next(8);
            for (int i = 4; i < count; i++)
                activeSequences.Add(new Sequence(SequenceType.SparkTrail, Origin, RndDirVariation(Direction, 64) * (1 + (float)rnd.NextDouble() * 5)));
        }

        /// <summary>
        /// Queues 1 or 2 E_GaussHit sequences (red cell, 9 particles each) and 0 to 5 spark trails.
        /// </summary>
        public void Create_E05_GaussHit(Vector3 Origin, Vector3 Direction)
        {
            Direction.Normalize();
            int count = rnd.Next(2) + 1;
            for (int i = 0; i < count; i++)
            {
                float coef = 0.3f + (float)rnd.NextDouble();
                Vector3 vel = RndDirVariation(Direction, 5.5f) * (0.4f + (float)rnd.NextDouble() * 1.8f) * coef;

                activeSequences.Add(new Sequence(SequenceType.E_GaussHit, Origin, vel));
            }

            count = rnd.Next(10);
            for (int i = 4; i < count; i++)
                activeSequences.Add(new Sequence(SequenceType.SparkTrail, Origin, RndDirVariation(Direction, 64) * (1 + (float)rnd.NextDouble() * 5)));
        }


        /// <summary>
        /// Shows a blaster-style hit, then fires a ring of secondary projectiles owned by shooter.
        /// Direction only affects the particle spray.
        /// </summary>
        public void Create_E09_BigYellowBlasterHit(Character shooter, Vector3 Origin, Vector3 Direction)
        {
            float coeff = 0.3f + (float)rnd.NextDouble();
            Vector3 vel = RndDirVariation(Direction, 0.15f) * (float)rnd.NextDouble() * 1.2f * coeff;
            AdditiveParticleSystem.CreateParticle(
                   ParticleBehavior.BlasterHit, Origin, vel, 0.017f, 25, 1, PTile0[(int)TexLookup.E_YellowBlasterHit]);

            for (int i = 0; i < 6; i++)
            {
                vel = RndDirVariation(Direction, 64) * (3 + (float)rnd.NextDouble() * 2.5f) * coeff;

                AdditiveParticleSystem.CreateParticle(
                        ParticleBehavior.LaserHit, Origin, vel, 0.05f, 12, 1, PTile0[(int)TexLookup.E_YellowBlasterHit]);
            }


            // The 8 projectiles are spread evenly around a full turn: projectile i aims at i/8 *
            // 2π + 0.001 radians, so i = 0 aims at 0.001 and i = 2 at π/2 + 0.001. Damage and
            // range come from the E03_YellowArchLaser weapon entry.
            int count = 8;
            for (int i = 0; i < count; i++)
            {
                screen.ProjectilesManager.SpawnProjectile(shooter, ProjectileManager.ProjectileType.E03_YellowArchLaser, Weapon.Attr[(int)Weapon.WeaponType.E03_YellowArchLaser].Damage, Origin, Oak.AngleToV2(((i / (float)(count)) * MathHelper.TwoPi) + 0.001f), Weapon.Attr[(int)Weapon.WeaponType.E03_YellowArchLaser].Range);
            }
        }

        /// <summary>
        /// Like Create_E05_GaussHit but with 1 to 4 E_GaussHit sequences and 0 to 7 spark trails
        /// from Next(12).
        /// </summary>
        public void Create_E11_4GaussHit(Vector3 Origin, Vector3 Direction)
        {
            Direction.Normalize();
            int count = rnd.Next(4) + 1;
            for (int i = 0; i < count; i++)
            {
                float coef = 0.3f + (float)rnd.NextDouble();
                Vector3 vel = RndDirVariation(Direction, 5.5f) * (0.4f + (float)rnd.NextDouble() * 1.8f) * coef;

                activeSequences.Add(new Sequence(SequenceType.E_GaussHit, Origin, vel));
            }

            count = rnd.Next(12);
            for (int i = 4; i < count; i++)
                activeSequences.Add(new Sequence(SequenceType.SparkTrail, Origin, RndDirVariation(Direction, 64) * (1 + (float)rnd.NextDouble() * 5)));
        }

        /// <summary>
        /// Red variant of the blaster hit. The central particle's fifth argument is 28, and there
        /// are 5 fragments using the red hit cell.
        /// </summary>
        public void Create_E12_RedBlasterHit(Vector3 Origin, Vector3 Direction)
        {
            float coeff = 0.3f + (float)rnd.NextDouble();
            Vector3 vel = RndDirVariation(Direction, 0.15f) * (float)rnd.NextDouble() * 0.9f * coeff;
            AdditiveParticleSystem.CreateParticle(
                   ParticleBehavior.BlasterHit, Origin, vel, 0.017f, 28, 1, PTile0[(int)TexLookup.E_RedLaserHit]);

            for (int i = 0; i < 5; i++)
            {
                vel = RndDirVariation(Direction, 64) * (3 + (float)rnd.NextDouble() * 2) * coeff;

                AdditiveParticleSystem.CreateParticle(
                        ParticleBehavior.LaserHit, Origin, vel, 0.05f, 15, 1, PTile0[(int)TexLookup.E_RedLaserHit]);
            }
        }


        /// <summary>
        /// Places 36 stationary particles on a horizontal ring, raised 48 units above Origin. The
        /// ring's radius is the length of the vector Oak.AngleToV2 returns.
        /// </summary>
        public void Create_ActivatePlayerShield(Vector3 Origin)
        {
            int count = 36;
            for (int i = 0; i < count; i++)
            {
                Vector2 v2 = Oak.AngleToV2(((float)i / (float)(count + 1)) * MathHelper.TwoPi);
                AdditiveParticleSystem.CreateParticle(
                    ParticleBehavior.TeleportRing, Origin + new Vector3(v2.X, 48, v2.Y), Vector3.Zero, 0.05f, 32, 1, PTile0[(int)TexLookup.Spark]);
            }
        }

        /// <summary>
        /// Both ends are moved to height 20. These are struct parameters, so the caller's vectors
        /// keep their Y.
        /// </summary>
        public void CreateTeleportEffect(Vector3 StartPosition, Vector3 EndPosition)
        {
            StartPosition.Y = 20f;
            EndPosition.Y = 20f;
            float size = 20f;

            for (int i = 0; i < 36; i++)
            {
                // The speed is exactly 6 before Y is cleared. Clearing Y afterward keeps the ring
                // flat and can leave some particles slower than 6.
                Vector3 velocity = RndSphereVelocity(6, 6);
                velocity.Y = 0;
                AdditiveParticleSystem.CreateParticle(ParticleBehavior.TeleportRing, EndPosition, velocity, 0.08f, size, 1, PTile0[(int)TexLookup.TeleportRing]);
            }
            // One trail particle every 20 units, truncated. Example: a distance of 100 gives 5
            // points at t = 0, 0.2, ..., 0.8. The end point is left to the ring, and distances
            // under 20 give no trail.
            int steps = (int)(Vector3.Distance(StartPosition, EndPosition) / size);
            for (int i = 0; i < steps; i++)
            {
                Vector3 point = Vector3.Lerp(StartPosition, EndPosition, i / (float)steps);
                AdditiveParticleSystem.CreateParticle(ParticleBehavior.TeleportRing, point, Vector3.Zero, 0.05f, size, 1, PTile0[(int)TexLookup.TeleportRing]);
            }
        }


        /// <summary>
        /// Same layout as CreateTeleportEffect, but it keeps the heights of both points and uses
        /// the big splat cell.
        /// </summary>
        public void DeathAttackEffect(Vector3 Origin, Vector3 Target)
        {

            float size = 20f;

            for (int i = 0; i < 36; i++)
            {
                Vector3 velocity = RndSphereVelocity(6, 6);
                velocity.Y = 0;
                AdditiveParticleSystem.CreateParticle(ParticleBehavior.TeleportRing, Target, velocity, 0.08f, size, 1, PTile0[(int)TexLookup.Sparkle01_BigSplat]);
            }
            int steps = (int)(Vector3.Distance(Origin, Target) / size);
            for (int i = 0; i < steps; i++)
            {
                Vector3 point = Vector3.Lerp(Origin, Target, i / (float)steps);
                AdditiveParticleSystem.CreateParticle(ParticleBehavior.TeleportRing, point, Vector3.Zero, 0.05f, size, 1, PTile0[(int)TexLookup.Sparkle01_BigSplat]);
            }
        }

        /// <summary>
        /// A single stationary particle at Origin. Any motion comes from the PickupEffect behavior.
        /// </summary>
        public void PickupEffect(Vector3 Origin)
        {
            AdditiveParticleSystem.CreateParticle(ParticleBehavior.PickupEffect,
                Origin, Vector3.Zero, 0.03f, 32, 1, PTile0[(int)TexLookup.Sparkle02_HollowStar]);
        }

        #region 2d particle effects
        /// <summary>
        /// Sends 30 gold particles from the interface star toward the center of the title-safe
        /// area. Each direction is turned by a random angle in ±25°, and speeds range from 1 to 5.
        /// </summary>
        public void Create2D_PlayerGoldStarEffect(Vector2 StarInterfacePosition)
        {
            for (int i = 0; i < 30; i++)
            {
                Vector2 center = 
                    new Vector2(screenManager.GraphicsDevice.Viewport.TitleSafeArea.Center.X, 
                    screenManager.GraphicsDevice.Viewport.TitleSafeArea.Center.Y);
                float rotation = MathHelper.Lerp(-MathHelper.ToRadians(25), MathHelper.ToRadians(25),
                    (float)screen.rnd.NextDouble());
                // Rotating the offset before normalizing keeps every particle aimed roughly at the
                // center. Only its direction is kept, so the distance to the center does not
                // change the speed.
                Vector2 dir = Vector2.Transform(center - StarInterfacePosition, Matrix.CreateRotationZ(rotation));
                dir.Normalize();
                particleSystem2D.CreateParticle(StarInterfacePosition, dir * (1 + (float)(rnd.NextDouble() * 4)),
                    0.01f + (float)(rnd.NextDouble()) * 0.01f, 0.2f,
                    new Rectangle(1796, 1988, 56, 56), Color.Gold, (float)(screen.rnd.NextDouble() * Math.PI * 2),
                    new Vector2(0, 0.003f), 0.005f);
            }
        }
        /// <summary>
        /// Covers the health bar with a grid of particles every 20 pixels across and 5 down. Each
        /// one moves away from the bar's center at a speed below 4. Example: a 200 × 20 bar gives
        /// 10 × 4 = 40 particles.
        /// </summary>
        public void Create2D_HealthGained()
        {
            Vector2 Pos = new Vector2(screen.GlobalHealthBar.Left, screen.GlobalHealthBar.Top);
            Vector2 Dim = new Vector2(screen.GlobalHealthBar.Width, screen.GlobalHealthBar.Height);
            float scale = 0.5f;
            float increX = 20;
            float increY = 5;
            Vector2 healthBarCenter = Pos + (Dim * 0.5f);

            for (float y = Pos.Y; y < Pos.Y + Dim.Y; y += increY)
                for (float x = Pos.X; x < Pos.X + Dim.X; x += increX)                
                    particleSystem2D.CreateParticle(new Vector2(x, y), 
                        Vector2.Normalize(new Vector2(x,y) - healthBarCenter) * ((float)rnd.NextDouble() * 4), (float)rnd.NextDouble() * 0.02f + 0.01f, scale,
                        new Rectangle(1860,1988,56,56), new Color((byte)200, (byte)0, (byte)0), (float)(rnd.NextDouble() * Math.PI * 2),
                        new Vector2(0,0), 0.003f);
        }
        /// <summary>
        /// For each point of cost, emits a moving star and a stationary one 8 pixels to its right,
        /// both stacked 15 pixels apart below the interface position. Example: with 3 stars left
        /// and a cost of 2, the offsets are 60 and 75.
        /// </summary>
        public void Create2D_BuyReloadEffect(Vector2 StarInterfacePosition, int starsLeftAfterBuy, int cost)
        {
            for (int i = 0; i < cost; i++)
            {
                Vector2 center =
                    new Vector2(screenManager.GraphicsDevice.Viewport.TitleSafeArea.Center.X,
                    screenManager.GraphicsDevice.Viewport.TitleSafeArea.Center.Y);
                // A narrower ±10° spread than the gold star effect keeps the spent stars moving
                // together toward the screen center.
                float rotation = MathHelper.Lerp(-MathHelper.ToRadians(10), MathHelper.ToRadians(10),
                    (float)screen.rnd.NextDouble());
                Vector2 dir = Vector2.Transform(center - StarInterfacePosition, Matrix.CreateRotationZ(rotation));
                dir.Normalize();
                particleSystem2D.CreateParticle(StarInterfacePosition + new Vector2(0, (starsLeftAfterBuy + 1 + i) * 15), dir * (1 + (float)(rnd.NextDouble() * 4)),
                    0.01f + (float)(rnd.NextDouble()) * 0.01f, 0.2f,
                    new Rectangle(1796, 1988, 56, 56), Color.Gold, (float)(screen.rnd.NextDouble() * Math.PI * 2),
                    new Vector2(0, 0.003f), 0.005f);
                particleSystem2D.CreateParticle(StarInterfacePosition + new Vector2(8, (starsLeftAfterBuy + 1 + i) * 15), Vector2.Zero,
                    0.007f, 0.2f,
                    new Rectangle(1540, 1988, 56, 56), Color.Gold, 0,
                    Vector2.Zero, 0.01f);
            }
        }
        #endregion


    }


}
