/*
 * Exercises CSaveSystem end to end through the shared GameRunner. The tests cover a save and load
 * round trip, a failed save's retry prompt, the Jenny unlock after training, best-time replays
 * being written, played back and kept, and a broken replay file being replaced. Saves run on a
 * worker, so each test starts one inside runner.Do and waits for IsBusy to clear before it looks
 * at files under runner.Folder. Several tests call ClearSave first, so the files they check can
 * only have been written by the test itself.
 */
using System.IO;
using System.Threading;
using DALRIREN.Core;
using DALRIREN.Extras;
using DALRIREN.Extras.MenuSystem;
using DALRIREN.GameState;
using DALRIREN.GameState.Game;
using DALRIRENRebirth.Extras;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace DALRIREN.Tests
{
    [Collection("Game")]
    public class SaveTests
    {
        readonly GameRunner runner;

        public SaveTests(GameRunner runner)
        {
            this.runner = runner;
        }

        string SaveFile
        {
            get { return Path.Combine(runner.Folder, "Save", "save.sav"); }
        }

        [Fact]
        public void SavedProgressLoadsBack()
        {
            // Away from the main menu, which saves any change it sees.
            runner.SwitchTo(CJPSCGame.EState.upsell);
            runner.ClearSave();
            runner.Do(() =>
            {
                CRuntimeState.Data.JohnnyMaxLevel = 7;
                CRuntimeState.Data.BestTimes[3] = 1234;
                CRuntimeState.Data.Volumes[1] = 4;
                CRuntimeState.Data.ScreenScale = 90;
                CRuntimeState.Data.Stats.Jumps = 55;
                CSaveSystem.Instance.BeginSaveFresh();
            });
            // A save asked for as soon as the last one's worker ends, before the next update, runs.
            Assert.True(runner.RunUntil(() => GameRunner.Field<bool>(CSaveSystem.Instance, "m_ThreadStarted"), 10));
            Assert.True(SpinWait.SpinUntil(() => !CSaveSystem.Instance.IsBusy(), 5000));
            // A second save, asked for right after the first worker ends, must also complete
            // within 300 frames.
            runner.Do(() => CSaveSystem.Instance.BeginSave());
            Assert.True(runner.RunUntil(() => !CSaveSystem.Instance.IsBusy(), 300));
            Assert.True(File.Exists(SaveFile));

            runner.Do(() =>
            {
                // Each value is set to something other than what was saved, so each assert after
                // the load passes only if the file was read back.
                CRuntimeState.Data.JohnnyMaxLevel = 0;
                CRuntimeState.Data.BestTimes[3] = CRuntimeState.NotSet;
                CRuntimeState.Data.Volumes[1] = 9;
                CRuntimeState.Data.ScreenScale = 100;
                CRuntimeState.Data.Stats.Jumps = 0;
                CSaveSystem.Instance.BeginLoad();
            });
            Assert.True(runner.RunUntil(() => !CSaveSystem.Instance.IsBusy(), 300));
            Assert.Equal(7, CRuntimeState.Data.JohnnyMaxLevel);
            Assert.Equal(1234, CRuntimeState.Data.BestTimes[3]);
            Assert.Equal(4, CRuntimeState.Data.Volumes[1]);
            Assert.Equal(90, CRuntimeState.Data.ScreenScale);
            Assert.Equal(55, CRuntimeState.Data.Stats.Jumps);
        }

        [Fact]
        public void FailedSaveAsksAndHoldsTheMenuBeneathUntilAnswered()
        {
            CMenuSystem title = runner.ToMainMenu();
            CMenuLayer main = GameRunner.TopLayer(title);
            string save = Path.Combine(runner.Folder, "Save");
            // A plain file named Save takes the folder's place, so any write under that path
            // fails.
            Directory.Delete(save, true);
            File.WriteAllText(save, "not a folder");
            try
            {
                runner.Do(() => CSaveSystem.Instance.BeginSaveFresh());
                CMenuSystem prompt = GameRunner.Field<CMenuSystem>(CSaveSystem.Instance, "m_MenuSystem");
                Assert.True(runner.RunUntil(() => prompt.LayerCount() == 1 && CSaveSystem.Instance.IsBlockingBusy(), 300));
                int selected = main.m_SelectedItem;

                // Yes retries and fails again; No gives up. The title menu never moves.
                runner.Frames(30);
                // Space answers the prompt. The retry fails the same way, and the one-layer
                // blocking prompt returns within 300 frames.
                runner.Press(Keys.Space);
                Assert.True(runner.RunUntil(() => prompt.LayerCount() == 1 && CSaveSystem.Instance.IsBlockingBusy(), 300));
                runner.Frames(30);
                // A replay's save asked for meanwhile waits, and runs once this one is given up.
                runner.Do(() => CSaveSystem.Instance.BeginSave(new CReplay(), 5));
                // The folder is restored before the prompt is answered, so the waiting replay save
                // can succeed once the failed save is given up.
                File.Delete(save);
                Directory.CreateDirectory(save);
                // Down then Space picks the second choice, which gives up the failed save.
                runner.Press(Keys.Down);
                runner.Press(Keys.Space);
                Assert.True(runner.RunUntil(() => !CSaveSystem.Instance.IsBusy() && File.Exists(Path.Combine(save, "5Replay.rep")), 300));
                Assert.Equal(selected, main.m_SelectedItem);
                Assert.Equal(1, title.LayerCount());
            }
            finally
            {
                // Cleanup runs even when an assert fails, so a leftover Save file cannot affect
                // later tests that share the folder.
                if (File.Exists(save))
                {
                    File.Delete(save);
                }
                runner.ClearSave();
            }
        }

        [Fact]
        public void FinishingTheLastTrainingLevelUnlocksJennyAndShowsTheUnlockScreen()
        {
            runner.Do(() =>
            {
                // Clears the flag that finishing training should set, so the assert after
                // FinishedLevel shows that this level set it.
                CRuntimeState.Data.Unlocks[1] = false;
                CRuntimeState.Data.PendingUnlockMessages[0] = false;
            });
            CWorld world = runner.StartLevel(CRuntimeState.EGameMode.JennyTraining, 3);
            // Training runs with the Simple HUD and without lives.
            Assert.Equal(CHUD.EMode.Simple, GameRunner.Field<CHUD.EMode>(GameRunner.Field<CHUD>(world, "hud"), "mode"));
            Assert.False(GameRunner.Field<bool>(world, "useLives"));
            runner.Do(() => world.FinishedLevel());
            Assert.True(CRuntimeState.Data.Unlocks[1]);
            Assert.True(runner.RunUntil(() => runner.State is CUnlockGameState, 900));
            for (int i = 0; i < 2; i++)
            {
                // The two unlock dialogs are handled in turn: the test waits until each is
                // showing, gives it 60 frames, then dismisses it with Space.
                Assert.True(runner.RunUntil(() => !GameRunner.Field<CDialogBox>(runner.State, "m_Dialog").Finished(), 300));
                runner.Frames(60);
                runner.Press(Keys.Space);
            }
            Assert.True(runner.RunUntil(() => runner.State is CTitleGameState, 600));
            // The pending message for unlock 1 must be clear once both screens have been
            // dismissed.
            Assert.False(CRuntimeState.Data.PendingUnlockMessages[1]);
            CMenuSystem menu = runner.ToMainMenu();
            Assert.Contains(GameRunner.TopLayer(menu).m_Items, item => item.ID == "Jenny");
        }

        [Fact]
        public void JennyBestTimeSavesItsReplayAndTheReplayPlaysItBack()
        {
            runner.ClearSave();
            runner.Do(() => CRuntimeState.Data.BestTimes[0] = CRuntimeState.NotSet);
            CWorld world = runner.StartLevel(CRuntimeState.EGameMode.Jenny, 0);
            CHUD hud = GameRunner.Field<CHUD>(world, "hud");
            Assert.Equal(CHUD.EMode.Time, GameRunner.Field<CHUD.EMode>(hud, "mode"));

            int frames = 0;
            runner.Hold(Keys.Right);
            Assert.True(runner.RunUntil(() =>
            {
                // Uses the same jump every 40 frames as the run in LevelTests, but stops as soon
                // as the world leaves Playing.
                if (++frames % 40 == 0) runner.Hold(Keys.Z);
                if (frames % 40 == 20) runner.Release(Keys.Z);
                return GameRunner.Field<object>(world, "state").ToString() != "Playing";
            }, 3000));
            runner.Release(Keys.Right);
            runner.Release(Keys.Z);
            int time = CRuntimeState.Data.BestTimes[0];
            // NotSet was stored before the run, so any other value here is this run's time.
            Assert.NotEqual(CRuntimeState.NotSet, time);
            Assert.True(GameRunner.Field<bool>(world, "showCheckpoint"));
            Assert.True(runner.RunUntil(() => !CSaveSystem.Instance.IsBusy(), 300));
            Assert.True(File.Exists(Path.Combine(runner.Folder, "Save", "0Replay.rep")));
            Assert.True(CRuntimeState.GetLevelHasReplay(0));

            // The replay drives the player to the exit with no key held.
            int jumps = CRuntimeState.Data.Stats.Jumps;
            // With ReplayMode on and the level set to 0, the game state plays the saved replay. No
            // key is held from here on.
            runner.Do(() => CRuntimeState.ReplayMode = true);
            runner.Do(() => CRuntimeState.Level = 0);
            runner.SwitchTo(CJPSCGame.EState.game);
            world = GameRunner.Field<CWorld>(runner.State, "world");
            Assert.Equal(CHUD.EMode.TimeReplay, GameRunner.Field<CHUD.EMode>(GameRunner.Field<CHUD>(world, "hud"), "mode"));
            Assert.True(runner.RunUntil(() => CRuntimeState.Data.Stats.LevelCompleted[0] && GameRunner.Field<object>(world, "state").ToString() == "LevelFadeOut", 3000));
            // Playing the replay back must leave the recorded best time unchanged.
            Assert.Equal(time, CRuntimeState.Data.BestTimes[0]);
            Assert.True(runner.RunUntil(() => runner.State is CTitleGameState, 900));
            // The jump count must match the value taken before playback, so the replay adds
            // nothing to the stats.
            Assert.Equal(jumps, CRuntimeState.Data.Stats.Jumps);
            runner.Do(() => CRuntimeState.ReplayMode = false);
        }

        [Fact]
        public void ReplaysAreSavedUnderTheirOwnLevelAndLaterSavesKeepThem()
        {
            runner.ClearSave();
            string file = Path.Combine(runner.Folder, "Save", "0Replay.rep");
            runner.Do(() => { CRuntimeState.Data.BestTimes[0] = CRuntimeState.NotSet; CRuntimeState.Data.BestTimes[1] = CRuntimeState.NotSet; });
            CWorld world = runner.StartLevel(CRuntimeState.EGameMode.Jenny, 0);
            runner.Frames(30);
            runner.Do(() => world.FinishedLevel());
            Assert.True(runner.RunUntil(() => !CSaveSystem.Instance.IsBusy() && File.Exists(file), 300));
            // The bytes are kept so the file can be compared after the later save.
            byte[] saved = File.ReadAllBytes(file);

            // The next level records into the same buffer; Options > Save writes no replay.
            Assert.True(runner.RunUntil(() => CRuntimeState.Level == 1 && GameRunner.Field<object>(world, "state").ToString() == "Playing", 600));
            runner.Frames(30);
            runner.Do(() => CSaveSystem.Instance.BeginSaveFresh());
            Assert.True(runner.RunUntil(() => !CSaveSystem.Instance.IsBusy(), 300));
            // The fresh save during level 1 must leave level 0's replay byte for byte the same.
            Assert.Equal(saved, File.ReadAllBytes(file));

            // A save asked for while the best time's save runs waits and leaves that replay be.
            runner.Do(() => { world.FinishedLevel(); CSaveSystem.Instance.BeginSave(); });
            Assert.True(runner.RunUntil(() => !CSaveSystem.Instance.IsBusy(), 300));
            Assert.True(File.Exists(Path.Combine(runner.Folder, "Save", "1Replay.rep")));
        }

        [Fact]
        public void AReplayThatFailsToLoadIsSavedOverByTheNextBestTime()
        {
            runner.ClearSave();
            string file = Path.Combine(runner.Folder, "Save", "0Replay.rep");
            // Version 1 and 100 frames, but the frames are missing.
            File.WriteAllBytes(file, new byte[] { 1, 0, 0, 0, 100, 0, 0, 0 });
            runner.StartLevel(CRuntimeState.EGameMode.Jenny, 0);
            runner.Do(() => CRuntimeState.ReplayMode = true);
            runner.SwitchTo(CJPSCGame.EState.game);
            // Loading the broken replay must end back in the title state, with Space given to
            // RunUntil while it waits.
            Assert.True(runner.RunUntil(() => runner.State is CTitleGameState, 900, Keys.Space));
            runner.Do(() => CRuntimeState.Data.BestTimes[0] = CRuntimeState.NotSet);

            CWorld world = runner.StartLevel(CRuntimeState.EGameMode.Jenny, 0);
            runner.Frames(30);
            runner.Do(() => world.FinishedLevel());
            Assert.True(runner.RunUntil(() => !CSaveSystem.Instance.IsBusy(), 300));
            // A file longer than the eight broken bytes shows that the new best time wrote a full
            // replay over the old one.
            Assert.True(new FileInfo(file).Length > 8);
        }
    }
}
