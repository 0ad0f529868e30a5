// Stand-in for the platform's start of a .NET MAUI app (Microsoft.Maui.Platform): makes the Application, opens its window, hears Quit.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Hosting;

namespace Microsoft.Maui.Platform;

public static class MauiPlatform
{
    static TaskCompletionSource quit = new();

    /// <summary>Completes when the app calls Application.Quit() (after the last Show).</summary>
    public static Task QuitRequested => quit.Task;

    /// <summary>
    /// On the UI thread: makes the app's Application through its services (that sets Application.Current), opens its window
    /// and shows MainPage at the given size (Appearing, Loaded, NavigatedTo).
    /// </summary>
    public static Window Show(MauiApp app, double width = 1200, double height = 800) => UIThread.Invoke(() =>
    {
        quit = new(TaskCreationOptions.RunContinuationsAsynchronously);
        var window = app.Services.GetRequiredService<Application>().OpenWindow();
        window.Page!.Show(null, new Rect(0, 0, width, height));
        return window;
    });

    internal static void SendQuit() => quit.TrySetResult();
}
