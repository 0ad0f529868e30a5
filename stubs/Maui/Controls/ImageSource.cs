// Stand-in for .NET MAUI's image sources (Microsoft.Maui.Controls): where an Image takes its picture from.
namespace Microsoft.Maui.Controls;

public abstract class ImageSource
{
    public static ImageSource FromStream(Func<Stream> stream) => new StreamImageSource { Stream = stream };
}

public sealed class StreamImageSource : ImageSource
{
    public Func<Stream>? Stream { get; set; }
}
