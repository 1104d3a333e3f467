/*
 * Runs a single assigned action repeatedly on a background task, sleeping Interval milliseconds
 * (500 by default) after each round. The loop starts in the constructor and idles until IniAction
 * sets the action. While IsBlocked is true, each round is skipped, and IsBlocked is read while
 * holding a monitor on the action delegate itself. Dispose sets the stop flag and clears the
 * action, so the loop exits at its next check.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Thorlabs.PDXC.Plugin.Model
{
    public class InvokeActionnFactory
    {
        public Action InvokeActionn { get; set; }
        public bool IsStopQueue { get; set; }
        public bool IsBlocked { get; set; }

        public int Interval { get; set; }
        public InvokeActionnFactory()
        {
            IsStopQueue = false;
            Interval = 500;
            Task.Factory.StartNew(() =>
            {
                QueueExecution();
            });
        }

        public void QueueExecution()
        {
            while (!IsStopQueue)
            {
                if (InvokeActionn != null)
                {
                    GetLocker();
                    if (IsBlocked)
                    {
                        ReleaseLocker();
                        Thread.Sleep(Interval);
                        continue;
                    }
                    ReleaseLocker();
                    // The null-conditional call covers Dispose clearing the action after the check
                    // above.
                    InvokeActionn?.Invoke();
                }
                Thread.Sleep(Interval);
            }
        }

        private void GetLocker()
        {
            if (InvokeActionn == null)
            {
                return;
            }
            Monitor.Enter(InvokeActionn);
        }

        private void ReleaseLocker()
        {
            if (InvokeActionn == null)
            {
                return;
            }
            Monitor.Exit(InvokeActionn);
        }

        public void Dispose()
        {
            IsStopQueue = true;
            InvokeActionn = null;
            ReleaseLocker();
        }

        public void IniAction(Action action)
        {
            InvokeActionn = action;
        }
    }
}
