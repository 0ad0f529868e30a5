// Stand-in for .NET MAUI's Element, VisualElement and View (Microsoft.Maui.Controls): the element tree, names, visibility, size requests, focus; no measuring or drawing.
using System.Collections.ObjectModel;
using System.ComponentModel;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls;

[AttributeUsage(AttributeTargets.Class)]
public sealed class ContentPropertyAttribute(string name) : Attribute
{
    public string Name { get; } = name;
}

public abstract class Element : BindableObject, IVisualTreeElement
{
    readonly Dictionary<string, object> names = [];
    Element? parent;

    public string StyleId { get; set; }

    public Element? Parent
    {
        get => parent;
        set
        {
            parent = value;
            Inherit(value?.BindingContext);
        }
    }

    public void RegisterName(string name, object scopedElement) => names[name] = scopedElement;

    // Names the XAML loader registered here, else an element below with that StyleId.
    public object? FindByName(string name) => names.TryGetValue(name, out var found) ? found : Descendants().FirstOrDefault(e => e.StyleId == name);

    /// <summary>
    /// Used only for the StyleId fallback of FindByName, which MAUI lacks: MAUI's FindByName looks
    /// in the name scope alone.
    /// </summary>
    IEnumerable<Element> Descendants() => ContextChildren.OfType<Element>().SelectMany(e => e.Descendants().Prepend(e));

    // Children that are not bindable values: layout children, gesture recognizers, toolbar items, item views.
    internal virtual IEnumerable<Element> LogicalChildren => [];

    internal override IEnumerable<BindableObject> ContextChildren => base.ContextChildren.Concat(LogicalChildren).Distinct();

    internal virtual IEnumerable<Element> VisualChildren => [];

    IReadOnlyList<IVisualTreeElement> IVisualTreeElement.GetVisualChildren() => VisualChildren.Cast<IVisualTreeElement>().ToList();
}

// A child list whose items get this owner as Parent.
sealed class ElementCollection<T>(Element owner) : Collection<T> where T : Element
{
    /// <summary>
    /// Only insertion sets Parent here. A child that is removed, cleared or replaced by index keeps
    /// its Parent, whereas a MAUI layout sets the Parent of a removed child to null.
    /// </summary>
    protected override void InsertItem(int index, T item)
    {
        base.InsertItem(index, item);
        item.Parent = owner;
    }
}

public class FocusEventArgs : EventArgs;

public class VisualElement : Element
{
    public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(VisualElement), true);
    public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(VisualElement), true);
    public static readonly BindableProperty WidthRequestProperty = BindableProperty.Create(nameof(WidthRequest), typeof(double), typeof(VisualElement), -1d);
    public static readonly BindableProperty HeightRequestProperty = BindableProperty.Create(nameof(HeightRequest), typeof(double), typeof(VisualElement), -1d);

    Rect bounds;
    ResourceDictionary? resources;

    public bool IsVisible { get => (bool)GetValue(IsVisibleProperty)!; set => SetValue(IsVisibleProperty, value); }
    public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty)!; set => SetValue(IsEnabledProperty, value); }
    public double WidthRequest { get => (double)GetValue(WidthRequestProperty)!; set => SetValue(WidthRequestProperty, value); }
    public double HeightRequest { get => (double)GetValue(HeightRequestProperty)!; set => SetValue(HeightRequestProperty, value); }
    public double MaximumWidthRequest { get; set; } = double.PositiveInfinity;
    /// <summary>
    /// Not clamped here, unlike MAUI, which coerces Opacity into the range 0 to 1.
    /// </summary>
    public double Opacity { get; set; } = 1;
    public Color? BackgroundColor { get; set; }
    public Brush? Background { get; set; }
    public int ZIndex { get; set; }
    public bool IsFocused { get; private set; }

    public ResourceDictionary Resources { get => resources ??= new(); set => resources = value; }

    // No layout here: every element has the bounds of the page it is on, which the window gives.
    public Rect Bounds => Parent is VisualElement parent ? parent.Bounds : bounds;

    public event EventHandler? Loaded;
    public event EventHandler<FocusEventArgs>? Unfocused;

    // What the platform does with the window's size: sets the bounds; a new size is allocated to the element and to the pages it shows.
    public void Layout(Rect bounds)
    {
        var resized = bounds.Size != this.bounds.Size;
        this.bounds = bounds;
        if (resized)
        {
            OnSizeAllocated(bounds.Width, bounds.Height);
        }
    }

    protected virtual void OnSizeAllocated(double width, double height)
    {
        foreach (var page in VisualChildren.OfType<Page>())
        {
            page.Layout(bounds);
        }
    }

    public bool Focus()
    {
        // Sets the flag and returns true, with no platform view and no Focused event. MAUI asks
        // the platform, which can refuse.
        IsFocused = true;
        return true;
    }

    public void Unfocus()
    {
        if (IsFocused)
        {
            IsFocused = false;
            Unfocused?.Invoke(this, new FocusEventArgs());
        }
    }

    internal void SendLoaded() => Loaded?.Invoke(this, EventArgs.Empty);
}

public class View : VisualElement
{
    public static readonly BindableProperty MarginProperty = BindableProperty.Create(nameof(Margin), typeof(Thickness), typeof(View));

    public View() => GestureRecognizers = new ElementCollection<GestureRecognizer>(this);

    public Thickness Margin { get => (Thickness)GetValue(MarginProperty)!; set => SetValue(MarginProperty, value); }
    public LayoutOptions HorizontalOptions { get; set; } = LayoutOptions.Fill;
    public LayoutOptions VerticalOptions { get; set; } = LayoutOptions.Fill;
    public IList<GestureRecognizer> GestureRecognizers { get; }

    internal override IEnumerable<Element> LogicalChildren => GestureRecognizers;
}

public enum LayoutAlignment
{
    Start,
    Center,
    End,
    Fill,
}

[TypeConverter(typeof(MauiTypeConverter))]
public readonly record struct LayoutOptions(LayoutAlignment Alignment, bool Expands)
{
    public static readonly LayoutOptions Start = new(LayoutAlignment.Start, false);
    public static readonly LayoutOptions Center = new(LayoutAlignment.Center, false);
    public static readonly LayoutOptions End = new(LayoutAlignment.End, false);
    public static readonly LayoutOptions Fill = new(LayoutAlignment.Fill, false);
    public static readonly LayoutOptions CenterAndExpand = new(LayoutAlignment.Center, true);
}

public static class ViewExtensions
{
    // No animation: the opacity is set at once.
    public static Task<bool> FadeTo(this VisualElement view, double opacity, uint length = 250)
    {
        view.Opacity = opacity;
        return Task.FromResult(false);
    }
}
