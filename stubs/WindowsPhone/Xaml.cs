// Stand-in for the phone SDK's XAML loading: what App.xaml and MainPage.xaml use, and nothing more
// (see README.md).
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Xml.Linq;

namespace System.Windows
{
    /// <summary>
    /// Loads one markup tree into objects, with one name scope and one component whose methods
    /// the markup's events name.
    /// </summary>
    internal class XamlReader
    {
        private const string Xaml = "http://schemas.microsoft.com/winfx/2006/xaml";
        private static readonly string[] DefaultNamespaces = { "System.Windows", "System.Windows.Controls", "System.Windows.Controls.Primitives", "System.Windows.Shapes" };
        private readonly object component;
        private readonly Dictionary<string, object> scope = new Dictionary<string, object>();

        private XamlReader(object component)
        {
            this.component = component;
        }

        /// <summary>
        /// Reads the XAML file that the build embedded in the component's assembly under its path.
        /// </summary>
        internal static void LoadComponent(object component, Uri resourceLocator)
        {
            var path = resourceLocator.OriginalString;
            using (var stream = component.GetType().Assembly.GetManifestResourceStream(path.Substring(path.IndexOf(";component/") + 11)))
                new XamlReader(component).Load(XElement.Load(stream), component, null);
            (component as FrameworkElement)?.Refresh();
        }

        internal static FrameworkElement LoadTemplate(DataTemplate template, object item)
        {
            var root = (FrameworkElement)new XamlReader(template.Component).Load(template.Markup, null, null);
            root.DataContext = item;
            return root;
        }

        /// <summary>
        /// An element whose type is unknown is skipped with its children.
        /// </summary>
        private static Type Resolve(XName name)
        {
            var ns = name.NamespaceName;
            var namespaces = ns.StartsWith("clr-namespace:") ? new[] { ns.Substring(14).Split(';')[0] } : DefaultNamespaces;
            return (from n in namespaces
                    from assembly in AppDomain.CurrentDomain.GetAssemblies()
                    select assembly.GetType(n + "." + name.LocalName)).FirstOrDefault(type => type != null);
        }

        private object Load(XElement markup, object target, FrameworkElement parent)
        {
            var type = target?.GetType() ?? Resolve(markup.Name);
            // Where the platform's XAML parser fails on an unknown element type, this one returns
            // null and the caller drops the element.
            if (type == null)
                return null;
            if (type == typeof(DataTemplate))
                return new DataTemplate { Markup = markup.Elements().First(), Component = component };
            target = target ?? Activator.CreateInstance(type);
            var element = target as FrameworkElement;
            if (element != null)
            {
                element.NameScope = scope;
                element.Parent = parent;
                parent?.LogicalChildren.Add(element);
            }
            foreach (var attribute in markup.Attributes())
                SetAttribute(target, attribute);

            foreach (var child in markup.Elements())
            {
                var dot = child.Name.LocalName.IndexOf('.');
                if (dot < 0)
                {
                    AddChild(target, Load(child, null, element));
                    continue;
                }
                // A property element: Type.Prop of the element's own type, or an attached Owner.SetProp.
                var owner = Resolve(child.Name.Namespace + child.Name.LocalName.Substring(0, dot));
                var name = child.Name.LocalName.Substring(dot + 1);
                if (owner == null)
                    continue;
                if (owner.IsInstanceOfType(target))
                {
                    var property = type.GetProperty(name);
                    if (property == null)
                        continue;
                    var values = child.Elements().Select(value => Load(value, null, element)).Where(value => value != null);
                    if (property.GetValue(target) is IList list)
                        foreach (var value in values)
                            list.Add(value);
                    else
                        property.SetValue(target, values.First());
                }
                else
                    owner.GetMethod("Set" + name)?.Invoke(null, new[] { target, Load(child.Elements().First(), null, element) });
            }
            return target;
        }

        private static void AddChild(object target, object child)
        {
            if (child == null)
                return;
            if (target is Panel panel)
                panel.Children.Add((UIElement)child);
            else if (target is ItemsControl items)
                items.Items.Add(child);
            else if (target is ContentControl content)
                content.Content = child;
        }

        private void SetAttribute(object target, XAttribute attribute)
        {
            var name = attribute.Name.LocalName;
            var value = attribute.Value;
            if (attribute.Name == XName.Get("Name", Xaml))
                scope[value] = target;
            // Attached properties such as Grid.Row and other namespaced attributes, apart from
            // x:Name above, are not applied, unlike on the platform.
            if (attribute.IsNamespaceDeclaration || attribute.Name.Namespace != XNamespace.None || name.Contains('.'))
                return;
            var property = target.GetType().GetProperty(name);
            if (value.StartsWith("{Binding") && property != null)
                ((FrameworkElement)target).Bindings.Add(new Binding((FrameworkElement)target, property, value, scope));
            // Other markup extensions, StaticResource among them, are ignored here rather than
            // resolved.
            if (value.StartsWith("{"))
                return;

            var handler = target.GetType().GetEvent(name);
            if (handler != null)
            {
                var method = component.GetType().GetMethod(value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                handler.AddEventHandler(target, Delegate.CreateDelegate(handler.EventHandlerType, component, method));
                return;
            }
            if (property == null || !property.CanWrite)
                return;
            // Only enums, strings and primitives are converted; values that need the platform's
            // type converters, such as brushes or thicknesses, are left unset.
            var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            if (type.IsEnum)
                property.SetValue(target, Enum.Parse(type, value));
            else if (type == typeof(object) || type == typeof(string))
                property.SetValue(target, value);
            else if (type.IsPrimitive)
                property.SetValue(target, Convert.ChangeType(value, type, CultureInfo.InvariantCulture));
        }
    }

    /// <summary>
    /// {Binding}, {Binding Path}, Mode=TwoWay and ElementName=N. The source is the named element or
    /// the nearest DataContext up the tree.
    /// </summary>
    internal class Binding
    {
        private readonly FrameworkElement target;
        private readonly Dictionary<string, object> scope;
        private readonly string path = "";
        private readonly string elementName;
        private object source;
        internal readonly PropertyInfo Property;
        internal readonly bool TwoWay;

        internal Binding(FrameworkElement target, PropertyInfo property, string markup, Dictionary<string, object> scope)
        {
            this.target = target;
            this.scope = scope;
            Property = property;
            foreach (var part in markup.Trim('{', '}').Substring("Binding".Length).Split(','))
            {
                // Keys other than Mode and ElementName, such as Converter, are ignored.
                var pair = part.Split('=');
                var key = pair[0].Trim();
                if (pair.Length == 1)
                    path = key;
                else if (key == "Mode")
                    TwoWay = pair[1].Trim() == "TwoWay";
                else if (key == "ElementName")
                    elementName = pair[1].Trim();
            }
        }

        internal void Attach()
        {
            if (source is INotifyPropertyChanged old)
                old.PropertyChanged -= OnSourceChanged;
            source = null;
            if (elementName != null)
                scope.TryGetValue(elementName, out source);
            else
                for (var element = target; source == null && element != null; element = element.Parent)
                    source = element.DataContext;
            if (source is INotifyPropertyChanged observed)
                observed.PropertyChanged += OnSourceChanged;
            Update();
        }

        private void OnSourceChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == path)
                Update();
        }

        private void Update()
        {
            if (source != null)
                Property.SetValue(target, path == "" ? source : source.GetType().GetProperty(path).GetValue(source));
        }

        internal void WriteBack()
        {
            // Called on every change of the target property, so a TwoWay TextBox.Text reaches its
            // source at once, where the platform waits for the box to lose focus.
            source?.GetType().GetProperty(path).SetValue(source, Property.GetValue(target));
        }
    }
}
