/*
 * Tests GameplayScreen's collision and motion on map 1: a move stopped by a wall, a bounce off a
 * wall, a projectile's path and debris reaching the ground. X and Z are the ground plane, and the
 * Y of a 2D move or velocity vector runs along Z.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Xunit;

namespace PhysCoop.Tests
{
    /// <summary>
    /// Moves, rays and falling debris on map 1, whose rooms and walls are laid out in level-001.md.
    /// </summary>
    public class MovementTests
    {
        [Fact]
        public void AMoveStopsAtAWallOfTheNextRoomAndABounceReflectsTheAxisThatHit()
        {
            using (GameHarness h = new GameHarness())
            {
                GameplayScreen g = MapPlay.ToWave1(h);

                // Left from room 1 into the wall on room 0's east edge (X 992 to 1024).
                Vector3 pos = new Vector3(1060, 0, 500);
                Vector2 move = new Vector2(-60, 0);
                // The box reaches 10 on each side of the position. With 0 passed here, the full
                // move of 60 would end at X 1000, inside the wall. The box's left edge must stay
                // at the wall face, X 1024, or beyond, so the centre ends above 1034.
                g.MoveObject(ref pos, new AABB2D(new Vector2(1050, 490), new Vector2(1070, 510)), ref move, 0, null);
                Assert.True(pos.X > 1034, "X " + pos.X);

                // Up into room 1's north wall (its face at Z 32): the Z motion turns back.
                pos = new Vector3(1500, 0, 60);
                move = new Vector2(0, -60);
                // The 0.5 passed here, against 0 above, makes the Z part of the move turn back.
                // The box's top edge, Z minus 10, stays below the face at 32, so Z ends above 42.
                g.MoveObject(ref pos, new AABB2D(new Vector2(1490, 50), new Vector2(1510, 70)), ref move, 0.5f, null);
                Assert.True(move.Y > 0, "move " + move);
                Assert.True(pos.Z > 42, "Z " + pos.Z);
            }
        }

        [Fact]
        public void AProjectileFiredStraightUpKeepsItsX()
        {
            using (GameHarness h = new GameHarness())
            {
                GameplayScreen g = MapPlay.ToWave1(h);
                Player p = g.playerList[0];
                // Fires toward lower Z only. After one frame, X must equal the player's to two
                // decimals while Z has decreased.
                g.ProjectilesManager.SpawnProjectile(p, ProjectileManager.ProjectileType.Rocket, 10, p.Position, new Vector2(0, -1), 500);
                h.Wait(1);

                ProjectileManager.Projectile rocket = g.ProjectilesManager.projectiles.Single(r => r.Shooter == p);
                Assert.Equal(p.Position.X, rocket.Position.X, 2);
                Assert.True(rocket.Position.Z < p.Position.Z);
            }
        }

        [Fact]
        public void DebrisThatReachesTheGroundBouncesUp()
        {
            using (GameHarness h = new GameHarness())
            {
                GameplayScreen g = MapPlay.ToWave1(h);
                DebrisSystem shells = g.particleEffectManager.ShellDebrisSystem;
                // A shell starts 2 above the ground at X 300, Z 300, moving downward. After one
                // frame the test expects it to have turned upward.
                shells.CreateDebris(new Vector3(300, 2, 300), new Vector3(0, -3, 2), 0, 1, 0.01f, 0, 0, false);
                h.Wait(1);

                // The shell is found in the private debrisList by an X within 1 of 300.
                DebrisSystem.CPUDebris shell = Steps.Field<List<DebrisSystem.CPUDebris>>(shells, "debrisList").Single(d => Math.Abs(d.Position.X - 300) < 1);
                Assert.True(shell.VerticalSpeed > 0, "vertical speed " + shell.VerticalSpeed);
                Assert.True(shell.Velocity.Y > 0, "ground speed " + shell.Velocity);
            }
        }
    }
}
