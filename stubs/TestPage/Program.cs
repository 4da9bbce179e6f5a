// Stand-in for the browser page that hosts the plug-in: the start. It sets the browser area (width
// and height as arguments, 1000 x 800 unless given), makes the HTML document with its bottomText
// element, loads Page.xaml, waits past the first timer tick and prints the screen and bottomText.
using System.Windows.Browser;
using SilverlightHost;

var width = args.Length > 1 ? double.Parse(args[0]) : 1000;
var height = args.Length > 1 ? double.Parse(args[1]) : 800;
PluginHost.Start(Path.Combine(AppContext.BaseDirectory, "Page.xaml"), width, height, "bottomText");
Thread.Sleep(3500);
Console.Write(PluginHost.Dump());
lock (PluginHost.Sync)
    Console.WriteLine("bottomText: " + HtmlPage.Document.GetElementByID("bottomText").GetProperty("innerHTML"));
