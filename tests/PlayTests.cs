/*
 * Drives the game through its levels with a scripted pad and checks its state between presses.
 * Each test runs inside Play, whose callback gets a driver d. The driver reads game fields by name
 * (Get, Man for a man by index, Of for any object), presses buttons, steps Frames and waits with
 * Until. Write_Save, called before Play, sets the level the game reads at sign-in. The game then
 * opens the level after it, so a save of 3 plays level 4, and quitting to the title drops back to
 * 3.
 */
using System;
using System.Collections;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Catch_Me_If_You_Can.Tests
{
    public class PlayTests : Harness
    {
        [Fact]
        public void Level_1_Is_Played_To_The_Takedown_And_A_Goes_On_To_Level_2()
        {
            Play(d =>
            {
                // With no save the game starts at level 1 with the first tutorial line, and
                // Run_Level plays the level out.
                d.To_Level();
                Assert.Equal(1, d.Get<int>("Level"));
                Assert.Equal("tutorial1", d.Get<Cue>("VO_Tutorial").Name);
                d.Run_Level();
                // TakeDown_Phase of man 0 is 1 once the level is run to its end, and the next
                // level waits for A.
                Assert.Equal(1, d.Man<int>(0, "TakeDown_Phase"));
                d.Press(Buttons.A);
                d.Until(() => d.Get<int>("Level") == 2, "level 2");
                Assert.Equal("tutorial2", d.Get<Cue>("VO_Tutorial").Name);
                Assert.False(d.Get<bool>("Begin"));
            });
        }

        [Fact]
        public void Tower_Jumped_Off_Lands_In_A_Roll()
        {
            // A save of 3 makes To_Level open level 4, which is the level that ends in the roll.
            Write_Save(3);
            Play(d =>
            {
                d.To_Level();
                d.Run_Level();
                Assert.Equal(4, d.Get<int>("Level"));
                Assert.True(d.Rolled);
            });
        }

        /// <summary>
        /// Running into the first wall crashes: the lose line plays, the wall flashes, and once the
        /// line ends the camera rewinds to the start and A begins again.
        /// </summary>
        [Fact]
        public void Crash_Flashes_The_Tile_Rewinds_And_Waits_For_A()
        {
            Play(d =>
            {
                d.To_Level();
                d.Press(Buttons.A);
                d.Until(() => d.Man<bool>(0, "Is_Hit"), "the crash");
                // Flash_Tile indexes the Tile list, so this picks out the wall that was hit.
                object wall = d.Get<IList>("Tile")[d.Get<int>("Flash_Tile")];
                Assert.Equal(new Vector2(24 * 32 + 128, 16 * 32 + 72), d.Of<Vector2>(wall, "Position"));
                Assert.Equal("tutorialfail", d.Get<Cue>("VO_Lose").Name);
                Assert.True(d.Get<Cue>("VO_Lose").IsPlaying);
                // The retry only comes after the lose line has finished, as the next assert
                // checks, and Until gets a third argument of 5000 for this longer wait.
                d.Until(() => d.Get<bool>("Try_Again"), "the retry", 5000);
                Assert.False(d.Get<Cue>("VO_Lose").IsPlaying);
                d.Until(() => !d.Get<bool>("Try_Again"), "the rewind");
                // After the rewind X is back at 0 and Begin is false, so nothing moves until A,
                // and the same frame as A already takes X below 0.
                Assert.Equal(0f, d.Get<float>("X"));
                Assert.False(d.Get<bool>("Begin"));
                d.Press(Buttons.A);
                Assert.True(d.Get<bool>("Begin"));
                Assert.True(d.Get<float>("X") < 0);
            });
        }

        [Fact]
        public void Start_Pauses_And_Resumes_And_An_Open_Guide_Pauses_Until_It_Closes()
        {
            Play(d =>
            {
                d.To_Level();
                d.Press(Buttons.A);
                d.Press(Buttons.Start);
                Assert.True(d.Get<bool>("Pause"));
                Assert.True(d.Get<Cue>("Music").IsPaused);
                Assert.True(d.Get<Cue>("VO_Tutorial").IsPaused);
                // X falls while the level runs, so an unchanged X over 10 paused frames shows the
                // game is frozen, and a lower X after Start shows it runs again.
                float x = d.Get<float>("X");
                d.Frames(10);
                Assert.Equal(x, d.Get<float>("X"));
                d.Press(Buttons.Start);
                Assert.False(d.Get<bool>("Pause"));
                Assert.False(d.Get<Cue>("Music").IsPaused);
                Assert.True(d.Get<float>("X") < x);

                // Back opens the quit box with Keep Playing selected and sets both Pause and
                // Guide_Paused. A picks Keep Playing, which clears the pause and stays in Play.
                d.Press(Buttons.Back);
                Assert.True(Guide.IsVisible);
                Assert.Contains("Guide: WARNING: QUIT GAME? (Warning) [> Keep Playing] [Return To Title Screen]", d.Printed);
                Assert.True(d.Get<bool>("Pause") && d.Get<bool>("Guide_Paused"));
                d.Press(Buttons.A);
                Assert.False(d.Get<bool>("Pause"));
                Assert.Equal("Play", d.State);
            });
        }

        [Fact]
        public void Quit_To_Title_Restores_The_Saved_Level()
        {
            Write_Save(3);
            Play(d =>
            {
                d.To_Level();
                Assert.Equal(4, d.Get<int>("Level"));
                d.Press(Buttons.Back);
                // DPadDown moves from Keep Playing to Return To Title Screen.
                d.Press(Buttons.DPadDown);
                d.Press(Buttons.A);
                d.Until(() => d.State == "Title" && d.Get<int>("Fade") == 0, "the title");
                // The level read back is the saved 3, not the 4 in progress.
                Assert.Equal(3, d.Get<int>("Level"));
            });
        }
    }
}
