/*
 * Sets up log4net in code when LogHelper is first used. A file appender adds lines to SolsaNix.log
 * in AppContext.BaseDirectory, using a date, thread, level and message pattern, and is attached to
 * this assembly's repository.
 */
using System;
using System.IO;
using System.Reflection;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;

namespace SolsaNix.Util
{
    /// <summary>
    /// Writes through log4net to SolsaNix.log beside the program.
    /// </summary>
    public class LogHelper
    {
        private static readonly ILog log = CreateLog();

        private static ILog CreateLog()
        {
            PatternLayout layout = new PatternLayout("%date [%thread] %-5level %message%newline");
            // ActivateOptions has to follow the property settings, both here and for the appender
            // below, or they take no effect.
            layout.ActivateOptions();
            FileAppender appender = new FileAppender
            {
                File = Path.Combine(AppContext.BaseDirectory, "SolsaNix.log"),
                AppendToFile = true,
                Layout = layout
            };
            appender.ActivateOptions();
            BasicConfigurator.Configure(LogManager.GetRepository(Assembly.GetExecutingAssembly()), appender);
            return LogManager.GetLogger(typeof(LogHelper));
        }

        public static void info(string message)
        {
            log.Info(message);
        }
    }
}
