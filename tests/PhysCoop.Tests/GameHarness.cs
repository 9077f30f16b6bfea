using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PhysCoop.Tests
{
    /// <summary>
    /// Starts the real game as Program.Main does, with a storage folder of its own, and steps it
    /// with scripted pad input.
    /// </summary>
    public sealed class GameHarness : IDisposable
    {
        public readonly PhysCoop Game;
        public readonly string StorageFolder;

        public GameHarness()
        {
            StorageFolder = Path.Combine(Path.GetTempPath(), "physcoop-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XNA_STORAGE", StorageFolder);
            SignedInGamer.Reset();
            Guide.SimulateTrialMode = true;
            ScriptedInput.Release();
            Game = new PhysCoop();
        }

        public ScreenManager ScreenManager
        {
            get { return (ScreenManager)Game.Components[0]; }
        }

        public GameScreen[] Screens
        {
            get { return ScreenManager.GetScreens(); }
        }

        public T Top<T>() where T : GameScreen
        {
            return Screens.OfType<T>().LastOrDefault();
        }

        public List<string> Text
        {
            get { return Game.LastFrameText; }
        }

        public string SaveFolder
        {
            get { return Path.Combine(StorageFolder, ScreenManager.TitleOfGame); }
        }

        /// Steps the game for that many frames with nothing held.
        public void Wait(int frames)
        {
            for (int i = 0; i < frames; i++)
                Game.Tick();
        }

        /// Holds the controls (as in an input script: "P1.A", "P2.LeftStick=0,1") for that many frames, then lets go.
        public void Hold(int frames, params string[] controls)
        {
            ScriptedInput.Hold(controls, 0);
            Wait(frames);
            ScriptedInput.Release();
        }

        /// One press: held for a frame, then released for a frame.
        public void Press(params string[] controls)
        {
            Hold(1, controls);
            Wait(1);
        }

        /// From the start: the splash, Start on pad one, the storage and the settings, to the main menu.
        public void ToMainMenu()
        {
            Wait(200);
            Press("P1.Start");
            Wait(60);
        }

        public void Dispose()
        {
            ScriptedInput.Release();
            if (Directory.Exists(StorageFolder))
                Directory.Delete(StorageFolder, true);
        }
    }
}
