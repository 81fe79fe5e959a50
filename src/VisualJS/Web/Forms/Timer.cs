/*
 * Ticks from its own background thread every Interval milliseconds instead of using the base
 * timer's ticking. Enabled is the single switch: turning it on starts a fresh worker running
 * DoTask, and turning it off clears isRunning, which the worker checks after each sleep and each
 * tick. Start and Stop only set Enabled. Handlers run on the worker thread rather than the UI
 * thread and receive null event arguments; exceptions they throw are logged and do not end the
 * loop.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using PokeIn.Comet;

namespace VisualJS.Web.Forms
{
    [ToolboxBitmap(typeof(System.Windows.Forms.Timer))]
    [Description("VisualJS Timer Control")]
    public class Timer : System.Windows.Forms.Timer
    {
        /// <summary>
        /// Backs the Tick event declared below, which hides the base class event, so handlers
        /// attached through this type are raised only by DoTask.
        /// </summary>
        internal EventHandler tickHandler;
        internal Thread workerThread;
        internal bool isRunning;

        public event EventHandler Tick
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            add { tickHandler += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            remove { tickHandler -= value; }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Timer() { }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Timer(System.ComponentModel.IContainer container) : base(container) { }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal void CreateWorkerThread()
        {
            // A background thread, so a running timer does not keep the process alive.
            workerThread = new Thread(new ThreadStart(DoTask)) { IsBackground = true };
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void DoTask()
        {
            // The first tick comes one full Interval after start; with Interval 1000, a Start
            // followed by a Stop 500 ms later exits here without ever ticking.
            Thread.Sleep(Interval);
            if (!isRunning) return;
            while (true)
            {
                try
                {
                    // A timer started before any handler is attached keeps running, and
                    // ticks reach the handlers added later.
                    if (tickHandler != null) tickHandler(this, null);
                }
                catch (ObjectDisposedException)
                {
                    break;//timer needs not to be stopped
                }
                catch (Exception ex)
                {
                    CometWorker.AddLog(ex.Message);
                }
                if (!isRunning) break;
                Thread.Sleep(Interval);
            }
        }

        public override bool Enabled
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return isRunning; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                // Setting false only clears the flag and leaves the thread alone, so the worker
                // finishes its current sleep or handler call before it sees the change.
                if (isRunning == value) return;
                isRunning = value;
                if (value)
                {
                    try
                    {
                        // A Stop quickly followed by a Start can find the old worker still
                        // sleeping while isRunning is already true again; aborting it keeps two
                        // threads from ticking at once.
                        if (workerThread != null) workerThread.Abort();
                    }
                    catch
                    {
                    }
                    CreateWorkerThread();
                    if (workerThread != null) workerThread.Start();
                }
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Start()
        {
            Enabled = true;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Stop()
        {
            Enabled = false;
        }
    }
}
