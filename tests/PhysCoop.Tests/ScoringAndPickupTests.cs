/*
 * Checks scoring and pickups on map 1. It covers a kill's score and dropped pickup, the multiplier
 * and stars from a streak of kills, friendly fire and each pickup's bonus and limit. Random draws
 * are forced by swapping g.rnd, and kills and hits go through Damaged as in play.
 */
using System;
using Microsoft.Xna.Framework;
using Xunit;

namespace PhysCoop.Tests
{
    public class ScoringAndPickupTests
    {
        /// Always draws the lowest value: a kill drops a pickup (chance 0.3), and it is a shield (type 0).
        class LowestDraw : Random
        {
            protected override double Sample() { return 0; }
        }

        static void Kill(Enemy e, Player p)
        {
            // 1000 is enough to kill any enemy these tests pick.
            e.Damaged(p, 1000, ParticleEffectManager.EnemyDeathEffect.Explode);
        }

        [Fact]
        public void AKillScoresAndDropsAPickupThatThePlayerCollectsByWalkingOverIt()
        {
            using (GameHarness h = new GameHarness())
            {
                GameplayScreen g = MapPlay.ToWave1(h);
                Player p = g.playerList[0];
                Enemy e = g.ai.EnemiesToUpdate[0];
                // Puts the enemy 150 to the right, where its drop lies in the path of 30 frames of
                // right stick.
                e.Position = p.Position + new Vector3(150, 0, 0);
                Random rnd = g.rnd;
                // g.rnd is swapped only around the kill, so the forced draw decides the drop and
                // nothing after it.
                g.rnd = new LowestDraw();
                Kill(e, p);
                g.rnd = rnd;

                // Value × multiplier 1 × 2 at the default difficulty, against × 3 on Hard below.
                Assert.Equal((int)e.MyValue * 1 * 2, p.Score);
                Assert.DoesNotContain(e, g.ai.EnemiesToUpdate);
                Assert.False(p.PlayerShieldIsActive);
                h.Hold(30, "P1.LeftStick=1,0");
                Assert.True(p.PlayerShieldIsActive);
                Assert.Contains("ShieldUp", g.soundBank.Played);
            }
        }

        [Fact]
        public void FriendlyFireCostsTheShooterPointsAndDrainsTheSharedHealth()
        {
            using (GameHarness h = new GameHarness())
            {
                GameplayScreen g = MapPlay.ToWave1(h);
                Player p = g.playerList[0];
                Player q = MapPlay.JoinPadTwo(h, g);
                q.Position = p.Position + new Vector3(0, 0, -200);
                h.Wait(1);

                // One shot of the machinegun: a ray from each of the two mounts hits player two.
                h.Press("P1.RightTrigger=1");
                // The shooter loses 2 in all, also recorded in FriendlyFire slot 0. Each ray's 5
                // is halved and truncated to 2, so the pool drops by 4, to 3996.
                Assert.Equal(-2, p.Score);
                Assert.Equal(new[] { -2, 0, 0, 0 }, g.stats.FriendlyFire);
                Assert.Equal(4000 - 2 * (int)(5 * 0.5f), g.GlobalPlayerHealth);
            }
        }

        [Fact]
        public void EverySecondKillRaisesTheMultiplierToFourEveryEighthGivesAStarAndAnEnemysHitResetsIt()
        {
            using (GameHarness h = new GameHarness())
            {
                // Difficulty stepped from Normal to Hard in game setup: kills score three times.
                GameplayScreen g = MapPlay.ToWave1(h, "P1.DPadDown", "P1.DPadDown", "P1.DPadRight", "P1.DPadUp", "P1.DPadUp");
                Player p = g.playerList[0];
                // The multiplier starts at 1 and rises every second kill until it stops at 4, so
                // nine kills score value × 1, 1, 2, 2, 3, 3, 4, 4, 4 × 3. The eighth kill gives
                // the one star.
                foreach (int multiplier in new[] { 1, 1, 2, 2, 3, 3, 4, 4, 4 })
                {
                    Assert.Equal(multiplier, p.ScoreMultiplier);
                    Enemy e = g.ai.EnemiesToUpdate[0];
                    int score = p.Score;
                    Kill(e, p);
                    Assert.Equal((int)e.MyValue * multiplier * 3, p.Score - score);
                }
                Assert.Equal(9, g.stats.EnemiesDestroyed[0]);
                Assert.Equal(1, p.Stars);

                // Any enemy hit on the player, even for 10, puts the multiplier back to 1.
                p.Damaged(g.ai.EnemiesToUpdate[0], 10, ParticleEffectManager.EnemyDeathEffect.Explode);
                Assert.Equal(1, p.ScoreMultiplier);
            }
        }

        /// <summary>
        /// Drops each pickup at player one's feet and waits one frame so it is collected before the
        /// next one appears.
        /// </summary>
        static void PickUp(GameHarness h, GameplayScreen g, PickupManager.PickupType type, int times = 1)
        {
            for (int i = 0; i < times; i++)
            {
                g.pickupManager.CreatePickup(g.playerList[0].Position, type);
                h.Wait(1);
            }
        }

        [Fact]
        public void EachPickupGivesItsBonusUpToItsLimit()
        {
            using (GameHarness h = new GameHarness())
            {
                GameplayScreen g = MapPlay.ToWave1(h);
                Player p = g.playerList[0];

                PickUp(h, g, PickupManager.PickupType.Multiplier);
                Assert.Equal(2, p.ScoreMultiplier);
                PickUp(h, g, PickupManager.PickupType.Score);
                // At multiplier 2, a score pickup adds 32. Three more multiplier pickups stop at
                // 4, and five stars stop at 4.
                Assert.Equal(8 * 2 * 2, p.Score);
                PickUp(h, g, PickupManager.PickupType.Multiplier, 3);
                Assert.Equal(4, p.ScoreMultiplier);
                PickUp(h, g, PickupManager.PickupType.Star, 5);
                Assert.Equal(4, p.Stars);

                // From 3700, one health pickup gives 3900 (+200), and the next is cut off at 4000.
                g.GlobalPlayerHealth -= 300;
                PickUp(h, g, PickupManager.PickupType.Health);
                Assert.Equal(3900, g.GlobalPlayerHealth);
                PickUp(h, g, PickupManager.PickupType.Health);
                Assert.Equal(4000, g.GlobalPlayerHealth);

                // A shield takes the whole of the next hit, and then it is gone.
                PickUp(h, g, PickupManager.PickupType.Shield);
                p.Damaged(g.ai.EnemiesToUpdate[0], 40, ParticleEffectManager.EnemyDeathEffect.Explode);
                Assert.Equal(4000, g.GlobalPlayerHealth);
                // Unlike an unshielded hit, the shielded one leaves the multiplier at 4.
                Assert.Equal(4, p.ScoreMultiplier);
                Assert.False(p.PlayerShieldIsActive);
            }
        }

        [Fact]
        public void FriendlyFireCostsTheShootersWeaponsAmountLeavesTheVictimsMultiplierAndAShieldTakesIt()
        {
            using (GameHarness h = new GameHarness())
            {
                GameplayScreen g = MapPlay.ToWave1(h);
                Player q = MapPlay.JoinPadTwo(h, g);
                q.GiveMultiplier();
                Player p = g.playerList[0];
                h.Press("P1.LeftShoulder");
                Assert.Equal(Weapon.WeaponType.Rocketlauncher, p.SelectedWeapon.WpnType);

                // A rocket hit of 35 costs the shooter 10, whatever the damage, and takes (int)(35
                // × 0.5) = 17 from the pool. The victim's multiplier stays at 2.
                q.Damaged(p, 35, ParticleEffectManager.EnemyDeathEffect.Explode);
                Assert.Equal(-10, p.Score);
                Assert.Equal(-10, g.stats.FriendlyFire[0]);
                Assert.Equal(4000 - (int)(35 * 0.5f), g.GlobalPlayerHealth);
                Assert.Equal(2, q.ScoreMultiplier);

                q.ActivateShield();
                // With the shield up, the second hit changes neither the shooter's score nor the
                // pool.
                q.Damaged(p, 35, ParticleEffectManager.EnemyDeathEffect.Explode);
                Assert.Equal(-10, p.Score);
                Assert.Equal(4000 - (int)(35 * 0.5f), g.GlobalPlayerHealth);
            }
        }
    }
}
