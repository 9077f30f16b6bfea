// Stand-in for XNA Game Studio 3.1: Microsoft.Xna.Framework.Audio (XACT device stand-in: silent; cues play until
// stopped, categories keep their volume).
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Audio
{
    public enum AudioStopOptions
    {
        AsAuthored,
        Immediate
    }

    public class AudioEngine : IDisposable
    {
        readonly Dictionary<string, AudioCategory> categories = new Dictionary<string, AudioCategory>();

        /// <summary>
        /// The settings file is never read, unlike XNA, which loads the XACT settings from it.
        /// </summary>
        public AudioEngine(string settingsFile)
        {
        }

        public AudioCategory GetCategory(string name)
        {
            AudioCategory category;
            if (!categories.TryGetValue(name, out category))
            {
                category = new AudioCategory();
                categories.Add(name, category);
            }
            return category;
        }

        public void Update()
        {
        }

        public void Dispose()
        {
        }
    }

    public class AudioCategory
    {
        internal AudioCategory()
        {
            Volume = 1f;
        }

        internal float Volume { get; private set; }

        public void SetVolume(float volume)
        {
            Volume = volume;
        }
    }

    public class WaveBank : IDisposable
    {
        /// <summary>
        /// The wave bank file is never read, unlike XNA, which loads the wave bank from it.
        /// </summary>
        public WaveBank(AudioEngine audioEngine, string nonStreamingWaveBankFilename)
        {
        }

        public void Dispose()
        {
        }
    }

    public class SoundBank : IDisposable
    {
        public SoundBank(AudioEngine audioEngine, string filename)
        {
            Played = new List<string>();
        }

        // The names of the cues started through PlayCue, in order.
        internal List<string> Played { get; private set; }

        public Cue GetCue(string name)
        {
            return new Cue(name);
        }

        public void PlayCue(string name)
        {
            Played.Add(name);
        }

        public void Dispose()
        {
        }
    }

    public class Cue
    {
        internal Cue(string name)
        {
            Name = name;
            IsPrepared = true;
        }

        internal string Name { get; private set; }

        public bool IsPrepared { get; private set; }

        public bool IsPlaying { get; private set; }

        public void Play()
        {
            // A cue plays once: after it is stopped, a new one is taken from the sound bank.
            IsPrepared = false;
            IsPlaying = true;
        }

        public void Stop(AudioStopOptions options)
        {
            // Both options stop the cue at once, whereas XNA's AsAuthored lets the cue's authored
            // release play out.
            IsPlaying = false;
        }
    }
}
