// The platform's part: the phone's main (UI) thread. One dedicated thread runs the queued work in
// order; its SynchronizationContext brings awaited work back to it, as on the phone.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace PaintCraft.Host
{
    public class MainLoop
    {
        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        private readonly Thread thread;

        public MainLoop()
        {
            thread = new Thread(Run) { IsBackground = true, Name = "Main" };
            thread.Start();
        }

        /// <summary>True on the loop's own thread.</summary>
        public bool IsMainThread => Thread.CurrentThread == thread;

        /// <summary>Queues the action; it runs on the loop after what is already queued.</summary>
        public void Post(Action action)
        {
            queue.Add(action);
        }

        private void Run()
        {
            SynchronizationContext.SetSynchronizationContext(new MainLoopSynchronizationContext(this));
            foreach (var action in queue.GetConsumingEnumerable())
            {
                // On the phone an exception on the UI thread ends the app; here it is reported and
                // the loop goes on.
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e);
                }
            }
        }

        private class MainLoopSynchronizationContext : SynchronizationContext
        {
            private readonly MainLoop loop;

            public MainLoopSynchronizationContext(MainLoop loop)
            {
                this.loop = loop;
            }

            public override void Post(SendOrPostCallback d, object state)
            {
                loop.Post(() => d(state));
            }
        }
    }
}
