using System;
using System.Collections.Generic;

namespace Autodesk.Dorvanex.Diagnostics
{
    /// <summary>
    /// Default logger that logs to console
    /// </summary>
    public class ConsoleLog : AbstractLog
    {
        /// <summary>
        /// Mapping of LogLevel to colors
        /// </summary>
        private static readonly Dictionary<LogLevel, ConsoleColor> COLORS = new Dictionary<LogLevel, ConsoleColor>()
        {
          { LogLevel.Fatal, ConsoleColor.Magenta },
          { LogLevel.Error, ConsoleColor.Red },
          { LogLevel.Warn, ConsoleColor.DarkYellow },
          { LogLevel.Info, ConsoleColor.Cyan },
          { LogLevel.Debug, ConsoleColor.DarkGreen }
        };

        /// <summary>
        /// A value indicating whether log messages should be colorized
        /// </summary>
        private readonly bool useColor;

        /// <summary>Initializes a new instance of the <see cref="ConsoleLog"/> class.</summary>
        /// <param name="name">The name.</param>
        /// <param name="useColor">A value indicating whether log messages should be colorized</param>
        public ConsoleLog(string name, bool useColor = true)
            : base(name)
        {
            this.useColor = useColor;
        }

        /// <summary>Writes the specified log levels.</summary>
        protected override void WriteInternal(LogLevel logLevel, object message, Exception e)
        {
            ConsoleColor consoleColor;
            // Only mapped levels are coloured; any other level, or useColor false, is written
            // without touching the colour.
            if (useColor && COLORS.TryGetValue(logLevel, out consoleColor))
            {
                // One colour change at a time, so a thread never saves or restores another's colour.
                lock (COLORS)
                {
                    // write log entry to console
                    var oldColor = Console.ForegroundColor;
                    try
                    {
                        Console.ForegroundColor = consoleColor;
                        // A null message prints an empty line.
                        Console.Out.WriteLine(message);
                        if (e != null)
                        {
                            // The exception report follows the message in the same colour.
                            Console.Out.WriteLine(ExceptionRenderer.DescribeException(e));
                        }
                    }
                    finally
                    {
                        Console.ForegroundColor = oldColor;
                    }
                }
            }
            else
            {
                // write log entry to console
                Console.Out.WriteLine(message);
                if (e != null)
                {
                    Console.Out.WriteLine(ExceptionRenderer.DescribeException(e));
                }
            }
        }

        /// <summary>
        /// Every level is always on; this logger does no filtering of its own.
        /// </summary>
        public override bool IsDebugEnabled { get { return true; } }

        public override bool IsInfoEnabled { get { return true; } }

        public override bool IsWarnEnabled { get { return true; } }

        public override bool IsErrorEnabled { get { return true; } }

        public override bool IsFatalEnabled { get { return true; } }
    }
}
