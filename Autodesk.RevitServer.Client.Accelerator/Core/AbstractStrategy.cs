using System;
using System.Threading;
using Autodesk.Dorvanex;
using Autodesk.Dorvanex.Diagnostics;

namespace Autodesk.RevitServer.Client.Accelerator.Core
{
    /// <summary>
    /// Base of the strategies that ActivityManager feeds. A strategy given an interval runs
    /// Execute on a timer (IPacTimer) until it is paused, completed or disposed; activities reach
    /// it through OnNext.
    /// </summary>
    public abstract class AbstractStrategy : IPacStrategy, IPacTimer
    {
        private IExecutionContext strategyContext = ApplicationServices.Context.CreateChildContext();

        private System.Timers.Timer timer;

        private int executing;

        protected AbstractStrategy(double intervalMs = 0)
        {
            if (intervalMs > 0)
            {
                timer = new System.Timers.Timer(intervalMs) { AutoReset = true };
                timer.Elapsed += TimerElapsed;
            }
        }

        protected bool Paused { get; private set; }

        protected bool Disposed { get; private set; }

        public abstract void Execute();

        public virtual void OnNext(ActivityInfo value)
        {
        }

        public virtual void OnError(Exception error)
        {
            strategyContext.GetLogger().Warn(error);
        }

        /// <summary>
        /// The activity source has ended: the strategy stops.
        /// </summary>
        public virtual void OnCompleted()
        {
            Dispose();
        }

        public void Pause()
        {
            Paused = true;
            if (timer != null)
            {
                timer.Stop();
            }
        }

        public void Resume()
        {
            Paused = false;
            StartTimer();
        }

        public void StartTimer()
        {
            if (timer != null && !Disposed && !Paused)
            {
                timer.Start();
            }
        }

        /// <summary>
        /// Runs Execute unless paused or still running from the last tick.
        /// </summary>
        public void TimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (Paused || Disposed || Interlocked.Exchange(ref executing, 1) == 1)
            {
                return;
            }

            try
            {
                Execute();
            }
            catch (Exception ex)
            {
                strategyContext.GetLogger().Error(ex);
            }
            finally
            {
                Interlocked.Exchange(ref executing, 0);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!Disposed && disposing && timer != null)
            {
                timer.Dispose();
            }

            Disposed = true;
        }
    }
}
