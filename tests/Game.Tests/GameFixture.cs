using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using Predestination;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Starts the real game once (under Xvfb) on a thread of its own, which owns the GL context, and
    /// runs its frames until the main menu has finished its loading steps. Tests run their code on
    /// that thread through Run. Settings and saves go to AppData beside the test binaries (portable mode).
    /// </summary>
    public class GameFixture : IDisposable
    {
        readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
        readonly Thread thread;

        public GameFixture()
        {
            File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "Content", "portable.txt"), "");
            Exception error = null;
            var ready = new ManualResetEventSlim();
            thread = new Thread(() =>
            {
                try
                {
                    Program.game = new Game1();
                    for (int frame = 0; !Shared.GameInitialised; frame++)
                    {
                        if (frame > 5000) throw new TimeoutException("The main menu did not finish loading");
                        Program.game.RunOneFrame();
                    }
                }
                catch (Exception e) { error = e; }
                ready.Set();
                foreach (Action action in work.GetConsumingEnumerable()) action();
            }, 64 * 1024 * 1024);
            thread.Start();
            ready.Wait();
            if (error != null) throw new Exception("The game did not start", error);
        }

        /// <summary>Runs code on the game's thread and returns its result.</summary>
        public T Run<T>(Func<T> func)
        {
            T result = default;
            Exception error = null;
            var done = new ManualResetEventSlim();
            work.Add(() => { try { result = func(); } catch (Exception e) { error = e; } done.Set(); });
            done.Wait();
            if (error != null) throw new Exception("Failed on the game thread", error);
            return result;
        }

        public void Run(Action action) => Run(() => { action(); return 0; });

        /// <summary>Runs frames of the game loop, as the program's own loop would.</summary>
        public void Frames(int count) => Run(() => { for (int i = 0; i < count; i++) Program.game.RunOneFrame(); });

        public void Dispose()
        {
            work.CompleteAdding();
            thread.Join();
        }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture> { }
}
