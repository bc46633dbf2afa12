/*
 * Field-only state holders for a toggleable tile, a background building, a pending message box, a
 * horizontal move paired with a jump flag, and the runner's movement state. None has behaviour
 * beyond constructors that copy their arguments, so whatever code owns an instance reads and
 * changes its values directly.
 */
using System;
using System.Collections.Generic;
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace Catch_Me_If_You_Can
{
    class Tile
    {
        #region Properties
        /// <summary>
        /// These three flags are independent, and nothing here keeps them consistent with each
        /// other or with Type.
        /// </summary>
        public bool Off_To_On = false;
        public bool Is_Toggled = false;
        public bool Is_Toggle = false;
        public float Toggle_Counter_Max = 15.0f;
        public float Toggle_Counter = 0.0f;
        public Vector2 Position;
        public tile_type Type;
        public Texture2D Image;
        #endregion
    }
    class building
    {
        /// <summary>
        /// The int x is stored into the float X field, and back replaces the field's false default.
        /// </summary>
        public building(int x, bool back, int offset)
        {
            Back = back;
            X = x;
            Offset = offset;
        }

        public bool Back = false;
        public float X;
        public int Offset;
    }
    class error
    {
        public PlayerIndex Player = PlayerIndex.One;
        public bool Requested = false;
        public bool Show = false;
        public bool Warned = false;
        public bool No_Load = false;
        /// <summary>
        /// Holds the handle of an asynchronous call so its completion can be checked and its result
        /// collected later.
        /// </summary>
        public IAsyncResult Result;
        public string Title;
        public string Text;
        public List<string> Buttons;
        public Microsoft.Xna.Framework.GamerServices.MessageBoxIcon Alert;
    }
    class action
    {
        public int X;
        public bool Jump;
        public action(int x, bool jump)
        {
            X = x;
            Jump = jump;
        }
    }
    class Runner
    {
        #region Properties
        public bool Is_Hit = false;
        public bool Is_Jumping = false;
        public bool Is_Vaulting = false;
        public bool Is_Rolling = false;
        public bool Is_Sliding = false;
        public bool Is_TakeDown = false;
        public bool Ok_To_Vault = false;
        public bool Ok_To_Duck = false;
        public int Hit_Counter_Max = 60;
        public int Vault_Counter = 0;
        public int Roll_Counter = 0;
        public int Slide_Counter = 0;
        public int Frame = 0;
        public int Frame_Counter = 0;
        public int TakeDown_Phase = 0;
        public int Hit_Counter = 0;
        public int Vault_Tile;
        public int Duck_Tile;
        public float Gravity = 1.0f;
        /// <summary>
        /// Every runner starts at (192, 552) until its owner moves it, and Draw_Position stays at
        /// zero until it is set.
        /// </summary>
        public Vector2 Position = new Vector2(192f, 552f);
        public Vector2 Draw_Position;
        /// <summary>
        /// Each pose has its own box, and nothing here selects which one applies.
        /// </summary>
        public BoundingBox Box_Run;
        public BoundingBox Box_Jump;
        public BoundingBox Box_Vault;
        public BoundingBox Box_Roll;
        public BoundingBox Box_Slide;
        #endregion
    }
}
