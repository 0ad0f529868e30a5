// Stand-in for .NET MAUI's CollectionView and DataTemplate (Microsoft.Maui.Controls): one item view per item made from the template, kept in step with the items.
using System.Collections;
using System.Collections.Specialized;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Hosting;

namespace Microsoft.Maui.Controls;

public class DataTemplate
{
    readonly Func<object> loadTemplate;

    public DataTemplate(Func<object> loadTemplate) => this.loadTemplate = loadTemplate;

    // The type is made through the app's services, as MAUI does for shell pages.
    public DataTemplate(Type type) : this(() => MauiApp.CreateInstance(type))
    {
    }

    public object CreateContent() => loadTemplate();
}

public enum ItemsLayoutOrientation
{
    Vertical,
    Horizontal,
}

public enum SelectionMode
{
    None,
    Single,
    Multiple,
}

public enum ItemSizingStrategy
{
    MeasureAllItems,
    MeasureFirstItem,
}

public enum ItemsUpdatingScrollMode
{
    KeepItemsInView,
    KeepScrollOffset,
    KeepLastItemInView,
}

public enum ScrollToPosition
{
    MakeVisible,
    Start,
    Center,
    End,
}

public abstract class ItemsLayout(ItemsLayoutOrientation orientation) : BindableObject
{
    public ItemsLayoutOrientation Orientation { get; } = orientation;
}

public class LinearItemsLayout(ItemsLayoutOrientation orientation) : ItemsLayout(orientation)
{
    public static readonly BindableProperty ItemSpacingProperty = BindableProperty.Create(nameof(ItemSpacing), typeof(double), typeof(LinearItemsLayout));

    public double ItemSpacing { get => (double)GetValue(ItemSpacingProperty)!; set => SetValue(ItemSpacingProperty, value); }
}

public class GridItemsLayout(int span, ItemsLayoutOrientation orientation) : ItemsLayout(orientation)
{
    public GridItemsLayout(ItemsLayoutOrientation orientation) : this(1, orientation)
    {
    }

    /// <summary>
    /// Fixed at construction here. In MAUI, Span is a settable bindable property.
    /// </summary>
    public int Span { get; } = span;
    public double HorizontalItemSpacing { get; set; }
}

public class ItemsViewScrolledEventArgs : EventArgs
{
    public int FirstVisibleItemIndex { get; set; }
    public int LastVisibleItemIndex { get; set; }
}

public class CollectionView : View
{
    public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(CollectionView),
        propertyChanged: (bindable, oldValue, newValue) => ((CollectionView)bindable).OnItemsSourceChanged(oldValue, newValue));
    /// <summary>
    /// Typed View here, while MAUI's EmptyView is an object. A string set here makes the getter
    /// throw InvalidCastException.
    /// </summary>
    public static readonly BindableProperty EmptyViewProperty = BindableProperty.Create(nameof(EmptyView), typeof(View), typeof(CollectionView));
    /// <summary>
    /// Null by default here. MAUI gives a CollectionView a vertical LinearItemsLayout when none is
    /// set.
    /// </summary>
    public static readonly BindableProperty ItemsLayoutProperty = BindableProperty.Create(nameof(ItemsLayout), typeof(ItemsLayout), typeof(CollectionView));

    List<Element> itemViews = [];
    DataTemplate? itemTemplate;

    public IEnumerable? ItemsSource { get => (IEnumerable?)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
    public View? EmptyView { get => (View?)GetValue(EmptyViewProperty); set => SetValue(EmptyViewProperty, value); }
    public ItemsLayout? ItemsLayout { get => (ItemsLayout?)GetValue(ItemsLayoutProperty); set => SetValue(ItemsLayoutProperty, value); }
    /// <summary>
    /// Only stored: no item is ever selected and no SelectionChanged is raised, unlike MAUI.
    /// </summary>
    public SelectionMode SelectionMode { get; set; }
    public ItemSizingStrategy ItemSizingStrategy { get; set; }
    public ItemsUpdatingScrollMode ItemsUpdatingScrollMode { get; set; }
    public ScrollBarVisibility VerticalScrollBarVisibility { get; set; }

    public DataTemplate? ItemTemplate
    {
        get => itemTemplate;
        set
        {
            itemTemplate = value;
            Realize();
        }
    }

    public event EventHandler<ItemsViewScrolledEventArgs>? Scrolled;

    // Nothing is measured: the requested item becomes the first and the last one seen.
    public void ScrollTo(int index, int groupIndex = -1, ScrollToPosition position = ScrollToPosition.MakeVisible, bool animate = true) =>
        SendScrolled(new ItemsViewScrolledEventArgs { FirstVisibleItemIndex = index, LastVisibleItemIndex = index });

    // A scroll by the platform (or a test): the items it shows.
    public void SendScrolled(ItemsViewScrolledEventArgs e) => Scrolled?.Invoke(this, e);

    void OnItemsSourceChanged(object? oldValue, object? newValue)
    {
        if (oldValue is INotifyCollectionChanged oldItems)
        {
            oldItems.CollectionChanged -= OnCollectionChanged;
        }
        if (newValue is INotifyCollectionChanged newItems)
        {
            newItems.CollectionChanged += OnCollectionChanged;
        }
        Realize();
    }

    void OnCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e) => UIThread.Run(Realize);

    // One view per item, kept for an item that stays; the item is its BindingContext.
    void Realize()
    {
        var old = itemViews;
        itemViews = ItemsSource == null || ItemTemplate == null ? [] : ItemsSource.Cast<object>()
            .Select(item => old.FirstOrDefault(v => v.BindingContext == item) ?? CreateItemView(item)).ToList();
        foreach (var view in old.Except(itemViews))
        {
            view.Parent = null;
        }
    }

    Element CreateItemView(object item)
    {
        var view = (Element)ItemTemplate!.CreateContent();
        view.BindingContext = item;
        view.Parent = this;
        return view;
    }

    internal override IEnumerable<Element> LogicalChildren => base.LogicalChildren.Concat(itemViews);

    internal override IEnumerable<Element> VisualChildren => itemViews.Count > 0 ? itemViews : EmptyView == null ? [] : [EmptyView];
}
