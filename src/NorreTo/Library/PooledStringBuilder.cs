/*
 * Hands out reusable StringBuilder wrappers from one process-wide queue. Acquire takes a queued
 * instance or creates a new one. Release, IDisposable.Dispose or the finalizer clears the text and
 * puts the instance back. The queue and the per-instance pooled flag are read and written only
 * under one shared lock. A caller must stop using an instance once it is released, because the
 * next Acquire may hand the same object to someone else.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using NorreTo.Diagnostics;

namespace NorreTo.Library
{
    internal sealed class PooledStringBuilder : IDisposable
    {
        /// <summary>
        /// Has no size limit: every released instance stays queued until a later Acquire takes it.
        /// </summary>
        private static readonly Queue<PooledStringBuilder> _Pool = new Queue<PooledStringBuilder>();
        private static readonly object _SyncObject = new object();

        private readonly StringBuilder _innerStringBuilder;
        /// <summary>
        /// True while the instance sits in the pool. Only ToString checks it; every other member
        /// keeps working on the inner builder.
        /// </summary>
        private bool _isDisposed;

        private PooledStringBuilder()
        {
            _innerStringBuilder = new StringBuilder();
        }

        /// <summary>
        /// An instance dropped without Release is still cleared and queued from here, which makes
        /// it reachable again.
        /// </summary>
        ~PooledStringBuilder()
        {
            Dispose(isFinalizing: true);
        }

        public static PooledStringBuilder Acquire()
        {
            PooledStringBuilder stringBuilder;

            lock (_SyncObject)
            {
                if (_Pool.Count > 0)
                {
                    stringBuilder = _Pool.Dequeue();
                    // Reopened so ToString works again; the object returned may be one that an
                    // earlier caller released.
                    stringBuilder._isDisposed = false;
                }
                else
                {
                    Trace.Write(0x76978D71, "Creating new pooled StringBuilder");
                    stringBuilder = new PooledStringBuilder();
                }
            }

            return stringBuilder;
        }
        
        public void Release()
        {
            Dispose(isFinalizing: false);
        }

        private void Dispose(bool isFinalizing)
        {
            lock (_SyncObject)
            {
                // The flag turns a second Release into a no-op, so an instance is never queued
                // twice.
                if (!_isDisposed)
                {
                    _innerStringBuilder.Clear();
                    _Pool.Enqueue(this);
                    _isDisposed = true;
                }
            }

            // When called from the finalizer, that finalizer is already running, so finalization
            // is only suppressed on an explicit release.
            if (!isFinalizing)
            {
                GC.SuppressFinalize(this);
            }
        }

        public override string ToString()
        {
            string value;

            lock (_SyncObject)
            {
                if (_isDisposed)
                    throw new ObjectDisposedException("PooledStringBuilder");

                value = _innerStringBuilder.ToString();
            }

            return value;
        }

        /// <summary>
        /// Returns the live inner builder. Text written through it after Release goes into a pooled
        /// instance that the next Acquire may hand out.
        /// </summary>
        public static implicit operator StringBuilder(PooledStringBuilder pooledStringBuilder)
        {
            return pooledStringBuilder._innerStringBuilder;
        }

        public char this[int index]
        {
            get
            {
                return _innerStringBuilder[index];
            }
        }

        public int Length
        {
            get { return _innerStringBuilder.Length; }
            set { _innerStringBuilder.Length = value; }
        }

        public void Clear()
        {
            _innerStringBuilder.Clear();
        }

        public void Append(StringBuilder value)
        {
            if (value != null)
                _innerStringBuilder.Append(value);
        }

        public void Append(string value)
        {
            if (value != null)
                _innerStringBuilder.Append(value);
        }

        public void Append(char value)
        {
            _innerStringBuilder.Append(value);
        }

        public void Append(char value, int repeatCount)
        {
            _innerStringBuilder.Append(value, repeatCount);
        }

        public void Append(IFormatProvider formatProvider, bool value)
        {
            _innerStringBuilder.Append(formatProvider, $"{value}");
        }

        public void Append(IFormatProvider formatProvider, int value)
        {
            // The interpolated string binds to StringBuilder's provider-taking handler overload,
            // so the value is formatted with formatProvider straight into the inner builder.
            _innerStringBuilder.Append(formatProvider, $"{value}");
        }

        public void Append(IFormatProvider formatProvider, uint value)
        {
            _innerStringBuilder.Append(formatProvider, $"{value}");
        }

        public void Append(IFormatProvider formatProvider, long value)
        {
            _innerStringBuilder.Append(formatProvider, $"{value}");
        }

        public void Append(IFormatProvider formatProvider, ulong value)
        {
            _innerStringBuilder.Append(formatProvider, $"{value}");
        }

        /// <summary>
        /// The handler is built over this instance, converted to its inner StringBuilder, and it
        /// appends each part while the interpolated string is evaluated, so this body has nothing
        /// left to do.
        /// </summary>
        public void Append([InterpolatedStringHandlerArgument("")] ref StringBuilder.AppendInterpolatedStringHandler handler)
        {
        }

        public void Append(IFormatProvider formatProvider, [InterpolatedStringHandlerArgument("", "formatProvider")] ref StringBuilder.AppendInterpolatedStringHandler handler)
        {
        }

        public void AppendLine()
        {
            _innerStringBuilder.AppendLine();
        }

        public void AppendFormat(IFormatProvider formatProvider, string format)
        {
            _innerStringBuilder.AppendFormat(formatProvider, format, Array.Empty<object>());
        }

        public void AppendFormat(IFormatProvider formatProvider, string format, params object[] args)
        {
            _innerStringBuilder.AppendFormat(formatProvider, format, args);
        }

        public void Insert(int index, string value)
        {
            _innerStringBuilder.Insert(index, value);
        }

        public void Replace(string oldValue, string newValue)
        {
            _innerStringBuilder.Replace(oldValue, newValue);
        }

        public void Remove(int startIndex, int length)
        {
            _innerStringBuilder.Remove(startIndex, length);
        }

        void IDisposable.Dispose()
        {
            this.Dispose(isFinalizing: false);
        }
    }
}
