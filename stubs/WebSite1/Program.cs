// Stand-in for the web site WebSite1 that the gallery talks to, on http://localhost:49505/WebSite1/:
// WebService.asmx/GetFlickr answers a page of the photo list in photos.xml, and DisplayImage.ashx
// answers the picture of the photo address it is given. The photo folder is the first argument.
using System.Net;
using System.Text.Json;
using System.Xml.Linq;

namespace WebSite1
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Start(args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "photos"));
            Console.WriteLine("WebSite1 is listening on http://localhost:49505/WebSite1/");
            Thread.Sleep(Timeout.Infinite);
        }

        public static HttpListener Start(string folder)
        {
            var photos = XElement.Load(Path.Combine(folder, "photos.xml")).Elements("photo").ToList();
            var listener = new HttpListener();
            listener.Prefixes.Add("http://localhost:49505/WebSite1/");
            listener.Start();
            Task.Run(() =>
            {
                while (listener.IsListening)
                {
                    var context = listener.GetContext();
                    Task.Run(() => Answer(context, photos, folder));
                }
            });
            return listener;
        }

        private static void Answer(HttpListenerContext context, List<XElement> photos, string folder)
        {
            byte[] body = null;
            var path = context.Request.Url.AbsolutePath;
            if (path.EndsWith("/WebService.asmx/GetFlickr"))
            {
                // {"pageIndex":1,"numOfImageToFetch":24}: pages count from 1, a page past the end is [].
                var query = JsonDocument.Parse(context.Request.InputStream).RootElement;
                var count = query.GetProperty("numOfImageToFetch").GetInt32();
                var page = photos.Skip((query.GetProperty("pageIndex").GetInt32() - 1) * count).Take(count);
                body = JsonSerializer.SerializeToUtf8Bytes(page.Select(photo => new
                {
                    Id = (string)photo.Attribute("id"),
                    Owner = (string)photo.Attribute("owner"),
                    Title = (string)photo.Attribute("title"),
                    Secret = (string)photo.Attribute("secret"),
                    Server = (string)photo.Attribute("server"),
                    Farm = (string)photo.Attribute("farm"),
                    IsPublic = (string)photo.Attribute("ispublic") == "1",
                    IsFriend = (string)photo.Attribute("isfriend") == "1",
                    IsFamily = (string)photo.Attribute("isfamily") == "1",
                }));
                context.Response.ContentType = "application/json";
            }
            else if (path.EndsWith("/DisplayImage.ashx"))
            {
                // URL=http://farm{Farm}.static.flickr.com/{Server}/{Id}_{Secret}_m.jpg
                var name = (context.Request.QueryString["URL"] ?? "").Split('/').Last().Split('_');
                var file = Path.Combine(folder, name[0] + ".jpg");
                if (name.Length == 3 && photos.Any(photo => (string)photo.Attribute("id") == name[0] && (string)photo.Attribute("secret") == name[1]) && File.Exists(file))
                {
                    body = File.ReadAllBytes(file);
                    context.Response.ContentType = "image/jpeg";
                }
            }
            if (body == null)
                context.Response.StatusCode = 404;
            else
                context.Response.OutputStream.Write(body);
            context.Response.Close();
        }
    }
}
