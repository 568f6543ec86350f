/*
 * Appends timestamped, level-tagged lines to a log file under the TEMP folder, filtered by a
 * static level threshold. Both SafeWrite overloads swallow every exception, so logging never
 * throws to the caller. Writes are serialized through one lock.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;

namespace Talrotro.OfficeTools.Infrastructure.Common.Extensions
{
    public sealed class InfrastructureLogger
    {
        static readonly object _logLock = new object();
        /// <summary>
        /// A message is written only when its level is at or below this threshold. With the default
        /// Info, Verbose is dropped while Error, Warning and Info pass.
        /// </summary>
        static TraceLevel _logTraceLevel = TraceLevel.Info;
        const string LOGGER_PATH_POSTFIX = @"\Talrotro\Log\bxla_officetools_infrastructure.log";
        static string _logResource = Environment.GetEnvironmentVariable("TEMP") + LOGGER_PATH_POSTFIX;

        public static TraceLevel LogTraceLevel { get { return _logTraceLevel; } set { _logTraceLevel = value; } }

        public static void SafeWrite(TraceLevel traceLevel, string msg, Exception exception)
        {
            if (traceLevel > _logTraceLevel)
                return;

            try
            {
                if (exception == null)
                {
                    SafeWrite(traceLevel, msg);
                    return;
                }

                // The exception's message and stack trace are appended on separate lines; inner
                // exceptions are not included.
                SafeWrite(traceLevel, msg + Environment.NewLine
                    + "Exception Message: " + Environment.NewLine + exception.Message + Environment.NewLine
                    + "Stack Trace: " + Environment.NewLine + exception.StackTrace);
            }
            catch (Exception) 
            { 
            }
        }

        public static void SafeWrite(TraceLevel traceLevel, string msg)
        {
            try
            {
                if (traceLevel > _logTraceLevel)
                    return;

                // Keeps concurrent appends from this process from interleaving in the file.
                lock (_logLock)
                {
                        File.AppendAllText(_logResource, string.Format("{0} [{1}] {2}{3}", TimeStamp, traceLevel.ToString(), msg, Environment.NewLine)); 
                }
            }
            catch (Exception) 
            { 
            }
        }

        public static String TimeStamp
        {
            get
            {
                DateTime dateTime = DateTime.Now;
                // Time parts are zero-padded, so hour 9 prints as 09 and millisecond 7 as 007.
                // Year, month and day are printed unpadded.
                return String.Format("<{0}-{1}-{2} {3,2:00}:{4,2:00}:{5,2:00}:{6,3:000}>", dateTime.Year,
                    dateTime.Month, dateTime.Day, dateTime.Hour, dateTime.Minute, dateTime.Second, dateTime.Millisecond);
            }
        }
    }
}
