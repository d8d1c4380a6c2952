// The platform's part: the animation ticker the phone drives once per frame; here a timer that
// signals about 60 times a second on the main loop.
using System.Threading;
using Xamarin.Forms.Internals;

namespace PaintCraft.Host
{
    public class HostTicker : Ticker
    {
        private readonly MainLoop loop;
        private Timer timer;

        public HostTicker(MainLoop loop)
        {
            this.loop = loop;
        }

        protected override void EnableTimer()
        {
            timer?.Dispose();
            timer = new Timer(_ => loop.Post(() => SendSignals()), null, 16, 16);
        }

        protected override void DisableTimer()
        {
            timer?.Dispose();
            timer = null;
        }
    }
}
