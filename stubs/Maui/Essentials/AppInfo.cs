// Stand-in for .NET MAUI's AppInfo (Microsoft.Maui.ApplicationModel): the version of the app's assembly.
using System.Reflection;
using Microsoft.Maui.Controls;

namespace Microsoft.Maui.ApplicationModel;

public interface IAppInfo
{
    string VersionString { get; }
}

public static class AppInfo
{
    public static IAppInfo Current { get; } = new AppInfoImplementation();

    sealed class AppInfoImplementation : IAppInfo
    {
        // The app's assembly is the one of its Application class (the entry assembly is the host); before an app runs, the entry assembly.
        public string VersionString =>
            (Application.Current?.GetType().Assembly ?? Assembly.GetEntryAssembly())!.GetName().Version!.ToString(3);
    }
}
