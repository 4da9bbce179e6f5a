/*
 * Provides a horizontal strip of thumbnails that the user drags sideways, plus the SmallPhoto
 * control used for each thumbnail. Assigning Photos rebuilds the strip with one SmallPhoto per
 * entry, laid out left to right, and subscribes to each thumbnail's click. A click is re-raised
 * from the strip as PhotoClickedEvent, carrying the PhotoInfo. Dragging uses a press flag and the
 * previous pointer point to shift the strip's Canvas.Left. Each SmallPhoto downloads its own
 * image, stays collapsed until it has loaded, and then increments
 * Page.NumberOfRequestedImagesLoaded.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.IO;
using SilverlightProject1.Controls;
using SilverlightProject1.FlickrService;
using System.Runtime.Serialization.Json;

namespace SilverlightProject1.Controls
{
    public class ScrollCanvas : Canvas
    {
        public delegate void photoClickedDelegate(SilverlightProject1.FlickrService.PhotoInfo file);
        public event photoClickedDelegate PhotoClickedEvent;

        private PhotoInfo[] _Photos;
        public PhotoInfo[] Photos
        {
            get
            {
                return _Photos;
            }
            set
            {
                _Photos = value;
                // GetUpperBound(0) is the last index, so the strip is rebuilt for one photo or
                // more; an empty array keeps the old children, and a null array throws.
                if (_Photos.GetUpperBound(0) >= 0)
                {
                    Children.Clear();
                    // Thumbnails start 30 in and are spaced by their width plus a gap of 30. With
                    // a size constant of 100, the lefts would be 30, 160 and 290.
                    int thisLeft = 30;
                    foreach (PhotoInfo file in _Photos)
                    {
                        SmallPhoto sp = new SmallPhoto(this, file);
                        sp.Left = thisLeft;
                        sp.Top = 20;
                        sp.Width = Constants.SMALL_PHOTO_HEIGHT;
                        sp.Height = Constants.SMALL_PHOTO_HEIGHT;
                        // Routes each thumbnail's click to sp_PhotoClickedEvent, which re-raises
                        // it with the thumbnail's PhotoInfo.
                        sp.PhotoClickedEvent += new SmallPhoto.photoClickedDelegate(sp_PhotoClickedEvent);
                        Children.Add(sp);
                        thisLeft += ((int)sp.Width + 30);
                    }
                }
            }
        }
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
        /// Does nothing when there are no subscribers.
        /// </summary>
        public void OnPhotoClickedEvent(PhotoInfo file)
        {
            if (PhotoClickedEvent != null)
				PhotoClickedEvent(file);
        }

        private void sp_PhotoClickedEvent(SmallPhoto sender)
        {
            OnPhotoClickedEvent(sender.File);
        }

        #region scrolling
        public ScrollCanvas()
        {
            this.SetValue(BackgroundProperty, Colors.LightGray);
            this.SetValue(WidthProperty, Constants.SCROLL_CANVAS_WIDTH);
            this.SetValue(HeightProperty, Constants.SCROLL_CANVAS_HEIGHT);
            this.MouseMove += new MouseEventHandler(ScrollCanvas_MouseMove);
            this.MouseLeftButtonDown += new MouseEventHandler(ScrollCanvas_MouseLeftButtonDown);
            this.MouseLeftButtonUp += new MouseEventHandler(ScrollCanvas_MouseLeftButtonUp);
        }

        private Point _PrevPoint = new Point();
        /// <summary>
        /// Set on press and cleared on release. Moves made while it is false are ignored.
        /// </summary>
        public bool _IsScrolling = false;
        private void ScrollCanvas_MouseLeftButtonUp(object sender, MouseEventArgs e)
        {
            _IsScrolling = false;
        }

        private void ScrollCanvas_MouseLeftButtonDown(object sender, MouseEventArgs e)
        {
            // Resetting to (0,0) marks the first move of a drag, which records a position without
            // shifting the strip.
            _PrevPoint = new Point(0, 0);
            _IsScrolling = true;
        }

        private void ScrollCanvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (_IsScrolling)
            {
                int deltaX;
                // A pointer exactly at (0,0) cannot be told apart from the reset marker and gives
                // a step of zero.
                if (_PrevPoint.Equals(new Point(0, 0)))
                {
                    deltaX = 0;
                }
                else
                {
                    deltaX = (int)(e.GetPosition(this).X - _PrevPoint.X);
                }
                double currentLeft = (double)GetValue(Canvas.LeftProperty);
                currentLeft += deltaX;
                // A position below minus half the width is rejected before _PrevPoint is updated.
                // For example, width 2000, left -950 and a step of -80 give -1030, which is past
                // -1000 and is skipped.
                if (currentLeft < (this.Width / 2) * -1)
                    return;
                // Positive positions are not applied, but _PrevPoint still advances, so dragging
                // right past the start simply stops the strip.
                if (currentLeft <= 0)
                {
                    SetValue(Canvas.LeftProperty, currentLeft);
                }
                // Recorded in the strip's own coordinates, the same space as the next
                // GetPosition(this).
                _PrevPoint = new Point(e.GetPosition(this).X, e.GetPosition(this).Y);
            }
        }
        #endregion
    }

    /// <summary>
    /// A thumbnail loaded from an embedded XAML resource. Hovering zooms it by 1.5, and a release
    /// over its image raises PhotoClickedEvent with the thumbnail itself as sender.
    /// </summary>
    class SmallPhoto : Control
    {
        public delegate void photoClickedDelegate(SmallPhoto sender);
        public event photoClickedDelegate PhotoClickedEvent;

        private ScrollCanvas _parent;
        private FrameworkElement _root;

        private static Random _random = new Random();

        private RotateTransform _rotateTransform;
        private ScaleTransform _scaleTransform;
        private Image _image;

        private string _imageUrl;
        private Downloader _Downloader;
        private PhotoInfo _file;
        public PhotoInfo File
        {
            get { return _file; }
        }
        public double Left
        {
            get
            {
                return (double)GetValue(Canvas.LeftProperty);
            }
            set
            {
                SetValue(Canvas.LeftProperty, value);
                // The image keeps a fixed 5-pixel inset inside the frame, matching the 10
                // subtracted in Width and Height.
                _image.SetValue(Canvas.LeftProperty, 5);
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
                _image.SetValue(Canvas.TopProperty, 5);
            }
        }
        public double Width
        {
            get { return _root.Width; }
            // The image is 10 smaller than the frame, 5 on each side, so a 100 frame holds a 90
            // image.
            set { _root.Width = value; _image.Width = _root.Width - 10; }
        }
        public double Height
        {
            get { return _root.Height; }
            set { _root.Height = value; _image.Height = _root.Height - 10; }
        }
        public string ImageUrl
        {
            get { return _imageUrl; }
            set
            {
                _imageUrl = value;
                if (!(string.IsNullOrEmpty(_imageUrl) || _imageUrl.IndexOf("http") < 0))
                {
                    try
                    {
                        // The URL is passed to the same image handler as Photo uses, with a width
                        // of 250. A value that is empty or lacks "http" is only stored.
                        string imageUrl = "http://localhost:49505/WebSite1/DisplayImage.ashx?URL=" + value + "&Width=250";
                        Uri uri = new Uri(imageUrl, UriKind.Absolute);
                        _Downloader.Open("GET", uri);
                        _Downloader.Send();
                    }
                    catch (Exception ex)
                    {
                        string s = ex.ToString();
                    }
                }
            }
        }

        public SmallPhoto(ScrollCanvas parent, PhotoInfo file)
        {
            Stream s = this.GetType().Assembly.GetManifestResourceStream("SilverlightProject1.Controls.SmallPhoto.xaml");
            StreamReader sr = new StreamReader(s);
            String txt = sr.ReadToEnd();
            sr.Close();
            _root = this.InitializeFromXaml(txt);
            _parent = parent;
            // Collapsed until Downloader_Completed makes it visible.
            _root.Visibility = Visibility.Collapsed;
            _file = file;
            _Downloader = new Downloader();
            _Downloader.Completed += new System.EventHandler(Downloader_Completed);
            _image = _root.FindName("image") as Image;
            _rotateTransform = _root.FindName("rotateTransform") as RotateTransform;
            _scaleTransform = _root.FindName("scaleTransform") as ScaleTransform;
            // The tilt is drawn from -15 to 14 degrees, because Next excludes its upper bound.
            _rotateTransform.Angle = _random.Next(-15, 15);
            _image.MouseEnter += new MouseEventHandler(Image_MouseEnter);
            _image.MouseLeave += new EventHandler(Image_MouseLeave);
            _image.MouseLeftButtonUp += new MouseEventHandler(Image_MouseLeftButtonUp);
            // Starts the download last, after the image and its handlers are in place.
            ImageUrl = GetPhotoUrl(_file);
        }

        public void OnPhotoClickedEvent()
        {
            if (PhotoClickedEvent != null)
                PhotoClickedEvent(this);
        }

        void Image_MouseLeftButtonUp(object sender, MouseEventArgs e)
        {
            OnPhotoClickedEvent();
        }

        #region event handlers
        /// <summary>
        /// Dims the frame to 0.5 and the image to 0.3 and undoes the zoom applied on enter.
        /// </summary>
        void Image_MouseLeave(object sender, EventArgs e)
        {
            _root.Opacity = 0.5;
            _image.Opacity = 0.3;
            _scaleTransform.ScaleX = 1;
            _scaleTransform.ScaleY = 1;
        }

        void Image_MouseEnter(object sender, MouseEventArgs e)
        {
            _root.Opacity = 1;
            _image.Opacity = 1;
            _scaleTransform.ScaleX = 1.5;
            _scaleTransform.ScaleY = 1.5;
        }
        #endregion

        private string GetPhotoUrl(PhotoInfo file)
        {
            return "http://farm" + file.Farm + ".static.flickr.com/" + file.Server + "/" + file.Id + "_" + file.Secret + "_m.jpg";
        }

        /// <summary>
        /// NumberOfRequestedImagesLoaded is a static count on Page, and each thumbnail's completed
        /// download adds one to it.
        /// </summary>
        private void Downloader_Completed(object sender, EventArgs e)
        {
            _image.SetSource(_Downloader, null);
            _root.Visibility = Visibility.Visible;
            lock (this)
            {
                Page.NumberOfRequestedImagesLoaded++;
            }
        }
    }
}
