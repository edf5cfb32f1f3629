using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using DALRIREN;
using DALRIREN.GameState;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace DALRIREN.Tests
{
    /// <summary>
    /// Runs the real game on a thread of its own (SDL and OpenGL stay on the thread that made
    /// them), steps it frame by frame and holds keys down through MonoGame's keyboard state.
    /// </summary>
    public sealed class GameRunner : IDisposable
    {
        static readonly FieldInfo keysField = typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static);
        static readonly FieldInfo stateField = typeof(CJPSCGame).GetField("gameState", BindingFlags.NonPublic | BindingFlags.Instance);
        static readonly FieldInfo nextStateField = typeof(CJPSCGame).GetField("nextState", BindingFlags.NonPublic | BindingFlags.Instance);

        readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
        readonly Thread thread;

        public CJPSCGame Game;
        public readonly string Folder = Path.GetDirectoryName(typeof(CJPSCGame).Assembly.Location);

        public GameRunner()
        {
            Directory.SetCurrentDirectory(Folder);
            ClearSave();
            File.Delete("ErrorLog.txt");
            thread = new Thread(() => { foreach (Action action in work.GetConsumingEnumerable()) action(); });
            thread.Start();
            Do(() => { Game = new CJPSCGame(1280, 720, false); Game.RunOneFrame(); });
        }

        public void ClearSave()
        {
            string save = Path.Combine(Folder, "Save");
            if (Directory.Exists(save))
            {
                Directory.Delete(save, true);
            }
            Directory.CreateDirectory(save);
        }

        public void Do(Action action)
        {
            Exception error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                work.Add(() => { try { action(); } catch (Exception e) { error = e; } done.Set(); });
                done.Wait();
            }
            if (error != null)
            {
                throw new Exception("Game thread: " + error.Message, error);
            }
        }

        public void Frames(int count)
        {
            Do(() => { for (int i = 0; i < count; i++) Game.RunOneFrame(); });
        }

        /// <summary>Steps until the condition holds; false when maxFrames pass first.</summary>
        public bool RunUntil(Func<bool> condition, int maxFrames)
        {
            bool met = false;
            Do(() =>
            {
                for (int i = 0; i < maxFrames && !(met = condition()); i++)
                {
                    Game.RunOneFrame();
                }
            });
            return met;
        }

        public void Hold(Keys key)
        {
            Do(() => { List<Keys> keys = (List<Keys>)keysField.GetValue(null); if (!keys.Contains(key)) keys.Add(key); });
        }

        public void Release(Keys key)
        {
            Do(() => ((List<Keys>)keysField.GetValue(null)).Remove(key));
        }

        /// <summary>Holds a key for two frames, releases it and runs two more.</summary>
        public void Press(Keys key)
        {
            Hold(key);
            Frames(2);
            Release(key);
            Frames(2);
        }

        public CGameState State
        {
            get { return (CGameState)stateField.GetValue(Game); }
        }

        /// <summary>Leaves the running screen for another, as a screen's Update does by returning it.</summary>
        public void SwitchTo(CJPSCGame.EState next)
        {
            Do(() =>
            {
                State.Unload();
                stateField.SetValue(Game, null);
                nextStateField.SetValue(Game, next);
                Game.RunOneFrame();
            });
        }

        public bool ErrorLogged
        {
            get { return File.Exists(Path.Combine(Folder, "ErrorLog.txt")); }
        }

        public void Dispose()
        {
            Do(() => Game.Dispose());
            work.CompleteAdding();
            thread.Join();
        }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameRunner>
    {
    }
}
