using System.IO;
using PC.Host;
using PC.UI;
using UnityEngine;
using Xunit;

namespace PC.Tests
{
    /// <summary>
    /// START: the UI root waits for the game, then sets up its views and fades the cover out; the
    /// game-over view shows when the game is over.
    /// </summary>
    public class UIRootTests
    {
        [Fact]
        public void UiRootWaitsForTheGameThenFadesTheCoverOutAndShowsGameOverOnceTheLastCitizenStarved()
        {
            var host = GameHost.Build(TextWriter.Null);
            host.Execute("set Need_Food.Data.Lethal true");
            host.Execute("set Need_Food.Data.DecayPerTick 0.004");
            Assert.Null(PCUIController.Instance);
            int revealed = 0, over = 0;
            Object.FindObjectOfType<PCUIController>().EventUiRevealedOnStart += () => revealed++;
            host.GameManager.EventGameOver += () => over++;
            host.GameManager.StartNewGame();
            Assert.NotNull(PCUIController.Instance);
            host.RunFrames(192);
            var cover = GameHost.Find("UIRoot/FadeInCanvasGroup").GetComponent<CanvasGroup>();
            Assert.Equal(0f, cover.alpha);
            Assert.False(cover.gameObject.activeSelf);
            Assert.Equal(1, revealed);
            host.RunFrames(600);
            Assert.Equal(1, over);
            Assert.True(Object.FindObjectOfType<PCUIGameOverView>(true).IsShown);
        }
    }
}
