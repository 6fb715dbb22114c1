/*
 * Pairs a value with a flag saying whether one was set. The empty state is only the zeroed struct,
 * default(Optional<T>). Construction or implicit conversion from T always marks the value as set,
 * even when T is null. Value and the explicit cast throw InvalidOperationException when empty,
 * while the GetValueOrDefault overloads fall back instead.
 */
using System;

namespace NorreTo.Library
{
    /// <summary>
    /// Represents an optional value that may or may not be defined.
    /// </summary>
    /// <typeparam name="T">The type of value represented.</typeparam>
    internal struct Optional<T>
    {
        private readonly bool _hasValue;                                                 
        private readonly T _value;                                                      

        public Optional(T value)
        {
            _value = value;
            // Because this flag is always set, assigning null through the implicit conversion
            // gives a set Optional that holds null.
            _hasValue = true;
        }

        public readonly bool HasValue
        {
            get { return _hasValue; }
        }

        public readonly T Value
        {
            get
            {
                if (!_hasValue)
                    throw new InvalidOperationException();
                 
                return _value;
            }
        }

        /// <summary>
        /// No flag check is needed: an empty instance is the zeroed struct, so _value is already
        /// default(T) there.
        /// </summary>
        public readonly T GetValueOrDefault()
        {
            return _value;
        }

        public readonly T GetValueOrDefault(T defaultValue)
        {
            if (!_hasValue)
                return defaultValue;

            return _value;
        }

        public override bool Equals(object other)
        {
            if (!_hasValue)
            {
                return other == null;
            }

            if (other == null)
            {
                return false;
            }

            // This compares against a raw value, not another Optional; a held null equals
            // nothing here.
            return _value != null && _value.Equals(other);
        }

        /// <summary>
        /// An empty instance and one holding null both hash to 0.
        /// </summary>
        public override int GetHashCode()
        {
            if (!_hasValue)
            {
                return 0;
            }

            return _value == null ? 0 : _value.GetHashCode();
        }

        public override string ToString()
        {
            if (!_hasValue)
            {
                return "";
            }

            return _value == null ? "" : _value.ToString();
        }

        public static implicit operator Optional<T>(T value)
        {
            return new Optional<T>(value);
        }

        public static explicit operator T(Optional<T> value)
        {
            // Goes through Value, so casting an empty instance throws rather than yielding
            // default(T).
            return value.Value;
        }
    }
}
