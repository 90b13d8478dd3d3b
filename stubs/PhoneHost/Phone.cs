// Stand-in for the phone that runs the app: it starts the app from its manifests, takes touches as
// typed lines, runs the background agent when asked, and prints what the screen shows.
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Controls.Maps;
using Microsoft.Phone.Scheduler;
using Microsoft.Phone.Shell;
using WindowsPhone;

namespace PhoneHost
{
    public class Phone
    {
        /// <summary>
        /// The time that passes on the phone with each typed line.
        /// </summary>
        static readonly TimeSpan Tick = TimeSpan.FromSeconds(1);

        Application app;
        XElement agent;
        ContextMenu openMenu;

        /// <param name="storageFolder">The app's isolated storage; null keeps the phone's own.</param>
        public Phone(string storageFolder)
        {
            if (storageFolder != null)
                PhoneDevice.StorageFolder = storageFolder;
            PhoneDevice.GpsOn = true;
            PhoneDevice.Fix = null;
            Deployment.Current = new Deployment();
        }

        static PhoneApplicationFrame Frame
        {
            get { return PhoneApplicationFrame.Current; }
        }

        /// <summary>
        /// Creates the app that AppManifest.xml names, raises Launching and shows the default page of
        /// WMAppManifest.xml.
        /// </summary>
        public void Start()
        {
            string folder = Path.Combine(AppContext.BaseDirectory, "Properties");
            XElement entry = XElement.Load(Path.Combine(folder, "AppManifest.xml"));
            XElement manifest = XElement.Load(Path.Combine(folder, "WMAppManifest.xml"));
            agent = manifest.Descendants("BackgroundServiceAgent").Single();
            app = (Application)Activator.CreateInstance(Type.GetType(entry.Attribute("EntryPointType").Value + ", " + entry.Attribute("EntryPointAssembly").Value, true));
            PhoneApplicationService.Current.RaiseLaunching();
            Frame.Navigate(new Uri("/" + manifest.Descendants("DefaultTask").Single().Attribute("NavigationPage").Value, UriKind.Relative));
            Deployment.Current.Dispatcher.Pump(Tick);
            Show();
        }

        /// <summary>
        /// Carries out one typed line, lets a tick pass and shows the screen; false once the app closed.
        /// </summary>
        public bool Do(string line)
        {
            string[] words = line.Trim().Split(new[] { ' ' }, 2);
            string argument = words.Length > 1 ? words[1].Trim() : string.Empty;
            try
            {
                // The open menu closes at any other touch.
                if (openMenu != null && words[0] != "menu")
                    CloseMenu();
                switch (words[0])
                {
                    case "tap":
                        Tap(argument);
                        break;
                    case "hold":
                        Hold(argument);
                        break;
                    case "menu":
                        Menu(argument);
                        break;
                    case "check":
                    case "uncheck":
                        Check(argument, words[0] == "check");
                        break;
                    case "back":
                        if (!Frame.CanGoBack)
                            return Close();
                        Frame.GoBack();
                        break;
                    case "gps":
                        Gps(argument);
                        break;
                    case "agent":
                        RunAgent();
                        break;
                    case "quit":
                        return Close();
                    case "":
                        break;
                    default:
                        Console.WriteLine("commands: tap, hold, menu, check, uncheck, back, gps, agent, quit");
                        break;
                }
                // Time passes on this phone only here, one second for each typed line, so timers,
                // GPS answers and storyboards move only as lines are typed; on a real phone they
                // run on the wall clock.
                Deployment.Current.Dispatcher.Pump(Tick);
            }
            catch (Exception exception)
            {
                if (!app.RaiseUnhandledException(exception))
                {
                    Console.WriteLine("[closed] " + exception);
                    return false;
                }
            }
            Show();
            return true;
        }

        bool Close()
        {
            PhoneApplicationService.Current.RaiseClosing();
            Console.WriteLine("[closed]");
            return false;
        }

        void Tap(string text)
        {
            var found = Find(text);
            if (found.Element == null || !found.Enabled)
                return;
            if (found.Element is Button button)
                button.RaiseClick();
            else if (found.Element is ToggleButton toggle)
                toggle.IsChecked = toggle is RadioButton || toggle.IsChecked != true;
            else
                found.Element.RaiseTap();
        }

        void Check(string text, bool on)
        {
            var found = Find(text);
            if (found.Element is ToggleButton toggle && found.Enabled)
                toggle.IsChecked = on;
        }

        void Hold(string text)
        {
            var found = Find(text);
            if (found.Element == null || !found.Enabled)
                return;
            openMenu = ContextMenuService.GetContextMenu(found.Element);
            if (openMenu != null)
                openMenu.IsOpen = true;
        }

        void Menu(string header)
        {
            MenuItem item = openMenu?.Items.OfType<MenuItem>().FirstOrDefault(m => (string)m.Header == header);
            if (openMenu != null)
                CloseMenu();
            if (item != null)
                item.RaiseClick();
            else
                Console.WriteLine("(no menu item " + header + ")");
        }

        void CloseMenu()
        {
            openMenu.IsOpen = false;
            openMenu = null;
        }

        /// <summary>
        /// gps LATITUDE LONGITUDE, gps off (location turned off) or gps none (no fix).
        /// </summary>
        void Gps(string setting)
        {
            string[] values = setting.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            PhoneDevice.GpsOn = setting != "off";
            PhoneDevice.Fix = values.Length == 2
                ? new GeoCoordinate(double.Parse(values[0], CultureInfo.InvariantCulture), double.Parse(values[1], CultureInfo.InvariantCulture))
                : null;
        }

        /// <summary>
        /// Runs the manifest's agent once for each scheduled task, until it calls NotifyComplete or the
        /// phone's patience runs out.
        /// </summary>
        void RunAgent()
        {
            List<ScheduledTask> tasks = ScheduledActionService.All().ToList();
            if (tasks.Count == 0)
                Console.WriteLine("[agent] no task is scheduled");
            foreach (ScheduledTask task in tasks)
            {
                var instance = (ScheduledTaskAgent)Activator.CreateInstance(Type.GetType(agent.Attribute("Type").Value + ", " + agent.Attribute("Source").Value, true));
                instance.OnInvoke(task);
                // The agent runs only when the agent command is typed and is allowed 25 ticks,
                // about 25 seconds; a real phone starts periodic agents itself, on its own
                // schedule.
                for (int i = 0; i < 25 && !instance.IsComplete; i++)
                    Deployment.Current.Dispatcher.Pump(Tick);
                Console.WriteLine("[agent] " + task.Name + (instance.IsComplete ? " completed" : " ended without NotifyComplete"));
            }
        }

        /// <summary>
        /// The first element on the screen whose name or shown text is text.
        /// </summary>
        (UIElement Element, int Depth, bool Enabled) Find(string text)
        {
            var found = Elements((UIElement)Frame.Content, 0, true).FirstOrDefault(e => ((FrameworkElement)e.Element).Name == text || Shown(e.Element) == text);
            if (found.Element == null)
                Console.WriteLine("(nothing on the screen is " + text + ")");
            else if (!found.Enabled)
                Console.WriteLine("(" + text + " is disabled)");
            return found;
        }

        /// <summary>
        /// The visible elements in screen order, with their depth and whether they take touches; a
        /// control inside the page counts as one element.
        /// </summary>
        static IEnumerable<(UIElement Element, int Depth, bool Enabled)> Elements(UIElement element, int depth, bool enabled)
        {
            if (element.Visibility == Visibility.Collapsed)
                yield break;
            enabled &= !(element is Control control) || control.IsEnabled;
            yield return (element, depth, enabled);
            if (element is UserControl && element != Frame.Content)
                yield break;
            foreach (UIElement child in element.VisualChildren())
            {
                foreach (var item in Elements(child, depth + 1, enabled))
                    yield return item;
            }
        }

        void Show()
        {
            Console.WriteLine("== " + Frame.Content.GetType().Name + " ==");
            foreach (var e in Elements((UIElement)Frame.Content, 0, true))
            {
                string label = Label(e.Element);
                if (label != null)
                    Console.WriteLine(new string(' ', 2 * e.Depth) + label);
            }
            if (openMenu != null)
                Console.WriteLine("menu: " + string.Join(", ", openMenu.Items.OfType<MenuItem>().Select(m => m.Header)));
        }

        static string Label(UIElement element)
        {
            var parts = new List<string>();
            string name = ((FrameworkElement)element).Name;
            string shown = Shown(element);
            if (!string.IsNullOrEmpty(name))
                parts.Add(name);
            if (shown != null)
                parts.Add("\"" + shown + "\"");
            if (element is ToggleButton toggle)
                parts.Add(toggle.IsChecked == true ? "[on]" : "[off]");
            if (element is Control control && !control.IsEnabled)
                parts.Add("[disabled]");
            if (element is Map map)
                parts.Add("[" + map.Mode.GetType().Name + ", centre " + map.Center + "]");
            if (element is Pushpin pin)
                parts.Add("[at " + pin.Location + "]");
            if (element is UserControl && element != Frame.Content)
                parts.Add(Lit(element));
            return parts.Count > 0 ? string.Join(" ", parts) : null;
        }

        static string Shown(UIElement element)
        {
            switch (element)
            {
                case TextBlock text:
                    return text.Text;
                case ToggleSwitch toggle:
                    return toggle.Header as string;
                case PanoramaItem item:
                    return item.Header as string;
                case PivotItem item:
                    return item.Header as string;
                case Pivot pivot:
                    return pivot.Title as string;
                case ContentControl content:
                    return content.Content as string;
                default:
                    return null;
            }
        }

        /// <summary>
        /// The controls within control whose storyboard runs: the lit steps of the board's walk.
        /// </summary>
        static string Lit(UIElement control)
        {
            var lit = Within(control).OfType<UserControl>()
                .SelectMany(step => step.Resources.Values.OfType<Storyboard>()
                    .Where(story => story.GetCurrentState() == ClockState.Active)
                    .Select(story => step.Name + (story.IsPaused ? " (paused)" : string.Empty)))
                .ToList();
            return "[lit: " + (lit.Count > 0 ? string.Join(", ", lit) : "none") + "]";
        }

        static IEnumerable<UIElement> Within(UIElement element)
        {
            return element.VisualChildren().SelectMany(child => new[] { child }.Concat(Within(child)));
        }
    }
}
