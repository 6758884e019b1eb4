// Part of the plain stand-in of the Android host: the UI looper thread and its SynchronizationContext.
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Android.Host
{
    /// <summary>
    /// The app's main thread: one thread running queued work in order. Being its
    /// SynchronizationContext, an await on it comes back to it; async void methods started on it
    /// are counted (OperationStarted/OperationCompleted) so the host knows when the app is idle.
    /// </summary>
    internal sealed class UiLooper : SynchronizationContext
    {
        private readonly object m_lock = new object();
        private readonly Queue<KeyValuePair<SendOrPostCallback, object>> m_queue = new Queue<KeyValuePair<SendOrPostCallback, object>>();
        private readonly Thread m_thread;
        private readonly Action<Exception> m_onCrash;
        private int m_pendingOperations;
        private bool m_busy;
        private bool m_stopped;

        public UiLooper(Action<Exception> onCrash)
        {
            m_onCrash = onCrash;
            m_thread = new Thread(Loop) { IsBackground = true, Name = "android-main" };
            m_thread.Start();
        }

        public bool IsUiThread => Thread.CurrentThread == m_thread;

        /// <summary>Nothing queued, nothing running, no async void method pending.</summary>
        public bool IsIdle
        {
            get { lock (m_lock) return m_queue.Count == 0 && !m_busy && Volatile.Read(ref m_pendingOperations) == 0; }
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (m_lock)
            {
                if (m_stopped) return;
                m_queue.Enqueue(new KeyValuePair<SendOrPostCallback, object>(d, state));
                Monitor.PulseAll(m_lock);
            }
        }

        /// <summary>Runs d on the UI thread and waits for it; its exception is thrown here.</summary>
        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsUiThread) { d(state); return; }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                lock (m_lock)
                {
                    if (m_stopped) throw new ObjectDisposedException("AndroidHost", "the host has been disposed");
                    m_queue.Enqueue(new KeyValuePair<SendOrPostCallback, object>(_ =>
                    {
                        try { d(state); }
                        catch (Exception e) { error = e; }
                        finally { done.Set(); }
                    }, null));
                    Monitor.PulseAll(m_lock);
                }
                done.Wait();
            }
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }

        public void Post(Action action) => Post(_ => action(), null);

        public override void OperationStarted() => Interlocked.Increment(ref m_pendingOperations);

        public override void OperationCompleted() => Interlocked.Decrement(ref m_pendingOperations);

        public override SynchronizationContext CreateCopy() => this;

        public void Stop()
        {
            lock (m_lock)
            {
                m_stopped = true;
                m_queue.Clear();
                Monitor.PulseAll(m_lock);
            }
            if (!IsUiThread) m_thread.Join(5000);
        }

        private void Loop()
        {
            SetSynchronizationContext(this);
            while (true)
            {
                KeyValuePair<SendOrPostCallback, object> item;
                lock (m_lock)
                {
                    while (m_queue.Count == 0 && !m_stopped) Monitor.Wait(m_lock);
                    if (m_stopped) return;
                    item = m_queue.Dequeue();
                    m_busy = true;
                }
                try { item.Key(item.Value); }
                catch (Exception e) { m_onCrash(e); }
                finally { lock (m_lock) m_busy = false; }
            }
        }
    }
}
