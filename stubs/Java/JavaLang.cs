// Stand-in for the Java.Lang part of the .NET for Android bindings (Mono.Android.dll): the Java object base,
// boxed values, char sequences, throwables and threads, with only the members the project calls.
using System.Collections.Generic;

namespace Java.Lang
{
    /// <summary>Java object base: disposable, and keeps the value it was converted from.</summary>
    public class Object : global::System.IDisposable
    {
        public Object()
        {
        }

        public void Dispose()
        {
            Dispose(true);
            global::System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases nothing here. In the bindings, Dispose frees the object's reference to its Java
        /// peer.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }

        public static implicit operator Object(bool value) => new Boolean(value);

        public static implicit operator Object(int value) => new Integer(value);

        public static implicit operator Object(string value) => value == null ? null : new String(value);
    }

    public interface ICharSequence : IEnumerable<char>
    {
        char CharAt(int index);

        int Length();

        ICharSequence SubSequenceFormatted(int start, int end);
    }

    public sealed class String : Object, ICharSequence
    {
        private readonly string _value;

        public String(string value)
        {
            _value = value ?? string.Empty;
        }

        public char CharAt(int index) => _value[index];

        public int Length() => _value.Length;

        public ICharSequence SubSequenceFormatted(int start, int end) => new String(_value.Substring(start, end - start));

        public IEnumerator<char> GetEnumerator() => _value.GetEnumerator();

        global::System.Collections.IEnumerator global::System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

        public override string ToString() => _value;
    }

    public sealed class Integer : Object
    {
        public Integer(int value)
        {
            IntValue = value;
        }

        public int IntValue { get; }

        public static Integer ValueOf(int value) => new Integer(value);

        public override string ToString() => IntValue.ToString(global::System.Globalization.CultureInfo.InvariantCulture);
    }

    public sealed class Boolean : Object
    {
        public Boolean(bool value)
        {
            BooleanValue = value;
        }

        public bool BooleanValue { get; }

        public static Boolean ValueOf(bool value) => new Boolean(value);

        public override string ToString() => BooleanValue ? "true" : "false";
    }

    /// <summary>A Java throwable is a .NET exception in the bindings.</summary>
    public class Throwable : global::System.Exception
    {
        /// <summary>
        /// The stack trace starts empty and stays so until SetStackTrace is called. A Java
        /// throwable fills in its stack trace when it is created.
        /// </summary>
        private StackTraceElement[] _stackTrace = [];

        public Throwable()
        {
        }

        public Throwable(string message) : base(message)
        {
        }

        public void SetStackTrace(StackTraceElement[] stackTrace)
        {
            _stackTrace = stackTrace ?? [];
        }

        public StackTraceElement[] GetStackTrace() => _stackTrace;
    }

    public class Exception : Throwable
    {
        public Exception()
        {
        }

        public Exception(string message) : base(message)
        {
        }
    }

    public sealed class StackTraceElement : Object
    {
        public StackTraceElement(string declaringClass, string methodName, string fileName, int lineNumber)
        {
            ClassName = declaringClass;
            MethodName = methodName;
            FileName = fileName;
            LineNumber = lineNumber;
        }

        public string ClassName { get; }
        public string MethodName { get; }
        public string FileName { get; }
        public int LineNumber { get; }

        public override string ToString() => $"{ClassName}.{MethodName}({FileName}:{LineNumber})";
    }

    /// <summary>One Java thread object per managed thread, so references compare equal on the same thread.</summary>
    public sealed class Thread : Object
    {
        [global::System.ThreadStatic]
        private static Thread _current;

        private Thread()
        {
        }

        public static Thread CurrentThread() => _current ??= new Thread();
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path)
        {
            AbsolutePath = global::System.IO.Path.GetFullPath(path);
        }

        public string AbsolutePath { get; }

        public string Name => global::System.IO.Path.GetFileName(AbsolutePath);
    }
}

namespace Java.Interop
{
    /// <summary>Only imported by the project (AudioMarker.cs, InAppPurchaseManager.cs); nothing in it is called.</summary>
    public static class JavaObjectExtensions
    {
    }
}
