// Stand-in for the phone SDK's controls, input, navigation, data and threading types that the app
// and its XAML name: properties keep their values, nothing is drawn (see README.md).
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Threading;
using System.Windows.Navigation;

namespace System.Windows.Controls
{
    public class Control : FrameworkElement
    {
        internal static Control Focused;

        public bool IsEnabled { get; set; } = true;

        public bool Focus()
        {
            // Always succeeds and only records the control for Phone.TapElsewhere, while the
            // platform's Focus returns false when the control cannot take focus.
            Focused = this;
            return true;
        }
    }

    public class Panel : FrameworkElement
    {
        public List<UIElement> Children { get; } = new List<UIElement>();
    }

    public class Grid : Panel
    {
    }

    public class StackPanel : Panel
    {
    }

    public class ContentControl : Control
    {
        public object Content { get; set; }
    }

    public class Button : ContentControl
    {
        public event RoutedEventHandler Click;

        internal virtual void OnClick()
        {
            Click?.Invoke(this, new RoutedEventArgs());
        }
    }

    public class TextBox : Control
    {
        private string text = "";

        public string Text
        {
            get { return text; }
            set
            {
                text = value;
                Changed("Text");
            }
        }

        /// <summary>
        /// Empty body: no selection is kept, unlike the platform's TextBox, which selects that
        /// range.
        /// </summary>
        public void Select(int start, int length)
        {
        }
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; }
    }

    /// <summary>
    /// Holds the roots that its ItemTemplate loads for ItemsSource, one per item, kept in step
    /// with the source's additions and removals; without a source, the items its markup gives.
    /// </summary>
    public class ItemsControl : Control
    {
        private IEnumerable itemsSource;

        /// <summary>
        /// With ItemsSource set, this holds the loaded template roots rather than the data items
        /// that the platform's ItemsControl holds, so a row's item is read back through its
        /// DataContext.
        /// </summary>
        public List<object> Items { get; } = new List<object>();
        public DataTemplate ItemTemplate { get; set; }

        public IEnumerable ItemsSource
        {
            get { return itemsSource; }
            set
            {
                if (itemsSource is INotifyCollectionChanged old)
                    old.CollectionChanged -= OnItemsSourceChanged;
                itemsSource = value;
                if (value is INotifyCollectionChanged observed)
                    observed.CollectionChanged += OnItemsSourceChanged;
                OnItemsSourceChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        private void OnItemsSourceChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
                Items.Insert(e.NewStartingIndex, Generate(e.NewItems[0]));
            else if (e.Action == NotifyCollectionChangedAction.Remove)
                Items.RemoveAt(e.OldStartingIndex);
            else
            {
                Items.Clear();
                foreach (var item in itemsSource ?? new object[0])
                    Items.Add(Generate(item));
            }
        }

        private object Generate(object item)
        {
            return ItemTemplate == null ? item : XamlReader.LoadTemplate(ItemTemplate, item);
        }
    }

    public class ListBox : ItemsControl
    {
    }

    public class Frame : ContentControl
    {
        public event NavigatedEventHandler Navigated;
        public event NavigationFailedEventHandler NavigationFailed;

        internal void Navigate(Page page, Uri uri)
        {
            Content = page;
            Navigated?.Invoke(this, new NavigationEventArgs(page, uri));
        }
    }

    public class Page : ContentControl
    {
        protected internal virtual void OnNavigatedTo(NavigationEventArgs e)
        {
        }

        protected internal virtual void OnNavigatedFrom(NavigationEventArgs e)
        {
        }
    }
}

namespace System.Windows.Controls.Primitives
{
    public class ToggleButton : Button
    {
        private bool? isChecked = false;

        public bool? IsChecked
        {
            get { return isChecked; }
            set
            {
                isChecked = value;
                Changed("IsChecked");
            }
        }

        internal override void OnClick()
        {
            IsChecked = IsChecked != true;
            base.OnClick();
        }
    }
}

namespace System.Windows.Shapes
{
    public class Rectangle : FrameworkElement
    {
    }

    public class Ellipse : FrameworkElement
    {
    }

    public class Path : FrameworkElement
    {
    }
}

namespace System.Windows.Input
{
    public class MouseEventArgs : RoutedEventArgs
    {
    }

    public class MouseButtonEventArgs : MouseEventArgs
    {
    }

    public delegate void MouseEventHandler(object sender, MouseEventArgs e);

    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);
}

namespace System.Windows.Navigation
{
    public class NavigationEventArgs : EventArgs
    {
        internal NavigationEventArgs(object content, Uri uri)
        {
            Content = content;
            Uri = uri;
        }

        public object Content { get; private set; }
        public Uri Uri { get; private set; }
    }

    public delegate void NavigatedEventHandler(object sender, NavigationEventArgs e);

    public class NavigationFailedEventArgs : EventArgs
    {
    }

    public delegate void NavigationFailedEventHandler(object sender, NavigationFailedEventArgs e);
}

namespace System.Windows.Data
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }
}

namespace System.Windows.Threading
{
    /// <summary>
    /// Ticked only while Microsoft.Phone.Phone.Run runs the UI thread's loop.
    /// </summary>
    public class DispatcherTimer
    {
        private static readonly List<DispatcherTimer> started = new List<DispatcherTimer>();
        private DateTime due;

        public TimeSpan Interval { get; set; }
        public event EventHandler Tick;

        public void Start()
        {
            due = DateTime.UtcNow + Interval;
            if (!started.Contains(this))
                started.Add(this);
        }

        public void Stop()
        {
            started.Remove(this);
        }

        internal static void Run(TimeSpan time)
        {
            var end = DateTime.UtcNow + time;
            while (DateTime.UtcNow < end)
            {
                foreach (var timer in started.ToArray())
                    if (DateTime.UtcNow >= timer.due)
                    {
                        timer.due = DateTime.UtcNow + timer.Interval;
                        timer.Tick?.Invoke(timer, EventArgs.Empty);
                    }
                Thread.Sleep(1);
            }
        }
    }
}
