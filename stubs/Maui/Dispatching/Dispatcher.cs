// Stand-in for .NET MAUI's dispatcher (Microsoft.Maui.Dispatching): the one UI thread of the app, with its SynchronizationContext, and the host's hold on it.
using System.Collections.Concurrent;

namespace Microsoft.Maui.Dispatching;

public interface IDispatcher
{
    bool IsDispatchRequired { get; }
    bool Dispatch(Action action);
    bool DispatchDelayed(TimeSpan delay, Action action);
}

public static class DispatcherExtensions
{
    public static Task DispatchAsync(this IDispatcher dispatcher, Action action) =>
        dispatcher.DispatchAsync(() =>
        {
            action();
            return Task.CompletedTask;
        });

    public static Task DispatchAsync(this IDispatcher dispatcher, Func<Task> func)
    {
        var done = new TaskCompletionSource();
        dispatcher.Dispatch(async () =>
        {
            try
            {
                await func();
                done.SetResult();
            }
            catch (Exception e)
            {
                done.SetException(e);
            }
        });
        return done.Task;
    }
}

/// <summary>
/// The UI thread: started on first use and kept for the process's life. Work queued to it runs in order;
/// awaits in that work resume on it. The host runs its actions here and waits until the app is quiet.
/// </summary>
public static class UIThread
{
    static readonly BlockingCollection<Action> queue = [];
    static readonly Thread thread = new(Loop) { IsBackground = true, Name = "UI" };
    static int pending;
    static long quietSince = Environment.TickCount64;

    static UIThread() => thread.Start();

    public static IDispatcher Dispatcher { get; } = new UIDispatcher();

    public static bool IsCurrent => Thread.CurrentThread == thread;

    /// <summary>Queues the action to the UI thread.</summary>
    public static void Post(Action action)
    {
        Interlocked.Increment(ref pending);
        queue.Add(action);
    }

    /// <summary>Runs the action on the UI thread and waits for it (inline when called on the UI thread).</summary>
    public static void Invoke(Action action) => Invoke(() =>
    {
        action();
        return true;
    });

    /// <summary>Runs the function on the UI thread and waits for its result; its exception is thrown here.</summary>
    public static T Invoke<T>(Func<T> func)
    {
        if (IsCurrent)
        {
            return func();
        }
        var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        Post(() =>
        {
            try
            {
                done.SetResult(func());
            }
            catch (Exception e)
            {
                done.SetException(e);
            }
        });
        return done.Task.GetAwaiter().GetResult();
    }

    /// <summary>
    /// Waits until nothing is queued, delayed or running on the UI thread, no async void handler started there is still
    /// awaiting, and all that has been so for <paramref name="quiet"/>; false when that did not happen within <paramref name="timeout"/>.
    /// </summary>
    public static bool WaitForQuiet(TimeSpan quiet, TimeSpan timeout)
    {
        var end = Environment.TickCount64 + (long)timeout.TotalMilliseconds;
        while (Environment.TickCount64 < end)
        {
            if (Volatile.Read(ref pending) == 0 && Environment.TickCount64 - Volatile.Read(ref quietSince) >= quiet.TotalMilliseconds)
            {
                return true;
            }
            Thread.Sleep(10);
        }
        return false;
    }

    // Now when on the UI thread, else queued.
    internal static void Run(Action action)
    {
        if (IsCurrent)
        {
            action();
        }
        else
        {
            Post(action);
        }
    }

    static void Loop()
    {
        SynchronizationContext.SetSynchronizationContext(new UISynchronizationContext());
        foreach (var action in queue.GetConsumingEnumerable())
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                // What would crash a platform's app: reported, and the UI thread goes on.
                Console.Error.WriteLine(e);
            }
            Volatile.Write(ref quietSince, Environment.TickCount64);
            Interlocked.Decrement(ref pending);
        }
    }

    sealed class UISynchronizationContext : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object? state) => UIThread.Post(() => d(state));

        public override void Send(SendOrPostCallback d, object? state) => Invoke(() => d(state));

        public override SynchronizationContext CreateCopy() => this;

        // An async void handler started on the UI thread counts as work until it ends.
        public override void OperationStarted() => Interlocked.Increment(ref pending);

        public override void OperationCompleted()
        {
            Volatile.Write(ref quietSince, Environment.TickCount64);
            Interlocked.Decrement(ref pending);
        }
    }

    sealed class UIDispatcher : IDispatcher
    {
        public bool IsDispatchRequired => !IsCurrent;

        public bool Dispatch(Action action)
        {
            Post(action);
            return true;
        }

        public bool DispatchDelayed(TimeSpan delay, Action action)
        {
            Interlocked.Increment(ref pending);
            Task.Delay(delay).ContinueWith(_ => queue.Add(action));
            return true;
        }
    }
}
