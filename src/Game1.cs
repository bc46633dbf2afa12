/*
 * Runs a side-scrolling chase game: Update steps one screen state (Load, Splash, Title, MIROVIA
 * gallery, Help, Play), Draw paints it, and FadeScreen switches states at full black and runs the
 * new state's setup. Each level comes from two textures, one laying out tiles and one scripting
 * the computer runner's jumps and slides; the player's runner wins by closing to within
 * Take_Down_X of it while the shared offset X scrolls the level left. Progress is one level number
 * in an XML save file, read through the Guide storage selector after sign-in and written when a
 * frame countdown ends. Message boxes, sign-in checks and that countdown hold back normal input
 * until done.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using System.IO;
using System.Xml.Serialization;

namespace Catch_Me_If_You_Can
{
    /// <summary>
    /// All game state lives in fields shared by every method. Update and Draw both branch on State,
    /// so a new screen needs a branch in each, and FadeScreen runs its setup if it has one.
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        private GraphicsDeviceManager graphics;
        private SpriteBatch spriteBatch;

        /// <summary>
        /// Reread at the start of each navigation method, from Primary_Pad or, on the press-start
        /// screen, from each pad in turn, so a value from an earlier frame is never used for a
        /// decision.
        /// </summary>
        private GamePadState Control;
        /// <summary>
        /// Starting at Load makes the first updates run Load() while Draw shows LOADING.
        /// TargetState holds the screen FadeTo asked for until FadeScreen copies it into State at
        /// full black.
        /// </summary>
        private state State = state.Load;
        private state TargetState;

        private SpriteFont Font;

        /// <summary>
        /// When true, pressing Start begins sign-in and save loading through Check_Profile; when
        /// false, Title_Nav marks the player signed in and loaded at once and Check_Profile skips
        /// every profile check.
        /// </summary>
        private bool Uses_Data = true;
        /// <summary>
        /// The title menu takes input and is drawn only when this and Signed_In are both true and
        /// no save countdown is running.
        /// </summary>
        private bool DataLoaded = false;
        private bool Signed_In = false;

        private StorageDevice storagedevice;
        /// <summary>
        /// Handle of the storage selector started in LoadData; SaveData reads its IsCompleted
        /// before it opens the storage device.
        /// </summary>
        private IAsyncResult iasyncresult;
        private FileStream filestream;
        private StorageContainer container;
        private Game1.SaveGameData savegamedata = new Game1.SaveGameData();
        /// <summary>
        /// True once the selector has been started, not once a device came back; LoadData clears it
        /// on any failure so that its next call opens the selector again.
        /// </summary>
        private bool StorageDeviceSelected = false;
        /// <summary>
        /// Used both as the storage container name and, with ".sav" added, as the file name inside
        /// it.
        /// </summary>
        private string File_Name = "Catch_Me_Save";
        /// <summary>
        /// Frames left before a save. Set to 30, Update counts it down and calls SaveData on the
        /// update that sees 1, so the write comes on the 30th update; while it is above zero Update
        /// skips navigation, FadeScreen holds, and Draw shows SAVING.
        /// </summary>
        private int SaveGameRequested = 0;

        private string Primary_Player_Name;
        /// <summary>
        /// Pending Guide message box. While its Show flag is set Update runs only Error_Show, which
        /// later reads Title and Text to decide what the chosen button does.
        /// </summary>
        private error Error = new error();

        /// <summary>
        /// The XACT "Music" category. The title's B toggle sets its volume to 0 or 1; the cue
        /// itself keeps running.
        /// </summary>
        private AudioCategory Volume;
        private AudioEngine MyAudioEngine;
        private WaveBank MyWaveBank;
        private SoundBank MySoundBank;
        /// <summary>
        /// Every cue here is fetched again from the sound bank after it is stopped, since an XACT
        /// cue can be played once; keeping a fresh cue in the field lets Play, IsPlaying or Stop be
        /// called on it later.
        /// </summary>
        private Cue Music;
        private Cue SlideFX;
        private Cue VO_Lose;
        private Cue VO_Tutorial;
        private Cue VO_Intro;
        /// <summary>
        /// Index into Playlist of the next track Play_Music starts; Playlist is a shuffled copy of
        /// the names in Tracks made by Create_Playlist.
        /// </summary>
        private int Track = 0;
        private List<string> Playlist;
        private string[] Tracks = new string[3] { "track0", "track1", "track2" };

        private Texture2D image_title;
        private Texture2D image_help;
        private Texture2D image_box;
        private Texture2D image_control_lb;

        private Texture2D image_mirovia_bar;
        private Texture2D image_mirovia_back;
        private Texture2D image_mirovia_arrow;
        private Texture2D image_mirovia_controls;
        private Texture2D image_mirovia_logo;
        private Texture2D image_mirovia_coin;
        /// <summary>
        /// image_covers and Titles both hold 28 entries in the same order; MIROVIA.Image indexes
        /// both, so a cover added to one needs its entry in the other.
        /// </summary>
        private Texture2D[] image_covers = new Texture2D[28];
        private string[] Titles = new string[28] { "A Killer's Dream", "Crisis Nuclear Holocaust", "Mirror", "Advanced Rock Paper Scissors", "Arrow Run", "Bed Time Nursery Rhymes", "Blow", "Cassie's Corner", "Drop Zone", "Head Shot", "Head Shot 2", "Johnny's Minefield", "Johnny's Skydiving Lessons", "Reef Rave", "The Drinking Game", "The Headsman", "Wacky Water Fun", "War: The Card Game Advanced", "Who Did I Date Last Night?", "Don't Be Nervous Talking To Girls", "Hotel Danger", "Boom Chick Chick", "Mind Warp", "Murder On Snake Road", "Asylum", "Hockey Fights", "Toad Man's Bizarre Quest","Catch Me If You Can" };
        /// <summary>
        /// State of the cover carousel on the MIROVIA screen: selected index, slide progress, zoom
        /// timer and its own button latches.
        /// </summary>
        private MoveZoomState MIROVIA = new MoveZoomState();

        private Texture2D image_control_a;
        private Texture2D image_control_b;
        private Texture2D image_control_x;
        private Texture2D image_control_y;
        private Texture2D image_control_back;
        private Texture2D image_menu_pointer;

        /// <summary>
        /// Each latch is set when a press is acted on and cleared when the button reads as
        /// released, so holding a button acts once. Help_Nav sets Back_Pressed and B_Pressed so the
        /// press that leaves help is not read again by the title menu.
        /// </summary>
        private Boolean Back_Pressed;
        private Boolean Start_Pressed;
        private Boolean LB_Pressed;
        private Boolean A_Pressed;
        private Boolean B_Pressed;
        private Boolean X_Pressed;
        private Boolean Y_Pressed;
        private Boolean Move_Pressed;

        /// <summary>
        /// True while the title waits for Start on any pad; false once a pad is chosen and the menu
        /// or sign-in flow is active.
        /// </summary>
        private Boolean Press_Start = true;
        private Boolean Music_Is_On = true;
        private Boolean Pause = false;
        /// <summary>
        /// Marks a pause caused by the Guide opening. Update unpauses by itself only in that case,
        /// and Play_Draw hides the PAUSE banner for it.
        /// </summary>
        private Boolean Guide_Paused = false;
        private Boolean Menu_Short = true;

        /// <summary>
        /// Index of the pad that pressed Start on the title; later input, sign-in checks, message
        /// boxes and the storage selector all use this one pad.
        /// </summary>
        private int Primary_Pad;
        /// <summary>
        /// Alpha of the black overlay, 0 to 255. FadeTarget is 255 while fading out to a new state
        /// and 0 otherwise; navigation waits until both are 0.
        /// </summary>
        private int Fade = 0;
        private int FadeTarget = 0;
        /// <summary>
        /// Updates to wait before the bulk content load, counted down by Load(), which gives Draw
        /// frames to put LOADING on screen before the loads block.
        /// </summary>
        private int Load_Wait = 3;
        /// <summary>
        /// Updates spent on the splash screen; it plays the logo cue on the first and fades to the
        /// title on the 120th.
        /// </summary>
        private int Splash_Counter;

        private Color Text_Color = Color.White;
        /// <summary>
        /// Selected row of the long menu; Init_Title and the Start press reset it to 0. Menu_Items
        /// feeds Draw_Main_Menu_Long, and the short menu draws its own labels.
        /// </summary>
        private int Menu_Selection;
        private string[] Menu_Items = new string[5] { "Play", "How To Play", "Music", "Bluefin Studio", "Unlock Full Game" };
        /// <summary>
        /// Grows by 0.1 a title update and drives the sine pulse of the PRESS START text and menu
        /// pointer. Coin is the logo coin's angle in degrees, stepped once per update on the splash
        /// and MIROVIA screens.
        /// </summary>
        private float Pulse = 0;
        private float Coin = 0;

        /// <summary>
        /// True while the view rewinds to the level start after a loss; Play_Nav then eases X back
        /// to 0 instead of running the level.
        /// </summary>
        private bool Try_Again;
        /// <summary>
        /// False until A is pressed on the level's start screen; until then the runners stand still
        /// and the LEVEL label shows.
        /// </summary>
        private bool Begin = false;
        /// <summary>
        /// Flash cycles 0 to Flash_Max-1 while a runner is hit, and Level_Draw tints Flash_Tile red
        /// in the first half of each cycle. Flash_Tile is -1 when no tile caused the hit.
        /// </summary>
        private int Flash = 0;
        private int Flash_Max = 8;
        private int Flash_Tile = -1;
        /// <summary>
        /// Number of the level last started, 0 before any. Init_Level raises it by one before
        /// building, and it is the only value kept in the save file.
        /// </summary>
        private int Level = 0;
        /// <summary>
        /// In trial mode the game stops at the end of this level and offers the full-game unlock
        /// instead of the next level.
        /// </summary>
        private int Trial_Level = 7;
        /// <summary>
        /// Beating this level resets progress to 0 and returns to the title; it also equals the
        /// last index of image_level and image_AI.
        /// </summary>
        private int Final_Level = 30;
        /// <summary>
        /// Level scroll offset, 0 at the start and falling by 3 each running frame. It is added to
        /// tile x for drawing and collision, to the level 1 signs, and, scaled by 0.8 and 0.9, to
        /// the buildings for parallax.
        /// </summary>
        private float X = 0;

        private Texture2D[] image_man_run = new Texture2D[10];
        private Texture2D image_tile_regular;
        private Texture2D image_man_jump;
        private Texture2D image_man_vault;
        private Texture2D image_man_roll;
        private Texture2D image_man_slide;
        private Texture2D image_vault_a;
        private Texture2D image_building;
        private Texture2D image_tile_vault;
        private Texture2D image_man_stand1;
        private Texture2D image_man_stand2;
        private Texture2D image_man_lunge;
        private Texture2D image_man_caught1;
        private Texture2D image_man_caught2;
        private Texture2D image_a_jump;
        private Texture2D image_b_duck;
        private Texture2D image_tile_duck;
        private Texture2D image_duck_b;
        private Texture2D image_you;

        /// <summary>
        /// Two runners: index 0 is moved by the pad, index 1 by the AI_Action script. Both are
        /// replaced with new Runner objects at every Init_Level.
        /// </summary>
        private Runner[] Man = new Runner[2];

        /// <summary>
        /// Rebuilt per level by Level_Build. Vault_Tile, Duck_Tile and Flash_Tile hold indices into
        /// this list, so they are valid only for the list that set them.
        /// </summary>
        private List<Tile> Tile;
        /// <summary>
        /// Scratch boxes rebuilt for each tile and runner test in Man_Detect_Tile rather than
        /// stored per tile.
        /// </summary>
        private BoundingBox Box_Tile;
        private BoundingBox Box_Man_Feet;

        private string Tutorial_Text;
        /// <summary>
        /// Index of the next AI_Action the computer runner has not yet acted on; Play_Nav advances
        /// it by at most one per frame.
        /// </summary>
        private int Action_Number;
        /// <summary>
        /// Pixels per frame the computer runner moves left toward the player; Level_Build derives
        /// it from the level width.
        /// </summary>
        private float AI_Speed;
        /// <summary>
        /// When the player's runner gets within this many pixels of the computer runner, the
        /// takedown starts; pad input stops 20 pixels before that.
        /// </summary>
        private float Take_Down_X;
        /// <summary>
        /// Scroll speed after the takedown lands: starts at 3 and falls by 0.05 a frame to 0, when
        /// the level-end prompt appears and A is read.
        /// </summary>
        private float Slow;
        /// <summary>
        /// Scripted moves for the computer runner, sorted by Level_Build so that columns nearer the
        /// level start come first.
        /// </summary>
        private List<action> AI_Action;
        /// <summary>
        /// Background buildings, shared by the title screen and the level; Init_Title and
        /// Level_Build each replace the whole list.
        /// </summary>
        private List<building> Building;

        /// <summary>
        /// 31 textures so that the index equals the level number 1 to 30; Level_Build is only
        /// reached after Init_Level has raised Level to at least 1.
        /// </summary>
        private Texture2D[] image_level = new Texture2D[31];
        private Texture2D[] image_AI = new Texture2D[31];
        private float Peak_Gravity = 0;

        /// <summary>
        /// Asks for a 1280x720 back buffer, the size every fixed coordinate in the drawing code
        /// assumes, and adds the GamerServicesComponent that the Guide and SignedInGamers calls
        /// rely on.
        /// </summary>
        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;
            Content.RootDirectory = "Content";
            Components.Add(new Microsoft.Xna.Framework.GamerServices.GamerServicesComponent(this));
        }

        protected override void Initialize()
        {
            // Loads the XACT engine, wave bank and sound bank from the content folder and fetches
            // the first cues, so that every cue field is non-null before Pause_Game, Man_Init_Boom
            // or Stop_Slide_FX call members on it.
            MyAudioEngine = new AudioEngine("Content\\audio.xgs");
            MyWaveBank = new WaveBank(MyAudioEngine, "Content\\Wave Bank.xwb");
            MySoundBank = new SoundBank(MyAudioEngine, "Content\\Sound Bank.xsb");
            Volume = MyAudioEngine.GetCategory("Music");
            // Only fetched, not played; Play_Music sees it is not playing and replaces it with the
            // first playlist track once the title is reached.
            Music = MySoundBank.GetCue("track0");
            SlideFX = MySoundBank.GetCue("slide");
            VO_Lose = MySoundBank.GetCue("lose1");
            VO_Tutorial = MySoundBank.GetCue("tutorial1");
            VO_Intro = MySoundBank.GetCue("titlescreen");
            base.Initialize();
        }

        /// <summary>
        /// Only the font is loaded here because Draw needs it for the LOADING text in the Load
        /// state; the other textures are loaded later by Load().
        /// </summary>
        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);
            Font = Content.Load<SpriteFont>("Font");
        }

        protected override void UnloadContent()
        {

        }

        /// <summary>
        /// Each update either serves a message box, counts down a save, or, once no fade is
        /// running, checks the profile and runs the current screen's navigation. Music, coin spin,
        /// Guide pausing and the audio engine are updated whatever happened above.
        /// </summary>
        protected override void Update(GameTime gameTime)
        {
            if (Error.Show) Error_Show();
            if (!Error.Show && !Guide.IsVisible)
            {
                // While the countdown runs nothing else in this block runs, so no input or profile
                // check can happen between a save request and its write.
                if (SaveGameRequested > 0)
                {
                    if (SaveGameRequested == 1) SaveData();
                    SaveGameRequested--;
                }
                else
                {
                    // No navigation while fading in either direction, so input cannot start a
                    // second state change mid-fade.
                    if (Fade == 0 && FadeTarget == 0)
                    {
                        // Runs before the screen logic so that a lost profile or storage device
                        // raises its message before any input is acted on.
                        Check_Profile();
                        if (State == state.Load) Load();
                        else if (State == state.Splash) Splash_Nav();
                        else if (State == state.Title) Title_Nav();
                        else if (State == state.MIROVIA) MIROVIA_Nav();
                        else if (State == state.Help) Help_Nav();
                        else Play_Nav();
                    }
                }
            }
            // Play_Music needs Playlist, which Init_Title builds; the first state after Splash is
            // Title, so the list exists before this line first runs.
            if (State != state.Load && State != state.Splash) Play_Music();

            if (State == state.Splash || State == state.MIROVIA)
            {
                Coin++;
                if (Coin == 360) Coin = 0;
            }

            // Opening the Guide mid-level pauses the game and marks the pause as Guide-made, so
            // the next line resumes it when the Guide closes and a pause made with Start is left
            // alone.
            if (Guide.IsVisible && State == state.Play && !Pause)
            {
                Guide_Paused = true;
                Pause_Game();
            }
            if (!Guide.IsVisible && State == state.Play && Pause && Guide_Paused) UnPause_Game();

            // The XACT engine must be updated every frame for cues to advance and stop.
            MyAudioEngine.Update();
            base.Update(gameTime);
        }

        /// <summary>
        /// Clears to white, draws the current screen, then the SAVING and LOADING bars, and finally
        /// the black fade overlay so that the fade covers everything.
        /// </summary>
        protected override void Draw(GameTime gameTime)
        {
            base.GraphicsDevice.Clear(Color.White);
            spriteBatch.Begin();
            // Before Load() finishes only the font exists, so this state draws text alone.
            if (State == state.Load) spriteBatch.DrawString(Font, "LOADING", new Vector2(640, 360), Color.Black, 0, new Vector2(Font.MeasureString("LOADING").X / 2, Font.MeasureString("0").Y / 2), 0.75f, SpriteEffects.None, 0);
            else if (State == state.Title) Title_Draw();
            else if (State == state.Splash) Splash_Draw();
            else if (State == state.MIROVIA) MIROVIA_Draw();
            else if (State == state.Help) Help_Draw();
            else Play_Draw();

            if (Uses_Data)
            {
                // Shown for the whole save countdown, when navigation is blocked.
                if (SaveGameRequested > 0)
                {
                    spriteBatch.Draw(image_mirovia_bar, new Vector2(640, 360), null, Color.White, 0f, new Vector2(image_mirovia_bar.Width / 2, image_mirovia_bar.Height / 2), 1f, SpriteEffects.None, 0);
                    spriteBatch.DrawString(Font, "SAVING", new Vector2(640, 360), Color.White, 0, new Vector2(Font.MeasureString("SAVING").X / 2, Font.MeasureString("0").Y / 2), 1f, SpriteEffects.None, 0);
                }
                // Shown between pressing Start and the save data being read; hidden while No_Load
                // is set after a removed memory unit, since that pass reads no file.
                if (Signed_In && !Press_Start && !DataLoaded && !Error.No_Load)
                {
                    spriteBatch.Draw(image_mirovia_bar, new Vector2(640, 360), null, Color.White, 0f, new Vector2(image_mirovia_bar.Width / 2, image_mirovia_bar.Height / 2), 1f, SpriteEffects.None, 0);
                    spriteBatch.DrawString(Font, "LOADING", new Vector2(640, 360), Color.White, 0, new Vector2(Font.MeasureString("LOADING").X / 2, Font.MeasureString("0").Y / 2), 1f, SpriteEffects.None, 0);
                }
            }

            // The fade advances once per drawn frame, so a state switch and its setup (Init_Title,
            // MIROVIA_Init, Init_Level) run inside Draw, not Update.
            FadeScreen();
            if (Fade > 0) spriteBatch.Draw(image_box, new Rectangle(0, 0, 1280, 720), new Color(0, 0, 0, Fade));
            spriteBatch.End();
            base.Draw(gameTime);
        }

        /// <summary>
        /// Counts Load_Wait down once per update and, on the update it reaches 0, loads every
        /// texture, then starts the fade to the splash screen. With Load_Wait at 3 the load happens
        /// on the third update.
        /// </summary>
        private void Load()
        {
            if (Load_Wait > 0) Load_Wait--;
            if (Load_Wait == 0)
            {
                image_title = Content.Load<Texture2D>("title");
                image_help = Content.Load<Texture2D>("help");
                image_box = Content.Load<Texture2D>("box");
                image_control_a = Content.Load<Texture2D>("control_a");
                image_control_b = Content.Load<Texture2D>("control_b");
                image_control_x = Content.Load<Texture2D>("control_x");
                image_control_y = Content.Load<Texture2D>("control_y");
                image_control_lb = Content.Load<Texture2D>("control_lb");
                image_control_back = Content.Load<Texture2D>("back");
                image_menu_pointer = Content.Load<Texture2D>("menu_pointer");

                image_mirovia_bar = Content.Load<Texture2D>("MIROVIA/mirovia_bar");
                image_mirovia_back = Content.Load<Texture2D>("MIROVIA/mirovia_back");
                image_mirovia_arrow = Content.Load<Texture2D>("MIROVIA/mirovia_arrow");
                image_mirovia_controls = Content.Load<Texture2D>("MIROVIA/mirovia_controls");
                image_mirovia_coin = Content.Load<Texture2D>("MIROVIA/mirovia_coin");
                image_mirovia_logo = Content.Load<Texture2D>("MIROVIA/mirovia_logo");
                // Cover assets are named "cover (0)" up to "cover (27)", one per slot in
                // image_covers.
                for (int i = 0; i < image_covers.Length; i++) image_covers[i] = Content.Load<Texture2D>("MIROVIA/cover (" + i + ")");

                for (int i = 0; i < image_level.Length; i++) image_level[i] = Content.Load<Texture2D>("levels/level" + i);
                for (int i = 0; i < image_AI.Length; i++) image_AI[i] = Content.Load<Texture2D>("levels/ai" + i);
                image_you = Content.Load<Texture2D>("this_is_you");
                image_b_duck = Content.Load<Texture2D>("b_duck");
                image_a_jump = Content.Load<Texture2D>("a_jump");
                image_tile_duck = Content.Load<Texture2D>("tile_duck");
                image_tile_regular = Content.Load<Texture2D>("tile_regular");
                image_tile_vault = Content.Load<Texture2D>("tile_vault");
                image_man_jump = Content.Load<Texture2D>("man_jump");
                image_man_vault = Content.Load<Texture2D>("man_vault");
                image_man_roll = Content.Load<Texture2D>("man_roll");
                image_man_slide = Content.Load<Texture2D>("man_slide");
                image_man_stand1 = Content.Load<Texture2D>("man_stand1");
                image_man_stand2 = Content.Load<Texture2D>("man_stand2");
                image_man_lunge = Content.Load<Texture2D>("man_lunge");
                image_man_caught1 = Content.Load<Texture2D>("man_caught1");
                image_man_caught2 = Content.Load<Texture2D>("man_caught2");
                for (int i = 0; i < image_man_run.Length; i++) image_man_run[i] = Content.Load<Texture2D>("man_run" + i);
                image_vault_a = Content.Load<Texture2D>("vault_a");
                image_duck_b = Content.Load<Texture2D>("duck_b");
                image_building = Content.Load<Texture2D>("building");

                // FadeTo sets FadeTarget, so Update stops calling Load() on the next frames; State
                // itself changes when the fade reaches black.
                Init_Game();
                FadeTo(state.Splash);
            }
        }


        private void Init_Game()
        {
            Guide.NotificationPosition = NotificationPosition.BottomCenter;
        }


        /// <summary>
        /// Runs at full black each time the title is entered: resumes music paused in a level,
        /// restarts the intro voice from a fresh cue, reshuffles the playlist, resets the menu row
        /// and scatters 10 title buildings.
        /// </summary>
        private void Init_Title()
        {
            // Quitting a paused level through the QUIT GAME box leaves the music paused; resuming
            // here restarts it on the title.
            if (Music.IsPaused) Music.Resume();
            VO_Intro.Stop(AudioStopOptions.Immediate);
            VO_Intro = MySoundBank.GetCue("titlescreen");
            VO_Intro.Play();

            Create_Playlist();

            Menu_Selection = 0;

            Building = new List<building>();
            for (int i = 0; i < 10; i++)
            {
                // A random coin flip decides front or back: front buildings get a vertical offset
                // drawn with bounds 0 and 100, back ones 0 and 75, and both a random x across the
                // screen.
                if (MyMath.GetRandomInteger(0, 1) == 0) Building.Add(new building(MyMath.GetRandomInteger(0, 1280), false, MyMath.GetRandomInteger(0, 100)));
                else Building.Add(new building(MyMath.GetRandomInteger(0, 1280), true, MyMath.GetRandomInteger(0, 75)));
            }

            State = state.Title;
        }


        /// <summary>
        /// Sets up the runners for a new level or for a retry. A retry (try_again true) keeps the
        /// level, scroll and tiles but resets toggles, and sets Try_Again so Play_Nav rewinds X to
        /// 0; a new level raises Level, rebuilds tiles and script, and restarts the scroll.
        /// </summary>
        private void Init_Level(bool try_again)
        {
            for (int i = 0; i < Man.Length; i++)
            {
                // New Runner objects clear every pose flag, counter and hit state from the last
                // attempt; each starts on a random run frame so the two runners are not in step.
                Man[i] = new Runner();
                Man[i].Frame = MyMath.GetRandomInteger(0, image_man_run.Length - 1);
            }

            // The computer runner starts at x 640, ahead of the player; Draw_Position is copied so
            // neither sprite slides in from an old position.
            Man[1].Position.X = 640;
            
            Man[0].Draw_Position = Man[0].Position;
            Man[1].Draw_Position = Man[1].Position;

            // The script restarts from its first move and no tile is flagged red, for retries as
            // well as new levels.
            Action_Number = 0;
            Flash_Tile = -1;

            if (!try_again)
            {
                Begin = false;
                Pause = false;
                Guide_Paused = false;
                
                // X is only reset for a new level; for a retry Play_Nav eases it back to 0 from
                // where the loss happened.
                X = 0;

                Level++;
                Level_Build(Level);
            }
            // Toggled tiles return to their starting state, so both runners meet the same layout
            // on every attempt.
            for (int i = 0; i < Tile.Count; i++) Tile[i].Is_Toggled = false;

            Try_Again = try_again;

            // Slow is reset to 3 so that the end-of-level deceleration starts from the full scroll
            // speed.
            Slow = 3;

            // Levels 1 to 3 play their own tutorial voice, kept in VO_Tutorial so it can be paused
            // or stopped; later levels play a random stage-start cue directly.
            if (Level == 1) { VO_Tutorial = MySoundBank.GetCue("tutorial1"); VO_Tutorial.Play(); }
            else if (Level == 2) { VO_Tutorial = MySoundBank.GetCue("tutorial2"); VO_Tutorial.Play(); }
            else if (Level == 3) { VO_Tutorial = MySoundBank.GetCue("tutorial3"); VO_Tutorial.Play(); }
            else MySoundBank.PlayCue("stagestart" + MyMath.GetRandomInteger(1,17));
        }


        /// <summary>
        /// Reads the tile texture and AI texture for the current Level pixel by pixel, making one
        /// Tile per non-white pixel of the first and one action per non-white pixel of the second,
        /// then sets the AI speed and scatters buildings across the level's width. Both textures
        /// are indexed with the tile texture's width, so they need the same size.
        /// </summary>
        private void Level_Build(int level)
        {
            // size is the pixel count of the tile texture; id and id_AI hold row-major pixels, so
            // pixel (i, j) is at i + j * width.
            int size = image_level[Level].Width * image_level[Level].Height;
            Color[] id = new Color[size];
            Color[] id_AI = new Color[size];
            image_level[Level].GetData<Color>(id);
            image_AI[Level].GetData<Color>(id_AI);

            Tile = new List<Tile>();
            AI_Action = new List<action>();
            for (int j = 0; j < image_level[Level].Height; j++)
            {
                for (int i = 0; i < image_level[Level].Width; i++)
                {
                    if (id[i + j * image_level[Level].Width] != Color.White)
                    {
                        Tile.Add(new Tile());
                        // Each pixel becomes a 32x32 tile offset by 128 from the left and 72 from
                        // the top; pixel (2, 10) gives a tile at (192, 392).
                        Tile[Tile.Count - 1].Position = new Vector2(i * 32 + 128, j * 32 + 72);
                        
                        // Every tile type has three colors: one for a fixed tile, one for a toggle
                        // tile with Off_To_On true, one for a toggle tile with it false. Duck
                        // tiles use the duck texture, regular and kill tiles share the regular
                        // texture, and vault tiles use the vault texture.
                        if (id[i + j * image_level[Level].Width] == new Color(0, 128, 0) || id[i + j * image_level[Level].Width] == new Color(64, 0, 128) || id[i + j * image_level[Level].Width] == new Color(64, 128, 64))
                        {
                            Tile[Tile.Count - 1].Type = tile_type.Duck;
                            Tile[Tile.Count - 1].Image = image_tile_duck;
                            if (id[i + j * image_level[Level].Width] == new Color(64, 0, 128) || id[i + j * image_level[Level].Width] == new Color(64, 128, 64)) Tile[Tile.Count - 1].Is_Toggle = true;
                            if (id[i + j * image_level[Level].Width] == new Color(64, 0, 128)) Tile[Tile.Count - 1].Off_To_On = true;
                            if (id[i + j * image_level[Level].Width] == new Color(64, 128, 64)) Tile[Tile.Count - 1].Off_To_On = false;
                        }

                        else if (id[i + j * image_level[Level].Width] == new Color(0, 0, 0) || id[i + j * image_level[Level].Width] == new Color(0, 0, 255) || id[i + j * image_level[Level].Width] == new Color(255, 255, 0))
                        {
                            Tile[Tile.Count - 1].Type = tile_type.Regular;
                            Tile[Tile.Count - 1].Image = image_tile_regular;
                            if (id[i + j * image_level[Level].Width] == new Color(0, 0, 255) || id[i + j * image_level[Level].Width] == new Color(255, 255, 0)) Tile[Tile.Count - 1].Is_Toggle = true;
                            if (id[i + j * image_level[Level].Width] == new Color(0, 0, 255)) Tile[Tile.Count - 1].Off_To_On = true;
                            if (id[i + j * image_level[Level].Width] == new Color(255, 255, 0)) Tile[Tile.Count - 1].Off_To_On = false;
                        }
                        
                        else if (id[i + j * image_level[Level].Width] == new Color(255, 0, 0) || id[i + j * image_level[Level].Width] == new Color(128, 128, 255) || id[i + j * image_level[Level].Width] == new Color(255, 128, 128))
                        {
                            Tile[Tile.Count - 1].Type = tile_type.Kill;
                            Tile[Tile.Count - 1].Image = image_tile_regular;
                            if (id[i + j * image_level[Level].Width] == new Color(128, 128, 255) || id[i + j * image_level[Level].Width] == new Color(255, 128, 128)) Tile[Tile.Count - 1].Is_Toggle = true;
                            if (id[i + j * image_level[Level].Width] == new Color(128, 128, 255)) Tile[Tile.Count - 1].Off_To_On = true;
                            if (id[i + j * image_level[Level].Width] == new Color(255, 128, 128)) Tile[Tile.Count - 1].Off_To_On = false;
                        }
                        
                        else if (id[i + j * image_level[Level].Width] == new Color(0, 255, 0) || id[i + j * image_level[Level].Width] == new Color(128, 0, 255) || id[i + j * image_level[Level].Width] == new Color(128, 255, 128))
                        {
                            Tile[Tile.Count - 1].Type = tile_type.Vault;
                            Tile[Tile.Count - 1].Image = image_tile_vault;
                            if (id[i + j * image_level[Level].Width] == new Color(128, 0, 255) || id[i + j * image_level[Level].Width] == new Color(128, 255, 128)) Tile[Tile.Count - 1].Is_Toggle = true;
                            if (id[i + j * image_level[Level].Width] == new Color(128, 0, 255)) Tile[Tile.Count - 1].Off_To_On = true;
                            if (id[i + j * image_level[Level].Width] == new Color(128, 255, 128)) Tile[Tile.Count - 1].Off_To_On = false;
                        }
                    }

                    // AI script pixels: Blue, Cyan, Magenta and Yellow make a jump with offsets
                    // 16, 24, 0 and 24; RGB 255,128,0 makes a slide with offset 0. The row a pixel
                    // sits on does not matter, only its column.
                    if (id_AI[i + j * image_level[Level].Width] != Color.White)
                    {
                        if (id_AI[i + j * image_level[Level].Width] == Color.Blue)
                        {
                            // The stored X is -(column*32) - offset. Play_Nav fires the action
                            // once X drops below that minus 128 plus the runner's x, meaning the
                            // column's screen x has fallen more than the offset behind the
                            // computer runner's x.
                            AI_Action.Add(new action(-i * 32 - 16, true));
                        }
                        else if (id_AI[i + j * image_level[Level].Width] == Color.Cyan)
                        {
                            AI_Action.Add(new action(-i * 32 - 24, true));
                        }
                        else if (id_AI[i + j * image_level[Level].Width] == Color.Magenta)
                        {
                            AI_Action.Add(new action(-i * 32 - 0, true));
                        }
                        else if (id_AI[i + j * image_level[Level].Width] == Color.Yellow)
                        {
                            AI_Action.Add(new action(-i * 32 - 24, true));
                        }
                        else if (id_AI[i + j * image_level[Level].Width] == new Color(255, 128, 0))
                        {
                            AI_Action.Add(new action(-i * 32 - 0, false));
                        }
                    }
                }
            }

            // Sorted in descending X; as X is negative and shrinks with column, column 3 (-96
            // minus offset) comes before column 10 (-320 minus offset), matching the order
            // Play_Nav consumes them.
            AI_Action.Sort((action a1, action a2) => a2.X.CompareTo(a1.X));

            // The denominator is the frames needed to scroll (width - 13) columns at 3 px a frame,
            // so the computer runner covers 348 px toward the player in that time. A
            // 100-pixel-wide level gives 348 / (87 * 32 / 3) = 348 / 928 = 0.375 px a frame.
            AI_Speed = 348f / ((image_level[Level].Width - 13) * 32f / 3);
            Take_Down_X = 100f;

            Building = new List<building>();
            List<int> positions = new List<int>();
            // Front building slots are spaced one building width plus 25 px across the level's
            // pixel width, and half of them, picked at random without repeats, get a building; for
            // a 3200 px level and a 200 px step that is 16 slots and 8 buildings.
            for (int i = 0; i < (image_level[Level].Width * 32); i += image_building.Width + 25) positions.Add(i);
            int j1 = positions.Count / 2;
            for (int i = 0; i < j1; i++)
            {
                int j = MyMath.GetRandomInteger(0, positions.Count - 1);
                Building.Add(new building(positions[j], false, MyMath.GetRandomInteger(0, 100)));
                positions.RemoveAt(j);
            }
            positions = new List<int>();
            // The back row repeats this with a step of three quarters of the front spacing, giving
            // more, smaller buildings.
            for (int i = 0; i < (image_level[Level].Width * 32); i += (int)((image_building.Width + 25) * 0.75f)) positions.Add(i);
            j1 = positions.Count / 2;
            for (int i = 0; i < j1; i++)
            {
                int j = MyMath.GetRandomInteger(0, positions.Count - 1);
                Building.Add(new building(positions[j], true, MyMath.GetRandomInteger(0, 75)));
                positions.RemoveAt(j);
            }
        }


        /// <summary>
        /// Draws the tiles inside the screen, then the red flash on the tile that caused a hit,
        /// then the A and B prompts over the vault and duck tiles each runner may use.
        /// </summary>
        private void Level_Draw()
        {
            for (int i = 0; i < Tile.Count; i++)
            {
                // Tiles whose shifted x is more than a tile width off the left edge or past 1280
                // are skipped.
                if (Tile[i].Position.X + X >= -image_tile_regular.Width && Tile[i].Position.X + X <= 1280)
                {
                    if (Tile[i].Is_Toggle)
                    {
                        // While a toggle tile animates, it is drawn scaled about its centre (hence
                        // the +16 and the half-size origin). For Off_To_On tiles the scale is
                        // Lerp(1, 0, counter/max), so 0 at a full counter and 1 at an empty one:
                        // the tile grows in. Other toggle tiles use Lerp(0, 1, ...) and shrink
                        // away.
                        if (Tile[i].Toggle_Counter > 0 )
                        {
                            // Once the counter is done, an Off_To_On tile is present only after
                            // toggling, and any other toggle tile only before it; the same test in
                            // Man_Detect_Tile decides whether the tile is solid.
                            if (Tile[i].Off_To_On) spriteBatch.Draw(Tile[i].Image, new Vector2(Tile[i].Position.X + X + 16, Tile[i].Position.Y + 16), null, Color.White, 0f, new Vector2(Tile[i].Image.Width / 2, Tile[i].Image.Height / 2), MathHelper.Lerp(1, 0, Tile[i].Toggle_Counter / Tile[i].Toggle_Counter_Max), SpriteEffects.None, 0f);
                            else spriteBatch.Draw(Tile[i].Image, new Vector2(Tile[i].Position.X + X + 16, Tile[i].Position.Y + 16), null, Color.White, 0f, new Vector2(Tile[i].Image.Width / 2, Tile[i].Image.Height / 2), MathHelper.Lerp(0, 1, Tile[i].Toggle_Counter / Tile[i].Toggle_Counter_Max), SpriteEffects.None, 0f);
                        }
                        else if ((Tile[i].Off_To_On && Tile[i].Is_Toggled) || (!Tile[i].Off_To_On && !Tile[i].Is_Toggled)) spriteBatch.Draw(Tile[i].Image, new Vector2(Tile[i].Position.X + X, Tile[i].Position.Y), Color.White);
                    }
                    else spriteBatch.Draw(Tile[i].Image, new Vector2(Tile[i].Position.X + X, Tile[i].Position.Y), Color.White);
                }
            }
            // With Flash_Max 8 the tile turns red for Flash values 0 to 3 and is left normal for 4
            // to 7, a blink every 4 frames.
            if (Flash_Tile > -1) { if (Flash < Flash_Max / 2) spriteBatch.Draw(Tile[Flash_Tile].Image, new Vector2(Tile[Flash_Tile].Position.X + X, Tile[Flash_Tile].Position.Y), Color.Red); }
            for (int i = 0; i < Man.Length; i++)
            {
                // Vault_Tile and Duck_Tile are only read while their Ok flags are set, which
                // Man_Detect_Tile sets together with the index.
                if (Man[i].Ok_To_Vault) spriteBatch.Draw(image_vault_a, new Vector2(Tile[Man[i].Vault_Tile].Position.X + X + 16, Tile[Man[i].Vault_Tile].Position.Y + 16), null, Color.White, 0f, new Vector2(image_vault_a.Width / 2, image_vault_a.Height / 2), 1f, SpriteEffects.None, 0f);
                if (Man[i].Ok_To_Duck) spriteBatch.Draw(image_duck_b, new Vector2(Tile[Man[i].Duck_Tile].Position.X + X + 16, Tile[Man[i].Duck_Tile].Position.Y + 16), null, Color.White, 0f, new Vector2(image_duck_b.Width / 2, image_duck_b.Height / 2), 1f, SpriteEffects.None, 0f);
            }
        }

        /// <summary>
        /// Plays the logo cue on the first splash update and fades to the title on the 120th; Coin
        /// is spun by Update.
        /// </summary>
        private void Splash_Nav()
        {
            Splash_Counter++;
            if (Splash_Counter == 1)
                MySoundBank.PlayCue("dalsaza");
            if (Splash_Counter == 120) FadeTo(state.Title);
        }

        private void Splash_Draw()
        {
            spriteBatch.Draw(image_box, new Rectangle(0, 0, 1280, 720), Color.Black);
            spriteBatch.Draw(image_mirovia_coin, new Vector2(640, 360), null, Color.White, MathHelper.ToRadians(Coin), new Vector2(image_mirovia_coin.Width / 2, image_mirovia_coin.Height / 2), 1f, SpriteEffects.None, 0f);
            spriteBatch.Draw(image_mirovia_logo, new Vector2(640, 360), null, Color.White, 0f, new Vector2(image_mirovia_logo.Width / 2, image_mirovia_logo.Height / 2), 1f, SpriteEffects.None, 0f);
        }

        /// <summary>
        /// Two phases: while Press_Start is set, any of the four pads can press Start to become
        /// Primary_Pad (or Back to exit); afterwards, once sign-in and loading finish, the primary
        /// pad drives the short menu. Title buildings scroll at the end in both phases.
        /// </summary>
        private void Title_Nav()
        {
            if (Press_Start)
            {
                // The Back latch clears only when Back is up on all four pads, so a Back still
                // held from choosing NEW PROFILE does not exit the game.
                if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Released && GamePad.GetState(PlayerIndex.Two).Buttons.Back == ButtonState.Released && GamePad.GetState(PlayerIndex.Three).Buttons.Back == ButtonState.Released && GamePad.GetState(PlayerIndex.Four).Buttons.Back == ButtonState.Released)
                {
                    Back_Pressed = false;
                }
                if (!Back_Pressed)
                {
                    for (int i = 0; i < 4; i++)
                    {
                        Control = GamePad.GetState((PlayerIndex)i);

                        // Start resets progress to level 0 and clears the sign-in, load and
                        // storage flags, which makes Check_Profile run the sign-in and load
                        // sequence again for this pad's profile.
                        if (Control.Buttons.Start == ButtonState.Pressed)
                        {
                            if (Uses_Data)
                            {
                                CreateData();
                                Signed_In = false;
                                DataLoaded = false;
                                StorageDeviceSelected = false;
                            }
                            else
                            {
                                Signed_In = true;
                                DataLoaded = true;
                            }
                            Menu_Selection = 0;
                            Press_Start = false;
                            Primary_Pad = i;
                            MySoundBank.PlayCue("click");
                            break;
                        }
                        // Pads are scanned in order and the loop stops at the first Start, so a
                        // Back on a later pad in the same frame is not seen.
                        if (Control.Buttons.Back == ButtonState.Pressed) Exit();
                    }
                }
            }
            else if (Signed_In && DataLoaded && SaveGameRequested == 0)
            {
                // Menu input waits for sign-in, the save load and any pending save, matching when
                // Title_Draw shows the menu.
                Control = GamePad.GetState((PlayerIndex)Primary_Pad);
                if (Control.Buttons.A == ButtonState.Released) A_Pressed = false;
                if (Control.Buttons.Back == ButtonState.Released) Back_Pressed = false;
                
                if (Menu_Short)
                {
                    if (Control.Buttons.LeftShoulder == ButtonState.Released) LB_Pressed = false;
                    if (Control.Buttons.B == ButtonState.Released) B_Pressed = false;

                    // Only one menu button is handled per frame, in the order B, A, X, Y, LB,
                    // Back.
                    if (Control.Buttons.B == ButtonState.Pressed)
                    {
                        if (!B_Pressed)
                        {
                            // Muting sets the music category's volume to 0; Play_Music also starts
                            // no new track while Music_Is_On is false.
                            if (Music_Is_On)
                            {
                                Music_Is_On = false;
                                Volume.SetVolume(0);
                            }
                            else
                            {
                                Music_Is_On = true;
                                Volume.SetVolume(1);
                            }
                            MySoundBank.PlayCue("click");
                            B_Pressed = true;
                        }
                    }

                    
                    else if (Control.Buttons.A == ButtonState.Pressed)
                    {
                        if (!A_Pressed)
                        {
                            // The intro voice is cut and refetched so Init_Title can play it again
                            // on return; the level starts through FadeScreen calling Init_Level.
                            VO_Intro.Stop(AudioStopOptions.Immediate);
                            VO_Intro = MySoundBank.GetCue("titlescreen");
                            FadeTo(state.Play);
                            MySoundBank.PlayCue("click");
                            A_Pressed = true;
                        }
                    }
                    else if (Control.Buttons.X == ButtonState.Pressed)
                    {
                        FadeTo(state.Help);
                        MySoundBank.PlayCue("click");
                    }
                    else if (Control.Buttons.Y == ButtonState.Pressed)
                    {
                        VO_Intro.Stop(AudioStopOptions.Immediate);
                        VO_Intro = MySoundBank.GetCue("titlescreen");
                        FadeTo(state.MIROVIA); 
                        MySoundBank.PlayCue("click");
                    }
                    else if (Control.Buttons.LeftShoulder == ButtonState.Pressed)
                    {
                        // In trial mode LB opens the marketplace for the primary pad if its
                        // profile is signed in to LIVE with purchase rights, and otherwise
                        // explains why it cannot. In the full game it offers to delete progress,
                        // but only once a level has been started.
                        if (!LB_Pressed)
                        {
                            if (Guide.IsTrialMode)
                            {
                                if (Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers[(PlayerIndex)Primary_Pad] != null && Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers[(PlayerIndex)Primary_Pad].IsSignedInToLive && Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers[(PlayerIndex)Primary_Pad].Privileges.AllowPurchaseContent)
                                {
                                    MySoundBank.PlayCue("click");
                                    Guide.ShowMarketplace((PlayerIndex)Primary_Pad);
                                }
                                else 
                                {
                                    Error_Call((PlayerIndex)Primary_Pad, "MESSAGE FOR PLAYER " + (Primary_Pad + 1), "A signed in gamer profile is required to unlock the full game.  A LIVE profile is also required.  There are no profiles currently signed in, or the profile is not signed in to LIVE.", new List<string> { "Ok" }, MessageBoxIcon.Alert); 
                                }
                            }
                            else if (Level > 0)
                            {
                                // Error_Show acts on the second button ("Delete SAVE file") by
                                // resetting Level to 0 and starting a save countdown.
                                Error_Call((PlayerIndex)Primary_Pad, "WARNING", "DELETE SAVE FILE?", new List<string> { "Cancel", "Delete SAVE file" }, MessageBoxIcon.Warning);
                                MySoundBank.PlayCue("click");
                            }
                            LB_Pressed = true;
                        }
                    }
                    else if (Control.Buttons.Back == ButtonState.Pressed)
                    {
                        if (!Back_Pressed)
                        {
                            // Returns to the PRESS START phase; the next Start resets the sign-in
                            // flags so another profile can take over.
                            Press_Start = true;
                            MySoundBank.PlayCue("click");
                            Back_Pressed = true;
                        }
                    }
                }
            }
            // Pulse is only used through Math.Sin, so the wrap at 360 just keeps the float from
            // growing.
            Pulse += 0.1f;
            if (Pulse >= 360) Pulse -= 360;
            // Back buildings move 0.5 px a frame and front ones 1 px; each jumps to just past the
            // right edge once its scaled half-width is past the left edge, as it is drawn centred
            // on X.
            for (int i = 0; i < Building.Count; i++)
            {
                if (Building[i].Back)
                {
                    Building[i].X -= 0.5f;
                    if (Building[i].X < -(image_building.Width / 2) * 0.75f) Building[i].X = 1280 + ((image_building.Width / 2) * 0.75f);
                }
                else
                {
                    Building[i].X -= 1;
                    if (Building[i].X < -(image_building.Width / 2)) Building[i].X = 1280 + (image_building.Width / 2);
                }
            }
        }

        private void Title_Draw()
        {
            // Back buildings, then a half-transparent white box that pales them, then front
            // buildings and the title art, giving two depth layers.
            for (int i = 0; i < Building.Count; i++) if (Building[i].Back) spriteBatch.Draw(image_building, new Vector2(Building[i].X, 500 - (image_building.Height * 0.75f) + Building[i].Offset), null, Color.White, 0, new Vector2(image_building.Width / 2, 0), 0.75f, SpriteEffects.None, 0);
            spriteBatch.Draw(image_box, new Rectangle(0, 0, 1280, 720), new Color(255,255,255,128));
            for (int i = 0; i < Building.Count; i++) if (!Building[i].Back) spriteBatch.Draw(image_building, new Vector2(Building[i].X, 500 - image_building.Height + Building[i].Offset), null, Color.White, 0, new Vector2(image_building.Width / 2, 0), 1f, SpriteEffects.None, 0);
            spriteBatch.Draw(image_title, Vector2.Zero, Color.White);
            // The scale pulses between 0.70 and 0.80 around 0.75 as Sin(Pulse)/20 swings between
            // -0.05 and 0.05.
            if (Press_Start) spriteBatch.DrawString(Font, "PRESS START", new Vector2(845, 400), Text_Color, 0, new Vector2(Font.MeasureString("PRESS START").X / 2, Font.MeasureString("0").Y / 2), 0.75f + (float)Math.Sin(Pulse) / 20, SpriteEffects.None, 0);
            else if (Signed_In && DataLoaded && SaveGameRequested == 0)
            {
                if (Menu_Short) Draw_Main_Menu_Short();
                else Draw_Main_Menu_Long();
            }
            // The same Back icon exits on the PRESS START screen and returns to it from the menu,
            // so only its label changes.
            spriteBatch.Draw(image_control_back, new Vector2(150, 648 - (image_control_back.Height / 2)), null, Color.White, 0f, new Vector2(0, image_control_back.Height / 2), 1f, SpriteEffects.None, 0f);
            if (Press_Start) spriteBatch.DrawString(Font, "EXIT", new Vector2(150 + image_control_back.Width + 5, 648 - (image_control_back.Height / 2) + 2), Color.Black, 0, new Vector2(0, Font.MeasureString("0").Y / 2), 0.75f, SpriteEffects.None, 0);
            else spriteBatch.DrawString(Font, "NEW PROFILE", new Vector2(150 + image_control_back.Width + 5, 648 - (image_control_back.Height / 2) + 2), Color.Black, 0, new Vector2(0, Font.MeasureString("0").Y / 2), 0.75f, SpriteEffects.None, 0);
        }

        /// <summary>
        /// Runs when the gallery is entered: selects the middle cover (index 14 of 28) and divides
        /// 1152 px among the thumbnails, about 41 px each, leaving a 64 px margin on both sides.
        /// </summary>
        private void MIROVIA_Init()
        {
            MIROVIA.Image = image_covers.Length / 2;
            MIROVIA.Width = 1152 / image_covers.Length;
            MIROVIA.Scale = MIROVIA.Width / 1280;
        }

        /// <summary>
        /// Advances any slide in progress, starts a new slide from the D-pad or left stick, handles
        /// Back, A and B, then steps the zoom timer toward its target. Slides and zoom exclude each
        /// other: a slide starts only with the zoom fully closed, and A zooms only when no slide
        /// runs.
        /// </summary>
        private void MIROVIA_Nav()
        {
            Control = GamePad.GetState((PlayerIndex)Primary_Pad);
            if (Control.Buttons.Back == ButtonState.Released) Back_Pressed = false;
            if (Control.Buttons.A == ButtonState.Released) MIROVIA.A_Pressed = false;
            if (Control.Buttons.B == ButtonState.Released) MIROVIA.B_Pressed = false;

            // Each update moves Move_Amount by Move_Speed and takes the same amount off
            // Move_Duration, so after a full slide Move_Amount equals plus or minus Duration_Max,
            // one cover spacing.
            if (MIROVIA.Move_Duration > 0)
            {
                MIROVIA.Move_Duration -= Math.Abs(MIROVIA.Move_Speed);
                MIROVIA.Move_Amount += MIROVIA.Move_Speed;
                // The index changes only when the duration lands exactly on 0, so Duration_Max
                // must be a whole multiple of both Speed_Dpad and Speed_LS. A negative speed
                // (right) selects the next cover and a positive one the previous, wrapping at both
                // ends of the 28 covers.
                if (MIROVIA.Move_Duration == 0)
                {
                    if (MIROVIA.Move_Speed < 0)
                    { 
                        MIROVIA.Image++;
                        if (MIROVIA.Image > image_covers.Length - 1) MIROVIA.Image = 0;
                    }
                    else
                    {
                        MIROVIA.Image--;
                        if (MIROVIA.Image < 0) MIROVIA.Image = image_covers.Length - 1;
                    }
                    MIROVIA.Move_Amount = 0;
                }
            }
            else MIROVIA.Move_Amount = 0;
            // Left gives a positive speed, which slides the covers right and selects the previous
            // one; right does the opposite. The stick uses its own speed, Speed_LS.
            if (Control.DPad.Left == ButtonState.Pressed)
            {
                if (MIROVIA.Zoom_Timer == 0 && MIROVIA.Move_Duration == 0)
                {
                    MIROVIA.Move_Duration = MIROVIA.Duration_Max;
                    MIROVIA.Move_Speed = MIROVIA.Speed_Dpad;
                    MIROVIA.Move_Amount = 0;
                    MySoundBank.PlayCue("nav");
                }
            }
            else if (Control.DPad.Right == ButtonState.Pressed)
            {
                if (MIROVIA.Zoom_Timer == 0 && MIROVIA.Move_Duration == 0)
                {
                    MIROVIA.Move_Duration = MIROVIA.Duration_Max;
                    MIROVIA.Move_Speed = -MIROVIA.Speed_Dpad;
                    MIROVIA.Move_Amount = 0;
                    MySoundBank.PlayCue("nav");
                }
            }
            else if (Control.ThumbSticks.Left.X != 0)
            {
                if (MIROVIA.Zoom_Timer == 0 && MIROVIA.Move_Duration == 0)
                {
                    if (Control.ThumbSticks.Left.X < 0)
                    {
                        MIROVIA.Move_Duration = MIROVIA.Duration_Max;
                        MIROVIA.Move_Speed = MIROVIA.Speed_LS;
                        MIROVIA.Move_Amount = 0;
                        MySoundBank.PlayCue("nav");
                    }
                    if (Control.ThumbSticks.Left.X > 0)
                    {
                        MIROVIA.Move_Duration = MIROVIA.Duration_Max;
                        MIROVIA.Move_Speed = -MIROVIA.Speed_LS;
                        MIROVIA.Move_Amount = 0;
                        MySoundBank.PlayCue("nav");
                    }
                }
            }
            else if (Control.Buttons.Back == ButtonState.Pressed)
            {
                // Back and B first close an open zoom; they leave the screen only when the zoom
                // has fully closed, so a half-closed zoom is not cut off by the fade.
                if (!Back_Pressed)
                {
                    if (MIROVIA.Move_Duration == 0 && MIROVIA.Is_Zoomed) MIROVIA.Is_Zoomed = false;
                    else if (MIROVIA.Zoom_Timer == 0) FadeTo(state.Title);
                    MySoundBank.PlayCue("click");
                    Back_Pressed = true;
                }
            }
            else if (Control.Buttons.A == ButtonState.Pressed)
            {
                // A toggles the zoom; setting Zoom_Timer to 0 on opening makes it grow from the
                // carousel size.
                if (MIROVIA.Move_Duration == 0 && MIROVIA.A_Pressed == false)
                {
                    if (!MIROVIA.Is_Zoomed)
                    {
                        MIROVIA.Is_Zoomed = true;

                        MIROVIA.Zoom_Timer = 0;
                    }
                    else MIROVIA.Is_Zoomed = false;
                    MySoundBank.PlayCue("click");
                    MIROVIA.A_Pressed = true;
                }
            }
            else if (Control.Buttons.B == ButtonState.Pressed)
            {
                if (!MIROVIA.B_Pressed)
                {
                    if (MIROVIA.Move_Duration == 0 && MIROVIA.Is_Zoomed) MIROVIA.Is_Zoomed = false;
                    else if (MIROVIA.Zoom_Timer == 0) FadeTo(state.Title);
                    MySoundBank.PlayCue("click");
                    MIROVIA.B_Pressed = true;
                }
            }


            // The timer moves one step per update toward Zoom_Timer_Max when zoomed and toward 0
            // otherwise; MIROVIA_Draw uses its ratio for the zoom's position and size.
            if (MIROVIA.Is_Zoomed)
            {
                if (MIROVIA.Zoom_Timer < MIROVIA.Zoom_Timer_Max) MIROVIA.Zoom_Timer ++;
            }
            else
            {
                if (MIROVIA.Zoom_Timer > 0) MIROVIA.Zoom_Timer --;
            }
        }

        /// <summary>
        /// Draws the background and logo, the selected title, a carousel of all covers, a thumbnail
        /// strip with an arrow under the selected one, the control hints, and on top any zoomed
        /// cover.
        /// </summary>
        private void MIROVIA_Draw()
        {
            int high = 300;
            int low = 154;

            spriteBatch.Draw(image_mirovia_back, Vector2.Zero, Color.White);

            spriteBatch.Draw(image_mirovia_coin, new Vector2(640, 360 + 107), null, Color.White, MathHelper.ToRadians(Coin), new Vector2(image_mirovia_coin.Width / 2, image_mirovia_coin.Height / 2), 1f, SpriteEffects.None, 0f);
            spriteBatch.Draw(image_mirovia_logo, new Vector2(640, 360 + 107), null, Color.White, 0f, new Vector2(image_mirovia_logo.Width / 2, image_mirovia_logo.Height / 2), 1f, SpriteEffects.None, 0f);

            spriteBatch.Draw(image_mirovia_bar, new Vector2(640 - image_mirovia_bar.Width / 2, 72), Color.White);
            spriteBatch.DrawString(Font, Titles[MIROVIA.Image], new Vector2(640, 72 + (image_mirovia_bar.Height / 2)), Color.White, 0, new Vector2(Font.MeasureString(Titles[MIROVIA.Image]).X / 2, Font.MeasureString("0").Y / 2), 1f, SpriteEffects.None, 0);

            // Cover i sits at 640 + (i - Image) * Duration_Max + Move_Amount, so covers are
            // Duration_Max px apart and a full slide moves them one slot. Their scale is 0.25
            // minus 0.0001 per pixel from centre: a cover 300 px out draws at 0.22.
            for (int i = 0; i < image_covers.Length; i++)
            {
                if (MIROVIA.Move_Duration > 0)
                {
                    // During a slide the leaving cover shrinks from 0.3 to its distance scale and
                    // the cover it moves toward grows the other way, both following Move_Duration
                    // / Duration_Max, which runs from 1 down to 0.
                    if (i == MIROVIA.Image) spriteBatch.Draw(image_covers[i], new Vector2(640 + (i * MIROVIA.Duration_Max) - (MIROVIA.Image * MIROVIA.Duration_Max) + MIROVIA.Move_Amount, high), null, Color.White, 0f, new Vector2(image_covers[i].Width / 2, image_covers[i].Height / 2), MathHelper.Lerp(0.25f - (0.0001f * Math.Abs(640 + (i * MIROVIA.Duration_Max) - (MIROVIA.Image * MIROVIA.Duration_Max) + MIROVIA.Move_Amount - 640)), 0.3f, (float)MIROVIA.Move_Duration / MIROVIA.Duration_Max), SpriteEffects.None, 0f);
                    else if (MIROVIA.Move_Amount < 0 && i == MIROVIA.Image + 1) spriteBatch.Draw(image_covers[i], new Vector2(640 + (i * MIROVIA.Duration_Max) - (MIROVIA.Image * MIROVIA.Duration_Max) + MIROVIA.Move_Amount, high), null, Color.White, 0f, new Vector2(image_covers[i].Width / 2, image_covers[i].Height / 2), MathHelper.Lerp(0.3f, 0.25f - (0.0001f * Math.Abs(640 + (i * MIROVIA.Duration_Max) - (MIROVIA.Image * MIROVIA.Duration_Max) + MIROVIA.Move_Amount - 640)), (float)MIROVIA.Move_Duration / MIROVIA.Duration_Max), SpriteEffects.None, 0f);
                    else if (MIROVIA.Move_Amount > 0 && i == MIROVIA.Image - 1) spriteBatch.Draw(image_covers[i], new Vector2(640 + (i * MIROVIA.Duration_Max) - (MIROVIA.Image * MIROVIA.Duration_Max) + MIROVIA.Move_Amount, high), null, Color.White, 0f, new Vector2(image_covers[i].Width / 2, image_covers[i].Height / 2), MathHelper.Lerp(0.3f, 0.25f - (0.0001f * Math.Abs(640 + (i * MIROVIA.Duration_Max) - (MIROVIA.Image * MIROVIA.Duration_Max) + MIROVIA.Move_Amount - 640)), (float)MIROVIA.Move_Duration / MIROVIA.Duration_Max), SpriteEffects.None, 0f);
                    else spriteBatch.Draw(image_covers[i], new Vector2(640 + (i * MIROVIA.Duration_Max) - (MIROVIA.Image * MIROVIA.Duration_Max) + MIROVIA.Move_Amount, high), null, Color.White, 0f, new Vector2(image_covers[i].Width / 2, image_covers[i].Height / 2), 0.25f - (0.0001f * Math.Abs(640 + (i * MIROVIA.Duration_Max) - (MIROVIA.Image * MIROVIA.Duration_Max) + MIROVIA.Move_Amount - 640)), SpriteEffects.None, 0f);
                }
                else spriteBatch.Draw(image_covers[i], new Vector2(640 + (i * MIROVIA.Duration_Max) - (MIROVIA.Image * MIROVIA.Duration_Max) + MIROVIA.Move_Amount, high), null, Color.White, 0f, new Vector2(image_covers[i].Width / 2, image_covers[i].Height / 2), 0.25f - (0.0001f * Math.Abs(640 + (i * MIROVIA.Duration_Max) - (MIROVIA.Image * MIROVIA.Duration_Max) + MIROVIA.Move_Amount - 640)), SpriteEffects.None, 0f);
            }

            // The selected cover is drawn again at 0.3 over the row so it stands above its
            // neighbours; during a slide the incoming cover takes that place.
            if (MIROVIA.Move_Duration == 0) spriteBatch.Draw(image_covers[MIROVIA.Image], new Vector2(640, high), null, Color.White, 0f, new Vector2(image_covers[MIROVIA.Image].Width / 2, image_covers[MIROVIA.Image].Height / 2), 0.3f, SpriteEffects.None, 0f);
            else
            {
                int i;
                if (MIROVIA.Move_Speed < 0) i = MIROVIA.Image + 1;
                else i = MIROVIA.Image - 1;
                // The incoming cover wraps around the list, like the index change in MIROVIA_Nav.
                if (i < 0) i = image_covers.Length - 1;
                if (i > image_covers.Length - 1) i = 0;
                spriteBatch.Draw(image_covers[i], new Vector2(640 + (i * MIROVIA.Duration_Max) - (MIROVIA.Image * MIROVIA.Duration_Max) + MIROVIA.Move_Amount, high), null, Color.White, 0f, new Vector2(image_covers[i].Width / 2, image_covers[i].Height / 2), MathHelper.Lerp(0.3f, 0.25f - (0.0001f * Math.Abs(640 + (i * MIROVIA.Duration_Max) - (MIROVIA.Image * MIROVIA.Duration_Max) + MIROVIA.Move_Amount - 640)), (float)MIROVIA.Move_Duration / MIROVIA.Duration_Max), SpriteEffects.None, 0f);
            }

            for (int j = 0; j < image_covers.Length; j++)
            {
                // Thumbnails start at x 64 and step by MIROVIA.Width, anchored at their
                // left-middle and scaled by MIROVIA.Scale.
                spriteBatch.Draw(image_covers[j], new Vector2(64 + j * MIROVIA.Width, low), null, Color.White, 0f, new Vector2(0, image_covers[j].Height / 2), MIROVIA.Scale, SpriteEffects.None, 0f);
            }
            
            // The arrow sits under the centre of thumbnail MIROVIA.Image, using cover 0's size for
            // every thumbnail.
            spriteBatch.Draw(image_mirovia_arrow, new Vector2(64 + image_covers[0].Width / 2 * MIROVIA.Scale + (MIROVIA.Image * MIROVIA.Width), low + image_covers[0].Height / 2 * MIROVIA.Scale), null, Color.LightGreen, 0f, new Vector2(image_mirovia_arrow.Width / 2, 0), 1f, SpriteEffects.None, 0f);

            spriteBatch.Draw(image_mirovia_controls, new Vector2(640, 648 - image_mirovia_controls.Height), null, Color.White, 0f, new Vector2(image_mirovia_controls.Width / 2, 0), 1f, SpriteEffects.None, 0f);

            spriteBatch.Draw(image_control_back, new Vector2(128, 648 - (image_control_back.Height / 2)), null, Color.White, 0f, new Vector2(0, image_control_back.Height / 2), 1f, SpriteEffects.None, 0f);
            spriteBatch.DrawString(Font, "BACK", new Vector2(128 + image_control_back.Width + 5, 648 - (image_control_back.Height / 2) + 2), Color.White, 0, new Vector2(0, Font.MeasureString("0").Y / 2), 0.75f, SpriteEffects.None, 0);
            
            // The zoomed cover moves from the carousel spot (640, 300) to screen centre and grows
            // from 0.3 to full size as Zoom_Timer goes from 0 to Zoom_Timer_Max.
            if (MIROVIA.Zoom_Timer > 0) spriteBatch.Draw(image_covers[MIROVIA.Image], Vector2.Lerp(new Vector2(640, high), new Vector2(640, 360), MIROVIA.Zoom_Timer / MIROVIA.Zoom_Timer_Max), null, Color.White, 0f, new Vector2(image_covers[MIROVIA.Image].Width / 2, image_covers[MIROVIA.Image].Height / 2), MathHelper.Lerp(0.3f, 1f, MIROVIA.Zoom_Timer / MIROVIA.Zoom_Timer_Max), SpriteEffects.None, 0f);
        }

        /// <summary>
        /// One frame of a level: checks the pad, toggles pause, waits for A to begin, then turns
        /// pad input into the player's jumps, vaults and slides and the script into the computer
        /// runner's, scrolls the level, starts the takedown when the gap closes, and moves both
        /// runners through Man_Move. After a loss it rewinds X instead.
        /// </summary>
        private void Play_Nav()
        {
            Control = GamePad.GetState((PlayerIndex)Primary_Pad);

            //disconnect
            if (!Control.IsConnected && Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers[(PlayerIndex)Primary_Pad] != null)
            {
                // The box comes back on each update after it is closed, for as long as the pad
                // stays disconnected and a profile is signed in on that index.
                Error_Call((PlayerIndex)Primary_Pad, "CONTROLLER " + (Primary_Pad + 1) + " DISCONNECTED", "Your Xbox 360 Controller has become disconnected!", new List<string> { "Ok" }, MessageBoxIcon.Alert);
            }

            //pause
            if (Control.Buttons.Start == ButtonState.Released) Start_Pressed = false;
            if (Control.Buttons.Start == ButtonState.Pressed && !Start_Pressed)
            {
                // Start toggles pause; a pause made here is not Guide_Paused, so only Start ends
                // it and the PAUSE banner shows.
                if (!Pause)
                {
                    Pause_Game();
                    MySoundBank.PlayCue("click");
                }
                else
                {
                    UnPause_Game();
                    MySoundBank.PlayCue("click");
                }
                Start_Pressed = true;
            }

            if (!Pause)
            {
                if (!Begin)
                {
                    if (Control.Buttons.A == ButtonState.Released) A_Pressed = false;
                    // The press that begins the level sets A_Pressed, so the player does not also
                    // jump on the same press.
                    if (Control.Buttons.A == ButtonState.Pressed)
                    {
                        Begin = true;
                        MySoundBank.PlayCue("click");
                        A_Pressed = true;
                    }
                }
                else
                {
                    if (!Try_Again)
                    {
                        for (int i = 0; i < Man.Length; i++)
                        {
                            if (i == 0)
                            {
                                // Pad control holds only while the gap is over Take_Down_X + 20 px
                                // (120 with the default), leaving 20 px where neither input nor
                                // the takedown applies.
                                if (!Man[0].Is_TakeDown && Man[1].Position.X - Man[0].Position.X > Take_Down_X + 20)
                                {
                                    //JUMP & VAULT
                                    if (Control.Buttons.A == ButtonState.Released) A_Pressed = false;
                                    if (Control.Buttons.B == ButtonState.Released) B_Pressed = false;
                                    if (Control.Buttons.A == ButtonState.Pressed)
                                    {
                                        // A press is ignored mid-jump or mid-roll. Next to a vault
                                        // tile it starts a 56-frame vault, placing the runner's
                                        // top 32 px above the tile so the feet line rides the
                                        // tile; otherwise it jumps with an upward speed of 10,
                                        // which rises 10+9+...+1 = 55 px before falling.
                                        if (!A_Pressed && !Man[i].Is_Jumping && !Man[i].Is_Rolling)
                                        {
                                            if (Man[i].Ok_To_Vault)
                                            {
                                                Man[i].Is_Vaulting = true;
                                                Man[i].Is_Jumping = false;
                                                Man[i].Is_Sliding = false;
                                                Man[i].Vault_Counter = 56;
                                                Man[i].Position.Y = Tile[Man[i].Vault_Tile].Position.Y - 32;
                                                Man[i].Draw_Position.Y = Tile[Man[i].Vault_Tile].Position.Y;
                                                Man[i].Gravity = 1f;
                                                if (MyMath.GetRandomInteger(0, 2) == 0) MySoundBank.PlayCue("vault");
                                                MySoundBank.PlayCue("hand");
                                                Stop_Slide_FX(); SlideFX.Play();
                                            }
                                            else
                                            {
                                                Man[i].Is_Jumping = true;
                                                // Vaulting and sliding lower the runner's top by 32;
                                                // a jump from those poses moves it back up first so
                                                // the jump starts from standing height.
                                                if (Man[i].Is_Vaulting || Man[i].Is_Sliding) Man[i].Position.Y -= 32;
                                                Man[i].Is_Vaulting = false;
                                                Stop_Slide_FX();
                                                Man[i].Is_Sliding = false;
                                                Man[i].Gravity = -10f;
                                                MySoundBank.PlayCue("jump");
                                            }
                                            A_Pressed = true;
                                        }
                                    }
                                    //DUCK & SLIDE
                                    else if (Control.Buttons.B == ButtonState.Pressed)
                                    {
                                        // B starts a 56-frame slide unless already sliding, in the
                                        // air or rolling; the top drops 32 px (unless vaulting,
                                        // which is already low) so the low slide box fits under
                                        // duck tiles.
                                        if (!B_Pressed && !Man[i].Is_Sliding && !Man[i].Is_Jumping && !Man[i].Is_Rolling)
                                        {
                                            Man[i].Is_Sliding = true;
                                            Man[i].Slide_Counter = 56;
                                            if (!Man[i].Is_Vaulting) Man[i].Position.Y += 32;
                                            Man[i].Is_Vaulting = false;
                                            Stop_Slide_FX(); B_Pressed = true; SlideFX.Play();
                                        }
                                    }
                                }
                                else
                                {
                                    // With the takedown done and Slow at 0, A ends the level: in
                                    // trial mode at Trial_Level it offers the unlock instead,
                                    // otherwise it fades to the next level, or after Final_Level
                                    // resets progress and goes to the title.
                                    if (Slow == 0)
                                    {
                                        if (Control.Buttons.A == ButtonState.Released) A_Pressed = false;
                                        if (Control.Buttons.A == ButtonState.Pressed)
                                        {
                                            if (!A_Pressed)
                                            {
                                                if (Guide.IsTrialMode && Level == Trial_Level)
                                                {
                                                    if (Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers[(PlayerIndex)Primary_Pad] != null && Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers[(PlayerIndex)Primary_Pad].IsSignedInToLive && Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers[(PlayerIndex)Primary_Pad].Privileges.AllowPurchaseContent)
                                                    {
                                                        MySoundBank.PlayCue("click");
                                                        Guide.ShowMarketplace((PlayerIndex)Primary_Pad);
                                                    }
                                                    else
                                                    {
                                                        Error_Call((PlayerIndex)Primary_Pad, "MESSAGE FOR PLAYER " + (Primary_Pad + 1), "A signed in gamer profile is required to unlock the full game.  A LIVE profile is also required.  There are no profiles currently signed in, or the profile is not signed in to LIVE.", new List<string> { "Ok" }, MessageBoxIcon.Alert);
                                                    }
                                                }
                                                else
                                                {
                                                    if (Level < Final_Level)
                                                    {
                                                        FadeTo(state.Play);
                                                    }
                                                    else
                                                    {
                                                        CreateData();
                                                        FadeTo(state.Title);
                                                    }
                                                    // The countdown starts before the fade, and Update
                                                    // blocks the fade until the save is written, so the
                                                    // file holds the level just beaten. Beating level 5
                                                    // saves 5, and Continue later runs Init_Level, which
                                                    // moves to 6.
                                                    if (!Guide.IsTrialMode) SaveGameRequested = 30;
                                                }
                                                MySoundBank.PlayCue("click");
                                                A_Pressed = true;
                                            }
                                        }
                                    }
                                }
                            }
                            else if (i == 1)
                            {
                                // Only the next scripted action is checked each frame, so several
                                // actions whose columns are already past fire on consecutive
                                // frames, one each.
                                if (Action_Number < AI_Action.Count)
                                {
                                    // With the runner still at 640, a column-20 Blue action (X =
                                    // -656) fires once X < -656 - 128 + 640 = -144, after 49
                                    // frames of scrolling at 3 px.
                                    if (X < AI_Action[Action_Number].X - 128 + Man[i].Position.X)
                                    {
                                        if (AI_Action[Action_Number].Jump == true)
                                        {
                                            if (!Man[i].Is_Jumping && !Man[i].Is_Rolling)
                                            {
                                                // A scripted jump becomes a vault when a vault tile
                                                // is in reach, and a slide is skipped while airborne
                                                // or rolling; the action is used up either way, so a
                                                // skipped move is not retried.
                                                if (Man[i].Ok_To_Vault)
                                                {
                                                    Man[i].Is_Vaulting = true;
                                                    Man[i].Is_Jumping = false;
                                                    Man[i].Is_Sliding = false;
                                                    Man[i].Vault_Counter = 56;
                                                    Man[i].Position.Y = Tile[Man[i].Vault_Tile].Position.Y - 32;
                                                    Man[i].Draw_Position.Y = Tile[Man[i].Vault_Tile].Position.Y;
                                                    Man[i].Gravity = 1f;
                                                }
                                                else
                                                {
                                                    Man[i].Is_Jumping = true;
                                                    if (Man[i].Is_Vaulting || Man[i].Is_Sliding) Man[i].Position.Y -= 32;
                                                    Man[i].Is_Vaulting = false;
                                                    Man[i].Is_Sliding = false;
                                                    Man[i].Gravity = -10f;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            if (!Man[i].Is_Sliding && !Man[i].Is_Jumping && !Man[i].Is_Rolling)
                                            {
                                                Man[i].Is_Sliding = true;
                                                Man[i].Slide_Counter = 56;
                                                if (!Man[i].Is_Vaulting) Man[i].Position.Y += 32;
                                                Man[i].Is_Vaulting = false;
                                            }
                                        }
                                        Action_Number++;
                                    }
                                }
                            }
                        }

                        // The level scrolls 3 px a frame until the takedown lands (TakeDown_Phase
                        // 1), then by Slow, which falls 0.05 a frame from 3 to 0 over 60 frames,
                        // moving about 91 px more.
                        if (!Man[0].Is_Hit)
                        {
                            if (Man[0].TakeDown_Phase < 1) X -= 3;
                            else
                            {
                                X -= Slow;
                                Slow -= 0.05f;
                                if (Slow < 0) Slow = 0;
                            }
                        }

                        // The takedown starts once the gap is under Take_Down_X: the player's
                        // runner leaps with upward speed 4, and Man_Move pushes it 2 px right a
                        // frame until it lands.
                        if (!Man[0].Is_TakeDown && Man[1].Position.X - Man[0].Position.X < Take_Down_X)
                        {
                            Man[0].Is_TakeDown = true;
                            Man[0].TakeDown_Phase = 0;
                            Man[0].Is_Jumping = true;
                            Man[0].Gravity = -4;
                            MySoundBank.PlayCue("jump");

                            if (Level < 4) MySoundBank.PlayCue("tutorialwin");
                            else MySoundBank.PlayCue("win" + MyMath.GetRandomInteger(1, 18));
                        }

                        //MOVE
                        Man_Move();
                    }
                    else
                    {
                        // Each frame closes a tenth of the gap to 0; from X = -900 it goes -810,
                        // -729 and so on. Once less than 1 px is left it snaps to 0 and waits for
                        // A again.
                        X += (0 - X) / 10;
                        if (-X < 1)
                        {
                            X = 0;
                            Try_Again = false;
                            Begin = false;
                        }
                    }
                }

                // The flash cycle only runs while a runner is hit, so the red tint starts wherever
                // the cycle stopped last time.
                if (Man[0].Is_Hit || Man[1].Is_Hit)
                {
                    Flash++;
                    if (Flash >= Flash_Max) Flash = 0;
                }
            }

            if (Control.Buttons.Back == ButtonState.Released) Back_Pressed = false;
            if (Control.Buttons.Back == ButtonState.Pressed && !Back_Pressed)
            {
                // Error_Show treats the second button ("Return To Title Screen") as quitting: it
                // restores the saved level, stops the voices and fades to the title.
                Error_Call((PlayerIndex)Primary_Pad, "WARNING", "QUIT GAME?", new List<string> { "Keep Playing", "Return To Title Screen" }, MessageBoxIcon.Warning);
                MySoundBank.PlayCue("click");
                Back_Pressed = true;
            }
            
        } //end move

        /// <summary>
        /// Draws buildings, tiles and prompts, the level-start label, the level 1 tutorial signs,
        /// the end-of-level prompt, the runners and, for a Start pause, the PAUSE banner.
        /// </summary>
        private void Play_Draw()
        {
            Building_Draw();
            Level_Draw();
            if (!Begin)
            {
                spriteBatch.Draw(image_control_a, new Vector2(242, 587), null, Color.White, 0f, new Vector2(image_control_a.Width / 2, image_control_a.Height / 2), 1f, SpriteEffects.None, 0f);
                spriteBatch.DrawString(Font, "LEVEL " + Level, new Vector2(242 + image_control_a.Width / 2 + 5, 587), Color.Black, 0, new Vector2(0, Font.MeasureString("0").Y / 2), 1f, SpriteEffects.None, 0);
                if (Level == 1) spriteBatch.Draw(image_you, new Vector2(192, 529), null, Color.White, 0f, new Vector2(image_you.Width / 2, image_you.Height / 2), 1f, SpriteEffects.None, 0f);
            }
            if (Level == 1)
            {
                // These signs add X to fixed level positions, so they scroll with the tiles.
                spriteBatch.Draw(image_a_jump, new Vector2(896 + X, 350), null, Color.White, 0f, new Vector2(0, image_a_jump.Height / 2), 1f, SpriteEffects.None, 0f);
                spriteBatch.Draw(image_b_duck, new Vector2(1376 + X, 250), null, Color.White, 0f, new Vector2(0, image_b_duck.Height / 2), 1f, SpriteEffects.None, 0f);
            }

            // The end prompt waits for Slow to reach 0, the same condition Play_Nav uses before
            // reading A.
            if (Man[0].Is_TakeDown && Slow == 0)
            {
                if (Guide.IsTrialMode && Level == Trial_Level)
                {
                    spriteBatch.Draw(image_mirovia_bar, new Vector2(640, 360), null, Color.White, 0f, new Vector2(image_mirovia_bar.Width / 2, image_mirovia_bar.Height / 2), 1f, SpriteEffects.None, 0);
                    spriteBatch.DrawString(Font, "PRESS [A] TO UNLOCK FULL GAME OR [BACK] TO EXIT", new Vector2(640, 360), Color.White, 0, new Vector2(Font.MeasureString("PRESS [A] TO UNLOCK FULL GAME OR [BACK] TO EXIT").X / 2, Font.MeasureString("0").Y / 2), 1f, SpriteEffects.None, 0);
                }
                else
                {
                    // After the final level, A resets Level to 0 and sets TargetState to Title, so
                    // during the fade neither this text nor the A icon shows.
                    if (Level == Final_Level) { spriteBatch.Draw(image_mirovia_bar, new Vector2(640, 360), null, Color.White, 0f, new Vector2(image_mirovia_bar.Width / 2, image_mirovia_bar.Height / 2), 1f, SpriteEffects.None, 0); spriteBatch.DrawString(Font, "YOU BEAT THE FINAL STAGE! PRESS [A] TO CONTINUE", new Vector2(640, 360), Color.White, 0, new Vector2(Font.MeasureString("YOU BEAT THE FINAL STAGE! PRESS [A] TO CONTINUE").X / 2, Font.MeasureString("0").Y / 2), 1f, SpriteEffects.None, 0); }
                    else if (TargetState != state.Title) spriteBatch.Draw(image_control_a, new Vector2(375, 587 + 45), null, Color.White, 0f, new Vector2(image_control_a.Width / 2, image_control_a.Height / 2), 1f, SpriteEffects.None, 0f);
                }
            }
            // Runners are hidden while a rewind still has more than 1 px to go, so they do not
            // slide across with the scroll.
            if (!Try_Again || !(-X > 1)) Man_Draw();

            if (Pause && !Guide_Paused)
            {
                spriteBatch.Draw(image_mirovia_bar, new Vector2(640 - image_mirovia_bar.Width / 2, 360 - image_mirovia_bar.Height / 2), Color.White);
                spriteBatch.DrawString(Font, "PAUSE", new Vector2(640 - Font.MeasureString("PAUSE").X / 2, 360 - Font.MeasureString("0").Y / 2), Color.White, 0, Vector2.Zero, 1f, SpriteEffects.None, 0);
            }
        }

        /// <summary>
        /// While the player is hit, waits for the lose voice to end and then restarts the attempt.
        /// Otherwise applies gravity, horizontal motion, hit boxes, airborne detection, counters,
        /// eased drawing and animation for each runner, then resolves tile contact through
        /// Man_Detect_Tile.
        /// </summary>
        private void Man_Move()
        {
            for (int i = 0; i < Man.Length; i++)
            {
                if (Man[0].Is_Hit)
                {
                    // Only the i == 0 pass restarts, so the retry happens once even though the
                    // loop runs for both runners.
                    if (i == 0 && !VO_Lose.IsPlaying) { Init_Level(true); }
                }
                else
                {
                    Man[i].Position.Y += Man[i].Gravity;
                    // A runner that falls below the screen is hit with no tile to flash (-1).
                    if (Man[i].Position.Y > 720 && !Man[i].Is_Hit) Man_Init_Boom(i, -1);

                    if (i == 0)
                    {
                        if (Man[i].Is_TakeDown && Man[i].TakeDown_Phase == 0) Man[i].Position.X += 2;
                    }
                    else
                    {
                        if (!Man[0].Is_TakeDown) Man[i].Position.X -= AI_Speed;
                    }

                    Man_Update_Box(i);

                    // Landing resets Gravity to 1, and this frame's +1 makes it 2; a runner still
                    // on a tile is reset to 1 by Man_Detect_Tile before the next check. A runner
                    // with no tile under it keeps 2, so on the next frame it is switched to the
                    // airborne pose.
                    if (Man[i].Gravity > 1 && !Man[i].Is_Rolling)
                    {
                        Man[i].Is_Sliding = false;
                        Man[i].Is_Vaulting = false;
                        if (i == 0) Stop_Slide_FX();
                        Man[i].Is_Jumping = true;
                    }
                    
                    // Normal gravity grows by 1 a frame and stops at 24; the takedown lunge uses
                    // 0.25 a frame with no limit, so from speed -4 it rises for 16 frames, about
                    // 34 px.
                    if (Man[i].Is_TakeDown) Man[i].Gravity += 0.25f; else if (Man[i].Gravity < 24) Man[i].Gravity += 1f;
                    if (Man[0].Gravity > Peak_Gravity) Peak_Gravity = Man[0].Gravity;

                    if (Man[i].Vault_Counter > 0) Man[i].Vault_Counter--;
                    if (Man[i].Roll_Counter > 0) Man[i].Roll_Counter--;
                    if (Man[i].Slide_Counter > 0) Man[i].Slide_Counter--;

                    // The drawn position moves a fifth of the way to the real one each frame to
                    // smooth the 32 px pose steps, but snaps while jumping so the arc is drawn
                    // exactly.
                    Man[i].Draw_Position += (Man[i].Position - Man[i].Draw_Position) / 5;
                    if (Man[i].Is_Jumping) Man[i].Draw_Position = Man[i].Position;
                    
                    if (!Man[i].Is_Hit)
                    {
                        // The run animation steps back one of the 10 frames every 3 updates, a
                        // 30-update cycle; the player's footstep plays on frames 3 and 8, twice
                        // per cycle, only while running.
                        Man[i].Frame_Counter++;
                        if (Man[i].Frame_Counter >= 3)
                        {
                            Man[i].Frame_Counter = 0;
                            Man[i].Frame--;
                            if (Man[i].Frame < 0) Man[i].Frame = image_man_run.Length - 1;
                            if (i == 0 && !Man[i].Is_TakeDown && !Man[i].Is_Jumping && !Man[i].Is_Rolling && !Man[i].Is_Sliding && !Man[i].Is_Vaulting)
                            {
                                if (Man[i].Frame == 3 || Man[i].Frame == 8) MySoundBank.PlayCue("walk");
                            }
                        }
                    }
                }
            }
            if (!Try_Again) Man_Detect_Tile();

        }

        private void Man_Draw()
        {
            for (int i = 0; i < Man.Length; i++)
            {

                // Before the level begins, both runners stand pinned to the ground line at y 648
                // minus a tile, whatever their Position.Y.
                if (!Begin)
                {
                    if (i == 0) spriteBatch.Draw(image_man_stand1, new Vector2(Man[i].Draw_Position.X, 648 - image_tile_regular.Height - image_man_stand1.Height), null, Color.White, 0f, new Vector2(image_man_stand1.Width / 2, 0), 1f, SpriteEffects.None, 0f);
                    else spriteBatch.Draw(image_man_stand2, new Vector2(Man[i].Draw_Position.X, 648 - image_tile_regular.Height - image_man_stand2.Height), null, Color.White, 0f, new Vector2(image_man_stand2.Width / 2, 0), 1f, SpriteEffects.None, 0f);
                }
                else
                {
                    if (Man[0].TakeDown_Phase == 1)
                    {
                        if (i == 0) spriteBatch.Draw(image_man_caught1, new Vector2(Man[i].Draw_Position.X, 648 - image_tile_regular.Height - image_man_caught1.Height), null, Color.White, 0f, new Vector2(image_man_caught1.Width / 2, 0), 1f, SpriteEffects.None, 0f);
                        else spriteBatch.Draw(image_man_caught2, new Vector2(Man[i].Draw_Position.X, 648 - image_tile_regular.Height - image_man_caught2.Height), null, Color.White, 0f, new Vector2(image_man_caught2.Width / 2, 0), 1f, SpriteEffects.None, 0f);
                    }
                    else
                    {
                        // Pose precedence is jump (lunge during a takedown), vault, roll, slide,
                        // run; Man_Detect_Tile picks the body box in the same order.
                        if (Man[i].Is_Jumping)
                        {
                            if (Man[i].Is_TakeDown) spriteBatch.Draw(image_man_lunge, Man[i].Draw_Position, null, Color.White, 0f, new Vector2(image_man_lunge.Width / 2, 0), 1f, SpriteEffects.None, 0f);
                            else spriteBatch.Draw(image_man_jump, Man[i].Draw_Position, null, Color.White, 0f, new Vector2(image_man_jump.Width / 2, 0), 1f, SpriteEffects.None, 0f);
                        }
                        else if (Man[i].Is_Vaulting) spriteBatch.Draw(image_man_vault, Man[i].Draw_Position, null, Color.White, 0f, new Vector2(image_man_vault.Width / 2, 0), 1f, SpriteEffects.None, 0f);
                        else if (Man[i].Is_Rolling) spriteBatch.Draw(image_man_roll, new Vector2(Man[i].Position.X, Man[i].Position.Y + 16), null, Color.White, MathHelper.ToRadians(-Man[i].Roll_Counter * 25), new Vector2(image_man_roll.Width / 2, image_man_roll.Height / 2), 1f, SpriteEffects.None, 0f);
                        else if (Man[i].Is_Sliding) spriteBatch.Draw(image_man_slide, Man[i].Draw_Position, null, Color.White, 0f, new Vector2(image_man_slide.Width / 2, 0), 1f, SpriteEffects.None, 0f);
                        else spriteBatch.Draw(image_man_run[Man[i].Frame], Man[i].Draw_Position, null, Color.White, 0f, new Vector2(image_man_run[Man[i].Frame].Width / 2, 0), 1f, SpriteEffects.None, 0f);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the runner's body boxes from Position, which is its top centre: the run box is
        /// 14 px wide and 48 tall from 15 px down, and the other pose boxes are 23 px tall from 8
        /// px down. These catch walls and ceilings; feet are tested separately in Man_Detect_Tile.
        /// </summary>
        private void Man_Update_Box(int i)
        {
            Man[i].Box_Run.Min = new Vector3(Man[i].Position.X - image_man_run[0].Width / 2, Man[i].Position.Y + 15, 0);
            Man[i].Box_Run.Max = new Vector3(Man[i].Position.X - image_man_run[0].Width / 2 + 14, Man[i].Position.Y + 48 + 15, 0);
            Man[i].Box_Jump.Min = new Vector3(Man[i].Position.X - image_man_jump.Width / 2, Man[i].Position.Y + 8, 0);
            Man[i].Box_Jump.Max = new Vector3(Man[i].Position.X - image_man_run[0].Width / 2 + 14, Man[i].Position.Y + 23 + 8, 0);
            Man[i].Box_Vault.Min = new Vector3(Man[i].Position.X - image_man_run[0].Width / 2, Man[i].Position.Y + 8, 0);
            Man[i].Box_Vault.Max = new Vector3(Man[i].Position.X - image_man_run[0].Width / 2 + 14, Man[i].Position.Y + 23 + 8, 0);
            Man[i].Box_Roll.Min = new Vector3(Man[i].Position.X - image_man_roll.Width / 2, Man[i].Position.Y + 8, 0);
            Man[i].Box_Roll.Max = new Vector3(Man[i].Position.X - image_man_roll.Width / 2 + 15, Man[i].Position.Y + 23 + 8, 0);
            Man[i].Box_Slide.Min = new Vector3(Man[i].Position.X - image_man_run[0].Width / 2, Man[i].Position.Y + 8, 0);
            Man[i].Box_Slide.Max = new Vector3(Man[i].Position.X - image_man_run[0].Width / 2 + 14, Man[i].Position.Y + 23 + 8, 0);
        }

        /// <summary>
        /// Two passes per runner. The first finds the first solid tile its feet touch and resolves
        /// landing, vaulting, rolling, sliding or a kill tile. The second clears and recomputes the
        /// vault and duck prompts, runs tile toggles, and hits the runner if its body box meets a
        /// solid tile.
        /// </summary>
        private void Man_Detect_Tile()
        {
            for (int j = 0; j < Man.Length; j++)
            {
                if (!Man[j].Is_Hit)
                {
                    for (int i = 0; i < Tile.Count; i++)
                    {
                        // A 96 px window around the runner is checked first so boxes are built
                        // only for nearby tiles.
                        if (Tile[i].Position.X + X >= Man[j].Position.X - 96 && Tile[i].Position.X + X <= Man[j].Position.X + 96 && Tile[i].Position.Y >= Man[j].Position.Y - 96 && Tile[i].Position.Y <= Man[j].Position.Y + 96)
                        {
                            // A toggle tile is solid only in the state Level_Draw shows it in: an
                            // Off_To_On tile after toggling, any other before it.
                            if(!Tile[i].Is_Toggle || (Tile[i].Is_Toggle && ((Tile[i].Off_To_On && Tile[i].Is_Toggled) || (!Tile[i].Off_To_On && !Tile[i].Is_Toggled))))
                            {
                                Box_Tile.Min = new Vector3(Tile[i].Position.X + X, Tile[i].Position.Y, 0);
                                Box_Tile.Max = new Vector3(Tile[i].Position.X + X + 32, Tile[i].Position.Y + 32, 0);

                                // The feet box is a zero-height line at the feet: 32 px below
                                // Position when vaulting, rolling or sliding, 64 px when upright.
                                // It is wide while rising or level and ends 16 px past centre
                                // while falling.
                                if (Man[j].Is_Vaulting)
                                {
                                    Box_Man_Feet.Min = new Vector3(Man[j].Position.X - image_man_run[0].Width / 2, Man[j].Position.Y + 32, 0);
                                    Box_Man_Feet.Max = new Vector3(Man[j].Position.X + image_man_run[0].Width / 2 + 20, Man[j].Position.Y + 32, 0);
                                }

                                else if (Man[j].Is_Rolling)
                                {
                                    Box_Man_Feet.Min = new Vector3(Man[j].Position.X - image_man_roll.Width / 2, Man[j].Position.Y + 32, 0);
                                    Box_Man_Feet.Max = new Vector3(Man[j].Position.X - image_man_roll.Width / 2 + 31, Man[j].Position.Y + 32, 0);
                                }

                                else if (Man[j].Is_Sliding)
                                {
                                    Box_Man_Feet.Min = new Vector3(Man[j].Position.X - image_man_run[0].Width / 2, Man[j].Position.Y + 32, 0);
                                    Box_Man_Feet.Max = new Vector3(Man[j].Position.X + 16, Man[j].Position.Y + 32, 0);
                                }
                                else
                                {
                                    if (Man[j].Gravity <= 0)
                                    {
                                        Box_Man_Feet.Min = new Vector3(Man[j].Position.X - image_man_run[0].Width / 2, Man[j].Position.Y + 64, 0);
                                        Box_Man_Feet.Max = new Vector3(Man[j].Position.X + image_man_run[0].Width / 2 + 20, Man[j].Position.Y + 64, 0);
                                    }
                                    else
                                    {
                                        Box_Man_Feet.Min = new Vector3(Man[j].Position.X - image_man_run[0].Width / 2, Man[j].Position.Y + 64, 0);
                                        Box_Man_Feet.Max = new Vector3(Man[j].Position.X + 16, Man[j].Position.Y + 64, 0);
                                    }
                                }

                                if (Box_Man_Feet.Intersects(Box_Tile))
                                {
                                    if (Tile[i].Type == tile_type.Kill)
                                    {
                                        // Kill tiles only hit a runner that is falling or level,
                                        // so rising into one from below through the feet line does
                                        // nothing.
                                        if (Man[j].Gravity >= 0) Man_Init_Boom(j, i);
                                    }
                                    else
                                    {
                                        // Touching a vault tile without vaulting takes neither
                                        // branch, so such a tile is not stood on; while vaulting,
                                        // the runner rides 32 px above whatever tile it touches
                                        // until Vault_Counter ends, then stands on it.
                                        if (!Man[j].Is_Sliding && (Tile[i].Type == tile_type.Vault || Man[j].Is_Vaulting))
                                        {
                                            if (Man[j].Is_Vaulting)
                                            {
                                                if (Man[j].Vault_Counter == 0)
                                                {
                                                    Man[j].Is_Vaulting = false;
                                                    if (j == 0) Stop_Slide_FX();
                                                    Box_Tile.Min = new Vector3(Tile[i].Position.X + X, Tile[i].Position.Y, 0);
                                                    Box_Tile.Max = new Vector3(Tile[i].Position.X + X + 32, Tile[i].Position.Y + 32, 0);
                                                    Man[j].Position.Y = Tile[i].Position.Y - 64;
                                                    Man[j].Draw_Position = Man[j].Position;
                                                }
                                                else Man[j].Position.Y = Tile[i].Position.Y - 32;

                                                Man[j].Gravity = 1f;
                                            }
                                        }
                                        else if (Man[j].Gravity >= 0)
                                        {
                                            // A landing faster than 15 (reached after falling
                                            // 0+1+...+15 = 120 px from rest) becomes a 32-frame
                                            // roll; an ordinary jump from flat ground lands
                                            // slower. B_Pressed is set so a held B does not slide
                                            // straight out of the roll.
                                            if (Man[j].Gravity > 15 || Man[j].Is_Rolling)
                                            {
                                                if (Man[j].Is_Rolling)
                                                {
                                                    if (Man[j].Roll_Counter == 0)
                                                    {
                                                        Man[j].Is_Rolling = false;
                                                        Man[j].Position.Y = Tile[i].Position.Y - 64;
                                                        Man[j].Draw_Position = Man[j].Position;
                                                    }
                                                    else Man[j].Position.Y = Tile[i].Position.Y - 32;
                                                }
                                                else
                                                {
                                                    Man[j].Position.Y = Tile[i].Position.Y - 32;
                                                    Man[j].Is_Rolling = true;
                                                    Man[j].Roll_Counter = 32;
                                                    B_Pressed = true;
                                                    if (j == 0) MySoundBank.PlayCue("roll");
                                                }
                                            }
                                            else if (Man[j].Is_Sliding)
                                            {
                                                // A slide keeps the runner low until its 56 frames
                                                // end, then stands it back up on the tile.
                                                if (Man[j].Slide_Counter == 0)
                                                {
                                                    Man[j].Is_Sliding = false;
                                                    Man[j].Position.Y = Tile[i].Position.Y - 64;
                                                    Man[j].Draw_Position = Man[j].Position;
                                                }
                                                else Man[j].Position.Y = Tile[i].Position.Y - 32;
                                            }
                                            else
                                            {
                                                // A plain landing puts Position 64 px above the tile
                                                // top so the upright feet line rests on it.
                                                Man[j].Position.Y = Tile[i].Position.Y - 64;
                                                if (Man[j].Is_Jumping && j == 0) MySoundBank.PlayCue("step");
                                            }
                                            
                                            if (Man[j].Is_Vaulting)
                                            {
                                                Man[j].Is_Vaulting = false;
                                                if (j == 0) Stop_Slide_FX();
                                            }
                                            // Landing from the takedown lunge moves it to phase 1,
                                            // which stops the lunge, switches the scroll to Slow
                                            // and draws the caught sprites.
                                            if (j == 0 && Man[j].Is_TakeDown && Man[j].TakeDown_Phase == 0 && Man[j].Is_Jumping) { Man[j].TakeDown_Phase = 1; SlideFX.Play(); }
                                            Man[j].Is_Jumping = false;
                                            Man[j].Gravity = 1f;
                                        }
                                        // Boxes are rebuilt after the Y change so the second pass
                                        // tests the corrected position; the break stops at the
                                        // first tile the feet touch.
                                        Man_Update_Box(j);
                                    }
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            for (int j = 0; j < Man.Length; j++)
            {
                // The prompts are cleared every frame and set again below, so they vanish as soon
                // as the tile leaves range.
                Man[j].Ok_To_Vault = false;
                Man[j].Ok_To_Duck = false;

                if (!Man[j].Is_Hit)
                {
                    for (int i = 0; i < Tile.Count; i++)
                    {
                        if (j == 0)
                        {
                            // Toggle animations count down once a frame, on the player's pass
                            // only, so the two-runner loop does not run them twice as fast; they
                            // pause while the player is hit.
                            if (Tile[i].Toggle_Counter > 0) Tile[i].Toggle_Counter--;
                        }
                        if (j == 1)
                        {
                            // A toggle tile flips once the computer runner's x is 56 px past the
                            // tile's screen x; a tile at screen x 500 flips when that runner
                            // passes 556. Each flips once per attempt.
                            if (Tile[i].Is_Toggle && !Tile[i].Is_Toggled && Man[j].Position.X > Tile[i].Position.X + X + 56)
                            {
                                Tile[i].Is_Toggled = true;
                                Tile[i].Toggle_Counter = Tile[i].Toggle_Counter_Max;
                            }
                        }

                        // Vault reach is a solid vault tile with screen x between 10 px behind and
                        // 50 px ahead of the runner; duck reach is 0 to 50 px ahead. When several
                        // tiles qualify the last one in the list is kept.
                        if (Tile[i].Type == tile_type.Vault && (!Tile[i].Is_Toggle || (Tile[i].Is_Toggle && ((Tile[i].Off_To_On && Tile[i].Is_Toggled) || (!Tile[i].Off_To_On && !Tile[i].Is_Toggled)))) && Tile[i].Position.X + X > Man[j].Position.X - 10 && Tile[i].Position.X + X < Man[j].Position.X + 50)
                        {
                            Man[j].Ok_To_Vault = true;
                            Man[j].Vault_Tile = i;
                        }
                        if (Tile[i].Type == tile_type.Duck && (!Tile[i].Is_Toggle || (Tile[i].Is_Toggle && ((Tile[i].Off_To_On && Tile[i].Is_Toggled) || (!Tile[i].Off_To_On && !Tile[i].Is_Toggled)))) && Tile[i].Position.X + X > Man[j].Position.X && Tile[i].Position.X + X < Man[j].Position.X + 50)
                        {
                            Man[j].Ok_To_Duck = true;
                            Man[j].Duck_Tile = i;
                        }
                        if (Tile[i].Position.X + X >= Man[j].Position.X - 96 && Tile[i].Position.X + X <= Man[j].Position.X + 96 && Tile[i].Position.Y >= Man[j].Position.Y - 96 && Tile[i].Position.Y <= Man[j].Position.Y + 96)
                        {
                            if (!Tile[i].Is_Toggle || (Tile[i].Is_Toggle && ((Tile[i].Off_To_On && Tile[i].Is_Toggled) || (!Tile[i].Off_To_On && !Tile[i].Is_Toggled))))
                            {
                                Box_Tile.Min = new Vector3(Tile[i].Position.X + X, Tile[i].Position.Y, 0);
                                Box_Tile.Max = new Vector3(Tile[i].Position.X + X + 32, Tile[i].Position.Y + 32, 0);

                                // The body box follows the current pose, and the first solid tile
                                // it meets hits the runner and ends this runner's scan.
                                if (Man[j].Is_Jumping)
                                {
                                    if (Man[j].Box_Jump.Intersects(Box_Tile))
                                    {
                                        Man_Init_Boom(j, i);
                                        break;
                                    }
                                }
                                else if (Man[j].Is_Vaulting)
                                {
                                    if (Man[j].Box_Vault.Intersects(Box_Tile))
                                    {
                                        Man_Init_Boom(j, i);
                                        break;
                                    }
                                }
                                else if (Man[j].Is_Rolling)
                                {
                                    if (Man[j].Box_Roll.Intersects(Box_Tile))
                                    {
                                        Man_Init_Boom(j, i);
                                        break;
                                    }
                                }
                                else if (Man[j].Is_Sliding)
                                {
                                    if (Man[j].Box_Slide.Intersects(Box_Tile))
                                    {
                                        Man_Init_Boom(j, i);
                                        break;
                                    }
                                }
                                else
                                {
                                    if (Man[j].Box_Run.Intersects(Box_Tile))
                                    {
                                        Man_Init_Boom(j, i);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }

        } //end detect_tile

        /// <summary>
        /// Marks runner j hit, records the tile for flashing unless i is -1 (a fall), stops the
        /// slide sound and tutorial voice, and starts a lose voice; Man_Move restarts the attempt
        /// once that voice is done when runner 0 is the one hit.
        /// </summary>
        private void Man_Init_Boom(int j, int i)
        {
            Man[j].Is_Hit = true;
            Man[j].Hit_Counter = Man[j].Hit_Counter_Max;
            if (i > -1) Flash_Tile = i;
            Stop_Slide_FX();
            VO_Tutorial.Stop(AudioStopOptions.Immediate);
            VO_Tutorial = MySoundBank.GetCue("tutorial1");
            // Levels 1 to 3 use the tutorial fail line, later ones a random lose line.
            if (Level < 4) VO_Lose = MySoundBank.GetCue("tutorialfail");
            else VO_Lose = MySoundBank.GetCue("lose" + MyMath.GetRandomInteger(1, 18));
            VO_Lose.Play();
        }

        private void Building_Draw()
        {
            // Back buildings move at 0.8 of the scroll and front ones at 0.9, so both drift slower
            // than the tiles for depth.
            for (int i = 0; i < Building.Count; i++) if (Building[i].Back) spriteBatch.Draw(image_building, new Vector2(Building[i].X + (X * 0.8f), 648 - (image_building.Height * 0.75f) + Building[i].Offset), null, new Color(255,255,255,128), 0, new Vector2(image_building.Width / 2, 0), 0.75f, SpriteEffects.None, 0);
            for (int i = 0; i < Building.Count; i++) if (!Building[i].Back) spriteBatch.Draw(image_building, new Vector2(Building[i].X + (X * 0.9f), 648 - image_building.Height + Building[i].Offset), null, Color.White, 0, new Vector2(image_building.Width / 2, 0), 1f, SpriteEffects.None, 0);
        }

        private void Help_Nav()
        {
            Control = GamePad.GetState((PlayerIndex)Primary_Pad);
            // Either Back or B leaves; setting both latches keeps that press from acting again on
            // the title.
            if (Control.Buttons.Back == ButtonState.Pressed || Control.Buttons.B == ButtonState.Pressed)
            {
                FadeTo(state.Title);
                MySoundBank.PlayCue("click");
                Back_Pressed = true;
                B_Pressed = true;
            }
        }

        private void Help_Draw()
        {
            spriteBatch.Draw(image_help, new Vector2(640 - (image_help.Width / 2) + 3, 360 - (image_help.Height / 2)), Color.White);
            spriteBatch.Draw(image_control_back, new Vector2(128, 648 - (image_control_back.Height / 2)), null, Color.White, 0f, new Vector2(0, image_control_back.Height / 2), 1f, SpriteEffects.None, 0f);
            spriteBatch.DrawString(Font, "BACK", new Vector2(128 + image_control_back.Width + 5, 648 - (image_control_back.Height / 2) + 2), Color.Black, 0, new Vector2(0, Font.MeasureString("0").Y / 2), 0.75f, SpriteEffects.None, 0);
        }

        /// <summary>
        /// Icons sit at x 720 and labels at 750, rows 40 px apart from y 290. The first row says
        /// Continue once a level has been started; the fifth row shows Unlock in trial mode and
        /// Start NEW game only when there is progress to delete, matching what LB does in
        /// Title_Nav.
        /// </summary>
        private void Draw_Main_Menu_Short()
        {
            int l1 = 1280 - 560;
            int l2 = l1 + 30;
            int ySpace = 40;
            int top = 290;

            spriteBatch.Draw(image_control_a, new Vector2(l1, top), null, Color.White, 0f, new Vector2(image_control_a.Width / 2, image_control_a.Height / 2), 1f, SpriteEffects.None, 0f);
            if (Level == 0) spriteBatch.DrawString(Font, "Play", new Vector2(l2, top), Color.Black, 0, new Vector2(0, Font.MeasureString("0").Y / 2), 1f, SpriteEffects.None, 0);
            else spriteBatch.DrawString(Font, "Continue", new Vector2(l2, top), Color.Black, 0, new Vector2(0, Font.MeasureString("0").Y / 2), 1f, SpriteEffects.None, 0);
            spriteBatch.Draw(image_control_x, new Vector2(l1, top + ySpace), null, Color.White, 0f, new Vector2(image_control_x.Width / 2, image_control_x.Height / 2), 1f, SpriteEffects.None, 0f);
            spriteBatch.DrawString(Font, "How To Play", new Vector2(l2, top + ySpace), Color.Black, 0, new Vector2(0, Font.MeasureString("0").Y / 2), 1f, SpriteEffects.None, 0);
            spriteBatch.Draw(image_control_y, new Vector2(l1, top + ySpace * 2), null, Color.White, 0f, new Vector2(image_control_x.Width / 2, image_control_x.Height / 2), 1f, SpriteEffects.None, 0f);
            spriteBatch.DrawString(Font, "Bluefin Studio", new Vector2(l2, top + ySpace * 2), Text_Color, 0, new Vector2(0, Font.MeasureString("0").Y / 2), 1f, SpriteEffects.None, 0);
            if (Guide.IsTrialMode)
            {
                spriteBatch.Draw(image_control_b, new Vector2(l1, top + ySpace * 3), null, Color.White, 0f, new Vector2(image_control_b.Width / 2, image_control_b.Height / 2), 1f, SpriteEffects.None, 0f);
                if (Music_Is_On) spriteBatch.DrawString(Font, "Music (on)", new Vector2(l2, top + ySpace * 3), Text_Color, 0, new Vector2(0, Font.MeasureString("0").Y / 2), 1f, SpriteEffects.None, 0);
                else spriteBatch.DrawString(Font, "Music (off)", new Vector2(l2, top + ySpace * 3), Text_Color, 0, new Vector2(0, Font.MeasureString("0").Y / 2), 1f, SpriteEffects.None, 0);
                spriteBatch.Draw(image_control_lb, new Vector2(l1, top + ySpace * 4), null, Color.White, 0f, new Vector2(image_control_lb.Width / 2, image_control_lb.Height / 2), 1f, SpriteEffects.None, 0f);
                spriteBatch.DrawString(Font, "Unlock Full Game", new Vector2(l2, top + ySpace * 4), Text_Color, 0, new Vector2(0, Font.MeasureString("0").Y / 2), 1f, SpriteEffects.None, 0);
            }
            else
            {
                spriteBatch.Draw(image_control_b, new Vector2(l1, top + ySpace * 3), null, Color.White, 0f, new Vector2(image_control_b.Width / 2, image_control_b.Height / 2), 1f, SpriteEffects.None, 0f);
                if (Music_Is_On) spriteBatch.DrawString(Font, "Music (on)", new Vector2(l2, top + ySpace * 3), Text_Color, 0, new Vector2(0, Font.MeasureString("0").Y / 2), 1f, SpriteEffects.None, 0);
                else spriteBatch.DrawString(Font, "Music (off)", new Vector2(l2, top + ySpace * 3), Text_Color, 0, new Vector2(0, Font.MeasureString("0").Y / 2), 1f, SpriteEffects.None, 0);
                if (Level > 0)
                {
                    spriteBatch.Draw(image_control_lb, new Vector2(l1, top + ySpace * 4), null, Color.White, 0f, new Vector2(image_control_lb.Width / 2, image_control_lb.Height / 2), 1f, SpriteEffects.None, 0f);
                    spriteBatch.DrawString(Font, "Start NEW game", new Vector2(l2, top + ySpace * 4), Text_Color, 0, new Vector2(0, Font.MeasureString("0").Y / 2), 1f, SpriteEffects.None, 0);
                }
            }
        }

        /// <summary>
        /// Lists Menu_Items from y 360, 40 px apart, dropping the last item ("Unlock Full Game")
        /// outside trial mode, with the pointer beside Menu_Selection wobbling by Sin(Pulse).
        /// </summary>
        private void Draw_Main_Menu_Long()
        {
            int l1 = 300;
            int ySpace = 40;
            int ypos = 360;

            int max;
            if (Guide.IsTrialMode) max = Menu_Items.Length;
            else max = Menu_Items.Length - 1;
            for (int i = 0; i < max; i++)
            {
                if (Menu_Items[i] == "Music")
                {
                    if (Music_Is_On) spriteBatch.DrawString(Font, Menu_Items[i] + " (on)", new Vector2(l1, i * ySpace + ypos), Text_Color, 0, new Vector2(0, Font.MeasureString("0").Y / 2), 1f, SpriteEffects.None, 0);
                    else spriteBatch.DrawString(Font, Menu_Items[i] + " (off)", new Vector2(l1, i * ySpace + ypos), Text_Color, 0, new Vector2(0, Font.MeasureString("0").Y / 2), 1f, SpriteEffects.None, 0);
                }
                else spriteBatch.DrawString(Font, Menu_Items[i], new Vector2(l1, i * ySpace + ypos), Text_Color, 0, new Vector2(0, Font.MeasureString("0").Y / 2), 1f, SpriteEffects.None, 0);
                if (i == Menu_Selection) spriteBatch.Draw(image_menu_pointer, new Vector2(l1 - image_menu_pointer.Width - 5 + (float)Math.Sin(Pulse), i * ySpace + ypos - (image_menu_pointer.Height / 2)), Color.White);
            }
        }

        /// <summary>
        /// Only records the target and starts the fade out; FadeScreen switches State when the
        /// overlay is fully black.
        /// </summary>
        private void FadeTo(state next_state)
        {
            TargetState = next_state;
            FadeTarget = 255;
        }

        /// <summary>
        /// The overlay gains 15 alpha a frame up to 255 (17 frames), switches State, runs the new
        /// state's setup, then loses 15 a frame back to 0. Nothing moves while a save countdown
        /// runs.
        /// </summary>
        private void FadeScreen()
        {
            if (SaveGameRequested == 0)
            {
                if (Fade < FadeTarget)
                {
                    Fade += 15;
                    if (Fade >= FadeTarget)
                    {
                        Fade = FadeTarget;
                        State = TargetState;
                        if (State == state.Title) Init_Title();
                        if (State == state.MIROVIA) MIROVIA_Init();
                        if (State == state.Play) Init_Level(false);
                        FadeTarget = 0;
                    }
                }

                // This also runs on the frame the target is reached, so full black shows for one
                // frame before fading in.
                if (Fade >= FadeTarget)
                {
                    Fade -= 15;
                    if (Fade <= FadeTarget) Fade = FadeTarget;
                }
            }
        }

        /// <summary>
        /// Pauses the music and any playing lose or tutorial voice so they resume from the same
        /// point.
        /// </summary>
        private void Pause_Game()
        {
            if (Music.IsPlaying) Music.Pause();
            if (VO_Lose.IsPlaying) VO_Lose.Pause();
            if (VO_Tutorial.IsPlaying) VO_Tutorial.Pause();
            Pause = true;
        }

        private void UnPause_Game()
        {
            // Unpausing needs a connected storage device and the primary pad signed in as the same
            // profile that started; otherwise the game stays paused and Check_Profile raises the
            // sign-in or storage message.
            if (storagedevice != null && storagedevice.IsConnected && Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers[(PlayerIndex)Primary_Pad] != null && Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers[(PlayerIndex)Primary_Pad].Gamertag == Primary_Player_Name)
            {
                if (Music.IsPaused) Music.Resume();
                if (VO_Lose.IsPaused) VO_Lose.Resume();
                if (VO_Tutorial.IsPaused) VO_Tutorial.Resume();
                Pause = false;
                Guide_Paused = false;
            }
        }

        /// <summary>
        /// Shuffles Tracks into Playlist by drawing a random remaining name each time, so every
        /// track appears once, and restarts playback at its first entry.
        /// </summary>
        private void Create_Playlist()
        {
            List<string> tracks = new List<string>();
            for (int i = 0; i < Tracks.Length; i++) tracks.Add(Tracks[i]);
            Playlist = new List<string>();
            for (int i = 0; i < Tracks.Length; i++)
            {
                int j = MyMath.GetRandomInteger(0, tracks.Count - 1);
                Playlist.Add(tracks[j]);
                tracks.RemoveAt(j);
            }
            Track = 0;
        }

        /// <summary>
        /// Starts the next playlist track whenever none is playing, wrapping after the last; with
        /// music off no new track starts.
        /// </summary>
        private void Play_Music()
        {
            if (!Music.IsPlaying && Music_Is_On)
            {
                Music = MySoundBank.GetCue(Playlist[Track]);
                Music.Play();
                Track++;
                if (Track > (Playlist.Count - 1)) Track = 0;
            }
        }

        /// <summary>
        /// Stops the slide loop and fetches a new cue so the next SlideFX.Play() has an unplayed
        /// cue.
        /// </summary>
        private void Stop_Slide_FX()
        {
            SlideFX.Stop(AudioStopOptions.Immediate);
            SlideFX = MySoundBank.GetCue("slide");
        }

        /// <summary>
        /// Only records the box; Error_Show opens it on a later update when the Guide is free, and
        /// Update's other work waits while Show is set.
        /// </summary>
        private void Error_Call(PlayerIndex player, string title, string text, List<string> buttons, MessageBoxIcon alert)
        {
            Error.Player = player;
            Error.Show = true;
            Error.Requested = true;
            Error.Title = title;
            Error.Text = text;
            Error.Buttons = buttons;
            Error.Alert = alert;
        }

        /// <summary>
        /// Opens the requested message box once the Guide is free, then, when the player answers,
        /// acts on the answer by the box's title and text and clears Show so Update resumes.
        /// </summary>
        private void Error_Show()
        {
            if (Error.Show)
            {
                if (!Guide.IsVisible && Error.Requested)
                {
                    try
                    {
                        // The box cannot open while another Guide UI is showing. If it throws,
                        // Requested stays set and the next frame tries again.
                        Error.Result = Guide.BeginShowMessageBox(Error.Player, Error.Title, Error.Text, Error.Buttons, 0, Error.Alert, null, null);
                        Error.Requested = false;
                    }
                    catch
                    {
                        
                    }
                }

                if (!Error.Requested && Error.Result.IsCompleted)
                {
                    int? i = null;
                    // Only WARNING boxes read the choice; EndShowMessageBox gives the button
                    // index, so 1 is the second button in each two-button list.
                    if (Error.Title == "WARNING")
                    {
                        i = Guide.EndShowMessageBox(Error.Result);
                        if (i == 1 && i != null)
                        {
                            if (Error.Text == "DELETE SAVE FILE?")
                            {
                                CreateData();
                                SaveGameRequested = 30;
                            }
                            else
                            {
                                // Quitting a level restores the last saved or loaded level,
                                // undoing Init_Level's increment, so Continue restarts the level
                                // that was being played.
                                Load_Set();
                                VO_Lose.Stop(AudioStopOptions.Immediate);
                                VO_Lose = MySoundBank.GetCue("lose1");
                                VO_Tutorial.Stop(AudioStopOptions.Immediate);
                                VO_Tutorial = MySoundBank.GetCue("tutorial1");
                                Stop_Slide_FX();
                                FadeTo(state.Title);
                            }
                        }
                    }
                    else if (Error.Title == "Select Storage Device" || Error.Title == "Memory Unit Removed")
                    {
                        // Both storage boxes force LoadData to show the selector again. After a
                        // removed memory unit, No_Load makes that pass skip reading the file, so
                        // the level in memory is kept.
                        if (Error.Title == "Memory Unit Removed") Error.No_Load = true;
                        DataLoaded = false;
                        StorageDeviceSelected = false;
                    }
                    else Guide.EndShowMessageBox(Error.Result);
                    Error.Show = false;
                }
            }
        }

        //save & load
        private void LoadData(Game1.SaveGameData data)
        {
            // Spread over several updates by Check_Profile: the first call opens the storage
            // selector, later calls wait for it, and on completion it opens the container and
            // reads the save, or creates the file and schedules a save of level 0. DataLoaded
            // becomes true once the selector finishes without failure, even with no device
            // returned; Check_Profile then asks for a device.
            if (!Microsoft.Xna.Framework.GamerServices.Guide.IsVisible)
            {
                if (!StorageDeviceSelected)
                {
                    try
                    {
                        // Opening the selector can throw when the Guide is busy; the catch below
                        // returns to PRESS START and clears the flags so the flow can be started
                        // again.
                        iasyncresult = Microsoft.Xna.Framework.GamerServices.Guide.BeginShowStorageDeviceSelector((PlayerIndex)Primary_Pad, null, null);
                        StorageDeviceSelected = true;
                    }
                    catch
                    {
                        Signed_In = false;
                        DataLoaded = false;
                        StorageDeviceSelected = false;
                        Press_Start = true;
                    }
                }
                if (StorageDeviceSelected && iasyncresult.IsCompleted)
                {
                    // If no usable device comes back, no file is read and DataLoaded still becomes
                    // true below; Check_Profile then raises the select-storage box, whose handler
                    // clears the flags so the selector opens again.
                    storagedevice = Microsoft.Xna.Framework.GamerServices.Guide.EndShowStorageDeviceSelector(iasyncresult);

                    if (storagedevice != null && storagedevice.IsConnected)
                    {
                        // After a memory-unit removal this pass reads nothing and keeps the level
                        // in memory; No_Load is then cleared.
                        if (!Error.No_Load)
                        {
                            try
                            {
                                container = storagedevice.OpenContainer(File_Name);
                            }
                            catch
                            {
                                CreateData();
                                Signed_In = false;
                                DataLoaded = false;
                                StorageDeviceSelected = false;
                                Press_Start = true;
                                Error_Call((PlayerIndex)Primary_Pad, "FILE LOAD ERROR", "The SAVE file may have become corrupted.  Restarting the game may correct this.  If that fails, use the Dashboard to remove the file named '" + File_Name + "' from the Storage Device.", new List<string> { "Ok" }, MessageBoxIcon.Warning);
                            }

                            // The catch above clears StorageDeviceSelected, which skips the file
                            // work when the container failed to open.
                            if (StorageDeviceSelected)
                            {
                                string filename = Path.Combine(container.Path, File_Name + ".sav");

                                // A missing file is created empty and the countdown writes level 0
                                // into it 30 updates later.
                                if (!File.Exists(filename))
                                {
                                    filestream = File.Open(filename, FileMode.CreateNew);
                                    CreateData();
                                    SaveGameRequested = 30;
                                }
                                else
                                {
                                    try
                                    {
                                        filestream = File.Open(filename, FileMode.Open);

                                        XmlSerializer xmlserializer = new XmlSerializer(typeof(Game1.SaveGameData));

                                        // The file is XML written by SaveData; a failed read
                                        // resets progress, returns to PRESS START and shows the
                                        // corrupted-file message.
                                        savegamedata = (Game1.SaveGameData)xmlserializer.Deserialize(filestream);

                                        Load_Set();
                                    }
                                    catch
                                    {
                                        CreateData();
                                        Signed_In = false;
                                        DataLoaded = false;
                                        StorageDeviceSelected = false;
                                        Press_Start = true;
                                        Error_Call((PlayerIndex)Primary_Pad, "FILE LOAD ERROR", "The SAVE file may have become corrupted.  Restarting the game may correct this.  If that fails, use the Dashboard to remove the file named '" + File_Name + "' from the Storage Device.", new List<string> { "Ok" }, MessageBoxIcon.Warning);
                                    }
                                }

                                // The stream and container are released after either branch so
                                // SaveData can open them again.
                                if (filestream != null) filestream.Close();
                                container.Dispose();
                            }
                        }
                        Error.No_Load = false;
                    }

                    if (StorageDeviceSelected) DataLoaded = true;
                }
            }
        }

        /// <summary>
        /// Writes the current level to the save file when the primary profile is signed in, the
        /// selector has finished and the device is connected; otherwise it returns without writing
        /// or raising a message.
        /// </summary>
        private void SaveData()
        {
            if (Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers[(PlayerIndex)Primary_Pad] != null)
            {
                if (iasyncresult.IsCompleted)
                {
                    if (storagedevice != null)
                    {
                        if (storagedevice.IsConnected)
                        {
                            try
                            {
                                container = storagedevice.OpenContainer(File_Name);
                                string filename = Path.Combine(container.Path, File_Name + ".sav");
                                
                                // FileMode.Create replaces any existing file, so the save always
                                // holds exactly one serialized SaveGameData.
                                filestream = File.Open(filename, FileMode.Create);

                                XmlSerializer xmlserializer = new XmlSerializer(typeof(Game1.SaveGameData));

                                // Level is copied into savegamedata just before serializing, so
                                // the file gets the value at the moment the countdown ends.
                                Save_Set();

                                xmlserializer.Serialize(filestream, savegamedata);
                                
                                filestream.Close();
                                container.Dispose();
                            }
                            catch 
                            {
                                // A failed write still releases the file and the container, so a
                                // later save can open them, and tells the player nothing was saved.
                                if (filestream != null) filestream.Close();
                                if (container != null) container.Dispose();
                                Error_Call((PlayerIndex)Primary_Pad, "FILE SAVE ERROR", "The game could not be saved to the Storage Device.", new List<string> { "Ok" }, MessageBoxIcon.Warning);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resets progress to before level 1; a following save writes 0, and the short menu shows
        /// Play instead of Continue.
        /// </summary>
        private void CreateData()
        {
            Level = 0;
        }

        /// <summary>
        /// Copies the loaded or last saved level back into the game; used after a read and when
        /// quitting a level.
        /// </summary>
        private void Load_Set()
        {
            Level = savegamedata.Level;
        }

        private void Save_Set()
        {
            savegamedata.Level = Level;
        }
      
        /// <summary>
        /// Runs every update outside Load and Splash once Start has chosen a pad. If the pad has no
        /// profile, or a different one than the one that started, it alternates between a message
        /// and the sign-in screen. Otherwise it records the profile on the first pass, loads save
        /// data until done, and then watches for a missing or removed storage device.
        /// </summary>
        private void Check_Profile()
        {
            if (Uses_Data && !Press_Start && State != state.Load && State != state.Splash)
            {
                if (Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers[(PlayerIndex)Primary_Pad] == null || (Signed_In && Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers[(PlayerIndex)Primary_Pad].Gamertag != Primary_Player_Name))
                {
                    // The first miss shows a message and sets Warned; since Update waits for the
                    // box, the next check opens the sign-in screen and clears Warned, and each
                    // later miss repeats the pair.
                    if (!Error.Warned)
                    {
                        Error.Warned = true;
                        if (Signed_In) Error_Call((PlayerIndex)Primary_Pad, "Sign In", "You must Sign In to the Profile '" + Primary_Player_Name + "' to continue", new List<string> { "Ok" }, MessageBoxIcon.Warning);
                        else Error_Call((PlayerIndex)Primary_Pad, "Sign In", "You must Sign In to continue", new List<string> { "Ok" }, MessageBoxIcon.Alert);
                    }
                    else
                    {
                        Error.Warned = false;
                        Guide.ShowSignIn(1, false);
                    }
                }
                else
                {
                    // The gamertag is recorded only when Signed_In goes from false to true, so
                    // pressing Start again is what lets a new profile take over.
                    if (!Signed_In)
                    {
                        Signed_In = true;
                        Primary_Player_Name = Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers[(PlayerIndex)Primary_Pad].Gamertag;
                    }
                    else if (DataLoaded == false) LoadData(savegamedata);
                    else
                    {
                        // These boxes reappear every update after being closed until a device is
                        // selected or reconnected; their handler in Error_Show makes LoadData run
                        // again.
                        if (storagedevice == null) Error_Call((PlayerIndex)Primary_Pad, "Select Storage Device", "You must select a Storage Device to continue.", new List<string> { "Ok" }, MessageBoxIcon.Warning);
                        else if (!storagedevice.IsConnected) Error_Call((PlayerIndex)Primary_Pad, "Memory Unit Removed", "The Memory Unit was removed.  You must select a Storage Device to continue.  Please replace the Memory Unit or the Hard Drive will automatically be selected as new the Storage Device.", new List<string> { "Ok" }, MessageBoxIcon.Warning);
                    }
                }
            }
        }
        
        /// <summary>
        /// Serialized by XmlSerializer in SaveData and LoadData, so it stays public with public
        /// fields and a parameterless constructor; an element missing from an older file leaves
        /// that field at its default.
        /// </summary>
        [Serializable]
        public class SaveGameData
        {
            /// <summary>
            /// The only value saved: the last level started or beaten, 0 for a new game.
            /// </summary>
            public int Level;
        }
    }
}
