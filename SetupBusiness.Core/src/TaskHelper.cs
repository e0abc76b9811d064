/*
 * Logs the exception of a finished task, walking its chain of inner exceptions.
 */
using System;
using System.Diagnostics.Contracts;
using System.Threading.Tasks;

namespace SetupBusiness.Core
{
    /// <summary>
    /// Task helper methods
    /// </summary>
    public static class TaskHelper
    {
        /// <summary>
        /// Logs the task exception.
        /// </summary>
        /// <param name="log">The log.</param>
        /// <param name="r">The task.</param>
        /// <returns>true if an exception occurred</returns>
        public static bool LogTaskException(Logger log, Task r)
        {
            bool retVal = false;

            if (log == null)
            {
                throw new ArgumentNullException("log");
            }

            if (r == null)
            {
                throw new ArgumentNullException("r");
            }

            // Exception is null for a task that did not fault, and such a task returns false
            // without logging.
            Exception e = r.Exception;

            if (e != null)
            {
                retVal = true;
            }
            else
            {
                return retVal;
            }

            // Only one level is unwrapped, and only when the type is exactly AggregateException,
            // so the first wrapped exception heads the chain.
            if (e.GetType().Equals(typeof(AggregateException)) && e.InnerException != null)
            {
                e = e.InnerException;
            }

            // Each link is logged as an error, and the innermost one also as an event; e.g.
            // Aggregate→A→B logs A and B as errors and B as an event.
            while (e != null)
            {
                log.LogError(e.Message + Environment.NewLine + e.StackTrace);

                if (e.InnerException == null)
                {
                    log.LogEvent(e.Message + Environment.NewLine + e.StackTrace);
                }

                e = e.InnerException;
            }

            return retVal;
        }
    }
}
