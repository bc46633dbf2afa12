/*
 * Checks how the game handles the profile, the pad that claims the game, and the save file in
 * storage. A test may first write a save with Write_Save, then Play drives the game through the
 * driver d. Sign_In, To_Menu and To_Level bring it to a point, and Guide boxes are checked through
 * Guide.IsVisible and the text gathered in d.Printed. A or B answers a Guide box, and the game
 * raises any next box on later frames, so each step waits with Until.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Catch_Me_If_You_Can.Tests
{
    public class ProfileTests : Harness
    {
        [Fact]
        public void Start_Claims_The_Pad_And_Asks_For_A_Sign_In_Until_One_Is_Made()
        {
            Play(d =>
            {
                d.Until(() => d.State == "Title" && d.Get<int>("Fade") == 0, "the title");
                // Start clears Press_Start at once, and the Sign In box follows on a later frame.
                d.Press(Buttons.Start);
                Assert.False(d.Get<bool>("Press_Start"));
                d.Until(() => Guide.IsVisible, "the Sign In box");
                Assert.Contains("Guide: Sign In: You must Sign In to continue", d.Printed);
                d.Press(Buttons.A);
                d.Until(() => Guide.IsVisible, "the sign-in pane");
                // Closing the pane with no profile brings the warning back, then the pane again.
                d.Press(Buttons.B);
                d.Until(() => Guide.IsVisible, "the Sign In box again");
                d.Press(Buttons.A);
                d.Until(() => Guide.IsVisible, "the sign-in pane again");
                // Confirming the pane signs in a profile with the current user's name, and the pad
                // that pressed Start, pad 0, becomes Primary_Pad.
                d.Press(Buttons.A);
                d.Until(() => d.Get<bool>("Signed_In"), "the sign-in");
                Assert.Equal(Environment.UserName, d.Get<string>("Primary_Player_Name"));
                Assert.Equal(0, d.Get<int>("Primary_Pad"));
            });
        }

        [Fact]
        public void First_Run_Saves_Level_0()
        {
            Play(d =>
            {
                d.Sign_In();
                // While SaveGameRequested is above 0 the save is pending, and the file, if it
                // exists, has no Level element yet. The level is in the file once the count
                // returns to 0.
                d.Until(() => d.Get<int>("SaveGameRequested") > 0, "SAVING");
                Assert.False(File.Exists(Save_File) && File.ReadAllText(Save_File).Contains("<Level>"));
                d.Until(() => d.Get<int>("SaveGameRequested") == 0, "the save");
                Assert.Contains("<Level>0</Level>", File.ReadAllText(Save_File));
            });
        }

        [Fact]
        public void Saved_Level_Is_Read_And_Offered_As_Continue()
        {
            Write_Save(4);
            Play(d =>
            {
                // A save of 4 shows level 4 on the menu, and A continues into level 5.
                d.To_Menu();
                Assert.Equal(4, d.Get<int>("Level"));
                d.Press(Buttons.A);
                d.Until(() => d.State == "Play", "the level");
                Assert.Equal(5, d.Get<int>("Level"));
            });
        }

        /// <summary>
        /// A save that does not parse, and a good one that another program holds open, so the
        /// game's first load cannot open it at all.
        /// </summary>
        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        public void Corrupt_Or_Locked_Save_Shows_File_Load_Error_And_Returns_To_Press_Start(int locked)
        {
            Write_Save(4);
            // Case 0 cuts the file off inside an element so it cannot parse, while case 1 keeps
            // the good save of 4 and locks it below.
            if (locked == 0) File.WriteAllText(Save_File, "<SaveGameData><Level>4");
            Play(d =>
            {
                using FileStream held = locked == 1 ? new FileStream(Save_File, FileMode.Open, FileAccess.ReadWrite, FileShare.None) : null;
                d.Sign_In();
                d.Until(() => d.Printed.Contains("Guide: FILE LOAD ERROR"), "FILE LOAD ERROR");
                // Either way the game goes back to Press Start, A closes the box, and the level is
                // 0 rather than the 4 written.
                Assert.True(d.Get<bool>("Press_Start"));
                d.Press(Buttons.A);
                Assert.False(Guide.IsVisible);
                Assert.Equal(0, d.Get<int>("Level"));
            }, locked);
        }

        /// <summary>
        /// During play: a pulled controller, a signed-out profile and a removed storage folder each
        /// stop the game with their box until they are back, and the level in memory is kept.
        /// </summary>
        [Fact]
        public void Lost_Controller_Profile_And_Storage_Are_Asked_Back()
        {
            Write_Save(2);
            Play(d =>
            {
                d.To_Level();

                // Detaching the pad mid-level brings up the disconnect box. After reattaching and
                // five frames, A closes it.
                VirtualController.Detach();
                d.Until(() => Guide.IsVisible, "the controller box");
                Assert.Contains("Guide: CONTROLLER 1 DISCONNECTED", d.Printed);
                VirtualController.Attach();
                d.Frames(5);
                d.Press(Buttons.A);
                Assert.False(Guide.IsVisible);

                // Clearing player one's signed-in gamer acts as a sign-out. The box asks for the
                // same profile by name, and signing in again closes it.
                Gamer.SignedInGamers[PlayerIndex.One] = null;
                d.Until(() => Guide.IsVisible, "the Sign In box");
                Assert.Contains("You must Sign In to the Profile '" + Environment.UserName + "' to continue", d.Printed);
                d.Press(Buttons.A);
                d.Until(() => Guide.IsVisible, "the sign-in pane");
                d.Press(Buttons.A);
                d.Frames(10);
                Assert.False(Guide.IsVisible);

                // Deleting the storage folder brings up the memory unit box. A selects a device
                // again, which recreates the folder and reloads data, while level 3 and the Play
                // state are kept.
                Directory.Delete(Storage, true);
                d.Until(() => Guide.IsVisible, "Memory Unit Removed");
                Assert.Contains("Guide: Memory Unit Removed", d.Printed);
                d.Press(Buttons.A);
                d.Until(() => d.Get<bool>("DataLoaded"), "the device selected again");
                Assert.True(Directory.Exists(Storage));
                Assert.Equal(3, d.Get<int>("Level"));
                Assert.Equal("Play", d.State);
            });
        }
    }
}
