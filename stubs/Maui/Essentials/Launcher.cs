// Stand-in for .NET MAUI's Launcher (Microsoft.Maui.ApplicationModel): no browser here; the addresses it was asked to open are kept for the host to show.
namespace Microsoft.Maui.ApplicationModel;

public static class Launcher
{
    /// <summary>The addresses opened so far, in order.</summary>
    public static List<string> OpenedAddresses { get; } = [];

    public static Task<bool> OpenAsync(string uri) => OpenAsync(new Uri(uri));

    public static Task<bool> OpenAsync(Uri uri)
    {
        OpenedAddresses.Add(uri.OriginalString);
        return Task.FromResult(true);
    }
}
