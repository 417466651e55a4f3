/*
 * Static log4net wrappers: each call fetches the logger named "Info" or "Error" and writes only if
 * that level is enabled, so output follows how those named loggers are configured.
 */
using log4net.Repository;
using System;

// log4net reads log4net.config beside the executable the first time a logger is asked for.
[assembly: log4net.Config.XmlConfigurator(ConfigFile = "log4net.config")]

namespace RalbeNia
{
    public class LogHelper
    {
        public static void Info(string message)
        {
            log4net.ILog log = log4net.LogManager.GetLogger("Info");
            if (log.IsInfoEnabled)
            {
                log.Info(message);
            }
        }

        /// <summary>
        /// Passes the exception to log4net so its stack trace is logged with the message.
        /// </summary>
        public static void Error(string message, Exception ex)
        {
            log4net.ILog log = log4net.LogManager.GetLogger("Error");
            if (log.IsErrorEnabled)
            {
                log.Error(message, ex);
            }
        }

        public static void Error(string message)
        {
            log4net.ILog log = log4net.LogManager.GetLogger("Error");
            if (log.IsErrorEnabled)
            {
                log.Error(message);
            }
        }
    }
}
