/*
 * Menu behaviour is checked in a child game through Game1's private fields: How To Play and the
 * music toggle, the gallery's sliding, wrapping and zoom, and the shuffled playlist with the
 * spoken intro. Each scenario signs in through the Driver, presses virtual pad buttons, and waits
 * frame by frame with Until.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Catch_Me_If_You_Can.Tests
{
    public class MenuTests : Harness
    {
        [Fact]
        public void Title_Menu_Opens_Help_Toggles_Music_And_Goes_Back_To_Press_Start()
        {
            Play(d =>
            {
                d.To_Menu();
                // Press spends eight frames, four held and four released. The fade has started by
                // the next check, but it has not yet finished.
                d.Press(Buttons.X);
                // The state swaps only once the fade has reached full black.
                Assert.Equal("Title", d.State);
                Assert.True(d.Get<int>("Fade") > 0);
                d.Until(() => d.State == "Help", "How To Play");
                // On the frame the state becomes Help, Fade reads 240, the full-black value it
                // then falls from to 0.
                Assert.Equal(240, d.Get<int>("Fade"));
                d.Until(() => d.Get<int>("Fade") == 0, "the fade");
                d.Press(Buttons.B);
                d.Until(() => d.State == "Title" && d.Get<int>("Fade") == 0, "the title");

                // The array is fetched once through reflection, and its first entry is read again
                // after each B press.
                float[] volume = (float[])typeof(AudioCategory).GetField("_volume", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(d.Get<AudioCategory>("Volume"));
                // On the title menu, the first B turns music off and sets the volume to 0, and the
                // second B sets it back to 1.
                d.Press(Buttons.B);
                Assert.False(d.Get<bool>("Music_Is_On"));
                Assert.Equal(0f, volume[0]);
                d.Press(Buttons.B);
                Assert.True(d.Get<bool>("Music_Is_On"));
                Assert.Equal(1f, volume[0]);

                // Back returns to the Press Start prompt without changing State.
                d.Press(Buttons.Back);
                Assert.True(d.Get<bool>("Press_Start"));
                Assert.Equal("Title", d.State);
            });
        }

        [Fact]
        public void Gallery_Slides_Both_Ways_Wraps_Zooms_And_Returns()
        {
            Play(d =>
            {
                d.To_Menu();
                d.Press(Buttons.Y);
                d.Until(() => d.State == "MIROVIA" && d.Get<int>("Fade") == 0, "the gallery");
                object gallery = d.Get<object>("MIROVIA");
                int image() => d.Of<int>(gallery, "Image");
                // The gallery opens on image 14. Holding the stick at -1 sends axis value -32767
                // through VirtualController.Update.
                Assert.Equal(14, image());
                d.Press(Buttons.DPadRight);
                d.Until(() => image() == 15, "the next cover");
                VirtualController.Left_Stick_X = -1;
                d.Until(() => image() == 14, "the previous cover");
                // The stick is centred right after the step back, so only the D-pad drives the
                // slides below.
                VirtualController.Left_Stick_X = 0;
                while (image() != 0) Slide(d, gallery, Buttons.DPadLeft);
                // Left from image 0 wraps to 27, and Right from 27 wraps back to 0.
                Slide(d, gallery, Buttons.DPadLeft);
                Assert.Equal(27, image());
                Assert.Equal("Catch Me If You Can", d.Get<string[]>("Titles")[image()]);
                Slide(d, gallery, Buttons.DPadRight);
                Assert.Equal(0, image());

                d.Press(Buttons.A);
                d.Until(() => d.Of<float>(gallery, "Zoom_Timer") == 20, "the zoom");
                d.Press(Buttons.A);
                d.Until(() => d.Of<float>(gallery, "Zoom_Timer") == 0, "the unzoom");
                // A and then B at once: B during the zoom clears Is_Zoomed while the gallery stays
                // open. Only a B after the unzoom returns to the title.
                d.Press(Buttons.A);
                d.Press(Buttons.B);
                Assert.False(d.Of<bool>(gallery, "Is_Zoomed"));
                Assert.Equal("MIROVIA", d.State);
                d.Until(() => d.Of<float>(gallery, "Zoom_Timer") == 0, "the unzoom");
                d.Press(Buttons.B);
                d.Until(() => d.State == "Title", "the title");
            });
        }

        private static void Slide(Driver d, object gallery, Buttons way)
        {
            // Waiting for Move_Duration to reach 0 before and after the press means image() is
            // read only between slides.
            d.Until(() => d.Of<int>(gallery, "Move_Duration") == 0, "the slide");
            d.Press(way);
            d.Until(() => d.Of<int>(gallery, "Move_Duration") == 0, "the slide");
        }

        [Fact]
        public void Music_Plays_A_Shuffled_Playlist_And_The_Intro_Restarts_On_Each_Visit()
        {
            Play(d =>
            {
                // The placeholder track lasts 3 s, so the first cue is taken as the title comes up.
                d.Until(() => d.State == "Title", "the title");
                List<string> playlist = d.Get<List<string>>("Playlist");
                // The playlist is shuffled, so only its contents are checked, not their order.
                Assert.Equal(new[] { "track0", "track1", "track2" }, playlist.OrderBy(t => t));
                Cue first = d.Get<Cue>("Music");
                Assert.True(first.IsPlaying);
                Assert.Equal(playlist[0], first.Name);
                // Up to 20000 frames are allowed for the first track to end and for the next cue
                // to replace it.
                d.Until(() => d.Get<Cue>("Music") != first, "the next track", 20000);
                Assert.Equal(playlist[1], d.Get<Cue>("Music").Name);
                Assert.True(d.Get<Cue>("Music").IsPlaying);

                d.To_Menu();
                Cue intro = d.Get<Cue>("VO_Intro");
                Assert.Equal("titlescreen", intro.Name);
                d.Press(Buttons.X);
                d.Until(() => d.State == "Help" && d.Get<int>("Fade") == 0, "How To Play");
                d.Press(Buttons.Back);
                d.Until(() => d.State == "Title", "the title");
                // A different cue object that is playing shows the intro started again on this
                // visit.
                Assert.NotSame(intro, d.Get<Cue>("VO_Intro"));
                Assert.True(d.Get<Cue>("VO_Intro").IsPlaying);
            });
        }
    }
}
