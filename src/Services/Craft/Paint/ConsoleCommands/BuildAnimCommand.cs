/*
 * Builds an animation document by placing each enabled part's GIF one after another, relative to
 * the player. Handle turns the enabled parts into silent, overriding GifCommands and opens a
 * progress window sized to their count. ExecuteNext then runs them in list order, and each part's
 * CompletedFeedback calls back into ExecuteNext to start the next part. oldCommand marks the last
 * part started and is the only state carried between these callbacks.
 */
using PaintCraft.Screens.Paint;
using PaintCraft.Screens.Paint.Documents;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PaintCraft.Services.Craft.Paint.ConsoleCommands
{
    public class BuildAnimCommand : OnlineCommand
    {
        /// <summary>
        /// Last part started; null means nothing has run yet in this pass.
        /// </summary>
        private GifCommand oldCommand;
        private AnimationDocumentViewModel animation;
        private List<GifCommand> innerCommands = new List<GifCommand>();

        public BuildAnimCommand(AnimationDocumentViewModel animation) : base(Resources.Strings.MinecraftBuildAnimationCommand)
        {
            this.animation = animation;
        }

        protected override void Handle()
        {
            // Clearing lets Handle run again without duplicating parts or resuming the last run.
            innerCommands.Clear();
            oldCommand = null;
            // Only AnimationResourceViewModel parts that are enabled are built; other part types
            // are ignored.
            var parts = animation.Parts.OfType<AnimationResourceViewModel>().Where(p => p.IsEnabled);
            foreach (var part in parts)
            {
                innerCommands.Add(new GifCommand(part.ResourceName, 0)
                {
                    Position = Position.RelativeToPlayer,
                    Silent = true,
                    Override = true,
                    CompletedFeedback = OnCommandExecuted,
                });
            }

            // The progress total is the number of enabled parts; with none, ExecuteNext closes
            // the progress window at once.
            ShowProgress(string.Format(Resources.Strings.MinecraftBuildingAnimationCommand, string.Empty), innerCommands.Count);
            ExecuteNext();
        }

        private void ExecuteNext()
        {
            GifCommand item = null;
            if (oldCommand == null)
            {
                item = innerCommands.FirstOrDefault();
            }
            else
            {
                // With parts, progress is closed only after the last part has reported completion
                // through OnCommandExecuted.
                if (innerCommands.LastOrDefault() == oldCommand)
                {
                    CloseProgress();
                    return;
                }

                // The next part is the one after the last one started; the LastOrDefault check
                // above keeps index + 1 inside the list.
                var index = innerCommands.IndexOf(oldCommand);
                item = innerCommands[index + 1];
            }

            if (item != null)
            {
                // Progress is one-based: with three parts, the second part shows "[2/3] - name"
                // and reports 2.
                var step = innerCommands.IndexOf(item) + 1;
                UpdateProgress(string.Format(Resources.Strings.MinecraftBuildingAnimationCommand, string.Format("[{0}/{1}] - {2}", step, innerCommands.Count, item.ResourceName)), step);
                oldCommand = item;
                oldCommand.Execute(null);
            }
            else
            {
                CloseProgress();
            }
        }

        private void OnCommandExecuted(string result)
        {
            ExecuteNext();
        }
    }
}
