// Stand-in for the Silverlight 1.1 plug-in runtime: mouse events, downloads, the web service proxy
// base, the browser host and its HTML page and timer. Downloads and service calls make real HTTP
// requests; the timer is a real timer whose ticks take the host's lock, as the plug-in's UI thread.
using System.Text;
using System.Text.Json;
using System.Windows.Controls;
using SilverlightHost;

namespace System.Windows.Input
{
    public delegate void MouseEventHandler(object sender, MouseEventArgs e);

    public class MouseEventArgs : EventArgs
    {
        internal Point Position;

        // Null gives the page position; an element gives it less that element's and its ancestors' Canvas.Left/Top.
        public Point GetPosition(UIElement relativeTo)
        {
            var position = Position;
            // The offsets come only from Canvas.Left and Canvas.Top, and RenderTransform is
            // ignored. In Silverlight the position is given in the element's transformed
            // coordinates.
            for (var element = relativeTo; element != null; element = element.Parent)
                position = new Point(position.X - (double)element.GetValue(Canvas.LeftProperty), position.Y - (double)element.GetValue(Canvas.TopProperty));
            return position;
        }
    }
}

namespace System.Windows
{
    public class Downloader
    {
        internal static readonly HttpClient Http = new();
        private HttpRequestMessage _request;
        internal byte[] Body;

        public event EventHandler Completed;

        public void Open(string verb, Uri uri) => _request = new HttpRequestMessage(new HttpMethod(verb), uri);

        // A failed request raises no Completed.
        public void Send()
        {
            // Send blocks until the answer is in and raises Completed before it returns, unlike
            // the plug-in's Downloader, which downloads asynchronously.
            var response = Http.Send(_request);
            if (!response.IsSuccessStatusCode)
                return;
            Body = response.Content.ReadAsByteArrayAsync().Result;
            Completed?.Invoke(this, EventArgs.Empty);
        }
    }
}

namespace System.Windows.Interop
{
    public static class BrowserHost
    {
        public static double ActualWidth { get; private set; }
        public static double ActualHeight { get; private set; }

        public static event EventHandler Resize;

        internal static void SetSize(double width, double height)
        {
            if (width == ActualWidth && height == ActualHeight)
                return;
            ActualWidth = width;
            ActualHeight = height;
            Resize?.Invoke(null, EventArgs.Empty);
        }
    }
}

namespace System.Windows.Browser
{
    public class HtmlTimer
    {
        internal static readonly List<HtmlTimer> All = new();
        private readonly Timer _timer;
        private bool _enabled;

        public HtmlTimer()
        {
            _timer = new Timer(_ =>
            {
                lock (PluginHost.Sync)
                    if (_enabled)
                        Tick?.Invoke(this, EventArgs.Empty);
            });
            All.Add(this);
        }

        public event EventHandler Tick;

        public int Interval { get; set; }

        public bool Enabled
        {
            get => _enabled;
            set
            {
                _enabled = value;
                _timer.Change(value ? Interval : Timeout.Infinite, Interval);
            }
        }

        public void Start() => Enabled = true;
    }

    public static class HtmlPage
    {
        public static HtmlDocument Document { get; internal set; }
    }

    public class HtmlDocument
    {
        private readonly Dictionary<string, HtmlElement> _elements;

        internal HtmlDocument(string[] ids)
        {
            _elements = ids.ToDictionary(id => id, id => new HtmlElement());
        }

        public HtmlElement GetElementByID(string id) => _elements.GetValueOrDefault(id);
    }

    public class HtmlElement
    {
        private readonly Dictionary<string, object> _properties = new();

        public void SetProperty(string name, object value) => _properties[name] = value;

        public object GetProperty(string name) => _properties.GetValueOrDefault(name);
    }
}

namespace System.Windows.Browser.Net
{
    // Posts the parameters as a JSON object to Url/method and reads the JSON answer as element 0 of the result.
    public class SoapHttpClientProtocol
    {
        public string Url { get; set; }

        public class ServiceParameter
        {
            internal readonly string Name;
            internal readonly object Value;

            public ServiceParameter(string name, object value)
            {
                Name = name;
                Value = value;
            }
        }

        protected object[] Invoke(string methodName, ServiceParameter[] parameters, Type returnType)
        {
            var json = JsonSerializer.Serialize(parameters.ToDictionary(p => p.Name, p => p.Value));
            var request = new HttpRequestMessage(HttpMethod.Post, Url + "/" + methodName) { Content = new StringContent(json, Encoding.UTF8, "application/json") };
            var response = Downloader.Http.Send(request);
            response.EnsureSuccessStatusCode();
            return new[] { JsonSerializer.Deserialize(response.Content.ReadAsStream(), returnType) };
        }

        protected IAsyncResult BeginInvoke(string methodName, ServiceParameter[] parameters, Type returnType, AsyncCallback callback, object asyncState)
        {
            var call = Task.Factory.StartNew(state => Invoke(methodName, parameters, returnType), asyncState);
            call.ContinueWith(done => callback?.Invoke(done));
            return call;
        }

        protected object[] EndInvoke(IAsyncResult asyncResult) => ((Task<object[]>)asyncResult).GetAwaiter().GetResult();
    }
}
