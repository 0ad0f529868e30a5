// Stand-in for .NET MAUI's controls (Microsoft.Maui.Controls): Label, Button, Entry, Image, Border and the like keep their values and raise their events when the platform sends them.
using System.Windows.Input;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls;

[Flags]
public enum FontAttributes
{
    None = 0,
    Bold = 1,
    Italic = 2,
}

public class Label : View
{
    public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(Label));

    public string? Text { get => (string?)GetValue(TextProperty); set => SetValue(TextProperty, value); }
    /// <summary>
    /// FontSize, FontAttributes, TextColor, HorizontalTextAlignment and Padding are plain
    /// properties in this stub, unlike MAUI, where each is a bindable property, so styles and
    /// bindings cannot set them here.
    /// </summary>
    public double FontSize { get; set; }
    public FontAttributes FontAttributes { get; set; }
    public Color? TextColor { get; set; }
    public TextAlignment HorizontalTextAlignment { get; set; }
    public Thickness Padding { get; set; }
}

public class Button : View
{
    public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(Button));
    public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(Button));

    public string? Text { get => (string?)GetValue(TextProperty); set => SetValue(TextProperty, value); }
    public ICommand? Command { get => (ICommand?)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
    public double FontSize { get; set; }
    public Thickness Padding { get; set; }

    public event EventHandler? Clicked;

    // A click from the platform: the command, then Clicked; nothing while disabled or while the command cannot execute.
    public void SendClicked()
    {
        if (IsEnabled && Command?.CanExecute(null) != false)
        {
            Command?.Execute(null);
            Clicked?.Invoke(this, EventArgs.Empty);
        }
    }
}

public class TextChangedEventArgs(string? oldTextValue, string? newTextValue) : EventArgs
{
    public string? OldTextValue { get; } = oldTextValue;
    public string? NewTextValue { get; } = newTextValue;
}

public class Entry : View
{
    public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(Entry), null, BindingMode.TwoWay,
        (bindable, oldValue, newValue) => ((Entry)bindable).TextChanged?.Invoke(bindable, new TextChangedEventArgs((string?)oldValue, (string?)newValue)));

    public string? Text { get => (string?)GetValue(TextProperty); set => SetValue(TextProperty, value); }
    public string? Placeholder { get; set; }
    public bool IsPassword { get; set; }
    public TextAlignment HorizontalTextAlignment { get; set; }
    public int CursorPosition { get; set; }
    public int SelectionLength { get; set; }

    public event EventHandler<TextChangedEventArgs>? TextChanged;
    public event EventHandler? Completed;

    // The platform's Return key.
    public void SendCompleted() => Completed?.Invoke(this, EventArgs.Empty);
}

public class Image : View
{
    public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(Image));

    public ImageSource? Source { get => (ImageSource?)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
    public Aspect Aspect { get; set; }
}

public class ActivityIndicator : View
{
    public static readonly BindableProperty IsRunningProperty = BindableProperty.Create(nameof(IsRunning), typeof(bool), typeof(ActivityIndicator));

    public bool IsRunning { get => (bool)GetValue(IsRunningProperty)!; set => SetValue(IsRunningProperty, value); }
}

public class BoxView : View
{
    public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(BoxView));

    public Color? Color { get => (Color?)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
}

[ContentProperty(nameof(Content))]
public class ContentView : View
{
    public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentView));

    public View? Content { get => (View?)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }

    internal override IEnumerable<Element> VisualChildren => Content == null ? [] : [Content];
}

[ContentProperty(nameof(Content))]
public class Border : View
{
    public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(Border));
    public static readonly BindableProperty StrokeProperty = BindableProperty.Create(nameof(Stroke), typeof(Brush), typeof(Border));
    public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Border));

    public View? Content { get => (View?)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
    public Brush? Stroke { get => (Brush?)GetValue(StrokeProperty); set => SetValue(StrokeProperty, value); }
    public Thickness Padding { get => (Thickness)GetValue(PaddingProperty)!; set => SetValue(PaddingProperty, value); }
    /// <summary>
    /// Defaults to 0 in this stub, unlike MAUI's Border, whose StrokeThickness defaults to 1.
    /// </summary>
    public double StrokeThickness { get; set; }

    internal override IEnumerable<Element> VisualChildren => Content == null ? [] : [Content];
}

public class MenuItem : Element
{
    public string? Text { get; set; }
    public ICommand? Command { get; set; }

    public event EventHandler? Clicked;

    // A click from the platform's menu or toolbar: the command, then Clicked.
    public void SendClicked()
    {
        if (Command?.CanExecute(null) != false)
        {
            Command?.Execute(null);
            Clicked?.Invoke(this, EventArgs.Empty);
        }
    }
}

public class ToolbarItem : MenuItem;

public static class SemanticProperties
{
    public static readonly BindableProperty DescriptionProperty = BindableProperty.Create("Description", typeof(string), typeof(SemanticProperties));
}

public static class ToolTipProperties
{
    public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(object), typeof(ToolTipProperties));
}

[System.ComponentModel.TypeConverter(typeof(MauiTypeConverter))]
public abstract class Brush
{
    public static implicit operator Brush(Color color) => new SolidColorBrush(color);
}

public class SolidColorBrush(Color color) : Brush
{
    public Color Color { get; } = color;
}

public class LinearGradientBrush : Brush
{
    public IList<GradientStop> GradientStops { get; } = [];
    public Point StartPoint { get; set; }
    /// <summary>
    /// Both points default to (0,0) in this stub, unlike MAUI, where EndPoint defaults to (1,1).
    /// </summary>
    public Point EndPoint { get; set; }
}

public class GradientStop : BindableObject
{
    public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(GradientStop));

    public Color? Color { get => (Color?)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
    public float Offset { get; set; }
}
