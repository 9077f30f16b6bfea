/*
 * Drives map 1 through a GameHarness from the start screen and checks waves, the end of the map,
 * the results screen, the saved best score, enemy spawning, the line-of-sight schedule and the
 * priority queue that orders areas by cost. Most tests begin with MapPlay.ToWave1, which returns
 * the GameplayScreen once wave 1 has enemies. They then step frames with h.Wait and poll with
 * WaitUntil until a screen or a text appears. Kills and hits go through the game's own Damaged, so
 * scoring, stats and the map's end run as in play. Guide.SimulateTrialMode is a static flag, so
 * the one test that turns it off sets it back in a finally block.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using PhysCoop.Ookii.Collections.Generic;
using Xunit;

namespace PhysCoop.Tests
{
    /// <summary>
    /// Map 1 played from the start screen: waves, the end of the map, the results screen and the
    /// best score. Enemies a blind script can't aim at are killed through the game's own Damaged.
    /// </summary>
    public class MapPlayTests
    {
        /// <summary>
        /// Steps one frame at a time until done is true or the frames run out, then asserts done,
        /// so a timeout fails here instead of at some later assertion. done is checked once more
        /// after the loop, so a condition that turns true on the last frame still passes.
        /// </summary>
        static void WaitUntil(GameHarness h, Func<bool> done, int frames)
        {
            for (int i = 0; i < frames && !done(); i++)
                h.Wait(1);
            Assert.True(done());
        }

        /// <summary>
        /// Substring match over every string in h.Text, so "Wave 1" would also match a longer text
        /// that contains it.
        /// </summary>
        static bool Shown(GameHarness h, string text)
        {
            return h.Text.Any(t => t.Contains(text));
        }

        /// <summary>
        /// Copies the list with ToArray first, because a lethal Damaged takes the enemy out of
        /// EnemiesToUpdate and changing a List while enumerating it throws. Every kill is credited
        /// to player one.
        /// </summary>
        static void KillWave(GameplayScreen g)
        {
            foreach (Enemy e in g.ai.EnemiesToUpdate.ToArray())
                e.Damaged(g.playerList[0], 100000, ParticleEffectManager.EnemyDeathEffect.Explode);
        }

        /// <summary>
        /// For each wave from first to last inclusive, waits up to 900 frames for the AI to reach
        /// that wave with enemies spawned, then kills them all. The lambda runs only inside
        /// WaitUntil during its own iteration, so it always sees the current wave.
        /// </summary>
        static void ClearWaves(GameHarness h, GameplayScreen g, int first, int last)
        {
            for (int wave = first; wave <= last; wave++)
            {
                WaitUntil(h, () => g.ai.Wave == wave && g.ai.EnemiesToUpdate.Count > 0, 900);
                KillWave(g);
            }
        }

        /// <summary>
        /// Reads Save0.sav back with XmlSerializer, so the test checks what reached the disk and
        /// not only the in-memory GameSaveInfo.
        /// </summary>
        static SavedGame ReadSave(GameHarness h)
        {
            using (FileStream file = File.OpenRead(Path.Combine(h.SaveFolder, "Save0.sav")))
                return (SavedGame)new XmlSerializer(typeof(SavedGame)).Deserialize(file);
        }

        /// <summary>
        /// Sets the shared health to 1 and lets the first spawned enemy hit player one for 50,
        /// which the tests expect to end the map as a game over. At least one enemy must be alive.
        /// </summary>
        static void EmptyHealthPool(GameplayScreen g)
        {
            g.GlobalPlayerHealth = 1;
            g.playerList[0].Damaged(g.ai.EnemiesToUpdate[0], 50, ParticleEffectManager.EnemyDeathEffect.Explode);
        }

        [Fact]
        public void TrialMapShowsItsWavesAndEndsAfterWaveTwoWithTheBestScoreSaved()
        {
            using (GameHarness h = new GameHarness())
            {
                GameplayScreen g = MapPlay.ToWave1(h);
                // Four rooms ties this test to map 1's layout before any wave is checked.
                Assert.Equal(4, g.Level.RoomList.Count);
                WaitUntil(h, () => Shown(h, "Wave 1"), 300);

                KillWave(g);
                WaitUntil(h, () => Shown(h, "Wave Completed"), 300);
                WaitUntil(h, () => Shown(h, "Wave 2"), 400);
                ClearWaves(h, g, 2, 2);
                WaitUntil(h, () => h.Top<MapCompletedMenuScreen>() != null, 600);
                WaitUntil(h, () => Shown(h, "Trial Limited to Wave 2/5"), 120);
                // After wave 2 is cleared, the wave counter reads 3 even though the trial stops
                // the map there.
                Assert.Equal(3, g.ai.Wave);

                // Waits 60 frames before the score checks, by which time Save0.sav must hold the
                // same total as the players' scores and the stats.
                h.Wait(60);
                int total = g.playerList.Sum(p => p.Score);
                Assert.True(total > 0);
                Assert.Equal(total, g.stats.TotalScore);
                Assert.Equal(total, ReadSave(h).StageScore[1]);
            }
        }

        [Fact]
        public void FullVersionEndsAfterTheFifthWave()
        {
            using (GameHarness h = new GameHarness())
            {
                try
                {
                    // The flag is static and shared by every test, so the finally block puts trial
                    // mode back even when an assertion fails.
                    Guide.SimulateTrialMode = false;
                    GameplayScreen g = MapPlay.ToWave1(h);
                    ClearWaves(h, g, 1, 5);
                    WaitUntil(h, () => h.Top<MapCompletedMenuScreen>() != null, 900);
                    Assert.Equal("All Waves Completed", g.stats.TitleMessage);
                }
                finally
                {
                    Guide.SimulateTrialMode = true;
                }
            }
        }

        [Fact]
        public void AnEmptyHealthPoolEndsTheMapAsGameOverOnItsWave()
        {
            using (GameHarness h = new GameHarness())
            {
                GameplayScreen g = MapPlay.ToWave1(h);
                EmptyHealthPool(g);
                // Only the pool is emptied and no wave is cleared, so the title reports wave 1 of
                // 5.
                WaitUntil(h, () => h.Top<MapCompletedMenuScreen>() != null, 400);
                Assert.Equal("Game Over on Wave 1/5", g.stats.TitleMessage);

                // The last wave lost is a game over too, not a completed map.
                g.ai.Wave = 5;
                // The pool is still empty from the first end, and DoMapEnd reads the wave that was
                // set just above.
                g.DoMapEnd();
                Assert.Equal("Game Over on Wave 5/5", g.stats.TitleMessage);
            }
        }

        [Fact]
        public void TheBestScoreIsRaisedOnlyWhenBeaten()
        {
            using (GameHarness h = new GameHarness())
            {
                GameplayScreen g = MapPlay.ToWave1(h);
                // Only player one scores here. 40 is below the stored 100, so DoMapEnd keeps 100
                // and reports it as LastHiScore. 150 beats it and replaces it.
                g.playerList[0].Score = 40;
                h.ScreenManager.GameSaveInfo.StageScore[1] = 100;
                g.DoMapEnd();
                Assert.Equal(100, h.ScreenManager.GameSaveInfo.StageScore[1]);
                Assert.Equal(100, g.stats.LastHiScore);

                g.playerList[0].Score = 150;
                g.DoMapEnd();
                Assert.Equal(150, h.ScreenManager.GameSaveInfo.StageScore[1]);
            }
        }

        [Fact]
        public void ResultsScreenRestartsGoesBackOrOnToALockedMap()
        {
            using (GameHarness h = new GameHarness())
            {
                GameplayScreen g = MapPlay.ToWave1(h);
                EmptyHealthPool(g);
                WaitUntil(h, () => h.Top<MapCompletedMenuScreen>() != null, 400);
                // Waits on the results screen before pressing, as each round below also does.
                h.Wait(100);

                // X restarts the same map.
                h.Press("P1.X");
                // Asks for a GameplayScreen other than g, because a plain not-null check could
                // also be met by the old screen.
                WaitUntil(h, () => h.Top<GameplayScreen>() != null && h.Top<GameplayScreen>() != g, 600);
                g = h.Top<GameplayScreen>();
                WaitUntil(h, () => g.ai != null && g.ai.EnemiesToUpdate.Count > 0, 900);
                Assert.Equal(1, h.ScreenManager.GameSaveInfo.CurrentMapId);

                // In trial mode the next map is locked, so A goes back to game setup, as B does.
                foreach (string button in new[] { "P1.A", "P1.B" })
                {
                    EmptyHealthPool(g);
                    WaitUntil(h, () => h.Top<MapCompletedMenuScreen>() != null, 400);
                    h.Wait(100);
                    h.Press(button);
                    // Both buttons must leave no GameplayScreen at all, with game setup on top,
                    // and CurrentMapId stays 1 because the next map is locked.
                    WaitUntil(h, () => h.Top<GameplayScreen>() == null && h.Top<GameSetupMenuScreen>() != null, 300);
                    Assert.Equal(1, h.ScreenManager.GameSaveInfo.CurrentMapId);
                    if (button == "P1.A")
                    {
                        // Starts a fresh map from game setup after A, so the B round has a live
                        // GameplayScreen with enemies for EmptyHealthPool.
                        h.Wait(60);
                        h.Press("P1.A");
                        WaitUntil(h, () => h.Top<GameplayScreen>() != null && h.Top<GameplayScreen>().ai != null
                            && h.Top<GameplayScreen>().ai.EnemiesToUpdate.Count > 0, 900);
                        g = h.Top<GameplayScreen>();
                    }
                }
            }
        }

        [Fact]
        public void EnemiesSpawnOutOfSightAndFindTheirWayToThePlayer()
        {
            using (GameHarness h = new GameHarness())
            {
                GameplayScreen g = MapPlay.ToWave1(h);
                Player player = g.playerList[0];
                // A wave's enemies are counted by attempts; a type past its cap of instances is refused.
                Assert.InRange(g.ai.EnemiesToUpdate.Count, g.ai.WAVEMAXENEMIES[0] - AIManager.MAXINSTANCES, g.ai.WAVEMAXENEMIES[0] + 10);
                // Each enemy must spawn with SpecialRayCast false from its position to player
                // one's, and in an area other than the player's.
                foreach (Enemy e in g.ai.EnemiesToUpdate)
                {
                    Assert.False(g.SpecialRayCast(e.Position.V3toV2(), player.Position.V3toV2(), null, -1, null));
                    Assert.NotSame(player.InArea, e.InArea);
                }

                // Allows up to 6000 frames for at least one enemy to walk into the player's area.
                WaitUntil(h, () => g.ai.EnemiesToUpdate.Any(e => e.InArea == player.InArea), 6000);
            }
        }

        [Fact]
        public void LineOfSightChecksGoTenEnemiesAFrameAndStartAgainAtTheFirst()
        {
            using (GameHarness h = new GameHarness())
            {
                GameplayScreen g = MapPlay.ToWave1(h);
                // Cuts the wave down to at most 25 enemies so that the batches of ten don't divide
                // it evenly.
                while (g.ai.EnemiesToUpdate.Count > 25)
                    g.ai.RemoveEnemy(g.ai.EnemiesToUpdate[0]);
                for (int i = 0; i < 8; i++)
                {
                    h.Wait(1);
                    // The private index, read by name through Steps.Field, must stay a multiple of
                    // 10. With 25 enemies it runs 0, 10, 20 and then back to 0, whereas stopping
                    // at 25 or moving on to 30 would fail.
                    Assert.Equal(0, Steps.Field<int>(g.ai, "aiToUpdateLOSIndex") % 10);
                }
            }
        }

        [Fact]
        public void PriorityQueueGivesTheLowestTotalCostFirstAndRefusesWhenEmpty()
        {
            // Needs no harness. The queue is created with room for 4 and orders areas with
            // LowestTotalCostComparer.
            PriorityQueue<LevelFileData.Area> queue = new PriorityQueue<LevelFileData.Area>(4, new LevelFileData.Area.LowestTotalCostComparer());
            LevelFileData.Area near = new LevelFileData.Area { TotalCost = 5 };
            LevelFileData.Area far = new LevelFileData.Area { TotalCost = 9 };
            LevelFileData.Area mid = new LevelFileData.Area { TotalCost = 7 };
            queue.Enqueue(far);
            queue.Enqueue(near);
            queue.Enqueue(mid);

            // A queued area whose cost drops, as the A* re-parents it, comes out by its new cost.
            far.TotalCost = 1;
            Assert.Same(far, queue.Dequeue());
            Assert.Same(near, queue.Dequeue());
            Assert.True(queue.Contains(mid));
            Assert.Same(mid, queue.Dequeue());

            // Dequeue on an empty queue throws InvalidOperationException, and the message is
            // checked word for word.
            InvalidOperationException error = Assert.Throws<InvalidOperationException>(() => queue.Dequeue());
            Assert.Equal("The priority queue is empty.", error.Message);
        }
    }
}
