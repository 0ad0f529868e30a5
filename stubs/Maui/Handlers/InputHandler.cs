// Stand-in for .NET MAUI's handlers (Microsoft.Maui.Handlers): what the platform's input does to a control, for a host that has no real input.
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;

namespace Microsoft.Maui.Handlers;

public static class InputHandler
{
    /// <summary>
    /// On the UI thread: a click on a button or toolbar/menu item, or a tap on an enabled view's tap recognizers;
    /// false when the element takes no taps (the host may try its parent).
    /// </summary>
    public static bool Tap(Element element) => UIThread.Invoke(() =>
    {
        switch (element)
        {
            case Button button:
                button.SendClicked();
                return true;
            case MenuItem item:
                item.SendClicked();
                return true;
            case View view when view.IsEnabled && view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList() is { Count: > 0 } taps:
                taps.ForEach(tap => tap.SendTapped(view));
                return true;
            default:
                return false;
        }
    });

    /// <summary>On the UI thread: focuses the entry, sets its text (TextChanged) and presses Return (Completed).</summary>
    public static void Type(Entry entry, string text) => UIThread.Invoke(() =>
    {
        entry.Focus();
        entry.Text = text;
        entry.SendCompleted();
    });
}
