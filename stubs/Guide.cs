// Stand-in for the Xbox Guide: message boxes, the sign-in pane, the storage device selector and
// the Marketplace. A box or pane is shown in the window title and on standard output, and is
// answered by presses on a pad.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum MessageBoxIcon
    {
        Warning,
        Alert
    }

    public enum NotificationPosition
    {
        BottomCenter
    }

    public static class Guide
    {
        internal static Game Game;
        private static GuideResult Box;
        private static bool Sign_In_Open;
        private static string Game_Title;
        private static readonly GamePadState[] Last = new GamePadState[4];
        private static readonly HashSet<Buttons>[] Pressed = { new HashSet<Buttons>(), new HashSet<Buttons>(), new HashSet<Buttons>(), new HashSet<Buttons>() };

        /// <summary>
        /// No purchase can happen here, so the game stays a trial; only a test may set it.
        /// </summary>
        public static bool IsTrialMode { get; internal set; } = true;

        public static bool IsVisible
        {
            get { return Box != null || Sign_In_Open; }
        }

        public static NotificationPosition NotificationPosition { get; set; }

        public static IAsyncResult BeginShowMessageBox(PlayerIndex player, string title, string text, IEnumerable<string> buttons, int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            if (IsVisible) throw new InvalidOperationException("The Guide is already visible.");
            Box = new GuideResult(callback, state) { Player = player, Title = title, Text = text, Buttons = buttons.ToList(), Focus = focusButton, Icon = icon };
            Open();
            Show_Box();
            return Box;
        }

        public static int? EndShowMessageBox(IAsyncResult result)
        {
            return ((GuideResult)result).Choice;
        }

        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            if (IsVisible) throw new InvalidOperationException("The Guide is already visible.");
            Sign_In_Open = true;
            Open();
            Show("Sign In", "Press A on a controller to sign in a profile on it, B to close");
        }

        public static void ShowMarketplace(PlayerIndex player)
        {
            // Nothing can be bought here, so the Marketplace has nothing to change.
        }

        /// <summary>
        /// There is one storage device, so the selector completes at once, like a console with
        /// only its hard drive.
        /// </summary>
        public static IAsyncResult BeginShowStorageDeviceSelector(PlayerIndex player, AsyncCallback callback, object state)
        {
            GuideResult result = new GuideResult(callback, state) { Device = new StorageDevice() };
            result.Complete();
            return result;
        }

        public static StorageDevice EndShowStorageDeviceSelector(IAsyncResult result)
        {
            return ((GuideResult)result).Device;
        }

        /// <summary>
        /// Reads the pads for the open box or pane; called each frame by GamerServicesComponent.
        /// </summary>
        internal static void Update()
        {
            for (int i = 0; i < 4; i++)
            {
                Buttons click = Click(i);
                if (Box != null && i == (int)Box.Player)
                {
                    if (click == Buttons.A) Close_Box(Box.Focus);
                    else if (click == Buttons.B) Close_Box(null);
                    else if (click == Buttons.DPadUp && Box.Focus > 0) { Box.Focus--; Show_Box(); }
                    else if (click == Buttons.DPadDown && Box.Focus < Box.Buttons.Count - 1) { Box.Focus++; Show_Box(); }
                }
                else if (Sign_In_Open && click == Buttons.A)
                {
                    Gamer.SignedInGamers[(PlayerIndex)i] = new SignedInGamer(Environment.UserName);
                    Close("Signed in " + Environment.UserName + " on controller " + (i + 1));
                    Sign_In_Open = false;
                }
                else if (Sign_In_Open && click == Buttons.B)
                {
                    Close("Sign In closed");
                    Sign_In_Open = false;
                }
            }
        }

        /// <summary>
        /// A button answers when it is released after a press made while the Guide was open, so
        /// the game never sees the press that answered.
        /// </summary>
        private static Buttons Click(int pad)
        {
            GamePadState now = GamePad.GetState((PlayerIndex)pad);
            Buttons click = 0;
            foreach (Buttons button in new[] { Buttons.A, Buttons.B, Buttons.DPadUp, Buttons.DPadDown })
            {
                if (now.IsButtonDown(button) && Last[pad].IsButtonUp(button)) Pressed[pad].Add(button);
                if (now.IsButtonUp(button) && Pressed[pad].Remove(button)) click = button;
            }
            Last[pad] = now;
            return click;
        }

        /// <summary>
        /// A button already held when the Guide opens is not a fresh press.
        /// </summary>
        private static void Open()
        {
            for (int i = 0; i < 4; i++)
            {
                Last[i] = GamePad.GetState((PlayerIndex)i);
                Pressed[i].Clear();
            }
            if (Game != null) Game_Title = Game.Window.Title;
        }

        private static void Show_Box()
        {
            Show(Box.Title, Box.Text + " (" + Box.Icon + ") " + string.Join(" ", Box.Buttons.Select((b, i) => i == Box.Focus ? "[> " + b + "]" : "[" + b + "]")));
        }

        private static void Show(string title, string text)
        {
            Console.WriteLine("Guide: " + title + ": " + text);
            if (Game != null) Game.Window.Title = title + ": " + text;
        }

        private static void Close_Box(int? choice)
        {
            GuideResult box = Box;
            Box = null;
            box.Choice = choice;
            Close("Message box closed: " + (choice == null ? "cancelled" : box.Buttons[choice.Value]));
            box.Complete();
        }

        private static void Close(string line)
        {
            Console.WriteLine("Guide: " + line);
            if (Game != null) Game.Window.Title = Game_Title;
        }

        private class GuideResult : IAsyncResult
        {
            private readonly AsyncCallback Callback;
            private readonly ManualResetEvent Done = new ManualResetEvent(false);
            public PlayerIndex Player;
            public string Title;
            public string Text;
            public List<string> Buttons;
            public int Focus;
            public MessageBoxIcon Icon;
            public int? Choice;
            public StorageDevice Device;

            public GuideResult(AsyncCallback callback, object state)
            {
                Callback = callback;
                AsyncState = state;
            }

            public object AsyncState { get; }
            public WaitHandle AsyncWaitHandle { get { return Done; } }
            public bool CompletedSynchronously { get { return Device != null; } }
            public bool IsCompleted { get; private set; }

            public void Complete()
            {
                IsCompleted = true;
                Done.Set();
                if (Callback != null) Callback(this);
            }
        }
    }
}
