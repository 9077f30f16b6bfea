// Stand-in for XNA Game Studio 3.1: GraphicsDeviceManager (makes the stand-in device; nothing is drawn).
using System;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework
{
    public class GraphicsDeviceInformation
    {
        public PresentationParameters PresentationParameters { get; set; }
    }

    public class PreparingDeviceSettingsEventArgs : EventArgs
    {
        internal PreparingDeviceSettingsEventArgs(GraphicsDeviceInformation information)
        {
            GraphicsDeviceInformation = information;
        }

        public GraphicsDeviceInformation GraphicsDeviceInformation { get; private set; }
    }

    public class GraphicsDeviceManager
    {
        public GraphicsDeviceManager(Game game)
        {
            PreferredBackBufferWidth = 800;
            PreferredBackBufferHeight = 600;
            game.GraphicsDeviceManager = this;
        }

        public event EventHandler<PreparingDeviceSettingsEventArgs> PreparingDeviceSettings;

        public GraphicsDevice GraphicsDevice { get; private set; }

        public int PreferredBackBufferWidth { get; set; }

        public int PreferredBackBufferHeight { get; set; }

        public DepthFormat PreferredDepthStencilFormat { get; set; }

        public bool PreferMultiSampling { get; set; }

        /// <summary>
        /// Only the preferred width and height reach the device; unlike XNA,
        /// PreferredDepthStencilFormat and PreferMultiSampling are ignored, and the depth buffer is
        /// always Depth24Stencil8.
        /// </summary>
        internal void CreateDevice()
        {
            PresentationParameters pp = new PresentationParameters();
            pp.BackBufferWidth = PreferredBackBufferWidth;
            pp.BackBufferHeight = PreferredBackBufferHeight;
            GraphicsDeviceInformation information = new GraphicsDeviceInformation();
            information.PresentationParameters = pp;
            if (PreparingDeviceSettings != null)
                PreparingDeviceSettings(this, new PreparingDeviceSettingsEventArgs(information));
            GraphicsDevice = new GraphicsDevice(information.PresentationParameters);
        }
    }
}
