/*
 * Checks the options menus from end to end. Values changed with the D-pad show in the menu text
 * and reach the audio categories and the brightness effect. Closing the menu with B writes them to
 * the settings files, a new harness reads them back, and Y resets them. Private fields are read by
 * name through Steps.Field. The last test checks that vibration reaches each pad only for players
 * in the game who have it on.
 */
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace PhysCoop.Tests
{
    public class OptionsTests
    {
        /// <summary>
        /// Opens the fourth main-menu entry, Game Options, after three presses down, and waits 10
        /// frames for it to show.
        /// </summary>
        static void OpenGameOptions(GameHarness h)
        {
            h.ToMainMenu();
            for (int i = 0; i < 3; i++)
                h.Press("P1.DPadDown");
            h.Press("P1.A");
            h.Wait(10);
        }

        /// <summary>
        /// Returns the Volume of the ScreenManager's private AudioCategory field with that name.
        /// </summary>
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
                // Brightness goes right twice, 5 to 7. Sound and menu music go left once each, 5
                // to 4. Game music goes right once, 5 to 6. A level maps to level / 5, so 7 gives
                // 1.4 and 4 gives 0.8.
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

                // B closes the menu and writes GlobalSettings.cfg, and two frames are allowed for
                // it before the file is read.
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
                // The second harness gets the first one's file in its save folder before the
                // options are opened, so its levels come from that file.
                Directory.CreateDirectory(next.SaveFolder);
                File.WriteAllText(Path.Combine(next.SaveFolder, "GlobalSettings.cfg"), saved);
                OpenGameOptions(next);
                Assert.Contains("Sound Volume : 4", next.Text);
                Assert.Equal(0.8f, Volume(next, "menuSoundCategory"));
                Assert.Equal(0.8f, Volume(next, "musicCategory"));

                // Y puts every level back to 5, which makes both audio categories 1 again.
                next.Press("P1.Y");
                Assert.Contains("Brightness   : 5", next.Text);
                Assert.Contains("Game Music Volume : 5", next.Text);
                Assert.Equal(1f, Volume(next, "menuSoundCategory"));
                Assert.Equal(1f, Volume(next, "musicCategory"));
            }
        }

        [Fact]
        public void PlayerSettingsAndControllerLayoutChangeAndAreSavedInTheGamertagFile()
        {
            using (GameHarness h = new GameHarness())
            {
                ScreenManager sm = h.ScreenManager;
                h.ToGameSetup();
                // This game switches the sensitivity and layout options off and has one layout.
                sm.UseOptionSensitivity = true;
                sm.UseOptionControllerLayouts = true;
                // Adding layout 0 a second time gives the list two entries, so a move right in the
                // layout select reaches layout 1.
                sm.ControllerLayouts.Layouts.Add(sm.ControllerLayouts.Layouts[0]);
                h.Press("P1.Y");
                h.Wait(10);
                h.Press("P1.DPadRight");
                h.Press("P1.DPadDown");
                h.Press("P1.DPadRight");
                h.Press("P1.DPadDown");
                h.Press("P1.A");
                h.Wait(10);
                // The A press on the fourth settings row must open the layout select screen, where
                // right and A pick layout 1.
                Assert.NotNull(h.Top<ControllerLayoutSelectMenuScreen>());
                h.Press("P1.DPadRight");
                h.Press("P1.A");
                h.Wait(40);
                h.Press("P1.DPadDown");
                h.Press("P1.DPadRight");
                h.Press("P1.DPadDown");
                h.Press("P1.DPadLeft");
                Assert.Contains("Turn Left/Right Aiming:  On", h.Text);
                Assert.Contains("Look Sensitivity: 6", h.Text);
                Assert.Contains("Gamepad Vibration: Off", h.Text);

                h.Press("P1.B");
                h.Wait(2);
                // Player1.cfg must hold layout 1 and the other settings changed by these presses.
                string saved = h.SavedFile("Player1.cfg");
                Assert.Contains("<AimTurnLeftRightMode>true</AimTurnLeftRightMode>", saved);
                Assert.Contains("<Sensitivity>6</Sensitivity>", saved);
                Assert.Contains("<ControllerLayout>1</ControllerLayout>", saved);
                Assert.Contains("<SwitchThumbSticks>true</SwitchThumbSticks>", saved);
                Assert.Contains("<GamePadVibration>false</GamePadVibration>", saved);
            }
        }

        [Fact]
        public void VibrationReachesOnlyThePadsOfPlayersInTheGameWhoHaveItOn()
        {
            using (GameHarness h = new GameHarness())
            {
                ScreenManager sm = h.ScreenManager;
                h.ToGameSetup();
                // Pad two presses X twice in game setup, and then player two's vibration is
                // switched off.
                h.Press("P2.X");
                h.Wait(2);
                h.Press("P2.X");
                sm.PersonalSettings[1].GamePadVibration = false;
                h.StartMap();
                Assert.NotNull(h.Top<GameplayScreen>());

                for (int pad = 0; pad < 3; pad++)
                    sm.SetGamePadVibration((PlayerIndex)pad, 0.5f, 0.25f, false, 30);
                h.Wait(1);
                Assert.Equal(new Vector2(0.5f, 0.25f), ScriptedInput.Pads[0].Vibration);
                Assert.Equal(Vector2.Zero, ScriptedInput.Pads[1].Vibration);
                Assert.Equal(Vector2.Zero, ScriptedInput.Pads[2].Vibration);
            }
        }
    }
}
