/*
 * Traces an exception under a numeric tag, then stores that tag as its HResult.
 */
using System;
using NorreTo.Diagnostics;

namespace NorreTo.Library
{
    internal static class ExceptionExtensions
    {
        public static Exception WithTag(this Exception e, uint tag)
        {
            Trace.Write(tag, e);
            e.HResult = (int) tag;
            return e;
        }
    }
}
