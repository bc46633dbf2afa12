/*
 * Checks trial mode against the full game through the driver d. The first test runs with
 * Guide.IsTrialMode as Play leaves it, and the others set it to false first. In trial, play stops
 * after level 7, the save is left alone, and unlocking asks for a signed-in profile. The full game
 * saves after each level, lets the save be deleted from the title, and after level 30 saves level
 * 0.
 */
using System.IO;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Catch_Me_If_You_Can.Tests
{
    public class TrialTests : Harness
    {
        /// <summary>
        /// The unlock box text, counted in d.Printed to tell the first showing from the second.
        /// </summary>
        private const string Unlock_Box = "Guide: MESSAGE FOR PLAYER 1: A signed in gamer profile is required to unlock the full game.";

        [Fact]
        public void Trial_Ends_After_Level_7_Without_Saving_And_Unlock_Needs_Live()
        {
            Write_Save(5);
            Play(d =>
            {
                d.To_Menu();
                // LeftShoulder on the menu asks to unlock, which shows the box here, and A closes
                // it.
                d.Press(Buttons.LeftShoulder);
                d.Until(() => Guide.IsVisible, "the unlock box");
                Assert.Contains(Unlock_Box, d.Printed);
                d.Press(Buttons.A);

                // A continues from the save of 5 into level 6, and after it the game moves on to
                // level 7 with no save asked for, so the file still holds 5.
                d.Press(Buttons.A);
                d.Run_Level();
                d.Press(Buttons.A);
                d.Until(() => d.Get<int>("Level") == 7, "level 7");
                Assert.Equal(0, d.Get<int>("SaveGameRequested"));
                Assert.Contains("<Level>5</Level>", File.ReadAllText(Save_File));
                d.Run_Level();
                d.Press(Buttons.A);
                Assert.True(Guide.IsVisible);
                // Splitting on the box text gives one more piece than there are showings, so 2
                // means the box came up after level 7 as well.
                Assert.Equal(2, d.Printed.Split(Unlock_Box).Length - 1);
                d.Press(Buttons.A);
                d.Frames(30);
                // Closing it leaves the game on level 7 in Play.
                Assert.Equal(7, d.Get<int>("Level"));
                Assert.Equal("Play", d.State);
            });
        }

        [Fact]
        public void Full_Game_Saves_Each_Level_And_Deletes_The_Save()
        {
            Write_Save(2);
            Play(d =>
            {
                Guide.IsTrialMode = false;
                d.To_Level();
                d.Run_Level();
                d.Press(Buttons.A);
                // In the full game A after a finished level asks for a save at once, and the file
                // holds 3 once level 4 has faded in.
                Assert.True(d.Get<int>("SaveGameRequested") > 0);
                d.Until(() => d.Get<int>("Level") == 4 && d.Get<int>("Fade") == 0, "level 4");
                Assert.Contains("<Level>3</Level>", File.ReadAllText(Save_File));

                d.Press(Buttons.Back);
                d.Press(Buttons.DPadDown);
                d.Press(Buttons.A);
                d.Until(() => d.State == "Title" && d.Get<int>("Fade") == 0, "the title");
                Assert.Equal(3, d.Get<int>("Level"));
                d.Press(Buttons.LeftShoulder);
                // LeftShoulder on the title opens the delete box with Cancel selected, so A keeps
                // level 3, while DPadDown then A deletes and saves level 0.
                Assert.Contains("Guide: WARNING: DELETE SAVE FILE? (Warning) [> Cancel] [Delete SAVE file]", d.Printed);
                d.Press(Buttons.A);
                Assert.Equal(3, d.Get<int>("Level"));
                d.Press(Buttons.LeftShoulder);
                d.Press(Buttons.DPadDown);
                d.Press(Buttons.A);
                d.Until(() => d.Get<int>("SaveGameRequested") == 0, "the save");
                Assert.Equal(0, d.Get<int>("Level"));
                Assert.Contains("<Level>0</Level>", File.ReadAllText(Save_File));
            });
        }

        [Fact]
        public void Beating_Level_30_Resets_And_Saves_Level_0()
        {
            // A save of 29 opens level 30, and A after it leads to the title with level 0 written
            // back.
            Write_Save(29);
            Play(d =>
            {
                Guide.IsTrialMode = false;
                d.To_Level();
                d.Run_Level();
                Assert.Equal(30, d.Get<int>("Level"));
                d.Press(Buttons.A);
                d.Until(() => d.State == "Title" && d.Get<int>("Fade") == 0, "the title");
                Assert.Equal(0, d.Get<int>("Level"));
                Assert.Contains("<Level>0</Level>", File.ReadAllText(Save_File));
            });
        }
    }
}
