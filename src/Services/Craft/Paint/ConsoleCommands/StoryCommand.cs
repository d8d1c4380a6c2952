/*
 * Runs a chain of console commands one after another. Execute splits the story on " then " and
 * parses every step before any of them runs. ExecuteNext then starts the step after oldCommand,
 * and each step's completion calls back into ExecuteNext. When the last step finishes, the story
 * reports its own completion.
 */
using PaintCraft.Screens.Paint.Documents;
using PaintCraft.Services.Craft.ConsoleCommands;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace PaintCraft.Services.Craft.Paint.ConsoleCommands
{
    public class StoryCommand : ConsoleCommand
    {
        private readonly string story;
        private ConsoleCommand oldCommand;
        private List<ConsoleCommand> innerCommands = new List<ConsoleCommand>();

        public StoryCommand(Match message)
        {
            this.story = message.Groups[1].Value.Trim();
        }

        public override void Execute()
        {
            var craftService = ServiceProvider.GetService<ICraftService>();
            // For example, "A then B" gives the steps "A" and "B"; a step that does not parse
            // stops the story before any step runs.
            var commands = story.Split(new[] { " then " }, StringSplitOptions.None);
            foreach (var command in commands)
            {
                var cc = craftService.ConsoleCommand(command);
                if (cc == null)
                {
                    var error = new TellRawCommand();
                    error.AddMessage(string.Format(Resources.Strings.StorySyntaxErrorItem, command), TellRawCommand.TellColor.Red);
                    ServiceProvider.GetService<ICraftService>().Execute(error, CompletedFeedback);
                    return;
                }

                innerCommands.Add(cc);
            }

            ExecuteNext();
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
                    CompletedFeedback?.Invoke(null);
                    return;
                }

                var index = innerCommands.IndexOf(oldCommand);
                item = innerCommands[index + 1];
            }

            if (item != null)
            {
                oldCommand = item;
                // The next step starts only when this one reports completion, so a step that never
                // reports it halts the story.
                oldCommand.Execute(OnCommandExecuted);
            }
        }

        private void OnCommandExecuted(string result)
        {
            ExecuteNext();
        }
    }
}
