// The platform's part, as the phone's head project does it: it installs Xamarin.Forms' platform
// services and the phone-side services, runs the main loop, and starts the app at a screen size.
// The tests start the app through these same classes.
using System;
using System.Runtime.ExceptionServices;
using System.Threading;
using PaintCraft.Screens.Paint;
using PaintCraft.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace PaintCraft.Host
{
    public static class Platform
    {
        private static readonly object Gate = new object();
        private static MainLoop loop;
        private static HostDeviceInfo deviceInfo;
        private static BubbleService bubbleService;

        /// <summary>
        /// Installs Device.PlatformServices, Device.Info and the services in DependencyService.
        /// Later calls do nothing.
        /// </summary>
        public static void Init()
        {
            lock (Gate)
            {
                if (loop != null)
                    return;

                loop = new MainLoop();
                deviceInfo = new HostDeviceInfo();
                bubbleService = new BubbleService();

                Device.PlatformServices = new HostPlatformServices(loop);
                Device.Info = deviceInfo;
                Device.SetIdiom(TargetIdiom.Phone);
                Device.SetFlowDirection(FlowDirection.LeftToRight);

                DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
                DependencyService.RegisterSingleton<IBubbleService>(bubbleService);
                DependencyService.RegisterSingleton<IPlatformService>(new PlatformService());
            }
        }

        /// <summary>
        /// Runs the action on the main loop and waits for it; an exception it throws is thrown
        /// here. On the main loop itself the action runs at once.
        /// </summary>
        public static void Run(Action action)
        {
            Init();
            if (loop.IsMainThread)
            {
                action();
                return;
            }

            ExceptionDispatchInfo error = null;
            using (var done = new ManualResetEventSlim())
            {
                loop.Post(() =>
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        error = ExceptionDispatchInfo.Capture(e);
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.Wait();
            }
            error?.Throw();
        }

        /// <summary>
        /// Creates the app on the main loop, shows its MainPage laid out at the screen size and
        /// starts it. The app floats (IBubbleService) once it is minimized to its bar.
        /// </summary>
        public static App Start(double width, double height)
        {
            // The phone always has its documents folder, where the app keeps its designs.
            Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.Create);
            App app = null;
            Run(() =>
            {
                deviceInfo.ScreenSize = new Size(width, height);

                app = new App();
                app.Controller.PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName != nameof(PaintViewModel.IsMinimized))
                        return;
                    bubbleService.IsMinimized = app.Controller.IsMinimized;
                    if (bubbleService.IsMinimized)
                        bubbleService.IsBubbled = true;
                };

                Show(app.MainPage);
                app.MainPage.Layout(new Rectangle(0, 0, width, height));
                app.SendStart();
            });
            return app;
        }

        /// <summary>
        /// What the phone's renderers do for each element they draw: mark it as having a native
        /// view, so Xamarin.Forms measures and lays it out.
        /// </summary>
        private static void Show(Page page)
        {
            Enable(page);
            foreach (Element descendant in page.Descendants())
                Enable(descendant);
            // An added subtree raises DescendantAdded for each of its elements.
            page.DescendantAdded += (sender, e) => Enable(e.Element);
        }

        private static void Enable(Element element)
        {
            if (element is VisualElement visual)
                visual.IsPlatformEnabled = true;
        }
    }
}
