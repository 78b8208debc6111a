/*
 * Checks that log events reach JSON-lines files through each way of configuring log4net:
 * registering Log4NetApplication with ApplicationServices, a log4net section in an app.config,
 * LogConfigurator with a config file, and XmlConfigurator with either DiagnosticsLayout. Each test
 * makes a fresh temp directory and points log4net at files inside it. It then writes events
 * through Log, LogManager or the context's loggers, reads the files back with Lines, and asserts
 * on the parsed fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Dorvanex;
using Autodesk.Dorvanex.Diagnostics;
using Autodesk.Dorvanex.Diagnostics.log4net;
using Autodesk.Dorvanex.Logging.log4net.Old;
using Newtonsoft.Json.Linq;
using Xunit;
using LogManager = Autodesk.Dorvanex.Logging.LogManager;

namespace Tests.Logging
{
    // log4net's configuration, ApplicationServices and Log4NetApplication are process-wide:
    // every test configures logging itself before it writes, and the tests run one at a time.
    [Collection("Logging")]
    public class LoggingTests
    {
        /// <summary>
        /// Returns a new, empty directory under the temp path; the GUID in "N" form (32 hex digits,
        /// no hyphens) keeps tests and runs from sharing log files.
        /// </summary>
        static string NewDir()
        {
            var dir = Path.Combine(Path.GetTempPath(), "logging-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        // As Accelerator.InitLogging does it.
        static string RegisterLog4Net()
        {
            var dir = NewDir();
            // Both log kinds go to the same directory under different file names, so tests read
            // pac.log for diagnostics and pacAnalytics.log for analytics.
            ApplicationServices.Instance.RegisterApplication<Log4NetApplication>(new Dictionary<string, object>
            {
                { "analytics.LogPath", dir }, { "analytics.LogFile", "pacAnalytics.log" },
                { "diagnostics.LogPath", dir }, { "diagnostics.LogFile", "pac.log" },
            });
            return dir;
        }

        /// <summary>
        /// Reads a JSON-lines log into one JObject per line; a file that was never created yields
        /// an empty list, so count assertions fail instead of an IO exception being thrown.
        /// </summary>
        static List<JObject> Lines(string file)
        {
            if (!File.Exists(file)) return new List<JObject>();
            // The appender may still hold the file open for writing, so the read shares ReadWrite
            // and Delete instead of asking for exclusive access.
            using (var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)))
            {
                // Splitting on '\n' alone leaves any '\r' at line ends, which JObject.Parse skips
                // as whitespace; empty entries, such as the one after the final newline, are
                // dropped.
                return reader.ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(JObject.Parse).ToList();
            }
        }

        // A log4net config file with one file appender for every logger, using the given layout.
        static string ConfigFile(string dir, string layoutType)
        {
            var file = Path.Combine(dir, "log4net.config");
            // Root at level ALL sends every logger's events to out.log in dir, and the layout type
            // is assembly-qualified so log4net can load it from
            // Autodesk.Dorvanex.Diagnostics.log4net.
            File.WriteAllText(file, $@"<log4net>
  <appender name=""File"" type=""log4net.Appender.FileAppender"">
    <file value=""{Path.Combine(dir, "out.log")}"" />
    <layout type=""{layoutType}, Autodesk.Dorvanex.Diagnostics.log4net"">
      <treatedAsString value=""log4net.Util.SystemStringFormat"" />
    </layout>
  </appender>
  <root><level value=""ALL"" /><appender-ref ref=""File"" /></root>
</log4net>");
            return file;
        }

        [Fact]
        public void Log4NetApplicationWritesDiagnosticsAndAnalyticsFiles()
        {
            var dir = RegisterLog4Net();
            // GetLogger without a type writes as DorvanexDiagnostics, while GetAnalyticsLogger
            // writes to the analytics file, so the four calls below land in pac.log and the item
            // lands in pacAnalytics.log.
            var context = ApplicationServices.Context;
            var log = context.GetLogger();
            log.Info("started");
            log.InfoFormat("{0} models", 3);
            log.Warn("slow", new TimeoutException("late"));
            try { throw new InvalidOperationException("boom"); }
            catch (Exception e) { log.Error(e); }
            var item = context.GetNewLogItem();
            item.SetProperty("ModelGuid", "m-1", true);
            context.GetAnalyticsLogger().Info(item);

            var lines = Lines(Path.Combine(dir, "pac.log"));
            Assert.Equal(4, lines.Count);
            Assert.Equal(new[] { "INFO", "INFO", "WARN", "ERROR" }, lines.Select(l => (string)l["level"]));
            Assert.All(lines, l => Assert.Equal("DorvanexDiagnostics", (string)l["logger"]));
            // The registration's settings must not show up as event fields.
            Assert.All(lines, l => Assert.Null(l["DiagnosticsLogPath"]));
            Assert.Equal("started", (string)lines[0]["message"]);
            Assert.Equal("3 models", (string)lines[1]["message"]);
            // With an exception as the second argument, the layout writes its short type name to
            // exception and its properties under data.
            Assert.Equal("TimeoutException", (string)lines[2]["exception"]);
            Assert.Equal("late", (string)lines[2]["data"]["Message"]);
            Assert.Equal("boom", (string)lines[3]["message"]["Message"]);

            var analytics = Lines(Path.Combine(dir, "pacAnalytics.log")).Single();
            // The analytics line must equal the item's CompleteProperties serialized as JSON,
            // field for field and in the same order, so the layout adds nothing of its own to
            // analytics events.
            Assert.Equal(JObject.FromObject(item.CompleteProperties).ToString(), analytics.ToString());
            Assert.Equal("m-1", (string)analytics["ModelGuid"]);
        }

        [Fact]
        public void Log4NetApplicationUsesTheLog4netSectionOfTheAppConfig()
        {
            var dir = NewDir();
            var logFile = Path.Combine(dir, "app.log");
            var config = Path.Combine(dir, "app.config");
            // The app.config declares a log4net section with one FileAppender to app.log; only the
            // AppDomain created below reads it, because its ConfigurationFile points there.
            File.WriteAllText(config, $@"<configuration>
  <configSections><section name=""log4net"" type=""log4net.Config.Log4NetConfigurationSectionHandler, log4net"" /></configSections>
  <log4net>
    <appender name=""File"" type=""log4net.Appender.FileAppender"">
      <file value=""{logFile}"" />
      <layout type=""Autodesk.Dorvanex.Diagnostics.log4net.DiagnosticsLayout, Autodesk.Dorvanex.Diagnostics.log4net"" />
    </appender>
    <root><level value=""ALL"" /><appender-ref ref=""File"" /></root>
  </log4net>
</configuration>");
            // A process of its own, as far as the app.config, ApplicationServices and log4net go.
            var domain = AppDomain.CreateDomain("app.config", null, new AppDomainSetup
            {
                ApplicationBase = AppDomain.CurrentDomain.BaseDirectory,
                ConfigurationFile = config,
            });
            // DoCallBack runs the static method inside the new domain; unloading in finally drops
            // that domain's ApplicationServices and log4net state even when the callback throws.
            try { domain.DoCallBack(LogThroughAppConfig); }
            finally { AppDomain.Unload(domain); }

            // This is read only after the domain is unloaded, by which time LogThroughAppConfig's
            // Shutdown has flushed and closed the appender.
            var line = Lines(logFile).Single();
            Assert.Equal("from app.config", (string)line["message"]);
            Assert.Equal("DorvanexDiagnostics", (string)line["logger"]);
        }

        static void LogThroughAppConfig()
        {
            // Registered with no settings, so the only log4net configuration available is the
            // app.config section the domain was given.
            ApplicationServices.Instance.RegisterApplication<Log4NetApplication>(new Dictionary<string, object>());
            ApplicationServices.Context.GetLogger().Info("from app.config");
            // Shutdown flushes and closes the appenders so app.log is complete before the domain
            // unloads.
            global::log4net.LogManager.Shutdown();
        }

        [Fact]
        public void LogWritesContextPropertiesAndDurations()
        {
            var dir = RegisterLog4Net();
            var log = new Log("Tests.Logging.Timed");
            // A context property goes onto every event from this Log until it is removed, so the
            // first line carries ModelGUID and the second does not.
            log.AddContextProperty("ModelGUID", "g-1");
            log.Info("with model");
            log.RemoveContextProperty("ModelGUID");
            log.Info("without model");
            // StartTimer returns a timer that Duration and DurationFormat turn into a duration
            // field on the event they write.
            var timer = log.StartTimer();
            Thread.Sleep(30);
            // The anonymous object's properties become event fields (Step); the 30 ms sleep
            // against the bound of 25 below leaves room for timer granularity.
            log.Duration(timer, new { Step = "fetch" });
            timer = log.StartTimer();
            // DurationFormat formats its message like InfoFormat; the timer is read at once here,
            // so only the presence of duration is checked.
            log.DurationFormat(timer, "{0} done", "fetch");

            var lines = Lines(Path.Combine(dir, "pac.log"));
            Assert.Equal(4, lines.Count);
            Assert.Equal("g-1", (string)lines[0]["ModelGUID"]);
            Assert.Null(lines[1]["ModelGUID"]);
            Assert.Equal("fetch", (string)lines[2]["Step"]);
            Assert.True((long)lines[2]["duration"] >= 25);
            Assert.Equal("fetch done", (string)lines[3]["message"]);
            Assert.NotNull(lines[3]["duration"]);
            // Every line, timed or not, carries the name given to the Log constructor.
            Assert.All(lines, l => Assert.Equal("Tests.Logging.Timed", (string)l["logger"]));
        }

        [Fact]
        public void LogManagerGivesALoggerNamedAfterTheType()
        {
            var dir = RegisterLog4Net();
            // LogManager here is the Dorvanex one, aliased at the top to avoid log4net's class of
            // the same name; a logger made from a type is named by the type's full name.
            LogManager.GetLogger(typeof(LoggingTests)).Warn("typed");

            var line = Lines(Path.Combine(dir, "pac.log")).Single();
            Assert.Equal("Tests.Logging.LoggingTests", (string)line["logger"]);
            Assert.Equal("typed", (string)line["message"]);
        }

        [Fact]
        public void ContextGetLoggerByTypeHandsTheNameToLog()
        {
            // Unity's ParameterOverride("name") must replace the registration's "DorvanexNamed".
            var dir = RegisterLog4Net();
            // The registered name must give way to the type's full name, which the assertion below
            // checks.
            ApplicationServices.Context.GetLogger(typeof(LoggingTests)).Info("named");

            var line = Lines(Path.Combine(dir, "pac.log")).Single();
            Assert.Equal("Tests.Logging.LoggingTests", (string)line["logger"]);
        }

        [Fact]
        public async Task LogConfiguratorConfiguresFromFileWithTheMetadataHostName()
        {
            var dir = NewDir();
            // LogConfigurator reads this file, and during Configure it also asks the metadata
            // address for the host name, which later events carry as hostname.
            var file = ConfigFile(dir, "Autodesk.Dorvanex.Logging.log4net.Old.Layout.DiagnosticsLayout");
            // Stands in for the metadata service at the address of the MetadataHostNameUrl setting.
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:18469/");
            listener.Start();
            // Serves exactly one request: the local-hostname path gets ip-test-host and any other
            // path gets an empty body.
            var served = Task.Run(() =>
            {
                var http = listener.GetContext();
                var body = System.Text.Encoding.UTF8.GetBytes(http.Request.Url.AbsolutePath == "/latest/meta-data/local-hostname" ? "ip-test-host" : "");
                http.Response.OutputStream.Write(body, 0, body.Length);
                http.Response.Close();
            });
            // The finally waits at most 5 seconds for that request, so a Configure that never
            // calls cannot hang the test; it then closes the listener, which also ends a
            // GetContext still waiting.
            try { new LogConfigurator().Configure(file); }
            finally { await Task.WhenAny(served, Task.Delay(5000)); listener.Close(); }

            new Log("Tests.Logging.Configured").Info("configured");

            var line = Lines(Path.Combine(dir, "out.log")).Single();
            Assert.Equal("ip-test-host", (string)line["hostname"]);
            Assert.Equal("configured", (string)line["message"]);
            // Configure rejects a config path that does not exist with FileNotFoundException.
            Assert.Throws<FileNotFoundException>(() => new LogConfigurator().Configure(Path.Combine(dir, "missing.config")));
        }

        [Fact]
        public void OldDiagnosticsLayoutWritesJsonLinesFromALog4netConfig()
        {
            var dir = NewDir();
            // Configures log4net straight from the file, bypassing ApplicationServices, so the Old
            // layout is tested on its own.
            global::log4net.Config.XmlConfigurator.Configure(new FileInfo(ConfigFile(dir, "Autodesk.Dorvanex.Logging.log4net.Old.Layout.DiagnosticsLayout")));
            var log = new Log("Tests.Logging.OldLayout");
            log.InfoFormat("{0} of {1}", 1, 2);
            // A dictionary message is written as top-level fields, and the integer stays a JSON
            // number.
            log.Info(new Dictionary<string, object> { { "ExpectedVersionCount", 3 } });
            log.Error("failed", new IOException("disk"));

            var lines = Lines(Path.Combine(dir, "out.log"));
            Assert.Equal(3, lines.Count);
            Assert.Equal("1 of 2", (string)lines[0]["message"]);
            Assert.Equal(3, (int)lines[1]["ExpectedVersionCount"]);
            Assert.Equal("ERROR", (string)lines[2]["level"]);
            Assert.Equal("IOException", (string)lines[2]["exception"]);
            Assert.Equal("disk", (string)lines[2]["data"]["Message"]);
        }

        [Fact]
        public void AnEventPropertyNamedLikeARecordFieldDoesNotLoseTheEvent()
        {
            // Both layouts get the same check, each with its own directory and config.
            foreach (var layout in new[] { "Autodesk.Dorvanex.Diagnostics.log4net.DiagnosticsLayout", "Autodesk.Dorvanex.Logging.log4net.Old.Layout.DiagnosticsLayout" })
            {
                var dir = NewDir();
                global::log4net.Config.XmlConfigurator.Configure(new FileInfo(ConfigFile(dir, layout)));
                var log = new Log("Tests.Logging.Clash");
                // level is also a field the layout writes itself; the event must still be written,
                // with its message, despite the clash.
                log.AddContextProperty("level", "custom");
                // The finally removes the property even when Info throws.
                try { log.Info("kept"); }
                finally { log.RemoveContextProperty("level"); }

                Assert.Equal("kept", (string)Lines(Path.Combine(dir, "out.log")).Single()["message"]);
            }
        }
    }
}
