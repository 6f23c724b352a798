/*
 * Tests for how the plugin's Serilog sink and its screen-message helpers reach the host. Log
 * entries are recorded with a level tag, rendered text and exception. Screen messages get a title
 * prefix, and blank text is dropped.
 */
using System;
using Plugin.ObneDex.App.Extensions;
using Serilog;
using Xunit;

namespace Plugin.ObneDex.Tests
{
    public class LoggingTests
    {
        [Fact]
        public void IikoSinkSendsEachLevelToHostLog()
        {
            using (var plugin = new PluginHost(startPlugin: false))
            {
                var exception = new InvalidOperationException("boom");

                // Serilog renders a string property inside quotes by default, which is why the
                // expected message is with "exception".
                Log.Error(exception, "with {What}", "exception");
                Log.Error("without exception");
                Log.Information("information");
                Log.Warning("warning");

                // The order and the exceptions must match exactly: Error maps to ERROR,
                // Information to INFO and Warning to WARN, and only the first entry carries the
                // exception.
                Assert.Equal(new[]
                {
                    ("ERROR", "with \"exception\"", exception),
                    ("ERROR", "without exception", null),
                    ("INFO", "information", null),
                    ("WARN", "warning", (Exception)null)
                }, plugin.Host.LogEntries);
            }
        }

        [Fact]
        public void ScreenMessagesPassTitleAndSkipEmptyText()
        {
            using (var plugin = new PluginHost(startPlugin: false))
            {
                plugin.Host.AddErrorMessage("Ошибка");
                // A whitespace-only warning is expected to be skipped, so three messages remain
                // from four calls.
                plugin.Host.AddWarningMessage(" ");
                plugin.Host.AddNotificationMessage("Готово");
                plugin.Host.AddWarningMessage("Внимание");

                Assert.Equal(new[] { "MtsPremium: Ошибка", "MtsPremium: Готово", "MtsPremium: Внимание" }, plugin.Host.ScreenMessages);
            }
        }
    }
}
