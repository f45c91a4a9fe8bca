using System;
using System.Diagnostics;

namespace Valvofen.Client.Base
{
    /// <summary>
    /// Журнал модулей Valvofen
    /// </summary>
    public static class Logger
    {
        /// <summary>
        /// Записать ошибку
        /// </summary>
        public static void Error(Exception exception)
        {
            // Written through System.Diagnostics.Trace, so the output goes to whatever trace
            // listeners are configured.
            Trace.TraceError(exception?.ToString());
        }

        /// <summary>
        /// Записать ошибку
        /// </summary>
        public static void Error(string message)
        {
            Trace.TraceError(message);
        }

        /// <summary>
        /// Записать предупреждение
        /// </summary>
        public static void Warn(string message, Exception exception)
        {
            // The message and the exception go on separate lines. A null exception leaves only the
            // message followed by a newline.
            Trace.TraceWarning($"{message}{Environment.NewLine}{exception}");
        }
    }
}
