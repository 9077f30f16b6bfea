// Stand-in for XNA Game Studio 3.1: Microsoft.Xna.Framework.Input (device stand-in: four pads and a keyboard,
// driven by the input script).
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Input
{
    [Flags]
    public enum Buttons
    {
        DPadUp = 1 << 0,
        DPadDown = 1 << 1,
        DPadLeft = 1 << 2,
        DPadRight = 1 << 3,
        Start = 1 << 4,
        Back = 1 << 5,
        LeftStick = 1 << 6,
        RightStick = 1 << 7,
        LeftShoulder = 1 << 8,
        RightShoulder = 1 << 9,
        A = 1 << 10,
        B = 1 << 11,
        X = 1 << 12,
        Y = 1 << 13,
        LeftTrigger = 1 << 14,
        RightTrigger = 1 << 15,
        LeftThumbstickUp = 1 << 16,
        RightThumbstickUp = 1 << 17
    }

    public enum Keys
    {
        Enter,
        Escape,
        Space,
        Left,
        Up,
        Right,
        Down,
        X,
        Y
    }

    public enum GamePadDeadZone
    {
        IndependentAxes,
        Circular
    }

    public struct GamePadThumbSticks
    {
        internal GamePadThumbSticks(Vector2 left, Vector2 right)
            : this()
        {
            Left = left;
            Right = right;
        }

        public Vector2 Left { get; private set; }

        public Vector2 Right { get; private set; }
    }

    public struct GamePadTriggers
    {
        internal GamePadTriggers(float left, float right)
            : this()
        {
            Left = left;
            Right = right;
        }

        public float Left { get; private set; }

        public float Right { get; private set; }
    }

    public struct GamePadState
    {
        // A trigger or a stick pushed past this counts as its button being down.
        const float ButtonThreshold = 0.5f;

        readonly Buttons buttons;

        internal GamePadState(bool connected, Buttons buttons, GamePadThumbSticks thumbSticks, GamePadTriggers triggers)
            : this()
        {
            IsConnected = connected;
            this.buttons = buttons;
            ThumbSticks = thumbSticks;
            Triggers = triggers;
        }

        public bool IsConnected { get; private set; }

        public GamePadThumbSticks ThumbSticks { get; private set; }

        public GamePadTriggers Triggers { get; private set; }

        public bool IsButtonDown(Buttons button)
        {
            Buttons down = buttons;
            if (Triggers.Left > ButtonThreshold) down |= Buttons.LeftTrigger;
            if (Triggers.Right > ButtonThreshold) down |= Buttons.RightTrigger;
            if (ThumbSticks.Left.Y > ButtonThreshold) down |= Buttons.LeftThumbstickUp;
            if (ThumbSticks.Right.Y > ButtonThreshold) down |= Buttons.RightThumbstickUp;
            return (down & button) == button;
        }

        public bool IsButtonUp(Buttons button)
        {
            return !IsButtonDown(button);
        }
    }

    public static class GamePad
    {
        const float CircularDeadZone = 0.24f;

        /// <summary>
        /// Returns raw stick values; unlike XNA, whose default is the IndependentAxes dead zone, no
        /// dead zone is applied here.
        /// </summary>
        public static GamePadState GetState(PlayerIndex playerIndex)
        {
            return ScriptedInput.Pads[(int)playerIndex].State(false);
        }

        public static GamePadState GetState(PlayerIndex playerIndex, GamePadDeadZone deadZone)
        {
            // Only Circular changes anything here; IndependentAxes gives raw sticks, whereas XNA
            // applies a dead zone to each axis.
            return ScriptedInput.Pads[(int)playerIndex].State(deadZone == GamePadDeadZone.Circular);
        }

        /// <summary>
        /// Always returns true in this stub, even for a disconnected pad, unlike XNA, which returns
        /// false when the vibration could not be set.
        /// </summary>
        public static bool SetVibration(PlayerIndex playerIndex, float leftMotor, float rightMotor)
        {
            ScriptedInput.Pads[(int)playerIndex].Vibration = new Vector2(leftMotor, rightMotor);
            return true;
        }

        internal static Vector2 ApplyCircularDeadZone(Vector2 stick)
        {
            return stick.Length() < CircularDeadZone ? Vector2.Zero : stick;
        }
    }

    public struct KeyboardState
    {
        readonly Keys[] pressed;

        internal KeyboardState(Keys[] pressed)
        {
            this.pressed = pressed;
        }

        public bool IsKeyDown(Keys key)
        {
            return pressed != null && Array.IndexOf(pressed, key) >= 0;
        }

        public bool IsKeyUp(Keys key)
        {
            return !IsKeyDown(key);
        }
    }

    public static class Keyboard
    {
        public static KeyboardState GetState(PlayerIndex playerIndex)
        {
            // The keyboard is player one's.
            return playerIndex == PlayerIndex.One ? new KeyboardState(ScriptedInput.Keys.ToArray()) : new KeyboardState();
        }
    }

    /// The controls the input script holds down. Game.Run sets them for each line; tests may call Hold and Release.
    internal static class ScriptedInput
    {
        internal class Pad
        {
            internal bool Disconnected;
            internal Buttons Buttons;
            internal Vector2 LeftStick, RightStick;
            internal float LeftTrigger, RightTrigger;
            internal Vector2 Vibration;

            internal GamePadState State(bool circular)
            {
                if (Disconnected)
                    return new GamePadState();
                Vector2 left = circular ? GamePad.ApplyCircularDeadZone(LeftStick) : LeftStick;
                Vector2 right = circular ? GamePad.ApplyCircularDeadZone(RightStick) : RightStick;
                return new GamePadState(true, Buttons, new GamePadThumbSticks(left, right), new GamePadTriggers(LeftTrigger, RightTrigger));
            }
        }

        internal static readonly Pad[] Pads = { new Pad(), new Pad(), new Pad(), new Pad() };
        internal static readonly List<Keys> Keys = new List<Keys>();

        /// Holds each control from controls[first] on: Key.Name, P1.Name, P1.LeftStick=x,y, P1.LeftTrigger=v, P1.Disconnected, P1.SignedOut.
        internal static void Hold(string[] controls, int first)
        {
            for (int i = first; i < controls.Length; i++)
            {
                string control = controls[i];
                if (control.StartsWith("Key."))
                {
                    Keys.Add((Keys)Enum.Parse(typeof(Keys), control.Substring(4)));
                    continue;
                }
                if (control.Length < 4 || control[0] != 'P' || control[2] != '.')
                    throw new FormatException("Unknown control: " + control);
                Pad pad = Pads[control[1] - '1'];
                string name = control.Substring(3);
                string value = null;
                int equals = name.IndexOf('=');
                if (equals >= 0)
                {
                    value = name.Substring(equals + 1);
                    name = name.Substring(0, equals);
                }
                switch (name)
                {
                    case "Disconnected": pad.Disconnected = true; break;
                    case "SignedOut": SignedInGamer.SignOut((PlayerIndex)(control[1] - '1')); break;
                    case "LeftStick": pad.LeftStick = ParseVector(value); break;
                    case "RightStick": pad.RightStick = ParseVector(value); break;
                    case "LeftTrigger": pad.LeftTrigger = ParseFloat(value); break;
                    case "RightTrigger": pad.RightTrigger = ParseFloat(value); break;
                    default: pad.Buttons |= (Buttons)Enum.Parse(typeof(Buttons), name); break;
                }
            }
        }

        internal static void Release()
        {
            Keys.Clear();
            foreach (Pad pad in Pads)
            {
                pad.Disconnected = false;
                pad.Buttons = 0;
                pad.LeftStick = pad.RightStick = Vector2.Zero;
                pad.LeftTrigger = pad.RightTrigger = 0;
            }
        }

        static float ParseFloat(string value)
        {
            return float.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
        }

        static Vector2 ParseVector(string value)
        {
            string[] parts = value.Split(',');
            return new Vector2(ParseFloat(parts[0]), ParseFloat(parts[1]));
        }
    }
}
