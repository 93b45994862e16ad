using System;
using System.Threading;
using Talvavan.Logging;

#pragma warning disable 1591

namespace Talvavan.PCATCli
{
    /// <summary>
    /// Combines two separate mechanisms. The first is a background thread that repeatedly calls the
    /// progress callback while IsRunning is set. The second is an AutoResetEvent that blocks a
    /// caller in Wait until Release is called.
    /// </summary>
    public class ConsoleThread
    {
        #region delegate
        public delegate void ProgressData (string progress);
        #endregion delegate

        #region Variables
        // Intermediate progress of the long running task
        private volatile bool IsRunning;

        // PC Agent Tool specific delegate
        private ProgressData ProgressDataDelegate;

        // Console thread Object.
        Thread ThreadObj;

        // Auto reset event
        AutoResetEvent AutoResetEventObj;

        #endregion Variables

        public ConsoleThread()
        {
            IsRunning = false;
            ProgressDataDelegate = null;
            ThreadObj = null;

            // Create the AutoResetEvent with initial state false (non-signaled)
            AutoResetEventObj = new AutoResetEvent(false);
        }

        /// <summary>
        /// Start a thread to display intermediate progress of the long running task. Example - Image Load, Crash Collection, etc.
        /// </summary>
        public void Start(string message)
        {
            // The "\r" prefix returns the cursor to the start of the line, so each repeated
            // callback redraws the same console line, indented by ConstSpace.
            ThreadObj = new Thread(() =>DoProgressDataCallback("\r"+ CliConsole.ConstSpace + message));

            if (ThreadObj != null)
            {
                IsRunning = true;
                ThreadObj.Start();
                // Blocking call to allow the other thread to start.
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Wait for the client to signal. If the client doesn't signal then the thread will be active always.
        /// So the PC Agent will be still running.
        /// </summary>
        public void Wait()
        {
            // Blocks until Release. An AutoResetEvent lets exactly one waiter through per Set and
            // then resets itself. A Release made before Wait lets the next Wait pass immediately.
            AutoResetEventObj.WaitOne();
        }

        /// <summary>
        /// Release the thread
        /// </summary>
        public void Release()
        {
            AutoResetEventObj.Set();
        }

        /// <summary>
        /// Stop the intermediate progress thread.
        /// </summary>
        public void Stop()
        {
            if (ThreadObj != null && ThreadObj.IsAlive)
            {
                // Clearing IsRunning before Join lets the loop exit, so Join waits for at most one
                // more 100 ms sleep.
                IsRunning = false;
                ThreadObj.Join();
                ThreadObj.Abort();

                // Flush with a new line.
                Logger.ConsoleLog("", LogLevel.Info, null, false);
            }
        }

        /// <summary>
        /// API to set the PC Agent tool specific progress data
        /// </summary>
        /// <param name="progressData"></param>
        public void SetProgressDataCallback (ProgressData progressData)
        {
            // A null argument is ignored, and any previously set callback stays in place.
            if (progressData != null)
            {
                ProgressDataDelegate = progressData;
            }
        }

        /// <summary>
        /// If no delegate was set before Start, this thread returns at once. Stop then finds it no
        /// longer alive and writes no closing newline.
        /// </summary>
        private void DoProgressDataCallback (string message)
        {
            if ( ProgressDataDelegate != null)
            {
                while (IsRunning)
                {
                    ProgressDataDelegate.Invoke (message);
                    // Sleep thread for some time to get the progress updated.
                    Thread.Sleep(100);
                }
            }
        }
    }
}

#pragma warning restore 1591
