// Stand-in for .NET MAUI's image sources (Microsoft.Maui.Controls): where an Image takes its picture from.
using System.ComponentModel;

namespace Microsoft.Maui.Controls;

[TypeConverter(typeof(MauiTypeConverter))]
public abstract class ImageSource : Element
{
    public static ImageSource FromStream(Func<Stream> stream) => new StreamImageSource { Stream = stream };
}

public sealed class StreamImageSource : ImageSource
{
    public Func<Stream>? Stream { get; set; }
}

public sealed class FileImageSource : ImageSource
{
    public static readonly BindableProperty FileProperty = BindableProperty.Create(nameof(File), typeof(string), typeof(FileImageSource));

    public string? File { get => (string?)GetValue(FileProperty); set => SetValue(FileProperty, value); }
}
