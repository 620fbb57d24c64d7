// Stand-in for the phone itself (Android and MAUI's renderer): part of the phone host.
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;

namespace PhoneHost;

// The phone's main thread: one thread running a message loop, with this SynchronizationContext so that await
// continuations, MainThread.BeginInvokeOnMainThread and async void handlers all come back to it, as on a phone.
public sealed class UiThread : SynchronizationContext
{
    readonly BlockingCollection<(SendOrPostCallback Callback, object State)> queue = new BlockingCollection<(SendOrPostCallback, object)>();
    readonly Thread thread;
    int pending;
    int operations;
    bool running = true;

    // Exceptions that escaped a piece of UI work (on a phone they would end the app).
    public readonly ConcurrentQueue<Exception> Errors = new ConcurrentQueue<Exception>();

    public UiThread()
    {
        thread = new Thread(Loop) { IsBackground = true, Name = "UI" };
        thread.Start();
    }

    // Work posted and not yet finished.
    public int Pending => Volatile.Read(ref pending);

    // async void methods started on this thread and not yet finished (AsyncVoidMethodBuilder reports them).
    public int Operations => Volatile.Read(ref operations);

    public override void Post(SendOrPostCallback d, object state)
    {
        Interlocked.Increment(ref pending);
        queue.Add((d, state));
    }

    public override void Send(SendOrPostCallback d, object state)
    {
        if (Thread.CurrentThread == thread)
        {
            d(state);
            return;
        }

        ExceptionDispatchInfo error = null;
        using var done = new ManualResetEventSlim();
        Post(_ =>
        {
            try
            {
                d(state);
            }
            catch (Exception e)
            {
                error = ExceptionDispatchInfo.Capture(e);
            }
            finally
            {
                done.Set();
            }
        }, null);
        done.Wait();
        error?.Throw();
    }

    public override void OperationStarted() => Interlocked.Increment(ref operations);

    public override void OperationCompleted() => Interlocked.Decrement(ref operations);

    public override SynchronizationContext CreateCopy() => this;

    public void Stop() => Post(_ => running = false, null);

    void Loop()
    {
        SetSynchronizationContext(this);
        while (running)
        {
            var (callback, state) = queue.Take();
            try
            {
                callback(state);
            }
            catch (Exception e)
            {
                Errors.Enqueue(e);
                Console.Error.WriteLine("Unhandled exception on the UI thread: " + e);
            }
            finally
            {
                Interlocked.Decrement(ref pending);
            }
        }
    }
}
