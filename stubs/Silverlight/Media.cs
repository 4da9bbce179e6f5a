// Stand-in for the Silverlight 1.1 plug-in runtime: colours, brushes, transforms and storyboards.
// There is no clock: Begin sets each animated property to its To value at once, and Stop puts back
// the values from before Begin.
namespace System.Windows.Media
{
    public record struct Color(byte A, byte R, byte G, byte B)
    {
        public static Color FromRgb(byte r, byte g, byte b) => new(255, r, g, b);

        public override string ToString() => $"#{A:X2}{R:X2}{G:X2}{B:X2}";
    }

    public static class Colors
    {
        public static Color LightGray => new(255, 211, 211, 211);
        public static Color Transparent => new(0, 255, 255, 255);
    }

    public class Brush
    {
    }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color)
        {
            Color = color;
        }

        public Color Color { get; }

        public override string ToString() => Color.ToString();
    }

    public class Transform : DependencyObject
    {
    }

    public class RotateTransform : Transform
    {
        public double Angle { get => Get<double>(); set => Set(value); }
        public double CenterX { get => Get<double>(); set => Set(value); }
        public double CenterY { get => Get<double>(); set => Set(value); }
    }

    public class ScaleTransform : Transform
    {
        public double ScaleX { get => Get(1.0); set => Set(value); }
        public double ScaleY { get => Get(1.0); set => Set(value); }
    }

    public class TranslateTransform : Transform
    {
        public double X { get => Get<double>(); set => Set(value); }
        public double Y { get => Get<double>(); set => Set(value); }
    }

    public class TransformGroup : Transform
    {
        public List<Transform> Children { get; } = new();
    }
}

namespace System.Windows.Media.Animation
{
    public class DoubleAnimation : DependencyObject
    {
        public double To { get => Get<double>(); set => Set(value); }
    }

    public class Storyboard : DependencyObject
    {
        public static readonly DependencyProperty TargetNameProperty = new("Storyboard.TargetName", typeof(string)),
            TargetPropertyProperty = new("Storyboard.TargetProperty", typeof(string));

        private List<(DependencyObject Target, string Property, object Before)> _before;

        public List<DoubleAnimation> Children { get; } = new();

        public void Begin()
        {
            var before = new List<(DependencyObject, string, object)>();
            foreach (var animation in Children)
            {
                var target = (DependencyObject)FindName((string)animation.GetValue(TargetNameProperty));
                var property = (string)animation.GetValue(TargetPropertyProperty);
                before.Add((target, property, target.Values.GetValueOrDefault(property)));
                target.Values[property] = animation.To;
            }
            _before ??= before;
            Set(true, "Begun");
        }

        public void Stop()
        {
            foreach (var (target, property, value) in _before ?? new())
                if (value == null)
                    target.Values.Remove(property);
                else
                    target.Values[property] = value;
            _before = null;
            Set(false, "Begun");
        }
    }
}
