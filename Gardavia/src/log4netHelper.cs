/*
 * Static log4net wrapper that loads the XML configuration and routes messages to three loggers
 * picked by configurable names: rolling file, SQL Server and EF rolling file. UseConfigFile should
 * run before the logging methods so the named loggers have appenders behind them. Each logging
 * path asks LogManager for its logger by name on every call and swallows any exception.
 * WriteException flattens an exception chain and hands it to WriteLog, which prefixes the caller,
 * appends the current stack frames and queues the text to the rolling-file logger on a background
 * task.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Gardavia.Extension;
using Gardavia.Utils;
using log4net;
using log4net.Core;
using log4net.Repository.Hierarchy;

namespace Gardavia
{
    /// <summary>log4net帮助类</summary>
    public static class log4netHelper
    {
        /// <summary>通过配置文件设置log4net</summary>
        /// <param name="fileName">配置文件名</param>
        public static void UseConfigFile(string fileName = "log4net.config")
        {
            try
            {
                // A null or blank name falls back to the default file name rather than producing a
                // folder-only path.
                if (string.IsNullOrWhiteSpace(fileName)) fileName = "log4net.config";
                // Paths are joined by plain concatenation, so each folder value must already end
                // with a separator.
                var defaultFile = GlobalObject.DefaultConfigFolder + fileName;
                var configFile = GlobalObject.ConfigFolder + fileName;
                var fileInfo = new FileInfo(configFile);
                // A file in the config folder takes precedence; otherwise the default folder is
                // used without checking that it exists.
                if (!fileInfo.Exists)
                {
                    fileInfo = new FileInfo(defaultFile);
                }
                // ConfigureAndWatch also reloads the configuration when the chosen file changes.
                log4net.Config.XmlConfigurator.ConfigureAndWatch(fileInfo);
            }
            catch { }
        }

        /// <summary>log4net滚动日志输出名称，默认RollingFileLogger</summary>
        public static string RollingLoggerName { get; set; } = "RollingFileLogger";
        /// <summary>log4net MsSql输出名称，默认MsSqlLogger</summary>
        public static string MsSqlLoggerName { get; set; } = "MsSqlLogger";
        /// <summary>log4net EF滚动日志输出名称，默认EFRollingFileLogger</summary>
        public static string EFRollingLoggerName { get; set; } = "EFRollingFileLogger";

        /// <summary>日至记录</summary>
        /// <param name="me">log4net.ILog</param>
        /// <param name="level">级别</param>
        /// <param name="message">日志信息</param>
        /// <param name="exception">异常</param>
        public static void Log(this ILog me, Level level, object message, Exception exception = null)
        {
            // Passing this class's type as the boundary type lets log4net skip these helper frames
            // when it records the caller's location.
            me.Logger.Log(typeof(log4netHelper), level, message, exception);
        }

        /// <summary>输出到滚动日志文件</summary>
        /// <param name="level">级别</param>
        /// <param name="message">日志信息</param>
        /// <param name="exception">异常</param>
        public static void LogToRollingFile(Level level, object message, Exception exception = null)
        {
            try
            {
                var logger = LogManager.GetLogger(RollingLoggerName);
                // ILog has no Log method of its own, so this call resolves to the Log extension
                // above.
                logger.Log(level, message, exception);
            }
            catch { }
        }

        /// <summary>异步输出到滚动日志文件</summary>
        /// <param name="level">级别</param>
        /// <param name="message">日志信息</param>
        /// <param name="exception">异常</param>
        public static Task LogToRollingFileAsync(Level level, object message, Exception exception = null)
        {
            // LogToRollingFile swallows its own exceptions, so the returned task completes without
            // a fault.
            return Task.Run(() => LogToRollingFile(level, message, exception));
        }

        /// <summary>输出到数据库日志</summary>
        /// <param name="level">级别</param>
        /// <param name="message">日志信息</param>
        /// <param name="exception">异常</param>
        public static void LogToMsSql(Level level, object message, Exception exception = null)
        {
            try
            {
                var logger = LogManager.GetLogger(MsSqlLoggerName);
                logger.Log(level, message, exception);
            }
            catch { }
        }

        /// <summary>异步输出到数据库日志</summary>
        /// <param name="level">级别</param>
        /// <param name="message">日志信息</param>
        /// <param name="exception">异常</param>
        public static Task LogToMsSqlAsync(Level level, object message, Exception exception = null)
        {
            return Task.Run(() => LogToMsSql(level, message, exception));
        }

        public static void DataBase_Log(string sql)
        {
            // Always writes at Debug level to the EF rolling-file logger.
            LogToEFRollingFile(Level.Debug, sql);
        }

        /// <summary>输出EF滚动日志文件</summary>
        /// <param name="level">级别</param>
        /// <param name="sql">日志信息</param>
        public static void LogToEFRollingFile(Level level, string sql)
        {
            try
            {
                var logger = LogManager.GetLogger(EFRollingLoggerName);
                logger.Log(level, sql);
            }
            catch { }
        }

        /// <summary>异步输出到EF滚动日志文件</summary>
        /// <param name="level">级别</param>
        /// <param name="sql">日志信息</param>
        public static Task LogToEFRollingFileAsync(Level level, string sql)
        {
            return Task.Run(() => LogToEFRollingFile(level, sql));
        }

        /// <summary>输出日志</summary>
        /// <param name="level">级别</param>
        /// <param name="strLog">要输出的日志</param>
        /// <param name="caller">调用者名称</param>
        /// <param name="exception">异常</param>
        public static void WriteLog(Level level, string strLog, string caller = null, Exception exception = null)
        {
            try
            {
                // A supplied caller is used verbatim, and the calling method is not looked up.
                if (caller != null)
                {
                    strLog = caller + " - " + strLog;
                }
                else
                {
                    var callingMethod = Util.GetCallingMethod();
                    (string nameSpace, string typeName, string methodName) = callingMethod.GetMethodName();
                    // With namespace "A.B", type "C" and method "M" the prefix becomes "A.B.C.M -
                    // "; with an empty namespace it becomes "C.M - ".
                    if (!string.IsNullOrEmpty(nameSpace)) nameSpace += ".";
                    strLog = $"{nameSpace}{typeName}.{methodName} - {strLog}";
                }
                var outputs = new List<string> { strLog };
                var stackTrace = new StackTrace();
                var frames = stackTrace.GetFrames();
                // Only frames that report a source file name are kept, so frames without debug
                // information drop out of the trace.
                outputs.AddRange(frames
                    .Select(frame => new { frame, fileName = frame.GetFileName() })
                    .Where(c => !string.IsNullOrWhiteSpace(c.fileName))
                    .Select(c => $"   at {c.frame.GetMethod()} in {c.fileName} {c.frame.GetFileLineNumber()}"));
                // The task is not awaited, so WriteLog returns before the entry is written and any
                // later failure goes unnoticed.
                LogToRollingFileAsync(level, string.Join(Environment.NewLine, outputs), exception);
            }
            catch { }
        }

        /// <summary>记录异常</summary>
        /// <param name="ex">异常</param>
        /// <param name="msgPre">拟追加到消息前端的文本</param>
        /// <param name="msgPost">拟追加到消息后端的文本</param>
        public static void WriteException(Exception ex, string msgPre = null, string msgPost = null)
        {
            try
            {
                var outputs = new List<string>();
                // Walks the exception chain from the outermost to the innermost, adding one
                // message-plus-stack-trace block per level.
                for (; ex != null; ex = ex.InnerException)
                {
                    var sb = new StringBuilder();
                    sb.AppendLine(ex.Message);
                    sb.AppendLine(ex.StackTrace);
                    outputs.Add(sb.ToString());
                }
                // msgPost is placed after the whole chain, not after each exception.
                if (!string.IsNullOrWhiteSpace(msgPost)) outputs.Add(msgPost);
                var callingMethod = Util.GetCallingMethod();
                (string nameSpace, string typeName, string methodName) = callingMethod.GetMethodName();
                if (!string.IsNullOrEmpty(nameSpace)) nameSpace += ".";
                // Whether or not msgPre is given, the result starts with the calling method, e.g.
                // "A.B.C.M" or "A.B.C.M - text".
                if (msgPre == null)
                {
                    msgPre = nameSpace + typeName + "." + methodName;
                }
                else
                {
                    msgPre = $"{nameSpace}{typeName}.{methodName} - {msgPre}";
                }
                // Passing msgPre as caller stops WriteLog from resolving the caller again, so the
                // entry reads "prefix - chain" at Error level, followed by the current stack
                // frames.
                WriteLog(Level.Error, string.Join(Environment.NewLine, outputs), msgPre);
            }
            catch { }
        }
    }
}
