#region Using Statements
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using System.Xml.Serialization;
using System.IO;
#endregion

namespace PhysCoop
{
    /// <summary>
    /// This screen implements the actual game logic.
    /// </summary>
    public class GameplayScreen : GameScreen
    {
        #region Private Variables

        private const float STATICLIGHTRADIUSADJUST = 1.0f;
        private const float STATICLIGHTINTENSITYADJUST = 0.75f;

        /// <summary>
        /// Scratch list that every MoveObject call refills with the boxes of characters near the
        /// move; 100 is only the starting capacity and the list grows if needed.
        /// </summary>
        private List<AABB2D> t_AABB_List;
        /// <summary>
        /// Scratch list of rooms near the current move or ray. MoveObject and SpecialRayCast both
        /// clear and refill it, so its contents hold only until the next call to either.
        /// </summary>
        private List<LevelFileData.Room> t_Room_List;
        /// <summary>
        /// Contacts found in one collision check of MoveObject; it is cleared before every recheck.
        /// </summary>
        private List<MoveCollision> t_collisions;
        /// <summary>
        /// Areas already taken off the queue in FindFreeSpace's breadth-first search; an exit is
        /// followed only when its target is not in this list.
        /// </summary>
        private List<LevelFileData.Area> t_Area_List;
        /// <summary>
        /// Breadth-first frontier of FindFreeSpace, seeded with the start area on each call.
        /// </summary>
        private Queue<LevelFileData.Area> t_Area_Queue;

        #endregion

        #region Public Variables

        /// <summary>
        /// Follows the positions of joined players; its target list is cleared and refilled in
        /// every unpaused HandleInput frame before camera.Update runs, and its frustum decides
        /// which rooms get drawn.
        /// </summary>
        public TopDownCamera camera;

        /// <summary>
        /// When set, the next Draw renders every room into the separate static shadow target once,
        /// keeps the result in hiddenShadowMap, then clears this flag and releases that target.
        /// </summary>
        public bool ShouldRenderHiddenShadows = false;
        /// <summary>
        /// Stays at -1 while the map runs. A positive value counts down by one per update frame and
        /// blocks player controls; when it reaches 0, DoMapEnd runs. Any value of 0 or more hides
        /// players and shields in Draw. For example, 120 ends the map 120 update frames later.
        /// </summary>
        public int MapAlreadyFailedTimer = -1;
        public List<Vector3> DebugPosList = new List<Vector3>();
        /// <summary>
        /// Rooms whose bounding box meets the camera frustum, rebuilt each update; RenderWalls
        /// draws only the rooms in this list. In the frame that bakes the static shadows, Draw
        /// fills it with all rooms.
        /// </summary>
        public List<LevelFileData.Room> roomsInCameraFrustum = new List<LevelFileData.Room>(12);
        /// <summary>
        /// One slot per possible player. LoadContent fills every index with a Player whether or not
        /// that person has joined; ScreenManager.PlayerIsInGame decides which slots are updated and
        /// drawn.
        /// </summary>
        public Player[] playerList = new Player[GameLimits.MaxPlayers];

        /// <summary>
        /// Filled by DoMapEnd with scores and the title line, then handed to the results screen.
        /// </summary>
        public Statistics stats = new Statistics();

        /// <summary>
        /// Every character that takes part in collisions, ray hits and free-space checks. Joined
        /// players are added in LoadContent and on join and removed on sign-out; PlacePlayerNear
        /// and SpecialRayCast treat the entries that are not Player as enemies.
        /// </summary>
        public List<Character> AllCharactersInGame = new List<Character>(128);

        #endregion

        #region Private Screen Specific Variables

        /// <summary>
        /// False until SetupMapManager has built all level geometry. While it is false, HandleInput
        /// only runs the setup and Draw returns at once.
        /// </summary>
        private bool SetupMapCompleted = false;
        
        /// <summary>
        /// Set by the constructor for stage 1.
        /// </summary>
        public bool TutorialMode = false;
        public int TutorialStep = 0;

        /// <summary>
        /// Shared health pool of all players; Draw scales the bar width by GlobalPlayerHealth /
        /// GlobalPlayerHealthMax.
        /// </summary>
        public int GlobalPlayerHealthMax;
        public int GlobalPlayerHealth;

        /// <summary>
        /// Difficulty values set from the save's difficulty in LoadContent; this screen only stores
        /// them.
        /// </summary>
        public float DifficultyGlobalHealthDamageMultiplier;
        public int DifficultyScoreMultiplier;
        public int DifficultyReactionTimeBase;
        public float FFGlobalHealthDamageMultiplier;

        public ProjectileManager ProjectilesManager;

        /// <summary>
        /// Screen rectangle of the shared health bar, recomputed every Draw.
        /// </summary>
        public Rectangle GlobalHealthBar;

        public ParticleEffectManager particleEffectManager;
        public PickupManager pickupManager;
        public AIManager ai;
        public AnimatedTextManager animTextManager;

        /// <summary>
        /// Box covering the camera target and every room in the frustum, rebuilt every update
        /// frame, so readers see the extents of the last update.
        /// </summary>
        public AABB2D roomsInCameraFrustumAABB;

        /// <summary>
        /// Declaration for VertexPositionNormalTexture data, used by the debris, pickup and
        /// instanced enemy draws.
        /// </summary>
        public VertexDeclaration DefaultVertexDeclaration;

        private ContentManager content;
        private SpriteBatch spriteBatch;
        /// <summary>
        /// Reads the static graphics manager of the PhysCoop type, so the static render helpers can
        /// reach the device without an instance.
        /// </summary>
        private static GraphicsDeviceManager graphics { get { return PhysCoop.graphics; } }

        private AudioEngine audioEngine;
        private WaveBank waveBank;
        /// <summary>
        /// Public so other objects can play cues; UnloadContent releases it together with the wave
        /// bank and the audio engine.
        /// </summary>
        public SoundBank soundBank;
        /// <summary>
        /// Category whose volume follows the sound setting; SilenceGame sets it to zero.
        /// </summary>
        private AudioCategory soundCategory;
        /// <summary>
        /// Number of player slots scanned for joins and controls in HandleInput.
        /// </summary>
        private int playerCount = GameLimits.MaxPlayers;

        public Random rnd = new Random();
        /// <summary>
        /// When true, the next HandleInput applies the sound volume from the settings; SilenceGame
        /// sets it so the volume returns once input handling resumes.
        /// </summary>
        private bool needToUpdateVolume = true;

        /// <summary>
        /// Fixed directional light for shadow mapping. Its combined view and orthographic
        /// projection is built once in the constructor and reused every frame by the shadow and lit
        /// effects.
        /// </summary>
        public class ShadowLight
        {
            private const float lightDistance = 1410.0f;
            private const float farOffset = 1500.0f;

            private Vector3 target;
            public Matrix ViewProjection;

            /// <summary>
            /// Points from the scene toward the light; the lit effects receive its negation as the
            /// light direction.
            /// </summary>
            public Vector3 InvLightDir = Vector3.Normalize(new Vector3(-0.35f, 0.8f, 0.2f));

            public ShadowLight()
            {
                this.target = new Vector3(2304f, 0f, 1376f);
                // The eye sits 1410 units from the target along InvLightDir and looks back at it.
                // The 4800 by 5800 orthographic box reaches from 0.1 to 2910 units, 1500 beyond
                // the target, so geometry behind the target still lands in the map.
                this.ViewProjection = Matrix.CreateLookAt(target + InvLightDir * lightDistance, target, Vector3.Up) * Matrix.CreateOrthographic(4800f, 5800f, 0.1f, lightDistance + farOffset);
            }
        }
        /// <summary>
        /// Level data read from the stage XML in the constructor; the setup steps later add
        /// buffers, exits, shooting points and window vertices to it.
        /// </summary>
        public LevelFileData Level;
        private int stageID;
        /// <summary>
        /// True until the first LoadContent, which creates the camera, players, difficulty values
        /// and managers only on that call.
        /// </summary>
        private bool firstRun;

        public Texture2D t_Black;

        /// <summary>
        /// Device depth buffer, saved at the start of each Draw so it can be put back after the
        /// shadow passes use shadowDepthStencil.
        /// </summary>
        private DepthStencilBuffer depthStencilDefault;
        /// <summary>
        /// 2048 square depth buffer paired with the 2048 square shadow targets; a render target
        /// needs a depth buffer at least its own size.
        /// </summary>
        private DepthStencilBuffer shadowDepthStencil;
        /// <summary>
        /// Receives the per-frame shadow depths of static and moving geometry.
        /// </summary>
        private RenderTarget2D VisibleShadowRenderTarget;
        /// <summary>
        /// Receives the one-time depths of all static level geometry; set to null once baked.
        /// </summary>
        private RenderTarget2D HiddenShadowRenderTarget;
        /// <summary>
        /// Resolved textures of the two targets: visibleShadowMap is refreshed every Draw,
        /// hiddenShadowMap only when the static map is baked.
        /// </summary>
        private Texture2D visibleShadowMap;
        private Texture2D hiddenShadowMap;
        private ShadowLight shadowLight;

        #endregion

        #region Public Screen Specific Structs

        /// <summary>
        /// Result of FindFreeSpace: the chosen point, the area it lies in, and whether it is a
        /// fallback point that overlaps a non-player character.
        /// </summary>
        public struct FreePlaceResult
        {
            public Vector3 Position;
            public LevelFileData.Area Area;
            public bool NonPlayerOverlap;

            public FreePlaceResult(Vector3 pos, LevelFileData.Area area, bool overlap)
            {
                NonPlayerOverlap = overlap;
                Position = pos;
                Area = area;
            }
        }

        #endregion

        #region Private Screen Specific Structs

        /// <summary>
        /// One contact found by MoveObject: the side to push out from and the box that was hit.
        /// </summary>
        private struct MoveCollision
        {
            public AADirection Type;
            public AABB2D AABB;

            public MoveCollision(AADirection collisionType, AABB2D aabb)
            {
                Type = collisionType;
                AABB = aabb;
            }
        }

        #endregion

        #region Public Screen Specific Enums

        /// <summary>
        /// Quadrant of a 2D movement. UpdateDirectionSector assigns Up to negative Y and Left to
        /// negative X, and a zero component counts as Right or Down.
        /// </summary>
        public enum MoveDirectionSector
        {
            UpLeft,
            UpRight,
            DownLeft,
            DownRight
        }

        #endregion

        #region Initialization

        /// <summary>
        /// Constructor.
        /// </summary>
        public GameplayScreen(int p_stageID)
        {
            // firstRun lets LoadContent build the camera, players and managers only on its first
            // call.
            this.firstRun = true;
            this.stageID = p_stageID;

            if (this.stageID == 1)
                this.TutorialMode = true;

            this.TransitionOnTime = TimeSpan.FromSeconds(1.5);
            this.TransitionOffTime = TimeSpan.FromSeconds(0.5);

            // The stage number padded to three digits names the file, so stage 7 loads 007.xml
            // from the stages folder under the title location.
            string levelName = stageID.ToString().PadLeft(3, '0');

            XmlSerializer levelSerializer = new XmlSerializer(typeof(LevelFileData));
            FileStream fs = new FileStream(Path.Combine(StorageContainer.TitleLocation, "Content", "stages", levelName + ".xml"), FileMode.Open, FileAccess.Read);
            this.Level = (LevelFileData)levelSerializer.Deserialize(fs);
            fs.Close();

            // Each room's 2D box spans WORLDROOMSIZE from its X/Z position. Room queries,
            // collision caching and level bounds all rely on these boxes, so they are built here
            // before LoadContent reads the level.
            foreach (LevelFileData.Room r in this.Level.RoomList)
                r.AABB = new AABB2D(r.RoomPos.V3toV2(), r.RoomPos.V3toV2() + new Vector2(LevelFileData.Room.WORLDROOMSIZE, LevelFileData.Room.WORLDROOMSIZE));
        }

        /// <summary>
        /// Loads graphics content for this screen.
        /// </summary>
        public override void LoadContent()
        {
            // The content manager survives later LoadContent calls and is created only if missing.
            if (this.content == null)
                this.content = new ContentManager(ScreenManager.Game.Services, "Content");

            // Scratch collections are sized from the level so the collision, ray and search code
            // can clear and reuse them instead of allocating on each call.
            this.t_AABB_List = new List<AABB2D>(100);
            this.t_Room_List = new List<LevelFileData.Room>(this.Level.RoomList.Count);
            this.t_collisions = new List<MoveCollision>(10);

            this.t_Area_List = new List<LevelFileData.Area>(Level.AreaList.Count);
            this.t_Area_Queue = new Queue<LevelFileData.Area>(Level.AreaList.Count);

            // Shared effects and textures must exist before the loading bar and the managers below
            // use them.
            ScreenManager.GGRes.SetupResources();

            this.DefaultVertexDeclaration = new VertexDeclaration(ScreenManager.GraphicsDevice, VertexPositionNormalTexture.VertexElements);

            this.spriteBatch = new SpriteBatch(graphics.GraphicsDevice);
            // Draws an empty loading bar straight away, before the slower audio and manager setup.
            PresentLoadingBar(0);

            this.particleEffectManager = new ParticleEffectManager(ScreenManager, this);
            this.ProjectilesManager = new ProjectileManager(this);
            this.audioEngine = new AudioEngine(@"Content\audio\GameSounds.xgs");
            this.waveBank = new WaveBank(this.audioEngine, @"Content\audio\Wave Bank.xwb");
            this.soundBank = new SoundBank(this.audioEngine, @"Content\audio\Sound Bank.xsb");
            this.soundCategory = this.audioEngine.GetCategory("Default");
            this.ScreenManager.SwitchToInGameMusic();

            PresentationParameters pp = this.ScreenManager.GraphicsDevice.PresentationParameters;

            // The two shadow targets use single-channel 32-bit float surfaces at 2048 square,
            // matched by a 2048 square depth-stencil buffer. They are recreated on every
            // LoadContent, unlike the state guarded by firstRun.
            this.shadowDepthStencil = new DepthStencilBuffer(this.ScreenManager.GraphicsDevice, 2048, 2048, DepthFormat.Depth24Stencil8Single);
            this.VisibleShadowRenderTarget = new RenderTarget2D(this.ScreenManager.GraphicsDevice, 2048, 2048, 1, SurfaceFormat.Single);
            this.HiddenShadowRenderTarget = new RenderTarget2D(this.ScreenManager.GraphicsDevice, 2048, 2048, 1, SurfaceFormat.Single);

            if (this.firstRun)
            {
                this.firstRun = false;
                
                this.Level.WallVertexDeclaration = new VertexDeclaration(ScreenManager.GraphicsDevice, WallVertexFormat.VertexElements);
                this.Level.StuffVertexDeclaration = new VertexDeclaration(ScreenManager.GraphicsDevice, StuffVertexFormat.VertexElements);
                this.Level.WindowsVertexDeclaration = new VertexDeclaration(ScreenManager.GraphicsDevice, VertexPositionTransparency.VertexElements);

                List<LevelFileData.Room> usableRooms = new List<LevelFileData.Room>();
                foreach (LevelFileData.Room r in Level.RoomList)
                {
                    // A room whose player start lies within 16 units of the room's own X/Z
                    // position is skipped as a spawn choice; at least one room needs a start
                    // farther away, or the random pick below indexes an empty list.
                    if (Vector2.Distance(r.RoomPlayerStart, new Vector2(r.RoomPos.X, r.RoomPos.Z)) <= 16)
                        continue;
                    usableRooms.Add(r);
                }
                // The start point of a random usable room is handed to the camera and is the base
                // from which every player slot is offset.
                Vector2 RoomStart = usableRooms[rnd.Next(usableRooms.Count)].RoomPlayerStart;
                Vector3 centerPos = RoomStart.V2toV3();

                // Bounds of the whole level, grown from a zero box, so the result always contains
                // the origin as well as every room. The camera receives it.
                AABB2D LevelAABB = new AABB2D(Vector2.Zero, Vector2.Zero);

                foreach(LevelFileData.Room r in Level.RoomList)
                {
                    if (r.AABB.Min.X < LevelAABB.Min.X) LevelAABB.Min.X = r.AABB.Min.X;
                    if (r.AABB.Min.Y < LevelAABB.Min.Y) LevelAABB.Min.Y = r.AABB.Min.Y;
                    if (r.AABB.Max.X > LevelAABB.Max.X) LevelAABB.Max.X = r.AABB.Max.X;
                    if (r.AABB.Max.Y > LevelAABB.Max.Y) LevelAABB.Max.Y = r.AABB.Max.Y;
                }

                this.camera = new TopDownCamera(centerPos, LevelAABB);

                this.shadowLight = new ShadowLight();

                Weapon.SetupWeaponAttributes(ScreenManager);

                // Slots 0 to 3 start 50 units from the centre in both X and Z, one per corner; any
                // other index keeps a zero offset. Each slot gets the area found at its start
                // point, but only joined players are registered as characters.
                for (int x = 0; x < GameLimits.MaxPlayers; x++)
                {
                    Vector3 localOffset = Vector3.Zero;
                    switch (x)
                    {
                        case 0: localOffset = new Vector3(-50, 0, -50); break;
                        case 1: localOffset = new Vector3(50, 0, -50); break;
                        case 2: localOffset = new Vector3(-50, 0, 50); break;
                        case 3: localOffset = new Vector3(50, 0, 50); break;
                    }
                    Player p = new Player();
                    p.InitPlayer(x, ScreenManager, this, centerPos + localOffset, GetClosestAreaAtPosition(centerPos + localOffset));
                    this.playerList[x] = p;
                    if (ScreenManager.PlayerIsInGame[x])
                        this.AllCharactersInGame.Add(p);
                }

                // Difficulty 0 to 3 sets the score multiplier, the friendly-fire and general
                // damage multipliers for the shared health, and the AI reaction base; any other
                // value leaves them at zero.
                switch(this.ScreenManager.GameSaveInfo.GameDifficulty)
                {
                    case 0: // easy
                        this.DifficultyScoreMultiplier = 1;
                        this.FFGlobalHealthDamageMultiplier = 0.25f;
                        this.DifficultyGlobalHealthDamageMultiplier = 1;
                        this.DifficultyReactionTimeBase = 20; // 1/3 sec delay
                        break;
                    case 1: // medium
                        this.DifficultyScoreMultiplier = 2;
                        this.FFGlobalHealthDamageMultiplier = 0.5f;
                        this.DifficultyGlobalHealthDamageMultiplier = 2f;
                        this.DifficultyReactionTimeBase = 15; // 1/4 sec delay
                        break;
                    case 2: // hard
                        this.DifficultyScoreMultiplier = 3;
                        this.FFGlobalHealthDamageMultiplier = 0.75f;
                        this.DifficultyGlobalHealthDamageMultiplier = 3f;
                        this.DifficultyReactionTimeBase = 10; // 1/6 sec delay
                        break;
                    case 3: // insane
                        this.DifficultyScoreMultiplier = 4;
                        this.FFGlobalHealthDamageMultiplier = 1.0f;
                        this.DifficultyGlobalHealthDamageMultiplier = 4f;
                        this.DifficultyReactionTimeBase = 5; // 1/12 sec delay
                        break;
                }

                // The shared pool starts full at 4000.
                this.GlobalPlayerHealthMax = 4000;
                this.GlobalPlayerHealth = this.GlobalPlayerHealthMax;

                this.animTextManager = new AnimatedTextManager(ScreenManager, this);
                this.pickupManager = new PickupManager(ScreenManager, this);

                // The AI manager receives the text manager, so animTextManager must be created
                // first.
                this.ai = new AIManager(this, animTextManager);
                
            }
        }

        /// <summary>
        /// Unloads graphics content for this screen.
        /// </summary>
        public override void UnloadContent()
        {
            // Sound bank and wave bank are released before the audio engine they were created
            // from.
            soundBank.Dispose();
            waveBank.Dispose();
            audioEngine.Dispose();
            spriteBatch.Dispose();
            shadowDepthStencil.Dispose();
            VisibleShadowRenderTarget.Dispose();
            // The hidden target is already released once the hidden shadows have been drawn.
            if (HiddenShadowRenderTarget != null)
                HiddenShadowRenderTarget.Dispose();
            this.content.Unload();
        }

        #endregion

        #region Update

        /// <summary>
        /// Updates the state of the game. This method checks the GameScreen.IsActive
        /// property, so the game will stop updating when the pause menu is active,
        /// or if you tab away to a different application.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            if (IsActive)
            {
            }
        }

        #endregion

        #region HandleInput

        /// <summary>
        /// Lets the game respond to player input.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            // Runs once after start and once after each SilenceGame. A sound setting of 5 maps to
            // full volume 1.0, and 3 maps to 0.6.
            if (needToUpdateVolume)
            {
                needToUpdateVolume = false;
                soundCategory.SetVolume(ScreenManager.GlobalSettings.SoundVolume / 5f);
            }

            // The audio engine is updated every input frame, including during setup, so cue and
            // volume changes take effect.
            audioEngine.Update();

            // The first input frame after loading builds all level geometry in one blocking call
            // that draws its own loading bar; normal play starts on the next frame.
            if (!SetupMapCompleted)
            {
                SetupMapManager();
            }
            else
            {
                bool nowPaused = false;
                // A disconnected main pad always pauses. Otherwise a joined, signed-in player who
                // presses pause pauses the game, and so does such a player's disconnected pad when
                // PauseOnAnyDisconnectedGamepad is set.
                if (!input.CurrentGamePadStates[(int)ScreenManager.MainPlayer].IsConnected)
                {
                    nowPaused = true;
                }
                else
                {
                    foreach (SignedInGamer g in SignedInGamer.SignedInGamers)
                    {
                        if (ScreenManager.PlayerIsInGame[(int)g.PlayerIndex])
                        {
                            if (input.IsPauseGame(g.PlayerIndex) ||
                               (!input.CurrentGamePadStates[(int)g.PlayerIndex].IsConnected && ScreenManager.PauseOnAnyDisconnectedGamepad))
                            {
                                nowPaused = true;
                                break;
                            }
                        }
                    }
                }

                if (nowPaused)
                {
                    // In the frame that adds the pause menu, all gameplay updates below are
                    // skipped.
                    ScreenManager.AddScreen(new PauseMenuScreen(this.ScreenManager), null);
                }
                else
                {
                    // update camera target list
                    this.camera.Targets.Clear();
                    // Every slot is either a join candidate or a joined player whose position goes
                    // into the camera targets.
                    for (int x = 0; x < playerCount; x++)
                    {
                        if (!ScreenManager.PlayerIsInGame[x])
                        {
                            // Start, X or A on a slot that has not joined adds that player if
                            // signed in, or opens the sign-in guide when it is not already
                            // showing.
                            if (input.PressedStart(x) || input.PressedX(x) || input.PressedA(x))
                            {
                                if (ScreenManager.PlayerIsSignedIn[x])
                                    HandleSignedInPlayerJoin((PlayerIndex)x);
                                else
                                    if (!Guide.IsVisible) Guide.ShowSignIn(GameLimits.MaxPlayers, false);
                            }
                        }
                        else
                        {
                            // The position is added before the lock check, so the camera keeps
                            // framing players whose controls are locked.
                            this.camera.Targets.Add(playerList[x].Position);
                            // While the AI locks player actions or the failure countdown runs,
                            // this player's controls are ignored for the frame.
                            if (ai.PlayerLockedActions || this.MapAlreadyFailedTimer > 0) continue;

                            playerList[x].Update(input);

                            // Either trigger above zero calls Fire on every frame it stays down.
                            if (input.LeftTriggerCurrent(x) > 0 || input.RightTriggerCurrent(x) > 0)
                            {
                                playerList[x].SelectedWeapon.Fire();
                            }

                            if (input.PressedRightBumper(x))
                            {
                                // Cycles forward with wrap-around: with three weapons and index 2
                                // selected, 3 wraps to 0. If the selected weapon is not in the
                                // list, IndexOf gives -1 and the result is 0.
                                int cindex = playerList[x].WeaponList.IndexOf(playerList[x].SelectedWeapon) + 1;
                                if (cindex >= playerList[x].WeaponList.Count)
                                    cindex = 0;
                                playerList[x].SwitchWeapon(cindex);
                            }

                            if (input.PressedLeftBumper(x))
                            {
                                // Cycles backward with wrap-around: index 0 becomes -1, which is
                                // replaced by the last index, 2 with three weapons.
                                int cindex = playerList[x].WeaponList.IndexOf(playerList[x].SelectedWeapon) - 1;
                                if (cindex < 0)
                                    cindex = playerList[x].WeaponList.Count - 1;
                                playerList[x].SwitchWeapon(cindex);
                            }

                            // X reloads here, while on a slot that has not joined it requests a
                            // join above.
                            if (input.PressedX(x))
                                playerList[x].SelectedWeapon.Reload();

                            // Holding down wins when down and up are both held.
                            if (input.HoldDPadDown(x))
                                camera.ZoomOut();
                            else if (input.HoldDPadUp(x))
                                camera.ZoomIn();
                        }
                    }
                    // The camera updates after the target list is complete, so this frame's player
                    // positions drive it and the frustum test below.
                    this.camera.Update();

                    // update rooms in camera frustum array
                    roomsInCameraFrustum.Clear();
                    // Only rooms whose bounding box meets the new frustum have walls drawn this
                    // frame.
                    foreach (LevelFileData.Room r in this.Level.RoomList)
                    {
                        if (this.camera.BoundingFrustum.Intersects(r.BoundingBox))
                            roomsInCameraFrustum.Add(r);
                    }

                    //update Frustum Bounding Extents Calc
                    this.roomsInCameraFrustumAABB.Min = this.camera.TargetPos.V3toV2();
                    this.roomsInCameraFrustumAABB.Max = this.camera.TargetPos.V3toV2();

                    // Grows a box from the camera target point to cover every visible room; with
                    // no visible rooms it stays the single target point. Example: target (500,
                    // 500) and one room from (0, 0) to (512, 512) gives (0, 0) to (512, 512).
                    foreach (LevelFileData.Room r in this.roomsInCameraFrustum)
                    {
                        if (r.AABB.Min.X < this.roomsInCameraFrustumAABB.Min.X)
                            this.roomsInCameraFrustumAABB.Min.X = r.AABB.Min.X;
                        if (r.AABB.Min.Y < this.roomsInCameraFrustumAABB.Min.Y)
                            this.roomsInCameraFrustumAABB.Min.Y = r.AABB.Min.Y;
                        if (r.AABB.Max.X > this.roomsInCameraFrustumAABB.Max.X)
                            this.roomsInCameraFrustumAABB.Max.X = r.AABB.Max.X;
                        if (r.AABB.Max.Y > this.roomsInCameraFrustumAABB.Max.Y)
                            this.roomsInCameraFrustumAABB.Max.Y = r.AABB.Max.Y;
                    }

                    // Particles and projectiles advance before VIS, AI, text and pickups in every
                    // unpaused update.
                    this.particleEffectManager.Update();
                    this.ProjectilesManager.Update();

                    // Only joined players rebuild their VIS data, which Draw turns into the
                    // stencil mask.
                    for (int x = 0; x < GameLimits.MaxPlayers; x++)
                        if(ScreenManager.PlayerIsInGame[x])
                            playerList[x].UpdatePlayerVIS();

                    this.ai.Update();
                    this.animTextManager.Update();
                    this.pickupManager.Update();

                    // Counts the failure delay down once per update. The step from 1 to 0 calls
                    // DoMapEnd once, and this code leaves the timer at 0 afterwards.
                    if (this.MapAlreadyFailedTimer > 0)
                    {
                        this.MapAlreadyFailedTimer--;
                        if (this.MapAlreadyFailedTimer == 0)
                            DoMapEnd();
                    }

                    if(this.TutorialMode)
                    {
                        switch(this.TutorialStep)
                        {
                            case 0:
                                TutorialStep++;
                                break;

                            case 1:
                            break;
                        }
                    }


                }
            }
        }
        #endregion
        #region Draw

        /// <summary>
        /// Resets the device to the state the 3D passes expect: back-face culling, depth testing,
        /// opaque blending, no alpha test, and wrapped, filtered sampling on sampler 0. Draw calls
        /// it first because SpriteBatch and the passes before it leave other states set.
        /// </summary>
        private static void Restore_3DSettings()
        {
            graphics.GraphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
            graphics.GraphicsDevice.RenderState.DepthBufferEnable = true;
            graphics.GraphicsDevice.RenderState.AlphaBlendEnable = false;
            graphics.GraphicsDevice.RenderState.AlphaBlendOperation = BlendFunction.Add;
            graphics.GraphicsDevice.RenderState.SourceBlend = Blend.One;
            graphics.GraphicsDevice.RenderState.DestinationBlend = Blend.Zero;
            graphics.GraphicsDevice.RenderState.SeparateAlphaBlendEnabled = false;
            graphics.GraphicsDevice.RenderState.AlphaTestEnable = false;
            graphics.GraphicsDevice.RenderState.AlphaFunction = CompareFunction.Always;
            graphics.GraphicsDevice.RenderState.ReferenceAlpha = 0;
            graphics.GraphicsDevice.SamplerStates[0].AddressU = TextureAddressMode.Wrap;
            graphics.GraphicsDevice.SamplerStates[0].AddressV = TextureAddressMode.Wrap;
            graphics.GraphicsDevice.SamplerStates[0].MagFilter = TextureFilter.Linear;
            graphics.GraphicsDevice.SamplerStates[0].MinFilter = TextureFilter.Anisotropic;
            graphics.GraphicsDevice.SamplerStates[0].MipFilter = TextureFilter.Linear;
            graphics.GraphicsDevice.SamplerStates[0].MipMapLevelOfDetailBias = 0;
            graphics.GraphicsDevice.SamplerStates[0].MaxMipLevel = 0;
            // Anisotropy is capped at 4 or the device's maximum, whichever is lower.
            graphics.GraphicsDevice.SamplerStates[0].MaxAnisotropy = Math.Min(4, graphics.GraphicsDevice.GraphicsDeviceCapabilities.MaxAnisotropy);
        }

        /// <summary>
        /// Draws the gameplay screen.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // Nothing is drawn until SetupMapManager has built the level buffers.
            if (!SetupMapCompleted)
                return;

            Restore_3DSettings();

            // Every frame the effects get the light matrix, the camera matrix, the shared texture
            // and the static shadow map; the lit effects are switched to the per-frame map later,
            // before the second stencil pass.
            this.ScreenManager.GGRes.ShadowEffect.Parameters["ViewProjection"].SetValue(this.shadowLight.ViewProjection);
            this.ScreenManager.GGRes.StaticShadowEffect.Parameters["ViewProjection"].SetValue(this.shadowLight.ViewProjection);

            this.ScreenManager.GGRes.WallEffect.Parameters["ViewProjection"].SetValue(this.camera.ViewProjection);
            this.ScreenManager.GGRes.WallEffect.Parameters["ShadowLightViewProjection"].SetValue(this.shadowLight.ViewProjection);
            this.ScreenManager.GGRes.WallEffect.Parameters["BaseTexture"].SetValue(this.ScreenManager.GGRes.t_mega);
            this.ScreenManager.GGRes.WallEffect.Parameters["DamageTexture"].SetValue(this.ScreenManager.GGRes.t_damageTexture);
            this.ScreenManager.GGRes.WallEffect.Parameters["ShadowMap"].SetValue(hiddenShadowMap);
            this.ScreenManager.GGRes.WallEffect.Parameters["camPos"].SetValue(this.camera.CamPos);
            this.ScreenManager.GGRes.WallEffect.Parameters["ShadowLightDirection"].SetValue(-this.shadowLight.InvLightDir);
            this.ScreenManager.GGRes.WallEffect.Parameters["MaxDamageTiles"].SetValue(LevelFileData.MAXDAMAGETILES);

            this.ScreenManager.GGRes.StuffEffect.Parameters["ViewProjection"].SetValue(this.camera.ViewProjection);
            this.ScreenManager.GGRes.StuffEffect.Parameters["ShadowLightViewProjection"].SetValue(this.shadowLight.ViewProjection);
            this.ScreenManager.GGRes.StuffEffect.Parameters["BaseTexture"].SetValue(this.ScreenManager.GGRes.t_mega);
            this.ScreenManager.GGRes.StuffEffect.Parameters["ShadowMap"].SetValue(hiddenShadowMap);
            this.ScreenManager.GGRes.StuffEffect.Parameters["camPos"].SetValue(this.camera.CamPos);
            this.ScreenManager.GGRes.StuffEffect.Parameters["ShadowLightDirection"].SetValue(-this.shadowLight.InvLightDir);

            this.ScreenManager.GGRes.ShinyStuffEffect.Parameters["ViewProjection"].SetValue(this.camera.ViewProjection);
            this.ScreenManager.GGRes.ShinyStuffEffect.Parameters["ShadowLightViewProjection"].SetValue(this.shadowLight.ViewProjection);
            this.ScreenManager.GGRes.ShinyStuffEffect.Parameters["BaseTexture"].SetValue(this.ScreenManager.GGRes.t_mega);
            this.ScreenManager.GGRes.ShinyStuffEffect.Parameters["ShadowMap"].SetValue(hiddenShadowMap);
            this.ScreenManager.GGRes.ShinyStuffEffect.Parameters["camPos"].SetValue(this.camera.CamPos);
            this.ScreenManager.GGRes.ShinyStuffEffect.Parameters["ShadowLightDirection"].SetValue(-this.shadowLight.InvLightDir);
            this.ScreenManager.GGRes.ShinyStuffEffect.Parameters["SpecularStrength"].SetValue(0.4f);
            this.ScreenManager.GGRes.ShinyStuffEffect.Parameters["SpecularGloss"].SetValue(32);

            this.ScreenManager.GGRes.GenericEffect.Parameters["ViewProjection"].SetValue(this.camera.ViewProjection);
            this.ScreenManager.GGRes.GenericEffect.Parameters["ShadowLightViewProjection"].SetValue(this.shadowLight.ViewProjection);
            this.ScreenManager.GGRes.GenericEffect.Parameters["BaseTexture"].SetValue(this.ScreenManager.GGRes.t_mega);
            this.ScreenManager.GGRes.GenericEffect.Parameters["ShadowMap"].SetValue(hiddenShadowMap);
            this.ScreenManager.GGRes.GenericEffect.Parameters["camPos"].SetValue(this.camera.CamPos);
            this.ScreenManager.GGRes.GenericEffect.Parameters["ShadowLightDirection"].SetValue(-this.shadowLight.InvLightDir);

            this.ScreenManager.GGRes.InstancedShadowEffectXBOX.Parameters["ViewProjection"].SetValue(this.shadowLight.ViewProjection);

            this.ScreenManager.GGRes.InstancedGenericEffectXBOX.Parameters["ViewProjection"].SetValue(this.camera.ViewProjection);
            this.ScreenManager.GGRes.InstancedGenericEffectXBOX.Parameters["ShadowLightViewProjection"].SetValue(this.shadowLight.ViewProjection);
            this.ScreenManager.GGRes.InstancedGenericEffectXBOX.Parameters["BaseTexture"].SetValue(this.ScreenManager.GGRes.t_mega);
            this.ScreenManager.GGRes.InstancedGenericEffectXBOX.Parameters["ShadowMap"].SetValue(hiddenShadowMap);
            this.ScreenManager.GGRes.InstancedGenericEffectXBOX.Parameters["camPos"].SetValue(this.camera.CamPos);
            this.ScreenManager.GGRes.InstancedGenericEffectXBOX.Parameters["ShadowLightDirection"].SetValue(-this.shadowLight.InvLightDir);

            // Begin SHADOW MAPPING

            this.depthStencilDefault = this.ScreenManager.GraphicsDevice.DepthStencilBuffer;
            // The shadow passes render into a 2048 target, so the matching 2048 depth buffer
            // replaces the device's own until the passes end.
            this.ScreenManager.GraphicsDevice.SetRenderTarget(0, this.VisibleShadowRenderTarget);
            this.ScreenManager.GraphicsDevice.DepthStencilBuffer = shadowDepthStencil;

            // Static bake: every room goes into the room list for this frame, so the static map
            // covers the whole level, and the visible and colour passes that follow also draw
            // every room.
            if (this.ShouldRenderHiddenShadows)
            {
                roomsInCameraFrustum.Clear();
                foreach (LevelFileData.Room r in this.Level.RoomList)
                    roomsInCameraFrustum.Add(r);

                // Clearing the flag makes the bake run in one frame only.
                this.ShouldRenderHiddenShadows = false;

                this.ScreenManager.GraphicsDevice.SetRenderTarget(0, this.HiddenShadowRenderTarget);
                // The shadow targets store depth as single-precision floats. The target is cleared
                // to white, the farthest depth, so texels that no geometry reaches cast no shadow.
                this.ScreenManager.GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.White, 1.0f, 0);

                // Only walls, stuff and shiny geometry go into the static map; players, enemies
                // and debris are left out.
                this.RenderWalls(this.ScreenManager.GGRes.ShadowEffect, true);
                this.RenderStuff(this.ScreenManager.GGRes.StaticShadowEffect, true);
                this.RenderShinyStuff(this.ScreenManager.GGRes.StaticShadowEffect, true);
                // Binding the visible target unbinds the static one, so its texture can be read.
                this.ScreenManager.GraphicsDevice.SetRenderTarget(0, this.VisibleShadowRenderTarget);
                
                this.hiddenShadowMap = this.HiddenShadowRenderTarget.GetTexture();

                this.HiddenShadowRenderTarget.Dispose();
                this.HiddenShadowRenderTarget = null;
            }

            // Every frame the visible map is cleared to the far depth and refilled with static
            // geometry plus the moving objects.
            this.ScreenManager.GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.White, 1.0f, 0);

            this.RenderWalls(this.ScreenManager.GGRes.ShadowEffect, true);
            this.RenderStuff(this.ScreenManager.GGRes.StaticShadowEffect, true);
            this.RenderShinyStuff(this.ScreenManager.GGRes.StaticShadowEffect, true);
            this.RenderPlayers(this.ScreenManager.GGRes.ShadowEffect, true);
            this.RenderEnemies(this.ScreenManager.GGRes.InstancedShadowEffectXBOX, true);

            this.ProjectilesManager.DrawSolidProjectiles(this.ScreenManager.GGRes.ShadowEffect, true);

            this.particleEffectManager.ShellDebrisSystem.Draw(this.ScreenManager.GGRes.ShadowEffect, this.DefaultVertexDeclaration);
            this.particleEffectManager.PaperDebrisSystem.Draw(this.ScreenManager.GGRes.ShadowEffect, this.DefaultVertexDeclaration);
            this.pickupManager.models.Draw(this.ScreenManager.GGRes.ShadowEffect, this.DefaultVertexDeclaration);

            // Unbinding the target before GetTexture resolves this frame's depths into
            // visibleShadowMap.
            this.ScreenManager.GraphicsDevice.SetRenderTarget(0, null);
            this.visibleShadowMap = this.VisibleShadowRenderTarget.GetTexture();

            // End SHADOW MAPPING

            this.ScreenManager.GraphicsDevice.DepthStencilBuffer = depthStencilDefault;
            // The back buffer is cleared only after the device depth buffer is back in place.
            this.ScreenManager.GraphicsDevice.Clear(Color.CornflowerBlue);

            // Begin VIS STENCIL MASKING

            int TotalVISPlayers = 0;
            // Bit written for the current joined player: 0x1, 0x2, 0x4 and 0x8 for the first to
            // fourth.
            int StencilMaskWriter = 0;
            // The stencil starts at 15, with all four player bits set.
            this.ScreenManager.GraphicsDevice.Clear(ClearOptions.Stencil, Color.Black, 0, 15);
            this.ScreenManager.GGRes.VISStencilEffect.Parameters["ViewProjection"].SetValue(this.camera.ViewProjection);

            // VIS geometry only edits the stencil: no depth test, no culling and no colour writes.
            this.ScreenManager.GraphicsDevice.RenderState.DepthBufferEnable = false;
            this.ScreenManager.GraphicsDevice.RenderState.CullMode = CullMode.None;
            this.ScreenManager.GraphicsDevice.RenderState.ColorWriteChannels = ColorWriteChannels.None;
            this.ScreenManager.GraphicsDevice.RenderState.StencilEnable = true;
            this.ScreenManager.GraphicsDevice.RenderState.StencilFunction = CompareFunction.Always;
            // The test always passes and Zero is the pass operation, so each VIS draw clears,
            // where its geometry covers, only the bit allowed by StencilWriteMask.
            this.ScreenManager.GraphicsDevice.RenderState.StencilPass = StencilOperation.Zero;

            for (int i = 0; i < GameLimits.MaxPlayers; i++)
            {
                if (!this.ScreenManager.PlayerIsInGame[i])
                    continue;

                TotalVISPlayers++;
                // Bits go to joined players in join order, not by slot index: with slots 0 and 2
                // joined, slot 0 clears 0x1 and slot 2 clears 0x2.
                switch (TotalVISPlayers)
                {
                    case 1: StencilMaskWriter = 0x1; break;
                    case 2: StencilMaskWriter = 0x2; break;
                    case 3: StencilMaskWriter = 0x4; break;
                    case 4: StencilMaskWriter = 0x8; break;
                }
                this.ScreenManager.GraphicsDevice.RenderState.StencilWriteMask = StencilMaskWriter;
                playerList[i].DrawVIS(this.ScreenManager.GGRes.VISStencilEffect);
            }

            this.ScreenManager.GraphicsDevice.RenderState.DepthBufferEnable = true;
            this.ScreenManager.GraphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
            this.ScreenManager.GraphicsDevice.RenderState.ColorWriteChannels = ColorWriteChannels.All;

            // The reference is 15 with the bits of all joined players cleared: one player gives
            // 0xE, two 0xC, three 0x8 and four 0x0. Equal then passes only where every joined
            // player's VIS cleared its bit; with two players, a pixel covered only by the first
            // holds 0xE and fails.
            switch (TotalVISPlayers)
            {
                case 1:
                    this.ScreenManager.GraphicsDevice.RenderState.ReferenceStencil = 0xe;
                    break;
                case 2:
                    this.ScreenManager.GraphicsDevice.RenderState.ReferenceStencil = 0xc;
                    break;
                case 3:
                    this.ScreenManager.GraphicsDevice.RenderState.ReferenceStencil = 0x8;
                    break;
                case 4:
                    this.ScreenManager.GraphicsDevice.RenderState.ReferenceStencil = 0x0;
                    break;
            }
            this.ScreenManager.GraphicsDevice.RenderState.StencilPass = StencilOperation.Keep;
            this.ScreenManager.GraphicsDevice.RenderState.StencilFail = StencilOperation.Keep;
            // With Equal set, the wall, stuff and shiny draws below are lit with the static map
            // and reach only pixels covered by every joined player's VIS.
            this.ScreenManager.GraphicsDevice.RenderState.StencilFunction = CompareFunction.Equal;

            // End VIS STENCIL MASKING

            // DRAW SURFACES

            this.RenderWalls(this.ScreenManager.GGRes.WallEffect, false);
            this.RenderStuff(this.ScreenManager.GGRes.StuffEffect, false);
            this.RenderShinyStuff(this.ScreenManager.GGRes.ShinyStuffEffect, false);

            // Windows are drawn, still under the Equal test, with blending on, no depth writes and
            // no culling; those states then return to their opaque defaults.
            this.ScreenManager.GGRes.WindowEffect.Parameters["ViewProjection"].SetValue(this.camera.ViewProjection);
            this.ScreenManager.GraphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
            this.ScreenManager.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
            this.ScreenManager.GraphicsDevice.RenderState.AlphaBlendEnable = true;
            this.ScreenManager.GraphicsDevice.RenderState.DepthBufferWriteEnable = false;
            this.ScreenManager.GraphicsDevice.RenderState.CullMode = CullMode.None;
            this.RenderWindows(this.ScreenManager.GGRes.WindowEffect);
            this.ScreenManager.GraphicsDevice.RenderState.AlphaBlendEnable = false;
            this.ScreenManager.GraphicsDevice.RenderState.DepthBufferWriteEnable = true;
            this.ScreenManager.GraphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
            // NotEqual now selects the remaining pixels for the second, complete scene pass.
            this.ScreenManager.GraphicsDevice.RenderState.StencilFunction = CompareFunction.NotEqual;

            // The remaining pixels are lit with the per-frame map, which also holds players,
            // enemies and debris.
            this.ScreenManager.GGRes.WallEffect.Parameters["ShadowMap"].SetValue(this.visibleShadowMap);
            this.ScreenManager.GGRes.ShinyStuffEffect.Parameters["ShadowMap"].SetValue(this.visibleShadowMap);
            this.ScreenManager.GGRes.StuffEffect.Parameters["ShadowMap"].SetValue(this.visibleShadowMap);
            this.ScreenManager.GGRes.GenericEffect.Parameters["ShadowMap"].SetValue(this.visibleShadowMap);

            // This pass adds players, enemies, projectiles, debris and pickups, which the first
            // stencil pass left out.
            this.RenderWalls(this.ScreenManager.GGRes.WallEffect, false);
            this.RenderStuff(this.ScreenManager.GGRes.StuffEffect, false);
            this.RenderShinyStuff(this.ScreenManager.GGRes.ShinyStuffEffect, false);
            this.RenderPlayers(this.ScreenManager.GGRes.GenericEffect, false);

            this.ScreenManager.GGRes.InstancedGenericEffectXBOX.Parameters["ShadowMap"].SetValue(this.visibleShadowMap);
            this.RenderEnemies(this.ScreenManager.GGRes.InstancedGenericEffectXBOX, false);
            this.ProjectilesManager.DrawSolidProjectiles(this.ScreenManager.GGRes.GenericEffect, false);

            this.particleEffectManager.ShellDebrisSystem.Draw(this.ScreenManager.GGRes.GenericEffect, this.DefaultVertexDeclaration);
            this.particleEffectManager.PaperDebrisSystem.Draw(this.ScreenManager.GGRes.GenericEffect, this.DefaultVertexDeclaration);
            this.particleEffectManager.MetalPartsDebrisSystem.Draw(this.ScreenManager.GGRes.GenericEffect, this.DefaultVertexDeclaration);
            this.pickupManager.models.Draw(this.ScreenManager.GGRes.GenericEffect, this.DefaultVertexDeclaration);

            // DRAW SURFACES

            // BEGIN DRAW AlphaBlended & PointSpriteEnabled

            this.ScreenManager.GraphicsDevice.RenderState.AlphaBlendEnable = true;
            // Transparent effects follow with depth writes and culling off, so they are
            // depth-tested against the scene but do not hide each other. The NotEqual stencil test
            // is still active, so they appear only outside the Equal region.
            this.ScreenManager.GraphicsDevice.RenderState.DepthBufferWriteEnable = false;
            this.ScreenManager.GraphicsDevice.RenderState.CullMode = CullMode.None;

            // Point sprite size is scaled by the camera's ParticleScaling.
            this.ScreenManager.GGRes.PointSpriteEffect.Parameters["WVP"].SetValue(camera.ViewProjection);
            this.ScreenManager.GGRes.PointSpriteEffect.Parameters["BaseTexture"].SetValue(this.ScreenManager.GGRes.t_mega);
            this.ScreenManager.GGRes.PointSpriteEffect.Parameters["DistanceScale"].SetValue(this.camera.ParticleScaling);

            this.ScreenManager.GGRes.WindowEffect.Parameters["ViewProjection"].SetValue(this.camera.ViewProjection);
            this.ScreenManager.GGRes.BeamEffect.Parameters["ViewProjection"].SetValue(camera.ViewProjection);
            this.ScreenManager.GGRes.BeamEffect.Parameters["BaseTexture"].SetValue(this.ScreenManager.GGRes.t_mega);
            this.ScreenManager.GGRes.TransparentEffect.Parameters["BaseTexture"].SetValue(this.ScreenManager.GGRes.t_mega);
            this.ScreenManager.GGRes.TransparentEffect.Parameters["ViewProjection"].SetValue(this.camera.ViewProjection);

            this.ScreenManager.GraphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
            this.ScreenManager.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;

            this.RenderWindows(this.ScreenManager.GGRes.WindowEffect);

            // Begin DRAW PointSpriteEnabled

            this.ScreenManager.GraphicsDevice.RenderState.PointSpriteEnable = true;
            // Normal particles use ordinary alpha blending; point sprites are switched on for this
            // draw only.
            this.particleEffectManager.NormalParticleSystem.Draw(this.ScreenManager.GGRes.PointSpriteEffect, this.particleEffectManager.ParticleVertexDeclaration);
            this.ScreenManager.GraphicsDevice.RenderState.PointSpriteEnable = false;

            // End DRAW PointSpriteEnabled

            // Begin DRAW PointSpriteEnabled + SourceBlend.One

            this.ScreenManager.GraphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
            // SourceAlpha with One adds light, so the shields, additive particles and beams below
            // brighten whatever lies beneath them.
            this.ScreenManager.GraphicsDevice.RenderState.DestinationBlend = Blend.One;

            this.RenderPlayersShields(this.ScreenManager.GGRes.TransparentEffect);

            this.ScreenManager.GraphicsDevice.RenderState.PointSpriteEnable = true;
            this.particleEffectManager.AdditiveParticleSystem.Draw(this.ScreenManager.GGRes.PointSpriteEffect, this.particleEffectManager.ParticleVertexDeclaration);
            this.ScreenManager.GraphicsDevice.RenderState.PointSpriteEnable = false;

            // End DRAW PointSpriteEnabled + SourceBlend.One

            this.particleEffectManager.AdditiveProjectileBeams.Draw(ScreenManager.GGRes.BeamEffect, this.particleEffectManager.BeamVertexDeclaration);
            this.particleEffectManager.GunFlameBeams.Draw(ScreenManager.GGRes.BeamEffect, this.particleEffectManager.BeamVertexDeclaration);
            
            // Returns blending and depth writes to their usual state before the sprite passes.
            this.ScreenManager.GraphicsDevice.RenderState.AlphaBlendEnable = false;
            this.ScreenManager.GraphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
            this.ScreenManager.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
            this.ScreenManager.GraphicsDevice.RenderState.DepthBufferWriteEnable = true;
            // End DRAW AlphaBlended & PointSpriteEnabled

            this.spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);
                // The stencil test is still enabled. With Deferred sorting the quad is sent at
                // End, so this Equal set after Begin is in place when it draws, and the 40-alpha
                // black fill darkens only pixels whose stencil equals the reference.
                this.ScreenManager.GraphicsDevice.RenderState.StencilFunction = CompareFunction.Equal;
                spriteBatch.Draw(this.ScreenManager.FadeTexture, new Rectangle(0, 0, 1280, 720), new Color(0, 0, 0, (byte)40));
            this.spriteBatch.End();
            // The stencil is switched off, so the wave effect and the HUD draw everywhere.
            this.ScreenManager.GraphicsDevice.RenderState.StencilEnable = false;

            ai.DrawNewWaveEffect(this.spriteBatch);

            this.spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);

            // draw player health/lives
            for (int i = 0; i < GameLimits.MaxPlayers; i++)
                this.playerList[i].DrawInterface(this.spriteBatch);

            // draw game health
            int HealthBarWidth = (int)((float)this.GlobalPlayerHealth / (float)this.GlobalPlayerHealthMax * 500.0f);
            // The bar is 500 pixels wide at full health: 1000 of 4000 health gives 125 pixels.
            int HealthBarHeight = 20;
            byte HealthColor = 70;
            // Below 20% health the red channel rises from 70 toward 255: at 10% it gains 185 -
            // 92.5, truncated to 92, for 162, and at 0 it reaches 255.
            float percentHealth = (float)this.GlobalPlayerHealth / (float)this.GlobalPlayerHealthMax;
            if (percentHealth < 0.2f)
            {
                HealthColor += (byte)(185 - 185 * (percentHealth / 0.2f));
            }
            // The bar is centred horizontally and sits 4 pixels above the bottom of the title-safe
            // area.
            GlobalHealthBar = new Rectangle((this.ScreenManager.GraphicsDevice.Viewport.Width / 2) - (HealthBarWidth / 2),
                                            this.ScreenManager.GraphicsDevice.Viewport.TitleSafeArea.Bottom - HealthBarHeight - 4,
                                            HealthBarWidth,
                                            HealthBarHeight);
            spriteBatch.Draw(ScreenManager.FadeTexture, GlobalHealthBar, new Color(HealthColor, 100, 70, 128));

            // draw animated text
            animTextManager.Draw(spriteBatch, ScreenManager.Font);

            this.spriteBatch.End();

            // The 2D particles are drawn after the HUD batch has ended.
            this.particleEffectManager.particleSystem2D.Draw(this.spriteBatch);

            // If the game is transitioning on or off, fade it out to black.
            if (TransitionPosition > 0)
                this.ScreenManager.FadeBackBufferToBlack(255 - TransitionAlpha);
        }

        #endregion

        #region ManagePlayers

        /// <summary>
        /// Registers the slot as a character and as joined, then places it near the main player's
        /// current area without the teleport effect.
        /// </summary>
        public void HandleSignedInPlayerJoin(PlayerIndex index)
        {
            this.AllCharactersInGame.Add(this.playerList[(int)index]);
            this.ScreenManager.PlayerIsInGame[(int)index] = true;
            PlacePlayerNear(playerList[(int)this.ScreenManager.MainPlayer].InArea, (int)index, false);
        }
        /// <summary>
        /// Moves a player to a spot that FindFreeSpace finds by searching breadth-first from the
        /// given area, then updates its area and box. With TeleportEffect, the old and new
        /// positions get the teleport particles and cue.
        /// </summary>
        public void PlacePlayerNear(LevelFileData.Area area, int index, bool TeleportEffect)
        {
            Vector3 originalPos = Vector3.Zero;
            // The old position must be read before it is overwritten below.
            if (TeleportEffect) originalPos = playerList[index].Position;

            FreePlaceResult result = FindFreeSpace(area, playerList[index].HalfWidth, false, true);
            playerList[index].Position = result.Position;
            playerList[index].InArea = result.Area;
            // The box is refreshed after the move, and the overlap test below reads it.
            playerList[index].UpdateAABB();

            if (TeleportEffect)
            {
                particleEffectManager.CreateTeleportEffect(originalPos, playerList[index].Position);
                soundBank.PlayCue("Teleport");
            }

            // When no clear spot existed, the fallback spot was chosen against a non-player
            // character; every non-player whose box meets the player's new box is removed through
            // the AI manager.
            if (result.NonPlayerOverlap)
            {
                foreach (Character c in AllCharactersInGame)
                {
                    if (c is Player) continue;
                    if (c.AABB.IntersectAABB2DvsAABB2D(ref playerList[index].AABB))
                        ai.RemoveEnemy(c as Enemy);
                }
            }
        }
        /// <summary>
        /// Removes the slot from the character list only; PlayerIsInGame is not changed here.
        /// </summary>
        public void HandleSignedOutPlayer(PlayerIndex index) { AllCharactersInGame.Remove(this.playerList[(int)index]); }

        #endregion

        #region ManageMapStates

        /// <summary>
        /// Gathers scores into stats, updates the stage high score, opens the results screen and,
        /// with auto-save on, requests a save.
        /// </summary>
        public void DoMapEnd()
        {
            // The previous best is captured before it may be replaced below.
            stats.LastHiScore = this.ScreenManager.GameSaveInfo.StageScore[this.stageID];
            stats.TotalScore = 0;
            for (int x = 0; x < GameLimits.MaxPlayers; x++)
            {
                stats.PlayerScore[x] = playerList[x].Score;
                stats.TotalScore += playerList[x].Score;
            }
            // In trial mode at wave 3 the trial message is shown; otherwise a wave up to MAXWAVE
            // reports where the game ended, and a higher wave counts as all waves completed.
            if (Guide.IsTrialMode && ai.Wave == 3)
                stats.TitleMessage = "Trial Limited to Wave 2/" + GameLimits.MAXWAVE.ToString();
            else
                if (ai.Wave <= GameLimits.MAXWAVE)
                    stats.TitleMessage = "Game Over on Wave " + ai.Wave.ToString() + "/" + GameLimits.MAXWAVE.ToString();
                else
                    stats.TitleMessage = "All Waves Completed";

            // Only a strictly higher total replaces the stored best; a tie keeps the old value.
            if (stats.TotalScore > ScreenManager.GameSaveInfo.StageScore[this.stageID])
                ScreenManager.GameSaveInfo.StageScore[this.stageID] = stats.TotalScore;

            stats.CreateStrings();
            ScreenManager.AddScreen(new MapCompletedMenuScreen(stats, ScreenManager.MenuSoundBank), null);

            // With automatic saving, storage and a save are requested through the screen manager
            // instead of being written here.
            if (ScreenManager.AutoLoadSingleGlobalSave)
            {
                ScreenManager.NeedToUseStorage = true;
                ScreenManager.RequestSaveGame = true;
            }
        }

        /// <summary>
        /// Mutes the game at once: the engine update applies the zero volume immediately, and the
        /// flag makes the next HandleInput restore the volume from the settings.
        /// </summary>
        public void SilenceGame()
        {
            this.soundCategory.SetVolume(0);
            this.audioEngine.Update();
            needToUpdateVolume = true;
        }

        #endregion

        #region Render World + Entities

        /// <summary>
        /// Windows live in a CPU array that DrawUserPrimitives sends on each draw, so the
        /// transparency changes made when a window breaks show on the next frame with no buffer
        /// upload. Nothing is drawn if the level has no windows.
        /// </summary>
        private void RenderWindows(Effect effect)
        {
            if (Level.CPUWindowVertices == null) return;

            effect.Begin();
            effect.CurrentTechnique.Passes[0].Begin();
            graphics.GraphicsDevice.VertexDeclaration = Level.WindowsVertexDeclaration;
            // The array is a plain triangle list: 36 vertices draw 12 triangles.
            graphics.GraphicsDevice.DrawUserPrimitives<VertexPositionTransparency>(PrimitiveType.TriangleList, Level.CPUWindowVertices, 0, (Level.CPUWindowVertices.Length / 3));
            effect.CurrentTechnique.Passes[0].End();
            effect.End();
        }

        /// <summary>
        /// Draws each room in the current room list with its own wall buffers. Shadow passes set an
        /// identity World, and colour passes instead give each room's damage tiles to the effect.
        /// </summary>
        private void RenderWalls(Effect effect, bool shadowPass)
        {
            if (shadowPass)
                effect.Parameters["World"].SetValue(Matrix.Identity);

            foreach (LevelFileData.Room room in this.roomsInCameraFrustum)
            {
                if (!shadowPass)
                    effect.Parameters["DamageArray"].SetValue(room.WallSectionDamageTile);

                // Begin runs per room after DamageArray is set, so each room's values are applied
                // before its draw.
                effect.Begin();
                effect.CurrentTechnique.Passes[0].Begin();
                graphics.GraphicsDevice.VertexDeclaration = Level.WallVertexDeclaration;
                graphics.GraphicsDevice.Vertices[0].SetSource(room.WallVertexBuffer, 0, WallVertexFormat.SizeInBytes);
                graphics.GraphicsDevice.Indices = room.WallIndexBuffer;
                // The index buffer holds 32-bit ints, so bytes / 4 / 3 is the triangle count: 2400
                // bytes are 600 indices and 200 triangles. The vertex count is the buffer size
                // divided by the wall vertex size.
                graphics.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0,
                    room.WallVertexBuffer.SizeInBytes / WallVertexFormat.SizeInBytes, 0, room.WallIndexBuffer.SizeInBytes / 4 / 3);
                effect.CurrentTechnique.Passes[0].End();
                effect.End();
            }
        }

        /// <summary>
        /// Joined players are drawn only while MapAlreadyFailedTimer is negative.
        /// </summary>
        private void RenderPlayers(Effect effect, bool shadowPass)
        {
            if (this.MapAlreadyFailedTimer >= 0)
                return;

            for (int i = 0; i < GameLimits.MaxPlayers; i++)
                if (this.ScreenManager.PlayerIsInGame[i])
                    this.playerList[i].Draw(effect, shadowPass);
        }

        /// <summary>
        /// Shields follow the same rules as RenderPlayers.
        /// </summary>
        private void RenderPlayersShields(Effect effect)
        {
            if (this.MapAlreadyFailedTimer >= 0)
                return;

            for (int i = 0; i < GameLimits.MaxPlayers; i++)
                if (this.ScreenManager.PlayerIsInGame[i])
                    this.playerList[i].DrawMyShield(effect);
        }

        /// <summary>
        /// Each instanced enemy type draws its whole batch with the default vertex declaration.
        /// </summary>
        private void RenderEnemies(Effect effect, bool shadowPass)
        {
            foreach (AIManager.InstancedEnemyType iet in ai.instancedTypes)
                iet.Draw(effect, shadowPass, this.DefaultVertexDeclaration);
        }

        /// <summary>
        /// Draws the single level-wide buffer built from all rooms' stuff plus the dark quads;
        /// nothing is drawn when no such buffer was made.
        /// </summary>
        private void RenderStuff(Effect effect, bool shadowPass)
        {
            if (Level.LevelStuffVertexBuffer == null)
                return;

            effect.Begin();
            effect.CurrentTechnique.Passes[0].Begin();
            graphics.GraphicsDevice.VertexDeclaration = Level.StuffVertexDeclaration;
            graphics.GraphicsDevice.Vertices[0].SetSource(Level.LevelStuffVertexBuffer, 0, StuffVertexFormat.SizeInBytes);
            graphics.GraphicsDevice.Indices = Level.LevelStuffIndexBuffer;
            graphics.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0,
                Level.LevelStuffVertexBuffer.SizeInBytes / StuffVertexFormat.SizeInBytes, 0, Level.LevelStuffIndexBuffer.SizeInBytes / 4 / 3);
            effect.CurrentTechnique.Passes[0].End();
            effect.End();
        }

        /// <summary>
        /// Same as RenderStuff for the shiny buffer, which shares the stuff vertex layout and
        /// declaration.
        /// </summary>
        private void RenderShinyStuff(Effect effect, bool shadowPass)
        {
            if (Level.LevelShinyVertexBuffer == null)
                return;

            effect.Begin();
            effect.CurrentTechnique.Passes[0].Begin();
            graphics.GraphicsDevice.VertexDeclaration = Level.StuffVertexDeclaration;
            graphics.GraphicsDevice.Vertices[0].SetSource(Level.LevelShinyVertexBuffer, 0, StuffVertexFormat.SizeInBytes);
            graphics.GraphicsDevice.Indices = Level.LevelShinyIndexBuffer;
            graphics.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0,
                Level.LevelShinyVertexBuffer.SizeInBytes / StuffVertexFormat.SizeInBytes, 0, Level.LevelShinyIndexBuffer.SizeInBytes / 4 / 3);
            effect.CurrentTechnique.Passes[0].End();
            effect.End();
        }

        #endregion

        #region Ai Move Object + Character

        /// <summary>
        /// Moves an object along moveVect in steps of at most 8 units and pushes it out of walls,
        /// obstacles and other characters after each step. objectPos changes in X and Z, aabb moves
        /// along with it, and moveVect can change for the caller. With bounceFactor above 0, each
        /// push reflects and shortens the rest of the move; a null movingCharacter collides with
        /// level geometry only.
        /// </summary>
        public void MoveObject(ref Vector3 objectPos, AABB2D aabb, ref Vector2 moveVect, float bounceFactor, Character movingCharacter)
        {
            if (moveVect == Vector2.Zero)
                return;

            // determine AABB area space for movement
            if (moveVect.X == 0) moveVect.X = 0.00001f;
            // A zero component becomes a tiny positive value, so the sector and the step direction
            // treat it as moving right or down; moveVect is passed by ref, so the caller sees the
            // change.
            if (moveVect.Y == 0) moveVect.Y = 0.00001f;

            Vector2 direction = Vector2.Normalize(moveVect);
            // distanceLeft is the total length still to travel; each step subtracts the distance
            // it moved.
            float distanceLeft = moveVect.Length();

            float biggerVector;
            if (Math.Abs(moveVect.X) > Math.Abs(moveVect.Y)) biggerVector = Math.Abs(moveVect.X);
            else biggerVector = Math.Abs(moveVect.Y);
            // The search box is grown by the larger component's size plus 10 units of margin.
            // Rooms and characters the object could reach during this move then fall inside the
            // cached lists.
            biggerVector += 10.0f;

            // Example: a box from (100, 100) to (116, 116) moving (30, -5) gets 30 + 10 = 40 added
            // on every side, giving (60, 60) to (156, 156).
            AABB2D rgAABB = new AABB2D(aabb.Min + new Vector2(-biggerVector, -biggerVector), aabb.Max + new Vector2(biggerVector, biggerVector));

            // cache what rooms are near the movement
            t_Room_List.Clear();
            // Rooms touching the search box are cached once per call; every wall and obstacle
            // check in the steps below uses only these.
            foreach (LevelFileData.Room r in this.Level.RoomList)
            {
                if (r.AABB.IntersectAABB2DvsAABB2D(ref rgAABB))
                    t_Room_List.Add(r);
            }

            // cache what characters/obstacles are near our area
            t_AABB_List.Clear();
            // Joined players are collision candidates wherever they are, while other characters
            // count only if they touch the search box. The mover itself is skipped, and players
            // whose slot has not joined are ignored.
            if (movingCharacter != null)
            {
                for (int i = 0; i < AllCharactersInGame.Count; i++)
                {
                    if (movingCharacter == AllCharactersInGame[i])
                        continue;
                    if (AllCharactersInGame[i] is Player)
                    {
                        if (this.ScreenManager.PlayerIsInGame[(AllCharactersInGame[i] as Player).index])
                            t_AABB_List.Add(AllCharactersInGame[i].AABB);
                    }
                    else
                    {
                        if (AllCharactersInGame[i].AABB.IntersectAABB2DvsAABB2D(ref rgAABB))
                            t_AABB_List.Add(AllCharactersInGame[i].AABB);
                    }
                }
            }

            // The sector decides which two of the four wall lists can block the move; obstacles
            // and characters are tested on both axes of the sector.
            MoveDirectionSector currentDirectionSector = UpdateDirectionSector(moveVect);

            // Steps continue until no more than 0.1 units remain.
            while (distanceLeft > 0 + 0.1f)
            {
                // move 8 units at a time
                // this way, shotgun shells dont get pushed to the right through a wall
                Vector2 tempDirection = direction * (distanceLeft > 8 ? 8 : distanceLeft);
                // Example: with 20 units left the steps move 8, 8 and then 4.
                objectPos.X += tempDirection.X;
                objectPos.Z += tempDirection.Y;
                aabb.Min.X += tempDirection.X;
                aabb.Min.Y += tempDirection.Y;
                aabb.Max.X += tempDirection.X;
                aabb.Max.Y += tempDirection.Y;
                // Subtracting the step's own length keeps the total travel equal to the requested
                // length, give or take the 0.1 cut-off.
                distanceLeft -= tempDirection.Length();

                bool recheckForCollisions = true;
                // After each step, contacts are collected and the shallowest one is pushed out;
                // this repeats until the box touches nothing, since one push can leave other
                // contacts.
                while (recheckForCollisions)
                {
                    // test collision again with updated Area + Position
                    this.t_collisions.Clear();
                    // Moving left checks the east walls of the cached rooms, moving right the west
                    // walls, moving up the south walls and moving down the north walls; each
                    // contact is tagged with the side to push from.
                    if (currentDirectionSector == MoveDirectionSector.UpLeft || currentDirectionSector == MoveDirectionSector.DownLeft)
                    {
                        foreach (LevelFileData.Room r in t_Room_List)
                        {
                            foreach (LevelFileData.Room.Wall w in r.EastWalls)
                                if (w.AABB.IntersectAABB2DvsAABB2D(ref aabb))
                                    t_collisions.Add(new MoveCollision(AADirection.Left, w.AABB));
                            // Obstacles and nearby characters are added once per axis of the
                            // sector, so a diagonal move can list the same box twice with
                            // different push sides, and the overlap comparison below then picks
                            // the axis with less penetration.
                            foreach (LevelFileData.Room.Obstacle obst in r.Obstacles)
                                if (obst.AABB.IntersectAABB2DvsAABB2D(ref aabb))
                                    t_collisions.Add(new MoveCollision(AADirection.Left, obst.AABB));
                        }
                        foreach (AABB2D a in t_AABB_List)
                            if (a.IntersectAABB2DvsAABB2D(ref aabb))
                                t_collisions.Add(new MoveCollision(AADirection.Left, a));
                    }
                    if (currentDirectionSector == MoveDirectionSector.UpRight || currentDirectionSector == MoveDirectionSector.DownRight)
                    {
                        foreach (LevelFileData.Room r in t_Room_List)
                        {
                            foreach (LevelFileData.Room.Wall w in r.WestWalls)
                                if (w.AABB.IntersectAABB2DvsAABB2D(ref aabb))
                                    t_collisions.Add(new MoveCollision(AADirection.Right, w.AABB));
                            foreach (LevelFileData.Room.Obstacle obst in r.Obstacles)
                                if (obst.AABB.IntersectAABB2DvsAABB2D(ref aabb))
                                    t_collisions.Add(new MoveCollision(AADirection.Right, obst.AABB));
                        }
                        foreach (AABB2D a in t_AABB_List)
                            if (a.IntersectAABB2DvsAABB2D(ref aabb))
                                t_collisions.Add(new MoveCollision(AADirection.Right, a));
                    }
                    if (currentDirectionSector == MoveDirectionSector.UpLeft || currentDirectionSector == MoveDirectionSector.UpRight)
                    {
                        foreach (LevelFileData.Room r in t_Room_List)
                        {
                            foreach (LevelFileData.Room.Wall w in r.SouthWalls)
                                if (w.AABB.IntersectAABB2DvsAABB2D(ref aabb))
                                    t_collisions.Add(new MoveCollision(AADirection.Up, w.AABB));
                            foreach (LevelFileData.Room.Obstacle obst in r.Obstacles)
                                if (obst.AABB.IntersectAABB2DvsAABB2D(ref aabb))
                                    t_collisions.Add(new MoveCollision(AADirection.Up, obst.AABB));
                        }
                        foreach (AABB2D a in t_AABB_List)
                            if (a.IntersectAABB2DvsAABB2D(ref aabb))
                                t_collisions.Add(new MoveCollision(AADirection.Up, a));
                    }
                    if (currentDirectionSector == MoveDirectionSector.DownLeft || (currentDirectionSector == MoveDirectionSector.DownRight))
                    {
                        foreach (LevelFileData.Room r in t_Room_List)
                        {
                            foreach (LevelFileData.Room.Wall w in r.NorthWalls)
                                if (w.AABB.IntersectAABB2DvsAABB2D(ref aabb))
                                    t_collisions.Add(new MoveCollision(AADirection.Down, w.AABB));
                            foreach (LevelFileData.Room.Obstacle obst in r.Obstacles)
                                if (obst.AABB.IntersectAABB2DvsAABB2D(ref aabb))
                                    t_collisions.Add(new MoveCollision(AADirection.Down, obst.AABB));
                        }
                        foreach (AABB2D a in t_AABB_List)
                            if (a.IntersectAABB2DvsAABB2D(ref aabb))
                                t_collisions.Add(new MoveCollision(AADirection.Down, a));
                    }

                    // The contact with the smallest overlap is resolved first; ties keep the
                    // earliest one in the list.
                    if (t_collisions.Count > 0)
                    {
                        // process collisions to find the smallest overlap
                        MoveCollision smallestCollision = t_collisions[0];
                        float smallestOverlap = GetAbsoluteCollisionOverlap(t_collisions[0], aabb);
                        for (int i = 1; i < t_collisions.Count; i++)
                        {
                            float tempOverlap = GetAbsoluteCollisionOverlap(t_collisions[i], aabb);
                            if (tempOverlap < smallestOverlap)
                            {
                                smallestOverlap = tempOverlap;
                                smallestCollision = t_collisions[i];
                            }
                        }

                        //resolve smallest collision
                        Vector2 resolveVect = Vector2.Zero;
                        // Pushes the box just past the hit edge with 0.001 to spare. Example for
                        // Left: an obstacle with Max.X 200 and an object with Min.X 197 give
                        // +3.001 in X, leaving Min.X at 200.001.
                        switch (smallestCollision.Type)
                        {
                            case AADirection.Left:
                                resolveVect = new Vector2(smallestCollision.AABB.Max.X - aabb.Min.X + 0.001f, 0);
                                break;
                            case AADirection.Right:
                                resolveVect = new Vector2(smallestCollision.AABB.Min.X - aabb.Max.X - 0.001f, 0);
                                break;
                            case AADirection.Up:
                                resolveVect = new Vector2(0, smallestCollision.AABB.Max.Y - aabb.Min.Y + 0.001f);
                                break;
                            case AADirection.Down:
                                resolveVect = new Vector2(0, smallestCollision.AABB.Min.Y - aabb.Max.Y - 0.001f);
                                break;
                        }
                        objectPos.X += resolveVect.X;
                        objectPos.Z += resolveVect.Y;
                        aabb.Min.X += resolveVect.X;
                        aabb.Min.Y += resolveVect.Y;
                        aabb.Max.X += resolveVect.X;
                        aabb.Max.Y += resolveVect.Y;

                        // With bounce enabled, a left or right hit flips X and any other hit flips
                        // Y; the new sector changes which walls the next check tests.
                        if (bounceFactor > 0)
                            Bounce(bounceFactor, ref moveVect, ref direction, ref distanceLeft,
                                   smallestCollision.Type == AADirection.Left || smallestCollision.Type == AADirection.Right, ref currentDirectionSector);
                    }
                    else recheckForCollisions = false;
                }
            }
        }
        /// <summary>
        /// Maps a vector to its quadrant by sign: negative X is Left, negative Y is Up, and zero
        /// falls to Right or Down. Example: (-3, 0) is DownLeft.
        /// </summary>
        private MoveDirectionSector UpdateDirectionSector(Vector2 vect)
        {
            if (vect.X < 0)
            {
                if (vect.Y < 0)
                    return MoveDirectionSector.UpLeft;
                else
                    return MoveDirectionSector.DownLeft;
            }
            else
            {
                if (vect.Y < 0)
                    return MoveDirectionSector.UpRight;
                else
                    return MoveDirectionSector.DownRight;
            }
        }
        /// <summary>
        /// Distance between the object's edge and the blocker's facing edge on the collision axis.
        /// Example for Up: a blocker with Max.Y 64 and an object with Min.Y 60 give 4.
        /// </summary>
        private float GetAbsoluteCollisionOverlap(MoveCollision collision, AABB2D objectAABB)
        {
            switch (collision.Type)
            {
                case AADirection.Left: return Math.Abs(collision.AABB.Max.X - objectAABB.Min.X);
                case AADirection.Right: return Math.Abs(collision.AABB.Min.X - objectAABB.Max.X);
                case AADirection.Up: return Math.Abs(collision.AABB.Max.Y - objectAABB.Min.Y);
                case AADirection.Down: return Math.Abs(collision.AABB.Min.Y - objectAABB.Max.Y);
            }
            // MoveObject adds only the four axis directions; any other type reaching here throws.
            throw new Exception("Overlap Error");
        }
        /// <summary>
        /// Reflects the movement off a blocking surface. When x is true (a left or right hit) the X
        /// component and X direction are negated, otherwise the Y ones. The remaining distance is
        /// scaled by bounceFactor, so a factor of 0.5 with 20 units left leaves 10. The sector is
        /// recomputed because the flipped vector can point into a different quadrant, and that
        /// changes which wall faces are tested next.
        /// </summary>
        private void Bounce(float bounceFactor, ref Vector2 moveVect, ref Vector2 direction, ref float distanceLeft, bool x, ref MoveDirectionSector sector)
        {
            if (x)
            {
                moveVect.X = (-moveVect.X) * bounceFactor;
                direction.X = -direction.X;
            }
            else
            {
                moveVect.Y = (-moveVect.Y) * bounceFactor;
                direction.Y = -direction.Y;
            }
            distanceLeft *= bounceFactor;
            sector = UpdateDirectionSector(moveVect);
        }

        #endregion

        #region Misc Functionality

        /// <summary>
        /// returns true if LOS clear
        /// </summary>
        public bool SpecialRayCast(Vector2 start, Vector2 end, Weapon ballisticWpn, int prjIndex, Enemy EnemyLOS)
        {
            // Three modes share this trace. With no weapon and prjIndex -1 it is a line-of-sight
            // test that returns true when no wall blocks and, if EnemyLOS is set, no other
            // non-player blocks either. With a weapon and prjIndex -1 it damages the character
            // hit, or otherwise the wall hit, and returns false. With prjIndex at 0 or above it
            // moves that projectile and returns true only when the projectile stopped on a
            // character or wall.
            if (prjIndex >= 0)
            {
                // A projectile that starts inside any character other than its shooter hits that
                // character at once, without tracing.
                foreach (Character ch in AllCharactersInGame)
                {
                    if (ch == ProjectilesManager.projectiles[prjIndex].Shooter)
                        continue;

                    if (start.PositionInsideAABB2D(ch.AABB))
                    {
                        ProjectilesManager.CharacterHit(ch, prjIndex);
                        return true;
                    }
                }
            }

            // setup raycast
            Vector2 segment = end - start;
            // A zero component is nudged and end is moved to match, so segment stays equal to end
            // minus start and the sector has a defined sign.
            if (segment.X == 0)
            {
                segment.X = 0.00001f;
                end.X = start.X + 0.00001f;
            }
            if (segment.Y == 0)
            {
                segment.Y = 0.00001f;
                end.Y = start.Y + 0.00001f;
            }
            // closestHitpoint starts at the segment end, is replaced by each reported hit, and is
            // passed into every later test.
            Vector2 closestHitpoint = end;
            LevelFileData.Room hitWallRoom = null;
            MoveDirectionSector currentDirectionSector = UpdateDirectionSector(segment);

            // cache what rooms are near our AABB move area
            AABB2D rgAABB = new AABB2D(new Vector2( Math.Min(start.X, end.X), Math.Min(start.Y, end.Y) ),
                                       new Vector2( Math.Max(start.X, end.X), Math.Max(start.Y, end.Y) ));
            // Rooms touching the segment's bounding box are cached in the shared room list;
            // MoveObject uses the same list, so its contents are replaced here.
            this.t_Room_List.Clear();
            foreach (LevelFileData.Room r in this.Level.RoomList)
            {
                if (r.AABB.IntersectAABB2DvsAABB2D(ref rgAABB))
                    t_Room_List.Add(r);
            }

            // The last wall reported as hit is kept, together with its room for the damage marks.
            LevelFileData.Room.Wall hitWall = null;

            // As in MoveObject, only the wall faces the ray can meet are tested: east walls when
            // moving left and west walls otherwise, then south walls when moving up and north
            // walls otherwise.
            if (currentDirectionSector == MoveDirectionSector.UpLeft || currentDirectionSector == MoveDirectionSector.DownLeft)
            {
                foreach (LevelFileData.Room r in t_Room_List)
                {
                    foreach (LevelFileData.Room.Wall w in r.EastWalls)
                    {
                        SegmentHitResult segResult = Oak.SegmentVsAABBSide(ref start, ref end, ref segment, 
                                                                           AADirection.Left, w.AABB, ref closestHitpoint);
                        if (segResult.Hit)
                        {
                            hitWall = w;
                            closestHitpoint = segResult.WorldPoint;
                            hitWallRoom = r;
                        }
                    }
                }
            }
            else
            {
                foreach (LevelFileData.Room r in t_Room_List)
                {
                    foreach (LevelFileData.Room.Wall w in r.WestWalls)
                    {
                        SegmentHitResult segResult = Oak.SegmentVsAABBSide(ref start, ref end, ref segment,
                                                                           AADirection.Right, w.AABB, ref closestHitpoint);
                        if (segResult.Hit)
                        {
                            hitWall = w;
                            closestHitpoint = segResult.WorldPoint;
                            hitWallRoom = r;
                        }
                    }
                }
            }
            if (currentDirectionSector == MoveDirectionSector.UpLeft || currentDirectionSector == MoveDirectionSector.UpRight)
            {
                foreach (LevelFileData.Room r in t_Room_List)
                {
                    foreach (LevelFileData.Room.Wall w in r.SouthWalls)
                    {
                        SegmentHitResult segResult = Oak.SegmentVsAABBSide(ref start, ref end, ref segment,
                                                                           AADirection.Up, w.AABB, ref closestHitpoint);
                        if (segResult.Hit)
                        {
                            hitWall = w;
                            closestHitpoint = segResult.WorldPoint;
                            hitWallRoom = r;
                        }
                    }
                }
            }
            else
            {
                foreach (LevelFileData.Room r in t_Room_List)
                {
                    foreach (LevelFileData.Room.Wall w in r.NorthWalls)
                    {
                        SegmentHitResult segResult = Oak.SegmentVsAABBSide(ref start, ref end, ref segment,
                                                                           AADirection.Down, w.AABB, ref closestHitpoint);
                        if (segResult.Hit)
                        {
                            hitWall = w;
                            closestHitpoint = segResult.WorldPoint;
                            hitWallRoom = r;
                        }
                    }
                }
            }

            // Line-of-sight mode ends here, before any damage, particles or window breaking.
            if (ballisticWpn == null && prjIndex == -1)
            {
                // Other non-player characters, apart from EnemyLOS, also block the view, and a hit
                // on any of them returns false at once; players never block.
                if (EnemyLOS != null)
                {
                    if (currentDirectionSector == MoveDirectionSector.UpLeft || currentDirectionSector == MoveDirectionSector.DownLeft)
                    {
                        foreach (Character ch in AllCharactersInGame)
                        {
                            if (ch == EnemyLOS || ch is Player)
                                continue;

                            SegmentHitResult segResult = Oak.SegmentVsAABBSide(ref start, ref end, ref segment,
                                                                               AADirection.Left, ch.AABB, ref closestHitpoint);
                            if (segResult.Hit)
                                return false;
                        }
                    }
                    else
                    {
                        foreach (Character ch in AllCharactersInGame)
                        {
                            if (ch == EnemyLOS || ch is Player)
                                continue;
                            SegmentHitResult segResult = Oak.SegmentVsAABBSide(ref start, ref end, ref segment,
                                                                               AADirection.Right, ch.AABB, ref closestHitpoint);
                            if (segResult.Hit)
                                return false;
                        }
                    }
                    if (currentDirectionSector == MoveDirectionSector.UpLeft || currentDirectionSector == MoveDirectionSector.UpRight)
                    {
                        foreach (Character ch in AllCharactersInGame)
                        {
                            if (ch == EnemyLOS || ch is Player)
                                continue;

                            SegmentHitResult segResult = Oak.SegmentVsAABBSide(ref start, ref end, ref segment,
                                                                               AADirection.Up, ch.AABB, ref closestHitpoint);
                            if (segResult.Hit)
                                return false;
                        }
                    }
                    else
                    {
                        foreach (Character ch in AllCharactersInGame)
                        {
                            if (ch == EnemyLOS || ch is Player)
                                continue;
                            SegmentHitResult segResult = Oak.SegmentVsAABBSide(ref start, ref end, ref segment,
                                                                               AADirection.Down, ch.AABB, ref closestHitpoint);
                            if (segResult.Hit)
                                return false;
                        }
                    }
                    return (hitWall == null);
                }
                else 
                    return (hitWall == null);
            }

            // Character hits for the instant and projectile modes. The shooter is skipped, taken
            // from the weapon when prjIndex is -1 and from the projectile otherwise. When
            // characters are tested, closestHitpoint already holds the wall hit, if there was one.
            Character hitCharacter = null;
            if (currentDirectionSector == MoveDirectionSector.UpLeft || currentDirectionSector == MoveDirectionSector.DownLeft)
            {
                foreach (Character ch in AllCharactersInGame)
                {
                    if (prjIndex == -1)
                    {
                        if (ch == ballisticWpn.Shooter)
                            continue;
                    }
                    else
                        if (ch == ProjectilesManager.projectiles[prjIndex].Shooter)
                            continue;

                    SegmentHitResult segResult = Oak.SegmentVsAABBSide(ref start, ref end, ref segment,
                                                                       AADirection.Left, ch.AABB, ref closestHitpoint);
                    if (segResult.Hit)
                    {
                        hitCharacter = ch;
                        closestHitpoint = segResult.WorldPoint;
                    }
                }
            }
            else
            {
                foreach (Character ch in AllCharactersInGame)
                {
                    if (prjIndex == -1)
                    {
                        if (ch == ballisticWpn.Shooter)
                            continue;
                    }
                    else
                        if (ch == ProjectilesManager.projectiles[prjIndex].Shooter)
                            continue;

                    SegmentHitResult segResult = Oak.SegmentVsAABBSide(ref start, ref end, ref segment,
                                                                       AADirection.Right, ch.AABB, ref closestHitpoint);
                    if (segResult.Hit)
                    {
                        hitCharacter = ch;
                        closestHitpoint = segResult.WorldPoint;
                    }
                }
            }
            if (currentDirectionSector == MoveDirectionSector.UpLeft || currentDirectionSector == MoveDirectionSector.UpRight)
            {
                foreach (Character ch in AllCharactersInGame)
                {
                    if (prjIndex == -1)
                    {
                        if (ch == ballisticWpn.Shooter)
                            continue;
                    }
                    else
                        if (ch == ProjectilesManager.projectiles[prjIndex].Shooter)
                            continue;

                    SegmentHitResult segResult = Oak.SegmentVsAABBSide(ref start, ref end, ref segment,
                                                                       AADirection.Up, ch.AABB, ref closestHitpoint);
                    if (segResult.Hit)
                    {
                        hitCharacter = ch;
                        closestHitpoint = segResult.WorldPoint;
                    }
                }
            }
            else
            {
                foreach (Character ch in AllCharactersInGame)
                {
                    if (prjIndex == -1)
                    {
                        if (ch == ballisticWpn.Shooter)
                            continue;
                    }
                    else
                        if (ch == ProjectilesManager.projectiles[prjIndex].Shooter)
                            continue;

                    SegmentHitResult segResult = Oak.SegmentVsAABBSide(ref start, ref end, ref segment,
                                                                       AADirection.Down, ch.AABB, ref closestHitpoint);
                    if (segResult.Hit)
                    {
                        hitCharacter = ch;
                        closestHitpoint = segResult.WorldPoint;
                    }
                }
            }
            // An instant hit damages the character with the weapon's damage value and the explode
            // death effect; a wall gets damage marks only when no character was hit.
            if (hitCharacter != null && ballisticWpn != null)
            {
                particleEffectManager.Create_CharacterHit(new Vector3(closestHitpoint.X, 40, closestHitpoint.Y),
                                                          Vector3.Normalize(new Vector3(-segment.X, 0, -segment.Y)));
                hitCharacter.Damaged(ballisticWpn.Shooter, Weapon.Attr[(int)ballisticWpn.WpnType].Damage,
                                     ParticleEffectManager.EnemyDeathEffect.Explode);
            }
            else
                if (hitWall != null && ballisticWpn != null)
                {
                    int sectionIndex = 0, wallSectionIndex = 0;
                    Vector3 localLocationofDamage = Vector3.Zero;
                    Vector3 globalLocationofDamage = Vector3.Zero;

                    // Walls are split into 32 unit sections along their length, and the section
                    // index is clamped to the sections that exist. The room records one more
                    // damage on that section, and LocalDamagePosition indexed by the section's
                    // WallDamageYTile and that return value gives the mark's local offset.
                    if (hitWall.IsFacingEast)
                    {
                        // Example: Max.Y 320 and a hit at Y 250 give 70 / 32 = 2.19, so section 2;
                        // the mark then sits at Z = 320 - 64 - local X and at height 128 - local
                        // Y.
                        sectionIndex = (int)MathHelper.Clamp((hitWall.AABB.Max.Y - closestHitpoint.Y) / 32f, 0, hitWall.WallSections.Count - 1);
                        wallSectionIndex = hitWall.WallSections[sectionIndex].WallSectionIndex;
                        localLocationofDamage = ScreenManager.GGRes.DamageInfo.LocalDamagePosition[hitWall.WallSections[sectionIndex].WallDamageYTile][hitWallRoom.IncreaseSectionDamage(wallSectionIndex)];
                        globalLocationofDamage = new Vector3(closestHitpoint.X,
                                                             128f - localLocationofDamage.Y,
                                                             hitWall.AABB.Max.Y - sectionIndex * 32 - localLocationofDamage.X);
                        // The impact particles point along +X with a random Z spread between -0.5
                        // and 0.5.
                        particleEffectManager.Create_BallisticWallHit(globalLocationofDamage, new Vector3(1, 0, -0.5f + (float)rnd.NextDouble()));
                    }
                    else
                    if (hitWall.IsFacingWest)
                    {
                        // West-facing walls count sections from Min.Y upward: Min.Y 192 and a hit
                        // at Y 260 give 68 / 32, so section 2.
                        sectionIndex = (int)MathHelper.Clamp((closestHitpoint.Y - hitWall.AABB.Min.Y) / 32f, 0,hitWall.WallSections.Count - 1);
                        wallSectionIndex = hitWall.WallSections[sectionIndex].WallSectionIndex;
                        localLocationofDamage = ScreenManager.GGRes.DamageInfo.LocalDamagePosition[hitWall.WallSections[sectionIndex].WallDamageYTile][hitWallRoom.IncreaseSectionDamage(wallSectionIndex)];
                        globalLocationofDamage = new Vector3(closestHitpoint.X,
                                                             128f - localLocationofDamage.Y,
                                                             hitWall.AABB.Min.Y + sectionIndex * 32 + localLocationofDamage.X);
                        particleEffectManager.Create_BallisticWallHit(globalLocationofDamage, new Vector3(-1, 0, -0.5f + (float)rnd.NextDouble()));   
                    }
                    else
                    if (hitWall.IsFacingNorth)
                    {
                        // North-facing walls count from Max.X downward and south-facing walls from
                        // Min.X upward, with the same 32 unit sections and clamping.
                        sectionIndex = (int)MathHelper.Clamp((hitWall.AABB.Max.X - closestHitpoint.X) / 32f, 0, hitWall.WallSections.Count - 1);
                        wallSectionIndex = hitWall.WallSections[sectionIndex].WallSectionIndex;
                        localLocationofDamage = ScreenManager.GGRes.DamageInfo.LocalDamagePosition[hitWall.WallSections[sectionIndex].WallDamageYTile][hitWallRoom.IncreaseSectionDamage(wallSectionIndex)];
                        globalLocationofDamage = new Vector3(hitWall.AABB.Max.X - sectionIndex * 32 - localLocationofDamage.X,
                                                             128f - localLocationofDamage.Y,
                                                             closestHitpoint.Y);
                        particleEffectManager.Create_BallisticWallHit(globalLocationofDamage, new Vector3(-0.5f + (float)rnd.NextDouble(), 0, -1));
                    }
                    else
                    if (hitWall.IsFacingSouth)
                    {
                        sectionIndex = (int)MathHelper.Clamp((closestHitpoint.X - hitWall.AABB.Min.X) / 32f, 0, hitWall.WallSections.Count - 1);
                        wallSectionIndex = hitWall.WallSections[sectionIndex].WallSectionIndex;
                        localLocationofDamage = ScreenManager.GGRes.DamageInfo.LocalDamagePosition[hitWall.WallSections[sectionIndex].WallDamageYTile][hitWallRoom.IncreaseSectionDamage(wallSectionIndex)];
                        globalLocationofDamage = new Vector3(hitWall.AABB.Min.X + sectionIndex * 32 + localLocationofDamage.X,
                                                             128f - localLocationofDamage.Y,
                                                             closestHitpoint.Y);
                        particleEffectManager.Create_BallisticWallHit(globalLocationofDamage, new Vector3(-0.5f + (float)rnd.NextDouble(), 0, 1));
                    }
                }

            // stuff damage, then windows

            foreach (LevelFileData.Room r in t_Room_List)
            {
                // Both the weapon mode and the projectile mode reach this point. Obstacles and
                // windows do not stop the ray or change the result; they only spawn effects and
                // break windows.
                SegmentHitResult segResult = new SegmentHitResult(false, Vector2.Zero);
                foreach (LevelFileData.Room.Obstacle obst in r.Obstacles)
                {
                    // Each obstacle is tested on both faces of the sector, and each face hit runs
                    // CheckHitAreas, so one ray can spawn effects twice on one obstacle.
                    if (currentDirectionSector == MoveDirectionSector.UpLeft || currentDirectionSector == MoveDirectionSector.DownLeft)
                    {
                        segResult = Oak.SegmentVsAABBSide(ref start, ref end, ref segment,
                                                          AADirection.Left, obst.AABB, ref closestHitpoint);
                        if (segResult.Hit)
                            CheckHitAreas(obst, AADirection.Left, ref start, ref end, ref segment, ref closestHitpoint);
                    }
                    else
                    {
                        segResult = Oak.SegmentVsAABBSide(ref start, ref end, ref segment,
                                                          AADirection.Right, obst.AABB, ref closestHitpoint);
                        if (segResult.Hit)
                            CheckHitAreas(obst, AADirection.Right, ref start, ref end, ref segment, ref closestHitpoint);
                    }
                    if (currentDirectionSector == MoveDirectionSector.UpLeft || currentDirectionSector == MoveDirectionSector.UpRight)
                    {
                        segResult = Oak.SegmentVsAABBSide(ref start, ref end, ref segment,
                                                          AADirection.Up, obst.AABB, ref closestHitpoint);
                        if (segResult.Hit)
                            CheckHitAreas(obst, AADirection.Up, ref start, ref end, ref segment, ref closestHitpoint);
                    }
                    else
                    {
                        segResult = Oak.SegmentVsAABBSide(ref start, ref end, ref segment,
                                                          AADirection.Down, obst.AABB, ref closestHitpoint);
                        if (segResult.Hit)
                            CheckHitAreas(obst, AADirection.Down, ref start, ref end, ref segment, ref closestHitpoint);
                    }
                }

                // North-south windows are tested only on their left or right faces and west-east
                // windows only on their up or down faces. A window hit while intact is marked
                // destroyed, so later rays skip it.
                foreach (LevelFileData.Room.Window win in r.NorthSouthWindow)
                {
                    if (!win.IsDestroyed)
                    {
                        if (currentDirectionSector == MoveDirectionSector.UpLeft || currentDirectionSector == MoveDirectionSector.DownLeft)
                            segResult = Oak.SegmentVsAABBSide(ref start, ref end, ref segment,
                                                              AADirection.Left, win.AABB, ref closestHitpoint);
                        else
                            segResult = Oak.SegmentVsAABBSide(ref start, ref end, ref segment,
                                                              AADirection.Right, win.AABB, ref closestHitpoint);
                        if (segResult.Hit)
                        {
                            win.IsDestroyed = true;
                            // Its six vertices from StartVertex get zero transparency in the CPU
                            // array that RenderWindows sends every frame.
                            for (int i = win.StartVertex; i < win.StartVertex + 6; i++)
                            {
                                VertexPositionTransparency vertex = Level.CPUWindowVertices[i];
                                vertex.Transparency = 0;
                                Level.CPUWindowVertices[i] = vertex;
                            }
                            particleEffectManager.CreateWindowShatter(win.AABB, win.IsNorthSouth, segment);
                            soundBank.PlayCue("GlassBreak");
                        }
                    }
                }
                foreach (LevelFileData.Room.Window win in r.WestEastWindow)
                {
                    if (!win.IsDestroyed)
                    {
                        if (currentDirectionSector == MoveDirectionSector.UpLeft || currentDirectionSector == MoveDirectionSector.UpRight)
                            segResult = Oak.SegmentVsAABBSide(ref start, ref end, ref segment,
                                                              AADirection.Up, win.AABB, ref closestHitpoint);
                        else
                            segResult = Oak.SegmentVsAABBSide(ref start, ref end, ref segment,
                                                              AADirection.Down, win.AABB, ref closestHitpoint);
                        if (segResult.Hit)
                        {
                            win.IsDestroyed = true;
                            for (int i = win.StartVertex; i < win.StartVertex + 6; i++)
                            {
                                VertexPositionTransparency vertex = Level.CPUWindowVertices[i];
                                vertex.Transparency = 0;
                                Level.CPUWindowVertices[i] = vertex;
                            }
                            particleEffectManager.CreateWindowShatter(win.AABB, win.IsNorthSouth, segment);
                            soundBank.PlayCue("GlassBreak");
                        }
                    }
                }
            }
            
            // chk particle hits, games not paused at all during application of this
            if (prjIndex >= 0)
            {
                // Projectile outcome: a character hit moves the projectile to the hit point,
                // applies the hit and returns true; otherwise a wall hit moves it there, spawns
                // dust facing out of the wall and returns true; with no hit it moves to end and
                // returns false.
                Vector3 particleVector3;
                if (hitCharacter != null)
                {
                    ProjectilesManager.UpdatePosition(prjIndex, closestHitpoint);
                    ProjectilesManager.CharacterHit(hitCharacter, prjIndex);
                    particleEffectManager.Create_CharacterHit(new Vector3(closestHitpoint.X, 50, closestHitpoint.Y),
                                                              Vector3.Normalize(new Vector3(segment.X, 0, segment.Y)));
                    return true;
                }

                // The dust keeps the projectile's current height and is pushed along the axis the
                // wall faces.
                if (hitWall != null)
                {
                    particleVector3 = new Vector3(0, 0, 0);
                    if (hitWall.IsFacingNorth)
                        particleVector3.Z = -1;
                    else if (hitWall.IsFacingSouth)
                        particleVector3.Z = 1;
                    else if (hitWall.IsFacingWest)
                        particleVector3.X = -1;
                    else if (hitWall.IsFacingEast)
                        particleVector3.X = 1;

                    particleEffectManager.Create_GenericWallDust(new Vector3(closestHitpoint.X, 
                                                                             ProjectilesManager.projectiles[prjIndex].Position.Y,
                                                                             closestHitpoint.Y), particleVector3);
                    ProjectilesManager.UpdatePosition(prjIndex, closestHitpoint);
                    return true;
                }

                ProjectilesManager.UpdatePosition(prjIndex, end);

                return false;
            }
            
            // The instant-hit weapon mode always ends here with false, whatever it hit.
            return false;
        }

        /// <summary>
        /// For an obstacle face hit, tests the obstacle's hit boxes with the same segment and
        /// spawns effects for each one hit, at a random point inside that box's floor rectangle and
        /// at its Surface height.
        /// </summary>
        private void CheckHitAreas(LevelFileData.Room.Obstacle obst, AADirection direction, ref Vector2 start, ref Vector2 end, ref Vector2 segment, ref Vector2 closestHitpoint)
        {
            foreach (LevelFileData.HitBox hitA in obst.HitAreas)
            {
                SegmentHitResult segResult = Oak.SegmentVsAABBSide(ref start, ref end, ref segment,
                                                                   direction, hitA.AABB, ref closestHitpoint);
                if (segResult.Hit)
                {
                    // Example: Min.X 100 and Max.X 132 give 100 plus 0 to 31; a box narrower than
                    // 1 unit makes Next(0) return 0.
                    int x = (int)hitA.AABB.Min.X + rnd.Next((int)(hitA.AABB.Max.X - hitA.AABB.Min.X));
                    int z = (int)hitA.AABB.Min.Y + rnd.Next((int)(hitA.AABB.Max.Y - hitA.AABB.Min.Y));
                    Vector3 particlePos = new Vector3(x, hitA.Surface, z);

                    // Type 0 gives paper effects half the time and type 1 metal effects half the
                    // time; type 2 always gives one, paper or metal with equal odds. Other types
                    // give nothing.
                    switch (hitA.HitType)
                    {
                        case 0: if (rnd.Next(10) < 5) particleEffectManager.CreatePaperStuffHit(particlePos);
                            break;
                        case 1: if (rnd.Next(10) < 5) particleEffectManager.CreateMetalStuffHit(particlePos);
                            break;
                        case 2: if (rnd.Next(10) < 5) particleEffectManager.CreatePaperStuffHit(particlePos);
                            else particleEffectManager.CreateMetalStuffHit(particlePos);
                            break;
                    }
                }
            }
        }

        // --------------

        public FreePlaceResult FindFreeSpace(LevelFileData.Area startArea, int HalfWidth, bool OutOfLOS, bool PlayerSpawn)
        {
            // Searches areas breadth-first from startArea for a grid point where a character of
            // HalfWidth fits without touching another character; walls are not tested here. With
            // OutOfLOS, the point must also be hidden from every joined player.
            float width = (HalfWidth * 2);

            t_Area_Queue.Clear();
            t_Area_Queue.Enqueue(startArea);
            t_Area_List.Clear();

            // Fallback for player spawns: the first grid point found overlapping a non-player
            // character, used when no free point exists.
            LevelFileData.Area angelArea = null;
            Vector3 angelPos = Vector3.Zero;
            
            while (t_Area_Queue.Count > 0)
            {
                LevelFileData.Area ar = t_Area_Queue.Dequeue();
                t_Area_List.Add(ar);

                // The grid step is width + 0.5, starting 1 unit inside the area. Example:
                // HalfWidth 12 in an area from X 0 to 100 tests X 1, 25.5, 50 and 74.5; 99 is not
                // below 99, so the row stops.
                for (float y = ar.AABB.Min.Y + 1; y < ar.AABB.Max.Y - 1; y += width + 0.5f)
                {
                    for (float x = ar.AABB.Min.X + 1; x < ar.AABB.Max.X - 1; x += width + 0.5f)
                    {
                        // The test box adds a 1 unit margin around the character, so it is 26 by
                        // 26 for HalfWidth 12.
                        AABB2D testAABB = new AABB2D(new Vector2(x - HalfWidth - 1, y - HalfWidth - 1), new Vector2(x + HalfWidth + 1, y + HalfWidth + 1));
                        bool FreeSpace = true;
                        foreach (Character c in AllCharactersInGame)
                        {
                            if (c.AABB.IntersectAABB2DvsAABB2D(ref testAABB))
                            {
                                FreeSpace = false;
                                if (angelArea == null && PlayerSpawn && (c as Player == null))
                                {
                                    angelArea = ar;
                                    angelPos = new Vector3(x, 0, y);
                                }
                            }
                        }
                        if (FreeSpace)
                        {
                            bool isInLOS = false;
                            // A grid point counts as seen when the line-of-sight ray from it to
                            // any joined player is clear.
                            if (OutOfLOS)
                            {
                                for (int i = 0; i < GameLimits.MaxPlayers; i++)
                                    if (this.ScreenManager.PlayerIsInGame[i])
                                        if (SpecialRayCast(testAABB.Center, playerList[i].Position.V3toV2(), null, -1, null))
                                            isInLOS = true;
                            }

                            // The first acceptable point in search order wins, so areas fewer
                            // exits away from the start are preferred, and within an area the
                            // points nearest its minimum corner come first.
                            if (!isInLOS) return new FreePlaceResult(new Vector3(x, 0, y), ar, false);
                        }
                    }
                }

                // Neighbours are queued through the area's exits unless they have already been
                // dequeued.
                foreach (LevelFileData.Exit e in ar.MyExits)
                    if (!t_Area_List.Contains(e.ToArea))
                        t_Area_Queue.Enqueue(e.ToArea);
            }

            // With no acceptable point, the fallback is returned with NonPlayerOverlap true; if no
            // fallback was recorded, that result is Vector3.Zero with a null area.
            return new FreePlaceResult(angelPos, angelArea, true);
        }
        
        /// <summary>
        /// Returns the first area whose box contains the position's X/Z; otherwise the area with
        /// the smallest gap to it.
        /// </summary>
        public LevelFileData.Area GetClosestAreaAtPosition(Vector3 pos)
        {
            foreach (LevelFileData.Area area in this.Level.AreaList)
            {
                if (pos.V3toV2().PositionInsideAABB2D(area.AABB))
                    return area;
            }

            // Areas 50000 units or more away are ignored, so the result can be null.
            LevelFileData.Area returnArea = null;
            float closestDist = 50000;

            foreach (LevelFileData.Area area in this.Level.AreaList)
            {
                float dist = 0;
                // The gap is the largest per-axis distance outside the box, with the position's Z
                // compared to the area's Y. Example: an area from 0 to 100 on both axes and
                // position (130, 0, 150) give gaps 30 and 50, so 50.
                dist = Math.Max(dist, area.AABB.Min.X - pos.X);
                dist = Math.Max(dist, pos.X - area.AABB.Max.X);
                dist = Math.Max(dist, area.AABB.Min.Y - pos.Z);
                dist = Math.Max(dist, pos.Z - area.AABB.Max.Y);

                if (dist < closestDist)
                {
                    returnArea = area;
                    closestDist = dist;
                }
            }

            return returnArea;
        }

        #endregion

        #region AABB Skin Management

        /// <summary>
        /// Builds everything the level needs for play in one blocking call from HandleInput while
        /// updating the loading bar: area data fills the first 85%, each room's file load and wall
        /// buffers share the last 15%, then the level-wide stuff buffers and the windows are built.
        /// </summary>
        private void SetupMapManager()
        {
            PresentLoadingBar(0f);
            float percentThroughLoading = 0.85f;
            // Example with 10 rooms: each room gets 0.015, so room 2 shows 0.8875 after loading
            // and 0.895 after its wall buffers.
            float percentOfPresentledLoading = 0.15f / Level.RoomList.Count;

            this.CalculateLevelData_Ingame(0.0f, percentThroughLoading);

            for (int i = 0; i < Level.RoomList.Count; i++)
            {
                // The room's file must be loaded before its wall buffers are built from the loaded
                // data.
                LoadRoomGraphic_Xbox(stageID, i);
                PresentLoadingBar(percentThroughLoading + ((float)i * percentOfPresentledLoading) + (percentOfPresentledLoading * 0.5f));
                SetupRoomWallBuffers(Level.RoomList[i]);
                PresentLoadingBar(percentThroughLoading + ((float)i * percentOfPresentledLoading) + percentOfPresentledLoading);
            }

            // The combine step releases each room's loaded data, so it must follow every room's
            // wall buffers; the windows come after it and use the window models from the shared
            // resources.
            CombineRoomStuffIntoGlobalLevelBuffers();
            SetupWindows();
            PresentLoadingBar(1f);
            this.SetupMapCompleted = true;
        }
        /// <summary>
        /// Draws a full loading screen with progress Done from 0 to 1 and presents it at once,
        /// since it runs from LoadContent and HandleInput outside the normal draw cycle.
        /// </summary>
        private void PresentLoadingBar(float Done)
        {
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);

            this.ScreenManager.GraphicsDevice.Clear(Color.Black);
            this.spriteBatch.Draw(this.ScreenManager.GameBackgroundTexture, Vector2.Zero, Color.White);

            MenuScreen.DrawControlsLayoutInfo(this.ScreenManager, this.spriteBatch, ControllingPlayer, 255);

            byte FadeGrade = 255;
            Viewport fullViewport = ScreenManager.GraphicsDevice.Viewport;
            Vector2 screenSize = new Vector2(fullViewport.Width, fullViewport.Height);
            Vector2 stringSize = ScreenManager.Font.MeasureString("Loading...");
            Vector2 textPosition = (screenSize - stringSize) / 2;
            // The text sits just above the bar, which is 32 pixels tall at the bottom of the
            // title-safe area.
            textPosition.Y = fullViewport.TitleSafeArea.Bottom - 32 - this.ScreenManager.Font.LineSpacing * 1.1f;

            float fontWidth = this.ScreenManager.Font.MeasureString("Loading...").X;
            fontWidth = ((int)Math.Ceiling(fontWidth / 16)) * 16;
            fontWidth /= 2;

            this.spriteBatch.DrawString(this.ScreenManager.Font, "Loading...", textPosition + Vector2.One, new Color(0, 0, 0, FadeGrade));
            this.spriteBatch.DrawString(this.ScreenManager.Font, "Loading...", textPosition, new Color(255, 255, 255, FadeGrade));

            this.spriteBatch.Draw(this.ScreenManager.FadeTexture, new Rectangle((int)(screenSize.X / 2) - 128, fullViewport.TitleSafeArea.Bottom - 32, 256, 32), new Color(20, 25, 20, FadeGrade));
            this.spriteBatch.Draw(this.ScreenManager.FadeTexture, new Rectangle((int)(screenSize.X / 2) - 128 + 2, fullViewport.TitleSafeArea.Bottom - 32 + 2, 252, 28), new Color(30, 40, 30, FadeGrade));
            // The fill inside the 252 pixel track is 252 × Done wide, so 0.5 gives 126.
            this.spriteBatch.Draw(this.ScreenManager.FadeTexture, new Rectangle((int)(screenSize.X / 2) - 128 + 2, fullViewport.TitleSafeArea.Bottom - 32 + 2, (int)(252 * Done), 28), new Color(73, 100, 75, FadeGrade));

            spriteBatch.End();
            this.ScreenManager.GraphicsDevice.Present();
        }

        #region Graphics

        /// <summary>
        /// Reads one room's binary geometry into new PreData lists in a fixed file order: wall
        /// vertices and indices, then shiny, then stuff.
        /// </summary>
        public void LoadRoomGraphic_Xbox(int levelId, int roomIndex)
        {
            char c = '0';
            string levelName = levelId.ToString().PadLeft(3, c);
            // Room files sit beside the stage XML with a two-digit room suffix: stage 7, room 3
            // reads 007.03.
            string path = Path.Combine(StorageContainer.TitleLocation, "Content", "stages", levelName + ".");

            LevelFileData.Room room = this.Level.RoomList[roomIndex];
            room.PreData = new LevelFileData.PrecalculatedData();

            string roomName = roomIndex.ToString().PadLeft(2, c);
            FileStream file = new FileStream(path + roomName, FileMode.Open, FileAccess.Read);
            BinaryReader r = new BinaryReader(file);
            int count;

            // Vertex counts are 32-bit and index counts 16-bit, and each index is read as a 16-bit
            // unsigned value.
            count = r.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                WallVertexFormat v = new WallVertexFormat();
                // Positions are stored as room-local 16-bit values and made global with the room's
                // X/Z; normals come from signed bytes and are renormalised.
                v.Position.X = Oak.RoomUShortLocalPosToGlobal(room.RoomPos.X, r.ReadUInt16());
                v.Position.Y = Oak.RoomInt16toVertexPosY(r.ReadInt16());
                v.Position.Z = Oak.RoomUShortLocalPosToGlobal(room.RoomPos.Z, r.ReadUInt16());
                v.Normal.X = Oak.SByteToNormalizedSignedFloat(r.ReadSByte());
                v.Normal.Y = Oak.SByteToNormalizedSignedFloat(r.ReadSByte());
                v.Normal.Z = Oak.SByteToNormalizedSignedFloat(r.ReadSByte());
                v.Normal.Normalize();
                v.TextureCoordinates.X = r.ReadSingle();
                v.TextureCoordinates.Y = r.ReadSingle();
                // Two tile bytes follow the stored coordinates and are folded into the texture
                // coordinates below.
                byte yt = r.ReadByte();
                byte xt = r.ReadByte();
                // Z keeps the raw U, X becomes (U + xt) × 4/256, W becomes (V + yt) × 16/256 and Y
                // becomes V × 16/256. Example: U 0.5, V 0.25, xt 3 and yt 2 give X 0.0546875, Y
                // 0.015625, Z 0.5 and W 0.140625.
                v.TextureCoordinates.Z = v.TextureCoordinates.X;
                v.TextureCoordinates.W = v.TextureCoordinates.Y * 16.0f/256.0f + (float)yt * 16.0f/256.0f;
                v.TextureCoordinates.X = v.TextureCoordinates.X * 4.0f/256.0f + (float)xt * 4.0f/256.0f;
                v.TextureCoordinates.Y *= 16.0f / 256.0f;
                
                // InfoData.X is a byte scaled by ByteToNormalizedUnsignedFloat, and Y is the raw
                // 16-bit value.
                v.InfoData.X = Oak.ByteToNormalizedUnsignedFloat(r.ReadByte());
                v.InfoData.Y = r.ReadUInt16();
                room.PreData.walls_V.Add(v);
            }

            count = r.ReadUInt16();
            for (int i = 0; i < count; i++)
                room.PreData.walls_I.Add((int)r.ReadUInt16());

            // Second block: the shiny geometry, in the same layout as the stuff block.
            count = r.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                StuffVertexFormat v = new StuffVertexFormat();
                v.Position.X = Oak.RoomUShortLocalPosToGlobal(room.RoomPos.X, r.ReadUInt16());
                v.Position.Y = Oak.RoomInt16toVertexPosY(r.ReadInt16());
                v.Position.Z = Oak.RoomUShortLocalPosToGlobal(room.RoomPos.Z, r.ReadUInt16());
                v.Normal.X = Oak.SByteToNormalizedSignedFloat(r.ReadSByte());
                v.Normal.Y = Oak.SByteToNormalizedSignedFloat(r.ReadSByte());
                v.Normal.Z = Oak.SByteToNormalizedSignedFloat(r.ReadSByte());
                v.Normal.Normalize();
                v.TextureCoordinates.X = r.ReadSingle();
                v.TextureCoordinates.Y = r.ReadSingle();
                v.InfoData = Oak.ByteToNormalizedUnsignedFloat(r.ReadByte());
                room.PreData.shiny_V.Add(v);
            }

            count = r.ReadUInt16();
            for (int i = 0; i < count; i++)
                room.PreData.shiny_I.Add((int)r.ReadUInt16());

            // Third block: the stuff geometry.
            count = r.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                StuffVertexFormat v = new StuffVertexFormat();
                v.Position.X = Oak.RoomUShortLocalPosToGlobal(room.RoomPos.X, r.ReadUInt16());
                v.Position.Y = Oak.RoomInt16toVertexPosY(r.ReadInt16());
                v.Position.Z = Oak.RoomUShortLocalPosToGlobal(room.RoomPos.Z, r.ReadUInt16());
                v.Normal.X = Oak.SByteToNormalizedSignedFloat(r.ReadSByte());
                v.Normal.Y = Oak.SByteToNormalizedSignedFloat(r.ReadSByte());
                v.Normal.Z = Oak.SByteToNormalizedSignedFloat(r.ReadSByte());
                v.Normal.Normalize();
                v.TextureCoordinates.X = r.ReadSingle();
                v.TextureCoordinates.Y = r.ReadSingle();
                v.InfoData = Oak.ByteToNormalizedUnsignedFloat(r.ReadByte());
                room.PreData.stuff_V.Add(v);
            }

            count = r.ReadUInt16();
            for (int i = 0; i < count; i++)
                room.PreData.stuff_I.Add((int)r.ReadUInt16());

            // Closing the reader also closes the file stream under it.
            r.Close();
        }

        #endregion

        #region Misc Calcs

        /// <summary>
        /// Builds the area graph and AI data: areas whose edges meet get exits and move costs, each
        /// area gets a sorted list of areas it can see, and obstacles get the hit boxes whose
        /// centres lie inside them. startPercent and totalPercentage drive the loading bar, with
        /// 30% of the range for exits and 70% for shooting points.
        /// </summary>
        public void CalculateLevelData_Ingame(float startPercent, float totalPercentage)
        {
            // Example: totalPercentage 0.85 and 10 areas give 0.0255 per area for exits and 0.0595
            // per area for shooting points.
            float exitPercentPerArea = 0.3f * totalPercentage / Level.AreaList.Count;
            float shootingPercentPerArea = 0.7f * totalPercentage / Level.AreaList.Count;

            #region Init Area Exits

            foreach (LevelFileData.Area a in Level.AreaList)
            {
                a.MyExits = new List<LevelFileData.Exit>();

                foreach (LevelFileData.Area a2 in Level.AreaList)
                {
                    if (a == a2) continue;

                    // After rounding, a's Min.X equal to a2's Max.X makes an exit when their Y
                    // ranges overlap in any of the four listed ways; the exit segment spans the
                    // shared part.
                    if ((Math.Round(a.AABB.Min.X) == Math.Round(a2.AABB.Max.X))
                    && ((Math.Round(a.AABB.Min.Y) >= Math.Round(a2.AABB.Min.Y)
                    && Math.Round(a.AABB.Min.Y) < Math.Round(a2.AABB.Max.Y))
                    || (Math.Round(a.AABB.Max.Y) > Math.Round(a2.AABB.Min.Y)
                    && Math.Round(a.AABB.Max.Y) <= Math.Round(a2.AABB.Max.Y))
                    || (Math.Round(a.AABB.Min.Y) <= Math.Round(a2.AABB.Min.Y)
                    && Math.Round(a.AABB.Max.Y) >= Math.Round(a2.AABB.Max.Y))
                    || (Math.Round(a.AABB.Min.Y) >= Math.Round(a2.AABB.Min.Y)
                    && Math.Round(a.AABB.Max.Y) <= Math.Round(a2.AABB.Max.Y))))
                    {
                        LevelFileData.Exit exit = new LevelFileData.Exit();
                        // Example: a from (100, 0) to (200, 100) and a2 from (0, 50) to (100, 150)
                        // give an exit at X 100 from Y 50 to Y 100, leading to a2.
                        exit.A.X = a.AABB.Min.X;
                        exit.A.Y = Math.Max(a.AABB.Min.Y, a2.AABB.Min.Y);
                        exit.B.X = a.AABB.Min.X;
                        exit.B.Y = Math.Min(a.AABB.Max.Y, a2.AABB.Max.Y);
                        exit.ToArea = a2;
                        Level.ExitList.Add(exit);
                        a.MyExits.Add(exit);
                    }

                    // The same test for a's Max.X meeting a2's Min.X; the two blocks after it do
                    // the Y edges with X ranges.
                    if ((Math.Round(a.AABB.Max.X) == Math.Round(a2.AABB.Min.X))
                    && ((Math.Round(a.AABB.Min.Y) >= Math.Round(a2.AABB.Min.Y)
                    && Math.Round(a.AABB.Min.Y) < Math.Round(a2.AABB.Max.Y))
                    || (Math.Round(a.AABB.Max.Y) > Math.Round(a2.AABB.Min.Y)
                    && Math.Round(a.AABB.Max.Y) <= Math.Round(a2.AABB.Max.Y))
                    || (Math.Round(a.AABB.Min.Y) <= Math.Round(a2.AABB.Min.Y)
                    && Math.Round(a.AABB.Max.Y) >= Math.Round(a2.AABB.Max.Y))
                    || (Math.Round(a.AABB.Min.Y) >= Math.Round(a2.AABB.Min.Y)
                    && Math.Round(a.AABB.Max.Y) <= Math.Round(a2.AABB.Max.Y))))
                    {
                        LevelFileData.Exit exit = new LevelFileData.Exit();
                        exit.A.X = a.AABB.Max.X;
                        exit.A.Y = Math.Max(a.AABB.Min.Y, a2.AABB.Min.Y);
                        exit.B.X = a.AABB.Max.X;
                        exit.B.Y = Math.Min(a.AABB.Max.Y, a2.AABB.Max.Y);
                        exit.ToArea = a2;
                        Level.ExitList.Add(exit);
                        a.MyExits.Add(exit);
                    }

                    if ((Math.Round(a.AABB.Min.Y) == Math.Round(a2.AABB.Max.Y))
                    && ((Math.Round(a.AABB.Min.X) >= Math.Round(a2.AABB.Min.X)
                    && Math.Round(a.AABB.Min.X) < Math.Round(a2.AABB.Max.X))
                    || (Math.Round(a.AABB.Max.X) > Math.Round(a2.AABB.Min.X)
                    && Math.Round(a.AABB.Max.X) <= Math.Round(a2.AABB.Max.X))
                    || (Math.Round(a.AABB.Min.X) <= Math.Round(a2.AABB.Min.X)
                    && Math.Round(a.AABB.Max.X) >= Math.Round(a2.AABB.Max.X))
                    || (Math.Round(a.AABB.Min.X) >= Math.Round(a2.AABB.Min.X)
                    && Math.Round(a.AABB.Max.X) <= Math.Round(a2.AABB.Max.X))))
                    {
                        LevelFileData.Exit exit = new LevelFileData.Exit();
                        exit.A.Y = a.AABB.Min.Y;
                        exit.A.X = Math.Max(a.AABB.Min.X, a2.AABB.Min.X);
                        exit.B.Y = a.AABB.Min.Y;
                        exit.B.X = Math.Min(a.AABB.Max.X, a2.AABB.Max.X);
                        exit.ToArea = a2;
                        Level.ExitList.Add(exit);
                        a.MyExits.Add(exit);
                    }

                    if ((Math.Round(a.AABB.Max.Y) == Math.Round(a2.AABB.Min.Y))
                    && ((Math.Round(a.AABB.Min.X) >= Math.Round(a2.AABB.Min.X)
                    && Math.Round(a.AABB.Min.X) < Math.Round(a2.AABB.Max.X))
                    || (Math.Round(a.AABB.Max.X) > Math.Round(a2.AABB.Min.X)
                    && Math.Round(a.AABB.Max.X) <= Math.Round(a2.AABB.Max.X))
                    || (Math.Round(a.AABB.Min.X) <= Math.Round(a2.AABB.Min.X)
                    && Math.Round(a.AABB.Max.X) >= Math.Round(a2.AABB.Max.X))
                    || (Math.Round(a.AABB.Min.X) >= Math.Round(a2.AABB.Min.X)
                    && Math.Round(a.AABB.Max.X) <= Math.Round(a2.AABB.Max.X))))
                    {
                        LevelFileData.Exit exit = new LevelFileData.Exit();
                        exit.A.Y = a.AABB.Max.Y;
                        exit.A.X = Math.Max(a.AABB.Min.X, a2.AABB.Min.X);
                        exit.B.Y = a.AABB.Max.Y;
                        exit.B.X = Math.Min(a.AABB.Max.X, a2.AABB.Max.X);
                        exit.ToArea = a2;
                        Level.ExitList.Add(exit);
                        a.MyExits.Add(exit);
                    }
                }

                startPercent += exitPercentPerArea;
                PresentLoadingBar(startPercent);

                // Every area must connect to another; an area with no exits stops loading with an
                // exception.
                if (a.MyExits.Count == 0)
                    throw new Exception("Area without Exits");
            }

            // The move cost is the squared distance between area centres, cast to int: centres 300
            // apart cost 90000.
            foreach (LevelFileData.Area a in Level.AreaList)
                foreach (LevelFileData.Exit e in a.MyExits)
                    e.MoveCost = (int)Vector2.DistanceSquared(a.AABB.Center, e.ToArea.AABB.Center);

            #endregion

            #region Init Shooting Points

            // For each area, lists every area within 1500 units that counts as visible from its
            // centre, including the area itself when that ray reports clear.
            foreach (LevelFileData.Area a in Level.AreaList)
            {
                a.ShootingLocations = new List<LevelFileData.ShootingLocation>();
                foreach (LevelFileData.Area os in Level.AreaList)
                {
                    Vector2 p = Vector2.Zero;
                    int visibleCorners = 0;

                    bool centerVisible = false;

                    float dist = Vector2.Distance(a.AABB.Center, os.AABB.Center);

                    if (dist > 1500) continue;
                    if (SpecialRayCast(a.AABB.Center, os.AABB.Center, null, -1, null)) centerVisible = true;
                    else
                    {

                        // When the centre is hidden, four points 16 units inside os's corners are
                        // tried, and two clear rays are enough.
                        for (int i = 0; i < 4; i++)
                        {
                            switch (i)
                            {
                                case 0: p = new Vector2(os.AABB.Min.X + 16, os.AABB.Min.Y + 16); break;
                                case 1: p = new Vector2(os.AABB.Max.X - 16, os.AABB.Min.Y + 16); break;
                                case 2: p = new Vector2(os.AABB.Min.X + 16, os.AABB.Max.Y - 16); break;
                                case 3: p = new Vector2(os.AABB.Max.X - 16, os.AABB.Max.Y - 16); break;
                            }
                            if (SpecialRayCast(a.AABB.Center, p, null, -1, null))
                                visibleCorners++;
                        }
                    }

                    if (centerVisible || visibleCorners >= 2)
                    {
                        LevelFileData.ShootingLocation sl = new LevelFileData.ShootingLocation();
                        sl.LocationArea = os;
                        sl.Range = dist;
                        a.ShootingLocations.Add(sl);
                    }
                }

                // Sorted with the level's RangeComparer on the stored Range.
                a.ShootingLocations.Sort(new LevelFileData.ShootingLocation.RangeComparer());

                a.TemporaryDanger = 0;

                startPercent += shootingPercentPerArea;
                PresentLoadingBar(startPercent);
            }

            #endregion

            #region Precalculate HitAreas

            // Each obstacle takes every hit box of its room whose centre lies inside the
            // obstacle's box; CheckHitAreas uses only these.
            foreach (LevelFileData.Room r in this.Level.RoomList)
            {
                foreach (LevelFileData.Room.Obstacle o in r.Obstacles)
                {
                    o.HitAreas = new List<LevelFileData.HitBox>();
                    foreach (LevelFileData.HitBox hitA in r.HitBoxes)
                    {
                        if (hitA.AABB.Center.PositionInsideAABB2D(o.AABB))
                            o.HitAreas.Add(hitA);
                    }
                }
            }

            #endregion
        }

        #endregion

        #region RoomGeo VertexBuffer Constructions

        /// <summary>
        /// Creates a room's wall buffers from its loaded data, fills its 128 damage slots with -1
        /// and counts its VIS wall vertices. It must run before the combine step clears PreData.
        /// </summary>
        private void SetupRoomWallBuffers(LevelFileData.Room room)
        {
            Matrix TileMatrixIdentity = Matrix.Identity;
            Matrix TileMatrixRotate90 = Matrix.CreateRotationY(MathHelper.ToRadians(90));
            Matrix TileMatrixRotate180 = Matrix.CreateRotationY(MathHelper.ToRadians(180));
            Matrix TileMatrixRotateMinus90 = Matrix.CreateRotationY(MathHelper.ToRadians(270));

            // These 128 slots of (-1, -1, -1, -1) are what the wall colour pass sends as
            // DamageArray.
            room.WallSectionDamageTile = new Vector4[128];
            for (int i = 0; i < room.WallSectionDamageTile.Length; i++)
                room.WallSectionDamageTile[i] = new Vector4(-1, -1, -1, -1);

            room.WallVertexBuffer = new VertexBuffer(ScreenManager.GraphicsDevice, WallVertexFormat.SizeInBytes * room.PreData.walls_V.Count, BufferUsage.WriteOnly);
            room.WallVertexBuffer.SetData<WallVertexFormat>(room.PreData.walls_V.ToArray());
            // Indices are stored as 32-bit ints, which RenderWalls relies on when it divides the
            // buffer size by 4.
            room.WallIndexBuffer = new IndexBuffer(ScreenManager.GraphicsDevice, typeof(int), room.PreData.walls_I.Count, BufferUsage.WriteOnly);
            room.WallIndexBuffer.SetData<int>(room.PreData.walls_I.ToArray());

            // Six vertices per wall over all four sides: 10 walls give 60.
            room.TotalVISWallVertices = (6 * (room.NorthWalls.Count + room.SouthWalls.Count + room.WestWalls.Count + room.EastWalls.Count));
        }
        /// <summary>
        /// Builds one CPU triangle list for every window of every room from the window models, in
        /// world space and at half transparency. Each window records where its vertices start, so a
        /// hit can clear its transparency in place.
        /// </summary>
        private void SetupWindows()
        {
            List<VertexPositionTransparency> Vertices = new List<VertexPositionTransparency>();

            foreach (LevelFileData.Room r in this.Level.RoomList)
            {
                foreach (LevelFileData.Room.Window w in r.NorthSouthWindow)
                {
                    // ModelId counts from 1, so id 1 uses the first window model.
                    ModelMesh mesh = this.ScreenManager.GGRes.m_Windows[w.ModelId - 1].Meshes[0];
                    VertexPositionNormalTexture[] tempV = new VertexPositionNormalTexture[((mesh.VertexBuffer.SizeInBytes / VertexPositionNormalTexture.SizeInBytes))];
                    mesh.VertexBuffer.GetData<VertexPositionNormalTexture>(tempV);
                    Matrix tempMatrix = Matrix.CreateRotationY(MathHelper.ToRadians(w.ModelRotation));
                    // Positions are rotated about Y by ModelRotation degrees and placed at
                    // ModelPosition; the indexed mesh is then expanded to one vertex per index.
                    Vector3[] trfPos = CPUModelMesh.ExtractTransformedPosition(ref tempV, ref tempMatrix, w.ModelPosition);
                    short[] tempI = new short[mesh.IndexBuffer.SizeInBytes / 2];
                    mesh.IndexBuffer.GetData<short>(tempI);

                    w.StartVertex = Vertices.Count;
                    w.IsDestroyed = false;
                    for (int i = 0; i < tempI.Length; i++)
                        Vertices.Add(new VertexPositionTransparency(trfPos[tempI[i]], 0.5f));
                }
                foreach (LevelFileData.Room.Window w in r.WestEastWindow)
                {
                    ModelMesh mesh = this.ScreenManager.GGRes.m_Windows[w.ModelId - 1].Meshes[0];
                    VertexPositionNormalTexture[] tempV = new VertexPositionNormalTexture[((mesh.VertexBuffer.SizeInBytes / VertexPositionNormalTexture.SizeInBytes))];
                    mesh.VertexBuffer.GetData<VertexPositionNormalTexture>(tempV);
                    Matrix tempMatrix = Matrix.CreateRotationY(MathHelper.ToRadians(w.ModelRotation));
                    Vector3[] trfVecs = CPUModelMesh.ExtractTransformedPosition(ref tempV, ref tempMatrix, w.ModelPosition);
                    short[] tempI = new short[mesh.IndexBuffer.SizeInBytes / 2];
                    mesh.IndexBuffer.GetData<short>(tempI);

                    w.StartVertex = Vertices.Count;
                    w.IsDestroyed = false;
                    for (int i = 0; i < tempI.Length; i++)
                        Vertices.Add(new VertexPositionTransparency(trfVecs[tempI[i]], 0.5f));
                }
            }
            // With no windows, CPUWindowVertices stays null and RenderWindows draws nothing.
            if (Vertices.Count == 0) return;
            Level.CPUWindowVertices = Vertices.ToArray();
        }
        /// <summary>
        /// Merges all rooms' stuff and shiny data into two level-wide buffers, adds flat dark quads
        /// at height 128 around and inside the rooms, and frees each room's loaded data.
        /// </summary>
        private void CombineRoomStuffIntoGlobalLevelBuffers()
        {
            List<StuffVertexFormat> stuff_V = new List<StuffVertexFormat>();
            List<int> stuff_I = new List<int>();
            List<StuffVertexFormat> shiny_V = new List<StuffVertexFormat>();
            List<int> shiny_I = new List<int>();

            foreach (LevelFileData.Room r in this.Level.RoomList)
            {
                int ind;

                // Each room's indices are offset by the vertices already collected: if earlier
                // rooms hold 40 vertices, index 5 becomes 45.
                ind = stuff_V.Count;
                for (int i = 0; i < r.PreData.stuff_V.Count; i++)
                    stuff_V.Add(r.PreData.stuff_V[i]);
                for (int i = 0; i < r.PreData.stuff_I.Count; i++)
                    stuff_I.Add(r.PreData.stuff_I[i] + ind);

                ind = shiny_V.Count;
                for (int i = 0; i < r.PreData.shiny_V.Count; i++)
                    shiny_V.Add(r.PreData.shiny_V[i]);
                for (int i = 0; i < r.PreData.shiny_I.Count; i++)
                    shiny_I.Add(r.PreData.shiny_I[i] + ind);

                // PreData is released here, so this must run after every room's wall buffers are
                // built.
                r.PreData = null;
            }

            // calculate dark areas for extents of levels
            List<Vector2> darkList = new List<Vector2>();
            // The list starts with every room's minimum corner, so grid cells at a room's own
            // position are skipped.
            foreach (LevelFileData.Room r in Level.RoomList)
                darkList.Add(r.AABB.Min);

            // All four corners use one texture coordinate, so each dark quad samples a single
            // point of the shared texture.
            Vector2 v1 = new Vector2(0.244141f, 0.114746f);
            Vector2 v2 = new Vector2(0.244141f, 0.114746f);
            Vector2 v3 = new Vector2(0.244141f, 0.114746f);
            Vector2 v4 = new Vector2(0.244141f, 0.114746f);

            foreach (LevelFileData.Room r in Level.RoomList)
            {
                // Around each room, a 5 by 7 grid of room-sized cells, from -2 to 2 rooms in X and
                // -3 to 3 in Y, gets a quad at height 128 unless a room corner or an earlier
                // cell's corner lies within 16 units of that cell's corner.
                for (int y = -3; y <= 3; y++)
                    for (int x = -2; x <= 2; x++)
                    {
                        Vector2 pos = r.RoomPos.V3toV2() + new Vector2(x * LevelFileData.Room.WORLDROOMSIZE, y * LevelFileData.Room.WORLDROOMSIZE);
                        if (DarkExists(darkList, pos)) continue;
                        darkList.Add(pos);

                        int count = stuff_V.Count;
                        stuff_V.Add(new StuffVertexFormat(new Vector3(pos.X, 128, pos.Y), Vector3.Up, v1, 0.0f));
                        stuff_V.Add(new StuffVertexFormat(new Vector3(pos.X, 128, pos.Y + LevelFileData.Room.WORLDROOMSIZE), Vector3.Up, v3, 0.0f));
                        stuff_V.Add(new StuffVertexFormat(new Vector3(pos.X + LevelFileData.Room.WORLDROOMSIZE, 128, pos.Y + LevelFileData.Room.WORLDROOMSIZE), Vector3.Up, v4, 0.0f));
                        stuff_V.Add(new StuffVertexFormat(new Vector3(pos.X + LevelFileData.Room.WORLDROOMSIZE, 128, pos.Y), Vector3.Up, v2, 0.0f));
                        // Two triangles per quad, from corners 0, 3, 1 and 1, 3, 2.
                        stuff_I.Add(count + 0);
                        stuff_I.Add(count + 3);
                        stuff_I.Add(count + 1);
                        stuff_I.Add(count + 1);
                        stuff_I.Add(count + 3);
                        stuff_I.Add(count + 2);
                    }

                // Each room's own dark areas are added as quads the same way, without the
                // duplicate check.
                foreach (LevelFileData.Room.Dark d in r.DarkAreas)
                {
                    int count = stuff_V.Count;
                    stuff_V.Add(new StuffVertexFormat(new Vector3(d.AABB.Min.X, 128, d.AABB.Min.Y), Vector3.Up, v1, 0.0f));
                    stuff_V.Add(new StuffVertexFormat(new Vector3(d.AABB.Min.X, 128, d.AABB.Max.Y), Vector3.Up, v3, 0.0f));
                    stuff_V.Add(new StuffVertexFormat(new Vector3(d.AABB.Max.X, 128, d.AABB.Max.Y), Vector3.Up, v4, 0.0f));
                    stuff_V.Add(new StuffVertexFormat(new Vector3(d.AABB.Max.X, 128, d.AABB.Min.Y), Vector3.Up, v2, 0.0f));
                    stuff_I.Add(count + 0);
                    stuff_I.Add(count + 3);
                    stuff_I.Add(count + 1);
                    stuff_I.Add(count + 1);
                    stuff_I.Add(count + 3);
                    stuff_I.Add(count + 2);
                }
            }

            // Buffers are made only when there is data; the render methods skip a null buffer.
            if (stuff_V.Count > 0)
            {
                Level.LevelStuffVertexBuffer = new VertexBuffer(ScreenManager.GraphicsDevice, StuffVertexFormat.SizeInBytes * stuff_V.Count, BufferUsage.WriteOnly);
                Level.LevelStuffVertexBuffer.SetData<StuffVertexFormat>(stuff_V.ToArray());
                Level.LevelStuffIndexBuffer = new IndexBuffer(ScreenManager.GraphicsDevice, typeof(int), stuff_I.Count, BufferUsage.WriteOnly);
                Level.LevelStuffIndexBuffer.SetData<int>(stuff_I.ToArray());
            }

            if (shiny_V.Count > 0)
            {
                Level.LevelShinyVertexBuffer = new VertexBuffer(ScreenManager.GraphicsDevice, StuffVertexFormat.SizeInBytes * shiny_V.Count, BufferUsage.WriteOnly);
                Level.LevelShinyVertexBuffer.SetData<StuffVertexFormat>(shiny_V.ToArray());
                Level.LevelShinyIndexBuffer = new IndexBuffer(ScreenManager.GraphicsDevice, typeof(int), shiny_I.Count, BufferUsage.WriteOnly);
                Level.LevelShinyIndexBuffer.SetData<int>(shiny_I.ToArray());
            }
        }

        /// <summary>
        /// True when any stored position is NearlyEqual to pos with a tolerance of 16.
        /// </summary>
        private bool DarkExists(List<Vector2> list, Vector2 pos)
        {
            foreach (Vector2 p in list)
                if (p.NearlyEqual(pos, 16)) return true;
            return false;
        }

        #endregion

        #endregion
    }
}
