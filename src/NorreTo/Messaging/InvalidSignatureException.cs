using System;

namespace NorreTo.Messaging
{
	/// <summary>
	/// Represents the exception thrown when the signature of a message is invalid.
	/// </summary>
	public sealed class InvalidSignatureException : Exception
	{
		/// <summary>
		/// Fixed text is shared by both constructors.
		/// </summary>
		private const string _Message = "Invalid signature.";

		/// <summary>
		/// Initializes a new instance of the <see cref="InvalidSignatureException"/> class.
		/// </summary>
		public InvalidSignatureException()
			: base(_Message)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="InvalidSignatureException"/> class.
		/// </summary>
		/// <param name="innerException">The inner exception, or <c>null</c>.</param>
		public InvalidSignatureException(Exception innerException)
			: base(_Message, innerException)
		{
		}
	}
}
