/*
 * Plays one named GIF at a parsed position with an optional frame sequence. Execute uses a shared
 * GifRender if one was set and otherwise makes its own; in the render's callback, it asks the
 * context for the GIF's data. On success, Data and Args are kept. If Automatic is true, the GIF
 * plays and completion follows playback; otherwise completion is reported at once, so a caller can
 * play the loaded data itself.
 */
using PaintCraft.Screens.Paint.Documents;
using PaintCraft.Source.Screens.Paint.Documents.Animation;
using PaintCraft.Source.Screens.Paint.Documents.Gif.Data;
using PaintCraft.Services.Craft.ConsoleCommands;
using System.Text.RegularExpressions;

namespace PaintCraft.Services.Craft.Paint.ConsoleCommands
{
    public class PlayGifCommand : ConsoleCommand
    {
        private readonly string name;
        private readonly Position position;
        private readonly AnimationLine animation;

        /// <summary>
        /// Set to false by a caller that only wants Data and Args loaded.
        /// </summary>
        public bool Automatic { get; set; } = true;

        public GifData Data { get; private set; }
        public GifRender.GifPlayArgs Args { get; private set; }
        public GifRender Render { get; set; }
        public string GifName => name;

        public PlayGifCommand(Match message)
        {
            name = message.Groups[1].Value;

            // Groups.Count is fixed by the pattern and counts group 0, so a pattern with three
            // capture groups gives 4; in that case group 2 is the animation and group 3 is the
            // position.
            if (message.Groups.Count > 3)
            {
                animation = AnimationLine.Parse(message.Groups[2].Value);
                position = Position.Parse(message.Groups[3].Value);
            }
            else
            {
                position = Position.Parse(message.Groups[2].Value);
                animation = new AnimationLine();
            }
        }

        public override void Execute()
        {
            var render = this.Render ?? new GifRender();
            render.Execute(PlayGif);
        }

        private void PlayGif(GifRender render, GifContext context)
        {
            // A null animation is answered with a syntax error, and no GIF lookup takes place.
            if (animation == null)
            {
                var action = new TellRawCommand();
                action.AddMessage(Resources.Strings.GifSyntaxError, TellRawCommand.TellColor.Red);
                ServiceProvider.GetService<ICraftService>().Execute(action, CompletedFeedback);
                return;
            }

            context.ExecuteGifAction(name, result =>
            {
                GifData data = (result.IsSuccess) ? result.ResultObject as GifData : null;
                if (data == null)
                {
                    var error = new TellRawCommand();
                    error.AddMessage(result.ErrorMessage, TellRawCommand.TellColor.Red);
                    // Errors still report completion, so a multi-GIF command or a story goes on.
                    ServiceProvider.GetService<ICraftService>().Execute(error, CompletedFeedback);
                    return;
                }

                // Data and Args are set only on success, so they stay null after a failed lookup.
                Data = data;
                Args = new GifRender.GifPlayArgs
                {
                    Position = this.position,
                    Animation = animation?.Frames,
                };

                if (Automatic)
                {
                    render.Play(Data, Args, CompletedFeedback);
                }
                else
                {
                    CompletedFeedback?.Invoke(null);
                }
            });
        }
    }
}
