using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using Catch_Me_If_You_Can;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Catch_Me_If_You_Can.Tests
{
    /// <summary>
    /// MonoGame runs one Game a process, so each test runs itself again in a child process, where
    /// Play starts Game1 as Program.Main does and steps the scenario with the game, frame by frame.
    /// </summary>
    public abstract class Harness
    {
        private static bool Child;
        private string Storage_Root;

        public static int Main(string[] args)
        {
            int dot = args[0].LastIndexOf('.');
            Type type = typeof(Harness).Assembly.GetType(args[0].Substring(0, dot));
            Child = true;
            try
            {
                type.GetMethod(args[0].Substring(dot + 1)).Invoke(Activator.CreateInstance(type), args.Skip(1).Select(a => (object)int.Parse(a)).ToArray());
            }
            catch (TargetInvocationException e)
            {
                Console.Error.WriteLine(e.InnerException);
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// The storage folder of this test's game: a fresh one, which the test may fill first.
        /// </summary>
        protected string Storage
        {
            get { return Storage_Root ??= Child ? Environment.GetEnvironmentVariable("XBOX_STORAGE") : Directory.CreateTempSubdirectory("storage").FullName; }
        }

        protected string Save_File
        {
            get { return Path.Combine(Storage, "Catch_Me_Save", "Catch_Me_Save.sav"); }
        }

        protected void Write_Save(int level)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Save_File));
            File.WriteAllText(Save_File, "<?xml version=\"1.0\"?><SaveGameData><Level>" + level + "</Level></SaveGameData>");
        }

        /// <summary>
        /// In the test process: runs this test in a child and fails with its output unless it ends
        /// with exit code 0. In the child: runs the game with the scenario.
        /// </summary>
        protected void Play(Action<Driver> scenario, int? argument = null, [CallerMemberName] string test = null)
        {
            if (!Child)
            {
                ProcessStartInfo start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
                start.ArgumentList.Add(typeof(Harness).Assembly.Location);
                start.ArgumentList.Add(GetType().FullName + "." + test);
                if (argument != null) start.ArgumentList.Add(argument.ToString());
                start.Environment["XBOX_STORAGE"] = Storage;
                start.Environment["ALSOFT_DRIVERS"] = "null";
                using Process child = Process.Start(start);
                System.Threading.Tasks.Task<string> error = child.StandardError.ReadToEndAsync();
                string output = child.StandardOutput.ReadToEnd();
                if (!child.WaitForExit(600000)) child.Kill();
                Assert.True(child.ExitCode == 0, output + error.Result);
                return;
            }
            using Game1 game = new Game1();
            // The game counts frames, not time. One update a frame, each after SDL's events, lets
            // every press be seen, and the game runs as fast as frames are drawn.
            game.IsFixedTimeStep = false;
            Driver driver = new Driver(game, scenario);
            game.Components.Add(driver);
            game.Run();
            driver.Finish();
        }
    }

    /// <summary>
    /// Runs the scenario on its own thread, in step with the game: the game waits in Update while
    /// the scenario looks and presses, and the scenario waits while the game runs its frames.
    /// </summary>
    public class Driver : GameComponent
    {
        public new readonly Game1 Game;
        private readonly Thread Scenario;
        private readonly SemaphoreSlim To_Scenario = new SemaphoreSlim(0);
        private readonly SemaphoreSlim To_Game = new SemaphoreSlim(0);
        private readonly StringWriter Output = new StringWriter();
        private Exception Failure;
        private Action Pending;
        private bool Done;
        public bool Exited;
        public bool Rolled;
        public int Frame;

        public Driver(Game1 game, Action<Driver> scenario) : base(game)
        {
            Game = game;
            TextWriter console = Console.Out;
            Console.SetOut(new Tee(console, Output));
            Scenario = new Thread(() =>
            {
                To_Scenario.Wait();
                try { scenario(this); }
                catch (Exception e) { Failure = e; }
                Done = true;
                To_Game.Release();
            }) { IsBackground = true };
            Scenario.Start();
        }

        public override void Update(GameTime gameTime)
        {
            Frame++;
            while (!Done)
            {
                To_Scenario.Release();
                To_Game.Wait();
                if (Pending == null) break;
                Pending();
                Pending = null;
            }
            if (Done && !Exited) Game.Exit();
        }

        public void Finish()
        {
            Exited = true;
            if (!Done) To_Scenario.Release();
            Scenario.Join();
            if (Failure != null) throw new Exception("Scenario failed at frame " + Frame + "\n" + Output, Failure);
        }

        public void Frames(int count)
        {
            for (int i = 0; i < count && !Exited; i++)
            {
                To_Game.Release();
                To_Scenario.Wait();
            }
        }

        /// <summary>
        /// Runs what must run on the game's thread, such as reading a texture.
        /// </summary>
        public void On_Game(Action action)
        {
            Pending = action;
            To_Game.Release();
            To_Scenario.Wait();
        }

        public void Until(Func<bool> condition, string what, int max = 3000)
        {
            for (int i = 0; !condition(); i++)
            {
                if (i >= max || Exited) throw new TimeoutException("Waited " + i + " frames for " + what);
                Frames(1);
            }
        }

        public void Hold(Buttons button, bool down = true)
        {
            if (down) VirtualController.Held.Add(button);
            else VirtualController.Held.Remove(button);
            VirtualController.Update();
        }

        /// <summary>
        /// Claims the game with Start on the first pad and answers the Sign In box and the sign-in
        /// pane with A.
        /// </summary>
        public void Sign_In()
        {
            Until(() => State == "Title" && Get<int>("Fade") == 0, "the title");
            Press(Buttons.Start);
            Until(() => Guide.IsVisible, "the Sign In box");
            Press(Buttons.A);
            Until(() => Guide.IsVisible, "the sign-in pane");
            Press(Buttons.A);
        }

        public void To_Menu()
        {
            Sign_In();
            Until(() => Get<bool>("DataLoaded") && Get<int>("SaveGameRequested") == 0, "the title menu");
        }

        /// <summary>
        /// From the title menu, A fades to the next level.
        /// </summary>
        public void To_Level()
        {
            To_Menu();
            Press(Buttons.A);
            Until(() => State == "Play" && Get<int>("Fade") == 0, "the level");
        }

        /// <summary>
        /// Begins the level and plays it as a player would, jumping walls, gaps and kill tiles,
        /// vaulting and sliding where the level asks, until the end-of-level prompt.
        /// </summary>
        public void Run_Level()
        {
            Until(() => State == "Play" && Get<int>("Fade") == 0, "the level");
            Press(Buttons.A);
            while (!(Man<bool>(0, "Is_TakeDown") && Get<float>("Slow") == 0))
            {
                for (int i = 0; i < 2; i++) Assert.False(Man<bool>(i, "Is_Hit"), "Runner " + i + " crashed in level " + Get<int>("Level") + " at column " + (int)(Man<Vector2>(i, "Position").X - Get<float>("X") - 128) / 32);
                Hold(Buttons.A, false);
                Hold(Buttons.B, false);
                Buttons move = Next_Move();
                if (move != 0) Hold(move);
                Frames(1);
                Rolled |= Man<bool>(0, "Is_Rolling");
            }
            Hold(Buttons.A, false);
            Hold(Buttons.B, false);
        }

        private Buttons Next_Move()
        {
            if (Man<bool>(0, "Is_Jumping") || Man<bool>(0, "Is_Rolling") || Man<bool>(0, "Is_Sliding") || Man<bool>(0, "Is_Vaulting") || Man<bool>(0, "Is_TakeDown")) return 0;
            float x = Get<float>("X");
            float feet = Man<Vector2>(0, "Position").Y + 64;
            System.Collections.IList tiles = Get<System.Collections.IList>("Tile");
            if (Man<bool>(0, "Ok_To_Vault") && Of<Vector2>(tiles[Man<int>(0, "Vault_Tile")], "Position").X + x - 192 <= 20) return Buttons.A;
            bool ground = false;
            foreach (object tile in tiles)
            {
                if (Of<bool>(tile, "Is_Toggle") && Of<bool>(tile, "Off_To_On") != Of<bool>(tile, "Is_Toggled")) continue;
                Vector2 at = Of<Vector2>(tile, "Position");
                float ahead = at.X + x - 192;
                string type = Of<object>(tile, "Type").ToString();
                // The ground just past the feet: missing, or a kill tile, is jumped.
                if (at.Y == feet && type != "Kill" && ahead <= 12 && ahead >= -20) ground = true;
                if (ahead < -2 || ahead > 20) continue;
                if (type == "Duck" && at.Y == 552 && feet == 616) return Buttons.B;
                if (type != "Vault" && at.Y == feet - 32) return Buttons.A;
            }
            if (!ground) return Buttons.A;
            return 0;
        }

        public T Of<T>(object item, string field)
        {
            return (T)item.GetType().GetField(field).GetValue(item);
        }

        public T Man<T>(int runner, string field)
        {
            return Of<T>(Get<Array>("Man").GetValue(runner), field);
        }

        public void Press(Buttons button, int frames = 4)
        {
            Hold(button);
            Frames(frames);
            Hold(button, false);
            Frames(frames);
        }

        public T Get<T>(string field)
        {
            return (T)typeof(Game1).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Game);
        }


        public string State
        {
            get { return Get<object>("State").ToString(); }
        }

        public string Printed
        {
            get { return Output.ToString(); }
        }

        private class Tee : TextWriter
        {
            private readonly TextWriter A, B;
            public Tee(TextWriter a, TextWriter b) { A = a; B = b; }
            public override System.Text.Encoding Encoding { get { return A.Encoding; } }
            public override void Write(char value) { A.Write(value); lock (B) B.Write(value); }
            public override void WriteLine(string value) { A.WriteLine(value); lock (B) B.WriteLine(value); }
        }
    }
}
