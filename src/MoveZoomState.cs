/*
 * Groups button flags, zoom and movement values and their default limits as public mutable fields;
 * with no methods, all reads, writes and update order are left to its callers.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

#endregion

namespace Catch_Me_If_You_Can
{
    class MoveZoomState
    {
        // Boolean Checks
        public bool A_Pressed;
        public bool B_Pressed;
        public bool Is_Zoomed;

        // Numeric
        public int Move_Speed;
        public int Image;
        public int Move_Duration;
        public int Move_Amount;
        public float Zoom_Timer;
        public float Scale;
        public float Width;

        // Constants
        public int Duration_Max = 50;
        public int Speed_Dpad = 5;
        public int Speed_LS = 10;
        public float Zoom_Timer_Max = 20;
    }
}
