// 替身（stand-in）：VALRELIO 运行时的日志组件（VALRELIO.Runtime.Common.Logging），只含客户端调用的成员，转交 System.Diagnostics.Trace。
using System;
using System.Diagnostics;

namespace VALRELIO.Runtime.Common.Logging
{
    /// <summary>
    /// 日志级别
    /// </summary>
    public enum LogLevel
    {
        Debug,
        Status,
        Warning,
        Error
    }

    /// <summary>
    /// 格式化日志消息
    /// </summary>
    public delegate string FormatMessageHandler(string format, params object[] args);

    /// <summary>
    /// 日志接口
    /// </summary>
    public interface IGTPLog
    {
        void WriteTraceLog(LogLevel level, string message);

        void WriteTraceLog(LogLevel level, Action<FormatMessageHandler> formatMessageCallback);

        void WriteExceptionLog(Exception exception, string message);
    }

    /// <summary>
    /// 日志管理器
    /// </summary>
    public static class VALRELIOLogManager
    {
        public static IGTPLog GetLogger(Type type)
        {
            return new TraceLog(type.FullName);
        }

        private class TraceLog : IGTPLog
        {
            private readonly string _category;

            public TraceLog(string category)
            {
                _category = category;
            }

            public void WriteTraceLog(LogLevel level, string message)
            {
                Trace.WriteLine(level + " " + message, _category);
            }

            public void WriteTraceLog(LogLevel level, Action<FormatMessageHandler> formatMessageCallback)
            {
                formatMessageCallback((format, args) =>
                {
                    string message = string.Format(format, args);
                    WriteTraceLog(level, message);
                    return message;
                });
            }

            public void WriteExceptionLog(Exception exception, string message)
            {
                Trace.WriteLine(LogLevel.Error + " " + message + Environment.NewLine + exception, _category);
            }
        }
    }
}
