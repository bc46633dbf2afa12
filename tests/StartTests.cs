/*
 * Follows the game from launch through Load and Splash to the title. The test checks that Coin has
 * risen during the splash and that Press Start shows, then shows that Back on the title exits the
 * game.
 */
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Catch_Me_If_You_Can.Tests
{
    public class StartTests : Harness
    {
        [Fact]
        public void Splash_Leads_To_Press_Start_And_Back_Exits()
        {
            Play(d =>
            {
                Assert.Equal("Load", d.State);
                d.Until(() => d.State == "Splash", "the splash");
                d.Frames(10);
                Assert.True(d.Get<float>("Coin") > 0);
                d.Until(() => d.State == "Title", "the title");
                Assert.True(d.Get<bool>("Press_Start"));
                d.Frames(30);
                d.Press(Buttons.Back);
                Assert.True(d.Exited);
            });
        }
    }
}
