namespace Autodesk.Dorvanex.Diagnostics
{
    using System;
    using Autodesk.Dorvanex;

    using Unity;
    using Unity.Lifetime;
    using Unity.Resolution;

    /// <summary>
    /// Provides extensions to facilitate working with <see cref="LogItem"/> registered
    /// in <see cref="Autodesk.Dorvanex.IExecutionContext"/>.
    /// </summary>
    public static class IExecutionContextDiagnosticsExtensions
    {
        /// <summary>
        /// Container registration names used by the static constructor and the resolvers below; the
        /// analytics and diagnostic log items are separate named registrations.
        /// </summary>
        private const string AnalyticsName = "DorvanexAnalytics";
        private const string DiagnosticName = "DorvanexDiagnostic";

        /// <summary>
        /// Runs once per AppDomain, before the first use of any member of this class, and registers
        /// on the application-wide container rather than on the container of the context that is
        /// passed in. A context whose container is not a descendant of that application container
        /// will not see these registrations.
        /// </summary>
        static IExecutionContextDiagnosticsExtensions()
        {
            // Registration of unity resources
            ApplicationServices
                .Context
                .Container
                .RegisterType<LogItem>(AnalyticsName, new HierarchicalLifetimeManager());

            // With a hierarchical lifetime, each child container keeps its own single instance, so
            // every call to GetLogItem on the same context returns the same item that the caller
            // keeps filling in.
            ApplicationServices
                .Context
                .Container
                .RegisterType<LogItem>(DiagnosticName, new HierarchicalLifetimeManager());

            // This registration is unnamed and has no lifetime manager, so each resolve builds a
            // fresh LogItem. GetNewLogItem depends on this.
            ApplicationServices
                .Context
                .Container
                .RegisterType<LogItem>();

            // One metadata instance per container, so a name set through GetMetricsMetadata
            // applies to later GetMetricsLogger calls made on the same context.
            ApplicationServices
                .Context
                .Container
                .RegisterType<IMetricsMetadata, MetricsMetadata>(new HierarchicalLifetimeManager());
        }

        /// <summary>
        /// Retrieves the log item for the execution context and initializes
        /// it with analytics defaults.
        /// </summary>
        /// <param name="context">The execution context that holds a log item</param>
        /// <returns>A structure to hold the analytics facet</returns>
        public static LogItem GetAnalyticsLogItem(this IExecutionContext context) =>
            context.Container.Resolve<LogItem>(AnalyticsName);

        /// <summary>
        /// Retrieves a logger for the execution context.
        /// </summary>
        /// <param name="context">
        ///     The <see cref="IExecutionContext"/> containing the unity container of analytics logs
        /// </param>
        /// <returns>
        ///     An <see cref="ILog"/> instance. If no logger is registered in unity container,
        ///     the logger null object is returned
        /// </returns>
        public static ILog GetAnalyticsLogger(this IExecutionContext context)
        {
            // The IsRegistered check means an unconfigured container yields the silent logger
            // instead of a resolution failure. The null-coalescing fallback also covers a
            // registration that resolves to null.
            ILog logger = null;

            if (context.Container.IsRegistered<ILog>(AnalyticsName))
            {
                logger = context.Container.Resolve<ILog>(AnalyticsName);
            }

            return logger ?? NullLog.Log;
        }

        /// <summary>
        /// Retrieves the metrics metadata that is registered in the execution context
        /// </summary>
        /// <param name="context">The execution context that holds the metadata of a metrics log</param>
        /// <returns>A structure to hold the metrics metadata</returns>
        public static IMetricsMetadata GetMetricsMetadata(this IExecutionContext context) =>
            context.Container.Resolve<IMetricsMetadata>();

        /// <summary>
        /// Retrieves the log item for the execution context and initializes
        /// it with diagnostic defaults.
        /// </summary>
        /// <param name="context">The execution context that holds a log item</param>
        /// <returns>A structure to hold the diagnostic facet</returns>
        public static LogItem GetLogItem(this IExecutionContext context) =>
            context.Container.Resolve<LogItem>(DiagnosticName);

        /// <summary>
        /// Retrieves a new log item for the execution context.
        /// </summary>
        /// <param name="context">The execution context that produces the log item.</param>
        /// <returns>A new LogItem instance.</returns>
        public static LogItem GetNewLogItem(this IExecutionContext context) =>
            context.Container.Resolve<LogItem>();

        /// <summary>
        /// Retrieves a logger for the execution context.
        /// </summary>
        /// <param name="context">
        ///     The <see cref="IExecutionContext"/> containing the unity container of diagnostic logs
        /// </param>
        /// <returns>
        ///     An <see cref="ILog"/> instance. If no logger is registered in unity container,
        ///     the logger null object is returned
        /// </returns>
        public static ILog GetLogger(this IExecutionContext context)
        {
            // This looks up the name "DorvanexDiagnostics" as written. That is a different string from
            // the DiagnosticName constant used for the log item.
            ILog logger = null;

            if (context.Container.IsRegistered<ILog>("DorvanexDiagnostics"))
            {
                logger = context.Container.Resolve<ILog>("DorvanexDiagnostics");
            }

            return logger ?? NullLog.Log;
        }

        /// <summary>
        /// Retrieves a named logger for the execution context.
        /// </summary>
        /// <param name="context">
        ///     The <see cref="IExecutionContext"/> containing the unity container of diagnostic logs
        /// </param>
        /// <param name="name">
        ///     A <see cref="string"/> that represents the logger name
        /// </param>
        /// <returns>
        ///     An <see cref="ILog"/> instance. If no logger is registered in unity container,
        ///     the logger null object is returned.
        /// </returns>
        public static ILog GetLogger(this IExecutionContext context, string name)
        {
            // Throws ArgumentNullException for null and ArgumentException for empty or whitespace,
            // before the container is touched.
            Guard.IsNullOrWhiteSpace(name, "name");

            ILog logger = null;

            if (context.Container.IsRegistered<ILog>("DorvanexNamed"))
            {
                // The name is passed as a constructor parameter override named "name", so the
                // registered ILog type needs a constructor parameter with exactly that name.
                logger = context.Container.Resolve<ILog>("DorvanexNamed", new ParameterOverride("name", name));
            }

            return logger ?? NullLog.Log;
        }

        /// <summary>
        /// Retrieves a typed logger for the execution context.
        /// </summary>
        /// <param name="context">
        ///     The <see cref="IExecutionContext"/> containing the unity container of diagnostic logs
        /// </param>
        /// <param name="type">
        /// A <see cref="Type"/> representing the logger's name
        /// </param>
        /// <returns>
        /// An <see cref="ILog"/> instance. If no logger is registered in unity container,
        /// <see cref="NullLog.Log"/> is returned.
        /// </returns>
        public static ILog GetLogger(this IExecutionContext context, Type type)
        {
            Guard.IsNull(type, "type");

            // Typed loggers are named loggers keyed by the full type name. For example, a type
            // Foo.Bar resolves with name "Foo.Bar".
            return GetLogger(context, type.FullName);
        }

        /// <summary>
        /// Retrieves the metrics logger for the execution context using the default metric name.
        /// </summary>
        /// <param name="context">The <see cref="IExecutionContext" /> in scope.</param>
        /// <returns>
        /// A <see cref="IMetricsLog"/> instance. If no logger is registered in unity container or
        /// no metrics metadata has been initialized, a <see cref="NullMetricsLog"/> is returned.
        /// </returns>
        public static IMetricsLog GetMetricsLogger(this IExecutionContext context)
        {
            // If the metadata type is not registered in this container's chain, the method returns
            // a new silent instance instead of resolving a default metrics name.
            if (!context.Container.IsRegistered<IMetricsMetadata>())
            {
                return new NullMetricsLog();
            }

            IMetricsMetadata metadata = context.GetMetricsMetadata();

            // With untouched metadata this resolves the metrics logger registered under the name
            // "dorvanex".
            return context.GetMetricsLogger(metadata.Name);
        }

        /// <summary>
        /// Retrieves a named metrics logger for the execution context.
        /// </summary>
        /// <param name="context">The <see cref="IExecutionContext" /> in scope.</param>
        /// <param name="name">The metrics logger name</param>
        /// <returns>
        /// An <see cref="IMetricsLog" /> instance. If no logger is registered in unity container,
        /// <see cref="NullMetricsLog.Log" /> is returned.
        /// </returns>
        public static IMetricsLog GetMetricsLogger(this IExecutionContext context, string name)
        {
            Guard.IsNullOrWhiteSpace(name, "name");

            IMetricsLog logger = null;

            // The metrics logger name is used directly as the container registration name, so each
            // metrics name needs its own registration.
            if (context.Container.IsRegistered<IMetricsLog>(name))
            {
                logger = context.Container.Resolve<IMetricsLog>(name);
            }

            return logger ?? NullMetricsLog.Log;
        }

        /// <summary>
        /// Starts a timer associated with the execution context's diagnostic log item at key "duration"
        /// </summary>
        /// <param name="context">The <see cref="IExecutionContext" /> in scope</param>
        /// <returns>A <see cref="LogTimer" /> that will write to the diagnostic log item's "duration" key</returns>
        public static LogTimer StartTimer(this IExecutionContext context)
        {
            // This times into the per-context diagnostic item, so every StartTimer() on the same
            // context writes to that one shared item.
            LogItem item = context.GetLogItem();

            return context.StartTimer(item);
        }

        /// <summary>
        /// Starts a time associated with the given <see cref="LogItem"/>
        /// </summary>
        /// <param name="context">The <see cref="IExecutionContext" /> in scope</param>
        /// <param name="item">The log item to use for timing</param>
        /// <returns>A <see cref="LogTimer" /> that will write to the diagnostic log item's "duration" key</returns>
        public static LogTimer StartTimer(this IExecutionContext context, LogItem item)
        {
            Guard.IsNull(item, "log item");

            var timer = new LogTimer(item);
            // The timer is already running when returned; disposing it stops the timer and records
            // the elapsed milliseconds.
            timer.Start();

            return timer;
        }

        /// <summary>
        /// Starts a time associated with the given <see cref="LogItem"/> and write to the specific key
        /// </summary>
        /// <param name="context">The <see cref="IExecutionContext" /> in scope</param>
        /// <param name="item">The log item to use for timing</param>
        /// <param name="key">The log item key to record the time under</param>
        /// <returns>A <see cref="LogTimer" /> that will write to the log item's given key</returns>
        public static LogTimer StartTimer(this IExecutionContext context, LogItem item, string key)
        {
            Guard.IsNull(item, "log item");
            Guard.IsNullOrWhiteSpace(key, "log item key");

            var timer = new LogTimer(item, key);
            timer.Start();

            return timer;
        }

        /// <summary>
        /// Starts a time associated with the given <see cref="IMetricsLog"/> under the provided metric name
        /// </summary>
        /// <param name="context">The <see cref="IExecutionContext" /> in scope</param>
        /// <param name="metrics">The log to write to</param>
        /// <param name="metricName">The name to write under</param>
        /// <returns>A <see cref="LogTimer" /> that will write to the metrics log</returns>
        public static LogTimer StartTimer(this IExecutionContext context, IMetricsLog metrics, string metricName)
        {
            Guard.IsNull(metrics, "metrics logger");
            Guard.IsNullOrWhiteSpace(metricName, "metric name");

            var timer = new LogTimer(metrics, metricName);
            timer.Start();

            return timer;
        }

        /// <summary>
        /// Starts a time associated with the given <see cref="LogItem"/> for the diagnostics log item duration
        /// and a <see cref="IMetricsLog"/> under the provided metric name
        /// </summary>
        /// <param name="context">The <see cref="IExecutionContext" /> in scope</param>
        /// <param name="item">The log item to use for timing</param>
        /// <param name="metrics">The log to write to</param>
        /// <param name="metricName">The name to write under</param>
        /// <returns>A <see cref="LogTimer" /> that will write to the item and metrics log</returns>
        public static LogTimer StartTimer(this IExecutionContext context, LogItem item, IMetricsLog metrics, string metricName)
        {
            Guard.IsNull(item, "log item");
            Guard.IsNull(metrics, "metrics logger");
            Guard.IsNullOrWhiteSpace(metricName, "metric name");

            // The item side always records under the "duration" key here; use the overload that
            // takes a key to write elsewhere.
            var timer = new LogTimer(item, "duration", metrics, metricName);
            timer.Start();

            return timer;
        }

        /// <summary>
        /// Starts a time associated with the given <see cref="LogItem"/> for the specified diagnostics log item key
        /// and a <see cref="IMetricsLog"/> under the provided metric name
        /// </summary>
        /// <param name="context">The <see cref="IExecutionContext" /> in scope</param>
        /// <param name="item">The log item to use for timing</param>
        /// <param name="key">The log item key to record the time under</param>
        /// <param name="metrics">The log to write to</param>
        /// <param name="metricName">The name to write under</param>
        /// <returns>A <see cref="LogTimer" /> that will write to the item and metrics log</returns>
        public static LogTimer StartTimer(this IExecutionContext context, LogItem item, string key, IMetricsLog metrics, string metricName)
        {
            Guard.IsNull(item, "log item");
            Guard.IsNullOrWhiteSpace(key, "log item key");
            Guard.IsNull(metrics, "metrics logger");
            Guard.IsNullOrWhiteSpace(metricName, "metric name");

            // Both destinations receive the same elapsed milliseconds value, read once each at
            // recording time.
            var timer = new LogTimer(item, key, metrics, metricName);
            timer.Start();

            return timer;
        }
    }
}
