// Stand-in for the platform's window: shows the app's visual tree as lines of text and acts on it as a user would.
using LordaNia.Data;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.Platform;

namespace MauiHost;

public sealed class TextScreen
{
    private readonly Window window;
    private int browserShown = Launcher.OpenedAddresses.Count;

    // Does what the Mac Catalyst AppDelegate does with the app from MauiProgram: its MainPage in a 1200x800 window
    public TextScreen(MauiApp app)
    {
        window = MauiPlatform.Show(app);
    }

    public Task QuitRequested => MauiPlatform.QuitRequested;

    // Until the app's UI thread has been quiet for a moment (longer than the search box waits for more typing)
    public static void WaitForQuiet() => UIThread.WaitForQuiet(TimeSpan.FromMilliseconds(800), TimeSpan.FromSeconds(5));

    // One command: tap TEXT, type FIELD TEXT, size W H; false when nothing took it
    public bool Execute(string command)
    {
        var parts = command.Trim().Split(' ', 2);
        var argument = parts.Length > 1 ? parts[1] : string.Empty;
        var done = parts[0] switch
        {
            "tap" => Tap(argument),
            "type" => Type(argument),
            "size" => Resize(argument),
            _ => false
        };
        WaitForQuiet();
        return done;
    }

    public string Render() => UIThread.Invoke(() =>
    {
        var lines = new List<string>();
        if (Shell.Current != null && window.Page is Shell)
        {
            lines.Add("== " + Shell.Current.CurrentState.Location);
        }
        foreach (var item in CurrentPage?.ToolbarItems ?? [])
        {
            lines.Add($"[{item.Text}]");
        }
        foreach (var element in Visible(window.Page!))
        {
            if (element is CollectionView { ItemsLayout: GridItemsLayout grid })
            {
                lines.Add($"({grid.Span} columns)");
            }
            if (element.Parent is CollectionView)
            {
                lines.Add("  - " + string.Join("  ", Visible(element).Select(Shown).Where(text => text.Length > 0)));
            }
            else if (element.Parent?.Parent is not CollectionView && !InItem(element))
            {
                var text = Decorated(element);
                if (text.Length > 0)
                {
                    lines.Add(text);
                }
            }
        }
        for (; browserShown < Launcher.OpenedAddresses.Count; browserShown++)
        {
            lines.Add("browser: " + Launcher.OpenedAddresses[browserShown]);
        }
        return string.Join(Environment.NewLine, lines);
    });

    private static Page? CurrentPage => Shell.Current?.CurrentPage ?? Application.Current?.MainPage;

    private bool Tap(string text) => UIThread.Invoke(() =>
    {
        // The first button, toolbar item or tappable element (items included) showing exactly TEXT, else the first whose
        // text holds it; what lies on top (ZIndex) first
        var shown = (CurrentPage?.ToolbarItems.Select(item => ((Element)item, item.Text ?? string.Empty)) ?? [])
            .Concat(Visible(window.Page!).Where(Tappable).OrderByDescending(ZIndex).Select(e => (e, Shown(e))))
            .Where(pair => pair.Item2.Length > 0)
            .ToList();
        // The platform hits the view under a touch point; here the target is chosen by the text it
        // shows instead, and when it takes no tap its parents are tried in turn up to the root.
        var target = shown.FirstOrDefault(pair => pair.Item2 == text).Item1 ?? shown.FirstOrDefault(pair => pair.Item2.Contains(text, StringComparison.Ordinal)).Item1;
        for (Element? element = target; element != null; element = element.Parent)
        {
            if (InputHandler.Tap(element))
            {
                return true;
            }
        }
        return false;
    });

    private bool Type(string argument)
    {
        var parts = argument.Split(' ', 2);
        var entry = UIThread.Invoke(() => CurrentPage?.FindByName(parts[0]) as Entry
            ?? Visible(window.Page!).OfType<Entry>().FirstOrDefault(e => e.Placeholder == parts[0]));
        if (entry == null)
        {
            return false;
        }
        // The whole text is set in one step, so TextChanged fires once, where typing on a platform
        // keyboard changes Text a character at a time.
        InputHandler.Type(entry, parts.Length > 1 ? parts[1] : string.Empty);
        return true;
    }

    private bool Resize(string argument)
    {
        var size = argument.Split(' ').Select(double.Parse).ToArray();
        UIThread.Invoke(() => window.Page!.Layout(new Rect(0, 0, size[0], size[1])));
        return true;
    }

    private static bool Tappable(Element element)
    {
        for (Element? e = element; e != null; e = InItem(e) ? e.Parent : null)
        {
            if (e is Button || e is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
            {
                return true;
            }
        }
        return false;
    }

    private static int ZIndex(Element element)
    {
        var zIndex = 0;
        for (Element? e = element; e != null; e = e.Parent)
        {
            zIndex = Math.Max(zIndex, (e as VisualElement)?.ZIndex ?? 0);
        }
        return zIndex;
    }

    private static bool InItem(Element element)
    {
        for (var parent = element.Parent; parent != null; parent = parent.Parent)
        {
            if (parent.Parent is CollectionView)
            {
                return true;
            }
        }
        return false;
    }

    // The visible elements below root, in tree order
    private static IEnumerable<Element> Visible(Element root)
    {
        foreach (var child in ((IVisualTreeElement)root).GetVisualChildren().OfType<Element>())
        {
            if (child is VisualElement visual && (!visual.IsVisible || visual.Opacity <= 0))
            {
                continue;
            }
            yield return child;
            foreach (var element in Visible(child))
            {
                yield return element;
            }
        }
    }

    // What an element shows
    private static string Shown(Element element) => element switch
    {
        Label label => label.Text ?? string.Empty,
        Button button => button.Text ?? string.Empty,
        Entry entry => $"{entry.StyleId ?? entry.Placeholder}: {(entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text)}",
        Image image when image.Source != null => $"image {ImageSize(image)}",
        ActivityIndicator { IsRunning: true } => "(busy)",
        _ => string.Empty
    };

    private static string Decorated(Element element) => element switch
    {
        Button button when string.IsNullOrEmpty(button.Text) => string.Empty,
        Button button => $"[{button.Text}]" + (button.IsEnabled ? string.Empty : " (disabled)"),
        Entry entry => $"entry {Shown(entry)}" + (entry.IsEnabled ? string.Empty : " (disabled)"),
        _ => Shown(element)
    };

    // The size the app asks for, else the size in the image's header
    private static string ImageSize(Image image)
    {
        if (image.WidthRequest > 0 && image.HeightRequest > 0)
        {
            return $"{image.WidthRequest:0}x{image.HeightRequest:0}";
        }
        var bytes = image.Source switch
        {
            FileImageSource file when File.Exists(file.File) => File.ReadAllBytes(file.File!),
            StreamImageSource { Stream: not null } stream => ReadAll(stream.Stream()),
            _ => []
        };
        var (width, height) = Storage.GetImageSize(bytes);
        return $"{width}x{height}";
    }

    private static byte[] ReadAll(Stream stream)
    {
        using var memory = new MemoryStream();
        stream.CopyTo(memory);
        return memory.ToArray();
    }
}
