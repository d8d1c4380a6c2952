/*
 * Builds the toolbar shown for a pixel selection: delete, a clone toggle, and five rotate or
 * mirror buttons. The clone and transform buttons send a request to the controller. The selected
 * document may add its own buttons before the view is created and bound.
 */
using PaintCraft.Controls;
using PaintCraft.Resources;

namespace PaintCraft.Screens.Paint
{
    public class PixelSelectionToolbarViewModel : SelectedToolViewModel
    {
        private readonly VisualCommand cloneCommand;

        public PixelSelectionToolbarViewModel(PaintViewModel owner) : base(owner)
        {
            Commands.Add(new DeleteSelectionCommand() { Image = "DeleteSelection.png", AccesibilityMessage = Accesibility.DeleteSelection });
            // Kept in a field because OnClone reads its IsChecked state; as a toggle, each click
            // sends the current on or off state.
            cloneCommand = new VisualCommand(OnClone) { Image = "CloneSelection.png", IsToogleActive = true };
            Commands.Add(cloneCommand);
            Commands.Add(new VisualCommand(() => { OnTransform(TransformSelection.RotateRight); }) { Image = "RotateRight.png" });
            Commands.Add(new VisualCommand(() => { OnTransform(TransformSelection.RotateLeft); }) { Image = "RotateLeft.png" });
            Commands.Add(new VisualCommand(() => { OnTransform(TransformSelection.RotateTwice); }) { Image = "RotateTwice.png" });
            Commands.Add(new VisualCommand(() => { OnTransform(TransformSelection.VerticalMirror); }) { Image = "MirrorVertical.png" });
            Commands.Add(new VisualCommand(() => { OnTransform(TransformSelection.HorizontalMirror); }) { Image = "MirrorHorizontal.png" });

            // Runs after the built-in commands, so a document's additions follow them; with no
            // selected document, nothing is added.
            owner.SelectedDocument?.OnInitializePixelSelectionToolbar(this);

            View = new PixelSelectionToolbarView { BindingContext = this };
        }

        private void OnTransform(TransformSelection transform)
        {
            Controller.Request(new TransformSelectionRequest { Transform = transform });
        }

        private void OnClone()
        {
            Controller.Request(new CloneSelectionRequest { Active = cloneCommand.IsChecked });
        }
    }
}
