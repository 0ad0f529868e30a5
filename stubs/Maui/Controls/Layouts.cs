// Stand-in for .NET MAUI's layouts (Microsoft.Maui.Controls): Grid, stack, flex and absolute layouts keep their children and settings; nothing is measured or arranged.
using System.Collections;
using System.ComponentModel;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;

namespace Microsoft.Maui.Controls;

[ContentProperty(nameof(Children))]
public abstract class Layout : View, IEnumerable<View>
{
    protected Layout() => Children = new ElementCollection<View>(this);

    public IList<View> Children { get; }
    public Thickness Padding { get; set; }
    public bool IsClippedToBounds { get; set; }

    public void Add(View child) => Children.Add(child);

    public IEnumerator<View> GetEnumerator() => Children.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    internal override IEnumerable<Element> LogicalChildren => base.LogicalChildren.Concat(Children);

    internal override IEnumerable<Element> VisualChildren => Children;
}

public abstract class StackBase : Layout
{
    public double Spacing { get; set; }
}

public class VerticalStackLayout : StackBase;

public class HorizontalStackLayout : StackBase;

public class FlexLayout : Layout;

public class AbsoluteLayout : Layout
{
    /// <summary>
    /// The default is an empty Rect here, while MAUI's default bounds sit at the origin with
    /// AutoSize (-1) width and height.
    /// </summary>
    public static readonly BindableProperty LayoutBoundsProperty = BindableProperty.Create("LayoutBounds", typeof(Rect), typeof(AbsoluteLayout));
    public static readonly BindableProperty LayoutFlagsProperty = BindableProperty.Create("LayoutFlags", typeof(AbsoluteLayoutFlags), typeof(AbsoluteLayout));

    public static void SetLayoutBounds(BindableObject bindable, Rect bounds) => bindable.SetValue(LayoutBoundsProperty, bounds);

    public static void SetLayoutFlags(BindableObject bindable, AbsoluteLayoutFlags flags) => bindable.SetValue(LayoutFlagsProperty, flags);
}

public class Grid : Layout
{
    public static readonly BindableProperty RowProperty = BindableProperty.Create("Row", typeof(int), typeof(Grid));
    public static readonly BindableProperty ColumnProperty = BindableProperty.Create("Column", typeof(int), typeof(Grid));
    public static readonly BindableProperty RowSpanProperty = BindableProperty.Create("RowSpan", typeof(int), typeof(Grid), 1);

    /// <summary>
    /// A plain property here, so replacing it raises no PropertyChanged and it cannot be bound,
    /// unlike MAUI's bindable RowDefinitions.
    /// </summary>
    public RowDefinitionCollection RowDefinitions { get; set; } = new();
    public ColumnDefinitionCollection ColumnDefinitions { get; set; } = new();

    public static void SetRow(BindableObject bindable, int value) => bindable.SetValue(RowProperty, value);

    public static void SetColumn(BindableObject bindable, int value) => bindable.SetValue(ColumnProperty, value);
}

public sealed class RowDefinition : BindableObject
{
    public static readonly BindableProperty HeightProperty = BindableProperty.Create(nameof(Height), typeof(GridLength), typeof(RowDefinition), GridLength.Star);

    public RowDefinition()
    {
    }

    public RowDefinition(GridLength height) => Height = height;

    public GridLength Height { get => (GridLength)GetValue(HeightProperty)!; set => SetValue(HeightProperty, value); }
}

public sealed class ColumnDefinition : BindableObject
{
    public static readonly BindableProperty WidthProperty = BindableProperty.Create(nameof(Width), typeof(GridLength), typeof(ColumnDefinition), GridLength.Star);

    public ColumnDefinition()
    {
    }

    public ColumnDefinition(GridLength width) => Width = width;

    public GridLength Width { get => (GridLength)GetValue(WidthProperty)!; set => SetValue(WidthProperty, value); }
}

[TypeConverter(typeof(MauiTypeConverter))]
public sealed class RowDefinitionCollection : List<RowDefinition>
{
    public RowDefinitionCollection(params RowDefinition[] definitions) : base(definitions)
    {
    }
}

[TypeConverter(typeof(MauiTypeConverter))]
public sealed class ColumnDefinitionCollection : List<ColumnDefinition>
{
    public ColumnDefinitionCollection(params ColumnDefinition[] definitions) : base(definitions)
    {
    }
}
