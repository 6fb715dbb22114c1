using System.Globalization;

namespace NorreTo.Library
{
    /// <summary>
    /// Represents the result code of a platform operation.
    /// </summary>
    internal struct ErrorCode
    {
        /// <summary>
        /// Zero converts through the implicit operator, so Success has a value; default(ErrorCode)
        /// does not.
        /// </summary>
        public static readonly ErrorCode Success = 0;
        /// <summary>
        /// No error: the same value as Success.
        /// </summary>
        public static readonly ErrorCode None = 0;
        /// <summary>
        /// The operation is not valid in the current state (the HRESULT of InvalidOperationException,
        /// 0x80131509); negative like the other failures, so it is told apart from positive codes.
        /// </summary>
        public static readonly ErrorCode InvalidOperation = unchecked((int)0x80131509);
        /// <summary>
        /// Equals int.MinValue, returned for a default instance that was never assigned a value.
        /// </summary>
        private const int DefaultValue = unchecked((int) 0x80000000);

        private readonly bool HasValue;
        private readonly int Value;

        private ErrorCode(int value)
        {
            this.Value = value;
            this.HasValue = true;
        }

        /// <summary>
        /// Evaluate an error code.
        /// </summary>
        /// <param name="value">The error code value.</param>
        /// <returns>An <see cref="ErrorCode"/> instance equivalent of the provided error code integer.</returns>
        public static implicit operator ErrorCode(int value)
        {
            return new ErrorCode(value);
        }

        /// <summary>
        /// Implicit conversion to integer representing result. If the result has no value, then the minimum value of an "int"
        /// type will be returned.
        /// </summary>
        /// <param name="result">An <see cref="ErrorCode"/> structure instance.</param>
        /// <returns>The integer conversion to an <see cref="ErrorCode"/> instance.</returns>
        public static implicit operator int(ErrorCode result)
        {
            if (!result.HasValue)
            {
                return DefaultValue;
            }

            return result.Value;
        }

        public override string ToString()
        {
            if (HasValue)
            {
                return Value.ToString(CultureInfo.InvariantCulture);
            }
            else
            {
                return "(default)";
            }
        }
    }
}
