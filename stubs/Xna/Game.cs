// Stand-in for XNA Game Studio 3.1: Microsoft.Xna.Framework.Game (fixed-step loop, input script from standard input,
// the screen's text printed when it changes).
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework
{
    public class GameServiceContainer : IServiceProvider
    {
        readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

        public object GetService(Type serviceType)
        {
            object service;
            services.TryGetValue(serviceType, out service);
            return service;
        }
    }

    public class Game : IDisposable
    {
        TimeSpan totalGameTime = TimeSpan.Zero;

        public Game()
        {
            Components = new GameComponentCollection(this);
            Services = new GameServiceContainer();
            Content = new ContentManager(Services);
            TargetElapsedTime = TimeSpan.FromTicks(TimeSpan.TicksPerSecond / 60);
        }

        public GameComponentCollection Components { get; private set; }

        public GameServiceContainer Services { get; private set; }

        public ContentManager Content { get; set; }

        public TimeSpan TargetElapsedTime { get; set; }

        public bool IsActive
        {
            // Always true, whereas in XNA it is false while the window lacks focus.
            get { return true; }
        }

        internal GraphicsDeviceManager GraphicsDeviceManager { get; set; }

        internal bool IsRunning { get; private set; }

        internal bool ExitRequested { get; private set; }

        // Frames stepped so far, and the text that SpriteBatch.DrawString wrote in the last one.
        internal int FrameNumber { get; private set; }

        internal List<string> LastFrameText { get; private set; }

        public void Exit()
        {
            ExitRequested = true;
        }

        public void ResetElapsedTime()
        {
        }

        protected virtual void Initialize()
        {
            foreach (GameComponent component in new List<GameComponent>(Components))
                component.Initialize();
        }

        protected virtual void Update(GameTime gameTime)
        {
            // Every component updates each step in the order it was added, whereas XNA skips
            // disabled components and sorts them by UpdateOrder.
            foreach (GameComponent component in new List<GameComponent>(Components))
                component.Update(gameTime);
        }

        protected virtual void Draw(GameTime gameTime)
        {
            // Every drawable draws in the order it was added, with none of XNA's Visible or
            // DrawOrder handling.
            foreach (GameComponent component in new List<GameComponent>(Components))
            {
                DrawableGameComponent drawable = component as DrawableGameComponent;
                if (drawable != null)
                    drawable.Draw(gameTime);
            }
        }

        /// One fixed step of game time: every component's Update, then Draw. The first call starts the game.
        public void Tick()
        {
            if (!IsRunning)
            {
                if (GraphicsDeviceManager != null)
                    GraphicsDeviceManager.CreateDevice();
                IsRunning = true;
                Initialize();
            }
            // Game time advances by exactly TargetElapsedTime on each call, whatever real time has
            // passed, whereas XNA's fixed-step loop times its steps against the clock and may run
            // several updates for one draw.
            totalGameTime += TargetElapsedTime;
            GameTime gameTime = new GameTime(totalGameTime, TargetElapsedTime);
            Update(gameTime);
            GraphicsDevice device = GraphicsDeviceManager == null ? null : GraphicsDeviceManager.GraphicsDevice;
            if (device != null)
                device.DrawnText.Clear();
            Draw(gameTime);
            FrameNumber++;
            LastFrameText = device == null ? new List<string>() : new List<string>(device.DrawnText);
        }

        /// Reads the input script from standard input and steps the game through it, printing the screen's
        /// text whenever it differs from the frame before. The end of the input, or Exit, ends the run.
        public void Run()
        {
            string shown = null;
            string line;
            while (!ExitRequested && (line = Console.In.ReadLine()) != null)
            {
                string[] words = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0 || words[0].StartsWith("#"))
                    continue;
                int frames = int.Parse(words[0]);
                ScriptedInput.Hold(words, 1);
                for (int i = 0; i < frames && !ExitRequested; i++)
                {
                    Tick();
                    string text = string.Join("\n", LastFrameText);
                    if (text != shown)
                    {
                        Console.WriteLine("--- frame " + FrameNumber);
                        if (text.Length > 0)
                            Console.WriteLine(text);
                        shown = text;
                    }
                }
                ScriptedInput.Release();
            }
        }

        public void Dispose()
        {
        }
    }
}
