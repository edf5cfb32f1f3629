/*
 * These xUnit tests drive the running game through a shared GameRunner fixture by pressing and
 * holding keys, advancing frames and choosing menu entries. They then poll with RunUntil until a
 * state or field matches within a frame limit. Private fields are read by name through
 * GameRunner.Field. Every test in the "Game" collection shares one game instance and
 * CRuntimeState.Data, so a test that changes shared values puts them back before it ends.
 */
using System.Reflection;
using DALRIREN.Extras.MenuSystem;
using DALRIREN.GameState;
using DALRIREN.GameState.Game;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace DALRIREN.Tests
{
    [Collection("Game")]
    public class ScreenTests
    {
        readonly GameRunner runner;

        /// <summary>
        /// xUnit injects the same runner into every test class in this collection.
        /// </summary>
        public ScreenTests(GameRunner runner)
        {
            this.runner = runner;
        }

        [Fact]
        public void ScreenSizeStaysWithin80And100AndJumpReturnsToTheTitle()
        {
            CMenuSystem menu = runner.ToMainMenu();
            runner.Choose(menu, "Options");
            runner.Choose(menu, "ScreenSize");
            // RunUntil reports whether the condition held within the limit, so the assertion fails
            // if the screen never appears.
            Assert.True(runner.RunUntil(() => runner.State is CScreenSizeGameState, 300));
            // Start at the top value so that pressing Right shows the upper bound is kept.
            runner.Do(() => CRuntimeState.Data.ScreenScale = 100);
            runner.Press(Keys.Right);
            Assert.Equal(100, CRuntimeState.Data.ScreenScale);
            // Holding Left for 200 frames is more than enough to reach the lower bound, which must
            // stop at 80.
            runner.Hold(Keys.Left);
            runner.Frames(200);
            runner.Release(Keys.Left);
            Assert.Equal(80, CRuntimeState.Data.ScreenScale);
            runner.Frames(10);
            runner.Press(Keys.Space);
            Assert.True(runner.RunUntil(() => runner.State is CTitleGameState, 300));
            // Restore the scale so later tests see the usual screen size.
            runner.Do(() => CRuntimeState.Data.ScreenScale = 100);
        }

        [Fact]
        public void PauseFreezesTheLevelAndExitYesReturnsToTheTitle()
        {
            CWorld world = runner.StartLevel(CRuntimeState.EGameMode.Johnny, 0);
            // The pause menu is a private field, read by reflection so its entries can be chosen.
            CMenuSystem pause = GameRunner.Field<CMenuSystem>(world, "pauseMenu");
            runner.Press(Keys.Enter);
            Assert.True(GameRunner.Field<bool>(world, "paused"));
            // The player's position is recorded before Right is held; an unchanged x afterwards
            // shows the level is frozen while paused.
            int x = GameRunner.Field<int>(world.Player, "x");
            runner.Hold(Keys.Right);
            runner.Frames(20);
            runner.Release(Keys.Right);
            Assert.Equal(x, GameRunner.Field<int>(world.Player, "x"));

            runner.Choose(pause, "Continue");
            Assert.True(runner.RunUntil(() => !GameRunner.Field<bool>(world, "paused"), 120));

            runner.Press(Keys.Escape);
            runner.Choose(pause, "Exit");
            runner.Choose(pause, "No");
            // Declining Exit closes the confirmation and leaves only the pause menu's base layer.
            Assert.True(runner.RunUntil(() => pause.LayerCount() == 1, 120));
            runner.Choose(pause, "Exit");
            runner.Choose(pause, "Yes");
            Assert.True(runner.RunUntil(() => runner.State is CTitleGameState, 600));
        }

        [Fact]
        public void FinishingTheLastJohnnyLevelRunsCreditsThanksStatsAndTheUnlockMessage()
        {
            runner.Do(() =>
            {
                // Clearing the first unlock and setting the max level to 99 makes finishing level
                // 99 count as the last level and grant the unlock.
                CRuntimeState.Data.Unlocks[0] = false;
                CRuntimeState.Data.JohnnyMaxLevel = 99;
            });
            CWorld world = runner.StartLevel(CRuntimeState.EGameMode.Johnny, 99);
            runner.Do(() => world.FinishedLevel());
            // FinishedLevel sets the unlock at once, before any screen changes.
            Assert.True(CRuntimeState.Data.Unlocks[0]);
            Assert.True(runner.RunUntil(() => runner.State is CCreditsGameState, 900));
            Assert.True(runner.RunUntil(() => runner.State is CThanksGameState, 6000));
            runner.Frames(60);
            runner.Press(Keys.Space);
            Assert.True(runner.RunUntil(() => runner.State is CStatsGameState, 300));
            runner.Frames(60);
            runner.Press(Keys.Space);

            // The pending unlock takes the title's place.
            Assert.True(runner.RunUntil(() => runner.State is CUnlockGameState, 300));
            // Space is supplied while waiting, so the unlock message can be dismissed on the way
            // to the title.
            Assert.True(runner.RunUntil(() => runner.State is CTitleGameState, 3000, Keys.Space));
            // Showing the message clears its pending flag.
            Assert.False(CRuntimeState.Data.PendingUnlockMessages[0]);
        }

        [Fact]
        public void ExitInTheMainMenuEndsTheProgram()
        {
            CMenuSystem menu = runner.ToMainMenu();
            // The framework's Game holds a private Platform object whose _isExiting counter rises
            // above zero once an exit is requested.
            object platform = typeof(Microsoft.Xna.Framework.Game).GetField("Platform", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(runner.Game);
            FieldInfo exiting = platform.GetType().GetField("_isExiting", BindingFlags.NonPublic | BindingFlags.Instance);
            try
            {
                runner.Choose(menu, "Exit");
                Assert.True(runner.RunUntil(() => (int)exiting.GetValue(platform) > 0, 300));
            }
            finally
            {
                // The other tests go on with the same window.
                exiting.SetValue(platform, 0);
                // Return to the title so the next test starts from a known state.
                runner.SwitchTo(CJPSCGame.EState.title);
            }
        }

        [Fact]
        public void UpsellShowsAndBuyingStaysUnavailable()
        {
            runner.SwitchTo(CJPSCGame.EState.upsell);
            // Buying is never available, so the upsell can only be left with Space.
            Assert.False(runner.Game.CanPlayerBuyGame());
            runner.Frames(10);
            runner.Press(Keys.Space);
            Assert.True(runner.RunUntil(() => runner.State is CTitleGameState, 300));
        }
    }
}
