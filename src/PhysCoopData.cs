/*
 * Holds plain data types for settings and progress, each filled with defaults by its constructor,
 * plus a controller layout table. GameSettings, ProfileSettings and SavedGame are marked
 * serializable and each declares a fixed SizeInBytes. ControllerLayouts holds a list of button
 * mappings together with one label per physical control.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace PhysCoop
{
    [Serializable]
    public class GameSettings
    {
        /// <summary>
        /// 5 * 1024 = 5120 bytes, the size declared for this type's stored data.
        /// </summary>
        public static readonly int SizeInBytes = 5 * 1024;

        /// <summary>
        /// Each of the four values starts at 5.
        /// </summary>
        public int Brightness;        
        public int SoundVolume;
        public int MenuMusicVolume;
        public int InGameMusicVolume;

        public GameSettings()
        {
            Brightness = 5;
            SoundVolume = 5;
            MenuMusicVolume = 5;
            InGameMusicVolume = 5;            
        }
    }

    [Serializable]
    public class ProfileSettings
    {
        /// <summary>
        /// 5 * 1024 = 5120 bytes, the size declared for this type's stored data.
        /// </summary>
        public static readonly int SizeInBytes = 5 * 1024;

        /// <summary>
        /// Starts at 0, the index of the only entry that ControllerLayouts adds to its list.
        /// </summary>
        public int ControllerLayout;
        public int Sensitivity;
        public bool SwitchThumbSticks;
        public bool InvertLook;
        public bool GamePadVibration;
        public bool AimTurnLeftRightMode;

        public ProfileSettings()
        {
            ControllerLayout = 0;
            Sensitivity = 5;
            SwitchThumbSticks = false;
            InvertLook = false;
            GamePadVibration = true;
            AimTurnLeftRightMode = false;
        }
    }

    [Serializable]
    public class SavedGame
    {
        /// <summary>
        /// 50 * 1024 = 51200 bytes, ten times the size declared for the two settings types.
        /// </summary>
        public static readonly int SizeInBytes = 50 * 1024;

        public int GameDifficulty;
        public int CurrentMapId;
        /// <summary>
        /// Created with 100 entries, all zero, so valid indexes are 0 to 99.
        /// </summary>
        public int[] StageScore;

        public SavedGame()
        {
            GameDifficulty = 1;
            CurrentMapId = 1;
            StageScore = new int[100];
        }
    }

    public class ControllerLayouts
    {
        /// <summary>
        /// A struct, so Layouts holds copies; changing a stored entry means reading it, editing the
        /// copy and writing it back.
        /// </summary>
        public struct LayoutVariant
        {
            public bool SwitchTriggers;
            public string Name;

            public Buttons MyA;
            public Buttons MyB;
            public Buttons MyX;
            public Buttons MyY;

            public Buttons MyStart;
            public Buttons MyBack;

            public Buttons MyLeftBumper;
            public Buttons MyRightBumper;

            public Buttons MyLeftStickButton;
            public Buttons MyRightStickButton;

            public Buttons MyDPadLeft;
            public Buttons MyDPadRight;
            public Buttons MyDPadUp;
            public Buttons MyDPadDown;
        }

        public List<LayoutVariant> Layouts = new List<LayoutVariant>();

        /// <summary>
        /// Labels per physical control for display; an empty string means the control has no
        /// labelled action.
        /// </summary>
        public string DescA = "";
        public string DescB = "";
        public string DescX = "Reload";
        public string DescY = "";
        public string DescStart = "Pause/Menu";
        public string DescBack = "";
        public string DescLeftTrigger = "Fire";
        public string DescRightTrigger = "Fire";
        public string DescLeftBumper = "Previous Weapon";
        public string DescRightBumper = "Next Weapon";
        public string DescLeftStick = "Move";
        public string DescRightStick = "Aim";
        public string DescLeftStickButton = "";
        public string DescRightStickButton = "";
        public string DescDPadLeft = "";
        public string DescDPadRight = "";
        public string DescDPadUp = "Zoom In";
        public string DescDPadDown = "Zoom Out";

        public ControllerLayouts()
        {
            // The default layout maps each logical button to the same physical button, and
            // SwitchTriggers is false.
            LayoutVariant layout = new LayoutVariant();
            layout.SwitchTriggers = false;
            layout.Name = "Default Controls";
            layout.MyA = Buttons.A;
            layout.MyB = Buttons.B;
            layout.MyX = Buttons.X;
            layout.MyY = Buttons.Y;
            layout.MyStart = Buttons.Start;
            layout.MyBack = Buttons.Back;
            layout.MyLeftBumper = Buttons.LeftShoulder;
            layout.MyRightBumper = Buttons.RightShoulder;
            layout.MyLeftStickButton = Buttons.LeftStick;
            layout.MyRightStickButton = Buttons.RightStick;
            layout.MyDPadLeft = Buttons.DPadLeft;
            layout.MyDPadRight = Buttons.DPadRight;
            layout.MyDPadUp = Buttons.DPadUp;
            layout.MyDPadDown = Buttons.DPadDown;
            // After construction the list holds exactly this one layout.
            Layouts.Add(layout);
        }
    }
}
