// Stand-in for .NET MAUI's gesture recognizers and Command (Microsoft.Maui.Controls): taps and pointer moves that the platform sends to a view.
using System.Windows.Input;

namespace Microsoft.Maui.Controls;

public abstract class GestureRecognizer : Element;

public class TappedEventArgs(object? parameter) : EventArgs
{
    public object? Parameter { get; } = parameter;
}

public class TapGestureRecognizer : GestureRecognizer
{
    public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(TapGestureRecognizer));

    public ICommand? Command { get => (ICommand?)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }

    public event EventHandler<TappedEventArgs>? Tapped;

    // A tap on the view this recognizer is attached to.
    public void SendTapped(View sender)
    {
        // The command always gets a null parameter and the Tapped arguments carry none, while MAUI
        // passes CommandParameter to both.
        if (Command?.CanExecute(null) == true)
        {
            Command.Execute(null);
        }
        Tapped?.Invoke(sender, new TappedEventArgs(null));
    }
}

public class PointerEventArgs : EventArgs;

public class PointerGestureRecognizer : GestureRecognizer
{
    public event EventHandler<PointerEventArgs>? PointerEntered;
    public event EventHandler<PointerEventArgs>? PointerExited;

    public void SendPointerEntered(View sender) => PointerEntered?.Invoke(sender, new PointerEventArgs());

    public void SendPointerExited(View sender) => PointerExited?.Invoke(sender, new PointerEventArgs());
}

public class SwipedEventArgs : EventArgs;

public class SwipeGestureRecognizer : GestureRecognizer
{
    public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(SwipeGestureRecognizer));

    public ICommand? Command { get => (ICommand?)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
    /// <summary>
    /// Nothing here raises a swipe or executes Command, unlike MAUI, which does so when the
    /// platform reports a swipe.
    /// </summary>
    public SwipeDirection Direction { get; set; }
}

public class Command : ICommand
{
    readonly Action<object?> execute;
    readonly Func<object?, bool>? canExecute;

    public Command(Action<object?> execute, Func<object?, bool>? canExecute = null)
    {
        this.execute = execute;
        this.canExecute = canExecute;
    }

    public Command(Action execute, Func<bool>? canExecute = null) : this(_ => execute(), canExecute == null ? null : _ => canExecute())
    {
    }

    public event EventHandler? CanExecuteChanged;

    public bool CanExecute(object? parameter) => canExecute?.Invoke(parameter) ?? true;

    public void Execute(object? parameter) => execute(parameter);

    public void ChangeCanExecute() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
}
