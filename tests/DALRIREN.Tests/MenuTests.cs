/*
 * Drives the title menu and its helpers through the shared GameRunner. It checks selection wrap,
 * pushing and popping layers, slider limits, page turning and the key-repeat timing of
 * CRepeatInput.
 */
using DALRIREN.Extras;
using DALRIREN.Extras.MenuSystem;
using DALRIREN.GameState;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace DALRIREN.Tests
{
    [Collection("Game")]
    public class MenuTests
    {
        readonly GameRunner runner;

        public MenuTests(GameRunner runner)
        {
            this.runner = runner;
        }

        [Fact]
        public void MainMenuMovesWrapsOpensOptionsAndGoesBack()
        {
            CMenuSystem menu = runner.ToMainMenu();
            CMenuLayer main = GameRunner.TopLayer(menu);
            Assert.Equal("Johnny", main.m_Items[0].ID);
            Assert.Equal("Exit", main.m_Items[main.m_Items.Count - 1].ID);

            runner.Press(Keys.Down);
            Assert.Equal(1, main.m_SelectedItem);
            runner.Press(Keys.Up);
            // From item 1, the first Up goes to item 0 and the second wraps to the last item.
            runner.Press(Keys.Up);
            Assert.Equal(main.m_Items.Count - 1, main.m_SelectedItem);

            runner.Choose(menu, "Options");
            Assert.Equal(2, menu.LayerCount());
            runner.Press(Keys.C);
            Assert.True(runner.RunUntil(() => menu.LayerCount() == 1, 120));
            // Ten more frames confirm that backing out stopped at the main layer and that no
            // option was chosen.
            runner.Frames(10);
            Assert.Equal(1, menu.LayerCount());
            Assert.Equal("", menu.ChosenOptionID());
        }

        [Fact]
        public void OptionsSlidersStepTheirOwnVolumeAndStopAtBothEnds()
        {
            CMenuSystem menu = runner.ToMainMenu();
            runner.Choose(menu, "Options");
            CMenuLayer options = GameRunner.TopLayer(menu);
            runner.Do(() => CRuntimeState.SetVolume(1, 9));
            int sound = CRuntimeState.Data.Volumes[0];

            // The first slider is the music, which drives volume 1 ("Music").
            runner.Press(Keys.Right);
            // Volume 1 starts at 9, so the first Right reaches 10 and the second is held at 10.
            runner.Press(Keys.Right);
            Assert.Equal(10, CRuntimeState.Data.Volumes[1]);
            Assert.Equal(sound, CRuntimeState.Data.Volumes[0]);

            runner.Hold(Keys.Left);
            // Holding Left for 150 frames steps the value down through key repeat and holds it at
            // 0, while the selection stays on the first slider.
            runner.Frames(150);
            runner.Release(Keys.Left);
            runner.Frames(2);
            Assert.Equal(0, CRuntimeState.Data.Volumes[1]);
            Assert.Equal(0, options.m_SelectedItem);
        }

        [Fact]
        public void HowToPlayTurnsItsSixPagesAndBackReturns()
        {
            CMenuSystem menu = runner.ToMainMenu();
            runner.Choose(menu, "HowToPlay");
            CMenuItem pages = GameRunner.TopLayer(menu).m_Items[0];
            Assert.Equal(111, GameRunner.Field<int>(pages, "m_Page"));
            runner.Press(Keys.Left);
            Assert.Equal(111, GameRunner.Field<int>(pages, "m_Page"));
            // Seven presses against pages 111 to 116: the first five turn the page, and the last
            // two hit the end and leave it at 116.
            for (int i = 0; i < 7; i++)
            {
                runner.Press(Keys.Right);
                runner.Frames(30);
            }
            Assert.Equal(116, GameRunner.Field<int>(pages, "m_Page"));
            runner.Press(Keys.C);
            Assert.True(runner.RunUntil(() => menu.LayerCount() == 1, 120));
        }

        [Fact]
        public void RepeatInputStepsOnPressThenAfterTheFirstDelayThenEveryRepeat()
        {
            // The first repeat comes after 0.35 s, then one every 0.05 s. Update takes the elapsed
            // time, then the decrease button, then the increase button.
            CRepeatInput repeat = new CRepeatInput(0.35f, 0.05f);
            Assert.Equal(CRepeatInput.ERepeatState.Increase, repeat.Update(0.01f, false, true));
            // Held time is now 0.01 + 0.3 = 0.31 s, still below 0.35, so there is no step.
            Assert.Equal(CRepeatInput.ERepeatState.None, repeat.Update(0.3f, false, true));
            // At 0.37 s the first delay has passed and a step comes. Further steps each need 0.05
            // s more: 0.03 alone gives none, and 0.03 + 0.02 = 0.05 gives one.
            Assert.Equal(CRepeatInput.ERepeatState.Increase, repeat.Update(0.06f, false, true));
            Assert.Equal(CRepeatInput.ERepeatState.None, repeat.Update(0.03f, false, true));
            Assert.Equal(CRepeatInput.ERepeatState.Increase, repeat.Update(0.02f, false, true));
            // Switching from the increase button to the decrease button steps at once, like a new
            // press.
            Assert.Equal(CRepeatInput.ERepeatState.Decrease, repeat.Update(0.01f, true, false));
            Assert.Equal(CRepeatInput.ERepeatState.None, repeat.Update(0.01f, false, false));

            // A button held when the layer opens gives nothing until it is released.
            repeat.LockOut();
            Assert.Equal(CRepeatInput.ERepeatState.None, repeat.Update(1f, true, false));
            Assert.Equal(CRepeatInput.ERepeatState.None, repeat.Update(0.01f, false, false));
            // The press that follows a release counts as a new press and steps Decrease straight
            // away.
            Assert.Equal(CRepeatInput.ERepeatState.Decrease, repeat.Update(0.01f, true, false));
        }
    }
}
