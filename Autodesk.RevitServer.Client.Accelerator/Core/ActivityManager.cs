/*
 * Fans out client activities to a set of observers, the strategies that keep models up to date,
 * through one process-wide instance. The generic strategy is subscribed when the instance is
 * built; an OpenModel activity with at least seven context fields adds an on-demand strategy keyed
 * by its second field, the model, and a CloseModel for that model removes and disposes it after
 * all observers have seen the close. The observer list and the strategy map each have their own
 * lock, and observers are always called outside the lock, on a copy of the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Dorvanex;
using Autodesk.Dorvanex.Diagnostics;

namespace Autodesk.RevitServer.Client.Accelerator.Core
{
    /// <summary>
    /// Receives the activities (from PacService) and passes each one to its observers, the
    /// strategies. It holds the generic strategy from the start and, for each opened model, an
    /// on-demand strategy built from the OpenModel context
    /// "project:model:majorVersion:minorVersion:episode:clientModel:readOption".
    /// </summary>
    public class ActivityManager : IObservable<ActivityInfo>, IDisposable
    {
        private static readonly object syncRoot = new object();

        /// <summary>
        /// volatile, together with the lock in Instance, keeps the double-checked creation from
        /// handing another thread a half-built instance.
        /// </summary>
        private static volatile ActivityManager instance;

        private readonly IExecutionContext context = ApplicationServices.Context.CreateChildContext();

        private readonly StrategyFactory strategyFactory = new StrategyFactory();

        private readonly List<IObserver<ActivityInfo>> observers = new List<IObserver<ActivityInfo>>();

        /// <summary>
        /// Keyed by model and case-insensitive, so a CloseModel naming M1 still finds the strategy
        /// made for an OpenModel naming m1.
        /// </summary>
        private readonly Dictionary<string, IPacStrategy> ondemandStrategies = new Dictionary<string, IPacStrategy>(StringComparer.OrdinalIgnoreCase);

        private IPacStrategy genericStrategy;

        private bool disposed;

        private ActivityManager()
        {
            genericStrategy = strategyFactory.CreateGenericStrategy();
            Subscribe(genericStrategy);
        }

        /// <summary>
        /// Gets the singleton instance.
        /// </summary>
        public static ActivityManager Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                        {
                            instance = new ActivityManager();
                        }
                    }
                }

                return instance;
            }
        }

        /// <summary>
        /// Adds an observer; disposing the result removes it.
        /// </summary>
        public IDisposable Subscribe(IObserver<ActivityInfo> observer)
        {
            lock (observers)
            {
                // Subscribing the same observer twice adds it once; both returned unsubscribers
                // remove it.
                if (!observers.Contains(observer))
                {
                    observers.Add(observer);
                }
            }

            return new Unsubscriber(this, observer);
        }

        /// <summary>
        /// Handles one activity: an OpenModel adds the model's on-demand strategy, a CloseModel
        /// drops it after it saw the activity; every observer gets the activity.
        /// </summary>
        public void ActivityStatus(ActivityInfo info)
        {
            if (info == null || disposed)
            {
                return;
            }

            context.GetLogger().InfoFormat("Activity {0}", info);
            // fields[1] is the model; with fewer than two fields modelGuid is null and neither the
            // add nor the removal below runs.
            string[] fields = info.ContextFields;
            string modelGuid = fields.Length > 1 ? fields[1] : null;

            // The strategy is added before the loop below so it receives this same OpenModel,
            // which is what starts its first fetch.
            if (info.Activity == Activity.OpenModel && fields.Length >= 7)
            {
                lock (ondemandStrategies)
                {
                    if (!ondemandStrategies.ContainsKey(modelGuid))
                    {
                        var strategy = strategyFactory.CreateOndemandStrategy(fields[0], fields[1], fields[2], fields[3], fields[4], fields[5], fields[6]);
                        ondemandStrategies.Add(modelGuid, strategy);
                        Subscribe(strategy);
                    }
                }
            }

            List<IObserver<ActivityInfo>> current;
            lock (observers)
            {
                // A copy taken under the lock, so observers may subscribe or unsubscribe during
                // OnNext without changing the list being walked.
                current = observers.ToList();
            }

            foreach (var observer in current)
            {
                try
                {
                    observer.OnNext(info);
                }
                catch (Exception e)
                {
                    context.GetLogger().Warn(e);
                    observer.OnError(e);
                }
            }

            // Removal comes after the loop so the closing model's own strategy also sees the
            // CloseModel.
            if (info.Activity == Activity.CloseModel && modelGuid != null)
            {
                IPacStrategy strategy;
                lock (ondemandStrategies)
                {
                    if (ondemandStrategies.TryGetValue(modelGuid, out strategy))
                    {
                        ondemandStrategies.Remove(modelGuid);
                    }
                }

                if (strategy != null)
                {
                    Unsubscribe(strategy);
                    strategy.Dispose();
                }
            }
        }

        public void Dispose()
        {
            if (disposed)
            {
                return;
            }

            // Set first so ActivityStatus calls arriving during shutdown return at once.
            disposed = true;
            List<IObserver<ActivityInfo>> current;
            lock (observers)
            {
                current = observers.ToList();
                observers.Clear();
            }

            foreach (var observer in current)
            {
                observer.OnCompleted();
            }

            // On-demand strategies already got OnCompleted above as observers; here they are
            // disposed and forgotten.
            lock (ondemandStrategies)
            {
                foreach (var strategy in ondemandStrategies.Values)
                {
                    strategy.Dispose();
                }

                ondemandStrategies.Clear();
            }

            genericStrategy.Dispose();
        }

        private void Unsubscribe(IObserver<ActivityInfo> observer)
        {
            lock (observers)
            {
                observers.Remove(observer);
            }
        }

        /// <summary>
        /// Returned by Subscribe; disposing it more than once is harmless because removing an
        /// absent observer does nothing.
        /// </summary>
        private class Unsubscriber : IDisposable
        {
            private readonly ActivityManager manager;
            private readonly IObserver<ActivityInfo> observer;

            public Unsubscriber(ActivityManager manager, IObserver<ActivityInfo> observer)
            {
                this.manager = manager;
                this.observer = observer;
            }

            public void Dispose()
            {
                manager.Unsubscribe(observer);
            }
        }
    }
}
