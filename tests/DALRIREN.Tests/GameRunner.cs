using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using DALRIREN;
using DALRIREN.Core;
using DALRIREN.Extras.MenuSystem;
using DALRIREN.GameState;
using DALRIREN.GameState.Game;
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
            if (Thread.CurrentThread == thread)
            {
                action();
                return;
            }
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

        int frame;

        /// <summary>
        /// One update, drawn every tenth frame only: software OpenGL draws slowly, and a late
        /// frame would make MonoGame run several updates to catch up.
        /// </summary>
        void Step()
        {
            if (++frame % 10 != 0)
            {
                Game.SuppressDraw();
            }
            Game.ResetElapsedTime();
            Game.RunOneFrame();
        }

        public void Frames(int count)
        {
            Do(() => { for (int i = 0; i < count; i++) Step(); });
        }

        /// <summary>Steps until the condition holds; false when maxFrames pass first.</summary>
        public bool RunUntil(Func<bool> condition, int maxFrames)
        {
            bool met = false;
            Do(() =>
            {
                for (int i = 0; i < maxFrames && !(met = condition()); i++)
                {
                    Step();
                }
            });
            return met;
        }

        /// <summary>Steps until the condition holds, tapping the key every half second.</summary>
        public bool RunUntil(Func<bool> condition, int maxFrames, Keys tap)
        {
            int frames = 0;
            return RunUntil(() =>
            {
                frames++;
                if (frames % 30 == 0) Hold(tap);
                if (frames % 30 == 2) Release(tap);
                return condition();
            }, maxFrames);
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

        internal CGameState State
        {
            get { return (CGameState)stateField.GetValue(Game); }
        }

        /// <summary>Leaves the running screen for another, as a screen's Update does by returning it.</summary>
        public void SwitchTo(CJPSCGame.EState next)
        {
            Do(() =>
            {
                State?.Unload();
                stateField.SetValue(Game, null);
                nextStateField.SetValue(Game, next);
                Step();
            });
        }

        /// <summary>Reads a private field of one of the game's objects.</summary>
        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>Goes to the title and on to its main menu, claiming the pad when asked.</summary>
        internal CMenuSystem ToMainMenu()
        {
            SwitchTo(CJPSCGame.EState.title);
            CMenuSystem menu = Field<CMenuSystem>(State, "menuSystem");
            Assert.True(RunUntil(() =>
            {
                string state = Field<object>(State, "state").ToString();
                if (state == "Title" || state == "TitleIntro")
                {
                    Hold(Keys.Space);
                    Step();
                    Release(Keys.Space);
                }
                return state == "MainMenu" && menu.LayerCount() == 1 && Field<int>(State, "m_ReplayCheckDisplay") == 0;
            }, 1200));
            Frames(30);
            return menu;
        }

        internal static CMenuLayer TopLayer(CMenuSystem menu)
        {
            List<CMenuLayer> layers = Field<List<CMenuLayer>>(menu, "m_Layers");
            return layers[layers.Count - 1];
        }

        /// <summary>Moves the top layer's selection to the item with the given ID and chooses it.</summary>
        internal void Choose(CMenuSystem menu, string id)
        {
            CMenuLayer layer = TopLayer(menu);
            Do(() => layer.m_SelectedItem = layer.m_Items.FindIndex(item => item.ID == id));
            Press(Keys.Space);
            Frames(30);
        }

        /// <summary>Starts a level of a mode as the title does, and waits until it plays.</summary>
        internal CWorld StartLevel(CRuntimeState.EGameMode mode, int level)
        {
            // Replays play through the pad the title claimed.
            if (CInput.Instance.ActiveController == -1)
            {
                ToMainMenu();
            }
            Do(() =>
            {
                CRuntimeState.GameMode = mode;
                CRuntimeState.Level = level;
                CRuntimeState.ReplayMode = false;
                // Levels start from the main menu, after the first full title.
                CRuntimeState.ShowFullTitle = false;
            });
            SwitchTo(CJPSCGame.EState.game);
            CWorld world = Field<CWorld>(State, "world");
            Assert.True(RunUntil(() => Field<object>(world, "state").ToString() == "Playing" && Field<int>(world, "gameStartDelay") == 0, 300));
            return world;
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
