/*
 * Plays real levels through the shared GameRunner and checks game rules by their visible effects:
 * movement, pushing, signposts and crackers, robots and the exit, lives and game over, restarts,
 * checkpoints and map sizes. Each test starts a level, then drives keys frame by frame or changes
 * private state by reflection inside runner.Do, and waits with RunUntil up to a frame limit.
 * Private fields are reached by their string names through GameRunner.Field, so renaming one of
 * those fields breaks these tests at run time, not at compile time.
 */
using System.IO;
using System.Reflection;
using DALRIREN.Audio;
using DALRIREN.Extras;
using DALRIREN.GameState;
using DALRIREN.GameState.Game;
using DALRIREN.GameState.Game.Entities;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace DALRIREN.Tests
{
    /// <summary>
    /// Tests in the same xUnit collection never run in parallel. These tests rely on that, since
    /// they all share CRuntimeState and one runner.
    /// </summary>
    [Collection("Game")]
    public class LevelTests
    {
        readonly GameRunner runner;

        public LevelTests(GameRunner runner)
        {
            this.runner = runner;
        }

        /// <summary>
        /// Reads the same hundredths-of-a-pixel unit that Place writes.
        /// </summary>
        static int X(CEntity entity)
        {
            return GameRunner.Field<int>(entity, "x");
        }

        static int Y(CEntity entity)
        {
            return GameRunner.Field<int>(entity, "y");
        }

        [Fact]
        public void PlayerRunsJumpsAndTheOpenExitLeadsToTheNextLevel()
        {
            CWorld world = runner.StartLevel(CRuntimeState.EGameMode.Johnny, 0);
            CEntityPlayer player = world.Player;
            int coffees = CRuntimeState.Data.Stats.Coffees;
            int startX = X(player);
            int floorY = Y(player);

            runner.Hold(Keys.Right);
            runner.Frames(20);
            Assert.True(X(player) > startX);
            runner.Hold(Keys.Z);
            runner.Frames(10);
            Assert.True(Y(player) < floorY);
            runner.Release(Keys.Z);

            // Jumping now and then clears whatever stands between the player and the exit.
            int frames = 0;
            // Z is held for frames 40 to 59, 80 to 99 and so on, giving a jump every 40 frames
            // while Right stays held. The loop stops when the level number reaches 1 or after 3000
            // frames.
            Assert.True(runner.RunUntil(() =>
            {
                if (++frames % 40 == 0) runner.Hold(Keys.Z);
                if (frames % 40 == 20) runner.Release(Keys.Z);
                return CRuntimeState.Level == 1;
            }, 3000));
            runner.Release(Keys.Right);
            runner.Release(Keys.Z);
            Assert.True(CRuntimeState.Data.Stats.LevelCompleted[0]);
            Assert.True(CRuntimeState.Data.Stats.Coffees > coffees);
            Assert.False(runner.ErrorLogged);
        }

        /// <summary>
        /// Returns the first match in array order. Null slots fail the is test and are skipped, and
        /// null is returned when no entity matches.
        /// </summary>
        static T First<T>(CWorld world) where T : CEntity
        {
            foreach (CEntity entity in GameRunner.Field<CEntity[]>(world, "entities"))
            {
                if (entity is T)
                {
                    return (T)entity;
                }
            }
            return null;
        }

        /// <summary>Sets an entity down at a position, in hundredths of a pixel.</summary>
        void Place(CEntity entity, int x, int y)
        {
            runner.Do(() =>
            {
                // Writing the private fields directly skips any movement code, so the entity is at
                // the new spot without travelling there.
                typeof(CEntity).GetField("x", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(entity, x);
                typeof(CEntity).GetField("y", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(entity, y);
            });
        }

        [Fact]
        public void WalkingIntoAPresentPushesIt()
        {
            CWorld world = runner.StartLevel(CRuntimeState.EGameMode.Johnny, 3);
            CEntityPushable present = First<CEntityPushable>(world);
            int presentX = X(present);
            Assert.True(presentX > X(world.Player));
            runner.Hold(Keys.Right);
            runner.Frames(90);
            runner.Release(Keys.Right);
            Assert.True(X(present) > presentX);
        }

        [Fact]
        public void ReadingASignpostShowsItsTextAndACrackerSnaps()
        {
            CWorld world = runner.StartLevel(CRuntimeState.EGameMode.Johnny, 8);
            CEntitySignpost sign = First<CEntitySignpost>(world);
            Place(world.Player, X(sign), Y(sign));
            runner.Frames(2);
            // Pressing X next to the sign opens its dialog. The test then checks that the dialog
            // holds the sign's own textID and that it closes with Space within 600 frames.
            runner.Press(Keys.X);
            CDialogBox dialog = GameRunner.Field<CDialogBox>(world, "dialogBox");
            Assert.False(dialog.Finished());
            Assert.Equal(GameRunner.Field<int>(sign, "textID"), GameRunner.Field<int>(dialog, "m_TextID"));
            Assert.True(runner.RunUntil(() => dialog.Finished(), 600, Keys.Space));

            int crackers = CRuntimeState.Data.Stats.Crackers;
            CEntityCracker cracker = First<CEntityCracker>(world);
            Place(world.Player, X(cracker), Y(cracker));
            runner.Frames(5);
            // The count must rise by exactly one, so a cracker counted twice or not at all fails
            // the test.
            Assert.Equal(crackers + 1, CRuntimeState.Data.Stats.Crackers);
            Assert.True(GameRunner.Field<bool>(cracker, "snapped"));
        }

        [Fact]
        public void AFallingPresentCrushesARobot()
        {
            CWorld world = runner.StartLevel(CRuntimeState.EGameMode.Johnny, 3);
            CEntityRoboto robot = First<CEntityRoboto>(world);
            CEntityPushable present = First<CEntityPushable>(world);
            int enemies = GameRunner.Field<int>(world, "enemies");
            // 9600 hundredths is 96 pixels above the robot's y. The present has to fall onto the
            // robot and lower the enemy count by one within 120 frames.
            Place(present, X(robot), Y(robot) - 9600);
            Assert.True(runner.RunUntil(() => GameRunner.Field<int>(world, "enemies") == enemies - 1, 120));
        }

        [Fact]
        public void KillingEveryRobotOpensTheExit()
        {
            CWorld world = runner.StartLevel(CRuntimeState.EGameMode.Johnny, 1);
            CEntityExit exit = GameRunner.Field<CEntityExit>(world, "exit");
            Assert.True(GameRunner.Field<int>(world, "enemies") > 0);
            Assert.True(GameRunner.Field<bool>(exit, "closed"));

            // Each robot is caught by a blast at its middle, as a bomb's would.
            runner.Do(() =>
            {
                foreach (CEntity entity in GameRunner.Field<CEntity[]>(world, "entities"))
                {
                    if (entity is CEntityRoboto)
                    {
                        // Subtracting 3200 hundredths moves the blast point 32 pixels above the
                        // entity's y.
                        world.checkCollision(X(entity), Y(entity) - 3200, CEntity.ECollisionType.eCollisionTypeExplosion);
                    }
                }
            });
            runner.Frames(5);
            Assert.Equal(0, GameRunner.Field<int>(world, "enemies"));
            Assert.False(GameRunner.Field<bool>(exit, "closed"));
        }

        [Fact]
        public void DeathCostsALifeAndTheLastLifeEndsTheGame()
        {
            CWorld world = runner.StartLevel(CRuntimeState.EGameMode.Johnny, 0);
            CHUD hud = GameRunner.Field<CHUD>(world, "hud");
            // With Lives at 1, the first hit takes it to 0 and the world still returns to Playing.
            // Only the second hit leads to CGameOverGameState.
            runner.Do(() => { hud.Lives = 1; hud.Coffee = 0; });

            // 2400 hundredths puts the blast 24 pixels above the player's y.
            runner.Do(() => world.Player.checkCollision(X(world.Player), Y(world.Player) - 2400, CEntity.ECollisionType.eCollisionTypeExplosion));
            Assert.Equal(0, hud.Lives);
            Assert.True(runner.RunUntil(() => GameRunner.Field<object>(world, "state").ToString() == "Playing", 400));
            Assert.Equal(0, hud.Lives);

            runner.Do(() => world.Player.checkCollision(X(world.Player), Y(world.Player) - 2400, CEntity.ECollisionType.eCollisionTypeExplosion));
            Assert.True(runner.RunUntil(() => runner.State is CGameOverGameState, 600));
            runner.Frames(60);
            runner.Press(Keys.Space);
            Assert.True(runner.RunUntil(() => runner.State is CTitleGameState, 600));
        }

        [Fact]
        public void RestartByChoiceKeepsTheLivesAndPlaysTheEndedTrackAgain()
        {
            CWorld world = runner.StartLevel(CRuntimeState.EGameMode.Johnny, 0);
            CHUD hud = GameRunner.Field<CHUD>(world, "hud");
            int lives = hud.Lives;
            // The level's track does not loop; the restart asks for it again once it has ended.
            Assert.True(runner.RunUntil(() => GameRunner.Field<object>(CAudio.Instance, "m_MusicCue") == null, 600));
            runner.Hold(Keys.C);
            // C is held rather than pressed, and the test waits up to 150 frames for
            // RestartFadeOut before letting it go.
            Assert.True(runner.RunUntil(() => GameRunner.Field<object>(world, "state").ToString() == "RestartFadeOut", 150));
            runner.Release(Keys.C);
            Assert.True(runner.RunUntil(() => GameRunner.Field<object>(CAudio.Instance, "m_MusicCue") != null, 300));
            Assert.True(runner.RunUntil(() => GameRunner.Field<object>(world, "state").ToString() == "Playing", 300));
            Assert.Equal(lives, hud.Lives);
        }

        [Fact]
        public void FinishingACheckpointLevelRaisesTheMaxLevelAndSaves()
        {
            runner.ClearSave();
            // Setting the max level equal to the level being played makes finishing it the step
            // that raises the max from 4 to 5.
            runner.Do(() => CRuntimeState.Data.JohnnyMaxLevel = 4);
            CWorld world = runner.StartLevel(CRuntimeState.EGameMode.Johnny, 4);
            runner.Do(() => world.FinishedLevel());
            Assert.True(GameRunner.Field<bool>(world, "showCheckpoint"));
            Assert.True(runner.RunUntil(() => CRuntimeState.Level == 5, 600));
            Assert.Equal(5, CRuntimeState.Data.JohnnyMaxLevel);
            // ClearSave ran at the start, so a save file found here was written when this level
            // was finished.
            Assert.True(File.Exists(Path.Combine(runner.Folder, "Save", "save.sav")));
        }

        [Fact]
        public void MapsHoldEveryLevelTheModesCanLoad()
        {
            CMapLoad map = new CMapLoad();
            foreach (int level in new[] { 0, 9, 99, 200, 203 })
            {
                // Reset before each load, so a LoadMap that leaves width unset fails the 1 to 40
                // check instead of passing on the previous level's value.
                map.width = 0;
                map.LoadMap(level);
                Assert.InRange(map.width, 1, 40);
                Assert.InRange(map.height, 1, 40);
            }
        }
    }
}
