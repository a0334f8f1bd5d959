using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.Selections {
	using Elteno.Dxp.Data.Expressions;
	using Elteno.Dxp.Data.Exceptions;
	using Elteno.Dxp.Framework.DocumentModel;

	using Elteno.Dxp.Data;

	/// <summary>
	/// A selection visitor that detects where selections that are defined illegally.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class InvalidWhereQueryVisitor : SelectionVisitor
	{
		private readonly DataManager dataManager;
		private bool isInvalid;
		
		/// <summary>
		/// Constructs the visitor.
		/// </summary>
		/// <param name="dataManager">The data manager.</param>
		public InvalidWhereQueryVisitor(DataManager dataManager)
		{
			this.dataManager = dataManager;
		}

		/// <summary>
		/// Returns true if any selection is defined illegally.
		/// </summary>
		internal bool IsInvalid
		{
			get { return isInvalid; }
		}

		/// <summary>
		/// Visits the selection.
		/// </summary>
		/// <param name="selection">The selection</param>
		public override void Visit(WhereSelection selection)
		{
			// The base visit runs first so nested selections are walked even when this where
			// clause turns out to be invalid.
			base.Visit(selection);
			var expression = ColumnExpressionParsed.Create(selection.WhereClause, dataManager);

			// A clause that fails to parse is flagged without type checking; the flag is never
			// cleared, so one bad selection marks the whole walk invalid.
			if (!expression.IsValid)
			{
				isInvalid = true;
				return;
			}

			try
			{
				var context = new QualifiedTypeCheckContext(dataManager);

				// Named selections must be registered before type checking, otherwise references
				// to them in the clause would not resolve.
				foreach (var namedSelection in selection.NamedSelections)
				{
					context.AddSelection(namedSelection.Key);
				}

				var dataTable = selection.GetDefinedForTable(dataManager.Tables);
				expression.CreateTypecheckedExpression(context, dataTable.Name);
			}
			catch (ExpressionException)
			{
				isInvalid = true;
			}
		}
	}
}
