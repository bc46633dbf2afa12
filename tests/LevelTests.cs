/*
 * Each of the 30 levels is played in its own child game. The tiles and AI actions Game1 built are
 * checked pixel by pixel against the level's two images, and then a scripted run must reach the
 * takedown. The colour tables below are the decoding that Check_Build expects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Catch_Me_If_You_Can.Tests
{
    public class LevelTests : Harness
    {
        public static IEnumerable<object[]> Levels
        {
            // xUnit runs the theory once per array, so each level from 1 to 30 is a separate case
            // and a separate child process.
            get { return Enumerable.Range(1, 30).Select(level => new object[] { level }); }
        }

        /// <summary>
        /// Tile type, toggle, and appears-when-toggled for each level colour, as Level_Build reads them.
        /// </summary>
        private static readonly Dictionary<Color, (string Type, bool Toggle, bool Off_To_On)> Tiles = new Dictionary<Color, (string, bool, bool)>
        {
            { new Color(0, 0, 0), ("Regular", false, false) }, { new Color(0, 0, 255), ("Regular", true, true) }, { new Color(255, 255, 0), ("Regular", true, false) },
            { new Color(255, 0, 0), ("Kill", false, false) }, { new Color(128, 128, 255), ("Kill", true, true) }, { new Color(255, 128, 128), ("Kill", true, false) },
            { new Color(0, 255, 0), ("Vault", false, false) }, { new Color(128, 0, 255), ("Vault", true, true) }, { new Color(128, 255, 128), ("Vault", true, false) },
            { new Color(0, 128, 0), ("Duck", false, false) }, { new Color(64, 0, 128), ("Duck", true, true) }, { new Color(64, 128, 64), ("Duck", true, false) }
        };

        /// <summary>
        /// AI colour: lead past the column's left edge, and jump (else slide).
        /// </summary>
        private static readonly Dictionary<Color, (int Lead, bool Jump)> Triggers = new Dictionary<Color, (int, bool)>
        {
            { Color.Blue, (16, true) }, { Color.Cyan, (24, true) }, { Color.Yellow, (24, true) }, { Color.Magenta, (0, true) }, { new Color(255, 128, 0), (0, false) }
        };

        /// <summary>
        /// Each level, reached from the saved level before it through Continue, is built from its
        /// images and played through to the takedown without either runner crashing, the other
        /// runner flipping every toggle tile it passes.
        /// </summary>
        [Theory]
        [MemberData(nameof(Levels))]
        public void Level_Is_Built_From_Its_Images_And_Can_Be_Finished(int level)
        {
            // The save is written before Play, in the storage folder that Play hands to the child,
            // so the game finds it when it loads. Level 1 starts from a save of 0.
            Write_Save(level - 1);
            Play(d =>
            {
                // The scenario runs only in the child, so setting trial mode here reaches the
                // game's Guide, and setting it outside the lambda would not.
                Guide.IsTrialMode = false;
                d.To_Level();
                Check_Build(d, level);
                d.Run_Level();
                Assert.Equal(level, d.Get<int>("Level"));
                // Runner 1's X minus the game's X field, less 56, is the line a tile must lie left
                // of to count as passed. For example, a runner at 600 with X at -400 gives 944.
                float passed = d.Man<Vector2>(1, "Position").X - d.Get<float>("X") - 56;
                foreach (object tile in d.Get<IList>("Tile"))
                {
                    if (d.Of<bool>(tile, "Is_Toggle")) Assert.Equal(d.Of<Vector2>(tile, "Position").X < passed, d.Of<bool>(tile, "Is_Toggled"));
                }
            }, level);
        }

        private static void Check_Build(Driver d, int level)
        {
            Texture2D image = d.Get<Texture2D[]>("image_level")[level], ai = d.Get<Texture2D[]>("image_AI")[level];
            Color[] pixels = new Color[image.Width * image.Height], actions = new Color[pixels.Length];
            // GetData runs on the game's thread through On_Game; the scenario thread then walks
            // the copied arrays.
            d.On_Game(() => image.GetData(pixels));
            d.On_Game(() => ai.GetData(actions));
            IList tiles = d.Get<IList>("Tile");
            int t = 0;
            List<(int X, bool Jump)> expected = new List<(int, bool)>();
            for (int p = 0; p < pixels.Length; p++)
            {
                int i = p % image.Width, j = p / image.Width;
                // Pixels come row by row, so i is the column. A Blue AI pixel in column 10 expects
                // X = -320 - 16 = -336, with a jump. A colour missing from Triggers throws and
                // fails the test.
                if (actions[p] != Color.White) expected.Add((-i * 32 - Triggers[actions[p]].Lead, Triggers[actions[p]].Jump));
                if (pixels[p] == Color.White) continue;
                object tile = tiles[t++];
                // Tiles must appear in Tile in pixel order, 32 units per pixel, offset by 128 and
                // 72. The pixel at column 2, row 3 must be a tile at (192, 168).
                Assert.Equal(new Vector2(i * 32 + 128, j * 32 + 72), d.Of<Vector2>(tile, "Position"));
                // Off_To_On is compared only for toggle tiles, which matches the table, where
                // every non-toggle colour carries false.
                Assert.Equal(Tiles[pixels[p]], (d.Of<object>(tile, "Type").ToString(), d.Of<bool>(tile, "Is_Toggle"), d.Of<bool>(tile, "Is_Toggle") && d.Of<bool>(tile, "Off_To_On")));
            }
            Assert.Equal(t, tiles.Count);
            IList built = d.Get<IList>("AI_Action");
            // Descending X means ascending column. OrderByDescending is stable, so actions in one
            // column keep their top-to-bottom order.
            Assert.Equal(expected.OrderByDescending(a => a.X), built.Cast<object>().Select(a => (d.Of<int>(a, "X"), d.Of<bool>(a, "Jump"))));
        }
    }
}
