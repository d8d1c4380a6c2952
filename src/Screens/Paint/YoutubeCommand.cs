/*
 * Opens a fixed YouTube channel page through the editor's URL launcher.
 */
using System;

namespace PaintCraft.Screens.Paint
{
    public class YoutubeCommand
        : PaintViewModelCommand
    {
        public YoutubeCommand()
        {
            this.Image = "Youtube.png";
            this.AccesibilityMessage = Resources.Accesibility.OpenProperties;
        }

        protected override void Handle()
        {
            this.Editor.LaunchUrl(new Uri("https://www.youtube.com/channel/example-channel"));
        }
    }
}
