using System.IO;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace PhysCoop.Tests
{
    public class OptionsTests
    {
        static void OpenGameOptions(GameHarness h)
        {
            h.ToMainMenu();
            for (int i = 0; i < 3; i++)
                h.Press("P1.DPadDown");
            h.Press("P1.A");
            h.Wait(10);
        }

        static float Volume(GameHarness h, string category)
        {
            return Steps.Field<AudioCategory>(h.ScreenManager, category).Volume;
        }

        [Fact]
        public void GameOptionsChangeReachTheAudioAndBrightnessAreSavedReadBackAndReset()
        {
            string saved;
            using (GameHarness h = new GameHarness())
            {
                OpenGameOptions(h);
                h.Press("P1.DPadRight");
                h.Press("P1.DPadRight");
                h.Press("P1.DPadDown");
                h.Press("P1.DPadLeft");
                h.Press("P1.DPadDown");
                h.Press("P1.DPadLeft");
                h.Press("P1.DPadDown");
                h.Press("P1.DPadRight");
                Assert.Contains("Brightness   : 7", h.Text);
                Assert.Contains("Game Music Volume : 6", h.Text);
                Assert.Equal(1.4f, Steps.Field<Effect>(h.ScreenManager, "brightnessEffect").Parameters["Intensity"].Value);
                Assert.Equal(0.8f, Volume(h, "menuSoundCategory"));
                Assert.Equal(0.8f, Volume(h, "musicCategory"));

                h.Press("P1.B");
                h.Wait(2);
                saved = h.SavedFile("GlobalSettings.cfg");
                Assert.Contains("<Brightness>7</Brightness>", saved);
                Assert.Contains("<SoundVolume>4</SoundVolume>", saved);
                Assert.Contains("<MenuMusicVolume>4</MenuMusicVolume>", saved);
                Assert.Contains("<InGameMusicVolume>6</InGameMusicVolume>", saved);
            }

            using (GameHarness next = new GameHarness())
            {
                Directory.CreateDirectory(next.SaveFolder);
                File.WriteAllText(Path.Combine(next.SaveFolder, "GlobalSettings.cfg"), saved);
                OpenGameOptions(next);
                Assert.Contains("Sound Volume : 4", next.Text);
                Assert.Equal(0.8f, Volume(next, "menuSoundCategory"));
                Assert.Equal(0.8f, Volume(next, "musicCategory"));

                next.Press("P1.Y");
                Assert.Contains("Brightness   : 5", next.Text);
                Assert.Contains("Game Music Volume : 5", next.Text);
                Assert.Equal(1f, Volume(next, "menuSoundCategory"));
                Assert.Equal(1f, Volume(next, "musicCategory"));
            }
        }
    }
}
