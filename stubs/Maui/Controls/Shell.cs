// Stand-in for .NET MAUI's Shell (Microsoft.Maui.Controls): root routes, registered routes, GoToAsync with query properties, the navigation stack and its events.
using System.Reflection;
using System.Windows.Input;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Hosting;

namespace Microsoft.Maui.Controls;

public static class Routing
{
    static readonly Dictionary<string, Type> routes = [];

    public static void RegisterRoute(string route, Type type) => routes[route] = type;

    internal static Page CreatePage(string route) => (Page)MauiApp.CreateInstance(routes[route]);
}

public class ShellNavigationState
{
    public ShellNavigationState(string location) => Location = new Uri(location, UriKind.Relative);

    public Uri Location { get; }

    public static implicit operator ShellNavigationState(string location) => new(location);
}

public class ShellNavigatedEventArgs : EventArgs;

[ContentProperty(nameof(Content))]
public class ShellContent : Element
{
    Page? page;

    public string Route { get; set; }
    public string? Title { get; set; }
    public object? Content { get; set; }
    public DataTemplate? ContentTemplate { get; set; }

    // Made once, from Content or the template.
    internal Page Page => page ??= (Page)(Content ?? ContentTemplate!.CreateContent());
}

public class ShellItem : Element
{
    internal ShellContent Content { get; private init; }

    public static implicit operator ShellItem(ShellContent shellContent) => new() { Content = shellContent };
}

public class BackButtonBehavior : BindableObject
{
    public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(BackButtonBehavior));

    public ICommand? Command { get => (ICommand?)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
    /// <summary>
    /// IsVisible is a plain property in this stub, unlike MAUI's BackButtonBehavior, where it is a
    /// bindable property.
    /// </summary>
    public bool IsVisible { get; set; } = true;
}

[ContentProperty(nameof(Items))]
public class Shell : Page
{
    public static readonly BindableProperty NavBarIsVisibleProperty = BindableProperty.Create("NavBarIsVisible", typeof(bool), typeof(Shell), true);
    public static readonly BindableProperty BackButtonBehaviorProperty = BindableProperty.Create("BackButtonBehavior", typeof(BackButtonBehavior), typeof(Shell));

    readonly List<(string Route, Page Page)> stack = [];

    public static Shell? Current => Application.Current?.MainPage as Shell;

    public IList<ShellItem> Items { get; } = [];
    public FlyoutBehavior FlyoutBehavior { get; set; }
    public Page? CurrentPage => stack.Count > 0 ? stack[^1].Page : null;
    public ShellNavigationState CurrentState => new("//" + string.Join("/", stack.Select(e => e.Route)));

    internal IReadOnlyList<Page> Pages => stack.Select(e => e.Page).ToList();

    public event EventHandler<ShellNavigatedEventArgs>? Navigated;

    public static void SetNavBarIsVisible(BindableObject obj, bool value) => obj.SetValue(NavBarIsVisibleProperty, value);

    public static void SetBackButtonBehavior(BindableObject obj, BackButtonBehavior behavior) => obj.SetValue(BackButtonBehaviorProperty, behavior);

    // "//Route" (a root), "Route" (pushed), ".." (popped), and their combinations such as "../Route".
    public Task GoToAsync(ShellNavigationState state, bool animate = true, IDictionary<string, object>? parameters = null)
    {
        // The animate argument is ignored, and the returned task is already complete because the
        // new page has been shown before this returns; MAUI may animate and finish later.
        var location = state.Location.OriginalString;
        List<(string Route, Page Page)> next = location.StartsWith("//") ? [] : [.. stack];
        foreach (var route in location.Split('/', StringSplitOptions.RemoveEmptyEntries))
        {
            if (route == "..")
            {
                next.RemoveAt(next.Count - 1);
            }
            else
            {
                next.Add((route, next.Count == 0 ? Items.Select(i => i.Content).First(c => c.Route == route).Page : Routing.CreatePage(route)));
            }
        }
        Go(next, parameters, CurrentPage);
        return Task.CompletedTask;
    }

    // Shown in the window: the first item's page.
    internal override void Show(Page? previous, Rect bounds)
    {
        Layout(bounds);
        var first = Items[0].Content;
        Go([(first.Route, first.Page)], null, previous);
    }

    // MAUI's order: NavigatingFrom (old), the stack changes, query properties, Appearing, Loaded, NavigatedFrom (old), NavigatedTo (new), Navigated.
    void Go(List<(string Route, Page Page)> next, IDictionary<string, object>? parameters, Page? previous)
    {
        var page = next[^1].Page;
        if (page == previous)
        {
            return;
        }
        previous?.SendNavigatingFrom();
        stack.Clear();
        stack.AddRange(next);
        // Query values come only from the parameters dictionary; MAUI also reads them from a
        // "?key=value" query after the route, which here would be taken as part of the route name.
        foreach (var query in page.GetType().GetCustomAttributes<QueryPropertyAttribute>())
        {
            if (parameters != null && parameters.TryGetValue(query.QueryId, out var value))
            {
                page.GetType().GetProperty(query.Name)!.SetValue(page, value);
            }
        }
        page.Show(previous, Bounds);
        Navigated?.Invoke(this, new ShellNavigatedEventArgs());
    }

    internal override IEnumerable<Element> VisualChildren => CurrentPage == null ? [] : [CurrentPage];
}
