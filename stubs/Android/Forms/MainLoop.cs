// Stand-in for Android's main looper as the Xamarin.Forms Android platform uses it: one thread that
// runs all of the app's work in order, and a SynchronizationContext posting onto it, so that `await`
// resumes there. Counts outstanding async void operations.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Xamarin.Forms.Platform.Android
{
    public sealed class MainLoop : SynchronizationContext
    {
        readonly object gate = new object();
        readonly Queue<Action> queue = new Queue<Action>();
        readonly Thread thread;
        bool busy;
        int operations;

        public MainLoop()
        {
            thread = new Thread(Run) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        /// <summary>Run on the loop each time its queue runs empty (the platform's layout pass).</summary>
        public Action Idle { get; set; }

        /// <summary>Exceptions that escaped the app's work (a crash on Android).</summary>
        public List<Exception> Crashes { get; } = new List<Exception>();

        public bool IsCurrent => Thread.CurrentThread == thread;

        /// <summary>Nothing queued, nothing running, no async void operation outstanding.</summary>
        public bool IsIdle
        {
            get { lock (gate) return queue.Count == 0 && !busy && Volatile.Read(ref operations) == 0; }
        }

        /// <summary>Nothing queued and nothing running.</summary>
        public bool IsDrained
        {
            get { lock (gate) return queue.Count == 0 && !busy; }
        }

        public void Post(Action action)
        {
            lock (gate)
            {
                queue.Enqueue(action);
                Monitor.PulseAll(gate);
            }
        }

        /// <summary>Runs the action on the loop and waits for it.</summary>
        public void Invoke(Action action)
        {
            if (IsCurrent)
            {
                action();
                return;
            }
            using (var done = new ManualResetEventSlim())
            {
                Post(() =>
                {
                    try { action(); }
                    finally { done.Set(); }
                });
                done.Wait();
            }
        }

        public override void Post(SendOrPostCallback d, object state) => Post(() => d(state));

        public override void OperationStarted() => Interlocked.Increment(ref operations);

        public override void OperationCompleted() => Interlocked.Decrement(ref operations);

        void Run()
        {
            SetSynchronizationContext(this);
            while (true)
            {
                Action next;
                lock (gate)
                {
                    busy = false;
                    while (queue.Count == 0)
                        Monitor.Wait(gate);
                    next = queue.Dequeue();
                    busy = true;
                }
                Execute(next);
                bool empty;
                lock (gate) empty = queue.Count == 0;
                if (empty && Idle != null)
                    Execute(Idle);
            }
        }

        void Execute(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                lock (Crashes) Crashes.Add(e);
                Console.Error.WriteLine("main thread: unhandled " + e);
            }
        }
    }

    /// <summary>The animation clock: advanced only when the device says so.</summary>
    public sealed class ManualTicker : Internals.Ticker
    {
        protected override void EnableTimer() { }

        protected override void DisableTimer() { }

        public void Advance(int milliseconds) => SendSignals(milliseconds);
    }
}
