using System;
using System.Threading;
using SwipeDemo.Utils;

namespace SwipeDemo.Controller
{
    /// <summary>
    /// Looks every quarter second on a background thread whether a document lies on the ePass reader,
    /// and raises RfidCardPresent on each change.
    /// </summary>
    class RfidThread
    {
        public static RfidThread Instance { get; } = new RfidThread();

        public event EventHandler<RfidCardPresentEventArgs> RfidCardPresent;

        private Thread thread;
        private volatile bool stop;

        /// <summary>Starts the thread unless it runs already.</summary>
        public void Start()
        {
            lock (this)
            {
                if (thread != null)
                    return;
                stop = false;
                thread = new Thread(Run) { IsBackground = true, Name = "RfidThread" };
                thread.Start();
            }
        }

        public void Stop()
        {
            lock (this)
            {
                stop = true;
                thread?.Join();
                thread = null;
            }
        }

        private void Run()
        {
            bool present = false;
            while (!stop)
            {
                bool now;
                lock (Sync.RfidReaderAccessMutex)
                    now = EPassController.GetInstance().IsPassportPresent();
                if (now != present)
                {
                    present = now;
                    RfidCardPresent?.Invoke(this, new RfidCardPresentEventArgs(present));
                }
                Thread.Sleep(250);
            }
        }
    }
}
