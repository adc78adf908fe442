using System.IO;
using PC.Host;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PC.Tests
{
    /// <summary>
    /// The program's start: a new game becomes ready and its time runs with the frames.
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void NewGameBecomesReadyAndFramesAdvanceGameTime()
        {
            var host = GameHost.Boot(TextWriter.Null);
            Assert.True(host.GameManager.IsGameReadyToPlay());
            host.Execute("frames 60");
            Assert.Equal(10, host.TimeManager.GameCurrentTick);
        }
    }
}
