// Stand-in for .NET MAUI's pages, Application and Window (Microsoft.Maui.Controls): page events in MAUI's order, the main page shown in the window, Quit.
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Platform;

namespace Microsoft.Maui.Controls;

public sealed class NavigatedToEventArgs : EventArgs;

public sealed class NavigatingFromEventArgs : EventArgs;

public sealed class NavigatedFromEventArgs : EventArgs;

public interface INavigation
{
    IReadOnlyList<Page> NavigationStack { get; }
}

sealed record NavigationStack(IReadOnlyList<Page> Pages) : INavigation
{
    IReadOnlyList<Page> INavigation.NavigationStack => Pages;
}

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public sealed class QueryPropertyAttribute(string name, string queryId) : Attribute
{
    public string Name { get; } = name;
    public string QueryId { get; } = queryId;
}

public class Page : VisualElement
{
    bool loaded;

    public Page() => ToolbarItems = new ElementCollection<ToolbarItem>(this);

    public string? Title { get; set; }
    public bool IsBusy { get; set; }
    public IList<ToolbarItem> ToolbarItems { get; }

    // The stack of the Shell that shows the pages.
    public INavigation Navigation => new NavigationStack(Shell.Current?.Pages ?? [this]);

    public event EventHandler? Appearing;
    public event EventHandler<NavigatedToEventArgs>? NavigatedTo;
    public event EventHandler<NavigatingFromEventArgs>? NavigatingFrom;
    public event EventHandler<NavigatedFromEventArgs>? NavigatedFrom;

    internal override IEnumerable<Element> LogicalChildren => ToolbarItems;

    internal void SendNavigatingFrom() => NavigatingFrom?.Invoke(this, new NavigatingFromEventArgs());

    // Shows this page in place of `previous`: size, Appearing, Loaded (the first time), NavigatedFrom (previous), NavigatedTo.
    internal virtual void Show(Page? previous, Rect bounds)
    {
        Layout(bounds);
        Appearing?.Invoke(this, EventArgs.Empty);
        if (!loaded)
        {
            loaded = true;
            SendLoaded();
        }
        previous?.NavigatedFrom?.Invoke(previous, new NavigatedFromEventArgs());
        NavigatedTo?.Invoke(this, new NavigatedToEventArgs());
    }
}

[ContentProperty(nameof(Content))]
public class ContentPage : Page
{
    public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentPage));

    public View? Content { get => (View?)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }

    internal override IEnumerable<Element> VisualChildren => Content == null ? [] : [Content];
}

public class Window
{
    Page? page;

    public Window(Page page) => this.page = page;

    // A new page takes the old one's place and size.
    public Page? Page
    {
        get => page;
        set
        {
            var previous = page;
            page = value;
            value?.Show(previous, previous?.Bounds ?? default);
        }
    }
}

public class Application : Element
{
    readonly List<Window> windows = [];
    Page? mainPage;

    public Application() => Current = this;

    public static Application? Current { get; set; }

    public ResourceDictionary Resources { get; set; } = new();

    public IReadOnlyList<Window> Windows => windows;

    public Page? MainPage
    {
        get => mainPage;
        set
        {
            mainPage = value;
            if (windows.Count > 0)
            {
                windows[0].Page = value;
            }
        }
    }

    // The platform closes the app: the host ends when it sees this.
    public void Quit() => MauiPlatform.SendQuit();

    internal Window OpenWindow()
    {
        windows.Add(new Window(MainPage!));
        return windows[0];
    }
}
