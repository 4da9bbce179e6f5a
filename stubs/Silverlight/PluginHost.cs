// Stand-in for the Silverlight 1.1 plug-in's host side: the XAML loader, loading a page as the live
// root, Loaded for every element that joins the live tree, mouse input that the host page hands to
// an element (hit-testing is not rebuilt), the browser area's size, and a text dump as the screen.
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Xml.Linq;

namespace SilverlightHost
{
    public static class PluginHost
    {
        // The plug-in's UI thread: input, loading and timer ticks each run under this lock.
        public static readonly object Sync = new();
        private static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
        private static readonly Dictionary<string, Type> Types = typeof(PluginHost).Assembly.GetTypes().Where(t => t.IsPublic).ToDictionary(t => t.Name);

        public static UIElement Root { get; private set; }

        // Does what the browser page does: sizes the plug-in area, makes the HTML document with the
        // given element ids and loads the page XAML, whose x:Class becomes the live root. The timers
        // of a page loaded before are stopped.
        public static UIElement Start(string pageXaml, double width, double height, params string[] htmlIds)
        {
            lock (Sync)
            {
                foreach (var timer in HtmlTimer.All)
                    timer.Enabled = false;
                HtmlTimer.All.Clear();
                BrowserHost.SetSize(width, height);
                HtmlPage.Document = new HtmlDocument(htmlIds);
                var xaml = XElement.Load(pageXaml);
                var name = xaml.Attribute(X + "Class").Value.Split(";assembly=");
                var page = Activator.CreateInstance(Assembly.Load(Path.GetFileNameWithoutExtension(name[1])).GetType(name[0], true));
                Root = (UIElement)Load(xaml, new(), page);
                RaiseLoaded(Root);
                return Root;
            }
        }

        public static void Resize(double width, double height)
        {
            lock (Sync)
                BrowserHost.SetSize(width, height);
        }

        // input names a UIElement event; MouseLeftButtonDown/Up and MouseMove bubble up the parents.
        public static void Input(UIElement target, string input, double x = 0, double y = 0)
        {
            lock (Sync)
            {
                var e = new MouseEventArgs { Position = new Point(x, y) };
                var handlers = typeof(UIElement).GetField(input, BindingFlags.NonPublic | BindingFlags.Instance);
                var bubbles = input != "MouseEnter" && input != "MouseLeave";
                for (var element = target; element != null; element = bubbles ? element.Parent : null)
                    ((Delegate)handlers.GetValue(element))?.DynamicInvoke(element, e);
            }
        }

        public static string Dump()
        {
            lock (Sync)
            {
                var screen = new StringBuilder();
                Dump(Root, "", screen);
                return screen.ToString();
            }
        }

        internal static object Load(XElement element, Dictionary<string, object> scope, object instance = null)
        {
            var type = Types.GetValueOrDefault(element.Name.LocalName) ?? throw new NotSupportedException("XAML element " + element.Name.LocalName);
            var target = (DependencyObject)(instance ?? Activator.CreateInstance(type));
            target.NameScope = scope;
            foreach (var attribute in element.Attributes().Where(a => !a.IsNamespaceDeclaration))
            {
                var name = attribute.Name.LocalName;
                if (attribute.Name.Namespace == X)
                {
                    if (name == "Name")
                    {
                        target.Name = attribute.Value;
                        scope[target.Name] = target;
                    }
                }
                else if (name.Contains('.'))
                    Set(target, Property(Types[name.Split('.')[0]], name.Split('.')[1]), attribute.Value);
                else if (type.GetProperty(name) is { } property)
                    property.SetValue(target, Parse(attribute.Value, property.PropertyType, name));
                else if (type.GetEvent(name) is { } handler)
                    handler.AddEventHandler(target, Delegate.CreateDelegate(handler.EventHandlerType, instance, attribute.Value));
                else
                    Set(target, Property(type, name), attribute.Value);
            }
            foreach (var child in element.Elements())
            {
                var name = child.Name.LocalName;
                var property = type.GetProperty(name.Contains('.') ? name.Split('.')[1] : "Children") ?? throw new NotSupportedException("XAML content " + name + " in " + type.Name);
                foreach (var content in name.Contains('.') ? child.Elements() : new[] { child })
                    if (property.GetValue(target) is IList list)
                        list.Add(Load(content, scope));
                    else
                        property.SetValue(target, Load(content, scope));
            }
            return target;
        }

        private static DependencyProperty Property(Type owner, string name) =>
            (DependencyProperty)owner.GetField(name + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)?.GetValue(null)
            ?? throw new NotSupportedException("XAML property " + owner.Name + "." + name);

        private static void Set(DependencyObject target, DependencyProperty property, string text) => target.SetValue(property, Parse(text, property.Type, property.Name));

        private static object Parse(string text, Type type, string name)
        {
            if (type == typeof(string))
                return text;
            if (type.IsPrimitive)
                return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            if (type.IsEnum)
                return Enum.Parse(type, text);
            // Only #AARRGGBB or #RRGGBB text becomes a colour here. A named colour such as White
            // reaches the throw below, while Silverlight's XAML parser accepts named colours.
            if ((type == typeof(Color) || type == typeof(Brush)) && text.StartsWith('#'))
            {
                var argb = uint.Parse(text[1..], NumberStyles.HexNumber) | (text.Length == 7 ? 0xFF000000 : 0);
                var color = new Color((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
                return type == typeof(Color) ? color : new SolidColorBrush(color);
            }
            throw new NotSupportedException("XAML value " + name + "=\"" + text + "\"");
        }

        internal static bool IsLive(UIElement element)
        {
            while (element != null && element != Root)
                element = element.Parent;
            return element != null;
        }

        // Loaded goes to the element, then to the elements it held before its own handler ran;
        // those added by a handler are raised as they join.
        internal static void RaiseLoaded(UIElement element)
        {
            var children = Children(element).ToArray();
            (element as FrameworkElement)?.RaiseLoaded();
            foreach (var child in children)
                RaiseLoaded(child);
        }

        private static IEnumerable<UIElement> Children(UIElement element) =>
            element is Control control ? new[] { control.Content } : (element as Panel)?.Children ?? Enumerable.Empty<UIElement>();

        private static void Dump(DependencyObject item, string indent, StringBuilder screen)
        {
            screen.Append(indent).Append(item.GetType().Name).Append(item.Name == null ? "" : "#" + item.Name);
            var parts = new List<DependencyObject>();
            foreach (var (key, value) in item.Values)
                if (value is DependencyObject part)
                    parts.Add(part);
                else
                    screen.Append(' ').Append(key).Append('=').Append(value is byte[] bytes ? bytes.Length + " bytes" : Convert.ToString(value, CultureInfo.InvariantCulture));
            screen.AppendLine();
            parts.AddRange((item as FrameworkElement)?.Resources ?? new());
            parts.AddRange(item is UIElement element ? Children(element) : item is TransformGroup group ? group.Children : (item as Storyboard)?.Children ?? new());
            foreach (var part in parts)
                Dump(part, indent + "  ", screen);
        }
    }
}
