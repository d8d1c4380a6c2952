namespace PaintCraft.Services {
    /// <summary>
    /// A game command sent through ICraftService.Execute. OnCommand reads each reply: true ends the
    /// command, false makes the service send ToCraftFormat again, so a command of several steps
    /// moves to its next step there. Result is what the feedback receives once it ends.
    /// </summary>
    public abstract class CraftCommand : CraftObject {
        public string Result { get; protected set; }

        /// <summary>
        /// One step by default: the raw reply becomes the Result.
        /// </summary>
        protected internal virtual bool OnCommand(string message) {
            Result = message;
            return true;
        }
    }
}
