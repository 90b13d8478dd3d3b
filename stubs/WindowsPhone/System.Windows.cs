// Stand-in for Silverlight for Windows Phone's System.Windows: elements, the application, the
// dispatcher, navigation and message boxes. It is no renderer: nothing is drawn.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml.Linq;

namespace System.Windows
{
    public enum Visibility { Visible, Collapsed }

    public class RoutedEventArgs : EventArgs
    {
    }

    public class DependencyObject
    {
        public Dispatcher Dispatcher
        {
            get { return Deployment.Current.Dispatcher; }
        }
    }

    public class UIElement : DependencyObject
    {
        public Visibility Visibility { get; set; }
        public double Opacity { get; set; } = 1;
        public event EventHandler<GestureEventArgs> Tap;

        internal void RaiseTap()
        {
            if (Tap != null)
                Tap(this, new GestureEventArgs());
        }

        /// <summary>
        /// What the element holds on the screen, for the phone's host to walk.
        /// </summary>
        internal virtual IEnumerable<UIElement> VisualChildren()
        {
            return Enumerable.Empty<UIElement>();
        }
    }

    public class FrameworkElement : UIElement
    {
        /// <summary>
        /// The names that this element's XAML gave, when it is the root of a view.
        /// </summary>
        internal readonly Dictionary<string, object> Names = new Dictionary<string, object>();

        public string Name { get; set; }
        public object Tag { get; set; }
        public object DataContext { get; set; }
        public DependencyObject Parent { get; internal set; }
        public ResourceDictionary Resources { get; } = new ResourceDictionary();
        public event EventHandler<RoutedEventArgs> Loaded;

        public object FindName(string name)
        {
            object found;
            Names.TryGetValue(name, out found);
            return found;
        }

        internal void RaiseLoaded()
        {
            if (Loaded != null)
                Loaded(this, new RoutedEventArgs());
        }
    }

    public class ResourceDictionary : Dictionary<object, object>
    {
    }

    public class DataTemplate
    {
        internal XElement Content;
        internal object Component;

        /// <summary>
        /// Builds the template's elements for one item, bound to it.
        /// </summary>
        internal FrameworkElement Load(object item)
        {
            return XamlLoader.Template(this, item);
        }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception exception)
        {
            ExceptionObject = exception;
        }

        public Exception ExceptionObject { get; private set; }
        public bool Handled { get; set; }
    }

    public class Application
    {
        public Application()
        {
            Current = this;
        }

        public static Application Current { get; private set; }
        public ResourceDictionary Resources { get; } = new ResourceDictionary();
        public IList ApplicationLifetimeObjects { get; } = new List<object>();
        public UIElement RootVisual { get; set; }
        public SilverlightHost Host { get; } = new SilverlightHost();
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            XamlLoader.Load(component, resourceLocator);
        }

        /// <summary>
        /// Hands an exception that nothing caught to the app; false when the app leaves it unhandled.
        /// </summary>
        internal bool RaiseUnhandledException(Exception exception)
        {
            var e = new ApplicationUnhandledExceptionEventArgs(exception);
            if (UnhandledException != null)
                UnhandledException(this, e);
            return e.Handled;
        }
    }

    public class SilverlightHost
    {
        public Settings Settings { get; } = new Settings();
    }

    public class Settings
    {
        public bool EnableFrameRateCounter { get; set; }
    }

    public class Deployment
    {
        public static Deployment Current { get; internal set; } = new Deployment();
        public Dispatcher Dispatcher { get; } = new Dispatcher();
    }

    public enum MessageBoxButton { OK, OKCancel }

    public enum MessageBoxResult { None, OK, Cancel }

    /// <summary>
    /// Writes the message; with OK and Cancel, the answer is the next line of standard input.
    /// </summary>
    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText)
        {
            return Show(messageBoxText, string.Empty, MessageBoxButton.OK);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            if (button == MessageBoxButton.OK)
            {
                Console.WriteLine("[message] " + caption + messageBoxText);
                return MessageBoxResult.OK;
            }
            Console.WriteLine("[message] " + caption + messageBoxText + " (ok/cancel)");
            string answer = Console.ReadLine();
            return "ok".Equals(answer?.Trim(), StringComparison.OrdinalIgnoreCase) ? MessageBoxResult.OK : MessageBoxResult.Cancel;
        }
    }
}

namespace System.Windows.Input
{
    public class GestureEventArgs : RoutedEventArgs
    {
    }
}

namespace System.Windows.Documents
{
    // The views' code names this namespace in a using directive; nothing in it is called.
    internal static class Placeholder
    {
    }
}

namespace System.Windows.Ink
{
    // The controls' code names this namespace in a using directive; nothing in it is called.
    internal static class Placeholder
    {
    }
}

namespace System.Windows.Threading
{
    public class DispatcherOperation
    {
        internal TimeSpan Due;
        internal long Order;
        internal Action Action;
    }

    /// <summary>
    /// One queue of actions, each due at a time on a clock that only the phone moves on.
    /// </summary>
    public class Dispatcher
    {
        readonly List<DispatcherOperation> queue = new List<DispatcherOperation>();
        long queued;

        internal TimeSpan Now { get; private set; }

        public DispatcherOperation BeginInvoke(Action a)
        {
            return Schedule(TimeSpan.Zero, a);
        }

        internal DispatcherOperation Schedule(TimeSpan delay, Action a)
        {
            var operation = new DispatcherOperation { Due = Now + delay, Order = queued++, Action = a };
            queue.Add(operation);
            return operation;
        }

        internal void Cancel(DispatcherOperation operation)
        {
            queue.Remove(operation);
        }

        /// <summary>
        /// Moves the clock on by elapsed, running every action that falls due on the way, in order.
        /// </summary>
        internal void Pump(TimeSpan elapsed)
        {
            TimeSpan end = Now + elapsed;
            DispatcherOperation next;
            while ((next = queue.Where(o => o.Due <= end).OrderBy(o => o.Due).ThenBy(o => o.Order).FirstOrDefault()) != null)
            {
                queue.Remove(next);
                if (next.Due > Now)
                    Now = next.Due;
                next.Action();
            }
            Now = end;
        }
    }
}

namespace System.Windows.Navigation
{
    public enum NavigationMode { New, Back }

    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(NavigationMode mode)
        {
            NavigationMode = mode;
        }

        public NavigationMode NavigationMode { get; private set; }
    }

    public class NavigationFailedEventArgs : EventArgs
    {
        public NavigationFailedEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; private set; }
    }

    public class NavigationService
    {
        readonly Microsoft.Phone.Controls.PhoneApplicationFrame frame;

        internal NavigationService(Microsoft.Phone.Controls.PhoneApplicationFrame frame)
        {
            this.frame = frame;
        }

        public bool Navigate(Uri source)
        {
            return frame.Navigate(source);
        }
    }

    public class NavigationContext
    {
        /// <summary>
        /// The values after the '?' of the page's address.
        /// </summary>
        internal NavigationContext(string query)
        {
            foreach (string pair in query.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = pair.Split(new[] { '=' }, 2);
                QueryString[Uri.UnescapeDataString(parts[0])] = parts.Length > 1 ? Uri.UnescapeDataString(parts[1]) : string.Empty;
            }
        }

        public IDictionary<string, string> QueryString { get; } = new Dictionary<string, string>();
    }
}
