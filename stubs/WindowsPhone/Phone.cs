// Stand-in for the phone SDK's Microsoft.Phone types and IsolatedStorageSettings that the app names,
// and for the phone itself (the class Phone), see README.md.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Threading;
using System.Xml.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationPage : Page
    {
    }

    public class PhoneApplicationFrame : Frame
    {
        /// <summary>
        /// The phone navigates the frame that the application created.
        /// </summary>
        internal static PhoneApplicationFrame Root;

        public PhoneApplicationFrame()
        {
            Root = this;
        }
    }

    public class Pivot : ItemsControl
    {
        public int SelectedIndex { get; set; }
    }

    public class PivotItem : ContentControl
    {
        public object Header { get; set; }
    }

    public class ContextMenu : ItemsControl
    {
    }

    public class MenuItem : Control
    {
        public object Header { get; set; }
        public event RoutedEventHandler Click;

        internal void OnClick()
        {
            Click?.Invoke(this, new RoutedEventArgs());
        }
    }

    public static class ContextMenuService
    {
        private static readonly ConditionalWeakTable<DependencyObject, ContextMenu> menus = new ConditionalWeakTable<DependencyObject, ContextMenu>();

        public static ContextMenu GetContextMenu(DependencyObject element)
        {
            ContextMenu menu;
            return menus.TryGetValue(element, out menu) ? menu : null;
        }

        public static void SetContextMenu(DependencyObject element, ContextMenu value)
        {
            menus.AddOrUpdate(element, value);
        }
    }
}

namespace Microsoft.Phone.Shell
{
    public enum IdleDetectionMode
    {
        Enabled,
        Disabled
    }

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

    public class PhoneApplicationService : IApplicationService
    {
        public PhoneApplicationService()
        {
            Current = this;
        }

        public static PhoneApplicationService Current { get; private set; }
        public IdleDetectionMode UserIdleDetectionMode { get; set; }

        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;
        public event EventHandler<ClosingEventArgs> Closing;

        void IApplicationService.StartService(ApplicationServiceContext context)
        {
        }

        void IApplicationService.StopService()
        {
        }

        internal void OnLaunching() { Launching?.Invoke(this, new LaunchingEventArgs()); }
        internal void OnActivated() { Activated?.Invoke(this, new ActivatedEventArgs()); }
        internal void OnDeactivated() { Deactivated?.Invoke(this, new DeactivatedEventArgs()); }
        internal void OnClosing() { Closing?.Invoke(this, new ClosingEventArgs()); }
    }
}

namespace System.IO.IsolatedStorage
{
    /// <summary>
    /// Loaded from the application's isolated store on first use; the phone writes it back when
    /// the app is deactivated or closed.
    /// </summary>
    public sealed class IsolatedStorageSettings
    {
        private const string FileName = "__ApplicationSettings";
        private static IsolatedStorageSettings applicationSettings;
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static IsolatedStorageSettings ApplicationSettings
        {
            get
            {
                if (applicationSettings == null)
                {
                    applicationSettings = new IsolatedStorageSettings();
                    using (var storage = IsolatedStorageFile.GetUserStoreForApplication())
                        if (storage.FileExists(FileName))
                            using (var stream = storage.OpenFile(FileName, FileMode.Open))
                                foreach (var setting in XElement.Load(stream).Elements())
                                    applicationSettings.values[(string)setting.Attribute("Key")] = Convert.ChangeType(
                                        setting.Value, Type.GetType((string)setting.Attribute("Type")), CultureInfo.InvariantCulture);
                }
                return applicationSettings;
            }
        }

        public object this[string key]
        {
            get { return values[key]; }
            set { values[key] = value; }
        }

        internal void Save()
        {
            var xml = new XElement("Settings", values.Select(setting => new XElement("Setting",
                new XAttribute("Key", setting.Key), new XAttribute("Type", setting.Value.GetType().FullName),
                Convert.ToString(setting.Value, CultureInfo.InvariantCulture))));
            using (var storage = IsolatedStorageFile.GetUserStoreForApplication())
            using (var stream = storage.CreateFile(FileName))
                xml.Save(stream);
        }
    }
}

namespace Microsoft.Phone
{
    /// <summary>
    /// Stand-in for the phone itself, which has no class in the SDK: it starts the app from its
    /// manifests, runs the UI thread's loop, leaves and comes back, and takes the user's touches
    /// and voice.
    /// </summary>
    public static class Phone
    {
        private const string Xaml = "http://schemas.microsoft.com/winfx/2006/xaml";
        private static PhoneApplicationPage page;

        /// <summary>
        /// Creates the app named by AppManifest.xaml, starts its lifetime objects, raises
        /// Launching and navigates to the DefaultTask page of Properties/WMAppManifest.xml.
        /// </summary>
        public static PhoneApplicationPage Launch()
        {
            var manifest = XElement.Load(Path.Combine(AppContext.BaseDirectory, "AppManifest.xaml"));
            var assembly = Assembly.Load((string)manifest.Attribute("EntryPointAssembly"));
            var app = (Application)Activator.CreateInstance(assembly.GetType((string)manifest.Attribute("EntryPointType")));
            foreach (var service in app.ApplicationLifetimeObjects.OfType<IApplicationService>())
                service.StartService(new ApplicationServiceContext());
            PhoneApplicationService.Current.OnLaunching();

            var start = (string)XElement.Load(Path.Combine(AppContext.BaseDirectory, "Properties", "WMAppManifest.xml"))
                .Descendants("DefaultTask").First().Attribute("NavigationPage");
            using (var stream = assembly.GetManifestResourceStream(start))
                page = (PhoneApplicationPage)Activator.CreateInstance(
                    assembly.GetType((string)XElement.Load(stream).Attribute(XName.Get("Class", Xaml))));
            PhoneApplicationFrame.Root.Navigate(page, new Uri("/" + start, UriKind.Relative));
            page.OnNavigatedTo(new NavigationEventArgs(page, null));
            page.OnLoaded();
            return page;
        }

        /// <summary>
        /// The UI thread's loop: ticks the started DispatcherTimers for that long.
        /// </summary>
        public static void Run(TimeSpan time)
        {
            DispatcherTimer.Run(time);
        }

        /// <summary>
        /// The Start button.
        /// </summary>
        public static void Deactivate()
        {
            page.OnNavigatedFrom(new NavigationEventArgs(null, null));
            PhoneApplicationService.Current.OnDeactivated();
            IsolatedStorageSettings.ApplicationSettings.Save();
        }

        /// <summary>
        /// Coming back after Deactivate.
        /// </summary>
        public static void Activate()
        {
            PhoneApplicationService.Current.OnActivated();
            page.OnNavigatedTo(new NavigationEventArgs(page, null));
        }

        /// <summary>
        /// Back on the first page.
        /// </summary>
        public static void Close()
        {
            page.OnNavigatedFrom(new NavigationEventArgs(null, null));
            PhoneApplicationService.Current.OnClosing();
            IsolatedStorageSettings.ApplicationSettings.Save();
            foreach (var service in Application.Current.ApplicationLifetimeObjects.OfType<IApplicationService>())
                service.StopService();
        }

        public static void Press(UIElement element)
        {
            element.OnMouseLeftButtonDown();
        }

        public static void Release(UIElement element)
        {
            element.OnMouseLeftButtonUp();
        }

        /// <summary>
        /// Press and release, then Click (a toggle button toggles first).
        /// </summary>
        public static void Tap(UIElement element)
        {
            Press(element);
            Release(element);
            (element as Button)?.OnClick();
            (element as MenuItem)?.OnClick();
        }

        /// <summary>
        /// Returns the element's context menu, which a hold opens.
        /// </summary>
        public static ContextMenu Hold(UIElement element)
        {
            return ContextMenuService.GetContextMenu(element);
        }

        public static void Type(TextBox box, string text)
        {
            box.Text = text;
        }

        /// <summary>
        /// The focused box loses its focus.
        /// </summary>
        public static void TapElsewhere()
        {
            var focused = Control.Focused;
            Control.Focused = null;
            focused?.OnLostFocus();
        }

        public static void Swipe(Pivot pivot)
        {
            pivot.SelectedIndex = (pivot.SelectedIndex + 1) % pivot.Items.Count;
        }

        public static void Enter(UIElement element)
        {
            element.OnMouseEnter();
        }

        public static void Leave(UIElement element)
        {
            element.OnMouseLeave();
        }

        /// <summary>
        /// Speaks raw signed 16-bit mono 44100 Hz PCM into the microphone of stubs/audio, 100 ms at
        /// a time, running the phone as long as it lasts.
        /// </summary>
        public static void Say(byte[] pcm)
        {
            const int step = 8820;
            using (var mic = new FileStream(Environment.GetEnvironmentVariable("PHONE_MIC") ?? "/tmp/phone-mic", FileMode.Open, FileAccess.Write))
                for (var i = 0; i < pcm.Length; i += step)
                {
                    mic.Write(pcm, i, Math.Min(step, pcm.Length - i));
                    mic.Flush();
                    Run(TimeSpan.FromMilliseconds(100));
                }
        }
    }
}
