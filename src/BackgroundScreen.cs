/*
 * Draws an animated menu backdrop: a full-screen background texture that fades with the screen
 * transition, then four player models, their weapons and a machine model, arranged around the
 * origin under a slowly orbiting camera. The constructor fixes the projection and the four
 * placements, Update advances the camera and rebuilds the combined view-projection matrix, and
 * Draw uses that matrix for two translucent passes over the same models, one filled and one
 * wireframe. Draw resets device state before the 3D passes and puts fill mode, depth bias,
 * blending and depth writes back afterwards.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PhysCoop
{
    class BackgroundScreen : GameScreen
    {
        /// <summary>
        /// View and ViewProjection are rebuilt on every Update; Draw only reads ViewProjection, so
        /// Update must run before the first Draw.
        /// </summary>
        Matrix View;
        Matrix Projection;
        Matrix ViewProjection;

        /// <summary>
        /// One world matrix per player slot, fixed in the constructor; slot i also selects weapon
        /// WpnRef[i].
        /// </summary>
        Matrix[] PlayerTransforms = new Matrix[4];
        /// <summary>
        /// Refilled from ScreenManager.GGRes at the start of every Draw, so it holds no state
        /// between frames.
        /// </summary>
        Model[] WpnRef = new Model[4];

        Vector3 CamStart;
        Vector3 CamPosition;
        Vector3 CamTarget;
        float CamRotation;

        public BackgroundScreen()
        {
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);

            Projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4,
                                PhysCoop.graphics.GraphicsDevice.Viewport.AspectRatio, 0.1f, 2000f);

            // Slot i is turned i * 90 degrees about Y and pushed 108.5 units along its rotated
            // Backward axis; for i = 1, CreateRotationY(90°) maps (0,0,1) to (1,0,0), giving a
            // position of (108.5, 0, 0).
            for (int i = 0; i < 4; i++)
            {
                Matrix rot = Matrix.CreateRotationY(MathHelper.ToRadians(i * 90));
                PlayerTransforms[i] = rot *
                    Matrix.CreateTranslation(Vector3.Normalize(
                        Vector3.Transform(Vector3.Backward, rot)) * 108.5f);
            }

            // The camera orbits at height 128 and 400 units from the Y axis, always looking at a
            // point 32 units above the origin.
            CamStart = new Vector3(0, 128, -400);
            CamTarget = new Vector3(0, 32, 0);
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // The step uses the game's fixed target frame time, not the measured gameTime, so it
            // is the same on every update; at 16 ms it adds 16 / 10000 * 2π ≈ 0.01 radians, one
            // full turn every 625 updates.
            CamRotation += ((float)ScreenManager.Game.TargetElapsedTime.Milliseconds / 10000 * MathHelper.TwoPi);

            CamPosition = Vector3.Transform(CamStart,Matrix.CreateRotationY(CamRotation));

            View = Matrix.CreateLookAt(CamPosition, CamTarget, Vector3.Up);

            ViewProjection = View * Projection;

            // False is passed for coveredByOtherScreen whatever the caller says, so the base class
            // never treats this backdrop as covered.
            base.Update(gameTime, otherScreenHasFocus, false);
        }

        public override void Draw(GameTime gameTime)
        {
            SpriteBatch sb = ScreenManager.SpriteBatch;
            Viewport vp = ScreenManager.GraphicsDevice.Viewport;
            Rectangle vpr = new Rectangle(0, 0, vp.Width, vp.Height);

            // Tinting the opaque texture with equal RGB values of TransitionAlpha darkens it
            // toward black rather than making it transparent.
            byte alpha = TransitionAlpha;

            sb.Begin(SpriteBlendMode.None);

            sb.Draw(ScreenManager.GameBackgroundTexture, vpr, new Color(alpha, alpha, alpha));

            sb.End();

            WpnRef[0] = ScreenManager.GGRes.m_player_machinegun;
            WpnRef[1] = ScreenManager.GGRes.m_player_rocketlauncher;
            WpnRef[2] = ScreenManager.GGRes.m_player_lasergun;
            WpnRef[3] = ScreenManager.GGRes.m_player_gaussgun;

            // This must come before the blend settings below, because it switches alpha blending
            // off and resets the blend factors.
            Restore_BACKGROUND_3DSettings();

            ScreenManager.GGRes.BackgroundEffect.Parameters["ViewProjection"].SetValue(ViewProjection);

            Vector4 WireCol = new Vector4(0.28f, 0.35f, 0.28f, 0.5f);
            Vector4 SolidCol = new Vector4(0.21f, 0.24f, 0.21f, 0.2f);
            float depthbias = 0.00001f;

            ScreenManager.GGRes.BackgroundEffect.Parameters["Color"].SetValue(WireCol);
            ScreenManager.GraphicsDevice.RenderState.AlphaBlendEnable = true;
            // Depth testing stays on from the reset, but depth writes are off so overlapping
            // translucent surfaces do not hide each other.
            ScreenManager.GraphicsDevice.RenderState.DepthBufferWriteEnable = false;
            ScreenManager.GraphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
            ScreenManager.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;

            for (int i = 0; i < 4; i++)
            {
                DrawSolidModel(ScreenManager.GGRes.m_player, PlayerTransforms[i]);
                DrawSolidModel(WpnRef[i], PlayerTransforms[i]);
                DrawSolidModel(ScreenManager.GGRes.BackgroundMachine, PlayerTransforms[i]);
            }
            ScreenManager.GraphicsDevice.RenderState.FillMode = FillMode.WireFrame;
            // A small depth bias is applied while the wireframe pass is drawn over the filled
            // surfaces it shares with the previous pass.
            ScreenManager.GraphicsDevice.RenderState.DepthBias = depthbias;
            ScreenManager.GGRes.BackgroundEffect.Parameters["Color"].SetValue(SolidCol);

            for (int i = 0; i < 4; i++)
            {
                DrawWireModel(ScreenManager.GGRes.m_player, PlayerTransforms[i]);
                DrawWireModel(WpnRef[i], PlayerTransforms[i]);
                DrawWireModel(ScreenManager.GGRes.BackgroundMachine, PlayerTransforms[i]);
            }


            // Fill mode, depth bias, blending and depth writes are put back so later drawing
            // starts from solid, opaque, depth-writing state.
            ScreenManager.GraphicsDevice.RenderState.FillMode = FillMode.Solid;
            ScreenManager.GraphicsDevice.RenderState.DepthBias = 0f;

            ScreenManager.GraphicsDevice.RenderState.AlphaBlendEnable = false;
            ScreenManager.GraphicsDevice.RenderState.DepthBufferWriteEnable = true;
        }

        /// <summary>
        /// Sets the world matrix, then puts BackgroundEffect on the first part of the first mesh
        /// and draws that mesh only, so the model needs at least one mesh with one part; the fill
        /// mode set by Draw decides whether it comes out filled or wireframe.
        /// </summary>
        void DrawSolidModel(Model model, Matrix world)
        {
            ScreenManager.GGRes.BackgroundEffect.Parameters["World"].SetValue(world);
            model.Meshes[0].MeshParts[0].Effect = ScreenManager.GGRes.BackgroundEffect;
            model.Meshes[0].Draw();
        }

        /// <summary>
        /// Same steps as DrawSolidModel; its wireframe look comes only from the fill mode Draw sets
        /// before calling it.
        /// </summary>
        void DrawWireModel(Model model, Matrix world)
        {
            ScreenManager.GGRes.BackgroundEffect.Parameters["World"].SetValue(world);
            model.Meshes[0].MeshParts[0].Effect = ScreenManager.GGRes.BackgroundEffect;
            model.Meshes[0].Draw();
        }


        /// <summary>
        /// reset settings used for 3D drawing
        /// to protect 2D drawing from being screwed up because of incorrect settings
        /// </summary>
        void Restore_BACKGROUND_3DSettings()
        {
            // Puts render state back to opaque, depth-tested drawing with alpha blending and alpha
            // testing off.
            PhysCoop.graphics.GraphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;

            PhysCoop.graphics.GraphicsDevice.RenderState.DepthBufferEnable = true;
            PhysCoop.graphics.GraphicsDevice.RenderState.AlphaBlendEnable = false;
            PhysCoop.graphics.GraphicsDevice.RenderState.AlphaBlendOperation = BlendFunction.Add;
            PhysCoop.graphics.GraphicsDevice.RenderState.SourceBlend = Blend.One;
            PhysCoop.graphics.GraphicsDevice.RenderState.DestinationBlend = Blend.Zero;
            PhysCoop.graphics.GraphicsDevice.RenderState.SeparateAlphaBlendEnabled = false;
            PhysCoop.graphics.GraphicsDevice.RenderState.AlphaTestEnable = false;
            PhysCoop.graphics.GraphicsDevice.RenderState.AlphaFunction = CompareFunction.Always;
            PhysCoop.graphics.GraphicsDevice.RenderState.ReferenceAlpha = 0;


            // Sampler 0 wraps texture coordinates and filters anisotropically, capped at 4 or the
            // device maximum, whichever is lower.
            PhysCoop.graphics.GraphicsDevice.SamplerStates[0].AddressU = TextureAddressMode.Wrap;
            PhysCoop.graphics.GraphicsDevice.SamplerStates[0].AddressV = TextureAddressMode.Wrap;
            PhysCoop.graphics.GraphicsDevice.SamplerStates[0].MagFilter = TextureFilter.Linear;
            PhysCoop.graphics.GraphicsDevice.SamplerStates[0].MinFilter = TextureFilter.Anisotropic;
            PhysCoop.graphics.GraphicsDevice.SamplerStates[0].MipFilter = TextureFilter.Linear;
            PhysCoop.graphics.GraphicsDevice.SamplerStates[0].MipMapLevelOfDetailBias = 0;
            PhysCoop.graphics.GraphicsDevice.SamplerStates[0].MaxMipLevel = 0;
            PhysCoop.graphics.GraphicsDevice.SamplerStates[0].MaxAnisotropy =
                                                System.Math.Min(4, PhysCoop.graphics.GraphicsDevice.GraphicsDeviceCapabilities.MaxAnisotropy);
        }
    }
}
