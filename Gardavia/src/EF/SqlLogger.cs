/*
 * Implements the Microsoft.Extensions.Logging ILogger interface to pass EF Core's executed SQL to
 * log4net. Log keeps only messages from the Database.Command category whose formatted text starts
 * with "Executing". It then maps the level to log4net and passes the message to
 * log4netHelper.LogToEFRollingFileAsync.
 */
using Gardavia.EF;
using log4net.Core;
using Microsoft.Extensions.Logging;
using System;

namespace Gardavia.EF
{
    public class SqlLogger : Microsoft.Extensions.Logging.ILogger
    {
        private readonly string categoryName;

        public SqlLogger(string categoryName) => this.categoryName = categoryName;

        /// <summary>
        /// Scopes are not supported; null is returned for every state.
        /// </summary>
        public IDisposable BeginScope<TState>(TState state) => null;

        /// <summary>
        /// Every level is reported as enabled; filtering happens inside Log, by category and by
        /// message text.
        /// </summary>
        public bool IsEnabled(LogLevel logLevel) => true;

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
            // categoryName is fixed at construction, so a logger created for any other category
            // discards every message.
            if (!"Microsoft.EntityFrameworkCore.Database.Command".Equals(categoryName, StringComparison.OrdinalIgnoreCase)) return;
            
            var sql = formatter(state, exception);
            if (!sql.StartsWith("Executing", StringComparison.OrdinalIgnoreCase)) return;
            
            // For example, Information becomes Info and None becomes Off; any other value falls
            // back to Debug.
            var log4netLogLevel = logLevel switch
            {
                LogLevel.Trace => log4net.Core.Level.Trace,
                LogLevel.Debug => log4net.Core.Level.Debug,
                LogLevel.Information => log4net.Core.Level.Info,
                LogLevel.Warning => log4net.Core.Level.Warn,
                LogLevel.Error => log4net.Core.Level.Error,
                LogLevel.Critical => log4net.Core.Level.Critical,
                LogLevel.None => log4net.Core.Level.Off,
                _ => log4net.Core.Level.Debug
            };
            log4netHelper.LogToEFRollingFileAsync(log4netLogLevel, sql);
        }
    }
}
