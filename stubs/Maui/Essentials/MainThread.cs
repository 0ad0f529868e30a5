// Stand-in for .NET MAUI's MainThread (Microsoft.Maui.ApplicationModel): the app's UI thread.
using Microsoft.Maui.Dispatching;

namespace Microsoft.Maui.ApplicationModel;

public static class MainThread
{
    public static bool IsMainThread => UIThread.IsCurrent;

    // At once when on the main thread, as MAUI does; else queued to it.
    public static void BeginInvokeOnMainThread(Action action) => UIThread.Run(action);
}
