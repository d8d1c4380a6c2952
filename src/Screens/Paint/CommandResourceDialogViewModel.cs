/*
 * Edits a list of timed command entries for the paint screen, building on the shared resource
 * dialog and giving it its own view. The toolbar gains three buttons: an edit button for a single
 * selected entry, a position button for any selection, and an online test button. The edit and
 * position buttons open a sub-dialog through SelectedDialog, and OnDialogClosed copies an accepted
 * result onto every selected entry. New entries take their time from the active entry, and clones
 * also copy its command and position.
 */
using System.Linq;
using PaintCraft.StaticExtensions;

namespace PaintCraft.Screens.Paint
{
    public class CommandResourceDialogViewModel : BaseCommandResourceDialogViewModel
    {
        /// <summary>
        /// Delegates to the main constructor with no existing part.
        /// </summary>
        public CommandResourceDialogViewModel(PaintViewModel owner) : this(null, owner)
        {

        }

        public CommandResourceDialogViewModel(CommandResourceViewModel part, PaintViewModel owner) : base(part, owner, PaintCraft.Resources.Strings.CraftSettings)
        {
            // The view is created only after the base constructor has run, and it binds to this
            // instance.
            View = new CommandResourceDialog { BindingContext = this };
        }

        protected override void InitializeToolbar()
        {
            base.InitializeToolbar();

            // Index 2 puts the edit button at a fixed slot among the base buttons;
            // HasSingleSelection gates it because the selector edits ActivePart alone.
            this.Toolbar.Insert(2, new VisualCommand(this.OnEditPart, () => this.HasSingleSelection()) { Image = "EditCommand.png" });
            // Counting from the end keeps the position button just ahead of the last two base
            // buttons, however many there are; it allows a multi-selection because the result goes
            // to every selected entry.
            this.Toolbar.Insert(this.Toolbar.Count - 2, new VisualCommand(this.OnPositionPart, () => this.HasSelection()) { Image = "PositionAnim.png" });
            // The test button reads ActivePart.Command at click time, so it always tests the
            // current entry's text, not a copy taken when the toolbar was built; {Pos} becomes the
            // entry's own position, as the game cannot read the placeholder.
            this.Toolbar.Add(new OnlineTestCommand(() => ActivePart.Command?.Replace("{Pos}", ActivePart.Position.ToCraftFormat()), () => this.HasSingleSelection()) { Image = "OnlineRunEvent.png" });
        }

        protected void OnPositionPart()
        {
            SelectedDialog = new PositionSelectorDialogViewModel(this, ActivePart.Position);
        }

        public override void OnDialogClosed(DialogViewModel sender)
        {
            // Only an Ok result is applied; any other result leaves the entries unchanged and goes
            // straight to the base handler.
            if (sender.Result == DialogResult.Ok)
            {
                if (sender is PositionSelectorDialogViewModel pos)
                {
                    var p = pos.GetPosition();
                    // The one chosen position is given to every selected entry, not only the
                    // active one; OfType skips entries of any other type.
                    this.SelectedParts.OfType<CommandResourcePartDialogViewModel>().ForEach(s => s.Position = p);
                }
                else if (sender is CommandSelectorDialogViewModel animations)
                {
                    var a = animations.Command;
                    this.SelectedParts.OfType<CommandResourcePartDialogViewModel>().ForEach(s => s.Command = a);
                }
            }

            // The base handler runs only after the result has been copied onto the entries.
            base.OnDialogClosed(sender);
        }

        protected override CommandResourcePartDialogViewModel GenerateNewPartDialog(bool clone)
        {
            var p = new CommandResourcePartDialogViewModel();
            var ap = this.ActivePart;
            if (ap != null)
            {
                // The time is always copied from the active entry; with no active entry, every
                // field keeps its default.
                p.Time = ap.Time;
                if (clone)
                {
                    p.Command = ap.Command;
                    p.Position = ap.Position;
                }
            }

            return p;
        }

        protected override CommandResourcePartDialogViewModel GeneratePartDialog(CommandResourcePartViewModel p)
        {
            return new CommandResourcePartDialogViewModel(p);
        }

        private void OnEditPart()
        {
            SelectedDialog = new CommandSelectorDialogViewModel(this, ActivePart);
        }
    }
}
