using System.IO;
using PC.Host;
using Xunit;

namespace PC.Tests
{
    /// <summary>
    /// The scene's wiring: a control that data/Scene.json wires runs its handler when clicked.
    /// </summary>
    public class SceneWiringTests
    {
        [Fact]
        public void PauseMenuResumeButtonResumesGameTime()
        {
            var host = GameHost.Boot(TextWriter.Null);
            host.Execute("key PauseMenu");
            int tick = host.TimeManager.GameCurrentTick;
            host.RunFrames(30);
            Assert.Equal(tick, host.TimeManager.GameCurrentTick);
            host.Execute("click UIRoot/PasueMenuController/Buttons/Resume");
            host.RunFrames(30);
            Assert.True(host.TimeManager.GameCurrentTick > tick);
        }
    }
}
