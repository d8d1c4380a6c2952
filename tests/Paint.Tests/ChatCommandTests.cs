using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using PaintCraft;
using PaintCraft.Resources;
using PaintCraft.Screens.Paint;
using PaintCraft.Screens.Paint.Documents;
using PaintCraft.Services;
using SkiaSharp;
using Xunit;

namespace Paint.Tests
{
    /// <summary>
    /// Chat commands typed in the game stand-in (player at 0 64 0 facing East), with designs saved
    /// beforehand: the image "chatpic" (2×2, grass at the top left, dirt at the bottom right), the
    /// two-frame GIF "chatgif" and the animation "chatanim" playing chatgif[1-2].
    /// </summary>
    public class ChatCommandTests
    {
        [Fact]
        public async Task ImageListAndGifListServerNameTheSavedDesigns()
        {
            Prepare();
            SaveImage("chatpic");
            SaveGif("chatgif");
            await WithGame(async game =>
            {
                var images = (await Say(game, "image list", "/tellraw")).Last();
                Assert.Contains("§bchatpic§r", images);
                Assert.DoesNotContain("chatgif", images);

                var gifs = (await Say(game, "gif list server", "/tellraw")).Last();
                Assert.Contains("§bchatgif§r", gifs);
                Assert.DoesNotContain("chatpic", gifs);
            });
        }

        /// <summary>
        /// In front of the player at the open image document's distance (10 by default); with
        /// another kind of document open the defaults apply.
        /// </summary>
        [Theory]
        [InlineData(DocumentType.Image)]
        [InlineData(DocumentType.GIF)]
        public async Task ImageBuildsTheSavedPictureInFrontOfThePlayer(DocumentType open)
        {
            Prepare(open);
            SaveImage("chatpic");
            await WithGame(async game =>
            {
                var front = await Say(game, "image chatpic", "/title @s title chatpic");
                Assert.Equal(Sorted("/setblock ~0 ~1 ~10 grass 0", "/setblock ~-1 ~0 ~10 dirt 0"), SetBlocks(front));
            });
        }

        [Fact]
        public async Task GifAddReplaceDeleteAndListManageTheWorldsGifs()
        {
            Prepare();
            SaveGif("chatgif");
            await WithGame(async game =>
            {
                var added = await Say(game, "gif add chatgif", "/title @s title chatgif uploaded", StoredContext);
                Assert.Contains(added, l => l.Contains("§agif chatgif ~0 ~0 ~10§r"));
                Assert.DoesNotContain(added, l => l.StartsWith("/clone"));
                Assert.Contains("§bchatgif§r", (await Say(game, "gif list", "/tellraw")).Last());

                var replaced = await Say(game, "gif replace chatgif", "/title @s title chatgif uploaded", StoredContext);
                Assert.Contains(replaced, l => l.StartsWith("/fill "));

                var copy = await Say(game, "gif add chatgif 3 4 5", "/title @s title chatgif_1 uploaded", StoredContext, " -16 4 5", " -16 4 5");
                Assert.Contains(copy, l => l.Contains("§agif chatgif_1 3 4 5§r"));
                Assert.Equal(2, copy.Count(l => l.StartsWith("/clone") && l.EndsWith(" -16 4 5")));

                var deleted = await Say(game, "gif delete chatgif", "§aThe GIF chatgif was deleted.§r", StoredContext);
                Assert.Contains(deleted, l => l.StartsWith("/fill "));
                var list = (await Say(game, "gif list", "/tellraw")).Last();
                Assert.Contains("§bchatgif_1§r", list);
                Assert.DoesNotContain("§bchatgif§r", list);
            });
        }

        /// <summary>
        /// East of the position by the GIF's width less one (19), one clone per frame; a frame line
        /// picks the frames, and a frame the GIF does not have (4) is skipped.
        /// </summary>
        [Fact]
        public async Task GifPlaysAllFramesOrTheFramesOfTheLine()
        {
            Prepare();
            SaveGif("chatgif");
            await WithGame(async game =>
            {
                await Say(game, "gif add chatgif", StoredContext);

                var all = Clones(await Say(game, "gif chatgif 1 2 3", "/clone", "/clone"));
                Assert.Equal(2, all.Count);
                Assert.All(all, c => Assert.Equal("-18 2 3", c.destination));
                Assert.NotEqual(all[0].source, all[1].source);

                var line = Clones(await Say(game, "gif chatgif[1-2,4] ~ ~ ~", "/clone", "/clone"));
                Assert.Equal(all.Select(c => c.source), line.Select(c => c.source));
                Assert.All(line, c => Assert.Equal("~-19 ~0 ~0", c.destination));
            });
        }

        [Fact]
        public async Task MultigifPlaysTheGifsAndTriggersTogetherAfterACountdown()
        {
            Prepare();
            SaveGif("chatgif");
            await WithGame(async game =>
            {
                await Say(game, "gif add chatgif", StoredContext);
                var frames = Clones(await Say(game, "gif chatgif 0 0 0", "/clone", "/clone")).Select(c => c.source).ToList();

                var lines = await Say(game, "multigif chatgif 1 1 1 and chatgif[2] 5 5 5 and trigger[,1] /say hi", "say hi");
                var start = lines.IndexOf("/title @s title 1");
                Assert.True(lines.IndexOf("/title @s title 3") < lines.IndexOf("/title @s title 2") && lines.IndexOf("/title @s title 2") < start);
                // Step one: frame 1 at 1 1 1 and frame 2 at 5 5 5 together; step two: frame 2 at 1 1 1 and the command.
                Assert.Equal(new[]
                {
                    $"/clone {frames[0]} -18 1 1", $"/clone {frames[1]} -14 5 5", $"/clone {frames[1]} -18 1 1", "say hi"
                }, lines.Skip(start + 1));
            });
        }

        /// <summary>A GIF that fails to load ends a multigif with its message, and a story goes on past it.</summary>
        [Fact]
        public async Task AGifThatFailsToLoadLetsItsMultigifOrStoryGoOn()
        {
            Prepare();
            await WithGame(async game =>
            {
                await Say(game, "multigif nothere 1 1 1 and trigger /say hi", Strings.MultiGifSyntaxError);
                await Say(game, "story gif nothere 1 2 3 then trigger /say after", "say after");
            });
        }

        [Fact]
        public async Task StoryRunsEachPartWhenTheOneBeforeFinishes()
        {
            Prepare();
            SaveImage("chatpic");
            SaveGif("chatgif");
            await WithGame(async game =>
            {
                var lines = await Say(game, "story gif add chatgif then image chatpic then gif chatgif 5 5 5", " -14 5 5", " -14 5 5");
                var uploaded = lines.IndexOf("/title @s title chatgif uploaded");
                var built = lines.IndexOf("/title @s title chatpic");
                Assert.True(uploaded >= 0 && uploaded < lines.FindIndex(l => l.StartsWith("/setblock ~")));
                Assert.True(built > 0 && built < lines.FindIndex(l => l.StartsWith("/clone")));
            });
        }

        /// <summary>
        /// The animation's script runs through the multigif player: countdown, then its sprite's
        /// frames at the typed position; a relative position keeps its typed offsets.
        /// </summary>
        [Theory]
        [InlineData("7 8 9", "-12 8 9")]
        [InlineData("~ ~ ~2", "~-19 ~0 ~2")]
        public async Task AnimPlaysTheSavedAnimationAtThePosition(string typed, string destination)
        {
            Prepare();
            SaveGif("chatgif");
            SaveAnimation("chatanim", "chatgif");
            await WithGame(async game =>
            {
                await Say(game, "gif add chatgif", StoredContext);
                var lines = await Say(game, "anim chatanim " + typed, " " + destination, " " + destination);
                var start = lines.IndexOf("/title @s title 1");
                Assert.True(start > 0);
                Assert.Equal(2, lines.Skip(start).Count(l => l.StartsWith("/clone") && l.EndsWith(" " + destination)));
            });
        }

        [Fact]
        public async Task TriggerSendsTheCommand()
        {
            Prepare();
            await WithGame(async game =>
            {
                Assert.Equal("say hello", (await Say(game, "trigger /say hello", "say hello")).Single());
            });
        }

        [Theory]
        [InlineData("craft commands")]
        [InlineData("paintcraft")]
        [InlineData("paintcraft help")]
        public async Task TheHelpLinesListTheChatCommands(string line)
        {
            Prepare();
            await WithGame(async game =>
            {
                var list = (await Say(game, line, "/tellraw")).Single();
                Assert.Contains("§bgif {gif name}[1,2,6-7] {position}§r", list);
                Assert.Contains("§banim {anim name} {position}§r", list);
            });
        }

        /// <summary>
        /// Each mistake answers with its message in red (§c), the name or part filled in.
        /// </summary>
        [Theory]
        [InlineData("image nothere", nameof(Strings.NoExist), "nothere")]
        [InlineData("gif add nothere", nameof(Strings.NoExist), "nothere")]
        [InlineData("gif nothere 1 2 3", nameof(Strings.NoExist), "nothere")]
        [InlineData("anim nothere 1 2 3", nameof(Strings.NoExist), "nothere")]
        [InlineData("gif chatgif[2-1] 1 2 3", nameof(Strings.GifSyntaxError), "")]
        [InlineData("story image chatpic then bogus", nameof(Strings.StorySyntaxErrorItem), "bogus")]
        [InlineData("multigif chatgif 1 1 1 and bogus", nameof(Strings.MultiGifSyntaxErrorItem), "bogus")]
        public async Task MistakesAnswerInRed(string line, string key, string part)
        {
            Prepare();
            var message = "§c" + string.Format(Strings.ResourceManager.GetString(key), part) + "§r";
            await WithGame(async game =>
            {
                var lines = await Say(game, line, "/tellraw");
                Assert.Contains(message, lines.Last());
                Assert.DoesNotContain(lines, l => l.StartsWith("/setblock") || l.StartsWith("/clone") || l.StartsWith("/title"));
            });
        }

        /// <summary>
        /// Which command each typed line reaches, as CraftService tries the registered patterns in
        /// turn; a line that matches none is ignored.
        /// </summary>
        [Theory]
        [InlineData("image list", "ListCommand")]
        [InlineData("image cat ~ ~1 -3", "PaintCommand")]
        [InlineData("image cat 1 2", null)]
        [InlineData("gif list server", "ListCommand")]
        [InlineData("gif add cat", "AddGifCommand")]
        [InlineData("gif add cat ~ ~ ~-2", "AddGifCommand")]
        [InlineData("gif cat -1 2 ~", "PlayGifCommand")]
        [InlineData("gif cat[1-2,,4] 1 2 3", "PlayGifCommand")]
        [InlineData("gif cat", null)]
        [InlineData("anim cat", null)]
        [InlineData("trigger[,,1] /say hi", "TriggerCommand")]
        [InlineData("trigger say hi", null)]
        [InlineData("hello there", null)]
        public void EachLineReachesItsCommand(string line, string command)
        {
            Assert.Equal(command, TestApp.Get(() => ServiceProvider.GetService<ICraftService>().ConsoleCommand(line)?.GetType().Name));
        }

        /// <summary>
        /// Typed coordinates: "~" parts stay relative with their offset, a lone "-" is 0; the
        /// picture's pixels are added (grass: one up). A position relative on every axis counts as
        /// in front of the player, so the document distance (10) is added too.
        /// </summary>
        [Theory]
        [InlineData("~ ~ ~", "~0 ~1 ~10")]
        [InlineData("~2 ~-1 ~-3", "~2 ~0 ~7")]
        [InlineData("-4 70 -", "-4 71 0")]
        public async Task ImagePositionsKeepWhatWasTyped(string typed, string grass)
        {
            Prepare();
            SaveImage("chatpic");
            await WithGame(async game =>
            {
                var lines = await Say(game, "image chatpic " + typed, "/title @s title chatpic");
                Assert.Contains($"/setblock {grass} grass 0", lines);
            });
        }

        /// <summary>
        /// A frame line lists 1-based frames and a-b ranges in order, each shown for the pause
        /// between frames; an empty item is a step with no frame, skipped when one GIF plays alone.
        /// </summary>
        [Theory]
        [InlineData("[2,1-2]", new[] { 2, 1, 2 })]
        [InlineData("[,2]", new[] { 2 })]
        public async Task AFrameLinePlaysItsFramesInOrder(string frameLine, int[] frames)
        {
            Prepare();
            SaveGif("chatgif");
            await WithGame(async game =>
            {
                await Say(game, "gif add chatgif", StoredContext);
                var all = Clones(await Say(game, "gif chatgif 0 0 0", "/clone", "/clone")).Select(c => c.source).ToList();
                var before = game.CommandLines.Count;
                var clock = System.Diagnostics.Stopwatch.StartNew();
                var times = new List<long>();
                game.CommandReceived += l => { if (l.StartsWith("/clone")) lock (times) times.Add(clock.ElapsedMilliseconds); };
                await Say(game, $"gif chatgif{frameLine} 0 0 0", Enumerable.Repeat("/clone", frames.Length).ToArray());
                // Longer than the pause between frames, so a clone too many would have come.
                await Task.Delay(500);
                Assert.Equal(frames.Select(f => all[f - 1]), Clones(game.CommandLines.Skip(before).ToList()).Select(c => c.source));
                // Each frame but the last stays up for the pause (300 ms), a repeated one too.
                lock (times) Assert.All(times.Skip(1).Zip(times, (next, previous) => next - previous), gap => Assert.InRange(gap, 200, 1000));
            });
        }

        /// <summary>
        /// In a multigif, a frame the GIF does not have is a step where that GIF shows nothing,
        /// and the others play on.
        /// </summary>
        [Fact]
        public async Task AMultigifStepWithAFrameTheGifLacksShowsNothing()
        {
            Prepare();
            SaveGif("chatgif");
            await WithGame(async game =>
            {
                await Say(game, "gif add chatgif", StoredContext);
                var lines = await Say(game, "multigif chatgif[3,1] 1 1 1 and trigger[1,1] /say hi", "say hi", "say hi");
                var steps = lines.Skip(lines.IndexOf("/title @s title 1") + 1).ToList();
                Assert.Equal(3, steps.Count);
                Assert.Equal("say hi", steps[0]);
                Assert.Matches(@"^/clone .* -18 1 1$", steps[1]);
                Assert.Equal("say hi", steps[2]);
            });
        }

        // ---- helpers ----

        /// <summary>The tag that saves the world's GIF context comes last after an upload or a delete.</summary>
        private const string StoredContext = "/tag @e[type=npc, name=gif.context] add ";

        private static IFileService Files => ServiceProvider.GetService<IFileService>();

        /// <summary>No dialog, and a new document of the kind, as the new-document dialog makes it.</summary>
        private static void Prepare(DocumentType type = DocumentType.Image) => TestApp.Run(() =>
        {
            TestApp.Controller.SelectedDialog = null;
            TestApp.Controller.SelectedDocument = type == DocumentType.GIF ? new GifDocumentViewModel() : (DocumentViewModel)new ImageDocumentViewModel();
        });

        /// <summary>Connects a fresh game (a new world), runs the steps, and always disconnects, within bounds.</summary>
        private static async Task WithGame(Func<Game.GameClient, Task> steps)
        {
            var game = await TestApp.Connect();
            try
            {
                TestApp.WaitForCommand(game, "/title @s title " + Strings.PaintcraftConnectedTitle);
                await steps(game);
            }
            finally
            {
                var closed = TestApp.Disconnect(game);
                Assert.True(await Task.WhenAny(closed, Task.Delay(15000)) == closed, "the game link did not close");
                await closed;
            }
        }

        /// <summary>
        /// Types the line in the game and returns the command lines the app sends from then on,
        /// once each expected text has arrived (a text expected twice must arrive in two lines).
        /// </summary>
        private static async Task<List<string>> Say(Game.GameClient game, string line, params string[] expected)
        {
            var before = game.CommandLines.Count;
            await game.Say(line);
            var end = DateTime.UtcNow.AddSeconds(15);
            while (true)
            {
                var lines = game.CommandLines.Skip(before).ToList();
                if (expected.GroupBy(e => e).All(e => lines.Count(l => l.Contains(e.Key)) >= e.Count()))
                {
                    return lines;
                }
                Assert.True(DateTime.UtcNow < end, $"after \"{line}\" the game never received: {string.Join(", ", expected)}\n{string.Join("\n", lines)}");
                await Task.Delay(20);
            }
        }

        private static string[] SetBlocks(List<string> lines) => Sorted(lines.Where(l => l.StartsWith("/setblock")).ToArray());

        private static string[] Sorted(params string[] lines) => lines.OrderBy(l => l, StringComparer.Ordinal).ToArray();

        /// <summary>The stored area each clone copies, and where to.</summary>
        private static List<(string source, string destination)> Clones(List<string> lines) => lines
            .Where(l => l.StartsWith("/clone "))
            .Select(l => l.Split(' '))
            .Select(p => (string.Join(" ", p.Skip(1).Take(6)), string.Join(" ", p.Skip(7))))
            .ToList();

        private static SKColor Color(string block) => SKColor.Parse(TestApp.Get(() => ServiceProvider.GetService<ICraftService>().Get<BlockEntry>(block).ColorMap));

        private static SKBitmap Picture(int size, params (int x, int y, string block)[] pixels)
        {
            var bitmap = new SKBitmap(size, size);
            bitmap.Erase(SKColors.White);
            foreach (var p in pixels)
            {
                bitmap.SetPixel(p.x, p.y, Color(p.block));
            }
            return bitmap;
        }

        /// <summary>Written with the image format's own writer, as the image document saves its canvas.</summary>
        private static void SaveImage(string name)
        {
            Files.Save(Files.GetFullName(name + ".pcf"), Picture(2, (0, 0, "grass_0"), (1, 1, "dirt_0")).ToArray()).Wait();
        }

        /// <summary>A new GIF document with two frames (grass, then dirt one to the right, at the bottom), saved as the save dialog does.</summary>
        private static void SaveGif(string name)
        {
            var grass = Color("grass_0");
            var second = Picture(20, (1, 19, "dirt_0"));
            TestApp.Run(() =>
            {
                var gif = new GifDocumentViewModel();
                TestApp.Controller.SelectedDocument = gif;
                gif.DynamicTools.Frames[0].Image.Bitmap.SetPixel(0, 19, grass);
                gif.DynamicTools.Frames.Add(new DynamicToolsViewModel.FrameItemViewModel(second));
                TestApp.Controller.Save(name);
            });
            TestApp.ReadWhenWritten(name + ".pcgf");
            Prepare();
        }

        /// <summary>An animation document with one sprite part playing the GIF's frames 1-2, saved through the document.</summary>
        private static void SaveAnimation(string name, string gif)
        {
            TestApp.Run(() =>
            {
                var animation = new AnimationDocumentViewModel();
                var sprite = new AnimationResourceViewModel { DisplayName = gif, Resource = Files.GetFullName(gif + ".pcgf") };
                sprite.Parts.Add(new AnimationResourcePartViewModel { Animation = "1-2" });
                animation.Parts.Add(sprite);
                animation.Save(name);
            });
            TestApp.ReadWhenWritten(name + ".pcaf");
        }
    }
}
