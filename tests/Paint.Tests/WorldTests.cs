/*
 * Drives the shared app through its commands, dialogs and views as a user would, with a test game
 * client connected on the local socket, and checks the command lines the client receives and the
 * blocks its world holds. A typical test builds and saves a document through the helpers at the
 * end, connects, runs a Documentbar command, waits for a marker command such as the closing title,
 * and then compares. All tests share one app and run one at a time, so each first clears dialogs,
 * floating and see-through through Reset, directly or through NewDocument. Tests that connect
 * disconnect again at their end, mostly in finally blocks, so the next test starts unconnected.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using PaintCraft;
using PaintCraft.Controls;
using PaintCraft.Controls.BitmapCanvas;
using PaintCraft.Host;
using PaintCraft.Resources;
using PaintCraft.Screens.Paint;
using PaintCraft.Screens.Paint.Documents;
using PaintCraft.Services;
using PaintCraft.Services.Craft.Paint.ConsoleCommands;
using PaintCraft.Source.Screens.Paint.Documents.Gif.Data;
using PaintCraft.StaticExtensions;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xunit;

namespace Paint.Tests
{
    /// <summary>
    /// Building in the world from the app (images, GIFs, animations, the camera) with the game
    /// stand-in connected (the player at 0 64 0), and the app shell: the app icon, see-through
    /// mode, the link and the help callout.
    /// </summary>
    public class WorldTests : IClassFixture<WorldTests.NewImageAfterwards>
    {
        /// <summary>
        /// Shorthand for the app's PaintViewModel; reads of its state below go through TestApp.Get,
        /// Run or WaitFor so they happen on the main loop.
        /// </summary>
        private static PaintViewModel Editor => TestApp.Controller;

        /// <summary>
        /// Casts the registered bubble service to its concrete type so IsBubbled can be set
        /// directly; any other IBubbleService registration would make this cast throw
        /// InvalidCastException.
        /// </summary>
        private static BubbleService Bubble => (BubbleService)ServiceProvider.GetService<IBubbleService>();

        /// <summary>
        /// Without a game the app icon opens the address dialog: its first row is the local
        /// address, and every row must be a /connect command whose host has no spaces and whose
        /// port is 3000.
        /// </summary>
        [Fact]
        public void AppIconWithoutAGameShowsTheConnectCommandsAndFloatsOnOk()
        {
            Reset();
            TestApp.Run(() => Editor.AppCommand.Execute(null));
            var dialog = TestApp.Dialog<ConnectionAddressViewModel>();
            Assert.Equal("/connect localhost:3000", dialog.Connections[0].Connection);
            Assert.All(dialog.Connections, c => Assert.Matches(@"^/connect \S+:3000$", c.Connection));

            try
            {
                // Printed captures console output while OK runs; the clipboard line shows the
                // first row's command was copied, and the app must then float with no dialog left.
                // The finally puts it back in full view even when an assert fails, so later tests
                // do not start floating.
                var printed = TestApp.Printed(() => TestApp.Ok(dialog));
                Assert.True(TestApp.Get(() => Editor.IsMinimized));
                Assert.Contains("clipboard: /connect localhost:3000", printed);
                Assert.Null(TestApp.Get(() => Editor.SelectedDialog));
            }
            finally
            {
                TestApp.Run(() => Editor.IsMinimized = false);
            }
        }

        [Fact]
        public async Task AppIconWithAGameFloatsTheAppWithTheBuildCommandOfTheDocument()
        {
            // Only pixel (0, 0) gets block A's map colour, so the build places a single block;
            // with the player at 0 64 0 and rotation 0 it lands at 0 65 10, as in the first row of
            // the image theory below.
            var (a, _) = TwoBlocks();
            NewImage(2, 2);
            TestApp.Run(() => Editor.GetBitmap().SetPixel(0, 0, SKColor.Parse(a.ColorMap)));
            TestApp.SaveAs("float7");
            var game = await TestApp.Connect();
            try
            {
                // With a game connected the app icon floats the app at once, and the floating
                // toolbar holds just one command, a DrawCommand that builds the open document.
                TestApp.Run(() => Editor.AppCommand.Execute(null));
                Assert.True(TestApp.Get(() => Editor.IsMinimized));
                var draw = Assert.IsType<DrawCommand>(TestApp.Get(() => Editor.Toolbar.Single()));
                TestApp.Run(() => draw.Execute(null));
                // The title naming the saved file, float7, marks that the build has run, so the
                // world is read only after it arrives.
                TestApp.WaitForCommand(game, "/title @s title float7");
                Assert.Equal(new[] { "0 65 10 " + Placed(a) }, World(game));

                // A second tap on the app icon returns to full view, where ToolbarPage again
                // includes the see-through command.
                TestApp.Run(() => Editor.AppCommand.Execute(null));
                Assert.False(TestApp.Get(() => Editor.IsMinimized));
                Assert.Contains(TestApp.Get(() => Editor.ToolbarPage.ToList()), c => c is TransparentCommand);
            }
            finally
            {
                TestApp.Run(() => Editor.IsMinimized = false);
                await TestApp.Disconnect(game);
            }
        }

        [Fact]
        public void FloatPermissionOkShowsTheConnectCommands()
        {
            Reset();
            // The dialog the app icon shows where the phone has not yet let the app float.
            TestApp.Run(() => Editor.SelectedDialog = new OnTopViewModel(Editor));
            // OK on the float-permission dialog must lead on to the address dialog; Reset then
            // closes that dialog so the next test finds none open.
            TestApp.Ok(TestApp.Dialog<OnTopViewModel>());

            TestApp.Dialog<ConnectionAddressViewModel>();
            Reset();
        }

        [Fact]
        public void SeeThroughNeedsTheAppToFloat()
        {
            Reset();
            // Without floating, see-through is refused with the bubble activation message and
            // IsTransparent stays false; Reset closes that message before the second half.
            var transparent = TestApp.Get(() => Editor.ToolbarPage.OfType<TransparentCommand>().Single());
            TestApp.Run(() => transparent.Execute(null));
            Assert.Equal(Strings.ActivateBubbleMessage, TestApp.Dialog<MessageViewModel>().Message);
            Assert.False(TestApp.Get(() => Editor.IsTransparent));
            Reset();

            // IsBubbled is set on the service outside Run and cleared in finally; while it is set,
            // each execution toggles IsTransparent and the command's IsChecked together, on and
            // then off again.
            Bubble.IsBubbled = true;
            try
            {
                TestApp.Run(() => transparent.Execute(null));
                Assert.True(TestApp.Get(() => Editor.IsTransparent && transparent.IsChecked));
                TestApp.Run(() => transparent.Execute(null));
                Assert.False(TestApp.Get(() => Editor.IsTransparent || transparent.IsChecked));
            }
            finally
            {
                Bubble.IsBubbled = false;
            }
        }

        [Fact]
        public void LinkOpensThroughTheLauncher()
        {
            Reset();
            var youtube = TestApp.Get(() => Editor.ToolbarPage.OfType<YoutubeCommand>().Single());
            // The launcher reports the link it is asked to open as an open: line on the console,
            // which Printed collects while the command runs.
            var printed = TestApp.Printed(() => TestApp.Run(() => youtube.Execute(null)));
            Assert.Contains("open: https://www.youtube.com/", printed);
        }

        [Fact]
        public void HelpCalloutOkIsStoredAsSeen()
        {
            Reset();
            // Not seen yet: the app shows the callout at its start, as here.
            var seen = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Callout", "Help40");
            // Removing the file kept under MyDocuments/Callout for the key makes IsActive report
            // the callout as not yet seen, whatever an earlier run left there.
            if (File.Exists(seen)) File.Delete(seen);
            Assert.True(CalloutViewModel.IsActive("Help40"));
            TestApp.Run(() => Editor.SelectedDialog = new CalloutViewModel(Editor, "Help40", Strings.Help40, new System.Drawing.Point(62, 62)));

            TestApp.Ok(TestApp.Dialog<CalloutViewModel>());

            // After OK, IsActive for the same key turns false and no dialog is left, so the seen
            // state lasts beyond the dialog.
            Assert.False(CalloutViewModel.IsActive("Help40"));
            Assert.Null(TestApp.Get(() => Editor.SelectedDialog));
        }

        /// <summary>
        /// A 2×2 image with block colour A at its top left and B at its bottom right, 10 blocks
        /// away. Expected blocks are (x, y, z, block): A or B.
        /// </summary>
        [Theory]
        [InlineData(0, false, 1, "0 65 10 A; -1 64 10 B")]
        [InlineData(90, false, 1, "-10 65 0 A; -10 64 -1 B")]
        [InlineData(180, false, 1, "0 65 -10 A; 1 64 -10 B")]
        [InlineData(-90, false, 1, "10 65 0 A; 10 64 1 B")]
        [InlineData(0, true, 2, "0 63 12 A; 0 63 13 A; -1 63 12 A; -1 63 13 A; -2 63 10 B; -2 63 11 B; -3 63 10 B; -3 63 11 B")]
        public async Task ImageBuildsEachColouredPixelInFrontOfThePlayer(double rotation, bool floor, int scale, string expected)
        {
            // The rotation given to Connect is the player's facing; the rows show each turn of 90
            // degrees rotating the same two blocks about the player, e.g. rotation 0 puts A at 0
            // 65 10 and B at -1 64 10, while 90 puts A at -10 65 0.
            var (a, b) = TwoBlocks();
            NewImage(2, 2);
            TestApp.Run(() =>
            {
                Editor.GetBitmap().SetPixel(0, 0, SKColor.Parse(a.ColorMap));
                Editor.GetBitmap().SetPixel(1, 1, SKColor.Parse(b.ColorMap));
            });
            TestApp.SaveAs("wall7");

            var game = await TestApp.Connect(rotation);
            try
            {
                // Craft settings opens the image build dialog; its radio buttons are picked by
                // their content, Wall or Floor and the scale x1 or x2, and OK starts the build. In
                // the floor row at scale 2 each pixel becomes a 2×2 patch at height 63, so the two
                // coloured pixels give eight blocks: A over x 0 to -1 and z 12 to 13, B over x -2
                // to -3 and z 10 to 11.
                TestApp.Run(() => Editor.Documentbar.OfType<CraftSettingsCommand>().Single().Execute(null));
                var settings = TestApp.Dialog<ImageCraftDialogViewModel>();
                TestApp.Run(() =>
                {
                    var options = settings.View.Descendants().OfType<RadioButton>().ToList();
                    options.Single(r => Equals(r.Content, floor ? Strings.Floor : Strings.Wall)).IsChecked = true;
                    options.Single(r => Equals(r.Content, "x" + scale)).IsChecked = true;
                });
                TestApp.Ok(settings);

                TestApp.WaitForCommand(game, "/title @s title wall7");
                // Each expected entry "x y z K" is split on spaces and K replaced by the placed
                // name and data of block A or B; both sides are sorted so the order of placement
                // does not matter.
                var blocks = new Dictionary<string, BlockEntry> { ["A"] = a, ["B"] = b };
                Assert.Equal(
                    expected.Split("; ").Select(e => e.Split(' ')).Select(e => $"{e[0]} {e[1]} {e[2]} {Placed(blocks[e[3]])}").OrderBy(e => e),
                    World(game));
                var lines = game.CommandLines;
                // One /setblock line per expected block means no block is sent twice or left out,
                // and the title must be the very last command, which is why waiting for it is
                // enough before reading the world.
                Assert.Equal(expected.Split("; ").Length, lines.Count(l => l.StartsWith("/setblock")));
                Assert.StartsWith("/title @s title wall7", lines.Last());
            }
            finally
            {
                await TestApp.Disconnect(game);
            }
        }

        [Fact]
        public async Task GifUploadsItsFramesAndASecondUploadReusesTheWorldsContext()
        {
            // gif7 holds frame 1 with A at (0, 0) and frame 2 with A and B, so the first upload
            // stores three blocks: frame 1's A at z -10000, and frame 2 one row further at z -9999
            // with B one block lower in x.
            NewTwoFrameGif("gif7");
            var game = await TestApp.Connect();
            try
            {
                UploadGif();
                WaitForUpload(game, "gif gif7 ~0 ~0 ~10");
                // The NPC named GifContext.Id must carry exactly one tag, the world's context; it
                // is kept to compare with the tag after the second upload.
                var npc = game.Entities.Single(e => e.Name == GifContext.Id);
                var context = Assert.Single(npc.Tags);
                var lines = game.CommandLines;
                // Rotation 0 is the east facing, so the east ticking area is added on this first
                // upload.
                Assert.Contains("/tickingarea add 8 0 -10000 47 320 -9937 \"gif.context.east\"", lines);
                // Frame 1 and frame 2, one block apart in the first storage area for the facing.
                var (a, b) = TwoBlocks();
                Assert.Equal(
                    new[] { "46 19 -9999 " + Placed(b), "47 19 -10000 " + Placed(a), "47 19 -9999 " + Placed(a) },
                    lines.Where(l => l.StartsWith("/setblock")).Select(l => l.Substring("/setblock ".Length)).OrderBy(l => l));

                // A second upload of the same document is told under gif7_1 and stores its frames
                // 20 blocks higher, at y 39, while it adds no ticking area and leaves the NPC's
                // single tag unchanged, so the world's context is reused.
                UploadGif();
                WaitForUpload(game, "gif gif7_1 ~0 ~0 ~10");
                var second = game.CommandLines.Skip(lines.Count).ToList();
                Assert.DoesNotContain(second, l => l.StartsWith("/tickingarea"));
                Assert.Contains("/setblock 47 39 -10000 " + Placed(a), second);
                Assert.Equal(context, Assert.Single(game.Entities.Single(e => e.Name == GifContext.Id).Tags));
            }
            finally
            {
                await TestApp.Disconnect(game);
            }
        }

        [Fact]
        public async Task DeployPlaysTheAnimationsSprite()
        {
            NewSpriteAnimation();
            var game = await TestApp.Connect();
            try
            {
                // Deploy needs the sprite already stored; every coordinate of the position dialog
                // is set to 5, OK opens the GIF handler's progress dialog, and that dialog closes
                // by itself, given up to 20 seconds here.
                BuildSprite(game);
                TestApp.Run(() => Editor.Documentbar.OfType<DeployAnimCommand>().Single().Execute(null));
                var position = TestApp.Dialog<PositionSelectorDialogViewModel>();
                TestApp.Run(() => position.Coordinates.ForEach(c => c.Coordinate = "5"));
                TestApp.Ok(position);
                TestApp.Dialog<GifHandlerDialogViewModel>();

                TestApp.WaitFor(() => Editor.SelectedDialog == null, 20000);
                // Each of the two frames is cloned from its storage row, z -10000 and then -9999,
                // to the same destination, in frame order.
                var clones = game.CommandLines.Where(l => l.StartsWith("/clone")).ToList();
                Assert.Equal(new[] { "/clone 47 0 -10000 28 19 -10000 -14 5 5", "/clone 47 0 -9999 28 19 -9999 -14 5 5" }, clones);
            }
            finally
            {
                await TestApp.Disconnect(game);
            }
        }

        /// <summary>With no part on, Build closes its progress at once, also after an earlier build.</summary>
        [Fact]
        public async Task BuildWithNoPartOnClosesItsProgress()
        {
            NewSpriteAnimation();
            var game = await TestApp.Connect();
            try
            {
                BuildSprite(game);
                // With the animation's only part disabled Build has nothing to upload, so its
                // progress dialog must close within the default ten seconds of WaitFor.
                TestApp.Run(() => ((AnimationDocumentViewModel)Editor.SelectedDocument).Parts.Single().IsEnabled = false);
                TestApp.Run(() => Editor.Documentbar.OfType<BuildAnimCommand>().Single().Execute(null));
                TestApp.WaitFor(() => Editor.SelectedDialog == null);
            }
            finally
            {
                await TestApp.Disconnect(game);
            }
        }

        /// <summary>A relative position ("~5") keeps the fill area and the first frame relative.</summary>
        [Theory]
        [InlineData(false, "/fill 5 5 5 -15 25 5 air", "-14 5 5")]
        [InlineData(true, "/fill ~5 ~5 ~5 ~-15 ~25 ~5 air", "~-14 ~5 ~5")]
        public async Task ResetClearsTheAreaAndSetsTheFirstFrame(bool relative, string fill, string destination)
        {
            NewSpriteAnimation();
            var game = await TestApp.Connect();
            try
            {
                BuildSprite(game);
                TestApp.Run(() => Editor.Documentbar.OfType<ResetAnimCommand>().Single().Execute(null));
                var position = TestApp.Dialog<PositionSelectorDialogViewModel>();
                // Relative is set on every coordinate together with the value 5; the rows show it
                // puts ~ before each coordinate of the /fill area and of the clone destination,
                // while the clone source, the storage row, stays absolute. Only one /clone is
                // expected: the first frame.
                TestApp.Run(() => position.Coordinates.ForEach(c => { c.Coordinate = "5"; c.IsRelative = relative; }));
                TestApp.Ok(position);
                TestApp.Dialog<MessageViewModel>();

                TestApp.WaitFor(() => Editor.SelectedDialog == null, 20000);
                var lines = game.CommandLines;
                Assert.Contains(fill, lines);
                Assert.Equal(new[] { "/clone 47 0 -10000 28 19 -10000 " + destination }, lines.Where(l => l.StartsWith("/clone")));
            }
            finally
            {
                await TestApp.Disconnect(game);
            }
        }

        [Fact]
        public async Task CameraRunSendsTheCameraCommandOfTheSelectedKey()
        {
            NewDocument(DocumentType.Animation);
            // EditAnim on the animation's toolbar opens the camera resource dialog, and its single
            // part is tapped through the list's effect before the game connects.
            TestApp.TapBar(TestApp.Get(() => Editor.Toolbar.ToList()), "EditAnim.png");
            var camera = TestApp.Dialog<CameraResourceDialogViewModel>();
            TestApp.Run(() => Tap(camera.View, camera.Parts.Single()));

            var game = await TestApp.Connect();
            try
            {
                // EditAnim on the camera dialog's own toolbar opens the key editor as its nested
                // dialog; the radio buttons chosen by content set sine and In-Out, which the run
                // command spells in_out_sine next to the key's position 1 70 2.
                TestApp.TapBar(camera.Toolbar, "EditAnim.png");
                var key = TestApp.Get(() => Assert.IsType<CameraSelectorDialogViewModel>(camera.SelectedDialog));
                TestApp.Run(() =>
                {
                    key.X = 1;
                    key.Y = 70;
                    key.Z = 2;
                    var options = key.View.Descendants().OfType<RadioButton>().ToList();
                    options.Single(r => Equals(r.Content, "sine")).IsChecked = true;
                    options.Single(r => Equals(r.Content, "In-Out")).IsChecked = true;
                });
                TestApp.Ok(key);

                TestApp.TapBar(camera.Toolbar, "OnlineRunCamera.png");
                TestApp.WaitForCommand(game, "/camera @s set minecraft:free ease 1 in_out_sine pos 1 70 2 rot 0 0");
                // Stop sends the clear command; the finally's Reset closes the camera dialog
                // before the client disconnects.
                TestApp.TapBar(camera.Toolbar, "StopCamera.png");
                TestApp.WaitForCommand(game, "/camera @s clear");
            }
            finally
            {
                Reset();
                await TestApp.Disconnect(game);
            }
        }

        /// <summary>The key's position button takes the block the player stands in, rounded down.</summary>
        [Fact]
        public async Task CameraPositionTakesTheBlockThePlayerStandsIn()
        {
            NewDocument(DocumentType.Animation);
            TestApp.TapBar(TestApp.Get(() => Editor.Toolbar.ToList()), "EditAnim.png");
            var camera = TestApp.Dialog<CameraResourceDialogViewModel>();
            TestApp.Run(() => Tap(camera.View, camera.Parts.Single()));

            // This client is built with the player at -3.5 64 2.5 and connected directly, since
            // TestApp.Connect takes only a rotation.
            var game = new Game.GameClient(-3.5, 64, 2.5);
            await game.Connect(new Uri("ws://localhost:3000"));
            TestApp.WaitFor(() => Editor.IsConnected);
            try
            {
                TestApp.TapBar(camera.Toolbar, "EditAnim.png");
                var key = TestApp.Get(() => Assert.IsType<CameraSelectorDialogViewModel>(camera.SelectedDialog));
                // The position arrives from the game after PositionCommand runs, so the test waits
                // until X is no longer 0. Rounding down gives -3.5 to -4, 64 to 64 and 2.5 to 2;
                // rounding toward zero would have given -3.
                TestApp.Run(() => key.PositionCommand.Execute(null));
                TestApp.WaitFor(() => key.X != 0);
                Assert.Equal((-4, 64, 2), TestApp.Get(() => (key.X, key.Y, key.Z)));
            }
            finally
            {
                Reset();
                await TestApp.Disconnect(game);
            }
        }

        [Fact]
        public async Task EventTestSendsTheEventsCommandAtOnce()
        {
            NewDocument(DocumentType.Animation);
            TestApp.TapBar(TestApp.Get(() => Editor.Toolbar.ToList()), "AddEvent.png");
            var events = TestApp.Dialog<CommandResourceDialogViewModel>();
            TestApp.TapBar(events.Toolbar, "AddFrame.png");
            TestApp.Run(() =>
            {
                // The part's command holds the {Pos} placeholder; the exact match on the returned
                // line shows it is sent with ~0 ~0 ~0 in its place and without a leading slash.
                events.Parts.Single().Command = "say hi {Pos}";
                Tap(events.View, events.Parts.Single());
            });

            var game = await TestApp.Connect();
            try
            {
                TestApp.TapBar(events.Toolbar, "OnlineRunEvent.png");
                Assert.Equal("say hi ~0 ~0 ~0", TestApp.WaitForCommand(game, "say hi"));
            }
            finally
            {
                Reset();
                await TestApp.Disconnect(game);
            }
        }

        [Theory]
        [InlineData(DocumentType.Image)]
        [InlineData(DocumentType.GIF)]
        public async Task BuildAfterTheGameLeftShowsTheNotConnectedMessage(DocumentType type)
        {
            NewDocument(type);
            var game = await TestApp.Connect();
            // The settings dialog is opened while connected and stays open across the disconnect,
            // after which the command reports it cannot execute; OK on the still-open dialog must
            // then show the not-connected message naming the build command of the document's kind.
            TestApp.Run(() => Editor.Documentbar.OfType<CraftSettingsCommand>().Single().Execute(null));
            var settings = TestApp.Dialog<DialogViewModel>();
            await TestApp.Disconnect(game);
            Assert.False(TestApp.Get(() => Editor.Documentbar.OfType<CraftSettingsCommand>().Single().CanExecuteValue));

            TestApp.Ok(settings);

            var build = type == DocumentType.Image ? Strings.MinecraftDrawCommand : Strings.MinecraftGifCommand;
            Assert.Equal(string.Format(Strings.NoConnectedMessage, build), TestApp.Dialog<MessageViewModel>().Message);
            Reset();
        }

        [Fact]
        public void DeployWithoutAGameShowsTheNotConnectedMessage()
        {
            NewDocument(DocumentType.Animation);
            // No game is connected in this test, so Deploy must answer with the not-connected
            // message naming the animation run command.
            TestApp.Run(() => Editor.Documentbar.OfType<DeployAnimCommand>().Single().Execute(null));
            Assert.Equal(string.Format(Strings.NoConnectedMessage, Strings.MinecraftRunAnimationCommand), TestApp.Dialog<MessageViewModel>().Message);
            Reset();
        }

        [Fact]
        public async Task OnlyPixelsABuildingBlockStandsForBecomeBlocks()
        {
            var (a, _) = TwoBlocks();
            // First throws if the catalog has no entry with IsBlockColor false; that entry's map
            // colour marks a pixel that must not be built.
            var notBuilt = TestApp.Get(() => ServiceProvider.GetService<ICraftService>().All<BlockEntry>().First(e => !e.IsBlockColor));
            NewImage(2, 2);
            TestApp.Run(() =>
            {
                // Four kinds of pixel: block A, white, the colour of a catalog entry that is not a
                // building block, and the arbitrary colour (1, 2, 3); only A at the top left must
                // end up in the world, at 0 65 10.
                var bitmap = Editor.GetBitmap();
                bitmap.SetPixel(0, 0, SKColor.Parse(a.ColorMap));
                bitmap.SetPixel(1, 0, SKColors.White);
                bitmap.SetPixel(0, 1, SKColor.Parse(notBuilt.ColorMap));
                bitmap.SetPixel(1, 1, new SKColor(1, 2, 3));
            });
            TestApp.SaveAs("kinds7");

            var game = await TestApp.Connect();
            try
            {
                TestApp.Run(() => Editor.Documentbar.OfType<CraftSettingsCommand>().Single().Execute(null));
                TestApp.Ok(TestApp.Dialog<ImageCraftDialogViewModel>());
                TestApp.WaitForCommand(game, "/title @s title kinds7");
                Assert.Equal(new[] { "0 65 10 " + Placed(a) }, World(game));
            }
            finally
            {
                await TestApp.Disconnect(game);
            }
        }

        /// <summary>
        /// The ticking area reserved for the facing holds every frame stored while facing it.
        /// </summary>
        [Theory]
        [InlineData(0, "east")]
        [InlineData(90, "south")]
        [InlineData(180, "west")]
        [InlineData(-90, "north")]
        public async Task StoredFramesLieInTheTickingAreaOfTheFacing(double rotation, string facing)
        {
            NewTwoFrameGif("area7");
            var game = await TestApp.Connect(rotation);
            try
            {
                UploadGif();
                // The match ignores the position told after the name, and the trailing space keeps
                // a name such as area7_1 from matching.
                WaitForUpload(game, "gif area7 ");
                // The tickingarea line is split on spaces and, after the command name and add, its
                // six numbers are the two corners. For east, 8 0 -10000 47 320 -9937 gives x 8 to
                // 47, y 0 to 320 and z -10000 to -9937, which holds the stored blocks at x 46 or
                // 47, y 19, z -10000 or -9999. Min and Max let the x and z corners come in either
                // order; y is taken in order.
                var area = TestApp.WaitForCommand(game, $"\"gif.context.{facing}\"").Split(' ').Skip(2).Take(6).Select(int.Parse).ToArray();
                var stored = game.CommandLines.Where(l => l.StartsWith("/setblock")).Select(l => l.Split(' ').Skip(1).Take(3).Select(int.Parse).ToArray()).ToList();
                Assert.Equal(3, stored.Count);
                Assert.All(stored, p =>
                {
                    Assert.InRange(p[0], Math.Min(area[0], area[3]), Math.Max(area[0], area[3]));
                    Assert.InRange(p[1], area[1], area[4]);
                    Assert.InRange(p[2], Math.Min(area[2], area[5]), Math.Max(area[2], area[5]));
                });
            }
            finally
            {
                await TestApp.Disconnect(game);
            }
        }

        [Fact]
        public async Task GifUploadWithEveryAreaOfTheFacingTakenSaysThereIsNoSpace()
        {
            NewTwoFrameGif("full7");
            // A world whose context already stores a GIF in every area for the east facing.
            var context = GifContext.New();
            // Every east area is marked busy with a GIF id, and the context is saved through the
            // file service under Worlds, in a folder named by its UniqueId, as the file
            // GifContext.Id.
            context.EastAreas.ForEach(a => { a.IsBusy = true; a.GifId = "taken"; });
            var files = ServiceProvider.GetService<IFileService>();
            await files.Save(files.GetFullName(Path.Combine("Worlds", context.UniqueId), GifContext.Id), context.ToMinecraft64());
            var game = await TestApp.Connect();
            // This gives the world's NPC the saved context's id as its one tag, as an earlier
            // upload would leave it; the upload must then answer with the no-free-space text for
            // East and place no block at all.
            game.Entities.Add(new Game.Entity { Type = "npc", Name = GifContext.Id, Tags = { context.UniqueId } });
            try
            {
                UploadGif();
                TestApp.WaitForCommand(game, string.Format(Strings.GifNoFreeSpace, PlayerOrientation.East));
                Assert.DoesNotContain(game.CommandLines, l => l.StartsWith("/setblock"));
            }
            finally
            {
                await TestApp.Disconnect(game);
            }
        }

        // Helpers

        /// <summary>Leaves the app as it starts: a new image document, no dialog, in full view.</summary>
        public sealed class NewImageAfterwards : IDisposable
        {
            /// <summary>
            /// xUnit disposes the class fixture once, after the last test of this class, so
            /// whatever follows finds a new image document with no dialog open.
            /// </summary>
            public void Dispose() => NewDocument(DocumentType.Image);
        }

        /// <summary>No dialog open, the app in full view and not floating.</summary>
        private static void Reset()
        {
            TestApp.Run(() => { });
            TestApp.Run(() =>
            {
                // Closing the dialogs and leaving the floating view happen in one main-loop pass;
                // IsBubbled is a service property and is set outside Run.
                Editor.CloseDialogCommand.Execute(null);
                Editor.IsMinimized = false;
            });
            Bubble.IsBubbled = false;
        }

        private static void NewDocument(DocumentType type)
        {
            Reset();
            // TestApp.NewDocument answers No to an unsaved-changes prompt, which drops any earlier
            // test's work, and checks the new document's type.
            TestApp.NewDocument<DocumentViewModel>(type);
        }

        private static void NewImage(int width, int height)
        {
            NewDocument(DocumentType.Image);
            // The resize dialog sets the bitmap size; NewImage(2, 2) gives the 2×2 picture the
            // build tests colour pixel by pixel.
            TestApp.Run(() => Editor.Documentbar.OfType<OpenResizeDialogCommand>().Single().Execute(null));
            var resize = TestApp.Dialog<ResizeDialogViewModel>();
            TestApp.Run(() =>
            {
                resize.Width = width;
                resize.Height = height;
            });
            TestApp.Ok(resize);
        }

        /// <summary>A GIF whose frame 1 has block A at (0, 0) and frame 2 adds block B at (1, 0), saved.</summary>
        private static void NewTwoFrameGif(string name)
        {
            var (a, b) = TwoBlocks();
            NewDocument(DocumentType.GIF);
            var document = TestApp.Get(() => (GifDocumentViewModel)Editor.SelectedDocument);
            // SelectedColor takes the block's map colour converted to a Forms colour, so the pen's
            // pixel carries that block's colour.
            TestApp.Run(() => document.SelectedColor = SKColor.Parse(a.ColorMap).ToFormsColor());
            TestApp.Draw(PaintTool.Pen, 0, 0);
            TestApp.Run(() =>
            {
                // The GIF panel command runs before CloneCommand; the clone carries frame 1's A
                // pixel into frame 2, so after B is drawn at (1, 0) frame 2 holds both blocks,
                // three blocks in all.
                Editor.Mainbar.OfType<GifPanelCommand>().Single().Execute(null);
                document.DynamicTools.CloneCommand.Execute(null);
                document.SelectedColor = SKColor.Parse(b.ColorMap).ToFormsColor();
            });
            TestApp.Draw(PaintTool.Pen, 1, 0);
            TestApp.SaveAs(name);
        }

        /// <summary>An animation document with one sprite, the two-frame GIF sprite7, playing frames 1-2.</summary>
        private static void NewSpriteAnimation()
        {
            // The GIF is saved as sprite7 and then picked as sprite7.pcgf in the open dialog
            // nested inside the sprite dialog; Animation "1-2" plays both its frames.
            NewTwoFrameGif("sprite7");
            NewDocument(DocumentType.Animation);
            TestApp.TapBar(TestApp.Get(() => Editor.Toolbar.ToList()), "AddFrame.png");
            var sprite = TestApp.Dialog<AnimationResourceDialogViewModel>();
            var open = TestApp.Dialog<OpenDialogViewModel>(sprite);
            TestApp.SelectFile(open, "sprite7.pcgf");
            TestApp.Ok(open);
            TestApp.Run(() => sprite.Parts.Single().Animation = "1-2");
            TestApp.Ok(sprite);
        }

        /// <summary>Uploads the animation's sprite with the Documentbar's build, and waits until it is stored.</summary>
        private static void BuildSprite(Game.GameClient game)
        {
            // The /tag command on the gif.context NPC marks that the frames are stored; waiting
            // for the dialog to close then leaves the editor free for the next command.
            TestApp.Run(() => Editor.Documentbar.OfType<BuildAnimCommand>().Single().Execute(null));
            TestApp.WaitForCommand(game, "/tag @e[type=npc, name=gif.context] add");
            TestApp.WaitFor(() => Editor.SelectedDialog == null);
        }

        private static void UploadGif()
        {
            // Craft settings on a GIF document opens the GIF build dialog, and its OK starts the
            // upload.
            TestApp.Run(() => Editor.Documentbar.OfType<CraftSettingsCommand>().Single().Execute(null));
            TestApp.Ok(TestApp.Dialog<GifCraftDialogViewModel>());
        }

        /// <summary>
        /// Waits until a GIF upload has ended: the replay command told, the frames played and the
        /// context's NPC tagged in the game.
        /// </summary>
        private static void WaitForUpload(Game.GameClient game, string told, int frames = 2)
        {
            TestApp.WaitForCommand(game, told);
            TestApp.WaitFor(() =>
            {
                // Only commands from the told line on are checked: a /tag line with add, exactly
                // frames /clone lines, and the context NPC carrying a tag. More clones than frames
                // keep the condition false until WaitFor times out; the default of 2 matches the
                // two-frame GIFs built here.
                var after = game.CommandLines.SkipWhile(l => !l.Contains(told)).ToList();
                return after.Any(l => l.StartsWith("/tag ") && l.Contains(" add ")) && after.Count(l => l.StartsWith("/clone")) == frames
                    && game.Entities.Any(e => e.Name == GifContext.Id && e.Tags.Any());
            });
        }

        /// <summary>Taps the item of the dialog's list as the platform does.</summary>
        private static void Tap(View view, object item)
            => TestApp.TapItem(TestApp.Get(() => view.Descendants().OfType<TurboCollectionView>().Single()), item);

        /// <summary>Two blocks of the catalog a picture may use, other than white.</summary>
        private static (BlockEntry, BlockEntry) TwoBlocks()
        {
            // Catalog order decides the pair; with fewer than two buildable non-white entries,
            // blocks[1] throws ArgumentOutOfRangeException.
            var blocks = TestApp.Get(() => ServiceProvider.GetService<ICraftService>().All<BlockEntry>()
                .Where(e => e.IsBlockColor && e.ColorMap != "#ffffffff").Take(2).ToList());
            return (blocks[0], blocks[1]);
        }

        /// <summary>The block as the game holds it: name and data value.</summary>
        private static string Placed(BlockEntry block) => block.Name + " " + block.Id.Split('_').Last();

        /// <summary>The blocks placed in the game's world, "x y z name data", sorted.</summary>
        private static IEnumerable<string> World(Game.GameClient game)
            => game.Blocks.Select(b => $"{b.Key.x} {b.Key.y} {b.Key.z} {b.Value.name} {b.Value.data}").OrderBy(b => b).ToList();
    }
}
