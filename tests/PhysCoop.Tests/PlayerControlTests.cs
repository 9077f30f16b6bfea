/*
 * Drives player one with scripted pad input on map 1. It checks moving, aiming, firing, reloading,
 * switching weapons with the name shown for a while, and camera zoom. It also checks that the paid
 * Lasergun neither fires nor reloads by itself and that its reload costs a star only when stars
 * are owned.
 */
using Xunit;

namespace PhysCoop.Tests
{
    public class PlayerControlTests
    {
        [Fact]
        public void SticksMoveAndAimTheTriggerFiresBumpersSwitchWithTheNameShownXReloadsAndTheDPadZooms()
        {
            using (GameHarness h = new GameHarness())
            {
                GameplayScreen g = MapPlay.ToWave1(h);
                Player p = g.playerList[0];
                float x = p.Position.X;

                h.Hold(30, "P1.LeftStick=1,0");
                // 30 frames of full right stick must carry the player more than 150 along X. The
                // right stick pushed up aims toward negative Y.
                Assert.True(p.Position.X > x + 150);
                h.Hold(10, "P1.RightStick=0,1");
                Assert.True(p.AimDir.Y < -0.9f);

                h.Hold(30, "P1.RightTrigger=1");
                // 30 frames of trigger leave 27 of 30 rounds, so the machinegun fires 3 shots, not
                // one a frame. X starts a reload that has refilled the magazine by 130 frames.
                Assert.Equal(27, p.SelectedWeapon.BulletsLeftInMagazine);
                Assert.Contains("Machinegun_Fire", g.soundBank.Played);
                h.Press("P1.X");
                Assert.True(p.SelectedWeapon.ReloadTimeLeft > 0);
                h.Wait(130);
                Assert.Equal(30, p.SelectedWeapon.BulletsLeftInMagazine);

                h.Press("P1.RightShoulder");
                Assert.Equal(Weapon.WeaponType.Shotgun, p.SelectedWeapon.WpnType);
                Assert.Contains("Shotgun", h.Text);
                h.Press("P1.LeftShoulder");
                Assert.Equal(Weapon.WeaponType.Machinegun, p.SelectedWeapon.WpnType);
                Assert.Contains("Machinegun", h.Text);
                // The weapon name stays on screen for a while after a switch, and 100 frames later
                // it is gone.
                h.Wait(100);
                Assert.DoesNotContain("Machinegun", h.Text);

                h.Hold(30, "P1.DPadDown");
                // Holding each D-pad direction for 30 frames must leave the zoom at exactly 2200
                // and 1900.
                Assert.Equal(2200, g.camera.Zoom);
                h.Hold(30, "P1.DPadUp");
                Assert.Equal(1900, g.camera.Zoom);
            }
        }

        [Fact]
        public void APaidWeaponNeitherFiresNorReloadsByItselfAndItsReloadCostsItsStarsOnlyWhenOwned()
        {
            using (GameHarness h = new GameHarness())
            {
                GameplayScreen g = MapPlay.ToWave1(h);
                Player p = g.playerList[0];
                // Two right-shoulder presses from the machinegun select the Lasergun, whose
                // magazine starts empty.
                h.Press("P1.RightShoulder");
                h.Press("P1.RightShoulder");
                Weapon laser = p.SelectedWeapon;
                Assert.Equal(Weapon.WeaponType.Lasergun, laser.WpnType);

                h.Hold(30, "P1.RightTrigger=1");
                Assert.Equal(0, laser.BulletsLeftInMagazine);
                Assert.Equal(0, laser.ReloadTimeLeft);
                h.Press("P1.X");
                Assert.Equal(0, laser.ReloadTimeLeft);
                // With no stars, X starts no reload and only plays NoStarsToBuy.
                Assert.Equal("NoStarsToBuy", g.soundBank.Played[g.soundBank.Played.Count - 1]);

                p.GiveAGoldStar();
                p.GiveAGoldStar();
                // With two stars, X spends one and the magazine is full after 120 frames. X on a
                // full magazine costs nothing and starts no reload.
                h.Press("P1.X");
                Assert.Equal(1, p.Stars);
                h.Wait(120);
                Assert.Equal(30, laser.BulletsLeftInMagazine);
                h.Press("P1.X");
                Assert.Equal(1, p.Stars);
                Assert.Equal(0, laser.ReloadTimeLeft);
            }
        }
    }
}
