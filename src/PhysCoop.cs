using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace PhysCoop
{
  /// <summary>
  /// This is the main type for your game
  /// </summary>
  public class PhysCoop : Microsoft.Xna.Framework.Game
  {
    public static GraphicsDeviceManager graphics;
    ScreenManager screenManager;

    public PhysCoop()
    {
      Content.RootDirectory = "Content";

      // Must be created in the constructor so the settings below apply before the device exists.
      graphics = new GraphicsDeviceManager(this);
      //mixes stencil and depth buffer
      graphics.PreferredDepthStencilFormat = DepthFormat.Depth24Stencil8;
      graphics.PreferredBackBufferWidth = 1280;
      graphics.PreferredBackBufferHeight = 720;
      // Only a request; the PreparingDeviceSettings handler picks the actual sample count.
      graphics.PreferMultiSampling = true;
      graphics.PreparingDeviceSettings +=
                new EventHandler<PreparingDeviceSettingsEventArgs>(
                    graphics_PreparingDeviceSettings);

      screenManager = new ScreenManager(this);
      // ScreenManager is added before GamerServicesComponent, so it updates first.
      Components.Add(screenManager);
      Components.Add(new GamerServicesComponent(this));
      
    }

    /// <summary>
    /// Draws the game from background to foreground.
    /// </summary>
    /// <param name="gameTime">Provides a snapshot of timing values.</param>
    protected override void Draw(GameTime gameTime)
    {
        graphics.GraphicsDevice.Clear(Color.Black);

        base.Draw(gameTime);
    }

    void graphics_PreparingDeviceSettings(object sender, PreparingDeviceSettingsEventArgs e)
    {
        PresentationParameters pp = e.GraphicsDeviceInformation.PresentationParameters;

        pp.MultiSampleQuality = 0;
        // Forces 4x multisampling at quality level 0 whatever the default choice was.
        pp.MultiSampleType = MultiSampleType.FourSamples;
    }
  }

    #region Entry Point

    /// <summary>
    /// The main entry point for the application.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            // Disposing the game releases the graphics device when Run returns.
            using (PhysCoop game = new PhysCoop())
            {
                game.Run();
            }
        }
    }

    #endregion
}
