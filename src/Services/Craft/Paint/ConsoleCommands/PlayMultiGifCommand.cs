/*
 * Plays several GIFs, and any trigger commands, as one synchronised animation. Execute splits the
 * message on " and ", parses each piece and gives every GIF command the shared render with
 * automatic play turned off. ExecuteNext then loads each GIF's data in order, and each load's
 * completion starts the next. After the last one, PlayGif checks that all data arrived, shows a
 * ready title and a countdown on a background task, converts the commands into animation arguments
 * and plays them together. OnAnimationFinished reports completion once playback ends.
 */
using PaintCraft.Source.Screens.Paint.Documents.Animation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using PaintCraft.Screens.Paint.Documents;
using System.Threading.Tasks;
using PaintCraft.Source.Screens.Paint.Documents.Gif.Data;
using PaintCraft.Services.Craft.ConsoleCommands;
using System.Threading;

namespace PaintCraft.Services.Craft.Paint.ConsoleCommands
{
    public class PlayMultiGifCommand : ConsoleCommand
    {
        private readonly string multigif;
        private List<ConsoleCommand> innerCommands = new List<ConsoleCommand>();
        /// <summary>
        /// Countdown length in seconds; each second shows one number as a title.
        /// </summary>
        private int countdown = 3;
        private ConsoleCommand oldCommand;
        /// <summary>
        /// One render shared by every inner GIF, so all of them play through the same handler.
        /// </summary>
        private GifRender render;

        public PlayMultiGifCommand(Match message) : this(message.Groups[1].Value.Trim()) { }
        
        public PlayMultiGifCommand(string message)
        {
            multigif = message;
            render = new GifRender();
        }

        public string Name { get; set; }
        public GifRender Render => render;
        private ICraftService Craft => ServiceProvider.GetService<ICraftService>();

        public override void Execute()
        {
            var craftService = ServiceProvider.GetService<ICraftService>();
            // For example, "a 0 0 0 and trigger [2] say hi" gives two pieces. A piece starting
            // with "trigger" is parsed as written; any other piece gets "gif " in front and is
            // kept only if it parses to a PlayGifCommand.
            var commands = multigif.Split(new[] { " and " }, StringSplitOptions.None);
            foreach (var command in commands)
            {
                var gif = command.StartsWith("trigger") ? craftService.ConsoleCommand(command) : craftService.ConsoleCommand("gif " + command) as PlayGifCommand;
                if (gif == null)
                {
                    var error = new TellRawCommand();
                    error.AddMessage(string.Format(Resources.Strings.MultiGifSyntaxErrorItem, command), TellRawCommand.TellColor.Red);
                    Craft.Execute(error, CompletedFeedback);
                    // One bad piece stops the whole command before anything runs.
                    return;
                }

                if (gif is PlayGifCommand playGif)
                {
                    playGif.Render = render;
                    playGif.Automatic = false;
                }

                innerCommands.Add(gif);
            }

            ExecuteNext();
        }

        private void OnDataRetrieved()
        {
            render.Execute(PlayGif);
        }

        private void PlayGif(GifRender render, GifContext context)
        {
            // An inner GIF whose lookup failed still reports completion, so the sequence reaches
            // this point and is stopped by this check instead.
            if (innerCommands.OfType<PlayGifCommand>().Any(c => c.Data == null))
            {
                var error = new TellRawCommand();
                error.AddMessage(Resources.Strings.MultiGifSyntaxError, TellRawCommand.TellColor.Red);
                Craft.Execute(error, CompletedFeedback);
                return;
            }

            // The waits run on a background task, so the one-second sleeps do not block the
            // calling thread.
            Task.Run(() =>
            {
                // Trigger ready message
                Craft.Execute(new TitleCommand { Message = string.Format(Resources.Strings.ReadyItem, Name ?? string.Empty) }, null);
                Thread.Sleep(1000);

                // With countdown 3, the titles read 3, 2 and 1, so playback starts about four
                // seconds after the ready message.
                for (int t = countdown; t > 0; t--)
                {
                    var tick = t.ToString();
                    Craft.Execute(new TitleCommand { Message = tick }, null);
                    Render.Handler.Message = tick;
                    Thread.Sleep(1000);
                }

                var args = innerCommands.Select<ConsoleCommand, AnimationArgs>(i =>
                {
                    if (i is PlayGifCommand playGif)
                    {
                        return new AnimationSpriteArgs
                        {
                            Data = playGif.Data,
                            Args = playGif.Args,
                        };
                    }
                    if (i is TriggerCommand trigger)
                    {
                        return new AnimationTriggerArgs
                        {
                            Command = trigger.Command,
                            Position = Position.RelativeToPlayer,
                            Animation = trigger.Delay.Replace("[", string.Empty).Replace("]", string.Empty).Split(',').Select(c => string.IsNullOrEmpty(c) ? int.MinValue : 1).ToList()
                        };
                    }
                    return null;
                }).ToList();

                render.Play(args, OnAnimationFinished);
            });
        }

        private void OnAnimationFinished(string result)
        {
            // If the handler is not done when playback ends, a cancelled title is shown;
            // completion is reported in either case.
            if (!Render.Handler.IsDone)
            {
                Craft.Execute(new TitleCommand { Message = Resources.Strings.AnimationCancelled }, null);
            }

            CompletedFeedback?.Invoke(result);
        }

        private void ExecuteNext()
        {
            ConsoleCommand item = null;
            if (oldCommand == null)
            {
                item = innerCommands.FirstOrDefault();
            }
            else
            {
                if (innerCommands.LastOrDefault() == oldCommand)
                {
                    OnDataRetrieved();
                    return;
                }

                var index = innerCommands.IndexOf(oldCommand);
                item = innerCommands[index + 1];
            }

            // Trigger commands are not run while data loads; they are only passed over here and
            // later go into the animation as trigger arguments.
            if (item is PlayGifCommand)
            {
                oldCommand = item;
                oldCommand.Execute(OnCommandExecuted);
                return;
            }

            if (item is TriggerCommand)
            {
                oldCommand = item;
                OnCommandExecuted(null);
            }
        }

        private void OnCommandExecuted(string result)
        {
            ExecuteNext();
        }
    }
}
