// Stand-in of Android.OS (Mono.Android): Bundle, Build.VERSION, BuildVersionCodes, and the main Looper, the app's one
// UI thread with its message queue (what BeginInvokeOnMainThread, timers and await continuations run on).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public ICollection<string> KeySet() => values.Keys;

        public bool IsEmpty => values.Count == 0;

        public int Size() => values.Count;

        public object Get(string key) => values.TryGetValue(key, out var value) ? value : null;

        public void PutString(string key, string value) => values[key] = value;

        public void PutBoolean(string key, bool value) => values[key] = value;

        public string GetString(string key) => Get(key) as string;

        public bool GetBoolean(string key, bool defaultValue) => Get(key) is bool b ? b : defaultValue;
    }

    public enum BuildVersionCodes
    {
        Lollipop = 21,
        M = 23,
        N = 24,
        O = 26,
        P = 28,
        Q = 29,
        R = 30,
        S = 31
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>The device runs Android 10 (API 29).</summary>
            public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.Q;
        }
    }

    /// <summary>
    /// The main thread's message loop. Work posted here runs one item at a time on the UI thread; an exception that
    /// escapes an item is what crashes an Android app: it is kept in <see cref="Crashes"/> and the loop goes on so the
    /// device can show it.
    /// </summary>
    public sealed class Looper
    {
        static Looper mainLooper;

        public static Looper MainLooper => mainLooper;

        public static Looper MyLooper() => mainLooper != null && mainLooper.IsCurrentThread ? mainLooper : null;

        /// <summary>Starts the UI thread (done by the device before it launches the app).</summary>
        public static Looper PrepareMainLooper()
        {
            var looper = new Looper();
            looper.thread.Start();
            mainLooper = looper;
            return looper;
        }

        readonly BlockingCollection<(Action action, bool work)> queue = new BlockingCollection<(Action, bool)>();
        readonly Thread thread;
        readonly List<Exception> crashes = new List<Exception>();
        int pendingWork;
        long lastWorkTicks = DateTime.UtcNow.Ticks;

        Looper()
        {
            thread = new Thread(Loop) { IsBackground = true, Name = "main" };
        }

        public Thread Thread => thread;

        public bool IsCurrentThread => Thread.CurrentThread == thread;

        public IReadOnlyList<Exception> Crashes
        {
            get { lock (crashes) return crashes.ToArray(); }
        }

        /// <summary>Raised (on the UI thread) when an item throws.</summary>
        public event Action<Exception> Crashed;

        /// <summary>Queues the action; work=false marks frame ticks that do not keep the device from being idle.</summary>
        public void Post(Action action, bool work = true)
        {
            if (work)
                Interlocked.Increment(ref pendingWork);
            queue.Add((action, work));
        }

        /// <summary>
        /// Runs the function on the UI thread and waits for it; its exception is thrown here. A main thread that stays
        /// blocked past <paramref name="timeout"/> is an ANR (Application Not Responding): TimeoutException.
        /// </summary>
        public T Send<T>(Func<T> function, TimeSpan? timeout = null)
        {
            if (IsCurrentThread)
                return function();
            T result = default;
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() =>
                {
                    try
                    {
                        result = function();
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                if (!done.Wait(timeout ?? Timeout.InfiniteTimeSpan))
                    throw new TimeoutException("Application Not Responding: the main thread is blocked");
            }
            if (error != null)
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
            return result;
        }

        public void Send(Action action) => Send<object>(() =>
        {
            action();
            return null;
        });

        /// <summary>
        /// Waits until no work is queued or running and none has run for <paramref name="quiet"/> (and
        /// <paramref name="busy"/>, if given, says nothing else is under way), or until <paramref name="max"/> passes.
        /// </summary>
        public bool WaitIdle(TimeSpan quiet, TimeSpan max, Func<bool> busy = null)
        {
            var end = DateTime.UtcNow + max;
            while (DateTime.UtcNow < end)
            {
                var idleFor = DateTime.UtcNow.Ticks - Interlocked.Read(ref lastWorkTicks);
                if (Volatile.Read(ref pendingWork) == 0 && idleFor >= quiet.Ticks && (busy == null || !busy()))
                    return true;
                Thread.Sleep(10);
            }
            return false;
        }

        void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext(this));
            foreach (var (action, work) in queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    lock (crashes)
                        crashes.Add(e);
                    try
                    {
                        Crashed?.Invoke(e);
                    }
                    catch
                    {
                    }
                }
                finally
                {
                    if (work)
                    {
                        Interlocked.Exchange(ref lastWorkTicks, DateTime.UtcNow.Ticks);
                        Interlocked.Decrement(ref pendingWork);
                    }
                }
            }
        }

        sealed class LooperSynchronizationContext : SynchronizationContext
        {
            readonly Looper looper;

            public LooperSynchronizationContext(Looper looper) => this.looper = looper;

            public override void Post(SendOrPostCallback d, object state) => looper.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state) => looper.Send(() => d(state));

            public override SynchronizationContext CreateCopy() => this;
        }
    }
}

namespace Android.OS
{
    public interface IBinder
    {
    }
}
