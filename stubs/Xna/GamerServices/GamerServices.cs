// Stand-in for XNA Game Studio 3.1: Microsoft.Xna.Framework.GamerServices (sign-in and billing stand-in: local
// profiles only, never signed in to LIVE; the game is always in trial mode unless a test's own call says otherwise;
// no purchase completes).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum ControllerSensitivity
    {
        Dull,
        Medium,
        Sensitive
    }

    public class GameDefaults
    {
        internal GameDefaults()
        {
            ControllerSensitivity = ControllerSensitivity.Medium;
        }

        public bool InvertYAxis { get; internal set; }

        public bool MoveWithRightThumbStick { get; internal set; }

        public ControllerSensitivity ControllerSensitivity { get; internal set; }
    }

    public class GamerPrivileges
    {
        internal GamerPrivileges()
        {
        }

        public bool AllowPurchaseContent
        {
            get { return false; }
        }
    }

    public class GamerProfile
    {
        internal GamerProfile()
        {
            GamerPicture = new Texture2D(64, 64);
        }

        public Texture2D GamerPicture { get; private set; }
    }

    public abstract class Gamer
    {
        static readonly SignedInGamerCollection signedInGamers = new SignedInGamerCollection();

        // At the start, player one is signed in with a local profile.
        static Gamer()
        {
            signedInGamers.Add(new SignedInGamer(PlayerIndex.One));
        }

        public string Gamertag { get; internal set; }

        public static SignedInGamerCollection SignedInGamers
        {
            get { return signedInGamers; }
        }
    }

    public class SignedInGamer : Gamer
    {
        readonly GamerProfile profile = new GamerProfile();

        internal SignedInGamer(PlayerIndex playerIndex)
        {
            PlayerIndex = playerIndex;
            Gamertag = "Player" + ((int)playerIndex + 1);
            GameDefaults = new GameDefaults();
            Privileges = new GamerPrivileges();
        }

        public static event EventHandler<SignedInEventArgs> SignedIn;

        public static event EventHandler<SignedOutEventArgs> SignedOut;

        public PlayerIndex PlayerIndex { get; private set; }

        public bool IsGuest
        {
            get { return false; }
        }

        public bool IsSignedInToLive
        {
            get { return false; }
        }

        public GameDefaults GameDefaults { get; private set; }

        public GamerPrivileges Privileges { get; private set; }

        public GamerProfile GetProfile()
        {
            return profile;
        }

        // Sign-in changes wait here until GamerServicesComponent's next update raises their events.
        static readonly Queue<EventArgs> pending = new Queue<EventArgs>();

        internal static void SignIn(PlayerIndex playerIndex)
        {
            if (SignedInGamers[playerIndex] != null)
                return;
            SignedInGamer gamer = new SignedInGamer(playerIndex);
            SignedInGamers.Add(gamer);
            pending.Enqueue(new SignedInEventArgs(gamer));
        }

        /// Signs the gamer on that pad out, as the Guide would; the input script's P<n>.SignedOut.
        internal static void SignOut(PlayerIndex playerIndex)
        {
            SignedInGamer gamer = SignedInGamers[playerIndex];
            if (gamer == null)
                return;
            SignedInGamers.Remove(gamer);
            pending.Enqueue(new SignedOutEventArgs(gamer));
        }

        /// Back to the start of a session: only player one signed in, nothing pending; for tests.
        internal static void Reset()
        {
            pending.Clear();
            SignedInGamers.Clear();
            SignedInGamers.Add(new SignedInGamer(PlayerIndex.One));
        }

        internal static void RaisePendingEvents()
        {
            while (pending.Count > 0)
            {
                EventArgs e = pending.Dequeue();
                if (e is SignedInEventArgs)
                {
                    if (SignedIn != null)
                        SignedIn(null, (SignedInEventArgs)e);
                }
                else if (SignedOut != null)
                    SignedOut(null, (SignedOutEventArgs)e);
            }
        }

    }

    public class SignedInGamerCollection : Collection<SignedInGamer>
    {
        internal SignedInGamerCollection()
        {
        }

        public SignedInGamer this[PlayerIndex index]
        {
            get
            {
                foreach (SignedInGamer gamer in this)
                    if (gamer.PlayerIndex == index)
                        return gamer;
                return null;
            }
        }

        protected override void InsertItem(int index, SignedInGamer item)
        {
            // Kept in pad order, as the gamers are listed on the console.
            int at = 0;
            while (at < Count && this[at].PlayerIndex < item.PlayerIndex)
                at++;
            base.InsertItem(at, item);
        }
    }

    public class SignedInEventArgs : EventArgs
    {
        internal SignedInEventArgs(SignedInGamer gamer)
        {
            Gamer = gamer;
        }

        public SignedInGamer Gamer { get; private set; }
    }

    public class SignedOutEventArgs : EventArgs
    {
        internal SignedOutEventArgs(SignedInGamer gamer)
        {
            Gamer = gamer;
        }

        public SignedInGamer Gamer { get; private set; }
    }

    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game)
            : base(game)
        {
        }

        public override void Update(GameTime gameTime)
        {
            SignedInGamer.RaisePendingEvents();
        }
    }

    public static class Guide
    {
        static Guide()
        {
            // Unlike XNA, where SimulateTrialMode starts out false.
            SimulateTrialMode = true;
        }

        // As in XNA, a test may set this; nothing else in the stand-in does, so the game runs as a trial.
        public static bool SimulateTrialMode { get; set; }

        public static bool IsTrialMode
        {
            get { return SimulateTrialMode; }
        }

        public static bool IsVisible
        {
            get { return false; }
        }

        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            // Signs in every pad at once and ignores paneCount and onlineOnly, unlike XNA, which
            // opens the sign-in screen for up to paneCount players; pads that are already signed
            // in are skipped, and the SignedIn events come only on GamerServicesComponent's next
            // update.
            for (int i = 0; i < 4; i++)
                SignedInGamer.SignIn((PlayerIndex)i);
        }

        /// <summary>
        /// Does nothing here, whereas XNA opens the Marketplace screen.
        /// </summary>
        public static void ShowMarketplace(PlayerIndex player)
        {
        }

        public static IAsyncResult BeginShowStorageDeviceSelector(PlayerIndex player, AsyncCallback callback, object state)
        {
            // The callback runs on the calling thread before this method returns, unlike XNA,
            // where the selector finishes later and the callback comes after the call.
            StorageResult result = new StorageResult(state);
            if (callback != null)
                callback(result);
            return result;
        }

        public static StorageDevice EndShowStorageDeviceSelector(IAsyncResult result)
        {
            return ((StorageResult)result).Device;
        }

        // The selector completes at once with the one device.
        class StorageResult : IAsyncResult
        {
            internal StorageResult(object state)
            {
                AsyncState = state;
                Device = new StorageDevice();
            }

            internal StorageDevice Device { get; private set; }

            public object AsyncState { get; private set; }

            public WaitHandle AsyncWaitHandle
            {
                get { return new ManualResetEvent(true); }
            }

            public bool CompletedSynchronously
            {
                get { return true; }
            }

            public bool IsCompleted
            {
                get { return true; }
            }
        }
    }
}
