// Stand-in for the Xbox 360 controller: an SDL virtual game controller made in the game's own
// process, through the SDL2 library that MonoGame has loaded, so MonoGame reports it as a connected
// pad. Tests press its buttons; for a person it follows the keyboard.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework.GamerServices
{
    internal static unsafe class VirtualController
    {
        // SDL_GameControllerButton order, with the keys that stand for each button.
        private static readonly (Buttons Button, Keys[] Keys)[] Layout =
        {
            (Buttons.A, new[] { Keys.A }), (Buttons.B, new[] { Keys.B }), (Buttons.X, new[] { Keys.X }),
            (Buttons.Y, new[] { Keys.Y }), (Buttons.Back, new[] { Keys.Escape, Keys.Back }),
            (Buttons.BigButton, new Keys[0]), (Buttons.Start, new[] { Keys.Enter }),
            (Buttons.LeftStick, new Keys[0]), (Buttons.RightStick, new Keys[0]),
            (Buttons.LeftShoulder, new[] { Keys.L }), (Buttons.RightShoulder, new Keys[0]),
            (Buttons.DPadUp, new[] { Keys.Up }), (Buttons.DPadDown, new[] { Keys.Down }),
            (Buttons.DPadLeft, new[] { Keys.Left }), (Buttons.DPadRight, new[] { Keys.Right })
        };

        private static readonly IntPtr Sdl = (IntPtr)typeof(Game).Assembly.GetType("Sdl").GetField("NativeLibrary").GetValue(null);
        private static int Device = -1;
        private static IntPtr Joystick;

        /// <summary>
        /// Buttons held by a test; a button is down while held here or while its key is down.
        /// </summary>
        internal static readonly HashSet<Buttons> Held = new HashSet<Buttons>();
        internal static float Left_Stick_X;

        private static IntPtr Export(string name)
        {
            return NativeLibrary.GetExport(Sdl, name);
        }

        internal static void Attach()
        {
            if (Device >= 0) return;
            // Type 1 is SDL_JOYSTICK_TYPE_GAMECONTROLLER: 6 axes, 15 buttons, no hats.
            Device = ((delegate* unmanaged<int, int, int, int, int>)Export("SDL_JoystickAttachVirtual"))(1, 6, Layout.Length, 0);
            Joystick = ((delegate* unmanaged<int, IntPtr>)Export("SDL_JoystickOpen"))(Device);
        }

        internal static void Detach()
        {
            if (Device < 0) return;
            ((delegate* unmanaged<IntPtr, void>)Export("SDL_JoystickClose"))(Joystick);
            ((delegate* unmanaged<int, int>)Export("SDL_JoystickDetachVirtual"))(Device);
            Device = -1;
        }

        /// <summary>
        /// Hands the held buttons and keys to SDL; the game sees them once SDL's events are pumped.
        /// </summary>
        internal static void Update()
        {
            if (Device < 0) return;
            KeyboardState keys = Keyboard.GetState();
            for (int i = 0; i < Layout.Length; i++)
            {
                bool down = Held.Contains(Layout[i].Button);
                foreach (Keys key in Layout[i].Keys) down |= keys.IsKeyDown(key);
                ((delegate* unmanaged<IntPtr, int, byte, int>)Export("SDL_JoystickSetVirtualButton"))(Joystick, i, (byte)(down ? 1 : 0));
            }
            ((delegate* unmanaged<IntPtr, int, short, int>)Export("SDL_JoystickSetVirtualAxis"))(Joystick, 0, (short)(Left_Stick_X * short.MaxValue));
        }
    }
}
