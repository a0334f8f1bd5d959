/*
 * Types the columns of a table described by a DataTableSchema. Each column gets one
 * ExternalDataTypeNode, built on its first lookup from the column's external type attributes and
 * cached. TrySolve takes the result type of the first cached column in key order, converting it
 * through the arbiter when a type is suggested. Nodes are ordered by LexicalCompareTypeWith, then
 * ordinally by table name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using Elteno.Dxp.Data.Formats.Sbdf;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Query.Visitors.Typing
{
	[DoNotUseOutsideAssemblyAttribute]
	internal class ExternalTableNode : TableNode
	{
		private readonly string tableName;
		private readonly DataTableSchema schema;
		/// <summary>
		/// Filled only by LookupColumnType, so repeat lookups of a name return the same node;
		/// TrySolve reads the first entry in the dictionary's sorted key order.
		/// </summary>
		private readonly SortedDictionary<string, ExternalDataTypeNode> columns = new SortedDictionary<string, ExternalDataTypeNode>();

		public ExternalTableNode(string tableName, DataTableSchema schema)
		{
			this.tableName = tableName;
			this.schema = schema;
		}

		internal override string TableName
		{
			get { return tableName; }
		}

		internal override bool TrySolve(ExternalTypeInfo suggestedType, ExternalTypeArbiter typeArbiter, out ExternalTypeInfo resultType, out string explicitCastDataType)
		{
			if (suggestedType == null)
			{
				// First() throws on an empty cache, so TrySolve needs a prior successful
				// LookupColumnType.
				resultType = ResultType = this.columns.Values.First().ResultType;
				explicitCastDataType = ExplicitCastDataType = null;
				return true;
			}

			ExternalTypeInfo result;
			string explicitType;

			if (typeArbiter.TryConvert(this.columns.Values.First().ResultType, suggestedType, out result, out explicitType))
			{
				resultType = ResultType = result;
				explicitCastDataType = ExplicitCastDataType = explicitType;
				return true;
			}

			resultType = ResultType = null;
			explicitCastDataType = ExplicitCastDataType = null;
			return false;
		}

		internal override TypeExpressionNode LookupColumnType(string columnName)
		{
			DataColumnSchema columnSchema;
			// Names missing from the schema return null before the cache is checked, so they are
			// never cached.
			if (!schema.Columns.TryGet(columnName, out columnSchema))
			{
				return null;
			}

			ExternalDataTypeNode node;
			if (columns.TryGetValue(columnName, out node))
			{
				return node;
			}

			string dataType;
			if (!columnSchema.Attributes.TryGetValue("ExternalDataType", out dataType))
			{
				throw new InvalidOperationException("Column " + columnName + " in table " + tableName + " does not have external type information");
			}

			string precisionAttr;
			int result;
			// Precision and scale are optional: a missing attribute, or a value that int.TryParse
			// rejects under the invariant culture, gives null; for example "10" gives 10 and "ten"
			// gives null.
			int? precision = columnSchema.Attributes.TryGetValue("ExternalPrecision", out precisionAttr) &&
				int.TryParse(precisionAttr, NumberStyles.Integer, CultureInfo.InvariantCulture, out result)
					? result
					: default(int?);

			string scaleAttr;
			int? scale = columnSchema.Attributes.TryGetValue("ExternalScale", out scaleAttr) &&
				int.TryParse(scaleAttr, NumberStyles.Integer, CultureInfo.InvariantCulture, out result)
					? result
					: default(int?);

			ExternalDataTypeNode parameterNode = new ExternalDataTypeNode(new ExternalTypeInfo(dataType, precision, scale), new ExternalTypeInfoComparer());
			columns[columnName] = parameterNode;
			return parameterNode;
		}

		internal override int CompareTo(TypeExpressionNode right)
		{
			int result = LexicalCompareTypeWith(right);
			if (result != 0)
			{
				return result;
			}

			return CompareTo((ExternalTableNode)right);
		}

		private int CompareTo(ExternalTableNode right)
		{
			return string.CompareOrdinal(tableName, right.tableName);
		}
	}
}
