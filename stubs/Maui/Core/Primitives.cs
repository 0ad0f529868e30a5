// Stand-in for .NET MAUI's core values (Microsoft.Maui): Thickness, GridLength, the enums the app sets, and the visual tree that a platform walks.
using System.ComponentModel;
using Microsoft.Maui.Controls;

namespace Microsoft.Maui;

[TypeConverter(typeof(MauiTypeConverter))]
public readonly record struct Thickness(double Left, double Top, double Right, double Bottom)
{
    public Thickness(double uniformSize) : this(uniformSize, uniformSize, uniformSize, uniformSize)
    {
    }

    public Thickness(double horizontalSize, double verticalSize) : this(horizontalSize, verticalSize, horizontalSize, verticalSize)
    {
    }

    public static implicit operator Thickness(double uniformSize) => new(uniformSize);
}

public enum GridUnitType
{
    Absolute,
    Star,
    Auto,
}

[TypeConverter(typeof(MauiTypeConverter))]
public readonly record struct GridLength(double Value, GridUnitType GridUnitType)
{
    public static readonly GridLength Auto = new(1, GridUnitType.Auto);
    public static readonly GridLength Star = new(1, GridUnitType.Star);

    public GridLength(double value) : this(value, GridUnitType.Absolute)
    {
    }

    public static implicit operator GridLength(double absoluteValue) => new(absoluteValue);
}

public enum TextAlignment
{
    Start,
    Center,
    End,
}

public enum Aspect
{
    AspectFit,
    AspectFill,
    Fill,
}

public enum ScrollBarVisibility
{
    Default,
    Always,
    Never,
}

public enum FlyoutBehavior
{
    Disabled,
    Flyout,
    Locked,
}

public enum SwipeDirection
{
    Right = 1,
    Left = 2,
    Up = 4,
    Down = 8,
}

/// <summary>The tree a platform shows: a Shell shows its current page, a page its content, a layout its children, a CollectionView its item views or EmptyView.</summary>
public interface IVisualTreeElement
{
    /// <summary>
    /// MAUI's IVisualTreeElement also declares GetVisualParent; this stub has only the children.
    /// </summary>
    IReadOnlyList<IVisualTreeElement> GetVisualChildren();
}
