/*
 * Stores a table reference from a preprocessed expression and whether it was written escaped, and
 * writes it back as text. PrettyPrint swaps in the table's current name when the name mapper
 * resolves the reference, while GetPartCore returns the stored spelling.
 */
using System;
using System.Runtime.Serialization;
using System.Text;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Expressions.Preprocessing
{
	[Serializable]
	[DoNotUseOutsideAssembly]
	[PersistenceVersion(6, 0)]
	internal class PreprocessorDataTableReferencePart : PreprocessedPart
	{
		readonly string dataTableReference;

		readonly bool escaped;

		public PreprocessorDataTableReferencePart(string dataTableReference, bool escaped)
		{
			this.dataTableReference = dataTableReference;
			this.escaped = escaped;
		}

		protected PreprocessorDataTableReferencePart(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			dataTableReference = info.GetString("DataTableReference");
			escaped = info.GetBoolean("Escaped");
		}

		public override void PrettyPrint(StringBuilder sb, NameMapper nameMapper)
		{
			DataTable table;

			if (nameMapper.TryGetTableReference(dataTableReference, out table) || nameMapper.TryGetColumnSearchTableReference(dataTableReference, out table))
			{
				// Substitutes only when the resolved name differs ordinally from the stored one;
				// the replacement is always escaped, while an unchanged name keeps its original
				// form.
				if (table != null && !string.Equals(table.Name, dataTableReference))
				{
					sb.Append(ExpressionUtilities.EscapeIdentifier(table.Name));
					return;
				}
			}

			sb.Append(escaped ? ExpressionUtilities.EscapeIdentifier(dataTableReference) : dataTableReference);
		}

		protected override string GetPartCore()
		{
			if (!escaped)
				return dataTableReference;
			return ExpressionUtilities.EscapeIdentifier(dataTableReference);
		}

		/// <summary>
		/// These keys must match those the serialization constructor reads back.
		/// </summary>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("DataTableReference", dataTableReference);
			info.AddValue("Escaped", escaped);
		}
	}
}
