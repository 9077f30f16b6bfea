/*
 * Runs the game's screen stack along with the services around it: the splash sequence, menu and
 * in-game music, sign-in and sign-out handling, storage device selection, XML files for global
 * settings, per-player settings and saved games, gamepad vibration, queued tutorial popups and a
 * final brightness pass. Each Update runs in a fixed order: music first, then either the splash
 * timeline or, once it is over, the purchase prompt, the main-profile check, storage selection,
 * pending storage requests and finally the screens. A frame that does storage work neither reads
 * input nor updates screens. Other code and the sign-in handlers only set request flags, which
 * Update acts on together and then clears. Screens are kept bottom to top: Update walks them top
 * down to hand out focus and covering, Draw walks them bottom up, and the whole frame is then
 * redrawn through the brightness effect.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Xml.Serialization;
using System.IO;
using Microsoft.Xna.Framework.Storage;

namespace PhysCoop
{
    /// <summary>
    /// Registered as a drawable game component, so the framework calls Initialize, LoadContent,
    /// Update and Draw; screens and other code reach the shared textures, settings, storage and
    /// vibration through the public members here.
    /// </summary>
    public class ScreenManager : DrawableGameComponent
    {
        public const string PcGameFolder = @"C:\Users\Brinoro\Documents\Oak_xnagame2\Project_PhysCoop\PhysCoop\";

        #region Fields

        /// <summary>
        /// The values 0 to 3 that SavedGame.GameDifficulty holds.
        /// </summary>
        public enum GameDifficulty { Easy, Normal, Hard, Master }

        /// <summary>
        /// One queued tutorial popup: its text, the screen point its arrow aims at, and how many
        /// uncovered Update frames to wait before it is shown.
        /// </summary>
        private class TutorialMessage
        {
            public string message;
            public Vector2 arrowTarget2D;
            /// <summary>
            /// Counted down once per Update while no menu covers gameplay; the popup opens on the
            /// frame the value reaches zero or below.
            /// </summary>
            public int delayBeforeDisplay;
        }

        /// <summary>
        /// The message currently counting down. Only one counts at a time, and the next one is
        /// taken from tutorialQueue only after this one has been shown and set back to null.
        /// </summary>
        TutorialMessage nextTutorialMessage;
        InputState input;
        /// <summary>
        /// Master screen list, ordered bottom to top: AddScreen appends, so the last entry is the
        /// topmost screen.
        /// </summary>
        List<GameScreen> screens = new List<GameScreen>();
        /// <summary>
        /// Working copy for each frame, popped from the end during Update. RemoveScreen also
        /// removes from it, so a screen removed partway through the loop is not updated later in
        /// that frame.
        /// </summary>
        List<GameScreen> screensToUpdate = new List<GameScreen>();
        /// <summary>
        /// Messages wait here in first-in, first-out order until the current one has been shown.
        /// </summary>
        Queue<TutorialMessage> tutorialQueue = new Queue<TutorialMessage>();

        /// <summary>
        /// If true, the splashscreen is shown at startup
        /// </summary>
        bool showSplash = true;
        /// <summary>
        /// if false, a player signing out while in game returns everyone to the main menu
        /// </summary>
        bool allowSignOutIfInGame = true;
        bool allowJoinInGame = true;
        public bool PauseOnAnyDisconnectedGamepad = true;
        public bool AllowMenuLoadGame = false;
        /// <summary>
        /// When true, CreateNewGame loads or creates slot 0 and SaveGame always writes slot 0,
        /// whatever save id is passed.
        /// </summary>
        public bool AutoLoadSingleGlobalSave = true;

        /// <summary>
        /// Also used as the storage container name for every settings and save file, so changing it
        /// makes loads look in a different container, where existing files are not found.
        /// </summary>
        public string TitleOfGame = "Quad Force";

        //per game customization
        public bool ShowMenuMusicVolumeOption = true;
        public bool ShowInGameMusicVolumeOption = true;
        public bool UseMenuMusic = true;
        public bool UseInGameMusic = true;
        public bool UseDifficultyMenu = false;
        public bool UseGameSetup = true;
        public bool UsePersonalSettings = true;
        public Vector2 TitleImage_CenterX_TopY_Pos = new Vector2(0f, 0f);
        public bool UseMapEntryBackgroundImages = false;
        public Vector2 MapEntryImageOffset = new Vector2(-48f, 0f);
        public bool UseNagScreens = true;
        public bool UseOptionSwitchThumbSticks = true;
        public bool UseOptionControllerLayouts = false;
        public bool UseOptionVibration = true;
        public bool UseOptionInvertLook = false;
        public bool UseOptionSensitivity = false;
        public bool LookStickDeadZoneModeCircular = true;
        public bool MoveStickDeadZoneModeCircular = false;
        //end per game customization

        public Vector4[] PlayerColors =
        {
            new Vector4(0.1f, 0.55f, 0.1f, 1.0f),
            new Vector4(0.55f, 0.1f, 0.1f, 1.0f),
            new Vector4(0.1f, 0.1f, 0.55f, 1.0f),
            new Vector4(0.55f, 0.55f, 0.1f, 1.0f)
        };

        /// <summary>
        /// List of the players currently in the game
        /// </summary>
        public bool[] PlayerIsInGame = new bool[GameLimits.MaxPlayers];
        /// <summary>
        /// List of players that are signed in
        /// </summary>
        public bool[] PlayerIsSignedIn = new bool[GameLimits.MaxPlayers];
        /// <summary>
        /// Gamer object for each signed in player
        /// </summary>
        public Gamer[] StoredGamer = new Gamer[GameLimits.MaxPlayers];
        /// <summary>
        /// Profile fetched with GetProfile when the player is recorded, kept at the same player
        /// index as StoredGamer.
        /// </summary>
        public GamerProfile[] StoredGamerProfile = new GamerProfile[GameLimits.MaxPlayers];

        /// <summary>
        /// Lasts how long the game pad must vibrate for
        /// </summary>
        int[] gamePadVibrationTimeLeft = new int[GameLimits.MaxPlayers];
        /// <summary>
        /// Motor strengths last accepted by SetGamePadVibration; Update reapplies them on every
        /// uncovered frame while the player's timer is running.
        /// </summary>
        float[] vibrationLeft = new float[GameLimits.MaxPlayers];
        float[] vibrationRight = new float[GameLimits.MaxPlayers];

        /// <summary>
        /// When true, a covering menu only silences this player's motors and keeps the remaining
        /// time, so vibration resumes once gameplay is uncovered; when false, the menu clears the
        /// vibration.
        /// </summary>
        bool[] resumeVibrationAfterMenu = new bool[GameLimits.MaxPlayers];

        /// <summary>
        /// Prevent starting screen from always appearing when entering the Main Menu
        /// </summary>
        bool StartMenuFirstRun = true;

        /// <summary>
        /// Shared random object
        /// </summary>
        public Random Rnd = new Random();

        // Global content.
        private SpriteBatch spriteBatch;
        private SpriteFont font;
        /// <summary>
        /// Stretched over the whole viewport and tinted black by FadeBackBufferToBlack.
        /// </summary>
        public Texture2D FadeTexture;
        /// <summary>
        /// Gameplay brightness from 0 to 128, moved by 3 each frame in Update. Draw lays black over
        /// the gameplay screen with alpha 128 minus this value, so 0 is half dark and 128 means no
        /// overlay. It starts at 0, so gameplay first appears dimmed and then brightens.
        /// </summary>
        private byte GamePlayScreenFade;
        public Texture2D TitleImage;
        /// <summary>
        /// Set to null when the splash ends. showSplash stays false from then on, so Draw no longer
        /// reaches this texture.
        /// </summary>
        private Texture2D splashLogo;
        public Texture2D GameBackgroundTexture;
        /// <summary>
        /// Preview of the current map. LoadCurrentMapImage replaces it, and it falls back to
        /// BlankTexture when no image content exists.
        /// </summary>
        public Texture2D MapImage;
        public Texture2D PlayerSlotBackground;
        public Texture2D MenuBackground;
        public Texture2D MapEntryBackground;
        public Texture2D MapCompletedMarker;
        /// <summary>
        /// Also the fallback value of MapImage.
        /// </summary>
        public Texture2D BlankTexture;

        public Texture2D Icon_XboxController;
        public Texture2D Icon_Locked;

        // State block.
        bool isInitialized;

        // Storage
        IAsyncResult storageResult;
        /// <summary>
        /// Device picked in the storage selector. Every load and save opens its container, and
        /// Update returns to the start menu when it is null or disconnected while storage work is
        /// pending.
        /// </summary>
        public StorageDevice selectedStorage = null;
        /// <summary>
        /// Master switch checked by Update: the Request flags below are acted on only while this is
        /// true, and all of them are cleared together after a single pass.
        /// </summary>
        public bool NeedToUseStorage = false;
        public bool RequestCreateNewGame = false;
        public bool RequestSaveGame = false;
        public bool RequestLoadGame = false;
        public bool RequestSaveGlobalSettings = false;
        public bool RequestLoadGlobalSettings = false;
        /// <summary>
        /// Flags for each player, indexed by the PlayerIndex value.
        /// </summary>
        public bool[] RequestSaveProfileSettings = new bool[GameLimits.MaxPlayers];
        public bool[] RequestLoadProfileSettings = new bool[GameLimits.MaxPlayers];

        //Asking for user to choose main player
        public bool AskForMainProfile = false;
        /// <summary>
        /// Player who must be a signed-in, non-guest gamer, who answers the storage selector, and
        /// whose sign-out sends everyone back to the start menu.
        /// </summary>
        public PlayerIndex MainPlayer = PlayerIndex.One;

        /// <summary>
        /// Clear all storage requests
        /// </summary>
        void ClearStorageRequests()
        {
            NeedToUseStorage = false;
            RequestCreateNewGame = false;
            RequestSaveGame = false;
            RequestLoadGame = false;
            RequestSaveGlobalSettings = false;
            RequestLoadGlobalSettings = false;
            // Indexes 0 to 3 are reset one by one, so the request arrays for each player need at
            // least four entries.
            RequestSaveProfileSettings[0] = false;
            RequestSaveProfileSettings[1] = false;
            RequestSaveProfileSettings[2] = false;
            RequestSaveProfileSettings[3] = false;
            RequestLoadProfileSettings[0] = false;
            RequestLoadProfileSettings[1] = false;
            RequestLoadProfileSettings[2] = false;
            RequestLoadProfileSettings[3] = false;
        }

        // Menu Music
        AudioEngine menuAudioEngine;
        WaveBank menuWaveBank;
        public SoundBank MenuSoundBank;
        AudioCategory menuSoundCategory;
        /// <summary>
        /// Category that holds both music cues; UpdateVolumes sets its volume from whichever music
        /// is active.
        /// </summary>
        AudioCategory musicCategory;
        Cue menuMusicCue;
        /// <summary>
        /// Update gives PlayMenuMusic precedence if both flags are set; SwitchToMenuMusic and
        /// SwitchToInGameMusic always set exactly one of them.
        /// </summary>
        bool PlayMenuMusic = false;
        Cue inGameMusicCue;
        bool PlayInGameMusic = false;

        float currentMusicVolume = 0;

        //Color of difficulty
        public Color[] MapDifficultyColor;

        //for post processing
        ResolveTexture2D resolveTarget;
        /// <summary>
        /// Applied in PostProcessImage, with Intensity set to GlobalSettings.Brightness divided by
        /// 5.
        /// </summary>
        private Effect brightnessEffect;

        /// <summary>
        /// Set by other code to start a purchase. HandleUnlock acts on it once the Guide is closed
        /// and BuyerIndex names a signed-in LIVE profile that is allowed to buy.
        /// </summary>
        public bool UserWantsToBuy = false;
        public PlayerIndex BuyerIndex = PlayerIndex.One;
        /// <summary>
        /// Grace flag: the first failed purchase check only sets it, and a second failed check
        /// shows the sign-in message and cancels the purchase.
        /// </summary>
        bool giveUpBuy = false;

        // The current game settings
        public GameSettings GlobalSettings = new GameSettings();
        /// <summary>
        /// One settings object for each player index; LoadPersonalSettings replaces the whole
        /// object.
        /// </summary>
        public ProfileSettings[] PersonalSettings = new ProfileSettings[GameLimits.MaxPlayers];
        public SavedGame GameSaveInfo = new SavedGame();
        /// <summary>
        /// Slot number used by the save and load requests. CreateNewGame resets it to 0 and, when
        /// the single global save is off, moves it to the first unused slot.
        /// </summary>
        public int SaveId = 0;

        /// <summary>
        /// Created at the end of the splash fade-in, so it is null during the splash. Draw checks
        /// it for null, while the Update branch that runs after the splash uses it directly.
        /// </summary>
        public GlobalGameResources GGRes;

        /// <summary>
        /// Its ListMapIndex is kept in step with GameSaveInfo.CurrentMapId by LoadGame,
        /// FindMapListIndex and NewMapSelected.
        /// </summary>
        public MapContainer MapsContainer = new MapContainer();
        public ControllerLayouts ControllerLayouts = new ControllerLayouts();

        #endregion

        #region Properties


        /// <summary>
        /// A default SpriteBatch shared by all the screens. This saves
        /// each screen having to bother creating their own local instance.
        /// </summary>
        public SpriteBatch SpriteBatch
        {
            get { return spriteBatch; }
        }


        /// <summary>
        /// A default font shared by all the screens. This saves
        /// each screen having to bother loading their own local copy.
        /// </summary>
        public SpriteFont Font
        {
            get { return font; }
        }

        #endregion

        #region Initialization

        
        /// <summary>
        /// Constructs a new screen manager component.
        /// </summary>
        public ScreenManager(Game game)
            : base(game)
        {
            // Built once; Update polls it only on frames where the screen stack runs, never on
            // splash or storage frames.
            input = new InputState(this);

            // Static sign-in events. The handlers only record the gamer and set flags; the file
            // work is left to Update.
            SignedInGamer.SignedIn += new EventHandler<SignedInEventArgs>(PlayerSignedIn);
            SignedInGamer.SignedOut += new EventHandler<SignedOutEventArgs>(PlayerSignedOut);

            //Initialize Profiles
            for (int a = 0; a < GameLimits.MaxPlayers; a++)
            {
                PlayerIsInGame[a] = false;
                // Each slot starts with default settings until LoadPersonalSettings replaces it.
                PersonalSettings[a] = new ProfileSettings();
                vibrationLeft[a] = 0;
                vibrationRight[a] = 0;
                gamePadVibrationTimeLeft[a] = 0;
                resumeVibrationAfterMenu[a] = false;
            }

            // Four colors indexed 0 to 3.
            MapDifficultyColor = new Color[4];
            MapDifficultyColor[0] = new Color(140, 140, 160);
            MapDifficultyColor[1] = new Color(223, 173, 126);
            MapDifficultyColor[2] = new Color(221, 233, 237);
            MapDifficultyColor[3] = new Color(251, 239, 30);

            // make sure storage requests are cleared
            ClearStorageRequests();
        }


        /// <summary>
        /// Initializes the screen manager component.
        /// </summary>
        public override void Initialize()
        {
            // The framework's base Initialize calls LoadContent, which loads any screens added
            // before this point. Setting the flag only afterwards keeps AddScreen from loading
            // those screens twice, and makes screens added later load straight away.
            base.Initialize();

            isInitialized = true;
        }


        /// <summary>
        /// Load your graphics content.
        /// </summary>
        protected override void LoadContent()
        {
            // Load content belonging to the screen manager.
            ContentManager content = Game.Content;

            spriteBatch = new SpriteBatch(GraphicsDevice);
            font = content.Load<SpriteFont>("ScreenManagerResources\\OakEngineFont64");
            FadeTexture = content.Load<Texture2D>("ScreenManagerResources\\fadeTexture");
            splashLogo = content.Load<Texture2D>("ScreenManagerResources\\Splash_Logo");
            GameBackgroundTexture = content.Load<Texture2D>("ScreenManagerResources\\Game_Background");
            PlayerSlotBackground = content.Load<Texture2D>("ScreenManagerResources\\PlayerSlotBackground");
            MenuBackground = content.Load<Texture2D>("ScreenManagerResources\\MenuBackground");
            TitleImage = content.Load<Texture2D>("ScreenManagerResources\\TitleImage");

            // Read only here, so UseMapEntryBackgroundImages must be set before content loads;
            // otherwise both textures stay null.
            if (UseMapEntryBackgroundImages)
            {
                MapEntryBackground = content.Load<Texture2D>("ScreenManagerResources\\MapEntryImage");
                MapCompletedMarker = content.Load<Texture2D>("ScreenManagerResources\\MapCompleted");
            }

            BlankTexture = content.Load<Texture2D>("ScreenManagerResources\\blankTexture");
            Icon_Locked = content.Load<Texture2D>("ScreenManagerResources\\Locked");
            Icon_XboxController = content.Load<Texture2D>("ScreenManagerResources\\xboxControllerFront");

            //MapImage, default to blank
            MapImage = BlankTexture;

            // load resolve target for post-processing
            PresentationParameters pp = GraphicsDevice.PresentationParameters;
            // Same size and format as the back buffer, so PostProcessImage can copy the finished
            // frame into it.
            resolveTarget = new ResolveTexture2D(GraphicsDevice, pp.BackBufferWidth, pp.BackBufferHeight, 1, pp.BackBufferFormat);
            brightnessEffect = content.Load<Effect>("ScreenManagerResources\\Brightness");

            // Load Audio.
            menuAudioEngine = new AudioEngine("Content\\ScreenManagerResources\\menuAudio\\MenuSounds.xgs");
            // The audio files are opened by path rather than through the content manager. The
            // engine has to exist first because both banks attach to it.
            menuWaveBank = new WaveBank(menuAudioEngine, "Content\\ScreenManagerResources\\menuAudio\\Wave Bank.xwb");
            MenuSoundBank = new SoundBank(menuAudioEngine, "Content\\ScreenManagerResources\\menuAudio\\Sound Bank.xsb");

            // Sound Categories
            menuSoundCategory = menuAudioEngine.GetCategory("Default");
            musicCategory = menuAudioEngine.GetCategory("Music");

            // get music cues
            menuMusicCue = MenuSoundBank.GetCue("Menu_Music");
            // Update fetches a fresh cue from the bank whenever one of these is neither playing
            // nor prepared.
            inGameMusicCue = MenuSoundBank.GetCue("InGame_Music");

            // set music volume to 0 for now
            musicCategory.SetVolume(0);

            // Tell each of the screens to load their content.
            foreach (GameScreen screen in screens)
            {
                // Screens added before content loaded get their content now; AddScreen loads
                // content for any screen added later.
                screen.LoadContent();
            }
        }


        /// <summary>
        /// Unload your graphics content.
        /// </summary>
        protected override void UnloadContent()
        {
            // Tell each of the screens to unload their content.
            foreach (GameScreen screen in screens)
            {
                screen.UnloadContent();
            }
        }

        #endregion

        #region Update and Draw


        /// <summary>
        /// Allows each screen to run logic.
        /// </summary>
        public override void Update(GameTime gameTime)
        {

            // updates music
            if (PlayMenuMusic)
            {
                // When UseMenuMusic is false nothing starts, but the in-game cue is still stopped
                // below.
                if (UseMenuMusic)
                {
                    // Runs on every frame the cue is silent: a prepared cue is played, otherwise a
                    // fresh one is fetched and played on a later frame. Volumes are reapplied each
                    // time.
                    if (!menuMusicCue.IsPlaying)
                    {
                        if (menuMusicCue.IsPrepared)
                            menuMusicCue.Play();
                        else
                            menuMusicCue = MenuSoundBank.GetCue("Menu_Music");

                        UpdateVolumes();
                    }
                }
                // An immediate stop cuts the other track without a fade.
                if (inGameMusicCue.IsPlaying)
                    inGameMusicCue.Stop(AudioStopOptions.Immediate);
            }
            else if (PlayInGameMusic)
            {
                if (UseInGameMusic)
                {
                    if (!inGameMusicCue.IsPlaying)
                    {
                        if (inGameMusicCue.IsPrepared)
                            inGameMusicCue.Play();
                        else
                            inGameMusicCue = MenuSoundBank.GetCue("InGame_Music");

                        UpdateVolumes();
                    }
                }
                if (menuMusicCue.IsPlaying)
                    menuMusicCue.Stop(AudioStopOptions.Immediate);
            }
            else
            {
                if (inGameMusicCue.IsPlaying)
                    inGameMusicCue.Stop(AudioStopOptions.Immediate);
                if (menuMusicCue.IsPlaying)
                    menuMusicCue.Stop(AudioStopOptions.Immediate);
            }
            // The audio engine has to be updated every frame for cues to start, stop and change
            // volume.
            menuAudioEngine.Update();

            //Display Splashscreen
            if (showSplash)
            {
                // Splash timeline: fade in over 51 frames (splashFade is splashTimer / 50, so
                // frame 25 gives 0.5), hold for 31 frames, then fade out over 41 frames. The timer
                // is reset at each change of phase.
                if (splashIsFadingIn)
                {
                    splashTimer++;
                    splashFade = (float)splashTimer / 50;

                    if (splashTimer > 50)
                    {
                        splashTimer = 0;
                        splashIsFadingIn = false;
                        // Global resources are built once, after the logo is fully visible; the
                        // rest of Update after the splash depends on them.
                        GGRes = new GlobalGameResources(this.Game);
                    }
                }
                else if (splashIsFadingOut)
                {
                    splashTimer++;
                    // The fade falls from 1 toward 0: at splashTimer 20 it is 0.5, and at 41, when
                    // the splash ends, it has dropped below zero.
                    splashFade = 1.0f - ((float)splashTimer / 40);
                    if (splashTimer > 40)
                    {
                        showSplash = false;
                        splashLogo = null;
                        //Store the already connected players
                        foreach (SignedInGamer gamer in Gamer.SignedInGamers)
                        {
                            //Get playerIndex
                            int index = (int)gamer.PlayerIndex;
                            PlayerIsSignedIn[index] = true;
                            StoredGamer[index] = gamer;
                            StoredGamerProfile[index] = gamer.GetProfile();
                        }
                        
                        //Go into Start Menu
                        GoToStartMenu();
                    }
                }
                else
                {
                    // Hold phase: the logo keeps its last fade-in value while the counter runs to
                    // 31.
                    splashTimer++;
                    if (splashTimer > 30)
                    {
                        splashTimer = 0;
                        splashIsFadingOut = true;
                    }
                }
            }
            else
            {
                //Handle unlock
                HandleUnlock();

                //Main Profile
                if (AskForMainProfile)
                {
                    // Checked only after the Guide closes; while it is open the flag stays set and
                    // the check repeats on the next frame.
                    if (!Guide.IsVisible)
                    {
                        AskForMainProfile = false;
                        bool found = false;
                        foreach (SignedInGamer gamer in Gamer.SignedInGamers)
                        {
                            // The main player counts only when signed in as a non-guest profile.
                            // On success they are marked as in game and storage selection is
                            // started.
                            if (gamer.PlayerIndex == MainPlayer)
                                if (gamer.IsGuest == false)
                                {
                                    GoToMainMenu();
                                    found = true;
                                    PlayerIsInGame[(int)gamer.PlayerIndex] = true;
                                    askForStorage = true;
                                    break;
                                }
                        }
                        if (!found)
                        {
                            // Opens the sign-in panel with four panes, without requiring online
                            // profiles, and returns to the start menu.
                            Guide.ShowSignIn(4, false);
                            this.GoToStartMenu();
                        }
                    }
                }

                // Checked again rather than used as an else, so the storage and screen steps also
                // run on the same frame the main-profile check finishes.
                if (!AskForMainProfile)
                {
                    // Storage selection comes first. While it is pending, no storage request and
                    // no screen update runs.
                    if (askForStorage || waitingForStorageResult)
                    {
                        RequestStorage();
                    }
                    //Handle Storage Requests
                    else if (NeedToUseStorage)
                    {
                        // A device lost after selection drops every pending request. The message
                        // appears only if a device had been chosen before.
                        if (selectedStorage == null || !selectedStorage.IsConnected)
                        {
                            GoToStartMenu();
                            if (selectedStorage != null)
                                AddScreen(new MessageBoxScreen("The Storage Device has been disconnected.\nYou will now be returned to the start menu.", false), null);
                            selectedStorage = null;
                        }
                        else
                        {
                            // The requests run in this fixed order within one frame, so a load
                            // requested together with a save reads what the save has just written.
                            // CreateNewGame can itself call LoadGame or SaveGame.
                            if (RequestCreateNewGame)
                                CreateNewGame();
                            if (RequestSaveGlobalSettings)
                                SaveGlobalSettings();
                            if (RequestLoadGlobalSettings)
                                LoadGlobalSettings();
                            if (RequestSaveGame)
                                SaveGame(SaveId);
                            if (RequestLoadGame)
                                LoadGame(SaveId);
                            for (int a = 0; a < GameLimits.MaxPlayers; a++)
                            {
                                if (RequestSaveProfileSettings[a])
                                    SavePersonalSettings((PlayerIndex)a);
                                if (RequestLoadProfileSettings[a])
                                    LoadPersonalSettings((PlayerIndex)a);
                            }
                            // All flags are cleared after one pass, even when SaveGame skipped
                            // writing for lack of space.
                            ClearStorageRequests();
                        }
                    }
                    else
                    {
                        

                        // Read the keyboard and gamepad.
                        input.Update();

                        // Make a copy of the master screen list, to avoid confusion if
                        // the process of updating one screen adds or removes others.
                        screensToUpdate.Clear();

                        foreach (GameScreen screen in screens)
                            screensToUpdate.Add(screen);

                        // Starts true when the game window is inactive, so no screen gets input on
                        // that frame.
                        bool otherScreenHasFocus = !Game.IsActive;
                        bool coveredByOtherScreen = false;

                        // Loop as long as there are screens waiting to be updated.
                        while (screensToUpdate.Count > 0)
                        {
                            // Pop the topmost screen off the waiting list.
                            GameScreen screen = screensToUpdate[screensToUpdate.Count - 1];

                            screensToUpdate.RemoveAt(screensToUpdate.Count - 1);

                            // Gameplay is matched by exact type, so a subclass of GameplayScreen
                            // is handled like any other screen.
                            if (screen.GetType() == typeof(GameplayScreen))
                            {
                                // When a screen above covers gameplay, brightness drops by 3 per
                                // frame down to 0 and the game is silenced every frame. When
                                // uncovered, it climbs by 3 up to a cap of 128; for example 126 +
                                // 3 = 129 is clamped to 128.
                                if (coveredByOtherScreen)
                                {
                                    // The check keeps the byte from wrapping below zero: for
                                    // example, 2 goes to 0 rather than 255.
                                    if (GamePlayScreenFade >= 3)
                                        GamePlayScreenFade -= 3;
                                    else
                                        GamePlayScreenFade = 0;
                                    (screen as GameplayScreen).SilenceGame();
                                }
                                else
                                {
                                    if (GamePlayScreenFade < 128)
                                        GamePlayScreenFade += 3;
                                    if (GamePlayScreenFade > 128)
                                        GamePlayScreenFade = 128;
                                }
                            }

                            // Update the screen. Only a popup is hidden by the screens above it;
                            // gameplay is dimmed instead.
                            screen.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen && screen.IsPopup);

                            // Every screen but gameplay covers the screens below it.
                            if (screen.GetType() != typeof(GameplayScreen))
                                coveredByOtherScreen = true;

                            // Only the topmost screen that is transitioning on or active gets
                            // HandleInput; every screen after it sees otherScreenHasFocus as true.
                            if (screen.ScreenState == ScreenState.TransitionOn ||
                                screen.ScreenState == ScreenState.Active)
                            {
                                // If this is the first active screen we came across,
                                // give it a chance to handle input.
                                if (!otherScreenHasFocus)
                                {
                                    screen.HandleInput(input);

                                    otherScreenHasFocus = true;
                                }
                            }
                        }

                        // After the loop this is true if any screen other than gameplay exists
                        // anywhere in the stack, not only above the gameplay screen.
                        if (coveredByOtherScreen)
                        {
                            // While covered, vibration marked to resume is silenced but keeps its
                            // remaining time; all other vibration is cleared.
                            for (int a = 0; a < GameLimits.MaxPlayers; a++)
                                if (resumeVibrationAfterMenu[a])
                                    GamePad.SetVibration((PlayerIndex)a, 0f, 0f);
                                else
                                    ClearGamepadVibration((PlayerIndex)a);
                        }
                        else
                        {
                            // When uncovered, each in-game player with time left has the motors
                            // reapplied and one frame subtracted. A time of 30, for example,
                            // vibrates for 30 uncovered frames, and the frame after that clears
                            // it.
                            for (int a = 0; a < GameLimits.MaxPlayers; a++)
                                if (PlayerIsInGame[a] && gamePadVibrationTimeLeft[a] > 0)
                                {
                                    GamePad.SetVibration((PlayerIndex)a, vibrationLeft[a], vibrationRight[a]);
                                    gamePadVibrationTimeLeft[a]--;
                                }
                                else
                                    ClearGamepadVibration((PlayerIndex)a);
                            // Tutorial timing only moves on while gameplay is uncovered. A message
                            // is taken from the queue on one frame and counted down from the next,
                            // so a delay of 0 or 1 shows it one frame after it is dequeued, and a
                            // delay of 60 shows it 60 frames after.
                            if (nextTutorialMessage == null)
                            {
                                if (tutorialQueue.Count > 0)
                                    nextTutorialMessage = tutorialQueue.Dequeue();
                            }
                            else
                            {
                                nextTutorialMessage.delayBeforeDisplay--;
                                if (nextTutorialMessage.delayBeforeDisplay <= 0)
                                {
                                    AddScreen(new TutorialMessageMenuScreen(nextTutorialMessage.message, nextTutorialMessage.arrowTarget2D), null);
                                    nextTutorialMessage = null;
                                }
                            }
                        }
                        // Particles update on every frame the screen stack runs, covered or not,
                        // using GGRes, which exists once the splash is over.
                        GGRes.GGRESParticleSystem2D.Update();
                    }
                }

            }
        }


        /// <summary>
        /// Tells each screen to draw itself.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // During the splash only the centered logo is drawn, with splashFade as its alpha;
            // screens are not drawn until the splash ends.
            if (showSplash)
            {
                GraphicsDevice.Clear(Color.Black);
                spriteBatch.Begin();

                spriteBatch.Draw(splashLogo,
                    new Vector2((GraphicsDevice.Viewport.Width / 2) - (splashLogo.Width / 2), (GraphicsDevice.Viewport.Height / 2) - (splashLogo.Height / 2)),
                    new Color(1f, 1f, 1f, splashFade));

                spriteBatch.End();
            }
            else
            {

                // Drawn bottom to top, so later screens are drawn over earlier ones.
                foreach (GameScreen screen in screens)
                {
                    if (screen.ScreenState == ScreenState.Hidden)
                        continue;

                    screen.Draw(gameTime);
                    // The dim overlay is drawn right after the gameplay screen, so the screens
                    // above it are not dimmed. For example, a GamePlayScreenFade of 32 gives an
                    // alpha of 96.
                    if (screen.GetType() == typeof(GameplayScreen))
                        if (GamePlayScreenFade < 128)
                            FadeBackBufferToBlack(128 - GamePlayScreenFade);
                }
            }

            //Draw particleSystem
            if (GGRes != null)
                GGRes.GGRESParticleSystem2D.Draw(spriteBatch);
            // Runs last on every frame, the splash included, so the particles and everything else
            // pass through the brightness effect.
            PostProcessImage();
        }


        #endregion

        #region Public Methods


        /// <summary>
        /// Adds a new screen to the screen manager.
        /// </summary>
        public void AddScreen(GameScreen screen, PlayerIndex? controllingPlayer)
        {
            screen.ControllingPlayer = controllingPlayer;
            screen.ScreenManager = this;
            screen.IsExiting = false;

            // If we have a graphics device, tell the screen to load content.
            if (isInitialized)
            {
                // Before Initialize, the screen's content is loaded later by LoadContent, which
                // walks every listed screen.
                screen.LoadContent();
            }

            // Appended, so the new screen becomes the topmost one for input and is drawn last.
            screens.Add(screen);
        }


        /// <summary>
        /// Removes a screen from the screen manager. You should normally
        /// use GameScreen.ExitScreen instead of calling this directly, so
        /// the screen can gradually transition off rather than just being
        /// instantly removed.
        /// </summary>
        public void RemoveScreen(GameScreen screen)
        {
            // If we have a graphics device, tell the screen to unload content.
            if (isInitialized)
            {
                // Removes the screen at once, without a transition; the working copy used by
                // Update is updated as well.
                screen.UnloadContent();
            }

            screens.Remove(screen);
            screensToUpdate.Remove(screen);
        }


        /// <summary>
        /// Expose an array holding all the screens. We return a copy rather
        /// than the real master list, because screens should only ever be added
        /// or removed using the AddScreen and RemoveScreen methods.
        /// </summary>
        public GameScreen[] GetScreens()
        {
            return screens.ToArray();
        }


        /// <summary>
        /// Helper draws a translucent black fullscreen sprite, used for fading
        /// screens in and out, and for darkening the background behind popups.
        /// </summary>
        public void FadeBackBufferToBlack(int alpha)
        {
            Viewport viewport = GraphicsDevice.Viewport;

            spriteBatch.Begin();

            // Alpha is cast to byte, so the useful range is 0 to 255 and larger values wrap (300
            // becomes 44). Draw passes values from 1 to 128.
            spriteBatch.Draw(FadeTexture,
                             new Rectangle(0, 0, viewport.Width, viewport.Height),
                             new Color((byte)0, (byte)0, (byte)0, (byte)alpha));

            spriteBatch.End();
        }
        #endregion

        #region Storage Methods

        /// <summary>
        /// Set when the main profile is confirmed; RequestStorage consumes it once the Guide is
        /// closed.
        /// </summary>
        bool askForStorage = false;
        /// <summary>
        /// True while the asynchronous device selector is open; Update keeps calling RequestStorage
        /// until the selector completes.
        /// </summary>
        bool waitingForStorageResult = false;
        /// <summary>
        /// Polls in two steps: the first call made with the Guide closed opens the selector, and
        /// later calls check the asynchronous result without blocking.
        /// </summary>
        private void RequestStorage()
        {
            
            if (askForStorage)
            {
                if (!Guide.IsVisible)
                {
                    askForStorage = false;
                    waitingForStorageResult = true;
                    // No callback is passed; completion is detected by polling IsCompleted on
                    // later frames.
                    storageResult = Guide.BeginShowStorageDeviceSelector(MainPlayer, null, null);
                }
            }
            if (waitingForStorageResult)
            {
                if (storageResult.IsCompleted)
                {
                    // get the selected storage device
                    selectedStorage = Guide.EndShowStorageDeviceSelector(storageResult);
                    waitingForStorageResult = false;

                    // A cancelled or missing selection and too little free space both return to
                    // the start menu with a message.
                    if (selectedStorage == null ||
                        !selectedStorage.IsConnected)
                    {
                        GoToStartMenu();
                        AddScreen(new MessageBoxScreen("A valid storage device is required\nto play this game.", false), null);
                    }

                    // check for enough free space for the settings, the profile settings and two saved games
                    else if (selectedStorage.FreeSpace < GameSettings.SizeInBytes + (SavedGame.SizeInBytes * 2) + ProfileSettings.SizeInBytes)
                    {
                        GoToStartMenu();
                        AddScreen(new MessageBoxScreen("Not enough Free Space on selected Storage Device.", false), null);
                    }

                    else
                    {
                        // load the global game settings
                        NeedToUseStorage = true;
                        // Queues the global settings and the settings of every signed-in player.
                        // askForStorage is already false, so Update reaches the storage step on
                        // the next frame.
                        RequestLoadGlobalSettings = true;

                        // also go ahead and load each signed-in profile settings
                        foreach (SignedInGamer gamer in Gamer.SignedInGamers)
                            RequestLoadProfileSettings[(int)gamer.PlayerIndex] = true;
                    }
                }
            }
        }

        #endregion

        #region Other Methods

        /// <summary>
        /// Activates the Start Menu
        /// </summary>
        public void GoToStartMenu()
        {
            // Pending storage requests are dropped when returning to the start menu.
            ClearStorageRequests();
            ClearAllGamepadVibrations();
            
            bool addBackground = true;
            // Iterates over a copy because ExitScreen may remove a screen from the list during the
            // loop; every screen except backgrounds is told to exit.
            foreach (GameScreen screen in screens.ToArray())
            {
                if (screen.GetType() != typeof(BackgroundScreen))
                    screen.ExitScreen();
                else
                    addBackground = false;
            }
            // An existing background is kept rather than replaced, and a new one is added only
            // when none exists.
            if (addBackground)
                AddScreen(new BackgroundScreen(), null);

            // The start menu receives true only on the first call; every later call passes false.
            AddScreen(new StartMenuScreen(StartMenuFirstRun), null);
            if (StartMenuFirstRun)
                StartMenuFirstRun = false;

            SwitchToMenuMusic();
        }

        /// <summary>
        /// Activated the Main Menu
        /// </summary>
        public void GoToMainMenu()
        {
            // Unlike GoToStartMenu, storage requests are left as they are, and the live list is
            // iterated instead of a copy.
            ClearAllGamepadVibrations();
            
            bool addBackground = true;
            foreach (GameScreen screen in screens)
            {
                if (screen.GetType() != typeof(BackgroundScreen))
                    screen.ExitScreen();
                else
                    addBackground = false;
            }
            if (addBackground)
                AddScreen(new BackgroundScreen(), null);

            AddScreen(new MainMenuScreen(this), null);

            SwitchToMenuMusic();
        }

        /// <summary>
        /// Activates the Game Setup Menu
        /// </summary>
        public void GoToGameSetup()
        {
            // Refreshes MapImage from the saved current map before the setup screen is added.
            LoadCurrentMapImage();
            ClearAllGamepadVibrations();
            
            bool addBackground = true;
            foreach (GameScreen screen in screens)
            {
                if (screen.GetType() != typeof(BackgroundScreen))
                    screen.ExitScreen();
                else
                    addBackground = false;
            }
            if (addBackground)
                AddScreen(new BackgroundScreen(), null);

            AddScreen(new GameSetupMenuScreen(this), null);

            SwitchToMenuMusic();
        }

        /// <summary>
        /// Marks a player as signed in and requests loading of their settings
        /// </summary>
        void PlayerSignedIn(object sender, SignedInEventArgs e)
        {
            // Runs on the sign-in event, outside Update. It only records the gamer and asks Update
            // to load their settings file during its storage step.
            PlayerIsSignedIn[(int)e.Gamer.PlayerIndex] = true;
            StoredGamer[(int)e.Gamer.PlayerIndex] = e.Gamer;
            StoredGamerProfile[(int)e.Gamer.PlayerIndex] = e.Gamer.GetProfile();
            NeedToUseStorage = true;
            RequestLoadProfileSettings[(int)e.Gamer.PlayerIndex] = true;
        }

        /// <summary>
        /// Marks a player as signed out and handles screens in the stack
        /// </summary>
        void PlayerSignedOut(object sender, SignedOutEventArgs e)
        {
            // Vibration is cleared first, so the departing pad stops whichever branch runs below.
            this.ClearGamepadVibration(e.Gamer.PlayerIndex);

            PlayerIsSignedIn[(int)e.Gamer.PlayerIndex] = false;

            // There are three outcomes: the main player leaving resets everything to the start
            // menu; another in-game player leaving goes to the main menu only when
            // allowSignOutIfInGame is false; otherwise only that player's menus are closed.
            if (e.Gamer.PlayerIndex == MainPlayer)
            {
                GoToStartMenu();
                AddScreen(new MessageBoxScreen("The Main Player Signed Out,\nyou are now returned to the Start Menu.", false), null);
            }
                
            else if(!allowSignOutIfInGame && PlayerIsInGame[(int)e.Gamer.PlayerIndex])
            {
                GoToMainMenu();
                AddScreen(new MessageBoxScreen("A Player Signed Out.\nYou are now returned to the Main Menu.", false), null);
            }
            else
            {
                //Remove screens from stack
                for (int index = screens.Count - 1; index >= 0; index--)
                {
                    MenuScreen menuScreen = screens[index] as MenuScreen;
                    if (menuScreen != null)
                    {
                        if (screens[index].ControllingPlayer == e.Gamer.PlayerIndex)
                            RemoveScreen(screens[index]);
                    }
                }
                // Falls back to the main menu when no screens are left, or when the single
                // remaining screen is not gameplay.
                if (screens.Count == 0)
                    GoToMainMenu();

                //If the only screen left is not a gameplay screen, go to main menu
                if (screens.Count == 1)
                {
                    foreach (GameScreen screen in screens.ToArray())
                        if (screen.GetType() != typeof(GameplayScreen))
                            GoToMainMenu();
                }

                //Handle Gameplay Screens
                foreach (GameScreen screen in screens)
                    if (screen.GetType() == typeof(GameplayScreen))
                        (screen as GameplayScreen).HandleSignedOutPlayer(e.Gamer.PlayerIndex);
            }

            // Cleared in every branch, after the gameplay screens have been told about the player.
            PlayerIsInGame[(int)e.Gamer.PlayerIndex] = false;
        }

        /// <summary>
        /// Purchase flow polled from Update while UserWantsToBuy is set and the Guide is closed.
        /// The buyer must be signed in, on LIVE, allowed to purchase and not a guest; then the
        /// marketplace opens. Otherwise the first failing frame only sets giveUpBuy, and a second
        /// failing frame shows a message and cancels, so the request survives exactly one failed
        /// check.
        /// </summary>
        void HandleUnlock()
        {
            if (UserWantsToBuy)
            {
                if (!Guide.IsVisible)
                {
                    bool found = false;
                    foreach (SignedInGamer gamer in Gamer.SignedInGamers)
                    {
                        if (gamer.PlayerIndex == this.BuyerIndex)
                            found = true;
                    }
                    // found guards the indexer reads below, which look the buyer up by player
                    // index.
                    if (found && Gamer.SignedInGamers[BuyerIndex].IsSignedInToLive
                        && Gamer.SignedInGamers[BuyerIndex].Privileges.AllowPurchaseContent
                        && !Gamer.SignedInGamers[BuyerIndex].IsGuest)
                    {
                        UserWantsToBuy = false;
                        giveUpBuy = false;
                        Guide.ShowMarketplace(BuyerIndex);
                    }
                    else
                    {
                        if (giveUpBuy)
                        {
                            AddScreen(new MessageBoxScreen("You must Sign In with a LIVE profile that is\n allowed to purchase content.", false), null);
                            giveUpBuy = false;
                            UserWantsToBuy = false;
                        }
                        else
                        {
                            giveUpBuy = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Needs selectedStorage to be set; a missing file gives default settings. Volumes are
        /// reapplied either way, so the loaded sound and music levels take effect at once.
        /// </summary>
        public void LoadGlobalSettings()
        {
            // start the settings file, or create a new one if it doesn't exist
            StorageContainer container = selectedStorage.OpenContainer(TitleOfGame);
            string filePath = Path.Combine(container.Path, "GlobalSettings.cfg");
            if (File.Exists(filePath))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(GameSettings));
                FileStream file = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                GlobalSettings = (GameSettings)serializer.Deserialize(file);
                file.Close();
            }
            else
                GlobalSettings = new GameSettings();
            UpdateVolumes();

            // done with container
            container.Dispose();
        }

        /// <summary>
        /// FileMode.Create truncates any existing file, so the whole settings object is rewritten
        /// as XML.
        /// </summary>
        public void SaveGlobalSettings()
        {
            // open container
            StorageContainer container = selectedStorage.OpenContainer(TitleOfGame);
            string filePath = Path.Combine(container.Path, "GlobalSettings.cfg");
            FileStream file = File.Open(filePath, FileMode.Create);

            XmlSerializer serializer = new XmlSerializer(typeof(GameSettings));
            serializer.Serialize(file, GlobalSettings);
            file.Close();

            // done with container
            container.Dispose();
        }

        /// <summary>
        /// Builds the settings in three layers: a fresh default object, then the gamer's own
        /// profile defaults for the options that are enabled, and finally the saved file. When the
        /// file exists it replaces the object entirely, so the profile defaults only matter for a
        /// player who has no file yet.
        /// </summary>
        public void LoadPersonalSettings(PlayerIndex playerIndex)
        {
            PersonalSettings[(int)playerIndex] = new ProfileSettings();

            
            // find the player's gamertag and read the default options of the profile
            string Name = "Guest";
            foreach (SignedInGamer gamer in Gamer.SignedInGamers)
                if (gamer.PlayerIndex == playerIndex)
                {
                    Name = gamer.Gamertag;

                    // read in other options from xbla options menu
                    if (UseOptionInvertLook)
                        PersonalSettings[(int)playerIndex].InvertLook = gamer.GameDefaults.InvertYAxis;
                    if (UseOptionSwitchThumbSticks)
                        PersonalSettings[(int)playerIndex].SwitchThumbSticks = gamer.GameDefaults.MoveWithRightThumbStick;
                    if (UseOptionSensitivity)
                        switch(gamer.GameDefaults.ControllerSensitivity)
                        {
                            // Profile sensitivity maps to 3, 5 or 7; any other value leaves the
                            // default in place.
                            case ControllerSensitivity.Dull:
                                PersonalSettings[(int)playerIndex].Sensitivity = 3;
                                break;
                            case ControllerSensitivity.Medium:
                                PersonalSettings[(int)playerIndex].Sensitivity = 5;
                                break;
                            case ControllerSensitivity.Sensitive:
                                PersonalSettings[(int)playerIndex].Sensitivity = 7;
                                break;
                        }
                    // A layout index past the end of the available layouts falls back to layout 0;
                    // for example, index 4 with four layouts.
                    if (PersonalSettings[(int)playerIndex].ControllerLayout > ControllerLayouts.Layouts.Count - 1)
                        PersonalSettings[(int)playerIndex].ControllerLayout = 0;

                    break;
                }
                
            // load the settings file if it exists
            StorageContainer container = selectedStorage.OpenContainer(TitleOfGame);
            // The file name is the gamertag plus .cfg, inside the game's container.
            string filePath = Path.Combine(container.Path, Name + ".cfg");
            if (File.Exists(filePath))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(ProfileSettings));
                FileStream file = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                PersonalSettings[(int)playerIndex] = (ProfileSettings)serializer.Deserialize(file);
                file.Close();
            }

            // done with container
            container.Dispose();
        }

        /// <summary>
        /// Uses the same naming rule as LoadPersonalSettings so the file is found again;
        /// FileMode.Create overwrites any earlier file.
        /// </summary>
        public void SavePersonalSettings(PlayerIndex playerIndex)
        {
            // find the player's gamertag
            string Name = "Guest";
            foreach (SignedInGamer gamer in Gamer.SignedInGamers)
                if (gamer.PlayerIndex == playerIndex)
                    Name = gamer.Gamertag;

            // open container
            StorageContainer container = selectedStorage.OpenContainer(TitleOfGame);
            string filePath = Path.Combine(container.Path, Name + ".cfg");
            FileStream file = File.Open(filePath, FileMode.Create);

            XmlSerializer serializer = new XmlSerializer(typeof(ProfileSettings));
            serializer.Serialize(file, PersonalSettings[(int)playerIndex]);
            file.Close();

            // done with container
            container.Dispose();
        }

        /// <summary>
        /// Starts a fresh save in memory. With a single global save, slot 0 is loaded if it exists,
        /// or written empty if not. Otherwise SaveId is moved to the first free slot (if Save0 and
        /// Save1 exist, it becomes 2) and nothing is written yet.
        /// </summary>
        public void CreateNewGame()
        {
            //Intialize new game save
            GameSaveInfo = new SavedGame();
            SaveId = 0;

            // open container
            StorageContainer container = selectedStorage.OpenContainer(TitleOfGame);

            // First find a valid Save ID and load it if it exists
            string filePath = Path.Combine(container.Path, "Save" + SaveId + ".sav");
            if (AutoLoadSingleGlobalSave)
            {
                if (File.Exists(filePath))
                {
                    //Load save
                    container.Dispose();
                    // The container is disposed first because LoadGame and SaveGame open their
                    // own.
                    LoadGame(0);

                    //If game setup screen is on stack, load data
                    foreach (GameScreen screen in screens)
                        if (screen.GetType() == typeof(GameSetupMenuScreen))
                        {
                            (screen as GameSetupMenuScreen).UpdateText();
                        }
                }
                else
                {
                    //Create and Save new empty save
                    container.Dispose();
                    SaveGame(0);
                }
            }
            else
            {
                while (File.Exists(filePath))
                {
                    SaveId++;
                    filePath = Path.Combine(container.Path, "Save" + SaveId + ".sav");
                }

                container.Dispose();
            }
            
        }

        /// <summary>
        /// A missing slot yields an empty save rather than an error. Afterwards the position in the
        /// map list is recomputed from the saved map id and the map preview is reloaded, so screens
        /// reading MapsContainer see the loaded map.
        /// </summary>
        public void LoadGame(int saveId)
        {
            //Get id
            StorageContainer container = selectedStorage.OpenContainer(TitleOfGame);
            string filePath = Path.Combine(container.Path, "Save" + saveId + ".sav");

            if (File.Exists(filePath))
            {
                //Load game
                XmlSerializer serializer = new XmlSerializer(typeof(SavedGame));
                FileStream file = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                GameSaveInfo = (SavedGame)serializer.Deserialize(file);
                file.Close();
            }
            else
            {
                //Make empty save
                GameSaveInfo = new SavedGame();
            }
            //Close file
            container.Dispose();
            // FindMapListIndex may also reset CurrentMapId to 1 when the saved id is not in the
            // map list.
            MapsContainer.ListMapIndex = FindMapListIndex(GameSaveInfo.CurrentMapId);
            LoadCurrentMapImage();
        }

        /// <summary>
        /// With AutoLoadSingleGlobalSave on, saveId is ignored and slot 0 is always written. Too
        /// little free space shows a message and writes nothing.
        /// </summary>
        public void SaveGame(int saveId)
        {
            //Get id
            if (selectedStorage.FreeSpace < SavedGame.SizeInBytes)
            {
                AddScreen(new MessageBoxScreen("Not enough Free Space on selected Storage Device.\nThe game was not saved.", false), null);
            }
            else
            {
                // open container
                StorageContainer container = selectedStorage.OpenContainer(TitleOfGame);
                string filePath = "";

                if (AutoLoadSingleGlobalSave)
                    filePath = Path.Combine(container.Path, "Save" + 0 + ".sav");
                else
                    filePath = Path.Combine(container.Path, "Save" + saveId + ".sav");

                FileStream file = File.Open(filePath, FileMode.Create);

                XmlSerializer serializer = new XmlSerializer(typeof(SavedGame));
                serializer.Serialize(file, GameSaveInfo);
                file.Close();

                // done with container
                container.Dispose();
            }
        }

        /// <summary>
        /// Searches the maps in order for this id; with ids 1, 4 and 9, for example, mapId 4 gives
        /// 1. A missing id resets the current map id to 1 and returns 0.
        /// </summary>
        public int FindMapListIndex(int mapId)
        {
            foreach (MapContainer.MapItem item in MapsContainer.Maps)
            {
                if (item.Id == mapId)
                {
                    return MapsContainer.Maps.IndexOf(item);
                }
            }

            // When the id is not found, the map is reset to id 1 and the index is set to 0.
            MapsContainer.ListMapIndex = 0;
            // This also changes the saved map id held in memory, which the next SaveGame writes to
            // disk.
            GameSaveInfo.CurrentMapId = 1;
            return 0;
        }

        /// <summary>
        /// listIndex must be a valid position in MapsContainer.Maps.
        /// </summary>
        public int FindMapId(int listIndex)
        {
            return MapsContainer.Maps[listIndex].Id;
        }

        /// <summary>
        /// Keeps the list position, the saved map id and the preview image in step when a map is
        /// chosen.
        /// </summary>
        public void NewMapSelected(int listIndex)
        {
            MapsContainer.ListMapIndex = listIndex;
            GameSaveInfo.CurrentMapId = FindMapId(listIndex);
            LoadCurrentMapImage();
        }

        void LoadCurrentMapImage()
        {
            // Load content belonging to the screen manager.
            ContentManager content = Game.Content;

            //Load Image
            //First setup Id
            // The map id is padded to three digits, so id 7 loads stages\mapimages\image007.
            string name = "stages\\mapimages\\image" + GameSaveInfo.CurrentMapId.ToString().PadLeft(3, '0');
            // Checks for the .xnb content file under the title's Content folder first, so a
            // missing image yields BlankTexture instead of a failed content load. PadLeft never
            // shortens a string, so id 1234 stays 1234.
            if (File.Exists(Path.Combine(StorageContainer.TitleLocation, "Content\\" + name + ".xnb")))
            {
                MapImage = content.Load<Texture2D>(name);
            }
            else
                MapImage = BlankTexture;
        }

        /// <summary>
        /// Copies the finished back buffer into resolveTarget and draws it again through the
        /// brightness effect with blending off, so the result replaces the frame. Intensity is
        /// Brightness / 5, so 5 gives 1.0 and 3 gives 0.6. The destination rectangle is fixed at
        /// 1280 by 720.
        /// </summary>
        void PostProcessImage()
        {
            GraphicsDevice.ResolveBackBuffer(resolveTarget);

            // apply brightness
            brightnessEffect.Parameters["Intensity"].SetValue(GlobalSettings.Brightness / 5.0f);

            spriteBatch.Begin(SpriteBlendMode.None, SpriteSortMode.Deferred, SaveStateMode.None);

            brightnessEffect.Begin();
            brightnessEffect.CurrentTechnique.Passes[0].Begin();

            spriteBatch.Draw(resolveTarget, new Rectangle(0, 0, 1280, 720), Color.White);

            brightnessEffect.CurrentTechnique.Passes[0].End();
            brightnessEffect.End();

            spriteBatch.End();
        }

        /// <summary>
        /// Stops every pad and resets every timer and resume flag; each menu transition calls it.
        /// </summary>
        public void ClearAllGamepadVibrations()
        {
            for (int a = 0; a < GameLimits.MaxPlayers; a++)
            {
                GamePad.SetVibration((PlayerIndex)a, 0f, 0f);
                resumeVibrationAfterMenu[a] = false;
                gamePadVibrationTimeLeft[a] = 0;
                vibrationLeft[a] = 0;
                vibrationRight[a] = 0;
            }
        }

        /// <summary>
        /// Same as ClearAllGamepadVibrations, for a single player; Update calls it every frame for
        /// pads with no time left.
        /// </summary>
        public void ClearGamepadVibration(PlayerIndex playerIndex)
        {
            GamePad.SetVibration(playerIndex, 0f, 0f);
            resumeVibrationAfterMenu[(int)playerIndex] = false;
            gamePadVibrationTimeLeft[(int)playerIndex] = 0;
            vibrationLeft[(int)playerIndex] = 0;
            vibrationRight[(int)playerIndex] = 0;
        }

        /// <summary>
        /// Ignored unless the player is in game and has vibration enabled. The motors start now,
        /// and Update reapplies the same strengths for vibrationTime uncovered frames;
        /// resumeAfterMenu decides whether a covering menu pauses or cancels the vibration.
        /// </summary>
        public void SetGamePadVibration(PlayerIndex playerIndex, float leftMotor, float rightMotor, bool resumeAfterMenu, int vibrationTime)
        {
            if (PlayerIsInGame[(int)playerIndex] && PersonalSettings[(int)playerIndex].GamePadVibration)
            {
                GamePad.SetVibration(playerIndex, leftMotor, rightMotor);
                resumeVibrationAfterMenu[(int)playerIndex] = resumeAfterMenu;
                gamePadVibrationTimeLeft[(int)playerIndex] = vibrationTime;
                vibrationLeft[(int)playerIndex] = leftMotor;
                vibrationRight[(int)playerIndex] = rightMotor;
            }
        }

        /// <summary>
        /// Queued messages are shown one at a time, in order, each after its own delay, which
        /// starts counting only once the message before it has been shown.
        /// </summary>
        public void AddTutorialMessage(string message, Vector2 arrowTarget2D, int delayBeforeDisplay)
        {
            TutorialMessage newMessage = new TutorialMessage();
            newMessage.message = message;
            newMessage.arrowTarget2D = arrowTarget2D;
            newMessage.delayBeforeDisplay = delayBeforeDisplay;
            tutorialQueue.Enqueue(newMessage);
        }

        /// <summary>
        /// Volumes from the settings are divided by 5, so 5 is full volume and 2 gives 0.4. The
        /// music volume is set only while one of the music flags is on.
        /// </summary>
        public void UpdateVolumes()
        {
            menuSoundCategory.SetVolume(GlobalSettings.SoundVolume / 5.0f);
            if (PlayInGameMusic)
                musicCategory.SetVolume(GlobalSettings.InGameMusicVolume / 5.0f);
            else if (PlayMenuMusic)
                musicCategory.SetVolume(GlobalSettings.MenuMusicVolume / 5.0f);
        }

        /// <summary>
        /// Only sets the flags; Update starts and stops the cues on the next frame.
        /// </summary>
        public void SwitchToMenuMusic()
        {
            PlayInGameMusic = false;
            PlayMenuMusic = true;
        }

        public void SwitchToInGameMusic()
        {
            PlayInGameMusic = true;
            PlayMenuMusic = false;
        }

        /// <summary>
        /// Alpha of the splash logo, driven by the timeline in Update.
        /// </summary>
        private float splashFade = 0;
        private int splashTimer = 0;

        /// <summary>
        /// Splash phase flags: fading in first, then the hold with both flags false, then fading
        /// out.
        /// </summary>
        private bool splashIsFadingIn = true;
        private bool splashIsFadingOut = false;
        #endregion
    }
}
