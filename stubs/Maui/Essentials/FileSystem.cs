// Stand-in for .NET MAUI's FileSystem (Microsoft.Maui.Storage): the app's data and cache folders of this user.
namespace Microsoft.Maui.Storage;

public static class FileSystem
{
    public static string AppDataDirectory { get; } =
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Fontoscope");

    public static string CacheDirectory { get; } = Path.Combine(Path.GetTempPath(), "Fontoscope");
}
