// Stand-in for Android.Runtime (Mono.Android): the unhandled-exception hook and GeneratedEnumAttribute.
using System;

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    public class RaiseThrowableEventArgs : EventArgs
    {
        public RaiseThrowableEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; }

        public bool Handled { get; set; }
    }

    /// <summary>On desktop no Android callback raises UnhandledExceptionRaiser.</summary>
    public static class AndroidEnvironment
    {
        public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;

        public static void RaiseThrowable(Java.Lang.Throwable throwable)
        {
            throw throwable;
        }
    }
}
