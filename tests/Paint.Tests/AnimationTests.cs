/*
 * Drives the animation editor the way a user would, then checks the model it builds. Helpers tap
 * toolbar and dialog buttons to build a GIF sprite file, a sprite resource, an event resource and
 * a camera resource. Describe and Expand flatten resources and steps into text so that whole
 * results compare as strings. The sprite file is made once and its path is kept in a static field
 * shared by every test. NewAnimation always creates that file before it opens the animation
 * document. Dispose resets the app after each test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Input;
using System.Xml.Linq;
using PaintCraft;
using PaintCraft.Screens.Paint;
using PaintCraft.Screens.Paint.Documents;
using PaintCraft.Services;
using PaintCraft.Source.Controls.Timeline;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xunit;
using static Paint.Tests.TestApp;

namespace Paint.Tests
{
    /// <summary>
    /// xUnit makes a new instance for each test and calls Dispose after it, even when the test
    /// fails, so every test begins from the reset state.
    /// </summary>
    public class AnimationTests : IDisposable
    {
        /// <summary>Each test leaves the app as it starts: no dialog, a new image document.</summary>
        public void Dispose()
        {
            // Dialogs are closed first, so a test that stopped inside a dialog does not leave it
            // open for the next test.
            CloseDialogs();
            // A new image document is opened only when the selected one is not already an image,
            // so a test that ends on an image document is left as it is.
            if (!(Get(() => C.SelectedDocument) is ImageDocumentViewModel))
                NewDocument<ImageDocumentViewModel>(DocumentType.Image);
        }

        /// <summary>
        /// The sprite's second step comes from Clone and then the time dialog, which is why it
        /// reads 1000 ms and has the same frames, position and path as the first step.
        /// </summary>
        [Fact]
        public void AddFrameBuildsASpriteWithTwoTimedSteps()
        {
            var doc = NewAnimation();
            var sprite = AddSprite();

            Assert.Same(sprite, Get(() => doc.Parts.Single()));
            Assert.Equal("walker: 0 ms 1-3 at ~2 ~1 ~0 moving 1×Right,Right | 1000 ms 1-3 at ~2 ~1 ~0 moving 1×Right,Right",
                Get(() => Describe(sprite)));
            // The path moves the three frames one block right each, 250 ms apart.
            Assert.Equal(new[] { "1 ~2 ~1 ~0 1000", "2 ~3 ~1 ~0 1250", "3 ~4 ~1 ~0 1500" },
                Get(() => Expand((AnimationResourcePartViewModel)sprite.Parts[1])));
        }

        [Fact]
        public void SpritePreviewsArriveOnTheMainThread()
        {
            // Each ResourceImage change records whether it arrived off the main thread. The list
            // is locked because handlers may run on other threads while the test thread reads it.
            var offMain = new List<bool>();
            System.ComponentModel.PropertyChangedEventHandler record = (s, e) =>
            {
                if (e.PropertyName == "ResourceImage") lock (offMain) offMain.Add(Device.IsInvokeRequired);
            };
            var file = Sprite();
            // A bare model, outside any dialog, raises one of the three expected changes when its
            // Resource is set to the sprite file.
            Run(() => { var model = new AnimationResourceViewModel(); model.PropertyChanged += record; model.Resource = file; });

            // The dialog clears its preview, then sets the loaded one.
            NewAnimation();
            TapBar(Get(() => C.Toolbar.ToList()), "AddFrame.png");
            var dialog = Dialog<AnimationResourceDialogViewModel>();
            Run(() => dialog.PropertyChanged += record);
            var open = Dialog<OpenDialogViewModel>(dialog);
            SelectFile(open, "walker.pcgf");
            Ok(open);
            // Three changes are expected: one from the bare model and two from the dialog, which
            // clears its preview and then sets the loaded one.
            WaitFor(() => { lock (offMain) return offMain.Count == 3; });
            Assert.DoesNotContain(true, offMain);
        }

        /// <summary>
        /// Two millisecond StepUp taps from 0 give the 500 ms in the Describe string.
        /// GenerateCommand puts the position it is given in place of {Pos} and adds a leading
        /// slash. The part's own ~0 ~3 ~0 does not appear in its result.
        /// </summary>
        [Fact]
        public void AddEventAddsATimedCommandWithItsPosition()
        {
            var doc = NewAnimation();
            var events = AddEvent();

            Assert.Same(events, Get(() => doc.Parts.Single()));
            Assert.Equal("New event: 500 ms say hi {Pos} at ~0 ~3 ~0", Get(() => Describe(events)));
            Assert.Equal("/say hi 4 67 2", Get(() => ((CommandResourcePartViewModel)events.Parts[0]).GenerateCommand(new Position(4, 67, 2))));
        }

        /// <summary>
        /// The camera is added after the event, yet it is first in doc.Parts.
        /// </summary>
        [Fact]
        public void EditAnimAddsACameraKeyKeptFirst()
        {
            var doc = NewAnimation();
            AddEvent();
            var camera = AddCamera();

            Assert.Same(camera, Get(() => doc.Parts.First()));
            Assert.Equal("Camera: 0 ms camera at 10 70 -5 turned 30 90 sine mode 2 for 2 s", Get(() => Describe(camera)));

            // A second tap edits the same camera: a new key starts when the first ends.
            TapBar(Get(() => C.Toolbar.ToList()), "EditAnim.png");
            var dialog = Dialog<CameraResourceDialogViewModel>();
            Assert.Same(camera, Get(() => dialog.Part));
            Tap(dialog.View, "AddFrame.png");
            Ok(dialog);
            // The key added by AddFrame starts at 2000 ms, where the first key (0 ms, lasting 2 s)
            // ends.
            Assert.Equal(new[] { 0, 2000 }, Get(() => camera.Parts.Select(p => p.Time).ToArray()));
            Assert.Equal(2, Get(() => doc.Parts.Count));

            // A camera key lasts Duration seconds: the timeline reaches the end of the last one.
            var viewer = Viewer();
            // Three timeline buttons are expected: the event's one step and the camera's two keys.
            WaitFor(() => TimelineButtons(viewer).Count == 3);
            var last = Get(() => (CameraResourcePartViewModel)camera.Parts.Last());
            // The slider counts quarter seconds. For example, a last key at 2000 ms lasting 2 s
            // gives 2000 / 250 + 2 * 4 = 16.
            Assert.Equal(last.Time / 250 + last.Duration * 4,
                Get(() => viewer.FindByName<TimelineControl>("PartTimeLine").FindByName<Slider>("PartProgress").Maximum));
        }

        /// <summary>
        /// Covers three ways of reaching steps: the toolbar acting on the list's selection, a
        /// timeline button opening its own step, and a delete that waits for a confirming message.
        /// </summary>
        [Fact]
        public void EditOpensTheSelectedResourceAndTheTappedStepAndDeleteAsksFirst()
        {
            var doc = NewAnimation();
            var sprite = AddSprite();
            var events = AddEvent();
            var viewer = Viewer();
            WaitFor(() => TimelineButtons(viewer).Count == 3);

            // EditFrame.png on the resource selected in the list opens it on its first step.
            Run(() => viewer.Descendants().OfType<ListView>().Single().SelectedItem = sprite);
            TapBar(Get(() => C.Toolbar.ToList()), "EditFrame.png");
            var dialog = Dialog<AnimationResourceDialogViewModel>();
            Assert.Same(sprite, Get(() => dialog.Part));
            Assert.Same(sprite.Parts[0], Get(() => dialog.ActivePart.Part));
            CloseDialogs();

            // Tapping the second step on the timeline opens it there, and Time acts on it.
            Run(() => TimelineButtons(viewer).Single(b => ((TimeLineGroup)b.BindingContext).Part == sprite.Parts[1]).SendClicked());
            dialog = Dialog<AnimationResourceDialogViewModel>();
            Assert.Same(sprite.Parts[1], Get(() => dialog.ActivePart.Part));
            Tap(dialog.View, "TimeAnim.png");
            var time = Dialog<TimeSelectorDialogViewModel>(dialog);
            // The second step starts at 1000 ms, so the time dialog shows 1 in its Second field.
            Assert.Equal(1, Get(() => time.Second));
            CloseDialogs();

            // DeleteFrame.png asks; OK removes the selected resource.
            Run(() => viewer.Descendants().OfType<ListView>().Single().SelectedItem = events);
            TapBar(Get(() => C.Toolbar.ToList()), "DeleteFrame.png");
            var ask = Dialog<MessageViewModel>();
            Assert.Equal(MessageDialogType.Delete, Get(() => ask.Type));
            Ok(ask);
            // Only the sprite remains, and the confirming dialog is closed after OK.
            Assert.Equal(new ResourceViewModel[] { sprite }, Get(() => doc.Parts.ToArray()));
            Assert.Null(Get(() => C.SelectedDialog));
        }

        /// <summary>
        /// The preview, the output log and the list's enable toggle all follow the playhead set by
        /// ruler taps and by Play and Stop.
        /// </summary>
        [Fact]
        public void ViewerShowsTheTimelineThePreviewAndTheOutputAtThePlayhead()
        {
            NewAnimation();
            var sprite = AddSprite();
            AddEvent();
            AddCamera();
            var viewer = Viewer();
            var timeline = Get(() => viewer.FindByName<TimelineControl>("PartTimeLine"));
            // There is one timeline row for each of the three resources.
            WaitFor(() => timeline.FindByName<Grid>("PartItems").RowDefinitions.Count == 3);

            // Seek to 0.25 s, Stop, then Play from the start past 0.5 s, Stop: at 0.25 s the second
            // frame (green) is still the one shown, at x 3.
            var progress = Get(() => timeline.FindByName<Slider>("PartProgress"));
            var preview = Get(() => viewer.FindByName<SKCanvasView>("PartCanvas"));
            SeekTo(timeline, 250);
            Run(() => timeline.FindByName<ImageButton>("PartStop").SendClicked());
            Run(() => timeline.FindByName<ImageButton>("PartPlay").SendClicked());
            // Playing until the slider passes 3 quarter seconds and then pressing Stop shows that
            // Stop returns the slider to 0, not just pauses it.
            WaitFor(() => progress.Value >= 3);
            Run(() => timeline.FindByName<ImageButton>("PartStop").SendClicked());
            Assert.Equal(0, Get(() => progress.Value));
            SeekTo(timeline, 250);
            WaitFor(() => Pixel(preview, 3, 10) == SKColors.Lime);
            Assert.Equal(SKColors.Lime, Get(() => Pixel(preview, 22, 10)));

            // The output toggle shows the log; a tap on the ruler at 0.5 s seeks there.
            TapToggle(timeline, "Output.png");
            var output = Get(() => viewer.FindByName<Label>("PartOutput"));
            Assert.True(Get(() => output.IsVisible));
            SeekTo(timeline, 500);
            WaitFor(() => OutputText(output).Contains("say hi {Pos}"));
            // At 0.5 s the sprite shows its third frame at its start ~2 ~1 ~0 plus two steps
            // right, which the log prints as 4 1 0.
            Assert.Contains("walker [4 1 0]", Get(() => OutputText(output)));

            // The third frame (blue) is drawn at x 4 (offset 2 + two steps right), one block up.
            WaitFor(() => Pixel(preview, 4, 0) == SKColors.Blue);
            Assert.NotEqual(SKColors.Blue, Get(() => Pixel(preview, 3, 10)));
            Assert.Equal(SKColors.Blue, Get(() => Pixel(preview, 23, 19)));
            // Nothing is drawn at this point, so its alpha is 0.
            Assert.Equal(0, Get(() => Pixel(preview, 10, 20)).Alpha);

            // The list's enable toggle takes the sprite out of the output.
            TapToggle(timeline, "MoveControl.png");
            Assert.True(Get(() => viewer.FindByName<Grid>("PartControl").IsVisible));
            Run(() =>
            {
                var list = viewer.Descendants().OfType<ListView>().Single();
                // The cell for the sprite is found by the sprite's index in the list's items, so
                // the right row's toggle is used whatever order the list shows.
                var cell = (ViewCell)list.TemplatedItems[list.ItemsSource.Cast<object>().ToList().IndexOf(sprite)];
                var toggle = cell.View.Descendants().OfType<ToggleButtonEx>().Single();
                ClickEffect.GetCommand(toggle).Execute(null);
            });
            Assert.False(Get(() => sprite.IsEnabled));
            TapToggle(timeline, "MovePreview.png");
            Assert.False(Get(() => viewer.FindByName<Grid>("PartPreview").IsVisible));
            // The output is read only after the document's InvalidateMessage is back to the empty
            // string, so the next seek runs after the disabled sprite has been taken in.
            WaitFor(() => ((AnimationDocumentViewModel)C.SelectedDocument).InvalidateMessage == PaintCraft.Resources.Strings.Empty);
            SeekTo(timeline, 500);
            WaitFor(() => OutputText(output).Contains("say hi {Pos}"));
            // Only the event's command is left in the output.
            Assert.DoesNotContain("walker", Get(() => OutputText(output)));
        }

        [Fact]
        public void PauseAndPlayAgainKeepOneStepPerTick()
        {
            NewAnimation();
            AddCamera();
            var viewer = Viewer();
            var timeline = Get(() => viewer.FindByName<TimelineControl>("PartTimeLine"));
            var progress = Get(() => timeline.FindByName<Slider>("PartProgress"));
            // A single camera key at 0 ms lasting 2 s gives a maximum of 0 + 2 * 4 = 8 quarter
            // seconds.
            WaitFor(() => progress.Maximum == 8);

            // Play, pause and play again before the first timer ticks: one step each 300 ms.
            Run(() => Enumerable.Range(0, 3).ToList().ForEach(_ => timeline.FindByName<ImageButton>("PartPlay").SendClicked()));
            System.Threading.Thread.Sleep(1000);
            var steps = Get(() => progress.Value);
            Run(() => timeline.FindByName<ImageButton>("PartStop").SendClicked());
            // 1000 ms at one step per 300 ms is about 3 steps. The range allows for timing slack
            // but stays below the count that two timers running at once would give.
            Assert.InRange(steps, 1, 4);
        }

        [Fact]
        public void SavedAnimationReopensWithTheSameResources()
        {
            var doc = NewAnimation();
            AddSprite();
            AddEvent();
            AddCamera();
            // Every resource and step is flattened before saving, so the reopened document is
            // compared field by field through the same text.
            var before = Get(() => string.Join("\n", doc.Parts.Select(Describe)));

            SaveAs("story");
            OpenFile("story.pcaf");

            var reopened = Get(() => C.SelectedDocument) as AnimationDocumentViewModel;
            Assert.NotNull(reopened);
            Assert.NotSame(doc, reopened);
            Assert.Equal(before, Get(() => string.Join("\n", reopened.Parts.Select(Describe))));
            // The viewer that Viewer returns is bound to the reopened document.
            Assert.Same(reopened, Get(() => Viewer().BindingContext));
        }

        // ---- the rules the jobs rest on ----

        [Theory]
        [InlineData("1-3,,5", "1,2,3,5")]
        [InlineData(" 4 , 1", "4,1")]
        [InlineData("6", "")]
        [InlineData("0-2", "")]
        [InlineData("3-3", "")]
        [InlineData("1-2-3", "")]
        [InlineData("x", "")]
        [InlineData("", null)]
        public void FrameLinePicksFramesByNumberAndRange(string line, string expected)
        {
            // Frames are numbered from 1 by their index in the list plus one. Empty entries are
            // skipped, spaces are trimmed and order is kept. An entry that is out of range or
            // malformed ("6", "0-2", "3-3", "1-2-3", "x") gives an empty list, and only an empty
            // line gives null.
            Run(() =>
            {
                // Five 1×1 frames, so frame numbers 1 to 5 are valid.
                var frames = Enumerable.Range(0, 5).Select(i => new DynamicToolsViewModel.FrameItemViewModel(new SKBitmap(1, 1), i)).ToList();

                var picked = AnimationResourceViewModel.GetFrames(frames, line);

                Assert.Equal(expected, picked == null ? null : string.Join(",", picked.Select(f => frames.IndexOf(f) + 1)));
            });
        }

        [Theory]
        [InlineData("1-3", 0, 750)]
        [InlineData("1,2", 0, 500)]
        [InlineData("1-3,,5", 0, 1250)]
        [InlineData("1-4", 2, 1000)]
        public void StepLastsAQuarterSecondPerFrameOrPathStep(string line, int moves, int expected)
        {
            Run(() =>
            {
                // Duration counts quarter seconds. For example, "1-3,,5" counts 5 entries
                // including the blank one, giving 5 × 250 = 1250. "1-4" with a path of 2 moves
                // still gives 4 × 250 = 1000, because its four frames are more than the path's
                // steps.
                var part = new AnimationResourcePartViewModel { Animation = line };
                if (moves > 0)
                    part.Transformations.Add(new AnimationTranslationTransformation { Translations = Enumerable.Repeat(Translation.Right, moves).ToList() });

                // The model counts frames (blank ones too); the dialog's step, whose end is where
                // the next step starts, must agree with it.
                Assert.Equal(expected, part.Duration * 250);
                Assert.Equal(expected, new AnimationResourcePartDialogViewModel(part).Duration);
            });
        }

        /// <summary>Each field wraps on its own: milliseconds below a quarter second step down to 750.</summary>
        [Theory]
        [InlineData(1350, 1100)]
        [InlineData(1100, 1750)]
        public void TimeStepsMillisecondsDownByAQuarterSecond(int time, int expected)
        {
            Run(() =>
            {
                // 1350 steps its millisecond field 350 down to 100, giving 1100. 1100 has 100 ms,
                // which wraps to 750 while the seconds stay 1, giving 1750. The parameter string
                // names the field.
                var dialog = new TimeSelectorDialogViewModel(C, time);
                dialog.StepDownCommand.Execute("Milisecond");
                Assert.Equal(expected, dialog.GetResultTime());
            });
        }

        /// <summary>
        /// Each played frame gets its own 250 ms from the step's Time. The first frame stands at
        /// the start position, and each later one adds one path move of Amount blocks. Frames cycle
        /// when the path is longer, as in "1,2" played as 1, 2, 1. Frames after the path ends keep
        /// the last position, as with "1-4" and one DownRight. With no path, the step stays one
        /// unexpanded entry.
        /// </summary>
        [Theory]
        [InlineData("1-3", 1, "Right,Right", "1 ~0 ~0 ~0 1000|2 ~1 ~0 ~0 1250|3 ~2 ~0 ~0 1500")]
        [InlineData("1,2", 3, "Top,Left", "1 ~0 ~0 ~0 1000|2 ~0 ~3 ~0 1250|1 ~-3 ~3 ~0 1500")]
        [InlineData("1-4", 2, "DownRight", "1 ~0 ~0 ~0 1000|2 ~2 ~-2 ~0 1250|3 ~2 ~-2 ~0 1500|4 ~2 ~-2 ~0 1750")]
        [InlineData("1-2", 1, "", "1-2 ~0 ~0 ~0 1000")]
        public void MovePathExpandsAStepIntoOneFramePerQuarterSecond(string line, int amount, string moves, string expected)
        {
            Run(() =>
            {
                var part = new AnimationResourcePartViewModel { Animation = line, Time = 1000 };
                if (moves != "")
                    part.Transformations.Add(new AnimationTranslationTransformation
                    {
                        Amount = amount,
                        Translations = moves.Split(',').Select(m => (Translation)Enum.Parse(typeof(Translation), m)).ToList()
                    });

                Assert.Equal(expected, string.Join("|", Expand(part)));
            });
        }

        [Fact]
        public void PcafFileLoadsAndSavesBackTheSameXml()
        {
            // The sprite's path is written into the XML as the Resource attribute, so the loaded
            // document can find the file.
            var sprite = Sprite();
            // The .pcaf format: UTF-16 text of the Base64 of the UTF-16 XML.
            var xml = new XElement("AnimationDocumentViewModel", new XAttribute("RuntimePosition", "5 70 ~-1"),
                new XElement("CameraResourceViewModel", new XAttribute("DisplayName", "Camera"), new XAttribute("IsEnabled", true),
                    new XElement("Parts", new XElement("CameraResourcePartViewModel", new XAttribute("Command", "camera @s set minecraft:free"),
                        new XAttribute("Time", 250), new XAttribute("Position", "1 2 3"), new XAttribute("Rotation", "45 -90 0"),
                        new XAttribute("Duration", 3), new XAttribute("Ease", "bounce"), new XAttribute("EaseMode", 1)))),
                new XElement("AnimationResourceViewModel", new XAttribute("DisplayName", "walker"), new XAttribute("Resource", sprite), new XAttribute("IsEnabled", false),
                    new XElement("Parts",
                        new XElement("AnimationResourcePartViewModel", new XAttribute("Animation", "1-3,,2"), new XAttribute("Time", 1500), new XAttribute("Position", "~-2 ~0 ~4"),
                            new XElement("Transformations", new XElement("AnimationTranslationTransformation", new XAttribute("Amount", 2),
                                new XElement("Translations", new XElement("Translation", "Top"), new XElement("Translation", "DownLeft"))))),
                        new XElement("AnimationResourcePartViewModel", new XAttribute("Animation", ""), new XAttribute("Time", 0), new XAttribute("Position", "10 64 -3"),
                            new XElement("Transformations")))),
                new XElement("CommandResourceViewModel", new XAttribute("DisplayName", "Events"), new XAttribute("IsEnabled", true),
                    new XElement("Parts", new XElement("CommandResourcePartViewModel", new XAttribute("Command", "summon pig {Pos}"),
                        new XAttribute("Time", 4000), new XAttribute("Position", "~ ~5 ~")))));
            // Bytes are built in the order of the format stated above: the XML is made into UTF-16
            // bytes, then into Base64, then that text into UTF-16 bytes again.
            var content = Encoding.Unicode.GetBytes(Convert.ToBase64String(Encoding.Unicode.GetBytes(new XDocument(xml).ToString())));

            Run(() =>
            {
                var doc = new AnimationDocumentViewModel("old.pcaf", content);
                // Describe prints only X and Y of a camera rotation. "(off)" comes from the
                // sprite's IsEnabled="false".
                Assert.Equal("Camera: 250 ms camera at 1 2 3 turned 45 -90 bounce mode 1 for 3 s\n"
                    + "walker (off): 1500 ms 1-3,,2 at ~-2 ~0 ~4 moving 2×Top,DownLeft | 0 ms  at 10 64 -3\n"
                    + "Events: 4000 ms summon pig {Pos} at ~0 ~5 ~0", string.Join("\n", doc.Parts.Select(Describe)));
                doc.Save("copy");
            });
            // The copy is saved under the Designs folder with the .pcaf extension added to the
            // given name.
            var copy = ReadWhenWritten(Path.Combine(Get(() => Designs), "copy.pcaf"));

            // Decoding runs the encoding steps backwards: UTF-16 text, then Base64, then UTF-16
            // XML.
            var saved = XDocument.Parse(Encoding.Unicode.GetString(Convert.FromBase64String(Encoding.Unicode.GetString(copy)))).Root;
            // The loader reads "~ ~5 ~" as "~0 ~5 ~0" and saves it that way, so the expected XML
            // is changed to match before the deep comparison.
            xml.Descendants("CommandResourcePartViewModel").Single().SetAttributeValue("Position", "~0 ~5 ~0");
            Assert.True(XNode.DeepEquals(xml, saved), saved.ToString());
        }

        // ---- helpers: a user's taps through the app ----

        private static readonly SKColor[] FrameColors = { SKColors.Red, SKColors.Lime, SKColors.Blue };

        /// <summary>
        /// Short name for the app's controller view model, used throughout the tests.
        /// </summary>
        private static PaintViewModel C => TestApp.Controller;

        /// <summary>Taps the button in the view that shows this image (and takes this parameter).</summary>
        private static void Tap(View view, string image, object parameter = null) => Run(() =>
        {
            // First returns the first match in tree order that has this image, has a command, and,
            // when a parameter is given, has that parameter. Buttons without a command are
            // skipped.
            var button = view.Descendants().OfType<ImageButton>().First(b =>
                (b.Source as FileImageSource)?.File == image && ClickEffect.GetCommand(b) != null
                && (parameter == null || Equals(ClickEffect.GetCommandParameter(b), parameter)));
            // The test fails on a disabled button instead of running its command anyway, since a
            // user could not tap it.
            Assert.True(button.IsEnabled, image + " is disabled");
            ClickEffect.GetCommand(button).Execute(ClickEffect.GetCommandParameter(button));
        });

        /// <summary>Taps one of the timeline's toggles (output, controls, preview).</summary>
        private static void TapToggle(TimelineControl timeline, string image) => Run(() =>
        {
            // Toggles are picked by the image of the VisualCommand they are bound to. Single fails
            // when none or several match.
            var toggle = timeline.FindByName<StackLayout>("PartExtendedCommands").Children.OfType<ToggleButtonEx>()
                .Single(t => ((VisualCommand)t.BindingContext).Image == image);
            Assert.True(toggle.IsEnabled);
            ClickEffect.GetCommand(toggle).Execute(null);
        });

        /// <summary>A tap on the timeline's ruler at this time (20 units per quarter second).</summary>
        private static void SeekTo(TimelineControl timeline, int milliseconds)
            => Run(() => timeline.FindByName<SKCanvasView>("PartTime").OnTouch(new SKPoint(milliseconds / 250 * 20 + 1, 10)));

        /// <summary>
        /// Pixel returns this colour while no snapshot exists or the point lies outside it, so
        /// WaitFor keeps polling instead of failing at once.
        /// </summary>
        private static readonly SKColor NotPainted = new SKColor(1, 2, 3, 4);

        /// <summary>A pixel of what the canvas last painted (NotPainted before it is painted that large).</summary>
        private static SKColor Pixel(SKCanvasView canvas, int x, int y)
        {
            var shown = canvas.Snapshot;
            // A point is checked against the snapshot's width and height before it is read.
            return shown != null && x < shown.Width && y < shown.Height ? shown.GetPixel(x, y) : NotPainted;
        }

        /// <summary>
        /// A label with no formatted text reads as the empty string, so Contains checks never meet
        /// null.
        /// </summary>
        private static string OutputText(Label output) => Get(() => output.FormattedText?.ToString() ?? "");

        /// <summary>
        /// Timeline buttons are the Button children of the PartItems grid, one for each step shown.
        /// </summary>
        private static List<Button> TimelineButtons(AnimationViewer viewer)
            => viewer.FindByName<TimelineControl>("PartTimeLine").FindByName<Grid>("PartItems").Children.OfType<Button>().ToList();

        private static AnimationViewer Viewer()
        {
            // Waits until a viewer bound to the selected document exists. A document that was just
            // opened may not have its view yet.
            WaitFor(() => TestApp.App.MainPage.Descendants().OfType<AnimationViewer>().Any(v => v.BindingContext == C.SelectedDocument));
            return Get(() => TestApp.App.MainPage.Descendants().OfType<AnimationViewer>().Single(v => v.BindingContext == C.SelectedDocument));
        }

        private static AnimationDocumentViewModel NewAnimation()
        {
            // The sprite is made before the animation document because Sprite opens and saves a
            // GIF document of its own. Making it afterwards would move the selection away from the
            // animation.
            Sprite();
            return NewDocument<AnimationDocumentViewModel>(DocumentType.Animation);
        }

        /// <summary>
        /// Path returned by SaveAs for the sprite file, or null until Sprite first runs.
        /// </summary>
        private static string sprite;

        /// <summary>
        /// The sprite, made once per run: a GIF document of three 20×20 frames (red, green, blue),
        /// saved as walker.pcgf.
        /// </summary>
        private static string Sprite()
        {
            if (sprite != null)
                return sprite;

            var gif = NewDocument<GifDocumentViewModel>(DocumentType.GIF);
            Run(() =>
            {
                // The new GIF document already has one frame, which is painted with the first
                // colour. The loop adds the other two frames.
                gif.DynamicTools.Frames[0].Image.Bitmap.Erase(FrameColors[0]);
                for (int i = 1; i < FrameColors.Length; i++)
                {
                    var bitmap = new SKBitmap(20, 20);
                    bitmap.Erase(FrameColors[i]);
                    gif.DynamicTools.Frames.Add(new DynamicToolsViewModel.FrameItemViewModel(bitmap));
                }
            });
            // The saved path is cached and returned, so later calls skip making the file again.
            return sprite = SaveAs("walker");
        }

        /// <summary>
        /// AddFrame.png: picks walker.pcgf; the first step gets frames "1-3" (checked in the live
        /// preview), position ~2 ~1 ~0 and a path of two steps right; a step is added and deleted;
        /// Clone makes the second, whose time is set to 1 s; OK.
        /// </summary>
        private static AnimationResourceViewModel AddSprite()
        {
            TapBar(Get(() => C.Toolbar.ToList()), "AddFrame.png");
            var dialog = Dialog<AnimationResourceDialogViewModel>();
            var open = Dialog<OpenDialogViewModel>(dialog);
            SelectFile(open, "walker.pcgf");
            Ok(open);
            // The file pick is finished only when the open dialog has closed inside the resource
            // dialog.
            WaitFor(() => dialog.SelectedDialog == null);

            Tap(dialog.View, "EditAnim.png");
            var frames = Dialog<AnimationSelectorDialogViewModel>(dialog);
            Run(() => ((AnimationSelectorDialog)frames.View).AnimEntry.Text = "1-3");
            var live = Get(() => frames.View.Descendants().OfType<SKCanvasView>().Single());
            // The live preview reaching the third colour shows that "1-3" was parsed and is
            // playing up to frame 3.
            WaitFor(() => Pixel(live, 0, 0) == FrameColors[2]);
            Ok(frames);

            Tap(dialog.View, "PositionAnim.png");
            var position = Dialog<PositionSelectorDialogViewModel>(dialog);
            Run(() =>
            {
                var entries = position.View.Descendants().OfType<Entry>().ToList();
                // The first two entries are x and y, giving ~2 ~1 ~0.
                entries[0].Text = "2";
                entries[1].Text = "1";
            });
            Ok(position);

            Tap(dialog.View, "MoveFrame.png");
            var path = Dialog<AnimationTranslationDialogViewModel>(dialog);
            Tap(path.View, "MoveRight.png");
            Tap(path.View, "MoveRight.png");
            Ok(path);

            // A step added and deleted again leaves the first selected.
            Tap(dialog.View, "AddFrame.png");
            Assert.Equal(2, Get(() => dialog.Parts.Count));
            Tap(dialog.View, "DeleteFrame.png");
            // After the delete, the active step is the first one again, still with its "1-3"
            // frames.
            Assert.Equal("1-3", Get(() => dialog.ActivePart.Animation));

            // Clone copies the active step into a new one, which the time dialog then edits.
            Tap(dialog.View, "Clone.png");
            Tap(dialog.View, "TimeAnim.png");
            var time = Dialog<TimeSelectorDialogViewModel>(dialog);
            // The clone starts where the first step ends: 3 frames × 250 = 750 ms.
            Assert.Equal(750, Get(() => time.GetResultTime()));
            // Each field wraps on its own. The milliseconds go from 750 up past 999 and wrap to 0,
            // leaving 0 ms, and the Second step then gives 1000 ms.
            Tap(time.View, "StepUp.png", "Milisecond");
            Tap(time.View, "StepUp.png", "Second");
            Ok(time);

            Ok(dialog);
            return Get(() => dialog.Part);
        }

        /// <summary>AddEvent.png: one command, "say hi {Pos}" at 0.5 s placed at ~0 ~3 ~0; OK.</summary>
        private static CommandResourceViewModel AddEvent()
        {
            TapBar(Get(() => C.Toolbar.ToList()), "AddEvent.png");
            var dialog = Dialog<CommandResourceDialogViewModel>();
            // A new event resource has no step until AddFrame adds one.
            Tap(dialog.View, "AddFrame.png");

            Tap(dialog.View, "EditCommand.png");
            var command = Dialog<CommandSelectorDialogViewModel>(dialog);
            // The "say" button writes the command word into the entry, and "hi" is then appended.
            Run(() => command.View.Descendants().OfType<Button>().First(b => b.Text == "say").SendClicked());
            Run(() => command.View.Descendants().OfType<Entry>().Single().Text += "hi");
            // The resulting command reads "say hi {Pos}", with the placeholder following this tap.
            Tap(command.View, "PositionAnim.png");
            Ok(command);

            Tap(dialog.View, "TimeAnim.png");
            var time = Dialog<TimeSelectorDialogViewModel>(dialog);
            // Two millisecond steps up from 0 give 250 and then 500.
            Tap(time.View, "StepUp.png", "Milisecond");
            Tap(time.View, "StepUp.png", "Milisecond");
            Ok(time);

            Tap(dialog.View, "PositionAnim.png");
            var position = Dialog<PositionSelectorDialogViewModel>(dialog);
            // The second entry is y, giving ~0 ~3 ~0.
            Run(() => position.View.Descendants().OfType<Entry>().ElementAt(1).Text = "3");
            Ok(position);

            Ok(dialog);
            return Get(() => dialog.Part);
        }

        /// <summary>EditAnim.png: the camera's key is set to 10 70 -5, turned 30 90, sine, out, 2 s; OK.</summary>
        private static CameraResourceViewModel AddCamera()
        {
            TapBar(Get(() => C.Toolbar.ToList()), "EditAnim.png");
            var dialog = Dialog<CameraResourceDialogViewModel>();
            Tap(dialog.View, "EditAnim.png");
            var key = Dialog<CameraSelectorDialogViewModel>(dialog);
            Run(() =>
            {
                var entries = key.View.Descendants().OfType<Entry>().ToList();
                // The first three entries take the position and the next two the rotation's X and
                // Y.
                var values = new[] { "10", "70", "-5", "30", "90" };
                for (int i = 0; i < values.Length; i++)
                    entries[i].Text = values[i];
                var radios = key.View.Descendants().OfType<RadioButton>().ToList();
                radios.Single(r => (string)r.Content == "sine").IsChecked = true;
                radios.Single(r => (string)r.Content == "Out").IsChecked = true;
            });
            Tap(key.View, "StepUp.png", "Up");
            Ok(key);
            Ok(dialog);
            // Part is cast because Describe and the tests read camera-only fields.
            return (CameraResourceViewModel)Get(() => dialog.Part);
        }

        /// <summary>A resource and its steps as one line of text.</summary>
        private static string Describe(ResourceViewModel resource)
        {
            var steps = resource.Parts.Select(p =>
            {
                // Each step is described by its concrete part type. A part of any other type shows
                // only its time.
                var text = $"{p.Time} ms ";
                switch (p)
                {
                    case CameraResourcePartViewModel key:
                        return text + $"camera at {key.Position.ToCraftFormat()} turned {key.Rotation.X} {key.Rotation.Y} {key.Ease} mode {key.EaseMode} for {key.Duration} s";
                    case CommandResourcePartViewModel command:
                        return text + $"{command.Command} at {command.Position.ToCraftFormat()}";
                    case AnimationResourcePartViewModel step:
                        // Each translation transformation adds its amount and moves. A step with
                        // none adds nothing.
                        var path = step.Transformations.OfType<AnimationTranslationTransformation>()
                            .Select(t => $" moving {t.Amount}×{string.Join(",", t.Translations)}");
                        return text + $"{step.Animation} at {step.Position.ToCraftFormat()}{string.Concat(path)}";
                }
                return text;
            });
            // "(off)" marks a disabled resource, and steps are joined with " | " in their list
            // order.
            return $"{resource.DisplayName}{(resource.IsEnabled ? "" : " (off)")}: {string.Join(" | ", steps)}";
        }

        /// <summary>The frames a step plays: frame line, position and start time of each.</summary>
        private static string[] Expand(AnimationResourcePartViewModel step)
            => step.Transform().TransformedParts.Select(p => $"{p.Animation} {p.Position.ToCraftFormat()} {p.Time}").ToArray();
    }
}
