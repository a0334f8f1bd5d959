/*
 * Collects the parts of an unpivot step by step. Callers fill the exposed lists in place and set
 * the column names, then call Build.
 */
using System.Collections.Generic;

namespace Elteno.Dxp.Data.Visuals {
	internal class UnpivotBuilder {
		private readonly List<string> expressions = new List<string>();
		private readonly List<string> categories = new List<string>();
		private readonly List<DataType> unpivotValueTypes = new List<DataType>();
		private string identifierColumnName;
		private string valueColumnName;

		public string IdentifierColumnName {
			get { return identifierColumnName; }
			set { identifierColumnName = value; }
		}

		public string ValueColumnName {
			get { return valueColumnName; }
			set { valueColumnName = value; }
		}

		public List<DataType> UnpivotTypes {
			get { return unpivotValueTypes; }
		}

		/// <summary>
		/// Worked out from the current UnpivotTypes on every read. Adding a type can change the
		/// result.
		/// </summary>
		public DataType ValueDataType {
			get { return DataType.GetUnpivotResultType(unpivotValueTypes); }
		}

		public List<string> Expressions {
			get { return expressions; }
		}

		public List<string> Categories {
			get { return categories; }
		}

		/// <summary>
		/// Only the expressions and the two column names reach Unpivot. Categories and value types
		/// are not passed on, and the list is shared, not copied.
		/// </summary>
		public Unpivot Build() {
			return new Unpivot(expressions, identifierColumnName, valueColumnName);
		}
	}
}
