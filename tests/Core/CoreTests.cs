/*
 * Exercises the execution context, logging, log items, caching, settings, guard and URI helpers,
 * mostly through the process-wide ApplicationServices.Context that App.config builds. The small
 * types above CoreTests are fixtures: a context subclass named by the configuration, an
 * application that records what Initialize received, a log that keeps its lines in memory, and an
 * exception whose properties carry brace text. Tests that need isolation work in a child context
 * or a separate container, disposed at the end of a using block. The settings assertions depend on
 * the values in the test configuration file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Dorvanex;
using Autodesk.Dorvanex.Caching;
using Autodesk.Dorvanex.Configuration;
using Autodesk.Dorvanex.Diagnostics;
using Unity;
using Unity.Lifetime;
using Xunit;

namespace Tests.Core
{
    /// <summary>The IExecutionContext that tests/App.config maps in the dorvanex unity section.</summary>
    public class ConfiguredExecutionContext : Autodesk.Dorvanex.ExecutionContext
    {
        /// <summary>
        /// Only passes the container to the base class; its type is what the first test checks for.
        /// </summary>
        public ConfiguredExecutionContext(IUnityContainer container) : base(container) { }
    }

    public class RecordingApplication : IApplication
    {
        /// <summary>
        /// These fields are filled only by Initialize, so they stay null unless RegisterApplication
        /// calls it.
        /// </summary>
        public IExecutionContext Context;
        public IDictionary<string, object> Properties;

        public void Initialize(IExecutionContext context, IDictionary<string, object> properties)
        {
            Context = context;
            Properties = properties;
        }
    }

    public class MemoryLog : AbstractLog
    {
        /// <summary>
        /// Each entry is the level name, a space and the message. For example, InfoFormat("{0}
        /// {1}", "a", 2) records "Info a 2".
        /// </summary>
        public readonly List<string> Lines = new List<string>();
        public MemoryLog(string name) : base(name) { }
        /// <summary>
        /// Every level is enabled, so no message is filtered out before WriteInternal.
        /// </summary>
        public override bool IsDebugEnabled => true;
        public override bool IsInfoEnabled => true;
        public override bool IsWarnEnabled => true;
        public override bool IsErrorEnabled => true;
        public override bool IsFatalEnabled => true;
        protected override void WriteInternal(LogLevel level, object message, Exception exception) => Lines.Add(level + " " + message);
    }

    public class DetailedException : Exception
    {
        /// <summary>
        /// Text holds brace placeholders, and the renderer test expects them unchanged in its
        /// output; string formatting would not leave "{x}" as it is.
        /// </summary>
        public class Details { public string Text => "{x} {0}"; }
        public DetailedException() : base("inner") { }
        public Details Detail => new Details();
        /// <summary>
        /// Self returns this exception, giving the renderer a property that leads back to the
        /// object it is describing.
        /// </summary>
        public DetailedException Self => this;
    }

    public class CoreTests
    {
        [Fact]
        public void RootContextComesFromTheConfiguredUnitySection()
        {
            Assert.IsType<ConfiguredExecutionContext>(ApplicationServices.Context);
            // A child context is created as the same configured type as the root.
            Assert.IsType<ConfiguredExecutionContext>(ApplicationServices.Context.CreateChildContext());
        }

        [Fact]
        public void RegisterApplicationInitialisesAndRegistersByFullName()
        {
            var properties = new Dictionary<string, object> { { "a", 1 } };
            ApplicationServices.Instance.RegisterApplication<RecordingApplication>(properties);
            // The registration name is the type's full name, so resolving by that name returns the
            // instance that Initialize ran on.
            var app = (RecordingApplication)ApplicationServices.Context.Container.Resolve<IApplication>(typeof(RecordingApplication).FullName);
            // Initialize receives the root context and the very dictionary passed in.
            Assert.Same(ApplicationServices.Context, app.Context);
            Assert.Same(properties, app.Properties);
        }

        [Fact]
        public void ChildContextsHaveTheirParentAndDisposeTwice()
        {
            var child = ApplicationServices.Context.CreateChildContext();
            var grandChild = child.CreateChildContext();
            Assert.NotSame(child, grandChild);
            Assert.Same(child, grandChild.Parent);
            Assert.Same(ApplicationServices.Context, child.Parent);
            grandChild.Dispose();
            // A second Dispose must not throw, and after disposal Container is null.
            grandChild.Dispose();
            Assert.Null(grandChild.Container);
        }

        [Fact]
        public void LoggerGettersGiveNullLogsUntilOneIsRegistered()
        {
            // A container of its own: other tests register loggers on the process-wide context.
            using (var context = new Autodesk.Dorvanex.ExecutionContext(new UnityContainer()))
            {
                // With nothing registered, every getter returns the shared null log, and a
                // whitespace name is refused.
                Assert.Same(NullLog.Log, context.GetLogger());
                Assert.Same(NullLog.Log, context.GetLogger("x"));
                Assert.Same(NullLog.Log, context.GetAnalyticsLogger());
                Assert.Same(NullMetricsLog.Log, context.GetMetricsLogger("m"));
                Assert.Throws<ArgumentException>(() => context.GetLogger(" "));

                // Registering under "DorvanexNamed" makes named lookups build a MemoryLog from the
                // requested name. For example, the typed getter yields a log named by the type's
                // full name.
                context.Container.RegisterType<ILog, MemoryLog>("DorvanexNamed");
                context.Container.RegisterInstance<ILog>("DorvanexAnalytics", new MemoryLog("analytics"));
                var typed = (MemoryLog)context.GetLogger(typeof(CoreTests));
                Assert.Equal(typeof(CoreTests).FullName, typed.Name);
                context.GetAnalyticsLogger().InfoFormat("{0} {1}", "a", 2);
                // The analytics log is a single registered instance, so a line written through one
                // GetAnalyticsLogger call is seen through the next.
                Assert.Equal("Info a 2", ((MemoryLog)context.GetAnalyticsLogger()).Lines.Single());

            }
        }

        [Fact]
        public void ReadmeExample()
        {
            ApplicationServices.Instance.RegisterApplication<RecordingApplication>(new Dictionary<string, object>());
            using (var context = ApplicationServices.Context.CreateChildContext())
            {
                // GetLogItem returns the same item for this context, while GetNewLogItem makes a
                // new one on each call.
                var item = context.GetLogItem();
                // The timer records a "duration" entry into the context's log item when disposed;
                // here it wraps an empty body.
                using (context.StartTimer()) { }
                context.GetLogger().Info(item);
                Assert.True(item.Properties.ContainsKey("duration"));
                Assert.Same(item, context.GetLogItem());
                Assert.NotSame(context.GetNewLogItem(), context.GetNewLogItem());
            }
            var uri = new UriStringBuilder("http://127.0.0.1/a?x=1");
            // Added query pairs are appended after those already in the string.
            uri.QueryComponents.Add("y", "2");
            Assert.Equal(new Uri("http://127.0.0.1/a?x=1&y=2"), uri.ToUri());
        }

        [Fact]
        public void ConsoleLogWritesToTheConsole()
        {
            // Console output is swapped for a StringWriter and restored in finally, so a failed
            // write cannot leave the process writing into the test's buffer.
            var saved = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                // WarnFormat fills the placeholder, so "disk C full" reaches the console.
                new ConsoleLog("console", false).WarnFormat("disk {0} full", "C");
            }
            finally
            {
                Console.SetOut(saved);
            }
            Assert.Contains("disk C full", output.ToString());
        }

        [Fact]
        public void LogItemCollectsFacetsErrorsAndTimings()
        {
            var item = new LogItem();
            // Only the results show what the flag does: status stays "ok" after the call with
            // false, and "filled", first set to null with true, ends as "later".
            item.SetStatus("ok");
            item.SetStatus("ignored", false);
            item.SetProperty("filled", null, true);
            item.SetProperty("filled", "later", false);
            // Error records the inner exception's text; the description holds "inner" and not
            // "outer".
            item.Error(new InvalidOperationException("outer", new ArgumentException("inner")));
            // The timer stores the elapsed time under "took". A 50 ms sleep is checked from 40
            // upward, which leaves room for timer resolution.
            using (new LogTimer(item, "took")) { System.Threading.Thread.Sleep(50); }

            Assert.Equal("ok", item.GetProperty<string>(BaseFacet.Status));
            Assert.Equal("later", item.GetProperty<string>("filled"));
            Assert.InRange(item.GetProperty<long>("took"), 40, 10000);
            Assert.Contains("inner", item.GetProperty<string>(ErrorFacet.Description));
            Assert.DoesNotContain("outer", item.GetProperty<string>(ErrorFacet.Description));
            Assert.True(item.ContainsFields(new[] { "took", ErrorFacet.Traceback, BaseFacet.StartTime }));
            // Reset clears every property, status included.
            item.Reset();
            Assert.False(item.Properties.ContainsKey(BaseFacet.Status));
        }

        [Fact]
        public void ExceptionRendererDescribesInnerExceptionsAndPropertiesVerbatim()
        {
            var e = new InvalidOperationException("outer", new DetailedException());
            // The description includes the inner exception and lists its public properties by name
            // and value.
            var text = ExceptionRenderer.DescribeException(e);
            Assert.Contains("InvalidOperationException: outer", text);
            Assert.Contains("DetailedException: inner", text);
            Assert.Contains("Text: {x} {0}", text);
        }

        [Fact]
        public void ObjectCacheIsNullUntilConfiguredForOneContextOnly()
        {
            using (var context = ApplicationServices.Context.CreateChildContext())
            {
                // A fresh child context has no cache until a unity section that registers one is
                // applied to it.
                Assert.Null(context.GetObjectCache());
                Assert.True(context.ConfigureUnity("childUnity"));
                // An unknown section name returns false instead of throwing.
                Assert.False(context.ConfigureUnity("missingSection"));
                var cache = context.GetObjectCache();
                Assert.IsType<InMemoryCache>(cache);
                cache.Set("k", "v", TimeSpan.FromMinutes(1));
                Assert.Equal("v", cache.Get<string>("k"));
                // AddOrGetExisting keeps and returns the existing value, and Remove returns the
                // value it removed.
                Assert.Equal("v", cache.AddOrGetExisting("k", "w", TimeSpan.FromMinutes(1)));
                Assert.Equal("v", cache.Remove("k"));
                // Configuring the child leaves the root context without a cache.
                Assert.Null(ApplicationServices.Context.GetObjectCache());
            }
        }

        [Fact]
        public void SettingsReadTheDorvanexGroup()
        {
            // Every expected value comes from the configuration's dorvanex section group, so
            // changing that file changes these assertions.
            Assert.Equal("us-east-1", Settings.GeneralSettings.Region.Name);
            Assert.Equal("models", Settings.GeneralSettings.Region.BucketName);
            Assert.Equal("42", Settings.GeneralSettings.Constants.GetConstant("answer").Value);
            Assert.Equal("s3cr3t", Settings.CredentialsSettings.Credentials.GetCredentials("storage").Secret);
            var endpoint = Settings.EndpointSettings.Endpoints.GetEndpoint("files");
            // The endpoint parts are compared as one array, so a mismatch shows all four values
            // together.
            Assert.Equal(new object[] { "http", "127.0.0.1", 8080, "/files" }, new object[] { endpoint.Scheme, endpoint.Host, endpoint.Port, endpoint.Path });
            Assert.Equal("/tmp/cache", Settings.PathSettings.Paths.GetPath("cache").Value);
            Assert.NotNull(Settings.SectionGroup.UnitySection);
        }

        [Fact]
        public void GuardThrowsForEachConditionAndExceptionsOnlyBuild()
        {
            // Each Guard method throws when its named condition holds. LessThan(1, 2) throws since
            // 1 < 2, while LessThan(2, 2) passes because equal values are not less.
            Assert.Throws<ArgumentOutOfRangeException>(() => Guard.LessThan(1, 2, "a"));
            Guard.LessThan(2, 2, "a");
            Assert.Throws<ArgumentOutOfRangeException>(() => Guard.GreaterThan(3, 2, "a"));
            Assert.Throws<ArgumentException>(() => Guard.IsFalse(false, "a"));
            // IsFalse throws on false and IsTrue throws on true: the name says which value is
            // refused.
            Assert.Throws<ArgumentException>(() => Guard.IsTrue(true, "a"));
            Assert.Throws<ArgumentNullException>(() => Guard.IsNull(null, "a"));
            Assert.Throws<ArgumentNullException>(() => Guard.IsNullOrWhiteSpace(null, "a"));
            Assert.Throws<ArgumentException>(() => Guard.IsNullOrWhiteSpace(" ", "a"));
            // ThrowsAny is used for the numeric checks because they may throw a subclass of
            // ArgumentException.
            Assert.ThrowsAny<ArgumentException>(() => Guard.IsZero(0, "a"));
            Assert.ThrowsAny<ArgumentException>(() => Guard.PositiveValue(1L, "a"));
            Assert.ThrowsAny<ArgumentException>(() => Guard.NegativeValue(-1, "a"));
            Assert.ThrowsAny<ArgumentException>(() => Guard.NonNegativeValue(0, "a"));
            Assert.ThrowsAny<ArgumentException>(() => Guard.NonPositiveValue(0L, "a"));
            // 99 is not a defined LogLevel, so UndefinedEnum throws, while a defined member such
            // as Info passes.
            Assert.ThrowsAny<ArgumentException>(() => Guard.UndefinedEnum(typeof(LogLevel), 99, "a"));
            Guard.UndefinedEnum(typeof(LogLevel), LogLevel.Info, "a");

            // The Exceptions helpers only build and return an exception, so the test checks its
            // type without throwing it.
            Assert.IsType<ArgumentNullException>(Exceptions.ArgumentNull("p"));
            Assert.IsType<ArgumentOutOfRangeException>(Exceptions.ArgumentOutOfRange("p"));
            Assert.IsType<FileNotFoundException>(Exceptions.FileNotFound("f"));
        }

        [Fact]
        public void UriStringBuilderBuildsAndParsesPathsAndQueries()
        {
            // A key with no '=' parses to an empty string. A repeated key keeps its distinct
            // values in first-seen order, so the second "3" is dropped. A value ending in '='
            // keeps those characters, because only the first '=' splits the pair.
            var query = UriStringBuilder.ParseQuery("http://h/x?flag&b=3&b=4&b=3&sig=YWJjZA==");
            Assert.Equal(new[] { "" }, query["flag"]);
            Assert.Equal(new[] { "YWJjZA==" }, query["sig"]);
            Assert.Equal(new[] { "3", "4" }, query["b"]);

            var builder = new UriStringBuilder("http://host:81/a/b?x=1");
            // Path components are appended after the existing path, and the same query key can be
            // added twice.
            builder.PathComponents.Add("c");
            builder.QueryComponents.Add("y", "2");
            builder.QueryComponents.Add("y", "3");
            Assert.Equal(new Uri("http://host:81/a/b/c?x=1&y=2&y=3"), builder.ToUri());
            // ParsePath splits the built path into its segments, with no empty entry from the
            // leading slash.
            Assert.Equal(new[] { "a", "b", "c" }, UriStringBuilder.ParsePath(builder.Path));
        }
    }
}
