/*
 * Simulates short-lived debris pieces on the CPU and gives each piece its own reserved instance in
 * a shared model collection. CreateDebris reserves an instance and queues a piece. Each Update
 * call moves every piece one step with drag, gravity, collision through the screen and a ground
 * bounce. It then writes a new world matrix into the piece's instance and frees the piece once its
 * age reaches 1. Draw only forwards to the collection, so Update must run first for the matrices
 * to be current.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PhysCoop
{
    public class DebrisSystem
    {
        /// <summary>
        /// Per-piece state: Velocity holds the two ground-plane axes (world X and Z) and
        /// VerticalSpeed holds world Y. Because this is a struct, every change must be written back
        /// into the list.
        /// </summary>
        public struct CPUDebris
        {
            public int ModelIndex;
            public Vector2 Velocity;
            public float VerticalSpeed;
            public Vector3 Position;
            public float Facing;
            public float FacingSpin;
            public float TotalDirectionalRotation;
            public float DirectionalRotation;
            public float Scale;
            public float Age;
            public float TimeStep;
            public bool Burn;
        }

        private GameplayScreen screen;
        private InstancedCPUModelCollection models;

        /// <summary>
        /// Half the side of the square box placed around each piece for the screen's movement
        /// check.
        /// </summary>
        private float HalfSizeAABB;
        /// <summary>
        /// Subtracted from VerticalSpeed once per update, in per-update units rather than per
        /// second.
        /// </summary>
        private float Gravity;
        private float BounceFactor;
        /// <summary>
        /// Multiplies both horizontal components once per update, so 0.95 keeps 95% of that speed
        /// each step.
        /// </summary>
        private float AirResistance;

        private string bounceSound;

        private List<CPUDebris> debrisList = new List<CPUDebris>(20);

        public DebrisSystem(Model[] modelVariations, GameplayScreen scr, float halfsizeAABB, float gravity, float bounceFactor, float airRes, string bounceSoundEffect)
        {
            this.screen = scr;
            models = new InstancedCPUModelCollection(modelVariations, scr, 30);
            HalfSizeAABB = halfsizeAABB;
            Gravity = gravity;
            BounceFactor = bounceFactor;
            AirResistance = airRes;
            bounceSound = bounceSoundEffect;
        }

        /// <summary>
        /// The 3D velocity is split: its Y goes to VerticalSpeed and its Z becomes Velocity.Y. The
        /// instance holds Identity until the first Update writes a real matrix.
        /// </summary>
        public void CreateDebris(Vector3 origin, Vector3 velocity, float directionalRotation, float scale, float timeStep, float facingAngle, float facingSpin, bool burn)
        {
            CPUDebris debris = new CPUDebris();
            debris.Age = 0;
            debris.TimeStep = timeStep;
            debris.Position.X = origin.X;
            debris.Position.Y = origin.Y;
            debris.Position.Z = origin.Z;
            debris.Velocity.X = velocity.X;
            debris.Velocity.Y = velocity.Z;
            debris.VerticalSpeed = velocity.Y;
            debris.Facing = facingAngle;
            debris.FacingSpin = facingSpin;
            debris.DirectionalRotation = directionalRotation;
            debris.Scale = scale;
            debris.ModelIndex = models.CreateReservedInstance(Matrix.Identity);
            debris.Burn = burn;
            debrisList.Add(debris);
        }
        public void Update()
        {
            Matrix scaleMat;
            Matrix facingMat;
            Matrix rotationMat;
            Matrix posMat;

            // Walks backwards so that RemoveAt(i) never shifts a piece that has not been visited
            // yet.
            for (int i = debrisList.Count - 1; i >= 0; i--)
            {
                CPUDebris debris = debrisList[i];

                // A burning piece spawns fire at its current position on every update, before it
                // moves.
                if (debris.Burn)
                    screen.particleEffectManager.CreateFire(debris.Position, debris.Scale);

                // Lifetime in updates is about 1 / TimeStep, so a TimeStep of 0.02 removes the
                // piece after about 50 updates.
                debris.Age += debris.TimeStep;

                debris.Velocity.X *= AirResistance;
                debris.Velocity.Y *= AirResistance;
                debris.VerticalSpeed -= Gravity;
                // Spin decays by 8% per update, so about 43% of it remains after 10 updates.
                debris.FacingSpin *= 0.92f;
                debris.Position.Y += debris.VerticalSpeed;

                // Position and Velocity are passed by ref, so the screen's movement check can
                // change both. The box is centered on the piece with half-size HalfSizeAABB.
                screen.MoveObject(ref debris.Position, new AABB2D(Oak.V3toV2(debris.Position) + new Vector2(-HalfSizeAABB, -HalfSizeAABB), Oak.V3toV2(debris.Position) + new Vector2(HalfSizeAABB, HalfSizeAABB)), ref debris.Velocity, BounceFactor, null);

                debris.TotalDirectionalRotation += debris.DirectionalRotation;
                debris.Facing += debris.FacingSpin;

                // Ground bounce: a VerticalSpeed of -2 with a BounceFactor of 0.5 becomes 1, and Y
                // is lifted to 0.1 so the piece restarts above ground. The sound plays only when
                // horizontal speed exceeds 1.5.
                if (debris.Position.Y < 0)
                {
                    if (debris.Velocity.Length() > 1.5f)
                        if (bounceSound != null)
                            screen.soundBank.PlayCue(bounceSound);
                    debris.VerticalSpeed *= -BounceFactor;
                    debris.Position.Y = 0.1f;
                }

                // Without this write-back, every change made to the struct copy would be lost.
                debrisList[i] = debris; //catch any changes we've made

                // Composes scale, then yaw, then a tumble about the axis perpendicular to both the
                // travel direction and world up, then translation, in XNA's row-vector order.
                scaleMat = Matrix.CreateScale(debris.Scale);
                facingMat = Matrix.CreateRotationY(debris.Facing);
                Matrix.Multiply(ref scaleMat, ref facingMat, out scaleMat);
                rotationMat = Matrix.CreateFromAxisAngle(Vector3.Cross(new Vector3(debris.Velocity.X, debris.VerticalSpeed, debris.Velocity.Y), Vector3.Up), debris.TotalDirectionalRotation);
                Matrix.Multiply(ref scaleMat, ref rotationMat, out scaleMat);
                posMat = Matrix.CreateTranslation(debris.Position);
                Matrix.Multiply(ref scaleMat, ref posMat, out scaleMat);
                models.UpdateReservedInstance(debris.ModelIndex, scaleMat);

                // The final matrix has already been written. The reserved instance is released
                // before the list entry is removed.
                if (debris.Age >= 1)
                {
                    models.DeleteReservedModel(debris.ModelIndex);
                    debrisList.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Draws every instance still reserved in the collection with the given effect and vertex
        /// declaration.
        /// </summary>
        public void Draw(Effect effect, VertexDeclaration declaration)
        {
            models.Draw(effect, declaration);
        }
    }
}
