/*
 * Checks that the booted game starts ready to play, that its tick count follows the frames run,
 * that pausing and phase skipping change that pace, and that saving and loading keep the tick.
 * Every test boots its own host, which owns the game and time managers and runs frames, so no
 * state carries over from one test to the next.
 */
using System.IO;
using PC.Host;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PC.Tests
{
    /// <summary>
    /// The program's start: a new game becomes ready, its time runs with the frames, and it saves and loads.
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void NewGameBecomesReadyAndFramesAdvanceGameTime()
        {
            var host = GameHost.Boot(TextWriter.Null);
            Assert.True(host.GameManager.IsGameReadyToPlay());
            // Running 61 frames from a fresh boot must give exactly 10 ticks.
            host.Execute("frames 61");
            Assert.Equal(10, host.TimeManager.GameCurrentTick);
        }

        [Fact]
        public void PausedTimeHoldsTheTickAndResumesAtTheSpeedBeforeThePause()
        {
            var host = GameHost.Boot(TextWriter.Null);
            var time = host.TimeManager;
            time.SetFastForward(time.GetFastForwardLevel2Scale, true);
            time.Pause(true);
            // A second pause must not overwrite the speed stored by the first, or the resume below
            // would not return to fast-forward level 2.
            time.Pause(true);
            int tick = time.GameCurrentTick;
            host.RunFrames(30);
            Assert.Equal(tick, time.GameCurrentTick);
            time.SetBeforePauseTime();
            Assert.Equal(time.GetFastForwardLevel2Scale, time.GetState().TimeScaleIndex);
            // At the restored level 2 speed, 31 frames must add 15 ticks, where normal speed gave
            // 10 ticks for 61 frames.
            host.RunFrames(31);
            Assert.Equal(tick + 15, time.GameCurrentTick);
        }

        [Fact]
        public void SkippedPhaseRunsAtTopSpeedToThePhaseEnd()
        {
            var host = GameHost.Boot(TextWriter.Null);
            var time = host.TimeManager;
            int skipsEnded = 0, frames = 0;
            time.GetState().EventSkipDisabled += () => skipsEnded++;
            time.SkipPhase();
            // The loop ends when the skip reports its end through EventSkipDisabled; the 600-frame
            // cap only stops a skip that never ends from hanging the test.
            while (skipsEnded == 0 && frames++ < 600)
            {
                host.RunFrames(1);
            }
            Assert.Equal(120, time.GameCurrentTick);
            // Reaching the phase end at tick 120 in about 180 frames shows the skip ran much
            // faster than normal speed.
            Assert.InRange(frames, 175, 185);
        }

        [Fact]
        public void LoadRestoresTheSavedTickAndABlockedSaveWritesNothing()
        {
            var host = GameHost.Boot(TextWriter.Null);
            var game = host.GameManager;
            int saved = 0, loaded = 0;
            game.EventAfterGameSaveCompleted += () => saved++;
            game.EventGameLoaded += () => loaded++;
            // These 31 frames bring the game to tick 5, which the first save records.
            host.RunFrames(31);
            Assert.True(game.Save("test"));
            var blocker = new GameObject("blocker");
            game.StartBlockSaveByElement(blocker);
            // While an element blocks saving, Save returns false and fires no completion event, so
            // the saved count stays at 1.
            Assert.False(game.Save("test"));
            host.RunFrames(60);
            game.Load("test");
            Assert.Equal((1, 1), (saved, loaded));
            // The 60 frames run after the save are discarded, and the load also clears the block
            // so that saving is allowed again.
            Assert.Equal(5, host.TimeManager.GameCurrentTick);
            Assert.True(game.CanSave());
        }
    }
}
