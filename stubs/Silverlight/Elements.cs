// Stand-in for the Silverlight 1.1 plug-in runtime: dependency objects and the element tree
// (elements, controls, panels, text, images, shapes). There is no renderer: each object keeps its
// values in one dictionary, which PluginHost.Dump prints as the screen.
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Linq;
using SilverlightHost;

namespace System.Windows
{
    public class DependencyProperty
    {
        internal readonly string Name;
        internal readonly Type Type;

        internal DependencyProperty(string name, Type type)
        {
            Name = name;
            Type = type;
        }
    }

    public class DependencyObject
    {
        internal readonly Dictionary<string, object> Values = new();
        internal Dictionary<string, object> NameScope;
        internal string Name;

        public object GetValue(DependencyProperty property) =>
            Values.TryGetValue(property.Name, out var value) ? value : property.Type.IsValueType ? Activator.CreateInstance(property.Type) : null;

        public void SetValue(DependencyProperty property, object value)
        {
            // A number is stored as the property's number type; other values are kept as given.
            if (value is IConvertible && property.Type.IsPrimitive)
                value = Convert.ChangeType(value, property.Type);
            Values[property.Name] = value;
        }

        public object FindName(string name) => NameScope != null && NameScope.TryGetValue(name, out var found) ? found : null;

        protected T Get<T>(T unset = default, [CallerMemberName] string name = null) => Values.TryGetValue(name, out var value) ? (T)value : unset;

        protected void Set(object value, [CallerMemberName] string name = null) => Values[name] = value;
    }

    public enum Visibility { Visible, Collapsed }

    public record struct Point(double X, double Y);

    public class UIElement : DependencyObject
    {
        public static readonly DependencyProperty ZIndexProperty = new("ZIndex", typeof(int));

        public UIElement Parent { get; internal set; }
        public double Opacity { get => Get(1.0); set => Set(value); }
        public Visibility Visibility { get => Get<Visibility>(); set => Set(value); }
        public Transform RenderTransform { get => Get<Transform>(); set => Set(value); }

#pragma warning disable CS0067 // raised by PluginHost.Input
        public event MouseEventHandler MouseEnter, MouseLeftButtonDown, MouseLeftButtonUp, MouseMove;
        public event EventHandler MouseLeave;
#pragma warning restore CS0067
    }

    public class FrameworkElement : UIElement
    {
        public static readonly DependencyProperty WidthProperty = new("Width", typeof(double)), HeightProperty = new("Height", typeof(double));

        public double Width { get => Get<double>(); set => Set(value); }
        public double Height { get => Get<double>(); set => Set(value); }
        public List<DependencyObject> Resources { get; } = new();

        public event EventHandler Loaded;

        internal void RaiseLoaded() => Loaded?.Invoke(this, EventArgs.Empty);
    }
}

namespace System.Windows.Controls
{
    public class Control : FrameworkElement
    {
        public FrameworkElement Content { get; private set; }

        // The XAML's root becomes this control's content, and its names are this control's names.
        protected FrameworkElement InitializeFromXaml(string xaml)
        {
            Content = (FrameworkElement)PluginHost.Load(XElement.Parse(xaml), new());
            Content.Parent = this;
            NameScope = Content.NameScope;
            return Content;
        }
    }

    public class Panel : FrameworkElement
    {
        public static readonly DependencyProperty BackgroundProperty = new("Background", typeof(Brush));

        public Panel()
        {
            Children = new ElementCollection(this);
        }

        public ElementCollection Children { get; }
    }

    public class ElementCollection : Collection<UIElement>
    {
        private readonly UIElement _owner;

        internal ElementCollection(UIElement owner)
        {
            _owner = owner;
        }

        protected override void InsertItem(int index, UIElement item)
        {
            base.InsertItem(index, item);
            item.Parent = _owner;
            if (PluginHost.IsLive(_owner))
                PluginHost.RaiseLoaded(item);
        }
    }

    public class Canvas : Panel
    {
        public static readonly DependencyProperty LeftProperty = new("Canvas.Left", typeof(double)), TopProperty = new("Canvas.Top", typeof(double));
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get => Get(""); set => Set(value); }
        public double FontSize { get => Get(14.67); set => Set(value); }

        // Measured without a renderer: a character is half the font size wide, a line the font size high.
        public double ActualWidth => Text.Length * FontSize / 2;
        public double ActualHeight => FontSize;
    }

    public class Image : FrameworkElement
    {
        public string Source { get => Get<string>(); set => Set(value); }

        /// <summary>
        /// The part argument is ignored and the whole downloaded body is kept, whereas Silverlight
        /// takes the named file out of a downloaded package when part is not empty.
        /// </summary>
        public void SetSource(Downloader downloader, string part) => Set(downloader.Body, "Downloaded");
    }
}

namespace System.Windows.Shapes
{
    public class Shape : FrameworkElement
    {
        public Brush Fill { get => Get<Brush>(); set => Set(value); }
    }

    public class Rectangle : Shape
    {
        public double RadiusX { get => Get<double>(); set => Set(value); }
        public double RadiusY { get => Get<double>(); set => Set(value); }
    }

    public class Ellipse : Shape
    {
    }
}
