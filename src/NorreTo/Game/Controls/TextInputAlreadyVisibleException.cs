namespace NorreTo.Game.Controls
{
    using System;
    /// <summary>
    /// Thrown when a <see cref="TextInputControl.Show()">Show</see> operation is performed on a 
    /// <see cref="TextInputControl"/> that is already visible.
    /// </summary>
    public class TextInputAlreadyVisibleException : Exception
    {
        /// <summary>
        /// Shared by both constructors, so the message is the same whether or not an inner
        /// exception is given.
        /// </summary>
        private const string DefaultMessage =
            "The text input control is already visible.";

        /// <summary>
        /// Initializes a new instance of the <see cref="TextInputAlreadyVisibleException"/> class.
        /// </summary>
        public TextInputAlreadyVisibleException()
            : base(DefaultMessage)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TextInputAlreadyVisibleException"/> class
        /// specifying an exception that caused this error.
        /// </summary>
        /// <param name="innerException">
        /// The exception that is the cause of the current exception.
        /// </param>
        public TextInputAlreadyVisibleException(Exception innerException)
            : base(DefaultMessage, innerException)
        {
        }
    }
}
