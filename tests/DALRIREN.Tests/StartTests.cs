/*
 * This test starts the game from the logo state and follows it to the title's main menu. Along the
 * way it checks the back buffer width, the title's internal stage, and that no error was logged.
 */
using DALRIREN.Extras.MenuSystem;
using DALRIREN.GameState;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace DALRIREN.Tests
{
    [Collection("Game")]
    public class StartTests
    {
        readonly GameRunner runner;

        public StartTests(GameRunner runner)
        {
            this.runner = runner;
        }

        [Fact]
        public void GameStartsOnTheLogoThenTheTitleClaimsThePadAndShowsTheMainMenu()
        {
            // The flag is set through Do before switching, so the logo and title states read it
            // when they start.
            runner.Do(() => CRuntimeState.ShowFullTitle = true);
            runner.SwitchTo(CJPSCGame.EState.ralratra);
            Assert.IsType<CRalratraGameState>(runner.State);
            Assert.Equal(1280, runner.Game.GraphicsDevice.PresentationParameters.BackBufferWidth);

            Assert.True(runner.RunUntil(() => runner.State is CTitleGameState, 900));
            // The title's private state field is compared by its text, and Space is pressed only
            // once it reads "Title".
            Assert.True(runner.RunUntil(() => GameRunner.Field<object>(runner.State, "state").ToString() == "Title", 900));
            runner.Press(Keys.Space);
            CMenuSystem menu = GameRunner.Field<CMenuSystem>(runner.State, "menuSystem");
            Assert.True(runner.RunUntil(() => menu.LayerCount() == 1, 600));
            // Checks that the runner logged no error during the whole sequence.
            Assert.False(runner.ErrorLogged);
        }
    }
}
