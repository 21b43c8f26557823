using System;
using System.Runtime.Serialization;

using ICSharpCode.SharpZipLib;

namespace ICSharpCode.SharpZipLib.BZip2
{
	/// <summary>
	/// BZip2Exception represents exceptions specific to Bzip2 algorithm
	/// </summary>
	[Serializable]
	public class BZip2Exception : SharpZipBaseException
	{
		#region Constructors

		/// <summary>
		/// Initialise a new instance of <see cref="BZip2Exception"></see>.
		/// </summary>
		/// <param name="info"><see cref="SerializationInfo"/> for this exception.</param>
		/// <param name="context"><see cref="StreamingContext"/> for this exception.</param>
		[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		protected BZip2Exception(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		/// <summary>
		/// Initialise a new instance of BZip2Exception.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public BZip2Exception() : base()
		{
		}

		/// <summary>
		/// Initialise a new instance of BZip2Exception with a specified message.
		/// </summary>
		/// <param name="message">The message describing the error.</param>
		[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public BZip2Exception(string message) : base(message)
		{
		}

		/// <summary>
		/// Initialise a new instance of BZip2Exception.
		/// </summary>
		/// <param name="message">A message describing the error.</param>
		/// <param name="exception">The excepton that is the cause of the current exception.</param>
		[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public BZip2Exception(string message, Exception exception)
			: base(message, exception)
		{
		}
		#endregion
	}
}
