using System;
using System.Threading.Tasks;
using NorreTo.Diagnostics;

namespace NorreTo.Library
{
    /// <summary>
    /// Wrapper class for safely invoking async operations from the context of a void method.
    /// </summary>
    internal static class SafeAsync
    {
        /// <summary>
        /// Invokes an awaitable task, and reports any caught exceptions as a fatal crash.
        /// </summary>
        /// <param name="asyncTask">The async awaitable task.</param>
        public static void Invoke(Task asyncTask)
        {
            if (asyncTask == null)
                throw new ArgumentNullException("asyncTask");

            // The returned task is dropped on purpose; failures are handled inside HandleInvoke.
            HandleInvoke(asyncTask);
        }

        public static Action Action(Func<Task> asyncFunction)
        {
            if (asyncFunction == null)
                throw new ArgumentNullException("asyncFunction");

            return handler;
            
            // The task is created only when the handler is invoked, not when the Action is made.
            void handler() => HandleInvoke(asyncFunction.Invoke());
        }
        
        private static async Task HandleInvoke(Task asyncTask)
        {
            try
            {
                await asyncTask;
            }
            catch (Exception e)
            {
                // Cancellations and timeouts are ignored; any other exception is reported and then
                // ends the process.
                if (!(e is OperationCanceledException || e is TimeoutException))
                {
                    // The report must come before FailFast, since FailFast ends the process
                    // without running any further code.
                    CrashReportProvider.ReportException(0x71EA7E38, e);
                    Environment.FailFast("Unhandled async exception", e);
                }
            }
        }
    }
}
