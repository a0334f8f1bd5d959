/*
 * Property holders for relation metadata: a list of fields, each with its name, relationship name
 * and referenced objects, plus a record naming a child relationship, its field and its child
 * object.
 */
using System.Collections;
using System.Collections.Generic;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Access;

namespace Elteno.Dxp.Data.Adapters.Salesforce.Salesforce2 {
	internal class SalesforceRelation {
		public List<SalesforceRelationField> Fields { get; set; }
	}

	internal class SalesforceRelationField {
		public string Name { get; set; }
		public string RelationshipName { get; set; }
		public ArrayList ReferenceTo { get; set; }
	}

    internal class SalesforceRelationInformation
    {
        public string RelationshipName { get; set; }
        public string Field { get; set; }
        public string ChildSObject { get; set; }
    }
}
