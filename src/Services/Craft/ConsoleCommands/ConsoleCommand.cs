/*
 * Base for chat-triggered commands: subclasses override the parameterless Execute, and callers
 * pass an optional completion callback through Execute(feedback).
 */
using System;

namespace PaintCraft.Services.Craft.ConsoleCommands {
    public class ConsoleCommand {
        protected Action<string> CompletedFeedback { get; private set; }

        public virtual void Execute() {
            Execute(null);
        }

        public void Execute(Action<string> completedFeedback) {
            this.CompletedFeedback = completedFeedback;
            Execute();
        }
    }
}
