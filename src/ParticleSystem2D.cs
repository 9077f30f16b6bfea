/*
 * Keeps a fixed pool of 2D sprite particles, each living for a normalized age from 0 to 1.
 * CreateParticle claims the first free slot. Update ages, moves, scales and fades each live
 * particle once per call, and Draw renders the live ones additively from one sprite sheet, each
 * centered on its own source rectangle.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PhysCoop
{
    public class ParticleSystem2D
    {
        /// <summary>
        /// Held by value in an array, so updates write through particles[i] directly; changing a
        /// copy in a local would not reach the pool.
        /// </summary>
        struct Particle
        {
            public bool IsActive;
            public float TimeStep;
            public float Age;
            public Vector2 Velocity;
            public Vector2 Position;
            public float Scale;
            public Rectangle TextureSource;
            public Color Color;
            public float Rotation;
            public Vector2 Forces;
            public float ScalePerStep;
            
        }

        int MAXPARTICLES;
        Particle[] particles;
        Texture2D texture;

        public ParticleSystem2D(int maxParticles, Texture2D spritesheet)
        {
            MAXPARTICLES = maxParticles;
            particles = new Particle[MAXPARTICLES];
            texture = spritesheet;
        }

        public void Update()
        {
            for(int i = 0; i < MAXPARTICLES; i++)
            {
                if(particles[i].IsActive)
                {
                    // Age is a fraction of lifetime, so a TimeStep of 0.05 retires the particle
                    // after about 20 updates, and a TimeStep of 0 keeps it alive forever.
                    particles[i].Age += particles[i].TimeStep;

                    if(particles[i].Age >= 1.0f)
                    {
                        particles[i].IsActive = false;
                        continue;
                    }

                    // Forces change velocity before velocity moves the position, both per Update
                    // call rather than per elapsed second.
                    particles[i].Velocity.X += particles[i].Forces.X;
                    particles[i].Velocity.Y += particles[i].Forces.Y;
                    particles[i].Position.X += particles[i].Velocity.X;
                    particles[i].Position.Y += particles[i].Velocity.Y;
                    particles[i].Scale += particles[i].ScalePerStep;

                    // Alpha ramps up over the first fifth of life and down over the rest. At age
                    // 0.1 it is 0.5 × 255 = 127 after truncation; at age 0.6 it is 1 − 0.4/0.8 =
                    // 0.5, also 127. RGB is left unchanged.
                    if (particles[i].Age <= 0.2f) particles[i].Color.A = (byte)((particles[i].Age / 0.2f) * 255);
                    else particles[i].Color.A = (byte)((1 - ((particles[i].Age-0.2f) / 0.8f)) * 255);
                }
            }
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            // Opens and closes its own batch, so the caller must not have a Begin pending on the
            // same SpriteBatch.
            spriteBatch.Begin(SpriteBlendMode.Additive, SpriteSortMode.Deferred, SaveStateMode.None);

            for (int i = 0; i < MAXPARTICLES; i++)
            {
                if( particles[i].IsActive)
                spriteBatch.Draw(texture, particles[i].Position, particles[i].TextureSource, particles[i].Color, particles[i].Rotation,
                    new Vector2(particles[i].TextureSource.Width * 0.5f, particles[i].TextureSource.Height * 0.5f), particles[i].Scale, SpriteEffects.None, 0);
            }

            spriteBatch.End();
        }

        public void CreateParticle(Vector2 initialPosition, Vector2 initialVelocity, float timeStep, float initialScale, Rectangle textureRect, Color color, float startRotation, Vector2 forces, float scalePerStep)
        {
            // Linear scan for the first inactive slot; when every slot is active, the new particle
            // is dropped with no signal.
            for (int i = 0; i < MAXPARTICLES; i++)
            {
                if (particles[i].IsActive == true)
                    continue;

                particles[i].IsActive = true;

                particles[i].Position.X = initialPosition.X;
                particles[i].Position.Y = initialPosition.Y;
                particles[i].Velocity.X = initialVelocity.X;
                particles[i].Velocity.Y = initialVelocity.Y;
                particles[i].Age = 0;
                particles[i].TimeStep = timeStep;
                particles[i].Scale = initialScale;
                particles[i].TextureSource.X = textureRect.X;
                particles[i].TextureSource.Y = textureRect.Y;
                particles[i].TextureSource.Width = textureRect.Width;
                particles[i].TextureSource.Height = textureRect.Height;
                // Until the next Update, the particle draws with this color's own alpha.
                particles[i].Color = color;
                particles[i].Rotation = startRotation;
                particles[i].Forces.X = forces.X;
                particles[i].Forces.Y = forces.Y;
                particles[i].ScalePerStep = scalePerStep;
                break;
            }
        }

    }


}
