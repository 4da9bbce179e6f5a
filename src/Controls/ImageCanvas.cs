/*
 * Provides a board on which photos are placed, dragged, rotated and scaled, together with the
 * Photo control that represents each placed image. A Photo builds itself against its parent
 * ImageCanvas, adds itself to the board's children and starts downloading its image. The board
 * keeps one active photo and an action type, set by a press on a photo. It applies mouse moves to
 * that photo and clears it on release or leave. A pending photo records a hovered photo whose
 * controls could not be shown during another photo's drag, so its controls appear once that drag
 * ends. A decorative ArtyCanvas underneath is dimmed or removed as photos come and go, depending
 * on a static switch.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.IO;
using System.Collections.Generic;
using SilverlightProject1.FlickrService;
using SilverlightProject1.Controls;

namespace SilverlightProject1.Controls
{
    public class ImageCanvas : Canvas
    {
        /// <summary>
        /// When true, adding a photo removes the ArtyCanvas, and emptying the board recreates it.
        /// When false, the artwork stays and is dimmed to 0.3 while photos are present.
        /// </summary>
        public static bool RemoveArtWorkOnPhotoAdd = false;
        
		private Photo _activePhoto;
        private Photo _pendingPhoto = null;
        /// <summary>
        /// Meaningful only while _activePhoto is set. Selecting matches no case in OnMouseMove, so
        /// such a press moves nothing.
        /// </summary>
        private ActionType _actionType;
        /// <summary>
        /// The pivot, in root coordinates, taken when the press happened. Angles and distances in
        /// OnMouseMove are measured from it.
        /// </summary>
        private Point _photoCenter;
        /// <summary>
        /// The previous mouse point, advanced on every move so that each step applies only the
        /// change since the last one.
        /// </summary>
        private Point _lastPosition;
		private PhotoInfo[] _Photos;
		private ArtyCanvas _ac;
        #region properties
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
        #endregion
        #region public methods
        public ImageCanvas()
        {
            // Fixed starting size. The first browser resize replaces it with the host size minus
            // the top strip.
            this.SetValue(BackgroundProperty, Color.FromRgb(210, 223, 232));
            this.SetValue(WidthProperty, 1000);
            this.SetValue(HeightProperty, 800);
            BrowserHost.Resize += new EventHandler(BrowserHost_Resize);

            this.MouseLeftButtonUp += new MouseEventHandler(OnMouseLeftButtonUpOrLeave);
            //in case the mouse leaves the window too fast
            this.MouseLeave += new EventHandler(OnMouseLeftButtonUpOrLeave);
            this.MouseMove += new MouseEventHandler(OnMouseMove);
            CreateArtyCanvas();
        }
        /// <summary>
        /// The Photo constructor adds itself to Children, so the new object need not be kept here.
        /// The artwork is dimmed in both modes, which has no visible effect once it has been
        /// removed.
        /// </summary>
        public void AddPhoto(PhotoInfo file)
        {
            if (ImageCanvas.RemoveArtWorkOnPhotoAdd)
                this.Children.Remove(_ac);
            new Photo(this, file);
            _ac.Opacity = 0.3;
        }
        #endregion
        #region event handlers
        private void BrowserHost_Resize(Object sender, EventArgs e)
        {
            // The height excludes the top canvas position, so the board fills the area beneath it.
            this.Width = BrowserHost.ActualWidth;
            this.Height = BrowserHost.ActualHeight - Constants.TOP_CANVAS_TOP_POS;
        }
        /// <summary>
        /// The active photo is cleared before HideControls is called, because HideControls keeps
        /// the controls of a still-active photo visible. A pending photo then shows its controls,
        /// since no photo is active any more.
        /// </summary>
        private void OnMouseLeftButtonUpOrLeave(Object sender, EventArgs e)
        {
            if (null != _activePhoto)
            {
                Photo p = _activePhoto;
                _activePhoto = null;
                p.HideControls();
            }
            if (null != _pendingPhoto)
            {
                _pendingPhoto.ShowControls();
                _pendingPhoto = null;
            }
        }
        private void OnMouseMove(Object sender, MouseEventArgs e)
        {
            if (null != _activePhoto)
            {
                // GetPosition(null) gives root coordinates, the same space used for _photoCenter
                // and _lastPosition.
                Point currentPosition = e.GetPosition(null);
                switch (_actionType)
                {
                    case ActionType.Moving:
                        _activePhoto.Translate(currentPosition.X - _lastPosition.X, currentPosition.Y - _lastPosition.Y);
                        break;
                    // The rotation is the change in the pointer's angle around the pivot. Moving
                    // from (100,0) to (0,100) relative to it gives 90° - 0° = +90°.
                    case ActionType.RotatingScaling:
                        double RAD_TO_DEGR = 180 / Math.PI;
                        double prevAngle = Math.Atan2(_lastPosition.Y - _photoCenter.Y, _lastPosition.X - _photoCenter.X) * RAD_TO_DEGR;
                        double nextAngle = Math.Atan2(currentPosition.Y - _photoCenter.Y, currentPosition.X - _photoCenter.X) * RAD_TO_DEGR;
                        _activePhoto.Rotate(nextAngle - prevAngle);

                        // The scale factor is the ratio of the new distance from the pivot to the
                        // old one. Going from 50 to 75 pixels away multiplies the scale by 1.5,
                        // and because Scale multiplies, successive steps compound.
                        double diag1 = Math.Sqrt(Math.Pow(_lastPosition.Y - _photoCenter.Y, 2) + Math.Pow(_lastPosition.X - _photoCenter.X, 2));
                        double diag2 = Math.Sqrt(Math.Pow(currentPosition.Y - _photoCenter.Y, 2) + Math.Pow(currentPosition.X - _photoCenter.X, 2));
                        _activePhoto.Scale(diag2 / diag1);
                        break;
                }
                // Updated for both actions, so the next move uses the change from this point.
                _lastPosition = currentPosition;
            }
        }
        #endregion
	#region private methods
		private void CreateArtyCanvas()
        {
			_ac = new ArtyCanvas();
			_ac.Left = 0;
			_ac.Top = 0;
			_ac.Opacity = 1;
            this.Children.Add(_ac);
		}
        #endregion
        #region package methods
        /// <summary>
        /// Ignored while another photo is active, so one drag keeps the board until release or
        /// leave.
        /// </summary>
        internal void SetActivePhoto(Photo photo, ActionType actionType, Point photoCenter, Point lastPosition)
        {
            if (null == _activePhoto)
            {
                _activePhoto = photo;
                _actionType = actionType;
                _photoCenter = photoCenter;
                _lastPosition = lastPosition;

                //putting an image on top of the others
                this.Children.Remove(_activePhoto);
                this.Children.Add(photo);
            }
        }
        /// <summary>
        /// In removal mode, an empty board gets a fresh ArtyCanvas. Otherwise the artwork returns
        /// to full opacity once it is the only child left.
        /// </summary>
        internal void RemovePhoto(Photo photo)
        {
            this.Children.Remove(photo);
            if (ImageCanvas.RemoveArtWorkOnPhotoAdd)
            {
                if (this.Children.Count == 0)
                    CreateArtyCanvas();
            }
            else
            {
                if (this.Children.Contains(_ac) && this.Children.Count == 1)
                    _ac.Opacity = 1;
            }
        }
        internal Photo GetActivePhoto()
        {
            return _activePhoto;
        }
        /// <summary>
        /// Called by Photo.ShowControls when a photo is hovered during another photo's drag. The
        /// release handler consumes it.
        /// </summary>
        internal void SetPendingPhoto(Photo photo)
        {
            _pendingPhoto = photo;
        }
        #endregion
    }

    /// <summary>
    /// Loads its look from an embedded XAML resource. The transform fields refer to the named
    /// translate, rotate and scale transforms, which are changed step by step as the user drags.
    /// </summary>
    class Photo : Control
    {
        /// <summary>
        /// Shared across instances, so successive photos draw from one random sequence.
        /// </summary>
        private static Random _random = new Random();

        private ImageCanvas _parent;
        private FrameworkElement _root;
        
        private RotateTransform _rotateTransform;
        private ScaleTransform _scaleTransform;
        private TranslateTransform _translateTransform;
        private Image _image;
        private Image _imgClose;
        private Canvas _allControls;
        
        /// <summary>
        /// True while the pointer is over the controls overlay. Both ShowControls and HideControls
        /// check it.
        /// </summary>
        private bool _mouseOver;

        private string _imageUrl;
        private Downloader _Downloader;
        private PhotoInfo _file;
        public Photo(ImageCanvas parent, PhotoInfo file)
        {
            Stream s = this.GetType().Assembly.GetManifestResourceStream("SilverlightProject1.Controls.Photo.xaml");
            StreamReader sr = new StreamReader(s);
            String txt = sr.ReadToEnd();
            sr.Close();
            _root = this.InitializeFromXaml(txt);
            _parent = parent;
            _file = file;
            _Downloader = new Downloader();
            _Downloader.Completed += new System.EventHandler(Downloader_Completed);

            _image = _root.FindName("image") as Image;
            _imgClose = _root.FindName("imgClose") as Image;
            _imgClose.MouseLeftButtonUp += new MouseEventHandler(ImgClose_MouseLeftButtonUp);
            TextBlock tb = _root.FindName("imgText") as TextBlock;
            // Titles longer than 20 characters are cut to their first 20 plus an ellipsis, so a
            // 25-character title shows as 23 characters.
            tb.Text = _file.Title.Length > 20 ? _file.Title.Substring(0, 20) + "..." : _file.Title;
            _rotateTransform = _root.FindName("rotateTransform") as RotateTransform;
            _scaleTransform = _root.FindName("scaleTransform") as ScaleTransform;
            _translateTransform = _root.FindName("translateTransform") as TranslateTransform;
            _allControls = _root.FindName("allControls") as Canvas;
            Canvas translateControls = _root.FindName("translateControls") as Canvas;
            Canvas rotateScaleControls = _root.FindName("rotateScaleControls") as Canvas;

            //initially hidden
            _allControls.Opacity = 0;
            // Stays collapsed until Downloader_Completed reveals it.
            _root.Visibility = Visibility.Collapsed;

            _root.MouseLeftButtonDown += new MouseEventHandler(Root_MouseLeftButtonDown);
            _allControls.MouseEnter += new MouseEventHandler(AllControls_MouseEnter);
            _allControls.MouseLeave += new EventHandler(AllControls_MouseLeave);

            translateControls.MouseLeftButtonDown += new MouseEventHandler(TranslateControls_MouseLeftButtonDown);
            rotateScaleControls.MouseLeftButtonDown += new MouseEventHandler(RotateScaleControls_MouseLeftButtonDown);
            
            //initial; a board smaller than the photo places it at 0
            Translate(_random.Next(Math.Max(0, (int)(BrowserHost.ActualWidth - _root.Width))), _random.Next(Math.Max(0, (int)(BrowserHost.ActualHeight - Constants.TOP_CANVAS_TOP_POS - _root.Height))));
            // Random.Next(-30, 30) excludes its upper bound, so the starting tilt is -30 to 29
            // degrees.
            Rotate(_random.Next(-30, 30));
            
            // Adding itself to the parent's children is what places the photo, and AddPhoto relies
            // on it.
            parent.Children.Add(this);
            
            Storyboard display = _root.FindName("display") as Storyboard;
            display.Begin();

            // Image url is kicked off at the end after the layout is done
            ImageUrl = GetPhotoUrl(_file);
        }

        /// <summary>
        /// A value that is empty or lacks "http" is only stored. Otherwise it is passed as the URL
        /// parameter to an image handler with a width of 250, and Downloader_Completed shows the
        /// result.
        /// </summary>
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

        #region translation/rotation/scaling methods
        /// <summary>
        /// Translate and Rotate add to the current transform values and Scale multiplies them, so
        /// every call is relative to the present state.
        /// </summary>
        public void Translate(double deltaX, double deltaY)
        {
            _translateTransform.X += deltaX;
            _translateTransform.Y += deltaY;
        }
        public void Rotate(double deltaAngle)
        {
            _rotateTransform.Angle += deltaAngle;
        }
        public void Scale(double deltaScale)
        {
            _scaleTransform.ScaleX *= deltaScale;
            _scaleTransform.ScaleY *= deltaScale;
        }
        #endregion

        #region control buttons
        /// <summary>
        /// Shows the overlay at 0.4 opacity only when the pointer is over it and no photo is
        /// active. During a drag it registers itself as pending instead.
        /// </summary>
        public void ShowControls()
        {
            if (_mouseOver)
            {
                if (null == _parent.GetActivePhoto())
                {
                    _allControls.Opacity = 0.4;
                }
                else
                {
                    _parent.SetPendingPhoto(this);
                }
            }
        }
        /// <summary>
        /// Keeps the overlay while it is hovered or while this photo is being dragged, so the
        /// controls do not vanish in the middle of a drag.
        /// </summary>
        public void HideControls()
        {
            if ((!_mouseOver) && (this != _parent.GetActivePhoto()))
            {
                _allControls.Opacity = 0;
            }
        }
        #endregion
        #region private methods
        /// <summary>
        /// Builds the static image address from the farm, server, id and secret fields of the
        /// PhotoInfo.
        /// </summary>
        private string GetPhotoUrl(PhotoInfo file)
        {
            return "http://farm" + file.Farm + ".static.flickr.com/" + file.Server + "/" + file.Id + "_" + file.Secret + "_m.jpg";
        }
        private void ImgClose_MouseLeftButtonUp(object sender, MouseEventArgs e)
        {
            _parent.RemovePhoto(this);
        }
        /// <summary>
        /// Hands the downloaded content to the image, then reveals the photo that was collapsed in
        /// the constructor.
        /// </summary>
        private void Downloader_Completed(object sender, EventArgs e)
        {
            _image.SetSource(_Downloader, null);
            _root.Visibility = Visibility.Visible;
        }
        #endregion
        #region event handlers
        private void AllControls_MouseEnter(object sender, MouseEventArgs e)
        {
            _mouseOver = true;
            ShowControls();
        }
        private void AllControls_MouseLeave(object sender, EventArgs e)
        {
            _mouseOver = false;
            HideControls();
        }
        private void Root_MouseLeftButtonDown(object sender, MouseEventArgs e)
        {
            HandleMouseLeftButtonDown(ActionType.Selecting, e);
        }
        private void TranslateControls_MouseLeftButtonDown(object sender, MouseEventArgs e)
        {
            HandleMouseLeftButtonDown(ActionType.Moving, e);
        }
        private void RotateScaleControls_MouseLeftButtonDown(object sender, MouseEventArgs e)
        {
            HandleMouseLeftButtonDown(ActionType.RotatingScaling, e);
        }

        /// <summary>
        /// The pivot is the rotate center shifted by the current translation. OnMouseMove measures
        /// angles and distances from this same point.
        /// </summary>
        private void HandleMouseLeftButtonDown(ActionType actionType, MouseEventArgs e)
        {
            _parent.SetActivePhoto(this, actionType, new Point(_translateTransform.X + _rotateTransform.CenterX, _translateTransform.Y + _rotateTransform.CenterY), e.GetPosition(null));
        }
    #endregion
    }
}
