using System.IO;
using PC.Host;
using PC.UI;
using UnityEngine;
using Xunit;

namespace PC.Tests
{
    /// <summary>
    /// START: the UI root waits for the game, then sets up its views and fades the cover out.
    /// </summary>
    public class UIRootTests
    {
        [Fact]
        public void UiRootWaitsForTheGameThenFadesTheCoverOut()
        {
            var host = GameHost.Build(TextWriter.Null);
            Assert.Null(PCUIController.Instance);
            int revealed = 0;
            Object.FindObjectOfType<PCUIController>().EventUiRevealedOnStart += () => revealed++;
            host.GameManager.StartNewGame();
            Assert.NotNull(PCUIController.Instance);
            host.RunFrames(192);
            var cover = GameHost.Find("UIRoot/FadeInCanvasGroup").GetComponent<CanvasGroup>();
            Assert.Equal(0f, cover.alpha);
            Assert.False(cover.gameObject.activeSelf);
            Assert.Equal(1, revealed);
        }
    }
}
