using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.Selections;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Data.Tests
{
	/// <summary>
	/// A filter as the application's filtering scheme gives one to a filtering selection: the rows of
	/// a table that a where-expression keeps (a range filter's "[Price] &gt;= 1 and [Price] &lt;= 3").
	/// </summary>
	[Serializable]
	[PersistenceVersion(1, 0)]
	internal sealed class WhereFilterProvider : DataSelectionProvider
	{
		private readonly string where;
		private readonly DataTable table;

		public WhereFilterProvider(string where, DataTable table)
		{
			this.where = where;
			this.table = table;
		}

		private WhereFilterProvider(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		public override IList<DataColumn> CurrentModifiedFilterColumns => new List<DataColumn>();

		protected override Trigger SelectionTrigger(DocumentNode node) => Trigger.CreateCompositeTrigger();

		public override Selection GetQuery() => new WhereSelection(this.where, this.table, false);

		public override bool TryGetQueryValidInLive(out Selection selection)
		{
			selection = GetQuery();
			return true;
		}
	}
}
