// The platform's part: Xamarin.Forms' Device.PlatformServices as the phone's platform provides
// them. The main thread is the MainLoop; there are no native views, so a view's native size is a
// plain estimate from its text and font size.
// The app shows no images from the web and calls no Device.OpenUri, so their members throw.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace PaintCraft.Host
{
    public class HostPlatformServices : IPlatformServices
    {
        private readonly MainLoop loop;

        public HostPlatformServices(MainLoop loop)
        {
            this.loop = loop;
        }

        public bool IsInvokeRequired => !loop.IsMainThread;

        /// <summary>
        /// Always Light here, where a real platform reports the system's current theme.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action)
        {
            loop.Post(action);
        }

        public Ticker CreateTicker()
        {
            return new HostTicker(loop);
        }

        public Assembly[] GetAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies();
        }

        public string GetHash(string input)
        {
            return GetMD5Hash(input);
        }

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
            {
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
            }
        }

        /// <summary>The phone's default font size; the app names no other size.</summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            // Every NamedSize gives 14 here, where Xamarin.Forms on Android gives Micro, Small,
            // Medium and Large each a size of its own.
            return 14;
        }

        public Color GetNamedColor(string name)
        {
            return Color.Default;
        }

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            // Throws, where the platform would fetch the stream from the web.
            throw new NotSupportedException();
        }

        public IIsolatedStorageFile GetUserStoreForApplication()
        {
            throw new NotSupportedException();
        }

        public void OpenUriAction(Uri uri)
        {
            throw new NotSupportedException();
        }

        /// <summary>Runs the callback on the main loop after each interval until it returns false.</summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Task.Delay(interval).ContinueWith(_ => loop.Post(() =>
            {
                if (callback())
                    StartTimer(interval, callback);
            }));
        }

        public void QuitApplication()
        {
            Environment.Exit(0);
        }

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            switch (view)
            {
                case Label label:
                    {
                        string text = label.FormattedText?.ToString() ?? label.Text;
                        bool wrap = label.LineBreakMode == LineBreakMode.WordWrap || label.LineBreakMode == LineBreakMode.CharacterWrap;
                        return Pad(MeasureText(text, label.FontSize, widthConstraint - label.Padding.HorizontalThickness, wrap), label.Padding);
                    }
                case Button button:
                    {
                        Size size = MeasureText(button.Text, button.FontSize, double.PositiveInfinity, false);
                        return new SizeRequest(new Size(size.Width + 32, Math.Max(size.Height + 16, 40)));
                    }
                case Entry entry:
                    {
                        Size size = MeasureText(string.IsNullOrEmpty(entry.Text) ? entry.Placeholder : entry.Text, entry.FontSize, double.PositiveInfinity, false);
                        return new SizeRequest(new Size(size.Width + 16, Math.Max(size.Height + 16, 40)));
                    }
                case RadioButton radio:
                    {
                        Size size = MeasureText(radio.Content?.ToString(), radio.FontSize, double.PositiveInfinity, false);
                        return new SizeRequest(new Size(size.Width + 40, Math.Max(size.Height, 32)));
                    }
                case ImageButton imageButton:
                    return Pad(imageButton.Source == null ? Size.Zero : new Size(24, 24), imageButton.Padding);
                case Image image:
                    return new SizeRequest(image.Source == null ? Size.Zero : new Size(24, 24));
                case ProgressBar _:
                    return new SizeRequest(new Size(Fill(widthConstraint, 100), 4));
                case Slider _:
                    return new SizeRequest(new Size(Fill(widthConstraint, 100), 40));
                default:
                    // A plain native view takes the room it is given.
                    return new SizeRequest(new Size(Fill(widthConstraint, 0), Fill(heightConstraint, 0)));
            }
        }

        private static double Fill(double constraint, double otherwise)
        {
            return double.IsInfinity(constraint) || double.IsNaN(constraint) ? otherwise : Math.Max(0, constraint);
        }

        private static SizeRequest Pad(Size size, Thickness padding)
        {
            return new SizeRequest(new Size(size.Width + padding.HorizontalThickness, size.Height + padding.VerticalThickness));
        }

        /// <summary>Each character about half the font size wide, each line 1.2 font sizes high.</summary>
        private static Size MeasureText(string text, double fontSize, double widthConstraint, bool wrap)
        {
            if (string.IsNullOrEmpty(text))
                return Size.Zero;

            double width = 0;
            int lines = 0;
            foreach (string line in text.Split('\n'))
            {
                double lineWidth = line.Length * fontSize * 0.55;
                if (wrap && widthConstraint > 0 && !double.IsInfinity(widthConstraint) && lineWidth > widthConstraint)
                {
                    lines += (int)Math.Ceiling(lineWidth / widthConstraint);
                    lineWidth = widthConstraint;
                }
                else
                {
                    lines++;
                }
                width = Math.Max(width, lineWidth);
            }
            return new Size(Math.Ceiling(width), Math.Ceiling(lines * fontSize * 1.2));
        }
    }
}
