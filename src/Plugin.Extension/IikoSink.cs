/*
 * Routes Serilog events into the iiko Front plugin log. The extension method registers an IikoSink
 * on a logger configuration. Each event is then rendered to text with the stored format provider
 * and written at a matching iiko level.
 */
using System;
using Serilog;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;
using Resto.Front.Api;

namespace Plugin.Extension.LogEventSinks
{
    public class IikoSink : ILogEventSink
    {
        private readonly IFormatProvider _formatProvider;

        public IikoSink(IFormatProvider formatProvider)
        {
            _formatProvider = formatProvider;
        }

        public void Emit(LogEvent logEvent)
        {
            var message = logEvent.RenderMessage(_formatProvider);

            // This check must come before the plain Error branch, which would otherwise log the
            // message without its exception.
            if (logEvent.Level == LogEventLevel.Error && logEvent.Exception != null)
            {
                PluginContext.Log.Error(message, logEvent.Exception);
                return;
            }

            if (logEvent.Level == LogEventLevel.Error)
            {
                PluginContext.Log.Error(message);
                return;
            }

            if (logEvent.Level == LogEventLevel.Information)
            {
                PluginContext.Log.Info(message);
                return;
            }

            // Any level not matched above, including Warning, Fatal, Debug and Verbose, is written
            // as a warning.
            PluginContext.Log.Warn(message);
        }
    }
}

namespace Plugin.Extension
{
    public static class LoggerSinkConfigurationExtensions
    {
        /// <summary>
        /// Called as WriteTo.IikoSink() in a Serilog setup, and returns the configuration so calls
        /// can be chained.
        /// </summary>
        public static LoggerConfiguration IikoSink(this LoggerSinkConfiguration loggerConfiguration,
            IFormatProvider formatProvider = null)
        {
            return loggerConfiguration.Sink(new LogEventSinks.IikoSink(formatProvider));
        }
    }
}
