/*
 * Builds the application logger, which accepts every level and writes to the debug output and to a
 * daily rolling file. The file sink keeps 31 files and caps each one's size. A separate console
 * branch prints only the message text.
 */
using Salescope.Helpers;
using Serilog;
using Serilog.Core;
using Serilog.Events;

namespace FenvilorConfigurador.Helpers
{
    public static class LogFactory
    {
        public static Logger CreateLog()
        {
            var consoleMinimumLevel =
                DebugHelpers.IfDebug()
                ? LogEventLevel.Debug
                : LogEventLevel.Information;

            return
                new LoggerConfiguration()
                .MinimumLevel.Verbose()
                .WriteTo.Debug()
                .WriteTo.File(
                    "logs/log-configurador-.txt",
                    fileSizeLimitBytes: 100000000,
                    flushToDiskInterval: TimeSpan.FromDays(30),
                    rollingInterval: RollingInterval.Day,
                    retainedFileCountLimit: 31)
                .WriteTo.Logger(lc => lc
                    .Filter.ByIncludingOnly(evt => evt.Level <= LogEventLevel.Information)
                    .WriteTo.Console(consoleMinimumLevel, outputTemplate: "{Message:lj}{NewLine}{Exception}"))
                .CreateLogger();
        }
    }
}
