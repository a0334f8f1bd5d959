using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Exceptions
{
	/// <summary>
	/// Exception that declares programming faults including incorrect grammar, incorrect semantics and incorrect grammar context in an expression.
	/// </summary>
	[Serializable]
	[ApiVersion("2.0")]
	public class ExpressionParseException : ExpressionException, IExpressionLayoutInformation
	{
		/// <summary>
		/// These three stay null and zero unless the layout constructor or deserialization sets
		/// them, so a parse error built from a message alone reports line 0, column 0.
		/// </summary>
		private readonly string expressionContext;
		private readonly int line;
		private readonly int column;

		/// <summary>
		/// Initializes a new instance of the <see cref="ExpressionParseException"/> class.
		/// </summary>
		/// <param name="message">The message that describes the error.</param>
		internal ExpressionParseException(string message) : base(message)
		{
		}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="ExpressionParseException"/> class.
		/// </summary>
		/// <param name="message">The message that describes the error.</param>
		/// <param name="innerException">The exception that is the cause of the current exception.</param>
		[DoNotUseOutsideAssembly]
		internal ExpressionParseException(string message, Exception innerException) : base(message, innerException)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ExpressionParseException"/> class.
		/// </summary>
		/// <param name="message">The message that describes the error.</param>
		/// <param name="innerException">The exception that is the cause of the current exception.</param>
		/// <param name="line">The line number where the error occurred.</param>
		/// <param name="column">The column where the error occurred at the specified line.</param>
		/// <param name="expressionContext">The expression.</param>
		[DoNotUseOutsideAssembly]
		internal ExpressionParseException(string message, Exception innerException, int line, int column, string expressionContext) : this(message, innerException)
		{
			this.line = line;
			this.column = column;
			this.expressionContext = expressionContext;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ExpressionParseException"/> class with serialized data.
		/// </summary>
		/// <param name="serializationInfo">The System.Runtime.Serialization.SerializationInfo that holds the serialized object data about the exception being thrown.</param>
		/// <param name="streamingContext">The System.Runtime.Serialization.StreamingContext that contains contextual information about the source or destination.</param>
		/// <exception cref="System.ArgumentNullException">The class name is null or <see cref="System.Exception.HResult"/> is zero (0).</exception>
		/// <exception cref="System.Runtime.Serialization.SerializationException">The class name is <see langword="null"/> or <see cref="System.Exception.HResult"/> is zero (0).</exception>
		[DoNotUseOutsideAssembly]
		internal ExpressionParseException(SerializationInfo serializationInfo, StreamingContext streamingContext) : base(serializationInfo, streamingContext)
		{
			// The base constructor has already used serializationInfo, so a null would fail there
			// first; these checks guard the reads below.
			Robustness.ValidateArgumentNotNull("serializationInfo", serializationInfo);
			Robustness.ValidateArgumentNotNull("streamingContext", streamingContext);
			// The key names must match those written in GetObjectData exactly, or GetString and
			// GetInt32 throw SerializationException.
			expressionContext = serializationInfo.GetString("ExpressionContext");
			line = serializationInfo.GetInt32("Line");
			column = serializationInfo.GetInt32("Column");
		}

		/// <summary>
		/// Gets the expression string.
		/// </summary>
		[ApiVersion("2.0")]
		public string ExpressionContext
		{
			get { return expressionContext; }
		}

		/// <summary>
		/// Gets the column in an expression where a parser error was caught.
		/// </summary>
		[ApiVersion("2.0")]
		public int Column
		{
			get { return column; }
		}

		/// <summary>
		/// Gets the line number in an expression where a parser error was caught.
		/// </summary>
		[ApiVersion("2.0")]
		public int Line
		{
			get { return line; }
		}

		/// <summary>
		/// Always null here; only the type exception carries layout text.
		/// </summary>
		string IExpressionLayoutInformation.Text
		{
			get { return null; }
		}

		#region ISerializable Members

		/// <summary>
		/// Sets the <see cref="SerializationInfo"/> with information about the exception.
		/// </summary>
		/// <param name="info">The <see cref="SerializationInfo"/> that holds the serialized object data about the exception being thrown.</param>
		/// <param name="context">The <see cref="StreamingContext"/> that contains contextual information about the source or destination.</param>
		/// <PermissionSet><IPermission class="System.Security.Permissions.SecurityPermission, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089" version="1" Flags="SerializationFormatter"/></PermissionSet>
		[ApiVersion("2.0")]
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// These values must be added under the same names the serialization constructor reads:
			// "ExpressionContext", "Line" and "Column".
			info.AddValue("ExpressionContext", expressionContext);
			info.AddValue("Line", line);
			info.AddValue("Column", column);
			base.GetObjectData(info, context);
		}

		#endregion
	}
}
