/*
 * Rewrites a generic query tree into a Greenplum-ready form by visiting column references and
 * function calls. A column visit reads the column metadata's ExternalDataType attribute and, for
 * listed types, pushes a text or bigint conversion onto the shared Stack instead of the plain
 * column. A function visit wraps selected arguments of TRUNC, ROUND, LOG and WIDTH_BUCKET in
 * numeric casts, then hands the rebuilt call to the base visitor. Transform runs a fresh
 * transformer over each query through the base class.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Adapters.PostgreSqlBase;

namespace Elteno.Dxp.Data.Adapters.Greenplum
{
	/// <summary>
	/// Transforms a SQL query from the generic Platform format to a Greenplum specific query.
	/// </summary>
	internal class GreenplumQueryTransformer : PostgreSqlBaseQueryTransformation
	{
		/// <summary>
		/// Pushing a replacement and returning skips base.Visit, so exactly one expression, the
		/// converted one, lands on Stack for each handled column.
		/// </summary>
		public override void Visit(SqlColumnName columnName)
		{
			SqlExpression namePrime = null;
			if (columnName.Metadata != null)
			{
				// Columns with no metadata, no ExternalDataType attribute, or a type not listed
				// below fall through to base.Visit unchanged.
				if (columnName.Metadata.Attributes.ContainsKey("ExternalDataType"))
				{
					// We need to cast the datatable of these datatypes as they are not supported
					switch (columnName.Metadata.Attributes["ExternalDataType"].ToUpperInvariant())
					{
						case "MONEY":
							Stack.Push(ConvertColumn2Text(columnName, "cash_out"));
							return;
						case "VARBIT":
							Stack.Push(ConvertColumn2Text(columnName, "varbit_out"));
							return;
						case "BIT":
							Stack.Push(ConvertColumn2Text(columnName, "bit_out"));
							return;
						case "CIDR":
						case "INET":
						case "MACADDR":
							// These network types are cast straight to text rather than passed
							// through an output function, and the cast reports a String result.
							namePrime = SqlQueryFactory.CreateCast(columnName, "text", DataValueType.String);
							Stack.Push(namePrime);
							return;
						// Special types are read through their text output functions.
						case "REGCLASS":
							Stack.Push(ConvertColumn2Text(columnName, "regclassout"));
							return;
						case "REGOPER":
						case "REGOPERATOR":
							Stack.Push(ConvertColumn2Text(columnName, "regoperatorout"));
							return;
						case "REGPROC":
						case "REGPROCEDURE":
							Stack.Push(ConvertColumn2Text(columnName, "regprocedureout"));
							return;
						case "REGTYPE":
							Stack.Push(ConvertColumn2Text(columnName, "regtypeout"));
							return;
						case "RELTIME":
							Stack.Push(ConvertColumn2Text(columnName, "reltimeout"));
							return;
						case "OID":
							// OID values are cast to bigint and reported as Long rather than
							// converted to text.
							namePrime = SqlQueryFactory.CreateCast(columnName, "bigint", DataValueType.Long);
							Stack.Push(namePrime);
							return;
					}
				}
			}

			base.Visit(columnName);
		}

		public override void Visit(SqlFunctionCall sqlFunctionCall)
		{
			switch (sqlFunctionCall.Name.ToUpperInvariant())
			{
					// In Greenplum the maximum precision for round() and trunc() is dependent on the
					// input type, for internal reasons. A simpler solution is to just convert any
					// numeric type to numeric. 
				case "TRUNC":
				case "ROUND":
					// Calls with null parameters or any other argument count keep their original
					// arguments. For example, ROUND(x, 2) becomes ROUND(CAST(x AS numeric), 2),
					// and the digits argument is left uncast.
					if (sqlFunctionCall.Parameters != null && sqlFunctionCall.Parameters.Count == 2)
					{
						// The rebuilt call keeps the original name and ExpectedType, and
						// reassigning the parameter makes base.Visit below process the rebuilt
						// call.
						sqlFunctionCall = SqlQueryFactory.CreateFunctionCall(
							sqlFunctionCall.Name,
							new List<SqlExpression>
							{
								SqlQueryFactory.CreateCast(sqlFunctionCall.Parameters[0], "numeric", DataValueType.Decimal),
								sqlFunctionCall.Parameters[1]
							}, sqlFunctionCall.ExpectedType);
					}

					break;

				case "LOG":
					// Both arguments of a two-argument LOG are cast, while a one-argument LOG
					// passes through unchanged.
					if (sqlFunctionCall.Parameters != null && sqlFunctionCall.Parameters.Count == 2)
					{
						sqlFunctionCall = SqlQueryFactory.CreateFunctionCall(
							sqlFunctionCall.Name,
							new List<SqlExpression>
							{
								SqlQueryFactory.CreateCast(sqlFunctionCall.Parameters[0], "numeric", DataValueType.Decimal),
								SqlQueryFactory.CreateCast(sqlFunctionCall.Parameters[1], "numeric", DataValueType.Decimal)
							}, sqlFunctionCall.ExpectedType);
					}

					break;
				case "WIDTH_BUCKET":
					// Only the operand and the two range bounds are cast, so the fourth argument,
					// the bucket count, keeps its own type.
					if (sqlFunctionCall.Parameters != null && sqlFunctionCall.Parameters.Count == 4)
					{
						sqlFunctionCall = SqlQueryFactory.CreateFunctionCall(
							sqlFunctionCall.Name,
							new List<SqlExpression>
							{
								SqlQueryFactory.CreateCast(sqlFunctionCall.Parameters[0], "numeric", DataValueType.Decimal),
								SqlQueryFactory.CreateCast(sqlFunctionCall.Parameters[1], "numeric", DataValueType.Decimal),
								SqlQueryFactory.CreateCast(sqlFunctionCall.Parameters[2], "numeric", DataValueType.Decimal),
								sqlFunctionCall.Parameters[3]
							}, sqlFunctionCall.ExpectedType);
					}

					break;
			}

			base.Visit(sqlFunctionCall);
		}

		internal static SqlQuery Transform(SqlQuery query)
		{
			GreenplumQueryTransformer transformer = new GreenplumQueryTransformer();
			return Transform(query, transformer);
		}

		/// <summary>
		/// Nests the named output function inside textin, both typed String. For MONEY this yields
		/// textin(cash_out(column)).
		/// </summary>
		private static SqlFunctionCall ConvertColumn2Text(SqlColumnName columnName, string psqlFunctionName)
		{
			SqlFunctionCall namePrime = SqlQueryFactory.CreateFunctionCall(psqlFunctionName, new List<SqlExpression> { columnName }, DataValueType.String);
			namePrime = SqlQueryFactory.CreateFunctionCall("textin", new List<SqlExpression> { namePrime }, DataValueType.String);
			return namePrime;
		}
	}
}
