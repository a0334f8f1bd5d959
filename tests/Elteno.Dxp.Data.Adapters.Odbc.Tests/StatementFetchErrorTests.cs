/*
 * Checks that an ODBC error during fetching is raised, not swallowed. A scripted driver manager
 * answers a type-info query with one text column and one row, then fails the second fetch.
 * Connection100.TypeInfo must throw an OdbcException carrying the diagnostic text instead of
 * returning the single row it already read.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Elteno.Dxp.Data.Access.Odbc;
using Elteno.Dxp.Data.Access.Odbc.Info;
using Xunit;
using Nullable = Elteno.Dxp.Data.Access.Odbc.Nullable;

namespace Elteno.Dxp.Data.Adapters.Odbc.Tests
{
	/// <summary>
	/// A driver whose fetch fails part way through a result set.
	/// </summary>
	public class StatementFetchErrorTests
	{
		/// <summary>
		/// Answers SQLGetTypeInfo with one text column; the first fetch gives a row, the second fails.
		/// </summary>
		private sealed class FailingFetchDriverManager : OdbcDriverManagerProxy
		{
			/// <summary>
			/// Fetch results come in order: one row, then the failure. Once the queue is empty,
			/// Fetch answers NoData.
			/// </summary>
			private readonly Queue<ReturnCode> fetches = new Queue<ReturnCode>(new[] { ReturnCode.Success, ReturnCode.Error });

			public FailingFetchDriverManager() : base(null)
			{
			}

			public override ReturnCode SqlAllocHandle(HandleType handleType, Handle inputHandle, ref Handle outputHandle)
			{
				outputHandle = new Handle(new IntPtr(3));
				return ReturnCode.Success;
			}

			public override ReturnCode SqlFreeHandle(HandleType handleType, Handle handle) => ReturnCode.Success;

			public override ReturnCode SqlDisconnect(Handle connectionHandle) => ReturnCode.Success;

			public override ReturnCode TypeInfo(Handle statementHandle, OdbcTypeCode type) => ReturnCode.Success;

			/// <summary>
			/// Answers BookmarkUsage.Off for whatever attribute is asked.
			/// </summary>
			public override ReturnCode GetStmtULenAttr(Handle statementHandle, StatementAttribute attribute, out long value)
			{
				value = (long)BookmarkUsage.Off;
				return ReturnCode.Success;
			}

			/// <summary>
			/// Every info item reads as 0 with success, so no info read fails or falls back to the
			/// diagnostic record.
			/// </summary>
			public override ReturnCode SqlGetInfoInt(Handle connectionHandle, InfoType infoType, ref int infoValue, IntPtr stringLength1, ref IntPtr stringLength)
			{
				infoValue = 0;
				return ReturnCode.Success;
			}

			public override ReturnCode NumResultCols(Handle statementHandle, ref int columnCount)
			{
				columnCount = 1;
				return ReturnCode.Success;
			}

			/// <summary>
			/// Describes the single column as TYPE_NAME, a VarChar of size 32. nameLength,
			/// decimalDigits and nullable are left as passed in.
			/// </summary>
			public override ReturnCode DescribeCol(Handle statementHandle, short columnHandle, StringBuilder columnName, short bufferLength, ref short nameLength, ref OdbcTypeCode dataType, ref IntPtr columnSize, ref short decimalDigits, ref Nullable nullable)
			{
				columnName.Append("TYPE_NAME");
				dataType = OdbcTypeCode.VarChar;
				columnSize = new IntPtr(32);
				return ReturnCode.Success;
			}

			/// <summary>
			/// Any column read gives the text varchar and its length.
			/// </summary>
			public override ReturnCode GetStringData(Handle statementHandle, int colOrParam, short targetType, StringBuilder targetValue, int bufferLength, ref int strLenOrIndPtr)
			{
				targetValue.Clear().Append("varchar");
				strLenOrIndPtr = targetValue.Length;
				return ReturnCode.Success;
			}

			public override ReturnCode Fetch(Handle statementHandle) => fetches.Count > 0 ? fetches.Dequeue() : ReturnCode.NoData;

			/// <summary>
			/// The failed fetch is reported with this record, and the test expects its message on
			/// the exception.
			/// </summary>
			public override ReturnCode GetDiagnosticRecord(HandleType handleType, Handle handle, int recNumber, StringBuilder sqlState, ref IntPtr nativeErrorPtr, StringBuilder messageText, ref IntPtr textLengthPtr)
			{
				sqlState.Clear().Append("08S01");
				messageText.Clear().Append("Communication link failure");
				return ReturnCode.Success;
			}
		}

		[Fact]
		public void AFetchErrorAfterTheFirstRowIsRaisedRatherThanReturningTheRowsSoFar()
		{
			var manager = new FailingFetchDriverManager();
			var handle = new Connection(HandleType.Connection, new Handle(new IntPtr(2)), manager);
			// Connection100 gets the same connection handle for both of its arguments.
			using (var connection = new Connection100(handle, handle))
			{
				// TypeInfo reads the first row before the failing fetch, so the exception shows
				// that the error wins over rows already read.
				var error = Assert.Throws<OdbcException>(() => connection.TypeInfo());
				Assert.Equal("Communication link failure", error.Message);
			}
		}
	}
}
