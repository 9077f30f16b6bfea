using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace PhysCoop
{
    /// <summary>
    /// Helper for reading input from keyboard and gamepad. This class tracks both
    /// the current and previous state of both input devices, and implements query
    /// properties for high level input actions (for instance "move left" is
    /// activated by either the left thumbstick or the keyboard left arrow).
    /// </summary>
    public class InputState
    {
        #region Fields

        /// <summary>
        /// Update casts 0 to MaxInputs - 1 to PlayerIndex, and the any-player paths check only One
        /// to Four, so this must stay at four.
        /// </summary>
        public const int MaxInputs = 4;

        /// <summary>
        /// readonly fixes only the array references; Update rewrites their entries on every call.
        /// </summary>
        public readonly KeyboardState[] CurrentKeyboardStates;
        public readonly GamePadState[] CurrentGamePadStates;
        /// <summary>
        /// Update fills this with a circular dead-zone read of each pad, and only the stick helpers
        /// use it.
        /// </summary>
        public readonly GamePadState[] CurrentCircularDeadZoneGamePadStates;

        public readonly KeyboardState[] LastKeyboardStates;
        public readonly GamePadState[] LastGamePadStates;

        /// <summary>
        /// This is set the first time a pad is seen connected and is never cleared.
        /// </summary>
        public readonly bool[] GamePadWasConnected;
        ScreenManager screenManager;

        #endregion

        #region Controller Helper Checks
        /// <summary>
        /// The button is looked up through the player's controller layout, so MyA is whatever
        /// physical button that layout maps to A. The result is true only from the Update that sees
        /// the button go down until the next Update. i must be 0 to 3 and valid for
        /// PersonalSettings, and that player's ControllerLayout must index Layouts, or the array
        /// access throws.
        /// </summary>
        public bool PressedA(int i)
        {
            //Helper to check if an A is pressed on specific controller
            return LastGamePadStates[i].IsButtonUp(screenManager.ControllerLayouts.Layouts[screenManager.PersonalSettings[i].ControllerLayout].MyA)
                && CurrentGamePadStates[i].IsButtonDown(screenManager.ControllerLayouts.Layouts[screenManager.PersonalSettings[i].ControllerLayout].MyA);
        }
        /// <summary>
        /// Hold variants read only the current state, so they stay true on every frame the mapped
        /// button is down.
        /// </summary>
        public bool HoldA(int i)
        {
            //Helper to check if A held down on specific controller
            return CurrentGamePadStates[i].IsButtonDown(screenManager.ControllerLayouts.Layouts[screenManager.PersonalSettings[i].ControllerLayout].MyA);
        }
        public bool PressedB(int i)
        {
            //Helper to check if an B is pressed on specific controller
            return LastGamePadStates[i].IsButtonUp(screenManager.ControllerLayouts.Layouts[screenManager.PersonalSettings[i].ControllerLayout].MyB)
                && CurrentGamePadStates[i].IsButtonDown(screenManager.ControllerLayouts.Layouts[screenManager.PersonalSettings[i].ControllerLayout].MyB);
        }
        public bool HoldB(int i)
        {
            //Helper to check if B held down on specific controller
            return CurrentGamePadStates[i].IsButtonDown(screenManager.ControllerLayouts.Layouts[screenManager.PersonalSettings[i].ControllerLayout].MyB);
        }
        public bool PressedX(int i)
        {
            //Helper to check if an X is pressed on a specific controller
            return LastGamePadStates[i].IsButtonUp(screenManager.ControllerLayouts.Layouts[screenManager.PersonalSettings[i].ControllerLayout].MyX)
                && CurrentGamePadStates[i].IsButtonDown(screenManager.ControllerLayouts.Layouts[screenManager.PersonalSettings[i].ControllerLayout].MyX);
        }
        public bool HoldX(int i)
        {
            //Helper to check if X held down on specific controller
            return CurrentGamePadStates[i].IsButtonDown(screenManager.ControllerLayouts.Layouts[screenManager.PersonalSettings[i].ControllerLayout].MyX);
        }
        public bool PressedY(int i)
        {
            //Helper to check if an Y is pressed on a specific controller
            return LastGamePadStates[i].IsButtonUp(screenManager.ControllerLayouts.Layouts[screenManager.PersonalSettings[i].ControllerLayout].MyY)
                && CurrentGamePadStates[i].IsButtonDown(screenManager.ControllerLayouts.Layouts[screenManager.PersonalSettings[i].ControllerLayout].MyY);
        }
        public bool HoldY(int i)
        {
            //Helper to check if Y held down on specific controller
            return CurrentGamePadStates[i].IsButtonDown(screenManager.ControllerLayouts.Layouts[screenManager.PersonalSettings[i].ControllerLayout].MyY);
        }
        public bool PressedLeftBumper(int i)
        {
            //Helper to check if the left bumper is pressed on a specific controller
            return LastGamePadStates[i].IsButtonUp(screenManager.ControllerLayouts.Layouts[screenManager.PersonalSettings[i].ControllerLayout].MyLeftBumper)
                && CurrentGamePadStates[i].IsButtonDown(screenManager.ControllerLayouts.Layouts[screenManager.PersonalSettings[i].ControllerLayout].MyLeftBumper);
        }
        public bool HoldLeftBumper(int i)
        {
            //Helper to check if the left bumper is held down on a specific controller
            return CurrentGamePadStates[i].IsButtonDown(screenManager.ControllerLayouts.Layouts[screenManager.PersonalSettings[i].ControllerLayout].MyLeftBumper);
        }
        public bool PressedRightBumper(int i)
        {
            //Helper to check if the Right bumper is pressed on a specific controller
            return LastGamePadStates[i].IsButtonUp(screenManager.ControllerLayouts.Layouts[screenManager.PersonalSettings[i].ControllerLayout].MyRightBumper)
                && CurrentGamePadStates[i].IsButtonDown(screenManager.ControllerLayouts.Layouts[screenManager.PersonalSettings[i].ControllerLayout].MyRightBumper);
        }
        public bool HoldRightBumper(int i)
        {
            //Helper to check if the Right bumper is held down on a specific controller
            return CurrentGamePadStates[i].IsButtonDown(screenManager.ControllerLayouts.Layouts[screenManager.PersonalSettings[i].ControllerLayout].MyRightBumper);
        }
        public bool PressedStart(int i)
        {
            //Helper to check if a Start is pressed on a specific controller
            return LastGamePadStates[i].IsButtonUp(screenManager.ControllerLayouts.Layouts[screenManager.PersonalSettings[i].ControllerLayout].MyStart)
                && CurrentGamePadStates[i].IsButtonDown(screenManager.ControllerLayouts.Layouts[screenManager.PersonalSettings[i].ControllerLayout].MyStart);
        }
        public bool HoldStart(int i)
        {
            //Helper to check if Start held down on specific controller
            return CurrentGamePadStates[i].IsButtonDown(screenManager.ControllerLayouts.Layouts[screenManager.PersonalSettings[i].ControllerLayout].MyStart);
        }
        public bool PressedBack(int i)
        {
            //Helper to check if a Back is pressed on a specific controller
            return LastGamePadStates[i].IsButtonUp(screenManager.ControllerLayouts.Layouts[screenManager.PersonalSettings[i].ControllerLayout].MyBack)
                && CurrentGamePadStates[i].IsButtonDown(screenManager.ControllerLayouts.Layouts[screenManager.PersonalSettings[i].ControllerLayout].MyBack);
        }
        public bool HoldBack(int i)
        {
            //Helper to check if Back held down on specific controller
            return CurrentGamePadStates[i].IsButtonDown(screenManager.ControllerLayouts.Layouts[screenManager.PersonalSettings[i].ControllerLayout].MyBack);
        }
        public bool PressedDPadLeft(int i)
        {
            //Helper to check if left direction pad button pressed on specific controller
            return LastGamePadStates[i].IsButtonUp(screenManager.ControllerLayouts.Layouts[screenManager.PersonalSettings[i].ControllerLayout].MyDPadLeft)
                && CurrentGamePadStates[i].IsButtonDown(screenManager.ControllerLayouts.Layouts[screenManager.PersonalSettings[i].ControllerLayout].MyDPadLeft);
        }
        public bool HoldDPadLeft(int i)
        {
            //Helper to check if left direction pad button held down on specific controller
            return CurrentGamePadStates[i].IsButtonDown(screenManager.ControllerLayouts.Layouts[screenManager.PersonalSettings[i].ControllerLayout].MyDPadLeft);
        }
        public bool PressedDPadRight(int i)
        {
            //Helper to check if right direction pad button pressed on specific controller
            return LastGamePadStates[i].IsButtonUp(screenManager.ControllerLayouts.Layouts[screenManager.PersonalSettings[i].ControllerLayout].MyDPadRight)
                && CurrentGamePadStates[i].IsButtonDown(screenManager.ControllerLayouts.Layouts[screenManager.PersonalSettings[i].ControllerLayout].MyDPadRight);
        }
        public bool HoldDPadRight(int i)
        {
            //Helper to check if right direction pad button held down on specific controller
            return CurrentGamePadStates[i].IsButtonDown(screenManager.ControllerLayouts.Layouts[screenManager.PersonalSettings[i].ControllerLayout].MyDPadRight);
        }
        public bool PressedDPadUp(int i)
        {
            //Helper to check if up direction pad button pressed on specific controller
            return LastGamePadStates[i].IsButtonUp(screenManager.ControllerLayouts.Layouts[screenManager.PersonalSettings[i].ControllerLayout].MyDPadUp)
               && CurrentGamePadStates[i].IsButtonDown(screenManager.ControllerLayouts.Layouts[screenManager.PersonalSettings[i].ControllerLayout].MyDPadUp);
        }
        public bool HoldDPadUp(int i)
        {
            //Helper to check if up direction pad button held down on specific controller
            return CurrentGamePadStates[i].IsButtonDown(screenManager.ControllerLayouts.Layouts[screenManager.PersonalSettings[i].ControllerLayout].MyDPadUp);
        }
        public bool PressedDPadDown(int i)
        {
            //Helper to check if down direction pad button pressed on specific controller
            return LastGamePadStates[i].IsButtonUp(screenManager.ControllerLayouts.Layouts[screenManager.PersonalSettings[i].ControllerLayout].MyDPadDown)
                && CurrentGamePadStates[i].IsButtonDown(screenManager.ControllerLayouts.Layouts[screenManager.PersonalSettings[i].ControllerLayout].MyDPadDown);
        }
        public bool HoldDPadDown(int i)
        {
            //Helper to check if down direction pad button held down on specific controller
            return CurrentGamePadStates[i].IsButtonDown(screenManager.ControllerLayouts.Layouts[screenManager.PersonalSettings[i].ControllerLayout].MyDPadDown);
        }
        public bool PressedLeftStickButton(int i)
        {
            //Helper to check if left stick button pressed on specific controller
            return LastGamePadStates[i].IsButtonUp(screenManager.ControllerLayouts.Layouts[screenManager.PersonalSettings[i].ControllerLayout].MyLeftStickButton)
                && CurrentGamePadStates[i].IsButtonDown(screenManager.ControllerLayouts.Layouts[screenManager.PersonalSettings[i].ControllerLayout].MyLeftStickButton);
        }
        public bool HoldLeftStickButton(int i)
        {
            //Helper to check if left stick button held down on specific controller
            return CurrentGamePadStates[i].IsButtonDown(screenManager.ControllerLayouts.Layouts[screenManager.PersonalSettings[i].ControllerLayout].MyLeftStickButton);
        }
        public bool PressedRightStickButton(int i)
        {
            //Helper to check if right stick button pressed on specific controller
            return LastGamePadStates[i].IsButtonUp(screenManager.ControllerLayouts.Layouts[screenManager.PersonalSettings[i].ControllerLayout].MyRightStickButton)
                && CurrentGamePadStates[i].IsButtonDown(screenManager.ControllerLayouts.Layouts[screenManager.PersonalSettings[i].ControllerLayout].MyRightStickButton);
        }
        public bool HoldRightStickButton(int i)
        {
            //Helper to check if right stick button held down on specific controller
            return CurrentGamePadStates[i].IsButtonDown(screenManager.ControllerLayouts.Layouts[screenManager.PersonalSettings[i].ControllerLayout].MyRightStickButton);
        }
        /// <summary>
        /// This returns the movement stick with Y negated, so pushing up gives a negative Y. When
        /// the player has SwitchThumbSticks set, the physical right stick is read instead. The
        /// result is never scaled by sensitivity or inverted.
        /// </summary>
        public Vector2 LeftStick(int i)
        {
            //helper to return the x,y of left stick while working the switch switch thumb sticks
            if (!screenManager.PersonalSettings[i].SwitchThumbSticks)
            {
                // Move dead-zone mode is read from the screen manager, so it applies to every
                // player alike, while the stick swap above is per player.
                if (screenManager.MoveStickDeadZoneModeCircular)
                    return new Vector2(CurrentCircularDeadZoneGamePadStates[i].ThumbSticks.Left.X,-CurrentCircularDeadZoneGamePadStates[i].ThumbSticks.Left.Y);
                else
                    return new Vector2(CurrentGamePadStates[i].ThumbSticks.Left.X, -CurrentGamePadStates[i].ThumbSticks.Left.Y);
            }
            else
                if (screenManager.MoveStickDeadZoneModeCircular)
                    return new Vector2(CurrentCircularDeadZoneGamePadStates[i].ThumbSticks.Right.X, -CurrentCircularDeadZoneGamePadStates[i].ThumbSticks.Right.Y);
                else
                    return new Vector2(CurrentGamePadStates[i].ThumbSticks.Right.X, -CurrentGamePadStates[i].ThumbSticks.Right.Y);
        }
        public Vector2 RightStick(int i)
        {
            //helper to return the x,y of right stick while working the switch switch thumb sticks
            float sensitivityMod = 1;  //Mod to how quickly camera turns
            if (screenManager.UseOptionSensitivity)
                sensitivityMod = screenManager.PersonalSettings[i].Sensitivity / 5.0f * 2.0f;
            // SwitchThumbSticks makes the physical left stick act as the look stick, mirroring
            // LeftStick. The dead-zone choice here follows LookStickDeadZoneModeCircular, a
            // screen-wide setting kept apart from the move stick's.
            if (!screenManager.PersonalSettings[i].SwitchThumbSticks)
            {
                if (screenManager.LookStickDeadZoneModeCircular)
                {
                    // With InvertLook on, the stick vector is returned as read, so pushing up
                    // gives positive Y. Otherwise Y is negated to match LeftStick, where up is
                    // negative. Only Y changes; X is never inverted, and the multiplier applies to
                    // both axes.
                    if (screenManager.PersonalSettings[i].InvertLook)
                        return CurrentCircularDeadZoneGamePadStates[i].ThumbSticks.Right * sensitivityMod;
                    else
                        return new Vector2(CurrentCircularDeadZoneGamePadStates[i].ThumbSticks.Right.X, -CurrentCircularDeadZoneGamePadStates[i].ThumbSticks.Right.Y) * sensitivityMod;
                }
                else
                {
                    if (screenManager.PersonalSettings[i].InvertLook)
                        return CurrentGamePadStates[i].ThumbSticks.Right * sensitivityMod;
                    else
                        return new Vector2(CurrentGamePadStates[i].ThumbSticks.Right.X, -CurrentGamePadStates[i].ThumbSticks.Right.Y) * sensitivityMod;
                }
            }
            else
                if (screenManager.LookStickDeadZoneModeCircular)
                {
                    if (screenManager.PersonalSettings[i].InvertLook)
                        return CurrentCircularDeadZoneGamePadStates[i].ThumbSticks.Left * sensitivityMod;
                    else
                        return new Vector2(CurrentCircularDeadZoneGamePadStates[i].ThumbSticks.Left.X, -CurrentCircularDeadZoneGamePadStates[i].ThumbSticks.Left.Y) * sensitivityMod;
                }
                else
                {
                    if (screenManager.PersonalSettings[i].InvertLook)
                        return CurrentGamePadStates[i].ThumbSticks.Left * sensitivityMod;
                    else
                        return new Vector2(CurrentGamePadStates[i].ThumbSticks.Left.X, -CurrentGamePadStates[i].ThumbSticks.Left.Y) * sensitivityMod;
                }
        }
        /// <summary>
        /// The trigger swap flag comes from the player's controller layout, whereas the stick swap
        /// comes from PersonalSettings. Trigger values are in XNA's 0 to 1 range.
        /// </summary>
        public float LeftTriggerCurrent(int i)
        {
            //helper to return the current value of the left trigger while taking into account switch triggers
            if (!screenManager.ControllerLayouts.Layouts[screenManager.PersonalSettings[i].ControllerLayout].SwitchTriggers)
                return CurrentGamePadStates[i].Triggers.Left;
            else
                return CurrentGamePadStates[i].Triggers.Right;
        }
        /// <summary>
        /// This uses the same layout flag as LeftTriggerCurrent, so comparing the two always
        /// compares the same physical trigger, as long as the layout is not changed between
        /// Updates.
        /// </summary>
        public float LeftTriggerLast(int i)
        {
            //helper to return the previous value of the left trigger while taking into account switch triggers
            if (!screenManager.ControllerLayouts.Layouts[screenManager.PersonalSettings[i].ControllerLayout].SwitchTriggers)
                return LastGamePadStates[i].Triggers.Left;
            else
                return LastGamePadStates[i].Triggers.Right;
        }
        public float RightTriggerCurrent(int i)
        {
            //helper to return the current value of the right trigger while taking into account switch triggers
            if (!screenManager.ControllerLayouts.Layouts[screenManager.PersonalSettings[i].ControllerLayout].SwitchTriggers)
                return CurrentGamePadStates[i].Triggers.Right;
            else
                return CurrentGamePadStates[i].Triggers.Left;
        }
        public float RightTriggerLast(int i)
        {
            //helper to return the previous value of the right trigger while taking into account switch triggers
            if (!screenManager.ControllerLayouts.Layouts[screenManager.PersonalSettings[i].ControllerLayout].SwitchTriggers)
                return LastGamePadStates[i].Triggers.Right;
            else
                return LastGamePadStates[i].Triggers.Left;
        }
        #endregion
        #region Initialization

        /// <summary>
        /// Constructs a new input state.
        /// </summary>
        public InputState(ScreenManager manager)
        {
            // All arrays are sized MaxInputs and indexed by player. Until the first Update their
            // default entries stand for disconnected pads and keyboards with nothing pressed.
            CurrentKeyboardStates = new KeyboardState[MaxInputs];
            CurrentGamePadStates = new GamePadState[MaxInputs];
            CurrentCircularDeadZoneGamePadStates = new GamePadState[MaxInputs];

            LastKeyboardStates = new KeyboardState[MaxInputs];
            LastGamePadStates = new GamePadState[MaxInputs];

            GamePadWasConnected = new bool[MaxInputs];
            // The manager is kept so that every helper call looks up the player's layout and
            // settings afresh. Changes to those take effect on the next query without rebuilding
            // this object.
            screenManager = manager;
        }
        #endregion

        #region Screen playerInput Methods


        /// <summary>
        /// Reads the latest state of the keyboard and gamepad.
        /// </summary>
        public void Update()
        {
            // Each pass first moves the current state into the last slot and only then reads the
            // device, so every Pressed and IsNew check compares this frame with the one before.
            // Reading first and copying after would make both slots equal, and no press would ever
            // be seen. On the first Update the last slots still hold default states with every key
            // and button up, so anything held at start-up counts as a new press on that frame.
            for (int i = 0; i < MaxInputs; i++)
            {
                LastKeyboardStates[i] = CurrentKeyboardStates[i];
                LastGamePadStates[i] = CurrentGamePadStates[i];

                CurrentKeyboardStates[i] = Keyboard.GetState((PlayerIndex)i);

                CurrentGamePadStates[i] = GamePad.GetState((PlayerIndex)i);
                // The plain read above uses XNA's default independent-axes dead zone, and this
                // second read of the same pad uses the circular one. Only LeftStick and RightStick
                // read these circular states. No last-frame copy of them is kept, so no edge check
                // can be made on circular values.
                CurrentCircularDeadZoneGamePadStates[i] = GamePad.GetState((PlayerIndex)i, GamePadDeadZone.Circular);
                // Keep track of whether a gamepad has ever been
                // connected, so we can detect if it is unplugged.
                if (CurrentGamePadStates[i].IsConnected)
                {
                    // The flag is only ever set here and never cleared, so it stays true after the
                    // pad is unplugged. Comparing it with IsConnected tells an unplugged pad apart
                    // from one that was never there.
                    GamePadWasConnected[i] = true;
                }
            }
        }



        /// <summary>
        /// Helper for checking if a key was newly pressed during this update. The
        /// controllingPlayer parameter specifies which player to read input for.
        /// If this is null, it will accept input from any playerIndex. The action
        /// is considered to be pressed if it is currently held down and was not held
        /// last time the input helper was updated.
        /// </summary>
        public bool IsNewKeyPress(Keys key, PlayerIndex? controllingPlayer,
                                         out PlayerIndex playerIndex)
        {
            if (controllingPlayer.HasValue)
            {
                // Read input from the specified playerIndex.
                playerIndex = controllingPlayer.Value;

                // PlayerIndex One to Four cast to 0 to 3, matching the MaxInputs slots.
                int i = (int)playerIndex;

                return (CurrentKeyboardStates[i].IsKeyDown(key) &&
                        LastKeyboardStates[i].IsKeyUp(key));
            }
            else
            {
                // Accept input from any playerIndex.
                return (IsNewKeyPress(key, PlayerIndex.One, out playerIndex) ||
                        IsNewKeyPress(key, PlayerIndex.Two, out playerIndex) ||
                        IsNewKeyPress(key, PlayerIndex.Three, out playerIndex) ||
                        IsNewKeyPress(key, PlayerIndex.Four, out playerIndex));
            }
        }


        /// <summary>
        /// Helper for checking if a key is being held down at the time of invoking.
        /// The controllingPlayer parameter specifies which player to read input for.
        /// If this is null, it will accept input from any playerIndex.
        /// </summary>
        public bool IsKeyHeld(Keys key, PlayerIndex? controllingPlayer,
                                        out PlayerIndex playerIndex)
        {
            if (controllingPlayer.HasValue)
            {
                // Read input from the specified playerIndex.
                playerIndex = controllingPlayer.Value;

                int i = (int)playerIndex;

                // Only the current state is read, so this stays true on every frame the key is
                // down, not only the first.
                return (CurrentKeyboardStates[i].IsKeyDown(key));
            }
            else
            {
                // Accept input from any playerIndex.
                return (IsKeyHeld(key, PlayerIndex.One, out playerIndex) ||
                        IsKeyHeld(key, PlayerIndex.Two, out playerIndex) ||
                        IsKeyHeld(key, PlayerIndex.Three, out playerIndex) ||
                        IsKeyHeld(key, PlayerIndex.Four, out playerIndex));
            }
        }


        /// <summary>
        /// Helper for checking if a button was newly pressed during this update.
        /// The controllingPlayer parameter specifies which player to read input for.
        /// If this is null, it will accept input from any playerIndex. The action
        /// is considered to be pressed if it is currently held down and was not held
        /// last time the input helper was updated.
        /// </summary>
        public bool IsNewButtonPress(Buttons button, PlayerIndex? controllingPlayer,
                                               out PlayerIndex playerIndex)
        {
            if (controllingPlayer.HasValue)
            {
                // Read input from the specified playerIndex.
                playerIndex = controllingPlayer.Value;

                int i = (int)playerIndex;

                // These checks take the raw Buttons value and skip the per-player controller
                // layout. Menu input is therefore unaffected by remapping, while the Pressed and
                // Hold helpers above follow it.
                return (CurrentGamePadStates[i].IsButtonDown(button) &&
                        LastGamePadStates[i].IsButtonUp(button));
            }
            else
            {
                // Accept input from any playerIndex.
                return (IsNewButtonPress(button, PlayerIndex.One, out playerIndex) ||
                        IsNewButtonPress(button, PlayerIndex.Two, out playerIndex) ||
                        IsNewButtonPress(button, PlayerIndex.Three, out playerIndex) ||
                        IsNewButtonPress(button, PlayerIndex.Four, out playerIndex));
            }
        }


        /// <summary>
        /// Helper for checking if a button is being held down at the time of invoking.
        /// The controllingPlayer parameter specifies which player to read input for.
        /// If this is null, it will accept input from any playerIndex.
        /// </summary>
        public bool IsButtonHeld(Buttons button, PlayerIndex? controllingPlayer,
                                           out PlayerIndex playerIndex)
        {
            if (controllingPlayer.HasValue)
            {
                // Read input from the specified playerIndex.
                playerIndex = controllingPlayer.Value;

                int i = (int)playerIndex;

                return (CurrentGamePadStates[i].IsButtonDown(button));
            }
            else
            {
                // Accept input from any playerIndex.
                return (IsButtonHeld(button, PlayerIndex.One, out playerIndex) ||
                        IsButtonHeld(button, PlayerIndex.Two, out playerIndex) ||
                        IsButtonHeld(button, PlayerIndex.Three, out playerIndex) ||
                        IsButtonHeld(button, PlayerIndex.Four, out playerIndex));
            }
        }


        /// <summary>
        /// Checks for a "new" thumbstick down gesture. Checks the left and right
        /// thumbsticks only affecting Y axis.
        /// </summary>
        public bool IsNewThumbDown(PlayerIndex? controllingPlayer,
                                         out PlayerIndex playerIndex)
        {
            if (controllingPlayer.HasValue)
            {
                // Read input from the specified playerIndex.
                playerIndex = controllingPlayer.Value;

                int i = (int)playerIndex;

                // 0.4 is the threshold in either direction, and a new gesture needs the axis to
                // cross it this frame. For example, last Y at -0.3 and current Y at -0.5 counts,
                // while -0.5 in both frames does not. Either stick can trigger it. The
                // independent-axes state is used with no stick swap, inversion or Y flip, so down
                // here is negative Y.
                return ((CurrentGamePadStates[i].ThumbSticks.Left.Y < -0.4f &&
                        LastGamePadStates[i].ThumbSticks.Left.Y >= -0.4f) ||
                        (CurrentGamePadStates[i].ThumbSticks.Right.Y < -0.4f &&
                        LastGamePadStates[i].ThumbSticks.Right.Y >= -0.4f));
            }
            else
            {
                // Accept input from any playerIndex.
                return (IsNewThumbDown(PlayerIndex.One, out playerIndex) ||
                        IsNewThumbDown(PlayerIndex.Two, out playerIndex) ||
                        IsNewThumbDown(PlayerIndex.Three, out playerIndex) ||
                        IsNewThumbDown(PlayerIndex.Four, out playerIndex));
            }
        }


        /// <summary>
        /// Checks for a "new" thumbstick up gesture. Checks the left and right
        /// thumbsticks only affecting Y axis.
        /// </summary>
        public bool IsNewThumbUp(PlayerIndex? controllingPlayer,
                                       out PlayerIndex playerIndex)
        {
            if (controllingPlayer.HasValue)
            {
                // Read input from the specified playerIndex.
                playerIndex = controllingPlayer.Value;

                int i = (int)playerIndex;

                // This mirrors IsNewThumbDown: last Y at or below 0.4 and current Y above it, for
                // example 0.2 then 0.6.
                return ((CurrentGamePadStates[i].ThumbSticks.Left.Y > 0.4f &&
                        LastGamePadStates[i].ThumbSticks.Left.Y <= 0.4f) ||
                        (CurrentGamePadStates[i].ThumbSticks.Right.Y > 0.4f &&
                        LastGamePadStates[i].ThumbSticks.Right.Y <= 0.4f));
            }
            else
            {
                // Accept input from any playerIndex.
                return (IsNewThumbUp(PlayerIndex.One, out playerIndex) ||
                        IsNewThumbUp(PlayerIndex.Two, out playerIndex) ||
                        IsNewThumbUp(PlayerIndex.Three, out playerIndex) ||
                        IsNewThumbUp(PlayerIndex.Four, out playerIndex));
            }
        }


        /// <summary>
        /// Checks for a "new" thumbstick left gesture. Checks the left and right
        /// thumbsticks only affecting X axis.
        /// </summary>
        public bool IsNewThumbLeft(PlayerIndex? controllingPlayer,
                                         out PlayerIndex playerIndex)
        {
            if (controllingPlayer.HasValue)
            {
                // Read input from the specified playerIndex.
                playerIndex = controllingPlayer.Value;

                int i = (int)playerIndex;

                // The same crossing rule applies on the X axis, with negative X as left, for
                // example -0.1 then -0.7.
                return ((CurrentGamePadStates[i].ThumbSticks.Left.X < -0.4f &&
                        LastGamePadStates[i].ThumbSticks.Left.X >= -0.4f) ||
                        (CurrentGamePadStates[i].ThumbSticks.Right.X < -0.4f &&
                        LastGamePadStates[i].ThumbSticks.Right.X >= -0.4f));
            }
            else
            {
                // Accept input from any playerIndex.
                return (IsNewThumbLeft(PlayerIndex.One, out playerIndex) ||
                        IsNewThumbLeft(PlayerIndex.Two, out playerIndex) ||
                        IsNewThumbLeft(PlayerIndex.Three, out playerIndex) ||
                        IsNewThumbLeft(PlayerIndex.Four, out playerIndex));
            }
        }


        /// <summary>
        /// Checks for a "new" thumbstick right gesture. Checks the left and right
        /// thumbsticks only affecting X axis.
        /// </summary>
        public bool IsNewThumbRight(PlayerIndex? controllingPlayer,
                                          out PlayerIndex playerIndex)
        {
            if (controllingPlayer.HasValue)
            {
                // Read input from the specified playerIndex.
                playerIndex = controllingPlayer.Value;

                int i = (int)playerIndex;

                return ((CurrentGamePadStates[i].ThumbSticks.Left.X > 0.4f &&
                        LastGamePadStates[i].ThumbSticks.Left.X <= 0.4f) ||
                        (CurrentGamePadStates[i].ThumbSticks.Right.X > 0.4f &&
                        LastGamePadStates[i].ThumbSticks.Right.X <= 0.4f));
            }
            else
            {
                // Accept input from any playerIndex.
                return (IsNewThumbRight(PlayerIndex.One, out playerIndex) ||
                        IsNewThumbRight(PlayerIndex.Two, out playerIndex) ||
                        IsNewThumbRight(PlayerIndex.Three, out playerIndex) ||
                        IsNewThumbRight(PlayerIndex.Four, out playerIndex));
            }
        }


        /// <summary>
        /// Checks for a "hold down" thumbstick down gesture. Checks the left and
        /// right thumbsticks and only affects the Y axis.
        /// </summary>
        public bool IsThumbHeldDown(PlayerIndex? controllingPlayer,
                                          out PlayerIndex playerIndex)
        {
            if (controllingPlayer.HasValue)
            {
                // Read input from the specified playerIndex.
                playerIndex = controllingPlayer.Value;

                int i = (int)playerIndex;

                // There is no last-frame check, so this stays true while either stick is pushed
                // past 0.4. A menu driven by it steps on every frame.
                return (CurrentGamePadStates[i].ThumbSticks.Left.Y < -0.4f ||
                        CurrentGamePadStates[i].ThumbSticks.Right.Y < -0.4f);
            }
            else
            {
                // Accept input from any playerIndex.
                return (IsThumbHeldDown(PlayerIndex.One, out playerIndex) ||
                        IsThumbHeldDown(PlayerIndex.Two, out playerIndex) ||
                        IsThumbHeldDown(PlayerIndex.Three, out playerIndex) ||
                        IsThumbHeldDown(PlayerIndex.Four, out playerIndex));
            }
        }


        /// <summary>
        /// Checks for a "hold up" thumbstick up gesture. Checks the left and
        /// right thumbsticks and only affects the Y axis.
        /// </summary>
        public bool IsThumbHeldUp(PlayerIndex? controllingPlayer,
                                        out PlayerIndex playerIndex)
        {
            if (controllingPlayer.HasValue)
            {
                // Read input from the specified playerIndex.
                playerIndex = controllingPlayer.Value;

                int i = (int)playerIndex;

                return (CurrentGamePadStates[i].ThumbSticks.Left.Y > 0.4f ||
                        CurrentGamePadStates[i].ThumbSticks.Right.Y > 0.4f);
            }
            else
            {
                // Accept input from any playerIndex.
                return (IsThumbHeldUp(PlayerIndex.One, out playerIndex) ||
                        IsThumbHeldUp(PlayerIndex.Two, out playerIndex) ||
                        IsThumbHeldUp(PlayerIndex.Three, out playerIndex) ||
                        IsThumbHeldUp(PlayerIndex.Four, out playerIndex));
            }
        }


        /// <summary>
        /// Checks for a "hold left" thumbstick left gesture. Checks the left and
        /// right thumbsticks and only affects the X axis.
        /// </summary>
        public bool IsThumbHeldLeft(PlayerIndex? controllingPlayer,
                                         out PlayerIndex playerIndex)
        {
            if (controllingPlayer.HasValue)
            {
                // Read input from the specified playerIndex.
                playerIndex = controllingPlayer.Value;

                int i = (int)playerIndex;

                return (CurrentGamePadStates[i].ThumbSticks.Left.X < -0.4f ||
                        CurrentGamePadStates[i].ThumbSticks.Right.X < -0.4f);
            }
            else
            {
                // Accept input from any playerIndex.
                return (IsThumbHeldLeft(PlayerIndex.One, out playerIndex) ||
                        IsThumbHeldLeft(PlayerIndex.Two, out playerIndex) ||
                        IsThumbHeldLeft(PlayerIndex.Three, out playerIndex) ||
                        IsThumbHeldLeft(PlayerIndex.Four, out playerIndex));
            }
        }


        /// <summary>
        /// Checks for a "hold right" thumbstick right gesture. Checks the left and
        /// right thumbsticks and only affects the X axis.
        /// </summary>
        public bool IsThumbHeldRight(PlayerIndex? controllingPlayer,
                                          out PlayerIndex playerIndex)
        {
            if (controllingPlayer.HasValue)
            {
                // Read input from the specified playerIndex.
                playerIndex = controllingPlayer.Value;

                int i = (int)playerIndex;

                return (CurrentGamePadStates[i].ThumbSticks.Left.X > 0.4f ||
                        CurrentGamePadStates[i].ThumbSticks.Right.X > 0.4f);
            }
            else
            {
                // Accept input from any playerIndex.
                return (IsThumbHeldRight(PlayerIndex.One, out playerIndex) ||
                        IsThumbHeldRight(PlayerIndex.Two, out playerIndex) ||
                        IsThumbHeldRight(PlayerIndex.Three, out playerIndex) ||
                        IsThumbHeldRight(PlayerIndex.Four, out playerIndex));
            }
        }


        /// <summary>
        /// Checks for a "menu select" input action.
        /// </summary>
        public bool IsMenuSelect(PlayerIndex? controllingPlayer,
                                       out PlayerIndex playerIndex)
        {
            // Each check overwrites playerIndex and the chain stops at the first true one, so the
            // reported player comes from the check that matched. If all are false, playerIndex is
            // whatever the Start check left. Start is also a pause input in IsPauseGame, so one
            // Start press can both select and pause if a screen tests both in the same frame.
            return (IsNewKeyPress(Keys.Space, controllingPlayer, out playerIndex) ||
                    IsNewKeyPress(Keys.Enter, controllingPlayer, out playerIndex) ||
                    IsNewButtonPress(Buttons.A, controllingPlayer, out playerIndex) ||
                    IsNewButtonPress(Buttons.Start, controllingPlayer, out playerIndex));
        }


        /// <summary>
        /// Checks for a "menu cancel" input action.
        /// </summary>
        public bool IsMenuCancel(PlayerIndex? controllingPlayer,
                                       out PlayerIndex playerIndex)
        {
            // Escape and Back are also pause inputs in IsPauseGame, so the same press can both
            // cancel and pause.
            return (IsNewKeyPress(Keys.Escape, controllingPlayer, out playerIndex) ||
                    IsNewButtonPress(Buttons.B, controllingPlayer, out playerIndex) ||
                    IsNewButtonPress(Buttons.Back, controllingPlayer, out playerIndex));
        }


        /// <summary>
        /// Checks for a "menu up" input action.
        /// </summary>
        public bool IsMenuUp(PlayerIndex? controllingPlayer, bool zeroDelay)
        {
            PlayerIndex playerIndex;

            // zeroDelay picks held checks, which are true on every frame the key, D-pad or stick
            // is down, over new-press checks that fire once per press. The reporting player is
            // dropped because only the result is used.
            if (zeroDelay)
            {
                return (IsKeyHeld(Keys.Up, controllingPlayer, out playerIndex) ||
                        IsButtonHeld(Buttons.DPadUp, controllingPlayer, out playerIndex) ||
                        IsThumbHeldUp(controllingPlayer, out playerIndex));
            }
            else
            {
                return (IsNewKeyPress(Keys.Up, controllingPlayer, out playerIndex) ||
                        IsNewButtonPress(Buttons.DPadUp, controllingPlayer, out playerIndex) ||
                        IsNewThumbUp(controllingPlayer, out playerIndex));
            }
        }


        /// <summary>
        /// Checks for a "menu down" input action.
        /// </summary>
        public bool IsMenuDown(PlayerIndex? controllingPlayer, bool zeroDelay)
        {
            PlayerIndex playerIndex;

            // This makes the same held-versus-new choice as IsMenuUp, with the stick counted once
            // it passes -0.4 on Y.
            if (zeroDelay)
            {
                return (IsKeyHeld(Keys.Down, controllingPlayer, out playerIndex) ||
                        IsButtonHeld(Buttons.DPadDown, controllingPlayer, out playerIndex) ||
                        IsThumbHeldDown(controllingPlayer, out playerIndex));
            }
            else
            {
                return (IsNewKeyPress(Keys.Down, controllingPlayer, out playerIndex) ||
                        IsNewButtonPress(Buttons.DPadDown, controllingPlayer, out playerIndex) ||
                        IsNewThumbDown(controllingPlayer, out playerIndex));
            }
        }


        /// <summary>
        /// Checks for a "pause the game" input action.
        /// </summary>
        public bool IsPauseGame(PlayerIndex? controllingPlayer)
        {
            PlayerIndex playerIndex;

            // The pad buttons here are raw Buttons values, not the player's layout, and the
            // any-player rule of IsNewKeyPress applies when controllingPlayer is null.
            return (IsNewKeyPress(Keys.Escape, controllingPlayer, out playerIndex) ||
                    IsNewButtonPress(Buttons.Back, controllingPlayer, out playerIndex) ||
                    IsNewButtonPress(Buttons.Start, controllingPlayer, out playerIndex));
        }


        /// <summary>
        /// Checks for a "menu descrease" input action.
        /// </summary>
        public bool IsMenuLeft(PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            // Left and right have no held variant, so they fire once per key press, D-pad press or
            // stick crossing of 0.4.
            return (IsNewKeyPress(Keys.Left, controllingPlayer, out playerIndex) ||
                    IsNewButtonPress(Buttons.DPadLeft, controllingPlayer, out playerIndex) ||
                    IsNewThumbLeft(controllingPlayer, out playerIndex));
        }


        /// <summary>
        /// Checks for a "menu Increase" input action.
        /// </summary>
        public bool IsMenuRight(PlayerIndex? controllingPlayer,
                                      out PlayerIndex playerIndex)
        {
            return (IsNewKeyPress(Keys.Right, controllingPlayer, out playerIndex) ||
                    IsNewButtonPress(Buttons.DPadRight, controllingPlayer, out playerIndex) ||
                    IsNewThumbRight(controllingPlayer, out playerIndex));
        }


        /// <summary>
        /// Checks for a "menu A" input action.
        /// </summary>
        public bool IsMenuA(PlayerIndex? controllingPlayer,
                                      out PlayerIndex playerIndex)
        {
            // This accepts the same inputs as IsMenuSelect, with Enter tested before Space. The
            // order only changes the reported player when more than one of these inputs fires in
            // the same frame.
            return (IsNewKeyPress(Keys.Enter, controllingPlayer, out playerIndex) ||
                    IsNewKeyPress(Keys.Space, controllingPlayer, out playerIndex) ||
                    IsNewButtonPress(Buttons.A, controllingPlayer, out playerIndex) ||
                    IsNewButtonPress(Buttons.Start, controllingPlayer, out playerIndex));
        }


        /// <summary>
        /// Checks for a "menu B" input action.
        /// </summary>
        public bool IsMenuB(PlayerIndex? controllingPlayer,
                                      out PlayerIndex playerIndex)
        {
            // This uses the same inputs in the same order as IsMenuCancel.
            return (IsNewKeyPress(Keys.Escape, controllingPlayer, out playerIndex) ||
                    IsNewButtonPress(Buttons.B, controllingPlayer, out playerIndex) ||
                    IsNewButtonPress(Buttons.Back, controllingPlayer, out playerIndex));
        }


        /// <summary>
        /// Checks for a "menu X" input action.
        /// </summary>
        public bool IsMenuX(PlayerIndex? controllingPlayer,
                                      out PlayerIndex playerIndex)
        {
            // The X and Y menu actions use the X and Y keyboard keys and the raw pad buttons, not
            // the player's layout.
            return (IsNewKeyPress(Keys.X, controllingPlayer, out playerIndex) ||
                    IsNewButtonPress(Buttons.X, controllingPlayer, out playerIndex));
        }


        /// <summary>
        /// Checks for a "menu Y" input action.
        /// </summary>
        public bool IsMenuY(PlayerIndex? controllingPlayer,
                                      out PlayerIndex playerIndex)
        {
            return (IsNewKeyPress(Keys.Y, controllingPlayer, out playerIndex) ||
                    IsNewButtonPress(Buttons.Y, controllingPlayer, out playerIndex));
        }

        #endregion
    }
}
