/*
 * Builds animations in the game world through ICraftService commands and plays them back. Render
 * stores the position, facing and GifRenderArgs. Execute then resolves a GifContext, either found
 * through the tags of the NPC named GifContext.Id or newly created, and afterwards runs
 * PaintAndPlay. UploadData places every frame's blocks into a free ticking area, records one
 * FrameArea per frame, and registers and saves the result in the context; Play then clones the
 * frames in front of the player one after another. A second Play overload merges several sprites
 * and command triggers into a timed sequence controlled through the shared GifRenderHandler.
 */
using PaintCraft.Services;
using PaintCraft.Resources;
using PaintCraft.Source.Screens.Paint.Documents.Gif.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Timers;

namespace PaintCraft.Screens.Paint.Documents
{
    public class GifRender : PaintDocumentController
    {
        /// <summary>
        /// Frame width in blocks. Play offsets for East and South step back by DefaultWith - 1,
        /// which is 19 blocks.
        /// </summary>
        private static readonly int DefaultWith = 20;

        private ICraftService CraftService => ServiceProvider.GetService<ICraftService>();

        public GifContext Context { get; private set; }

        public GifRenderArgs Args { get; private set; }

        public Position Position { get; private set; }

        public PlayerOrientation Orientation { get; private set; }

        public bool Silent { get; set; }

        public bool Override { get; set; }

        /// <summary>
        /// With a cached Context, action runs at once. Otherwise it runs later, in the query
        /// callback, after Context has been set.
        /// </summary>
        public void Execute(Action<GifRender, GifContext> action)
        {
            if (Context != null)
            {
                action.Invoke(this, Context);
                return;
            }

            ServiceProvider.GetService<ICraftService>().Query(new GetTags()
            {
                Target = "@e[type=npc, name=" + GifContext.Id + "]"
            }, async (result) =>
            {
                GifContext gifContext = null;
                // Only the first tag is tried. A missing tag or one that is not a Guid leads to a
                // new context, and so does a null result from GetOrCreate.
                if (result is List<String> tags && tags.Any() && Guid.TryParse(tags.FirstOrDefault(), out var guid))
                {
                    gifContext = await GifContext.GetOrCreate(guid.ToString());
                }

                Context = gifContext ?? GifContext.New();
                action(this, Context);
            });
        }

        public void Play(GifData data, GifPlayArgs args, Action<string> completedFeedback)
        {
            if (data == null)
            {
                return;
            }

            // Silent skips every world command but still reports completion.
            if (Silent)
            {
                completedFeedback?.Invoke(null);
                return;
            }

            // Cloning leaves args.Position untouched. The offset follows the orientation the
            // animation was saved with. Example with Distance 5: East moves the destination by
            // (-19, 0, 5), and North moves it by (5, 0, 0).
            var position = args.Position.Clone();
            switch (data.Orientation)
            {
                case PlayerOrientation.East:
                    position.AddOffset(-DefaultWith + 1, 0, args.Distance);
                    break;
                case PlayerOrientation.West:
                    position.AddOffset(0, 0, -args.Distance);
                    break;
                case PlayerOrientation.South:
                    position.AddOffset(-args.Distance, 0, -DefaultWith + 1);
                    break;
                case PlayerOrientation.North:
                default:
                    position.AddOffset(args.Distance, 0, 0);
                    break;
            }

            // Animation entries are 1-based frame numbers; entries below 1 or past the last frame
            // are dropped. An empty list plays every frame.
            var selectedFrames = args.Animation.Any() ? args.Animation.Where(i => i >= 1 && i <= data.Areas.Count).Select(i => data.Areas[i - 1]).ToList() : data.Areas;
            // Every frame is cloned onto the same destination. Thread.Sleep blocks the calling
            // thread for 300 ms between frames, so three frames wait about 600 ms in total.
            for (int i = 0; i < selectedFrames.Count; i++)
            {
                var frame = selectedFrames[i];
                var clone = new Clone()
                {
                    Begin = frame.StartPoint,
                    End = frame.EndPoint,
                    Destination = position
                };

                CraftService.Execute(clone, null);
                // Compares list indexes, so a frame listed twice still pauses after each copy but the
                // last.
                if (i < selectedFrames.Count - 1)
                {
                    Thread.Sleep(300);
                }
            }
            completedFeedback?.Invoke(null);
        }

        /// <summary>
        /// Each sprite or trigger becomes an Animation whose Frames list has one entry per step,
        /// where null means that entry does nothing at that step. Items of any other AnimationArgs
        /// type are ignored.
        /// </summary>
        public void Play(List<AnimationArgs> collection, Action<string> completedFeedback)
        {
            if (collection == null)
            {
                return;
            }
            List<Animation> sprites = new List<Animation>();
            foreach (var item in collection)
            {
                if (item is AnimationSpriteArgs spriteArgs)
                {
                    var args = spriteArgs.Args;
                    var data = spriteArgs.Data;
                    var position = args.Position.Clone();
                    switch (data.Orientation)
                    {
                        case PlayerOrientation.East:
                            position.AddOffset(-DefaultWith + 1, 0, args.Distance);
                            break;
                        case PlayerOrientation.West:
                            position.AddOffset(0, 0, -args.Distance);
                            break;
                        case PlayerOrientation.South:
                            position.AddOffset(-args.Distance, 0, -DefaultWith + 1);
                            break;
                        case PlayerOrientation.North:
                        default:
                            position.AddOffset(args.Distance, 0, 0);
                            break;
                    }

                    // int.MinValue, or a number that names no frame, marks a step where this sprite
                    // does nothing; other values are 1-based frame numbers.
                    var selectedFrames = args.Animation.Any() ? args.Animation.Select(i => i < 1 || i > data.Areas.Count ? null : data.Areas[i - 1]).ToList() : data.Areas.ToList();
                    sprites.Add(new AnimationSprite()
                    {
                        Frames = selectedFrames,
                        Position = position
                    });
                }
                else if (item is AnimationTriggerArgs triggerArgs)
                {
                    // Trigger steps carry only an empty FrameArea as a marker. int.MinValue skips
                    // a step, and every other value fires the command.
                    var selectedFrames = triggerArgs.Animation.Select(i => i == int.MinValue ? null : new GifData.FrameArea()).ToList();
                    sprites.Add(new AnimationTrigger()
                    {
                        Command = triggerArgs.Command,
                        Position = triggerArgs.Position.Clone(),
                        Frames = selectedFrames,
                    });
                }
            }

            // Max throws on an empty sequence, so a collection with no sprite or trigger throws
            // here. The longest list sets the step count, and shorter lists are padded with nulls.
            // Example: lists of 3 and 5 entries give 5 steps, and the first list gains two nulls.
            // Each list came from ToList or Select, so padding never changes data.Areas.
            var maxFrames = sprites.Select(a => a.Frames.Count).Max();
            foreach (var animation in sprites)
            {
                if (maxFrames > animation.Frames.Count)
                {
                    for (int i = animation.Frames.Count; i < maxFrames; i++)
                    {
                        animation.Frames.Add(null);
                    }
                }
            }

            // Commands are built up front, one list per step, so each timer tick only sends them.
            Dictionary<int, List<string>> allFrames = new Dictionary<int, List<string>>();
            for (int i = 0; i <= maxFrames - 1; i++)
            {
                var frameCommands = new List<string>();
                foreach (var animation in sprites)
                {
                    var frame = animation.Frames[i];
                    if (frame != null)
                    {
                        frameCommands.Add(animation.GenerateCommand(frame));
                    }
                }
                allFrames.Add(i, frameCommands);
            }

            Handler.MaxProgress = maxFrames;
            Handler.Play = true;
            int frameIndex = 0;
            // Ticks arrive every 300 ms on a thread-pool thread, so this method returns before
            // playback ends, and completion is reported from the timer.
            var timerAnimation = new System.Timers.Timer(300);
            timerAnimation.Elapsed += (c, v) =>
            {
                // The tick after the last step stops and disposes the timer, and so does any tick
                // once Cancel is set.
                if (Handler.Cancel || frameIndex > maxFrames - 1)
                {
                    timerAnimation.Stop();
                    timerAnimation.Dispose();
                    completedFeedback?.Invoke(null);
                    return;
                }

                // With Handler.Play cleared, ticks pass without advancing frameIndex, which pauses
                // playback until Play is set again.
                if (!Handler.Play)
                {
                    return;
                }

                // The first number is the 0-based step, so a 5-step run shows 0 of 5 first.
                Handler.Message = string.Format(Strings.PlayingSprite, frameIndex, maxFrames);
                foreach (var item in allFrames[frameIndex])
                {
                    CraftService.Execute(item, null);
                }
                if (Handler.Cancel)
                {
                    // The increment below wraps int.MaxValue to int.MinValue in unchecked code, so
                    // it is the Cancel test on the next tick that stops the timer.
                    frameIndex = int.MaxValue;
                }
                frameIndex++;
                Handler.Progress++;
            };
            timerAnimation.Enabled = true;
        }

        /// <summary>
        /// Playback state read by the multi-sprite Play. Setting Cancel stops playback, and
        /// clearing Play pauses it.
        /// </summary>
        public GifRenderHandler Handler { get; set; } = new GifRenderHandler();

        /// <summary>
        /// Calls whose args are not GifRenderArgs are ignored. Position, orientation and args are
        /// stored for UploadData and OnGifSaved before building starts.
        /// </summary>
        protected override void Render(Position position, PlayerOrientation orientation, object args)
        {
            if (!(args is GifRenderArgs model))
            {
                return;
            }
            Args = model;
            Position = position;
            Orientation = orientation;

            Execute((r, c) =>
            {
                PaintAndPlay();
            });
        }

        public class GifRenderArgs
        {
            public int Depth { get; set; }

            public int Distance { get; set; }

            public int Scale { get; set; }

            public PaintLocation Location { get; set; }

            public string Title { get; set; }

            public Action<String> CompletedFeedback { get; set; }

            /// <summary>
            /// Dictionary.Add throws ArgumentException if frameId is already present.
            /// </summary>
            public void AddFrame(int frameId, List<Block> blocks)
            {
                Frames.Add(frameId, blocks);
            }

            /// <summary>
            /// UploadData renders the frames in the order this dictionary enumerates them.
            /// </summary>
            public Dictionary<int, List<Block>> Frames { get; } = new Dictionary<int, List<Block>>();
        }

        public class GifPlayArgs
        {
            public int Distance { get; set; }

            public Position Position { get; set; }

            /// <summary>
            /// Holds 1-based frame numbers. An empty list plays every frame.
            /// </summary>
            public List<int> Animation { get; set; } = new List<int>();
        }

        /// <summary>
        /// Blocks without a BlockEntryId are skipped. Orientation decides which world axis takes
        /// the block's X and with what sign, and distance goes on the other horizontal axis: North
        /// passes (distance, Y, X), and East passes (-X, Y, distance).
        /// </summary>
        private GifData.FrameArea RenderBlocks(List<Block> blocks, Position position, PaintLocation location, int distance, bool oneShot)
        {
            var frameArea = new GifData.FrameArea();
            var craftService = ServiceProvider.GetService<ICraftService>();
            var setBlocks = new List<SetBlock>();
            var collection = blocks.Where(b => b.BlockEntryId != null).ToList();
            foreach (var block in collection)
            {
                var setBlock = new SetBlock()
                {
                    Type = block.BlockEntryId
                };
                switch (Orientation)
                {
                    case PlayerOrientation.East:
                        position.Offset(-block.Position.X, block.Position.Y, distance);
                        break;
                    case PlayerOrientation.West:
                        position.Offset(block.Position.X, block.Position.Y, distance);
                        break;
                    case PlayerOrientation.South:
                        position.Offset(distance, block.Position.Y, -block.Position.X);
                        break;
                    case PlayerOrientation.North:
                    default:
                        position.Offset(distance, block.Position.Y, block.Position.X);
                        break;
                }
                setBlock.Position = position.Clone();

                // The first block sets StartPoint and the last sets EndPoint. With a single block
                // only StartPoint is set, because the else-if never runs.
                if (collection.First() == block)
                {
                    frameArea.StartPoint = setBlock.Position.Clone();
                }
                else if (collection.Last() == block)
                {
                    frameArea.EndPoint = setBlock.Position.Clone();
                }

                setBlocks.Add(setBlock);
            }

            foreach (var block in setBlocks)
            {
                // Air blocks stay in setBlocks but are never sent. Each other block is sent with a
                // 10 ms blocking pause.
                if (block.Type.Name == "air")
                {
                    continue;
                }

                craftService.Execute(block, null);
                Thread.Sleep(10);
            }

            return frameArea;
        }

        /// <summary>
        /// Returns null when it only starts an override or when no ticking area is free. Otherwise
        /// it returns the stored GifData.
        /// </summary>
        private GifData UploadData()
        {
            Context.InitializeTickingArea(Orientation);
            var originalLocation = Position.Clone();
            int distance = 0;
            var location = Args.Location;
            GifData result = new GifData()
            {
                Name = Args.Title,
                Frames = Args.Frames.Count,
                UniqueId = Guid.NewGuid().ToString(),
                Orientation = Orientation
            };

            var renderingIndex = 1;

            // If the unique name differs from the title and Override is set, the existing entry is
            // deleted and OverrideGif rebuilds through PaintAndPlay, so this call stops here.
            // Without Override, the returned name is used for titles and storage.
            string gifId = Context.GetUniqueName(Args.Title);
            if (Override && gifId != Args.Title)
            {
                OverrideGif();
                return null;
            }

            var tickingArea = Context.GetFreeTickingArea(Orientation);
            if (tickingArea == null)
            {
                // With no free area the player gets a red message, and nothing is built.
                CraftService.Execute(new TellRawCommand(String.Format(Strings.GifNoFreeSpace, Orientation), TellRawCommand.TellColor.Red), null);
                return null;
            }

            CraftService.Execute(new TitleCommand()
            {
                Message = string.Format(Strings.GifLoading, Args.Title)
            }, null);

            var position = tickingArea.StartPoint;
            foreach (var frame in Args.Frames)
            {
                // distance grows by one per frame, so frames sit one block apart: the first frame
                // at 0, the second at 1, and so on.
                var area = RenderBlocks(frame.Value, position, location, distance, false);
                CraftService.Execute(new TitleCommand()
                {
                    Message = String.Format("{0} [{1}/{2}]", gifId, renderingIndex, Args.Frames.Count)
                }, null);
                result.Areas.Add(area);
                distance++;
                renderingIndex++;
            }

            CraftService.Execute(new TitleCommand()
            {
                Message = String.Format(Strings.GifLoaded, gifId)
            }, null);

            // OnGifSaved runs as AddGif's callback and uses the position captured before building
            // began.
            Context.AddGif(gifId, result, tickingArea, () =>
            {
                OnGifSaved(gifId, originalLocation); ;
            });
            Context.Save();
            return result;
        }

        /// <summary>
        /// Tells the player a ready-made command of the form gif &lt;name&gt; &lt;position&gt;. The
        /// position is shifted by Args.Distance along the facing: with Distance 5, South offsets it
        /// by (-5, 0, 0).
        /// </summary>
        private void OnGifSaved(string npcName, Position position)
        {
            var clone = position.Clone();
            var tellRaw = new TellRawCommand(Strings.GifRepeatMessage, TellRawCommand.TellColor.LighBlue);
            switch (Orientation)
            {
                case PlayerOrientation.East:
                    clone.Offset(0, 0, Args.Distance);
                    break;
                case PlayerOrientation.West:
                    clone.Offset(0, 0, -Args.Distance);
                    break;
                case PlayerOrientation.South:
                    clone.Offset(-Args.Distance, 0, 0);
                    break;
                case PlayerOrientation.North:
                default:
                    clone.Offset(Args.Distance, 0, 0);
                    break;
            }
            tellRaw.AddMessage("gif " + npcName + " " + clone.ToCraftFormat(), TellRawCommand.TellColor.Green);
            CraftService.Execute(tellRaw, null);
        }

        private void PaintAndPlay()
        {
            // A null result ends the run here, including the override path, where the delete
            // callback calls PaintAndPlay again.
            var data = UploadData();
            if (data == null)
            {
                return;
            }
            Play(data, new GifPlayArgs
            {
                Position = Position,
                Distance = Args.Distance,
            }, Args.CompletedFeedback);
        }

        private void OverrideGif()
        {
            // After a successful delete, the animation is built and played again. On failure the
            // context is saved and completion is reported without building.
            Context.DeleteGif(Args.Title, (r) =>
            {
                if (r.IsSuccess)
                {
                    PaintAndPlay();
                }
                else
                {
                    Context.Save();
                    Args.CompletedFeedback?.Invoke(null);
                }
            });
        }
    }

    /// <summary>
    /// Each setter raises PropertyChanged even when the value has not changed.
    /// </summary>
    public class GifRenderHandler : ClassPropertyChanged
    {
        private bool play;
        private bool cancel;
        private string message;
        private int maxProgress;
        private int progress;

        public bool Play
        {
            get
            {
                return play;
            }
            set
            {
                play = value;
                OnPropertyChanged();
            }
        }

        public bool Cancel
        {
            get
            {
                return cancel;
            }
            set
            {
                cancel = value;
                OnPropertyChanged();
            }
        }

        public string Message
        {
            get
            {
                return message;
            }
            set
            {
                message = value;
                OnPropertyChanged();
            }
        }

        public int Progress
        {
            get
            {
                return progress;
            }
            set
            {
                progress = value;
                OnPropertyChanged();
            }
        }

        public int MaxProgress
        {
            get
            {
                return maxProgress;
            }
            set
            {
                maxProgress = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// True whenever the two values match, including 0 and 0 before any playback.
        /// </summary>
        public bool IsDone => MaxProgress == Progress;
    }
}
