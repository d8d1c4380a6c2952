/*
 * Connects typed console commands to the paint screen. Each regex pattern is registered with the
 * craft service together with a handler, and each handler wraps the resulting Match in a new
 * command object that reads the captured groups and does the work. The shell's controller is
 * fetched once when the object is built and handed to the commands that need the paint view model.
 */
using PaintCraft.Services;
using System.Text.RegularExpressions;
using PaintCraft.Services.Craft.ConsoleCommands;
using PaintCraft.Services.Craft.Paint.ConsoleCommands;

namespace PaintCraft.Screens.Paint
{
    public class PaintViewModelOnline : ClassPropertyChanged
    {
        private readonly PaintViewModel owner;
        /// <summary>
        /// Resolved from the service provider on every access, not cached.
        /// </summary>
        private ICraftService Craft => ServiceProvider.GetService<ICraftService>();

        public PaintViewModelOnline()
        {
            // Every command built later that takes owner gets this same instance.
            this.owner = ServiceProvider.GetService<IShellService>().Controller;

            // Group 1 is whatever follows "trigger", and group 2 is the text after " /".
            Craft.ConsoleCommand(@"^trigger(.*) \/(.*)$", OnTrigger);

            Craft.ConsoleCommand(@"^gif add (\w*)$", OnAddGif);
            Craft.ConsoleCommand(@"^gif replace (\w*)$", OnReplaceGif);
            // The coordinate group is three space-separated numbers, each optionally prefixed by ~
            // and then -. Because \d* may be empty, "~ ~5 -3" fits the pattern.
            Craft.ConsoleCommand(@"^gif add (\w*) ([~]?[-]?\d* [~]?[-]?\d* [~]?[-]?\d*)$", OnAddGifWithPosition);

            Craft.ConsoleCommand(@"^gif delete (\w*)$", OnDeleteGif);

            Craft.ConsoleCommand(@"^(gif list server)$", OnGifListServer);
            Craft.ConsoleCommand(@"^(gif list)$", OnGifList);

            // This pattern also fits text such as "gif add 1 2 3", with "add" as the name, so it
            // overlaps the add pattern above.
            Craft.ConsoleCommand(@"^gif (\w*) ([~]?[-]?\d* [~]?[-]?\d* [~]?[-]?\d*)$", OnGif);
            // In this form the coordinates are group 3, not group 2. For example, "gif fox[2-5] 0
            // 64 0" gives "fox", then "2-5", then the coordinates.
            Craft.ConsoleCommand(@"^gif (\w*)\[(.*)\] ([~]?[-]?\d* [~]?[-]?\d* [~]?[-]?\d*)$", OnGifRange);

            Craft.ConsoleCommand(@"^(image list)$", OnPaintList);

            Craft.ConsoleCommand(@"^image (\w*) ([~]?[-]?\d* [~]?[-]?\d* [~]?[-]?\d*)$", OnPaintWithPosition);
            Craft.ConsoleCommand(@"^image (\w*)$", OnPaint);

            Craft.ConsoleCommand(@"^multigif (.*)$", OnMultigif);

            Craft.ConsoleCommand(@"^story (.*)$", OnStory);

            Craft.ConsoleCommand(@"^anim (\w*) ([~]?[-]?\d* [~]?[-]?\d* [~]?[-]?\d*)$", OnAnimWithPosition);

            // help
            Craft.ConsoleCommand(@"^(craft commands)$", OnCommandList);
            // Three different spellings all show the same help list.
            Craft.ConsoleCommand(@"^paintcraft$", OnCommandList);
            Craft.ConsoleCommand(@"^paintcraft help$", OnCommandList);
        }

        private ConsoleCommand OnGifListServer(Match message)
        {
            // Uses the same list command as image list, filtered by the .pcgf extension instead of
            // .pcf.
            return new ListCommand(message, ".pcgf");
        }

        private ConsoleCommand OnGifList(Match message)
        {
            return new ListWorldCommand();
        }

        private ConsoleCommand OnAddGif(Match message)
        {
            return new AddGifCommand(message, false, owner);
        }

        private ConsoleCommand OnTrigger(Match message)
        {
            return new TriggerCommand(message);
        }

        private ConsoleCommand OnReplaceGif(Match message)
        {
            // Replacing builds the same command as a plain add, with Override set.
            return new AddGifCommand(message, false, owner)
            {
                Override = true
            };
        }

        private ConsoleCommand OnAddGifWithPosition(Match message)
        {
            // The true flag marks the pattern that carries coordinates in group 2. OnPaint passes
            // false for the name-only form.
            return new AddGifCommand(message, true, owner);
        }

        private ConsoleCommand OnDeleteGif(Match message)
        {
            return new DeleteGifCommand(message);  
        }

        private ConsoleCommand OnGif(Match message)
        {
            return new PlayGifCommand(message);
        }

        private ConsoleCommand OnGifRange(Match message)
        {
            // Both gif patterns build the same command, even though their group layouts differ.
            return new PlayGifCommand(message);
        }


        private ConsoleCommand OnPaintList(Match message)
        {
            return new ListCommand(message, ".pcf");
        }

        private ConsoleCommand OnPaintWithPosition(Match message)
        {
            return new PaintCommand(message, true, owner);
        }

        private ConsoleCommand OnAnimWithPosition(Match message)
        {
            return new AnimCommand(message, owner);
        }

        private ConsoleCommand OnPaint(Match message)
        {
            return new PaintCommand(message, false, owner);
        }

        private ConsoleCommand OnCommandList(Match message)
        {
            return new CraftCommandList();
        }

        private ConsoleCommand OnStory(Match message)
        {
            return new StoryCommand(message);
        }

        private ConsoleCommand OnMultigif(System.Text.RegularExpressions.Match message)
        {
            return new PlayMultiGifCommand(message);
        }
    }
}
