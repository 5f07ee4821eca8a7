/*
 * Sends the library's errors to System.Diagnostics.Trace, and the async variants write at once and
 * return an already completed task.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace VisuPress.Logging
{
    /// <summary>
    /// Writes the library's errors and exceptions to System.Diagnostics.Trace
    /// </summary>
    public static class Logger
    {
        public static void LogException(string message, Exception ex)
        {
            // The exception is written through its ToString text, after the message and a space.
            Trace.TraceError("{0} {1}", message, ex);
        }

        public static Task LogExceptionAsync(string message, Exception ex)
        {
            LogException(message, ex);
            return Task.CompletedTask;
        }

        public static Task LogErrorAsync(string message)
        {
            Trace.TraceError(message);
            return Task.CompletedTask;
        }
    }
}
