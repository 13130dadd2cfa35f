/*
 * One log record holding when it happened, the method name, the message, a Log.LogLeval severity
 * and an exception.
 */
using IXLANO.Api;
using System;

namespace IXLANO.Models.Common
{
    public class LogEntry
    {
        public DateTime timestamp { get; set; }
        public string methodName { get; set; }
        public string message { get; set; }
        public Log.LogLeval level { get; set; }
        public Exception exception { get; set; }


    }
}
