// Stand-in for .NET MAUI's AppInfo (Microsoft.Maui.ApplicationModel): the version of the app's assembly.
using System.Reflection;

namespace Microsoft.Maui.ApplicationModel;

public interface IAppInfo
{
    string VersionString { get; }
}

public static class AppInfo
{
    public static IAppInfo Current { get; } = new AppInfoImplementation();

    private sealed class AppInfoImplementation : IAppInfo
    {
        // The app's assembly: the one that holds the Application class, else the entry assembly.
        public string VersionString =>
            Assembly.GetEntryAssembly()?.GetName().Version?.ToString(3) ?? "1.0.0";
    }
}
