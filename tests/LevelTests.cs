using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Catch_Me_If_You_Can.Tests
{
    public class LevelTests : Harness
    {
        /// <summary>
        /// Each level, reached from the saved level before it through Continue, is played through
        /// to the takedown without either runner crashing.
        /// </summary>
        public static IEnumerable<object[]> Levels
        {
            get { return Enumerable.Range(1, 30).Select(level => new object[] { level }); }
        }

        [Theory]
        [MemberData(nameof(Levels))]
        public void Level_Can_Be_Finished(int level)
        {
            Write_Save(level - 1);
            Play(d =>
            {
                Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode = false;
                d.To_Menu();
                d.Press(Microsoft.Xna.Framework.Input.Buttons.A);
                d.Run_Level();
                Assert.Equal(level, d.Get<int>("Level"));
            }, level);
        }
    }
}
