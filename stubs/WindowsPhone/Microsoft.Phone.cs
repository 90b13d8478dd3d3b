// Stand-in for the Windows Phone SDK (Microsoft.Phone: pages, frame, shell, scheduler, tasks), the
// Windows Phone Toolkit's controls and the Bing map control. Called members only; the shell and the
// tasks write what the phone would show.
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Navigation;
using System.Xml.Linq;
using WindowsPhone;

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationPage : UserControl
    {
        public NavigationService NavigationService { get; internal set; }
        public NavigationContext NavigationContext { get; internal set; }

        protected internal virtual void OnNavigatedTo(NavigationEventArgs e)
        {
        }

        protected internal virtual void OnNavigatedFrom(NavigationEventArgs e)
        {
        }
    }

    /// <summary>
    /// Shows one page at a time; a page's address names its view, whose x:Class is the page.
    /// </summary>
    public class PhoneApplicationFrame : ContentControl
    {
        readonly Stack<PhoneApplicationPage> backStack = new Stack<PhoneApplicationPage>();

        public PhoneApplicationFrame()
        {
            Current = this;
        }

        /// <summary>
        /// The frame that the app made, which the phone navigates.
        /// </summary>
        internal static PhoneApplicationFrame Current { get; private set; }

        public event EventHandler<NavigationEventArgs> Navigated;
        public event EventHandler<NavigationFailedEventArgs> NavigationFailed;

        public bool CanGoBack
        {
            get { return backStack.Count > 0; }
        }

        /// <summary>
        /// The page is built and shown before Navigate returns; on the phone navigation is
        /// asynchronous and OnNavigatedTo comes later from the dispatcher. A failed load always
        /// rethrows after NavigationFailed, even if a handler took care of it.
        /// </summary>
        public bool Navigate(Uri source)
        {
            PhoneApplicationPage page;
            string[] parts = source.OriginalString.Split(new[] { '?' }, 2);
            try
            {
                Assembly app = Application.Current.GetType().Assembly;
                XElement view = XamlLoader.Read(new Uri("/" + app.GetName().Name + ";component/" + parts[0].TrimStart('/'), UriKind.Relative));
                page = (PhoneApplicationPage)Activator.CreateInstance(app.GetType(view.Attribute(XamlLoader.X + "Class").Value, true));
            }
            catch (Exception exception)
            {
                if (NavigationFailed != null)
                    NavigationFailed(this, new NavigationFailedEventArgs(exception));
                throw;
            }
            page.NavigationContext = new NavigationContext(parts.Length > 1 ? parts[1] : string.Empty);
            if (Content is PhoneApplicationPage shown)
                backStack.Push(shown);
            Show(page, NavigationMode.New);
            return true;
        }

        public void GoBack()
        {
            Show(backStack.Pop(), NavigationMode.Back);
        }

        /// <summary>
        /// As on the phone: the page left hears OnNavigatedFrom, the new one OnNavigatedTo, then Loaded.
        /// </summary>
        void Show(PhoneApplicationPage page, NavigationMode mode)
        {
            var e = new NavigationEventArgs(mode);
            if (Content is PhoneApplicationPage left)
                left.OnNavigatedFrom(e);
            Content = page;
            page.NavigationService = new NavigationService(this);
            page.OnNavigatedTo(e);
            if (Navigated != null)
                Navigated(this, e);
            page.RaiseLoaded();
        }
    }

    public class TransitionFrame : PhoneApplicationFrame
    {
    }

    public class Panorama : ItemsControl
    {
    }

    public class PanoramaItem : ContentControl
    {
        public object Header { get; set; }
    }

    public class Pivot : ItemsControl
    {
        public object Title { get; set; }
    }

    public class PivotItem : ContentControl
    {
        public object Header { get; set; }
    }

    public class ToggleSwitch : ToggleButton
    {
        public object Header { get; set; }
    }

    public class MenuItem : Control
    {
        public object Header { get; set; }
        public event EventHandler<RoutedEventArgs> Click;

        internal void RaiseClick()
        {
            if (Click != null)
                Click(this, new RoutedEventArgs());
        }
    }

    public class ContextMenu : ItemsControl
    {
        bool isOpen;

        public event EventHandler<RoutedEventArgs> Opened;
        public event EventHandler<RoutedEventArgs> Closed;

        public bool IsOpen
        {
            get { return isOpen; }
            set
            {
                if (isOpen == value)
                    return;
                isOpen = value;
                EventHandler<RoutedEventArgs> handler = value ? Opened : Closed;
                if (handler != null)
                    handler(this, new RoutedEventArgs());
            }
        }
    }

    public static class ContextMenuService
    {
        static readonly ConditionalWeakTable<DependencyObject, ContextMenu> menus = new ConditionalWeakTable<DependencyObject, ContextMenu>();

        public static ContextMenu GetContextMenu(DependencyObject element)
        {
            ContextMenu menu;
            menus.TryGetValue(element, out menu);
            return menu;
        }

        public static void SetContextMenu(DependencyObject element, ContextMenu value)
        {
            menus.AddOrUpdate(element, value);
        }
    }
}

namespace Microsoft.Phone.Controls.Maps
{
    public class Map : Control
    {
        public Map()
        {
            Children = new UIElementCollection(this);
        }

        public GeoCoordinate Center { get; set; }
        public MapMode Mode { get; set; } = new RoadMode();
        public CultureInfo Culture { get; set; }
        public UIElementCollection Children { get; private set; }

        internal override IEnumerable<UIElement> VisualChildren()
        {
            return Children;
        }
    }

    public abstract class MapMode
    {
    }

    public class RoadMode : MapMode
    {
    }

    public class AerialMode : MapMode
    {
        /// <summary>
        /// The labels argument is ignored, so nothing tells a labelled aerial map from an
        /// unlabelled one; the Bing map control draws labels on the imagery when it is true.
        /// </summary>
        public AerialMode(bool labels)
        {
        }
    }

    public class MapItemsControl : ItemsControl
    {
    }

    public class Pushpin : ContentControl
    {
        public GeoCoordinate Location { get; set; }
    }
}

namespace Microsoft.Phone.Shell
{
    public enum IdleDetectionMode { Enabled, Disabled }

    public class LaunchingEventArgs : EventArgs
    {
    }

    public class ActivatedEventArgs : EventArgs
    {
    }

    public class DeactivatedEventArgs : EventArgs
    {
    }

    public class ClosingEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Becomes the current service when App.xaml lists it; the phone raises its lifetime events.
    /// </summary>
    public class PhoneApplicationService
    {
        public PhoneApplicationService()
        {
            Current = this;
        }

        public static PhoneApplicationService Current { get; private set; }
        public IdleDetectionMode UserIdleDetectionMode { get; set; }
        public event EventHandler<LaunchingEventArgs> Launching;
        /// <summary>
        /// Activated and Deactivated are never raised by this stub; on a phone they come when the
        /// app leaves the foreground and returns to it.
        /// </summary>
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;
        public event EventHandler<ClosingEventArgs> Closing;

        internal void RaiseLaunching()
        {
            if (Launching != null)
                Launching(this, new LaunchingEventArgs());
        }

        internal void RaiseClosing()
        {
            if (Closing != null)
                Closing(this, new ClosingEventArgs());
        }
    }

    public class ShellToast
    {
        public string Title { get; set; }
        public string Content { get; set; }

        /// <summary>
        /// Every toast is printed; a phone displays a toast only while the app is not in the
        /// foreground, so a toast shown by the running app is not seen.
        /// </summary>
        public void Show()
        {
            Console.WriteLine("[toast] " + Title + " " + Content);
        }
    }
}

namespace Microsoft.Phone.Scheduler
{
    public abstract class ScheduledAction
    {
        protected ScheduledAction(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
        public string Description { get; set; }
        public bool IsScheduled { get; internal set; }
    }

    public abstract class ScheduledTask : ScheduledAction
    {
        protected ScheduledTask(string name) : base(name)
        {
        }
    }

    public class PeriodicTask : ScheduledTask
    {
        public PeriodicTask(string name) : base(name)
        {
        }
    }

    /// <summary>
    /// The app's periodic tasks, by name and description, kept in its storage folder.
    /// </summary>
    public static class ScheduledActionService
    {
        static string FilePath
        {
            get { return Path.Combine(PhoneDevice.StorageFolder, "ScheduledActions.json"); }
        }

        public static ScheduledAction Find(string name)
        {
            string description;
            return Load().TryGetValue(name, out description) ? Scheduled(name, description) : null;
        }

        public static void Add(ScheduledAction action)
        {
            Dictionary<string, string> actions = Load();
            if (actions.ContainsKey(action.Name))
                throw new InvalidOperationException("The task " + action.Name + " is already scheduled.");
            actions[action.Name] = action.Description;
            Save(actions);
            action.IsScheduled = true;
        }

        public static void Remove(string name)
        {
            Dictionary<string, string> actions = Load();
            if (!actions.Remove(name))
                throw new InvalidOperationException("No task is named " + name + ".");
            Save(actions);
        }

        /// <summary>
        /// Every scheduled task, for the phone to run its agent.
        /// </summary>
        internal static IEnumerable<ScheduledTask> All()
        {
            return Load().Select(a => Scheduled(a.Key, a.Value)).ToList();
        }

        static PeriodicTask Scheduled(string name, string description)
        {
            // Every action comes back as a PeriodicTask, whatever type was added; the SDK returns
            // the kind of task that was scheduled.
            return new PeriodicTask(name) { Description = description, IsScheduled = true };
        }

        static Dictionary<string, string> Load()
        {
            return File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>();
        }

        static void Save(Dictionary<string, string> actions)
        {
            Directory.CreateDirectory(PhoneDevice.StorageFolder);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(actions));
        }
    }

    public abstract class BackgroundAgent
    {
        /// <summary>
        /// True once the agent has told the phone that this run is over.
        /// </summary>
        internal bool IsComplete { get; private set; }

        protected void NotifyComplete()
        {
            IsComplete = true;
        }
    }

    public abstract class ScheduledTaskAgent : BackgroundAgent
    {
        protected internal abstract void OnInvoke(ScheduledTask task);
    }
}

namespace Microsoft.Phone.Tasks
{
    public class MarketplaceReviewTask
    {
        public void Show()
        {
            Console.WriteLine("[review] the store's review page of this app");
        }
    }

    public class ShareLinkTask
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public Uri LinkUri { get; set; }

        public void Show()
        {
            Console.WriteLine("[share] " + Title + " | " + Message + " | " + LinkUri);
        }
    }
}
