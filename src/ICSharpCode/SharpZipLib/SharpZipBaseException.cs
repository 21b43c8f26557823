using System;
using System.Runtime.Serialization;

namespace ICSharpCode.SharpZipLib
{
	/// <summary>
	/// Base type for the compression library's exceptions, so callers can catch all of them with
	/// one handler. It derives from ApplicationException and is marked Serializable. Its protected
	/// SerializationInfo constructor is the one used when an instance is deserialized. Every
	/// subclass, such as BZip2Exception, must supply a matching protected constructor and pass it
	/// down, or deserializing that subclass fails.
	/// </summary>
	[Serializable]
	public class SharpZipBaseException : ApplicationException
	{
		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="SharpZipBaseException"/> class using the specified serialization data.
		/// </summary>
		/// <param name="info">
		/// The <see cref="SerializationInfo"/> object that holds the serialized object data.
		/// </param>
		/// <param name="context">
		/// The <see cref="StreamingContext"/> object that contains the contextual information 
		/// about the source or destination of the exception.
		/// </param>
		[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		protected SharpZipBaseException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		/// <summary>
		/// Initializes a new instance of the SharpZipBaseException class.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public SharpZipBaseException()
			: base()
		{
		}

		/// <summary>
		/// Initializes a new instance of the SharpZipBaseexception class with a specified error message.
		/// </summary>
		/// <param name="message">The message that describes the error.</param>
		[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public SharpZipBaseException(string message)
			: base(message)
		{
		}

		/// <summary>
		/// Initializes a new instance of the SharpZipBaseException class with a specified 
		/// error message and a reference to the inner exception that is the cause of this exception.
		/// </summary>
		/// <param name="message">
		/// The error message that explains the reason for the exception.
		/// </param>
		/// <param name="innerException">
		/// The exception that is the cause of the current exception. 
		/// If the innerException parameter is not a null reference, 
		/// the current exception is raised in a catch block that handles the inner exception.
		/// </param>
		[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public SharpZipBaseException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
		#endregion
	}
}
