// Stand-in for the Xamarin.Forms Android platform: the device's main (UI) thread, which Android's main looper
// is. One thread runs posted work in order, with a SynchronizationContext, so awaits in app code come back
// to it as they do on a phone. The host (the device program, the tests) posts the user's input to it and
// waits until the app has settled.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Forms.Platform.Android
{
    public sealed class DeviceLooper
    {
        private readonly object locker = new object();
        private readonly Queue<(SendOrPostCallback Callback, object State)> queue = new Queue<(SendOrPostCallback, object)>();
        private readonly Thread thread;
        private readonly LooperContext context;
        private readonly List<Exception> errors = new List<Exception>();
        private int outstanding;
        private bool running;
        private long executed;

        internal DeviceLooper()
        {
            context = new LooperContext(this);
            thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        /// <summary>
        /// Raised on the main thread for an exception that reached the looper (thrown by posted work
        /// or an async void method); on a phone it would end the app.
        /// </summary>
        public event EventHandler<Exception> UnhandledException;

        public bool IsCurrentThread => Thread.CurrentThread == thread;

        public SynchronizationContext SynchronizationContext => context;

        /// <summary>
        /// Async void methods started on the main thread and not yet finished.
        /// </summary>
        public int OutstandingOperations => Volatile.Read(ref outstanding);

        /// <summary>
        /// Exceptions that reached the looper since the last TakeErrors.
        /// </summary>
        public IReadOnlyList<Exception> TakeErrors()
        {
            lock (locker)
            {
                var list = errors.ToArray();
                errors.Clear();
                return list;
            }
        }

        public void Post(Action action)
        {
            Post(_ => action(), null);
        }

        public void Post(SendOrPostCallback callback, object state)
        {
            lock (locker)
            {
                queue.Enqueue((callback, state));
                Monitor.PulseAll(locker);
            }
        }

        /// <summary>
        /// Runs the function on the main thread and waits for its result; exceptions are rethrown to
        /// the caller.
        /// </summary>
        public T Invoke<T>(Func<T> function)
        {
            if (IsCurrentThread)
                return function();

            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(() =>
            {
                try
                {
                    done.SetResult(function());
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            return done.Task.GetAwaiter().GetResult();
        }

        public void Invoke(Action action)
        {
            Invoke(() =>
            {
                action();
                return true;
            });
        }

        /// <summary>
        /// Waits until the main thread has nothing to do: no work queued or running, no animation, no
        /// other work the host knows of (otherWork) and no async void operation under way unless the
        /// app waits for the user (userWaits, e.g. a dialog shown). Both are called on the waiting
        /// thread. Returns false when the timeout passes first.
        /// </summary>
        public bool WaitForIdle(TimeSpan timeout, Func<bool> userWaits = null, Func<bool> otherWork = null)
        {
            if (IsCurrentThread)
                throw new InvalidOperationException("WaitForIdle can't be called on the main thread.");

            var deadline = DateTime.UtcNow + timeout;
            int quietChecks = 0;
            long lastExecuted = -1;
            while (DateTime.UtcNow < deadline)
            {
                bool idle;
                long count;
                lock (locker)
                {
                    idle = queue.Count == 0 && !running;
                    count = executed;
                }
                if (idle && OutstandingOperations > 0)
                    idle = userWaits != null && userWaits();
                if (idle && (!DeviceTicker.IsIdle || Deserializer.HasPendingWrites || otherWork != null && otherWork()))
                    idle = false;

                if (idle && count == lastExecuted)
                {
                    if (++quietChecks >= 3)
                        return true;
                }
                else
                {
                    quietChecks = idle ? 1 : 0;
                }
                lock (locker)
                    lastExecuted = executed;
                Thread.Sleep(idle ? 25 : 10);
            }
            return false;
        }

        private void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(context);
            while (true)
            {
                (SendOrPostCallback Callback, object State) item;
                lock (locker)
                {
                    while (queue.Count == 0)
                        Monitor.Wait(locker);
                    item = queue.Dequeue();
                    running = true;
                }
                try
                {
                    item.Callback(item.State);
                }
                catch (Exception e)
                {
                    lock (locker)
                        errors.Add(e);
                    try
                    {
                        UnhandledException?.Invoke(this, e);
                    }
                    catch
                    {
                    }
                }
                finally
                {
                    lock (locker)
                    {
                        running = false;
                        executed++;
                    }
                }
            }
        }

        private sealed class LooperContext : SynchronizationContext
        {
            private readonly DeviceLooper looper;

            public LooperContext(DeviceLooper looper)
            {
                this.looper = looper;
            }

            public override void Post(SendOrPostCallback d, object state)
            {
                looper.Post(d, state);
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                looper.Invoke(() =>
                {
                    d(state);
                    return true;
                });
            }

            public override void OperationStarted()
            {
                Interlocked.Increment(ref looper.outstanding);
            }

            public override void OperationCompleted()
            {
                Interlocked.Decrement(ref looper.outstanding);
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }
        }
    }
}
