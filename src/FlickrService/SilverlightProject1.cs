/*
 * A browser page fetches pages of photo records from a SOAP web service and shows them in a
 * horizontal thumbnail strip, and passes whichever photo is clicked to a larger image canvas.
 * WebService wraps the single remote operation, either blocking or as a Begin/End pair, and
 * PhotoInfo is the record it returns. Page fetches page 1 on load. A timer then polls a public
 * static counter until it equals the current page's photo count, enables the paging buttons and
 * resets the counter. Each paging click refetches, hands the new array to the strip and restarts
 * that polling. ArtyCanvas and Ring build pulsing decorative rings from embedded XAML, and
 * Constants holds shared layout sizes.
 */
namespace SilverlightProject1.FlickrService {
    public class WebService : System.Windows.Browser.Net.SoapHttpClientProtocol {
        /// <summary>
        /// Every instance calls the same fixed endpoint, because the URL is set here and nothing
        /// else in the class changes it.
        /// </summary>
        public WebService() {
            base.Url = "http://localhost:49505/WebSite1/WebService.asmx";
        }
        /// <summary>
        /// Blocks the calling thread until the service answers. Both integers are sent as
        /// parameters named after the method's arguments, and the first element of the returned
        /// object array is cast to PhotoInfo[].
        /// </summary>
        public PhotoInfo[] GetFlickr(int pageIndex, int numOfImageToFetch) {
            object[] results = this.Invoke("GetFlickr", new System.Windows.Browser.Net.SoapHttpClientProtocol.ServiceParameter[] {
                        new System.Windows.Browser.Net.SoapHttpClientProtocol.ServiceParameter("pageIndex", pageIndex),
                        new System.Windows.Browser.Net.SoapHttpClientProtocol.ServiceParameter("numOfImageToFetch", numOfImageToFetch)}, typeof(PhotoInfo[]));
            return ((PhotoInfo[])(results[0]));
        }
        /// <summary>
        /// Non-blocking form of the same call with the same parameter names. The photos are only
        /// available by passing the returned IAsyncResult to EndGetFlickr, and the callback and
        /// state are handed through to BeginInvoke as given.
        /// </summary>
        public System.IAsyncResult BeginGetFlickr(int pageIndex, int numOfImageToFetch, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetFlickr", new System.Windows.Browser.Net.SoapHttpClientProtocol.ServiceParameter[] {
                        new System.Windows.Browser.Net.SoapHttpClientProtocol.ServiceParameter("pageIndex", pageIndex),
                        new System.Windows.Browser.Net.SoapHttpClientProtocol.ServiceParameter("numOfImageToFetch", numOfImageToFetch)}, typeof(PhotoInfo[]), callback, asyncState);
        }
        /// <summary>
        /// Unwraps the first result element exactly as GetFlickr does.
        /// </summary>
        public PhotoInfo[] EndGetFlickr(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((PhotoInfo[])(results[0]));
        }
    }
    /// <summary>
    /// Plain data record filled from the service response. Setters store values as given with no
    /// checks, and Server and Farm are kept as strings rather than numbers.
    /// </summary>
    public class PhotoInfo {
        private string idField;
        private string ownerField;
        private string titleField;
        private string secretField;
        private string serverField;
        private string farmField;
        private bool isPublicField;
        private bool isFriendField;
        private bool isFamilyField;
        public string Id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        public string Owner {
            get {
                return this.ownerField;
            }
            set {
                this.ownerField = value;
            }
        }
        public string Title {
            get {
                return this.titleField;
            }
            set {
                this.titleField = value;
            }
        }
        public string Secret {
            get {
                return this.secretField;
            }
            set {
                this.secretField = value;
            }
        }
        public string Server {
            get {
                return this.serverField;
            }
            set {
                this.serverField = value;
            }
        }
        public string Farm {
            get {
                return this.farmField;
            }
            set {
                this.farmField = value;
            }
        }
        public bool IsPublic {
            get {
                return this.isPublicField;
            }
            set {
                this.isPublicField = value;
            }
        }
        public bool IsFriend {
            get {
                return this.isFriendField;
            }
            set {
                this.isFriendField = value;
            }
        }
        public bool IsFamily {
            get {
                return this.isFamilyField;
            }
            set {
                this.isFamilyField = value;
            }
        }
    }
}
namespace SilverlightProject1 {
    public class Page : System.Windows.Controls.Canvas {
        private SilverlightProject1.Controls.ImageCanvas imgCanvas;
        private SilverlightProject1.Controls.ScrollCanvas scrollCanv;
        /// <summary>
        /// Photos of the page now shown in the strip. Its Length is the target the timer waits for
        /// the static counter to reach.
        /// </summary>
        private SilverlightProject1.FlickrService.PhotoInfo[] photos;
        private SilverlightProject1.FlickrService.WebService webService;
        private System.Windows.Browser.HtmlTimer _scrollTimer;
        /// <summary>
        /// Pages are numbered from 1. The left button is only enabled above page 1, so clicking it
        /// never moves the index below 1.
        /// </summary>
        private int pageIndex = 1;
        private bool _AllowTimer = true;
        /// <summary>
        /// Shared by every Page instance because it is static. Page only compares it and resets it
        /// to 0.
        /// </summary>
        public static int NumberOfRequestedImagesLoaded;
        private SilverlightProject1.Controls.GrayButton btnLeft;
        private SilverlightProject1.Controls.GrayButton btnRight;
        /// <summary>
        /// Order matters here. The timer checks every 3000 ms, and the photos must be fetched
        /// before CreateControls runs because CreateControls gives this.photos to the scroll strip.
        /// </summary>
        public void Page_Loaded(object o, System.EventArgs e) {
            this.InitializeComponent();
            this._scrollTimer = new System.Windows.Browser.HtmlTimer();
            this._scrollTimer.Interval = 3000;
            this._scrollTimer.Tick += new System.EventHandler(this._scrollTimer_Tick);
            this._scrollTimer.Enabled = true;
            this.webService = new SilverlightProject1.FlickrService.WebService();
            // Synchronous call, so loading waits for the service. If the call throws,
            // CreateControls and the HTML text below never run.
            this.photos = this.webService.GetFlickr(this.pageIndex, SilverlightProject1.Controls.Constants.NUM_OF_PHOTOS_FROM_FLICKR);
            this.CreateControls();
            // Writes a text line into the host page element with id bottomText. If the element is
            // missing, GetElementByID yields null, the SetProperty call throws, and the empty
            // catch lets loading finish anyway.
            try {
                System.Windows.Browser.HtmlDocument doc = System.Windows.Browser.HtmlPage.Document;
                System.Windows.Browser.HtmlElement elem = doc.GetElementByID("bottomText");
                elem.SetProperty("innerHTML", "I created this demo to try out Silverlight V1.1, and I hope it may be useful f" +
                        "or other trying to learn. It uses Web Services | XLINQ | Custom Controls | Time" +
                        "rs | Animations | Silverlight -> HTML DOM");
            }
            catch (System.Exception) {
            }
        }
        /// <summary>
        /// Adds the image canvas, the scroll strip and then the two paging buttons to this canvas.
        /// The strip receives the current photos and forwards clicks to
        /// scrollCanv_PhotoClickedEvent.
        /// </summary>
        private void CreateControls() {
            this.imgCanvas = new SilverlightProject1.Controls.ImageCanvas();
            // This is a static setting, so it applies to every ImageCanvas, not only the one just
            // created.
            SilverlightProject1.Controls.ImageCanvas.RemoveArtWorkOnPhotoAdd = false;
            this.imgCanvas.Left = 0;
            this.imgCanvas.Top = SilverlightProject1.Controls.Constants.TOP_CANVAS_TOP_POS;
            this.imgCanvas.Width = 1000;
            this.Children.Add(this.imgCanvas);
            this.scrollCanv = new SilverlightProject1.Controls.ScrollCanvas();
            this.scrollCanv.Left = 0;
            this.scrollCanv.Top = SilverlightProject1.Controls.Constants.TOP_BANNER_HEIGHT;
            this.scrollCanv.Width = SilverlightProject1.Controls.Constants.SCROLL_CANVAS_WIDTH;
            this.scrollCanv.Height = SilverlightProject1.Controls.Constants.SCROLL_CANVAS_HEIGHT;
            this.Children.Add(this.scrollCanv);
            this.scrollCanv.Photos = this.photos;
            this.scrollCanv.PhotoClickedEvent += new SilverlightProject1.Controls.ScrollCanvas.photoClickedDelegate(this.scrollCanv_PhotoClickedEvent);
            this.btnLeft = new SilverlightProject1.Controls.GrayButton();
            // Z-index 1 keeps the button drawn above the strip, which is added earlier and spans
            // the same rows.
            this.btnLeft.SetValue(System.Windows.UIElement.ZIndexProperty, 1);
            this.btnLeft.Left = 0;
            // Centres the button vertically on the strip: 76 + (90 - 60) / 2 = 91 with the current
            // constants.
            this.btnLeft.Top = (SilverlightProject1.Controls.Constants.TOP_BANNER_HEIGHT + ((SilverlightProject1.Controls.Constants.SCROLL_CANVAS_HEIGHT - SilverlightProject1.Controls.Constants.SCROLL_BUTTON_HEIGHT) / 2));
            this.btnLeft.Width = SilverlightProject1.Controls.Constants.SCROLL_BUTTON_WIDTH;
            this.btnLeft.Height = SilverlightProject1.Controls.Constants.SCROLL_BUTTON_HEIGHT;
            // Both buttons start disabled. Only _scrollTimer_Tick enables them, once the counter
            // reaches photos.Length.
            this.btnLeft.IsEnabled = false;
            this.btnLeft.Text = "<";
            this.btnLeft.Click += new System.EventHandler(this.btnLeft_Click);
            this.Children.Add(this.btnLeft);
            this.btnRight = new SilverlightProject1.Controls.GrayButton();
            this.btnRight.SetValue(System.Windows.UIElement.ZIndexProperty, 1);
            // Uses this canvas's own Width, so that must already be set when CreateControls runs.
            // For a width of 800, the button sits at 800 - 15 = 785.
            this.btnRight.Left = (this.Width - SilverlightProject1.Controls.Constants.SCROLL_BUTTON_WIDTH);
            this.btnRight.Top = (SilverlightProject1.Controls.Constants.TOP_BANNER_HEIGHT + ((SilverlightProject1.Controls.Constants.SCROLL_CANVAS_HEIGHT - SilverlightProject1.Controls.Constants.SCROLL_BUTTON_HEIGHT) / 2));
            this.btnRight.Width = SilverlightProject1.Controls.Constants.SCROLL_BUTTON_WIDTH;
            this.btnRight.Height = SilverlightProject1.Controls.Constants.SCROLL_BUTTON_HEIGHT;
            this.btnRight.IsEnabled = false;
            this.btnRight.Click += new System.EventHandler(this.btnRight_Click);
            this.btnRight.Text = ">";
            this.Children.Add(this.btnRight);
        }
        private void _scrollTimer_Tick(object sender, System.EventArgs e) {
            // The paging buttons stay disabled until every thumbnail this page requested has been
            // counted in the static counter; until then the timer keeps ticking.
            if ((Page.NumberOfRequestedImagesLoaded == this.photos.Length)) {
                // On page 1 only the right button comes back on.
                if ((this.pageIndex > 1)) {
                    this.btnLeft.IsEnabled = true;
                }
                this.btnRight.IsEnabled = true;
                // Resetting to 0 lets the next page start counting from zero. Without it the
                // counter would carry over and never match the next page's Length.
                lock (this) {
                    Page.NumberOfRequestedImagesLoaded = 0;
                }
                // Polling stops once the buttons are enabled. A paging click turns it back on.
                this._scrollTimer.Enabled = false;
            }
        }
        /// <summary>
        /// Moves back one page. It clears the strip's old children before assigning the new array,
        /// refetches synchronously and restarts polling. Both buttons are disabled so no second
        /// click can fire before the new thumbnails are counted. For example, going from page 2 to
        /// page 1 leaves the left button disabled when the timer next succeeds.
        /// </summary>
        private void btnLeft_Click(object sender, System.EventArgs e) {
            this.pageIndex--;
            this.scrollCanv.Children.Clear();
            this.photos = this.webService.GetFlickr(this.pageIndex, SilverlightProject1.Controls.Constants.NUM_OF_PHOTOS_FROM_FLICKR);
            this.scrollCanv.Photos = this.photos;
            this._scrollTimer.Enabled = true;
            this._scrollTimer.Start();
            this.btnLeft.IsEnabled = false;
            this.btnRight.IsEnabled = false;
        }
        /// <summary>
        /// Moves forward one page in the same steps as btnLeft_Click. pageIndex has no upper bound
        /// here, so the service decides what a page past the end returns.
        /// </summary>
        private void btnRight_Click(object sender, System.EventArgs e) {
            this.pageIndex++;
            this.scrollCanv.Children.Clear();
            this.photos = this.webService.GetFlickr(this.pageIndex, SilverlightProject1.Controls.Constants.NUM_OF_PHOTOS_FROM_FLICKR);
            this.scrollCanv.Photos = this.photos;
            this._scrollTimer.Enabled = true;
            this._scrollTimer.Start();
            this.btnLeft.IsEnabled = false;
            this.btnRight.IsEnabled = false;
        }
        /// <summary>
        /// Passes the clicked photo record directly to the large canvas.
        /// </summary>
        private void scrollCanv_PhotoClickedEvent(SilverlightProject1.FlickrService.PhotoInfo file) {
            this.imgCanvas.AddPhoto(file);
        }
        /// <summary>
        /// Empty, although Page_Loaded calls it before doing anything else.
        /// </summary>
        private void InitializeComponent() {
        }
    }
}
namespace SilverlightProject1.Controls {
    /// <summary>
    /// Decorative control. It loads its visual tree from an embedded XAML resource and scatters ten
    /// pulsing rings over it at fixed coordinates, with alternating pulse directions.
    /// </summary>
    public class ArtyCanvas : System.Windows.Controls.Control {
        private System.Windows.FrameworkElement _actualControl;
        public ArtyCanvas() {
            // The resource name must match the embedded manifest name exactly. If the resource is
            // missing, GetManifestResourceStream gives null and the StreamReader constructor
            // throws.
            System.IO.Stream stream = this.GetType().Assembly.GetManifestResourceStream("SilverlightProject1.Controls.ArtyCanvas.xaml");
            this._actualControl = this.InitializeFromXaml(new System.IO.StreamReader(stream).ReadToEnd());
            stream.Close();
            // Arguments are left, top, diameter and whether the ring pulses from the beginning or
            // the end. For example, the first ring is 80 pixels across at (180, 120).
            this.AddRing(180, 120, 80, true);
            this.AddRing(245, 175, 40, false);
            this.AddRing(400, 270, 20, false);
            this.AddRing(450, 280, 30, true);
            this.AddRing(470, 290, 40, false);
            this.AddRing(650, 450, 50, true);
            this.AddRing(640, 470, 30, true);
            this.AddRing(750, 470, 120, false);
            this.AddRing(100, 420, 160, false);
            this.AddRing(650, 240, 30, true);
        }
        /// <summary>
        /// Left and Top read and write the attached Canvas properties, so they only place the
        /// control when its parent is a Canvas.
        /// </summary>
        public double Left {
            get {
                return ((double)(this.GetValue(System.Windows.Controls.Canvas.LeftProperty)));
            }
            set {
                this.SetValue(System.Windows.Controls.Canvas.LeftProperty, value);
            }
        }
        public double Top {
            get {
                return ((double)(this.GetValue(System.Windows.Controls.Canvas.TopProperty)));
            }
            set {
                this.SetValue(System.Windows.Controls.Canvas.TopProperty, value);
            }
        }
        private static System.Random _random = new System.Random();
        /// <summary>
        /// Assumes the XAML root is a Canvas, because the cast below throws otherwise. Width is
        /// also used as Height, so every ring is round.
        /// </summary>
        private void AddRing(int left, int top, int width, bool pulseFromBeginning) {
            SilverlightProject1.Controls.Ring ring = new SilverlightProject1.Controls.Ring(pulseFromBeginning);
            ring.Left = left;
            ring.Top = top;
            ring.Width = width;
            ring.Height = width;
            // Z-index 1 draws the rings above other children of the root that keep the default
            // index.
            ring.SetValue(System.Windows.UIElement.ZIndexProperty, 1);
            ((System.Windows.Controls.Canvas)(this._actualControl)).Children.Add(ring);
        }
    }
}
namespace SilverlightProject1.Controls {
    internal enum ActionType {
        Selecting = 0,
        Moving = 1,
        RotatingScaling = 2,
    }
    /// <summary>
    /// Pixel sizes and a page size shared through public static fields. They are not readonly, so
    /// any code can change them, and Page reads them each time it lays out controls.
    /// </summary>
    public class Constants {
        public static int TOP_BANNER_HEIGHT = 76;
        public static int TOP_CANVAS_TOP_POS = 136;
        public static int SCROLL_BUTTON_HEIGHT = 60;
        public static int SCROLL_BUTTON_WIDTH = 15;
        public static int SCROLL_CANVAS_HEIGHT = 90;
        public static int SCROLL_CANVAS_WIDTH = 2000;
        public static int SMALL_PHOTO_HEIGHT = 50;
        /// <summary>
        /// The number of photos asked for per page. The timer compares against the length actually
        /// returned, not this value.
        /// </summary>
        public static int NUM_OF_PHOTOS_FROM_FLICKR = 24;
    }
}
namespace SilverlightProject1.Controls {
    /// <summary>
    /// Three concentric ellipses loaded from embedded XAML, with two storyboards found by name. The
    /// constructor flag chooses which storyboard starts once the control is loaded.
    /// </summary>
    internal class Ring : System.Windows.Controls.Control {
        private System.Windows.FrameworkElement _root;
        private System.Windows.Media.Animation.Storyboard _pulseRingsFromBeginning;
        private System.Windows.Media.Animation.Storyboard _pulseRingsFromEnd;
        private System.Windows.Shapes.Ellipse _elipseSmall;
        private System.Windows.Shapes.Ellipse _elipseMedium;
        private System.Windows.Shapes.Ellipse _elipseBig;
        private bool _PulseFromBeginning = true;
        public Ring(bool PulseFromBeginning) {
            System.IO.Stream stream = this.GetType().Assembly.GetManifestResourceStream("SilverlightProject1.Controls.Ring.xaml");
            this._root = this.InitializeFromXaml(new System.IO.StreamReader(stream).ReadToEnd());
            stream.Close();
            this._PulseFromBeginning = PulseFromBeginning;
            // Sets the root background to transparent.
            this._root.SetValue(System.Windows.Controls.Panel.BackgroundProperty, System.Windows.Media.Colors.Transparent);
            // FindName returns null for a name absent from the XAML. The cast still succeeds, and
            // the failure shows up later as an exception in Begin or in the size setters.
            this._pulseRingsFromBeginning = ((System.Windows.Media.Animation.Storyboard)(this._root.FindName("pulseRingsFromBeginning")));
            this._pulseRingsFromEnd = ((System.Windows.Media.Animation.Storyboard)(this._root.FindName("pulseRingsFromEnd")));
            this._elipseSmall = ((System.Windows.Shapes.Ellipse)(this._root.FindName("elipseSmall")));
            this._elipseMedium = ((System.Windows.Shapes.Ellipse)(this._root.FindName("elipseMedium")));
            this._elipseBig = ((System.Windows.Shapes.Ellipse)(this._root.FindName("elipseBig")));
            // Starting the animation waits for Loaded, when the root is in the visual tree, rather
            // than happening in the constructor.
            this._root.Loaded += new System.EventHandler(this._root_Loaded);
        }
        private void _root_Loaded(object sender, System.EventArgs e) {
            if (this._PulseFromBeginning) {
                this._pulseRingsFromBeginning.Begin();
            }
            else {
                this._pulseRingsFromEnd.Begin();
            }
        }
        public double Left {
            get {
                return ((double)(this.GetValue(System.Windows.Controls.Canvas.LeftProperty)));
            }
            set {
                this.SetValue(System.Windows.Controls.Canvas.LeftProperty, value);
            }
        }
        public double Top {
            get {
                return ((double)(this.GetValue(System.Windows.Controls.Canvas.TopProperty)));
            }
            set {
                this.SetValue(System.Windows.Controls.Canvas.TopProperty, value);
            }
        }
        /// <summary>
        /// Setting Width stores it on the root, but sizes the ellipses at 25, 50 and 75 percent of
        /// the root's Height and recentres them. AddRing sets Width first and Height second, so the
        /// Height setter recomputes everything from the final size. For a width of 80 the ellipses
        /// become 20, 40 and 60 across.
        /// </summary>
        public double Width {
            get {
                return this._root.Width;
            }
            set {
                this._root.Width = value;
                this._elipseSmall.Width = (this._elipseSmall.Height = (this._root.Height * 0.25));
                this.CentreObject(this._elipseSmall);
                this._elipseMedium.Width = (this._elipseMedium.Height = (this._root.Height * 0.5));
                this.CentreObject(this._elipseMedium);
                this._elipseBig.Width = (this._elipseBig.Height = (this._root.Height * 0.75));
                this.CentreObject(this._elipseBig);
            }
        }
        /// <summary>
        /// Mirrors the Width setter. This is the call whose ellipse sizes last when AddRing sets
        /// Width then Height.
        /// </summary>
        public double Height {
            get {
                return this._root.Height;
            }
            set {
                this._root.Height = value;
                this._elipseSmall.Width = (this._elipseSmall.Height = (this._root.Height * 0.25));
                this.CentreObject(this._elipseSmall);
                this._elipseMedium.Width = (this._elipseMedium.Height = (this._root.Height * 0.5));
                this.CentreObject(this._elipseMedium);
                this._elipseBig.Width = (this._elipseBig.Height = (this._root.Height * 0.75));
                this.CentreObject(this._elipseBig);
            }
        }
        /// <summary>
        /// Centres an ellipse on the root using the root's current size. For a root 80 across and
        /// an ellipse of 60, Left and Top are both 40 - 30 = 10.
        /// </summary>
        private void CentreObject(System.Windows.Shapes.Ellipse elipse) {
            elipse.SetValue(System.Windows.Controls.Canvas.LeftProperty, ((this._root.Width / 2) 
                        - (elipse.Width / 2)));
            elipse.SetValue(System.Windows.Controls.Canvas.TopProperty, ((this._root.Height / 2) 
                        - (elipse.Height / 2)));
        }
    }
}
