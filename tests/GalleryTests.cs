using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Xml.Linq;
using SilverlightHost;
using SilverlightProject1;
using SilverlightProject1.Controls;
using SilverlightProject1.FlickrService;
using Xunit;

// The page's state is static (the image counter, the host), so the tests run one at a time.
public class GalleryTests
{
    /// <summary>
    /// The listener is started once for the whole class, on localhost:49505, from the photos folder
    /// beside the test binaries, and it is never stopped. HttpListener.Start would fail if the same
    /// prefix were taken a second time.
    /// </summary>
    static GalleryTests() => WebSite1.Program.Start(Path.Combine(AppContext.BaseDirectory, "photos"));

    private static Page Load()
    {
        // The counter is static, so it outlives a page. It is zeroed before Start, which builds
        // the page and raises Loaded, so a count from an earlier test cannot carry over.
        Page.NumberOfRequestedImagesLoaded = 0;
        return (Page)PluginHost.Start(Path.Combine(AppContext.BaseDirectory, "Page.xaml"), 1000, 800, "bottomText");
    }

    /// <summary>
    /// Looks only at the panel's direct children, not deeper. First throws if no child of type T is
    /// there.
    /// </summary>
    private static T Find<T>(Panel panel) => panel.Children.OfType<T>().First();

    /// <summary>
    /// Relies on a page timer having ticked within 4 seconds. The tick runs on a timer thread, so
    /// the test thread only waits.
    /// </summary>
    private static void WaitForTick() => Thread.Sleep(4000);

    private static void Send(UIElement element, string input, double x = 0, double y = 0) => PluginHost.Input(element, input, x, y);

    /// <summary>
    /// Both events go to the same element and, as Input does for these two, bubble up through its
    /// parents.
    /// </summary>
    private static void Click(UIElement element)
    {
        Send(element, "MouseLeftButtonDown");
        Send(element, "MouseLeftButtonUp");
    }

    // Clicks thumbnail `index` of the strip and returns the photo it drops on the board.
    private static Photo Open(Page page, int index)
    {
        // Only MouseLeftButtonUp is sent, to the thumbnail's element named image. The new photo is
        // taken to be the board's last Photo child.
        Send((Image)Find<ScrollCanvas>(page).Children[index].FindName("image"), "MouseLeftButtonUp");
        return Find<ImageCanvas>(page).Children.OfType<Photo>().Last();
    }

    private static T Part<T>(Photo photo, string name) => (T)photo.FindName(name);

    [Fact]
    public void StartShowsBoardArtworkStripOfPageOneAndDisabledButtonsAndFooter()
    {
        var page = Load();
        var strip = Find<ScrollCanvas>(page);
        // 24 is the page size asked of the service, and photos.xml holds more photos than that.
        Assert.Equal(24, strip.Children.Count);
        Assert.All(strip.Children, thumbnail => Assert.Equal(Visibility.Visible, ((Control)thumbnail).Content.Visibility));
        Assert.Single(Find<ImageCanvas>(page).Children.OfType<ArtyCanvas>());
        Assert.Equal(new[] { "<", ">" }, page.Children.OfType<GrayButton>().Select(button => button.Text));
        Assert.All(page.Children.OfType<GrayButton>(), button => Assert.False(button.IsEnabled));
        Assert.StartsWith("I created this demo", (string)HtmlPage.Document.GetElementByID("bottomText").GetProperty("innerHTML"));
    }

    [Fact]
    public void PagingWaitsForTheThumbnailsAndWalksToTheOnePhotoPageAndBack()
    {
        var page = Load();
        var strip = Find<ScrollCanvas>(page);
        var buttons = page.Children.OfType<GrayButton>().ToArray();
        string FirstId() => ((SmallPhoto)strip.Children[0]).File.Id;
        WaitForTick();
        // On page 1 only the next button comes on, and only after the tick.
        Assert.Equal((false, true), (buttons[0].IsEnabled, buttons[1].IsEnabled));
        Click(buttons[1]);
        // Page 2 skips (2 - 1) * 24 = 24 photos, so it starts at the 25th, id 2025. Both buttons
        // stay off until the next tick.
        Assert.Equal(("2025", 24), (FirstId(), strip.Children.Count));
        Assert.Equal((false, false), (buttons[0].IsEnabled, buttons[1].IsEnabled));
        WaitForTick();
        Assert.Equal((true, true), (buttons[0].IsEnabled, buttons[1].IsEnabled));
        Click(buttons[1]);
        // Page 3 skips 48 photos and finds one left, id 2049, so the strip shrinks to a single
        // thumbnail.
        Assert.Equal("2049", FirstId());
        Assert.Single(strip.Children);
        WaitForTick();
        Assert.True(buttons[0].IsEnabled);
        Click(buttons[0]);
        Assert.Equal(("2025", 24), (FirstId(), strip.Children.Count));
    }

    [Fact]
    public void DraggingTheStripMovesItLeftButNeverRightOfItsStartNorPastHalfItsWidth()
    {
        var strip = Find<ScrollCanvas>(Load());
        // The press is at x 500, so the moves to 400 and then 300 put Left at 300 - 500 = -200.
        Send(strip, "MouseLeftButtonDown", 500, 100);
        foreach (var x in new[] { 500, 400, 300 })
            Send(strip, "MouseMove", x, 100);
        Assert.Equal(-200, strip.Left);
        // 900 would put the strip 400 right of its start, and -5000 far past half its width. Each
        // such move is dropped rather than clamped, so Left stays -200.
        Send(strip, "MouseMove", 900, 100);
        Assert.Equal(-200, strip.Left);
        Send(strip, "MouseMove", -5000, 100);
        Assert.Equal(-200, strip.Left);
        Send(strip, "MouseLeftButtonUp");
        // After the button is released, moves no longer drag the strip.
        Send(strip, "MouseMove", 100, 100);
        Assert.Equal(-200, strip.Left);
    }

    [Fact]
    public void HoveringAThumbnailEnlargesItAtFullOpacityAndLeavingDimsIt()
    {
        var thumbnail = (SmallPhoto)Find<ScrollCanvas>(Load()).Children[0];
        var image = (Image)thumbnail.FindName("image");
        var scale = (ScaleTransform)thumbnail.FindName("scaleTransform");
        Send(image, "MouseEnter");
        // Entering the image scales the thumbnail by 1.5 and raises both the image and the
        // thumbnail content to full opacity. Leaving returns the scale to 1, the image to 0.3 and
        // the content to 0.5.
        Assert.Equal((1.5, 1.5, 1.0, 1.0), (scale.ScaleX, scale.ScaleY, image.Opacity, thumbnail.Content.Opacity));
        Send(image, "MouseLeave");
        Assert.Equal((1.0, 1.0, 0.3, 0.5), (scale.ScaleX, scale.ScaleY, image.Opacity, thumbnail.Content.Opacity));
    }

    [Fact]
    public void ClickingAThumbnailDropsItsTitledPhotoOnTheBoardAndFadesTheArtwork()
    {
        var page = Load();
        var photos = new[] { Open(page, 0), Open(page, 1) };
        // The second expected title is its first 20 characters followed by three dots.
        Assert.Equal(new[] { "Photo 1", "Evening light over t..." }, photos.Select(photo => Part<TextBlock>(photo, "imgText").Text));
        foreach (var photo in photos)
        {
            var translate = Part<TranslateTransform>(photo, "translateTransform");
            Assert.Equal((Visibility.Visible, 1.0), (photo.Content.Visibility, photo.Content.Opacity));
            // The X range is the 1000 board width less the 270 photo width.
            Assert.InRange(translate.X, 0, 1000 - 270);
            // The Y range is the board height, 800 less the 136 the strip takes, less the 300
            // photo height, so 0 to 364.
            Assert.InRange(translate.Y, 0, 800 - 136 - 300);
            Assert.InRange(Part<RotateTransform>(photo, "rotateTransform").Angle, -30, 29);
        }
        Assert.Equal(0.3, Find<ImageCanvas>(page).Children.OfType<ArtyCanvas>().Single().Opacity);
    }

    [Fact]
    public void DraggingTheHandlesMovesRotatesAndScalesAPhotoUntilReleaseOrLeavingTheBoard()
    {
        var page = Load();
        var board = Find<ImageCanvas>(page);
        var photo = Open(page, 0);
        Open(page, 1);
        var translate = Part<TranslateTransform>(photo, "translateTransform");
        var (x, y) = (translate.X, translate.Y);
        // Pressing the move handle must bring the photo to the top, as the last child of the
        // board. Later moves go to the board itself, not to the handle.
        Send(Part<Canvas>(photo, "translateControls"), "MouseLeftButtonDown", 100, 100);
        Assert.Same(photo, board.Children.Last());
        Send(board, "MouseMove", 110, 95);
        // The move from (100, 100) to (110, 95) shifts the photo by (+10, -5).
        Assert.Equal((x + 10, y - 5), (translate.X, translate.Y));
        Send(board, "MouseLeftButtonUp");
        Send(board, "MouseMove", 300, 300);
        Assert.Equal((x + 10, y - 5), (translate.X, translate.Y));

        var rotate = Part<RotateTransform>(photo, "rotateTransform");
        var scale = Part<ScaleTransform>(photo, "scaleTransform");
        // The centre is the photo's offset plus half of 270 x 300.
        var (centerX, centerY, angle) = (translate.X + 135, translate.Y + 150, rotate.Angle);
        // The press is 100 right of the centre and the move goes to 100 below it. That turns the
        // vector by 90 degrees at the same length, so the angle grows by 90 and the scale stays 1.
        // Rounding removes trigonometry noise.
        Send(Part<Canvas>(photo, "rotateScaleControls"), "MouseLeftButtonDown", centerX + 100, centerY);
        Send(board, "MouseMove", centerX, centerY + 100);
        Assert.Equal((angle + 90, 1), (Math.Round(rotate.Angle, 6), Math.Round(scale.ScaleX, 6)));
        // Twice the press distance from the centre gives scale 2.
        Send(board, "MouseMove", centerX, centerY + 200);
        Assert.Equal((2.0, 2.0), (scale.ScaleX, scale.ScaleY));
        // Leaving the board ends the drag, so the later move to 400 below the centre changes
        // nothing.
        Send(board, "MouseLeave");
        Send(board, "MouseMove", centerX, centerY + 400);
        Assert.Equal(2.0, scale.ScaleX);
    }

    [Fact]
    public void PhotoControlsShowOnHoverAndWaitForAnotherPhotosDragToEnd()
    {
        var page = Load();
        var (dragged, other) = (Open(page, 0), Open(page, 1));
        var (draggedControls, otherControls) = (Part<Canvas>(dragged, "allControls"), Part<Canvas>(other, "allControls"));
        Send(draggedControls, "MouseEnter");
        // Hover shows the controls at 0.4, and leaving hides them at 0.
        Assert.Equal(0.4, draggedControls.Opacity);
        Send(draggedControls, "MouseLeave");
        Assert.Equal(0, draggedControls.Opacity);

        Send(draggedControls, "MouseEnter");
        Send(Part<Canvas>(dragged, "translateControls"), "MouseLeftButtonDown");
        Send(draggedControls, "MouseLeave");
        Send(otherControls, "MouseEnter");
        // While one photo is dragged, leaving it keeps its controls shown, and hovering another
        // photo does not show that photo's controls.
        Assert.Equal((0.4, 0.0), (draggedControls.Opacity, otherControls.Opacity));
        Send(Find<ImageCanvas>(page), "MouseLeftButtonUp");
        // Releasing on the board ends the drag. The dragged photo's controls hide, and the other
        // photo, still hovered, shows its own.
        Assert.Equal((0.0, 0.4), (draggedControls.Opacity, otherControls.Opacity));
    }

    [Fact]
    public void ClosingTheLastPhotoBringsTheArtworkBackOrRecreatesIt()
    {
        var page = Load();
        var board = Find<ImageCanvas>(page);
        var artwork = Find<ArtyCanvas>(board);
        var photos = new[] { Open(page, 0), Open(page, 1) };
        Send(Part<Image>(photos[0], "imgClose"), "MouseLeftButtonUp");
        // The board holds the artwork plus one photo, and the artwork stays faded while any photo
        // is left.
        Assert.Equal((2, 0.3), (board.Children.Count, artwork.Opacity));
        Send(Part<Image>(photos[1], "imgClose"), "MouseLeftButtonUp");
        // Closing the last photo leaves only the artwork, brought back to full opacity.
        Assert.Equal((1, 1.0), (board.Children.Count, artwork.Opacity));

        // The flag is static and Load does not reset it, so it stays true for tests that run after
        // this one in the same process.
        ImageCanvas.RemoveArtWorkOnPhotoAdd = true;
        var photo = Open(page, 2);
        Assert.Equal(new UIElement[] { photo }, board.Children);
        Send(Part<Image>(photo, "imgClose"), "MouseLeftButtonUp");
        Assert.Equal(1.0, Assert.IsType<ArtyCanvas>(Assert.Single(board.Children)).Opacity);
        // With the flag set, adding a photo took the artwork off the board. Closing that photo
        // puts a new ArtyCanvas on the board, not the old one.
        Assert.NotSame(artwork, board.Children[0]);
    }

    [Fact]
    public void ResizingTheBrowserAreaResizesTheBoardBelowTheStrip()
    {
        var page = Load();
        var board = Find<ImageCanvas>(page);
        PluginHost.Resize(1200, 900);
        // The board takes the full width and the height less the 136 the strip takes: 900 - 136 =
        // 764.
        Assert.Equal((1200.0, 764.0), (board.Width, board.Height));
        PluginHost.Resize(200, 200);
        // At 200 x 200 the board is smaller than a 270 x 300 photo, so the new photo is expected
        // at (0, 0).
        var translate = Part<TranslateTransform>(Open(page, 0), "translateTransform");
        Assert.Equal((0.0, 0.0), (translate.X, translate.Y));
    }

    [Fact]
    public void GrayButtonHighlightsClicksOnPressAndReleaseAndIgnoresInputWhenDisabled()
    {
        // The button is made outside the page, so it never joins the live tree.
        var button = new GrayButton { Width = 100, Height = 60, Text = "<" };
        var (clicks, releases) = (0, 0);
        button.Click += (sender, e) => clicks++;
        button.MouseUp += (sender, e) => releases++;
        var highlight = (Rectangle)button.FindName("highlight");
        var background = (Rectangle)button.FindName("background");
        var text = (TextBlock)button.FindName("text");
        // The text is centred in 100 x 60. Its size comes from the stub's measure, where each
        // character is half the font size wide.
        Assert.Equal((50 - text.ActualWidth / 2, 30 - text.ActualHeight / 2), ((double)text.GetValue(Canvas.LeftProperty), (double)text.GetValue(Canvas.TopProperty)));
        Send(button, "MouseEnter");
        Assert.Equal(1, highlight.Opacity);
        Send(button, "MouseLeave");
        Assert.Equal(0, highlight.Opacity);
        // A release without a press counts as MouseUp but not as Click. A press followed by a
        // release counts as both.
        Send(background, "MouseLeftButtonUp");
        Assert.Equal((0, 1), (clicks, releases));
        Click(background);
        Assert.Equal((1, 2), (clicks, releases));

        var enabledFill = background.Fill;
        button.IsEnabled = false;
        Assert.Equal(Colors.LightGray, ((SolidColorBrush)background.Fill).Color);
        Send(button, "MouseEnter");
        Click(background);
        // While disabled, the button shows no highlight and counts neither clicks nor releases.
        Assert.Equal((0.0, 1, 2), (highlight.Opacity, clicks, releases));
        button.IsEnabled = true;
        // Enabling the button again restores the very Brush it had before, not a copy.
        Assert.Same(enabledFill, background.Fill);
    }

    [Fact]
    public void ArtworkHasTenRingsOfThreeCentredEllipsesPulsingOnceLoaded()
    {
        var artwork = Find<ArtyCanvas>(Find<ImageCanvas>(Load()));
        var rings = ((Panel)artwork.Content).Children.Cast<Ring>().ToArray();
        // The stub's Storyboard.Begin jumps straight to each animation's To value, so the
        // opacities read below are end values and need no wait.
        Assert.Equal(10, rings.Length);
        foreach (var ring in rings)
            foreach (var (name, share) in new[] { ("elipseSmall", 0.25), ("elipseMedium", 0.5), ("elipseBig", 0.75) })
            {
                var ellipse = (Ellipse)ring.FindName(name);
                // The ellipses are 25, 50 and 75 percent of the ring width. Each is centred, so
                // for a ring 100 wide the big one sits at (100 - 75) / 2 = 12.5.
                Assert.Equal((ring.Width * share, ring.Width * share), (ellipse.Width, ellipse.Height));
                Assert.Equal(((ring.Width - ellipse.Width) / 2, (ring.Width - ellipse.Width) / 2), ((double)ellipse.GetValue(Canvas.LeftProperty), (double)ellipse.GetValue(Canvas.TopProperty)));
            }
        // The first ring pulses from the beginning (its small ellipse lit), the second from the end.
        Assert.Equal((1.0, 0.3), (((Ellipse)rings[0].FindName("elipseSmall")).Opacity, ((Ellipse)rings[0].FindName("elipseBig")).Opacity));
        Assert.Equal((0.3, 1.0), (((Ellipse)rings[1].FindName("elipseSmall")).Opacity, ((Ellipse)rings[1].FindName("elipseBig")).Opacity));
    }

    [Fact]
    public async Task TheServiceProxyReturnsEachPageInOrderSynchronouslyAndAsynchronously()
    {
        var service = new WebService();
        var photos = XElement.Load(Path.Combine(AppContext.BaseDirectory, "photos", "photos.xml")).Elements().ToArray();
        var first = service.GetFlickr(1, 24);
        // The first page must match, in order, the first 24 records of photos.xml.
        Assert.Equal(photos.Take(24).Select(photo => (string)photo.Attribute("id")), first.Select(photo => photo.Id));
        var record = photos[0];
        Assert.Equal(((string)record.Attribute("owner"), (string)record.Attribute("title"), (string)record.Attribute("secret"), (string)record.Attribute("server"), (string)record.Attribute("farm"), true, true, false),
            (first[0].Owner, first[0].Title, first[0].Secret, first[0].Server, first[0].Farm, first[0].IsPublic, first[0].IsFriend, first[0].IsFamily));
        Assert.Equal("2049", Assert.Single(service.GetFlickr(3, 24)).Id);
        // Page 3 holds the one photo left after 48, and page 4 is past the end, so it is empty.
        Assert.Empty(service.GetFlickr(4, 24));

        var answered = new TaskCompletionSource<PhotoInfo[]>();
        // The callback runs on a thread-pool continuation. EndGetFlickr is called there, and the
        // TaskCompletionSource hands the answer back to the awaiting test.
        service.BeginGetFlickr(2, 24, result => answered.SetResult(service.EndGetFlickr(result)), null);
        Assert.Equal(service.GetFlickr(2, 24).Select(photo => photo.Id), (await answered.Task).Select(photo => photo.Id));
    }

    [Fact]
    public void AThumbnailWhosePictureFailsToDownloadStaysCollapsedWhileTheOthersShow()
    {
        var found = new WebService().GetFlickr(1, 1)[0];
        // The second entry has a real id but the wrong secret, so the site answers its picture
        // with 404.
        var strip = new ScrollCanvas { Photos = new[] { found, new PhotoInfo { Id = found.Id, Secret = "wrong" } } };
        // This is checked right after Photos is set, because the stub's Downloader.Send is
        // synchronous. The failed picture raises no Completed, so its thumbnail stays Collapsed.
        Assert.Equal(new[] { Visibility.Visible, Visibility.Collapsed }, strip.Children.Select(thumbnail => ((Control)thumbnail).Content.Visibility));
    }
}
