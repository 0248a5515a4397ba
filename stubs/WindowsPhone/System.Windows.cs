// Stand-in for the phone SDK's System.Windows types that the app names: plain behaviour only,
// nothing is drawn or laid out (see README.md).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Xml.Linq;

namespace System.Windows
{
    public class Application
    {
        public Application()
        {
            Current = this;
            Host = new SilverlightHost();
            ApplicationLifetimeObjects = new List<object>();
        }

        public static Application Current { get; private set; }
        public UIElement RootVisual { get; set; }
        public SilverlightHost Host { get; private set; }
        public IList ApplicationLifetimeObjects { get; private set; }
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            XamlReader.LoadComponent(component, resourceLocator);
        }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
    }

    public interface IApplicationService
    {
        void StartService(ApplicationServiceContext context);
        void StopService();
    }

    public class ApplicationServiceContext
    {
    }

    public class DependencyObject
    {
    }

    public enum Visibility
    {
        Visible,
        Collapsed
    }

    public class RoutedEventArgs : EventArgs
    {
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class UIElement : DependencyObject
    {
        public Visibility Visibility { get; set; }
        public double Opacity { get; set; } = 1.0;

        public event Input.MouseButtonEventHandler MouseLeftButtonDown;
        public event Input.MouseButtonEventHandler MouseLeftButtonUp;
        public event Input.MouseEventHandler MouseEnter;
        public event Input.MouseEventHandler MouseLeave;
        public event RoutedEventHandler LostFocus;

        public bool CaptureMouse()
        {
            // Captures nothing and always reports success.
            return true;
        }

        // The touches of Microsoft.Phone.Phone raise these.
        internal void OnMouseLeftButtonDown() { MouseLeftButtonDown?.Invoke(this, new Input.MouseButtonEventArgs()); }
        internal void OnMouseLeftButtonUp() { MouseLeftButtonUp?.Invoke(this, new Input.MouseButtonEventArgs()); }
        internal void OnMouseEnter() { MouseEnter?.Invoke(this, new Input.MouseEventArgs()); }
        internal void OnMouseLeave() { MouseLeave?.Invoke(this, new Input.MouseEventArgs()); }
        internal void OnLostFocus() { LostFocus?.Invoke(this, new RoutedEventArgs()); }
    }

    public class FrameworkElement : UIElement
    {
        private object dataContext;
        internal FrameworkElement Parent;
        internal Dictionary<string, object> NameScope;
        internal readonly List<FrameworkElement> LogicalChildren = new List<FrameworkElement>();
        internal readonly List<Binding> Bindings = new List<Binding>();

        public object Tag { get; set; }

        /// <summary>
        /// Setting it looks up again the source of every binding below this element.
        /// </summary>
        public object DataContext
        {
            get { return dataContext; }
            set
            {
                dataContext = value;
                Refresh();
            }
        }

        public event RoutedEventHandler Loaded;

        public object FindName(string name)
        {
            object found = null;
            NameScope?.TryGetValue(name, out found);
            return found;
        }

        internal void OnLoaded() { Loaded?.Invoke(this, new RoutedEventArgs()); }

        internal void Refresh()
        {
            foreach (var binding in Bindings)
                binding.Attach();
            foreach (var child in LogicalChildren)
                child.Refresh();
        }

        /// <summary>
        /// Called by a property that the user changes; TwoWay bindings write it back to their source.
        /// </summary>
        internal void Changed(string property)
        {
            foreach (var binding in Bindings)
                if (binding.TwoWay && binding.Property.Name == property)
                    binding.WriteBack();
        }
    }

    public static class VisualStateManager
    {
        public static bool GoToState(Control control, string stateName, bool useTransitions)
        {
            // Changes no state and returns true even for a state name the platform would not find,
            // where it returns false.
            return true;
        }
    }

    public enum MessageBoxButton
    {
        OK,
        OKCancel
    }

    public enum MessageBoxResult
    {
        None,
        OK,
        Cancel
    }

    public static class MessageBox
    {
        /// <summary>
        /// Prints caption and text, then reads the user's answer as a line of standard input:
        /// "ok" is OK; anything else, or no input, is Cancel.
        /// </summary>
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            // The button argument is ignored, so even an OK-only box can return Cancel here.
            Console.WriteLine(caption + " " + messageBoxText);
            return (Console.ReadLine() ?? "").Trim() == "ok" ? MessageBoxResult.OK : MessageBoxResult.Cancel;
        }
    }

    /// <summary>
    /// Keeps its markup; an items control loads it once per item.
    /// </summary>
    public class DataTemplate : DependencyObject
    {
        internal XElement Markup;
        internal object Component;
    }

    public class VisualStateGroup : DependencyObject
    {
    }

    public class VisualState : DependencyObject
    {
    }
}

namespace System.Windows.Interop
{
    public class SilverlightHost
    {
        public Settings Settings { get; } = new Settings();
    }

    public class Settings
    {
        public bool EnableFrameRateCounter { get; set; }
    }
}
