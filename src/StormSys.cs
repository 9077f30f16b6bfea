/*
 * Enemy waves for a level: AIManager keeps a fixed pool of 128 enemies, spawns randomly chosen
 * groups into areas away from the players, runs enemy AI on each Update call, and draws each enemy
 * type with one instanced draw call. The constructor builds the pool and one InstancedEnemyType
 * per EnemyType, then fills the spawn tables. Update either steps through a timed three-stage wave
 * reset that ends in SpawnWave, or runs AI and refreshes instance transforms, and it calls NewWave
 * once no enemies remain. SpawnNewEnemy and RemoveEnemy keep the pool flag, the update list, the
 * screen's character list and the per-type instance list in step. UpdateTransforms must run before
 * InstancedEnemyType.Draw, because Draw renders only the enemies that the last UpdateTransforms
 * packed.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using PhysCoop.Ookii.Collections.Generic;

namespace PhysCoop
{
    #region Entities

    public enum AADirection : int
    {
        Left,
        Right,
        Up,
        Down
    }

    public enum CharacterValue : int
    {
        Low = 2,
        Medium = 4,
        High = 8
    }

    /// <summary>
    /// The ordinal of each value indexes instancedTypes and the enemy model list, and Enemy12 is
    /// used as the last value to size those arrays, so values added after it would not get an
    /// instanced renderer.
    /// </summary>
    public enum EnemyType : int
    {
        Enemy01,
        Enemy02,
        Enemy03,
        Enemy04,
        Enemy05,
        Enemy06,
        Enemy07,
        Enemy08,
        Enemy09,
        Enemy10,
        Enemy11,
        Enemy12,
    }

    public enum ParticleBehavior : byte
    {
        Static,
        HitDust,
        HitCementPiece,
        Spark,
        WindowShatter,
        RocketSmoke,
        ExplosionSmoke,
        ExplosionFireball,
        ExplosionCore,
        LaserHit,
        GaussHit,
        BlasterHit,
        PlayerMoveTrail,
        ScoreStar,
        TeleportRing,
        Fire,
        PickupEffect,
    }

    public enum ScreenState : int
    {
        TransitionOn,
        Active,
        TransitionOff,
        Hidden,
    }

    #endregion // Entities

    /// <summary>
    /// Keeps one wave state machine and one enemy pool per gameplay screen, and holds the area
    /// lists used to search and to choose spawn areas.
    /// </summary>
    public class AIManager
    {
        /// <summary>
        /// Per-type cap: SpawnNewEnemy refuses a type that already has this many enemies, and it
        /// also sizes each type's matrix array, blink array and replicated index buffer.
        /// </summary>
        public const int MAXINSTANCES = 40;
        /// <summary>
        /// At most this many enemies refresh their line of sight per Update call, which spreads
        /// those checks over several calls.
        /// </summary>
        const int MAXLOSUPDATES = 10;
        public InstancedEnemyType[] instancedTypes;

        /// <summary>
        /// Fixed pool: a slot is in use while IsActive is true, and a spawn is silently dropped
        /// when all 128 slots are active.
        /// </summary>
        public Enemy[] PreCreatedEnemies = new Enemy[128];
        /// <summary>
        /// Active enemies only, in spawn order; Update walks it from the end.
        /// </summary>
        public List<Enemy> EnemiesToUpdate = new List<Enemy>(128);
        /// <summary>
        /// Position in EnemiesToUpdate where the next line-of-sight batch starts.
        /// </summary>
        private int aiToUpdateLOSIndex = 0;

        /// <summary>
        /// Both are sized to the level's area count; SpawnWave overwrites ClosedList with its
        /// candidate spawn areas.
        /// </summary>
        public PriorityQueue<LevelFileData.Area> OpenList;
        public List<LevelFileData.Area> ClosedList;

        /// <summary>
        /// Round-robin cursor: one area has its danger faded per Update call.
        /// </summary>
        int dangerIndexToUpdate = 0;

        #region Wave System

        public const int MAXWAVES = 5;

        /// <summary>
        /// Zero before the first wave; NewWave increments it before spawning, so it is 1-based
        /// while a wave is running.
        /// </summary>
        public int Wave = 0;
        /// <summary>
        /// Spawn quota per wave, read as WAVEMAXENEMIES[Wave - 1], with one entry per wave up to
        /// MAXWAVES.
        /// </summary>
        public readonly int[] WAVEMAXENEMIES = { 85, 85, 90, 90, 90 };

        /// <summary>
        /// While true, Update runs the reset steps instead of enemy AI.
        /// </summary>
        public bool WaveResetActive = false;
        public bool PlayerLockedActions = false;
        /// <summary>
        /// Counts down once per Update call before the next reset step runs.
        /// </summary>
        public int WaveTimer = 0;
        /// <summary>
        /// Reset stage: 0 announces completion, 1 announces the new wave, 2 regroups players and
        /// spawns.
        /// </summary>
        int WaveResetStep = 0;

        /// <summary>
        /// The wave effect grows until its scale passes nwMAXSCALE, starts fading at nwFADEOUT, and
        /// reaches zero alpha nwFADEDIFFERENCE later, at scale 6.
        /// </summary>
        const float nwMAXSCALE = 6f;
        const float nwFADEOUT = 3f;
        const float nwFADEDIFFERENCE = 3f;

        /// <summary>
        /// Starting above nwMAXSCALE keeps the effect hidden until SpawnWave resets the scale to
        /// 0.1.
        /// </summary>
        public float newWaveScale = nwMAXSCALE + 1f;
        float newWaveAlpha = 1f;

        #endregion

        #region Spawn Info

        /// <summary>
        /// One spawn-table entry: an enemy type and the bounds handed to Random.Next to pick how
        /// many spawn together.
        /// </summary>
        class SpawnGroup
        {
            public SpawnGroup(EnemyType type, int minGroup, int maxGroup)
            {
                Type = type;
                MinGroup = minGroup;
                MaxGroup = maxGroup;
            }

            public EnemyType Type;
            public int MinGroup, MaxGroup;

        }

        /// <summary>
        /// Spawn tables by tier, filled by SetupWaveInfo; SpawnWave picks a tier by wave-dependent
        /// chances, then an entry uniformly.
        /// </summary>
        SpawnGroup[] spawnInfoLow;
        SpawnGroup[] spawnInfoMedium;
        SpawnGroup[] spawnInfoHigh;

        #endregion

        GameplayScreen screen;
        ScreenManager screenManager;
        AnimatedTextManager animTextManager;

        /// <summary>
        /// The level must already be loaded, since the list capacities come from its area count,
        /// and the resource set must hold at least twelve enemy models; only the first mesh of each
        /// model is used.
        /// </summary>
        public AIManager(GameplayScreen scr, AnimatedTextManager textManager)
        {
            screen = scr;
            screenManager = scr.ScreenManager;
            animTextManager = textManager;

            OpenList = new PriorityQueue<LevelFileData.Area>(screen.Level.AreaList.Count,
                                        new LevelFileData.Area.LowestTotalCostComparer());
            ClosedList = new List<LevelFileData.Area>(screen.Level.AreaList.Count);

            // Every enemy object is created here once and reused afterwards, so spawning never
            // allocates an Enemy.
            for (int i = 0; i < PreCreatedEnemies.Length; i++)
            {
                PreCreatedEnemies[i] = new Enemy();
                PreCreatedEnemies[i].IsActive = false;
            }

            // One instanced renderer per enemy type, indexed by (int)EnemyType.
            instancedTypes = new InstancedEnemyType[(int)EnemyType.Enemy12 + 1];
            for (int i = 0; i <= (int)EnemyType.Enemy12; i++)
                instancedTypes[i] = new InstancedEnemyType(screenManager.GraphicsDevice,
                                                new CPUModelMesh(
                                                    screenManager.GGRes.enemyModels[i].Meshes[0],
                                                    Matrix.Identity));
            SetupWaveInfo();
        }
        /// <summary>
        /// Called once per frame; WaveTimer counts these calls, so 60 * 3 means 180 calls.
        /// </summary>
        public void Update()
        {
            // While the map-failed timer is running, nothing advances, not even the wave effect's
            // growth.
            if (screen.MapAlreadyFailedTimer >= 0)
                return;

            // Example: from 0.1, 43 multiplications by 1.1 give about 6.02, so the effect stays
            // visible for about 43 calls.
            if (newWaveScale <= nwMAXSCALE)
                newWaveScale *= 1.1f;

            // The cursor moves before use and wraps at the area count, so exactly one area fades
            // per call.
            dangerIndexToUpdate++;
            if (dangerIndexToUpdate >= screen.Level.AreaList.Count)
                dangerIndexToUpdate = 0;
            screen.Level.AreaList[dangerIndexToUpdate].FadeDanger();

            if (WaveResetActive)
            {
                if (WaveTimer > 0)
                    WaveTimer--;
                else
                {
                    // Each step runs once the timer reaches zero, then sets the wait before the
                    // next step; step 2 clears WaveResetActive, so AI resumes on the following
                    // call.
                    switch (WaveResetStep)
                    {
                        case 0:
                            // Wave already holds the upcoming wave, so no completion message is
                            // shown before the first wave.
                            if (Wave != 1)
                                animTextManager.AddMessage(AnimatedTextManager.AnimatedMessage.WaveCompleted);
                            WaveTimer = 60 * 3;
                            WaveResetStep++;
                            break;
                        case 1:
                            // Wave > 5 means the fifth wave has just been cleared; in trial mode
                            // the map ends when the third wave would start.
                            if (Wave > 5 || (Wave == 3 && Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode))
                                screen.DoMapEnd();
                            if (Wave == MAXWAVES)
                                animTextManager.AddMessage(AnimatedTextManager.AnimatedMessage.FinalWave);
                            else
                            {
                                switch (Wave)
                                {
                                    case 1: animTextManager.AddMessage(AnimatedTextManager.AnimatedMessage.Wave1); break;
                                    case 2: animTextManager.AddMessage(AnimatedTextManager.AnimatedMessage.Wave2); break;
                                    case 3: animTextManager.AddMessage(AnimatedTextManager.AnimatedMessage.Wave3); break;
                                    case 4: animTextManager.AddMessage(AnimatedTextManager.AnimatedMessage.Wave4); break;
                                    case 5: animTextManager.AddMessage(AnimatedTextManager.AnimatedMessage.Wave5); break;
                                    case 6: animTextManager.AddMessage(AnimatedTextManager.AnimatedMessage.Wave6); break;
                                    case 7: animTextManager.AddMessage(AnimatedTextManager.AnimatedMessage.Wave7); break;
                                    case 8: animTextManager.AddMessage(AnimatedTextManager.AnimatedMessage.Wave8); break;
                                    case 9: animTextManager.AddMessage(AnimatedTextManager.AnimatedMessage.Wave9); break;
                                    case 10: animTextManager.AddMessage(AnimatedTextManager.AnimatedMessage.Wave10); break;
                                }
                            }
                            WaveResetStep++;
                            WaveTimer = 60 * 2;
                            break;
                        case 2:
                            // Before each wave after the first, every other joined player farther
                            // than 384 units from the main player is moved to the main player's
                            // area.
                            if (Wave != 1)
                            {
                                for (int i = 0; i < GameLimits.MaxPlayers; i++)
                                {
                                    if (!screenManager.PlayerIsInGame[i] ||
                                        (int)screenManager.MainPlayer == i)
                                        continue;

                                    if (Vector3.Distance(
                                        screen.playerList[(int)screenManager.MainPlayer].Position,
                                        screen.playerList[i].Position) > 384)
                                        screen.PlacePlayerNear(screen.playerList[(int)screenManager.MainPlayer].InArea, i, true);
                                }
                            }

                            // Spawning happens before the wave effect restarts at scale 0.1 and
                            // full alpha.
                            SpawnWave();
                            newWaveScale = 0.1f;
                            newWaveAlpha = 1f;

                            // Step becomes 3 here but NewWave resets it to 0 before it is read
                            // again.
                            WaveResetActive = false;
                            WaveResetStep++;
                            break;

                    }
                }
            }
            else if (EnemiesToUpdate.Count > 0)
            {
                // Line-of-sight batch: example with 23 enemies, successive calls cover 0-9, 10-19,
                // then 20-22; reaching the end resets the cursor to 0 and discards count, so the
                // next call starts again at 0. A shrunken list is handled the same way, since the
                // first index past the end triggers the reset.
                int count = 0;
                for (int i = aiToUpdateLOSIndex; i < aiToUpdateLOSIndex + MAXLOSUPDATES; i++)
                {
                    if (i >= EnemiesToUpdate.Count)
                    {
                        aiToUpdateLOSIndex = 0;
                        count = 0;
                        break;
                    }
                    count++;
                    EnemiesToUpdate[i].UpdateCanSeeTarget();
                }
                aiToUpdateLOSIndex += count;

                // Walking from the end keeps the loop valid if an enemy removes itself from
                // EnemiesToUpdate during its AI call, as RemoveEnemy does.
                for (int i = EnemiesToUpdate.Count - 1; i >= 0; i--)
                {
                    if (EnemiesToUpdate[i].IsCloseCombat)
                        EnemiesToUpdate[i].DoCloseCombatAI();
                    else
                        EnemiesToUpdate[i].DoAI();
                }
                // Every enemy finishes its AI decision before any of them moves.
                for (int i = EnemiesToUpdate.Count - 1; i >= 0; i--)
                    EnemiesToUpdate[i].Update(null);

                // Runs after movement so the instance matrices that Draw uses match this call's
                // positions.
                foreach (InstancedEnemyType type in instancedTypes)
                    type.UpdateTransforms(screen);
            }
            else
                NewWave();
        }

        /// <summary>
        /// No-op when the type is at MAXINSTANCES or no pool slot is free; otherwise the first
        /// inactive slot is initialised near nearArea and registered in all four lists.
        /// </summary>
        public void SpawnNewEnemy(EnemyType type, LevelFileData.Area nearArea)
        {
            if (instancedTypes[(int)type].EnemyCount == MAXINSTANCES)
                return;

            for (int i = 0; i < PreCreatedEnemies.Length; i++)
            {
                if (PreCreatedEnemies[i].IsActive)
                    continue;

                PreCreatedEnemies[i].InitNewEnemy(type, screenManager, screen, nearArea);
                EnemiesToUpdate.Add(PreCreatedEnemies[i]);
                screen.AllCharactersInGame.Add(PreCreatedEnemies[i]);
                PreCreatedEnemies[i].IsActive = true;

                instancedTypes[(int)type].AddEnemy(PreCreatedEnemies[i]);

                break;
            }
        }

        /// <summary>
        /// Undoes each registration made by SpawnNewEnemy, which frees the pool slot for reuse.
        /// </summary>
        public void RemoveEnemy(Enemy enemy)
        {
            enemy.IsActive = false;
            screen.AllCharactersInGame.Remove(enemy);
            screen.ai.EnemiesToUpdate.Remove(enemy);
            instancedTypes[(int)enemy.MyEnemyType].RemoveEnemy(enemy);
        }

        /// <summary>
        /// With WaveTimer 0, reset step 0 runs on the very next Update call.
        /// </summary>
        public void NewWave()
        {
            Wave++;

            if (Wave == 1)
                screen.ShouldRenderHiddenShadows = true;

            WaveResetActive = true;
            WaveTimer = 0;
            WaveResetStep = 0;
        }
        /// <summary>
        /// Wave must be 1 to 5 here, because it indexes WAVEMAXENEMIES. Example: wave 1 starts at
        /// 85, and a final group of 2 taken at 1 left ends the loop at -1.
        /// </summary>
        public void SpawnWave()
        {
            // Every attempted spawn reduces enemiesLeft, including those refused by the type cap
            // or a full pool.
            int enemiesLeft = WAVEMAXENEMIES[Wave - 1];

            // Candidates start as every area in the level.
            ClosedList.Clear();
            for (int i = 0; i < screen.Level.AreaList.Count; i++)
                ClosedList.Add(screen.Level.AreaList[i]);

            // Keeps spawns out of each joined player's shooting-location areas and the areas their
            // exits lead to.
            for (int i = 0; i < GameLimits.MaxPlayers; i++)
            {
                if (!screenManager.PlayerIsInGame[i])
                    continue;
                foreach (LevelFileData.ShootingLocation sLoc in screen.playerList[i].InArea.ShootingLocations)
                {
                    ClosedList.Remove(sLoc.LocationArea);
                    foreach (LevelFileData.Exit e in sLoc.LocationArea.MyExits)
                        ClosedList.Remove(e.ToArea);
                }
            }

            // Areas narrower than 65 units on X or Y are dropped; a 64 by 200 area is excluded.
            foreach (LevelFileData.Area a in screen.Level.AreaList)
            {
                float sizeX = (a.AABB.Max.X - a.AABB.Min.X);
                float sizeY = (a.AABB.Max.Y - a.AABB.Min.Y);

                if (sizeX < 65f || sizeY < 65f)
                    ClosedList.Remove(a);
            }

            do
            {
                // Areas are drawn with replacement, so one area can receive several groups.
                LevelFileData.Area area = ClosedList[screen.rnd.Next(ClosedList.Count)];

                // chanceHigh is the percent chance of a high group. Failing that, chanceMed is the
                // percent chance of a medium group. In wave 3 that gives high 20%, medium 0.8 * 80
                // = 64%, and low 16%.
                int chanceHigh = 0;
                int chanceMed = 0;
                switch (Wave)
                {
                    case 1:
                        chanceHigh = 0;
                        chanceMed = 5;
                        break;
                    case 2:
                        chanceHigh = 5;
                        chanceMed = 20;
                        break;
                    case 3:
                        chanceHigh = 20;
                        chanceMed = 80;
                        break;
                    case 4:
                        chanceHigh = 50;
                        chanceMed = 98;
                        break;
                    case 5:
                        chanceHigh = 80;
                        chanceMed = 100;
                        break;
                }

                SpawnGroup group;
                // Wave 1 gives no high groups, 5% medium and 95% low; wave 5 gives 80% high and,
                // with chanceMed at 100, the other 20% medium and no low.
                if (screen.rnd.Next(100) < chanceHigh)
                    group = spawnInfoHigh[screen.rnd.Next(spawnInfoHigh.Length)];
                else if (screen.rnd.Next(100) < chanceMed)
                    group = spawnInfoMedium[screen.rnd.Next(spawnInfoMedium.Length)];
                else
                    group = spawnInfoLow[screen.rnd.Next(spawnInfoLow.Length)];

                // Random.Next excludes the upper bound, so (1, 3) yields 1 or 2, and (1, 1) yields
                // 1.
                int groupSize = screen.rnd.Next(group.MinGroup, group.MaxGroup);

                for (int i = 0; i < groupSize; i++)
                {
                    SpawnNewEnemy(group.Type, area);
                    enemiesLeft--;
                }

            } while (enemiesLeft > 0);
        }

        #region Instanced Types Handling

        /// <summary>
        /// Draws all visible enemies of one type in one call: the index buffer repeats the mesh
        /// indices MAXINSTANCES times, each copy offset by one mesh's vertex count, and the effect
        /// receives per-instance world matrices and blink values.
        /// </summary>
        public class InstancedEnemyType
        {
            CPUModelMesh cpuModel;
            int[] IndexArray;

            List<Enemy> EnemyList;
            /// <summary>
            /// Reports the live count for the type cap; assignments are ignored.
            /// </summary>
            public int EnemyCount
            {
                get { return EnemyList.Count; }
                set { }
            }
            Matrix[] WorldToGPU;
            float[] Blink;
            /// <summary>
            /// Number of visible enemies packed into WorldToGPU and Blink by the last
            /// UpdateTransforms.
            /// </summary>
            int EnemyUpdateCount = 0;

            VertexBuffer Vbuff;
            IndexBuffer Ibuff;

            public InstancedEnemyType(GraphicsDevice device, CPUModelMesh cpuM)
            {
                cpuModel = cpuM;

                // Example: for a mesh with 100 vertices and 300 indices, copy 2 stores mesh index
                // 5 as 205, at position 605.
                IndexArray = new int[MAXINSTANCES * cpuModel.Indices.Length];
                for (int i = 0; i < MAXINSTANCES; i++)
                {
                    for (int j = 0; j < cpuModel.Indices.Length; j++)
                        IndexArray[i * cpuModel.Indices.Length + j] = cpuModel.Indices[j] + (i * cpuModel.Vertices.Length);
                }

                WorldToGPU = new Matrix[MAXINSTANCES];
                EnemyList = new List<Enemy>(128);
                Blink = new float[MAXINSTANCES];

                // The vertex buffer holds a single copy of the mesh's vertices.
                Vbuff = new VertexBuffer(device, VertexPositionNormalTexture.SizeInBytes * cpuModel.Vertices.Length, BufferUsage.WriteOnly);
                Vbuff.SetData<VertexPositionNormalTexture>(cpuModel.Vertices);
                Ibuff = new IndexBuffer(device, typeof(Int32), IndexArray.Length, BufferUsage.WriteOnly);
                Ibuff.SetData<int>(IndexArray);
                // Dropped after upload, since only the GPU index buffer is used from here on.
                IndexArray = null;//To get rid of values, indexinfo is in IndexBuffer now

            }

            public void RemoveEnemy(Enemy enemy)
            {
                EnemyList.Remove(enemy);
            }
            public void AddEnemy(Enemy enemy)
            {
                EnemyList.Add(enemy);
            }
            /// <summary>
            /// Packs only enemies inside the camera's visible-room box at the front of the arrays;
            /// entries past EnemyUpdateCount keep stale values that Draw does not use.
            /// </summary>
            public void UpdateTransforms(GameplayScreen screen)
            {
                EnemyUpdateCount = 0;
                for (int i = 0; i < EnemyList.Count; i++)
                {
                    if (!Oak.PositionInsideAABB2D(Oak.V3toV2(EnemyList[i].Position), screen.roomsInCameraFrustumAABB))
                        continue;

                    Matrix rotationMatrix = Matrix.CreateRotationY(Oak.V2ToAngle(EnemyList[i].AimDir));
                    Matrix transMatrix = Matrix.CreateTranslation(EnemyList[i].Position);
                    // Rotation first, then translation: the mesh turns to face AimDir about the Y
                    // axis before it is moved to Position.
                    Matrix.Multiply(ref rotationMatrix, ref transMatrix, out rotationMatrix);
                    WorldToGPU[EnemyUpdateCount] = rotationMatrix;

                    // DamageBlink is consumed here, so a hit shows as a blink of 1 for one refresh
                    // only.
                    if (EnemyList[i].DamageBlink)
                        Blink[EnemyUpdateCount] = 1f;
                    else
                        Blink[EnemyUpdateCount] = 0f;
                    EnemyList[i].DamageBlink = false;

                    EnemyUpdateCount++;
                }
            }

            /// <summary>
            /// Draws only the first EnemyUpdateCount instances. Example: 3 visible enemies with 300
            /// indices per mesh give 300 triangles.
            /// </summary>
            public void Draw(Effect effect, bool shadowPass, VertexDeclaration declaration)
            {
                if (EnemyList.Count == 0 || EnemyUpdateCount == 0)
                    return;

                effect.Parameters["VertexCount"].SetValue(cpuModel.Vertices.Length);
                effect.Parameters["instancedWorld"].SetValue(WorldToGPU);
                // The shadow pass leaves the Blink parameter unchanged.
                if (!shadowPass)
                    effect.Parameters["Blink"].SetValue(Blink);

                effect.Begin();
                effect.CurrentTechnique.Passes[0].Begin();

                PhysCoop.graphics.GraphicsDevice.VertexDeclaration = declaration;
                PhysCoop.graphics.GraphicsDevice.Vertices[0].SetSource(Vbuff, 0, VertexPositionNormalTexture.SizeInBytes);
                PhysCoop.graphics.GraphicsDevice.Indices = Ibuff;

                PhysCoop.graphics.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0,
                    EnemyUpdateCount * cpuModel.Vertices.Length, 0, EnemyUpdateCount * cpuModel.Indices.Length / 3);

                effect.CurrentTechnique.Passes[0].End();
                effect.End();

            }
        }
        #endregion //Instanced Types Handling

        #region Respawning

        /// <summary>
        /// Three tiers with three, five and four entries; only Enemy07, Enemy08 and Enemy06 can
        /// spawn in pairs, and every other entry spawns singly.
        /// </summary>
        public void SetupWaveInfo()
        {
            spawnInfoLow = new SpawnGroup[3] 
            { 
                new SpawnGroup(EnemyType.Enemy01, 1, 1),
                new SpawnGroup(EnemyType.Enemy02, 1, 1), 
                new SpawnGroup(EnemyType.Enemy07, 1, 3),
                
            };
            spawnInfoMedium = new SpawnGroup[5] 
            { 
                new SpawnGroup(EnemyType.Enemy03, 1, 1),
                new SpawnGroup(EnemyType.Enemy08, 1, 3),
                new SpawnGroup(EnemyType.Enemy05, 1, 1), 
                new SpawnGroup(EnemyType.Enemy09, 1, 1), 
                new SpawnGroup(EnemyType.Enemy11, 1, 1),
                
            };
            spawnInfoHigh = new SpawnGroup[4] 
            { 
                new SpawnGroup(EnemyType.Enemy12, 1, 1),
                new SpawnGroup(EnemyType.Enemy06, 1, 3), 
                new SpawnGroup(EnemyType.Enemy04, 1, 1), 
                new SpawnGroup(EnemyType.Enemy10, 1, 1),
                
            };
        }

        #endregion //Respawning

        /// <summary>
        /// Draws nothing once the scale reaches 6. Alpha stays 0.15 up to scale 3 and then falls
        /// linearly; at scale 4.5 it is 0.15 * (1 - 1.5 / 3) = 0.075.
        /// </summary>
        public void DrawNewWaveEffect(SpriteBatch spriteBatch)
        {
            if (newWaveScale >= nwMAXSCALE)
                return;

            if (newWaveScale > nwFADEOUT)
            {
                newWaveAlpha = 0.15f * (1f - ((newWaveScale - nwFADEOUT) / nwFADEDIFFERENCE));
            }
            else
                newWaveAlpha = 0.15f;

            Viewport view = screenManager.GraphicsDevice.Viewport;
            spriteBatch.Begin(SpriteBlendMode.Additive);

            // The 512 by 512 atlas region is drawn with its origin at 256, 256, so it scales about
            // the centre of the title-safe area.
            spriteBatch.Draw(screenManager.GGRes.t_mega,
                new Vector2(view.TitleSafeArea.Center.X, view.TitleSafeArea.Center.Y),
                new Rectangle(1454, 1408, 512, 512),
                new Color(0.8f, 1f, 0.8f, newWaveAlpha),
                0f,
                new Vector2(256f, 256f),
                newWaveScale,
                SpriteEffects.None, 0f);

            spriteBatch.End();
        }

        #region Enemy AI Helpers

        /// <summary>
        /// Only enemies without a target (TargetIndex -1), inside the AABB2D.AreaAroundPoint(pos,
        /// 512f) box and for which SpecialRayCast from pos returns true, are given the target;
        /// enemies that already have a target keep it.
        /// </summary>
        public void AlertNearbyEnemies(int target, Vector2 pos)
        {
            for (int i = 0; i < EnemiesToUpdate.Count; i++)
            {
                if (EnemiesToUpdate[i].TargetIndex == -1 &&
                    Oak.PositionInsideAABB2D(Oak.V3toV2(EnemiesToUpdate[i].Position), AABB2D.AreaAroundPoint(pos, 512f)))
                {
                    if (screen.SpecialRayCast(pos,
                        Oak.V3toV2(EnemiesToUpdate[i].Position), null, -1, null))
                    {
                        EnemiesToUpdate[i].SetTarget(target, false);
                    }
                }
            }

        }

        #endregion
    }
}
