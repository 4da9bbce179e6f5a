/*
 * Builds a clickable button from a XAML resource embedded in the assembly. The constructor loads
 * it, looks up a storyboard, a text block and two rectangles by name, and wires the four mouse
 * handlers. The size and corner radius setters keep the background and highlight rectangles
 * matched, and changes to text or size re-center the label. A shared press flag makes Click fire
 * only when a left-button press is followed by a release over the button while it is enabled.
 * Leaving the button cancels the press and stops the hover animation.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using SilverlightProject1.Controls;
using System.Windows.Media.Animation;
using System.IO;

namespace SilverlightProject1.Controls
{
    public class GrayButton : Control
    {
        public event EventHandler MouseDown;
        public event EventHandler MouseUp;
        public event EventHandler Click;

        private FrameworkElement _root;

        private Storyboard _animate;
        private TextBlock _text;
        private Rectangle _background;
        private Rectangle _highlight;
        /// <summary>
        /// Set by a left-button press while enabled and cleared by release or leave. Only a release
        /// that finds it set raises Click.
        /// </summary>
        private bool _mouseDown;
        /// <summary>
        /// Taken from the XAML background fill in the constructor, so re-enabling restores the
        /// original look.
        /// </summary>
        private Brush _EnabledBrush;
        private Brush _DisabledBrush;

        /// <summary>
        /// Tracks enablement in this class. The setter swaps the background brush, and the press,
        /// release and enter handlers consult this flag.
        /// </summary>
        private bool _IsEnabled = true;

        #region properties
        /// <summary>
        /// Reads and writes straight through to the named text block, so it works only after the
        /// constructor has loaded the XAML.
        /// </summary>
        public string Text
        {
            get
            {
                return _text.Text;
            }
            set
            {
                _text.Text = value;
                CenterText();
            }
        }
        /// <summary>
        /// Stored as the Canvas.Left attached value on the button itself, so it positions the
        /// button only inside a Canvas.
        /// </summary>
        public double Left
        {
            get
            {
                return (double)GetValue(Canvas.LeftProperty);
            }
            set
            {
                SetValue(Canvas.LeftProperty, value);
            }
        }
        public double Top
        {
            get
            {
                return (double)GetValue(Canvas.TopProperty);
            }
            set
            {
                SetValue(Canvas.TopProperty, value);
            }
        }
        /// <summary>
        /// The size is kept on the background rectangle and copied to the highlight so the two
        /// overlap exactly. The label is re-centered after each change.
        /// </summary>
        public double Width
        {
            get
            {
                return _background.Width;
            }
            set
            {
                _background.Width = value;
                _highlight.Width = value;
                CenterText();
            }
        }
        public double Height
        {
            get
            {
                return _background.Height;
            }
            set
            {
                _background.Height = value;
                _highlight.Height = value;
                CenterText();
            }
        }
        public double RadiusX
        {
            get
            {
                return _background.RadiusX;
            }
            set
            {
                _background.RadiusX = value;
                _highlight.RadiusX = value;
            }
        }
        public double RadiusY
        {
            get
            {
                return _background.RadiusY;
            }
            set
            {
                _background.RadiusY = value;
                _highlight.RadiusY = value;
            }
        }
        /// <summary>
        /// Disabling only swaps the fill to light gray. A hover animation that is already running
        /// continues until the mouse leaves.
        /// </summary>
        public bool IsEnabled
        {
            get { return _IsEnabled; }
            set
            {
                _IsEnabled = value;
                if (_IsEnabled)
                {
                    _background.Fill = _EnabledBrush;
                }
                else
                {
                    _background.Fill = _DisabledBrush;
                }
            }
        }
        #endregion

        /// <summary>
        /// The resource name must match the embedded XAML's namespace-qualified name, and each
        /// FindName cast expects an element of that name and type.
        /// </summary>
        public GrayButton()
        {
            Stream s = this.GetType().Assembly.GetManifestResourceStream("SilverlightProject1.Controls.GrayButton.xaml");
            StreamReader sr = new StreamReader(s);
            String txt = sr.ReadToEnd();
            sr.Close();
            // The returned root is used for every named lookup below.
            _root = this.InitializeFromXaml(txt);
            _animate = (Storyboard)_root.FindName("animate");
            _text = (TextBlock)_root.FindName("text");
            _background = (Rectangle)_root.FindName("background");
            _EnabledBrush = _background.Fill;
            _DisabledBrush = new SolidColorBrush(Colors.LightGray);
            _highlight = (Rectangle)_root.FindName("highlight");
            _mouseDown = false;
            MouseEnter += new MouseEventHandler(OnMouseEnter);
            MouseLeave += new EventHandler(OnMouseLeave);
            MouseLeftButtonDown += new MouseEventHandler(OnMouseLeftButtonDown);
            MouseLeftButtonUp += new MouseEventHandler(OnMouseLeftButtonUp);
            CenterText();
        }

        /// <summary>
        /// Centers the label using its measured size. For a 100-wide background and a 40-wide
        /// label, Canvas.Left becomes 100/2 - 40/2 = 30.
        /// </summary>
        private void CenterText()
        {
            _text.SetValue(Canvas.LeftProperty, _background.Width / 2 - _text.ActualWidth / 2);
            _text.SetValue(Canvas.TopProperty, _background.Height / 2 - _text.ActualHeight / 2);
        }

        #region event handlers
        /// <summary>
        /// MouseUp is raised on every enabled release. Click is raised after it, and only when the
        /// press began on this button. The flag is then reset, so one press yields at most one
        /// Click.
        /// </summary>
        private void OnMouseLeftButtonUp(object sender, MouseEventArgs e)
        {
            if (_IsEnabled)
            {
                if (MouseUp != null)
                    MouseUp(this, new EventArgs());
                if (_mouseDown)
                {
                    if (Click != null)
                        Click(this, new EventArgs());
                    _mouseDown = false;
                }
            }
        }

        /// <summary>
        /// Records the press for the release handler. Nothing is raised while disabled.
        /// </summary>
        private void OnMouseLeftButtonDown(object sender, MouseEventArgs e)
        {
            if (_IsEnabled)
            {
                _mouseDown = true;
                if (MouseDown != null)
                    MouseDown(this, new EventArgs());
            }
        }

        private void OnMouseLeave(object sender, EventArgs e)
        {
            // A press that leaves the button no longer counts towards Click. Stopping the storyboard
            // returns the hover animation to its starting values, also for a button disabled while
            // hovered.
            _mouseDown = false;
            _animate.Stop();
        }

        /// <summary>
        /// The hover storyboard starts only when the button is enabled, while OnMouseLeave stops it
        /// in every case.
        /// </summary>
        private void OnMouseEnter(object sender, MouseEventArgs e)
        {
            if (_IsEnabled)
            {
                _animate.Begin();
            }
        }
        #endregion
    }
}
