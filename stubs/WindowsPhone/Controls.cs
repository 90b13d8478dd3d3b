// Stand-in for Silverlight for Windows Phone's controls and storyboards: they hold their values and
// raise their events; nothing is drawn and animated values are not applied.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace System.Windows.Controls
{
    public class Control : FrameworkElement
    {
        public bool IsEnabled { get; set; } = true;
    }

    public class ContentControl : Control
    {
        public object Content { get; set; }

        internal override IEnumerable<UIElement> VisualChildren()
        {
            return Content is UIElement element ? new[] { element } : Enumerable.Empty<UIElement>();
        }
    }

    public class UserControl : Control
    {
        public UIElement Content { get; set; }

        internal override IEnumerable<UIElement> VisualChildren()
        {
            return Content != null ? new[] { Content } : Enumerable.Empty<UIElement>();
        }
    }

    public class UIElementCollection : Collection<UIElement>
    {
        readonly DependencyObject owner;

        internal UIElementCollection(DependencyObject owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// An element that already has a parent is moved here without complaint; Silverlight throws
        /// when an element is added to a second parent.
        /// </summary>
        protected override void InsertItem(int index, UIElement item)
        {
            ((FrameworkElement)item).Parent = owner;
            base.InsertItem(index, item);
        }
    }

    public class Panel : FrameworkElement
    {
        public Panel()
        {
            Children = new UIElementCollection(this);
        }

        public UIElementCollection Children { get; private set; }

        internal override IEnumerable<UIElement> VisualChildren()
        {
            return Children;
        }
    }

    public class Grid : Panel
    {
    }

    public class StackPanel : Panel
    {
    }

    public class Border : FrameworkElement
    {
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; }
    }

    public class ProgressBar : Control
    {
    }

    public class Button : ContentControl
    {
        public event EventHandler<RoutedEventArgs> Click;

        internal void RaiseClick()
        {
            if (Click != null)
                Click(this, new RoutedEventArgs());
        }
    }

    public class RadioButton : ToggleButton
    {
        public string GroupName { get; set; }

        /// <summary>
        /// Checking one radio button clears the others of its group in the same panel.
        /// </summary>
        protected override void OnChecked()
        {
            // Only radio buttons in the same panel with an equal GroupName are cleared; in
            // Silverlight a named group spans the whole page, whatever panel each button is in.
            if (Parent is Panel panel)
            {
                foreach (RadioButton other in panel.Children.OfType<RadioButton>().Where(r => r != this && r.GroupName == GroupName))
                    other.IsChecked = false;
            }
            base.OnChecked();
        }
    }

    public class ItemsControl : Control
    {
        IEnumerable itemsSource;

        /// <summary>
        /// The elements shown: the XAML's own, or one built from ItemTemplate for each source item.
        /// </summary>
        public List<object> Items { get; } = new List<object>();
        public DataTemplate ItemTemplate { get; set; }

        public IEnumerable ItemsSource
        {
            get { return itemsSource; }
            set
            {
                itemsSource = value;
                Items.Clear();
                // Items is filled once, so later changes to an observable source never show, and a
                // null source throws; Silverlight follows INotifyCollectionChanged and empties the
                // list on null.
                foreach (object item in value)
                    Items.Add(ItemTemplate != null ? ItemTemplate.Load(item) : new TextBlock { Text = item.ToString() });
            }
        }

        internal override IEnumerable<UIElement> VisualChildren()
        {
            return Items.OfType<UIElement>();
        }
    }

    public class ListBox : ItemsControl
    {
    }
}

namespace System.Windows.Controls.Primitives
{
    /// <summary>
    /// Raises Checked or Unchecked whenever IsChecked changes, also when code sets it.
    /// </summary>
    public class ToggleButton : ContentControl
    {
        bool? isChecked = false;

        public event EventHandler<RoutedEventArgs> Checked;
        public event EventHandler<RoutedEventArgs> Unchecked;

        public bool? IsChecked
        {
            get { return isChecked; }
            set
            {
                if (isChecked == value)
                    return;
                isChecked = value;
                // Setting null raises Unchecked here; Silverlight raises Indeterminate for a null
                // IsChecked.
                if (value == true)
                    OnChecked();
                else if (Unchecked != null)
                    Unchecked(this, new RoutedEventArgs());
            }
        }

        protected virtual void OnChecked()
        {
            if (Checked != null)
                Checked(this, new RoutedEventArgs());
        }
    }
}

namespace System.Windows.Media.Animation
{
    public enum ClockState { Active, Filling, Stopped }

    /// <summary>
    /// Runs for its Duration on the dispatcher's clock, then raises Completed and holds its end.
    /// </summary>
    public class Storyboard : DependencyObject
    {
        ClockState state = ClockState.Stopped;
        TimeSpan left;
        DispatcherOperation running;

        public TimeSpan Duration { get; set; }
        public event EventHandler Completed;

        internal bool IsPaused
        {
            get { return state == ClockState.Active && running == null; }
        }

        public void Begin()
        {
            Stop();
            state = ClockState.Active;
            left = Duration;
            Run();
        }

        public void Pause()
        {
            if (running != null)
            {
                left = running.Due - Dispatcher.Now;
                Dispatcher.Cancel(running);
                running = null;
            }
        }

        public void Resume()
        {
            if (IsPaused)
                Run();
        }

        public void Stop()
        {
            if (running != null)
                Dispatcher.Cancel(running);
            running = null;
            state = ClockState.Stopped;
        }

        public ClockState GetCurrentState()
        {
            return state;
        }

        void Run()
        {
            running = Dispatcher.Schedule(left, () =>
            {
                running = null;
                state = ClockState.Filling;
                if (Completed != null)
                    Completed(this, EventArgs.Empty);
            });
        }
    }
}
