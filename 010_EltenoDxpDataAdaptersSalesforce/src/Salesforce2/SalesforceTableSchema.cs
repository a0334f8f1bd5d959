/*
 * Property holders for a table description: its fields, each with a name, type, scale and
 * precision.
 */
using System.Collections.Generic;

namespace Elteno.Dxp.Data.Adapters.Salesforce.Salesforce2 {
	internal class SalesforceTableSchema {
		public List<SalesforceTableSchemaField> Fields { get; set; }
	}

	internal class SalesforceTableSchemaField {
		public string Name { get; set; }
		public string Type { get; set; }
		public int Scale { get; set; }
		public int Precision { get; set; }
	}
}
