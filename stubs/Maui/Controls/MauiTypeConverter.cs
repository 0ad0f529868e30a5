// Stand-in for .NET MAUI's XAML type converters (Microsoft.Maui.Controls): Thickness, GridLength, row/column lists, LayoutOptions, Brush and ImageSource from attribute text.
using System.ComponentModel;
using System.Globalization;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls;

// TypeDescriptor hands the converter the type it converts to.
sealed class MauiTypeConverter(Type type) : TypeConverter
{
    public override bool CanConvertFrom(ITypeDescriptorContext? context, Type sourceType) => sourceType == typeof(string);

    public override object? ConvertFrom(ITypeDescriptorContext? context, CultureInfo? culture, object value)
    {
        var text = ((string)value).Trim();
        var parts = text.Split(',', StringSplitOptions.TrimEntries);
        // Any other type, ImageSource among them, gets a FileImageSource even for a web address,
        // where MAUI makes a UriImageSource; Brush takes only a color here, not MAUI's gradient
        // text.
        return type.Name switch
        {
            nameof(Thickness) => parts.Select(Number).ToArray() switch
            {
                [var uniform] => new Thickness(uniform),
                [var horizontal, var vertical] => new Thickness(horizontal, vertical),
                var n => new Thickness(n[0], n[1], n[2], n[3]),
            },
            nameof(GridLength) => Length(text),
            nameof(RowDefinitionCollection) => new RowDefinitionCollection(parts.Select(p => new RowDefinition(Length(p))).ToArray()),
            nameof(ColumnDefinitionCollection) => new ColumnDefinitionCollection(parts.Select(p => new ColumnDefinition(Length(p))).ToArray()),
            nameof(LayoutOptions) => typeof(LayoutOptions).GetField(text)!.GetValue(null),
            nameof(Brush) => new SolidColorBrush(Color.Parse(text)),
            _ => new FileImageSource { File = text },
        };
    }

    static double Number(string text) => double.Parse(text, CultureInfo.InvariantCulture);

    // "Auto", "*", "2*" or a number of units.
    static GridLength Length(string text) => text switch
    {
        "Auto" => GridLength.Auto,
        "*" => GridLength.Star,
        _ when text.EndsWith('*') => new GridLength(Number(text[..^1]), GridUnitType.Star),
        _ => new GridLength(Number(text)),
    };
}
