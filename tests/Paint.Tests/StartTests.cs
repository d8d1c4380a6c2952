/*
 * Checks the shared app as it started: the page holds the canvas and bubble views, the start
 * document is an image 30 pixels wide, a callout is open and the toolbar is not empty. A connected
 * client then gets a title, and saying craft commands brings a tellraw mentioning image list.
 */
using System.Threading.Tasks;
using PaintCraft.Controls.BitmapCanvas;
using PaintCraft.Screens.Paint;
using PaintCraft.Screens.Paint.Documents;
using Xunit;

namespace Paint.Tests
{
    public class StartTests
    {
        [Fact]
        public async Task StartsWithTheCanvasLinkedAndAnswersTheGame()
        {
            var canvas = TestApp.Find<BitmapCanvasControl>();
            Assert.NotNull(canvas);
            Assert.NotNull(TestApp.Find<BubblePaint>());
            var start = Assert.IsType<ImageDocumentViewModel>(TestApp.StartDocument);
            Assert.Equal(30, TestApp.Get(() => start.Bitmap.Width));
            Assert.IsType<CalloutViewModel>(TestApp.StartDialog);
            Assert.NotEmpty(TestApp.Get(() => TestApp.Controller.Toolbar));

            var game = await TestApp.Connect();
            TestApp.WaitForCommand(game, "/title @s title");
            await game.Say("craft commands");
            Assert.Contains("image list", TestApp.WaitForCommand(game, "/tellraw"));
            await TestApp.Disconnect(game);
        }
    }
}
