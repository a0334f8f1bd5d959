/*
 * Represents a selection defined by a textual where clause over one data table, identified by its
 * guid, which may refer to other selections by name. The constructors fix the clause text,
 * qualifying bare names with the table name when asked to. GetParsedWhereQuery parses that text
 * and splices in each named selection's own parsed query. That expansion feeds both GetIndexSet,
 * which turns the clause into a row query against a data view or against the defining table, and
 * TryGetWhereQueryInternal, which rewrites it onto the view's own columns. Instances are
 * immutable, so every change builds a new one. Both binary serialization and the XML writer
 * replace IN comparisons over a low-level query with the constant values the query yields.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;

using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.Preprocessing;
using Elteno.Dxp.Data.Expressions.SyntaxTree;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Internal.Xml;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Data.Expressions.Visitors.Parsed;
using Elteno.Dxp.Xml;
using Elteno.Dxp.Framework.ImmutableCollections;

namespace Elteno.Dxp.Data.Selections
{
	/// <summary>
	/// Selection whose rows are those matching a where clause on the table with dataTableGuid;
	/// named sub-selections referenced in the clause are expanded on demand.
	/// </summary>
	[Serializable, DoNotUseOutsideAssembly]
	[DebuggerDisplay("WhereClause = {whereClause}")]
	[Immutable]
	[PersistenceVersion(12, 0)]
	internal sealed class WhereSelection : Selection
	{
		/// <summary>
		/// The table is kept only by id and is resolved through the DataManager in GetDataTable
		/// whenever it is needed.
		/// </summary>
		private readonly Guid dataTableGuid;
		/// <summary>
		/// Stored text of the clause. When the main constructor is called with fullyQualified false
		/// and the clause parses, this is the pretty-printed, table-qualified form rather than the
		/// caller's text.
		/// </summary>
		private readonly string whereClause;
		/// <summary>
		/// Only passed on and reported; it takes no part in Equals or GetHashCode.
		/// </summary>
		private readonly int selectionComplexity;
		/// <summary>
		/// Sub-selections keyed by the name the clause uses for them. Every constructor except the
		/// deserializing one copies the incoming dictionary, so later changes to the caller's
		/// dictionary do not reach this instance.
		/// </summary>
		private readonly Dictionary<string, Selection> namedSelections;

		/// <summary>
		/// Creates a new instance of <see cref="WhereSelection"/>.
		/// </summary>
		/// <param name="whereClause">The where clause. Its names can either be fully qualified, or unqualified and then qualified with the name of the data table.</param>
		/// <param name="dataTable">Specified data table.</param>
		/// <param name="fullyQualified">True if the where clause is already fully qualified, false otherwise.</param>
		/// <param name="selectionComplexity">How complex the selection is considered to be.</param>
		public WhereSelection(string whereClause, DataTable dataTable, bool fullyQualified, int selectionComplexity = 1) : this(whereClause, dataTable, fullyQualified, selectionComplexity, new Dictionary<string, Selection>()) { }

		/// <summary>
		/// Main constructor; a null namedSelections makes the Dictionary copy throw
		/// ArgumentNullException.
		/// </summary>
		public WhereSelection(string whereClause, DataTable dataTable, bool fullyQualified, int selectionComplexity, IDictionary<string, Selection> namedSelections)
		{
			Robustness.ValidateArgumentNotNullOrEmptyString("whereClause", whereClause);
			Robustness.ValidateArgumentNotNull("dataTable", dataTable);
			this.dataTableGuid = dataTable.Id;
			this.selectionComplexity = selectionComplexity;
			this.namedSelections = new Dictionary<string, Selection>(namedSelections);

			if (!fullyQualified)
			{
				// The clause is parsed against the table so that unqualified names can be
				// qualified with the table name. If the clause does not parse, whereClause keeps
				// the clause as given.
				this.whereClause = whereClause;
				var expr = ColumnExpressionParsed.Create(whereClause, dataTable);
				if (expr.IsValid)
				{
					expr = expr.QualifyNames(dataTable.Name);
					this.whereClause = expr.PrettyPrint();
				}
			}
			else
			{
				this.whereClause = whereClause;
			}
		}

		/// <summary>
		/// Rewrites an existing selection's clause through a name mapper: it parses with the mapper
		/// and prints back through it. It keeps the table id and complexity but takes a new set of
		/// named selections.
		/// </summary>
		public WhereSelection(WhereSelection original, QualifiedNameMapper nameMapper, IDictionary<string, Selection> namedSelections)
		{
			var parsed = ColumnExpressionParsed.Create(original.whereClause, nameMapper);

			this.whereClause = parsed.PrettyPrint(nameMapper, true);
			this.dataTableGuid = original.dataTableGuid;
			this.selectionComplexity = original.selectionComplexity;
			this.namedSelections = new Dictionary<string, Selection>(namedSelections);
		}

		/// <summary>
		/// Used for deserialization.
		/// </summary>
		public WhereSelection(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			// Keys must match those written by GetObjectData; the dictionary is taken as
			// deserialized, not copied.
			this.whereClause = (string)info.GetValue("whereClause", typeof(string));
			this.dataTableGuid = (Guid)info.GetValue("dataTableGuid", typeof(Guid));
			this.selectionComplexity = (int)info.GetValue("selectionComplexity", typeof(int));
			this.namedSelections = (Dictionary<string, Selection>)info.GetValue("namedSelections", typeof(Dictionary<string, Selection>));
		}

		/// <summary>
		/// Stores the clause exactly as given, with no parsing or qualification. Only null is
		/// checked, so an empty clause is accepted here. Used by the XML reader,
		/// ReplaceNamedSelections and RemoveSubSelectionCore.
		/// </summary>
		public WhereSelection(string whereClause, Guid guid, int selectionComplexity, IDictionary<string, Selection> namedSelections)
		{
			Robustness.ValidateArgumentNotNull("whereClause", whereClause);
			this.whereClause = whereClause;
			this.dataTableGuid = guid;
			this.selectionComplexity = selectionComplexity;
			this.namedSelections = new Dictionary<string, Selection>(namedSelections);
		}

		public override int SelectionComplexity
		{
			get { return this.selectionComplexity; }
		}

		public override int ChildCount
		{
			// Children are the named sub-selections, so a clause without them has zero children.
			get { return this.namedSelections.Count; }
		}

		/// <summary>
		/// The where clause.
		/// </summary>
		public string WhereClause
		{
			get { return this.whereClause; }
		}

		/// <summary>
		/// The named selections used in <see cref="WhereClause"/>.
		/// </summary>
		public List<KeyValuePair<string, Selection>> NamedSelections
		{
			get
			{
				// Returns a fresh list sorted ordinally by key, so callers see a stable order
				// independent of dictionary enumeration and cannot change the stored map through
				// it.
				var list = this.namedSelections.ToList();
				list.Sort((x, y) => StringComparer.Ordinal.Compare(x.Key, y.Key));
				return list;
			}
		}

		#region Selection Members

		public static Selection CreateFromXmlCore(XmlNode xmlNode)
		{
			// Null tells the caller this node is some other element, not a malformed
			// WhereSelection.
			if (xmlNode.LocalName != "WhereSelection")
				return null;

			// Early rejection when there are too few attributes; the check below still requires
			// both named attributes, because the count alone could be made up of other attributes.
			if (xmlNode.Attributes == null || xmlNode.Attributes.Count < 2)
			{
				throw new ArgumentException("Invalid xml. 'WhereSelection' expects a 'DataTableGuid' and a 'SelectionComplexity' attribute.");
			}

			// Nodes without a SerializationVersion attribute are read as version 1, where the
			// clause is the element's own text and there are no named selections.
			int serializationVersion = 1;
			var serializationVersionNode = xmlNode.Attributes.GetNamedItem("SerializationVersion");
			if (serializationVersionNode != null)
				serializationVersion = XmlConvert.ToInt32(serializationVersionNode.Value);

			var dataTableGuidAttributeNode = xmlNode.Attributes.GetNamedItem("DataTableGuid");
			var selectionComplexityAttributeNode = xmlNode.Attributes.GetNamedItem("SelectionComplexity");
			if (dataTableGuidAttributeNode == null || selectionComplexityAttributeNode == null)
			{
				throw new ArgumentException("Invalid xml. 'WhereSelection' expects a 'DataTableGuid' and a 'SelectionComplexity' attribute.");
			}

			var dataTableGuid = XmlConvert.ToGuid(dataTableGuidAttributeNode.Value);
			var selectionComplexity = XmlConvert.ToInt32(selectionComplexityAttributeNode.Value);

			var namedSelections = new Dictionary<string, Selection>();

			XmlNode expressionNode;
			if (serializationVersion == 1)
			{
				expressionNode = xmlNode;
			}
			else
			{
				// Version 2, as written by WriteToXml, keeps the clause in an Expression child and
				// lists NamedSelection entries with Key and Value children.
				expressionNode = xmlNode.SelectRequiredElement("Expression");
				foreach (XmlElement namedSelectionNode in xmlNode.SelectElements("NamedSelections/NamedSelection"))
				{
					string key = XmlStringConvert.Decode(namedSelectionNode.SelectRequiredElement("Key").InnerText);
					// The Value element's first child is the nested selection's own element, read
					// recursively through CreateFromXml.
					Selection selection = CreateFromXml(namedSelectionNode.SelectRequiredElement("Value").FirstChild);
					// Dictionary.Add throws on a repeated key, so duplicate NamedSelection keys
					// make the read fail.
					namedSelections.Add(key, selection);
				}
			}

			return new WhereSelection(XmlStringConvert.Decode(expressionNode.InnerText), dataTableGuid, selectionComplexity, namedSelections);
		}

		public override bool ReferringToNonExistingTable(DataTableCollection dataTableCollection)
		{
			// True when the table this clause was defined on is no longer present in the
			// collection.
			return !dataTableCollection.Contains(this.dataTableGuid);
		}

		/// <summary>
		/// First tries to rewrite the clause against the view itself and run the query there. When
		/// that is not possible, it runs the clause on the defining table and maps the matching
		/// rows onto the view. Only ExpressionException is caught; other failures propagate.
		/// </summary>
		public override IndexSet GetIndexSet(DataView2WithHierarchies dataView, PlotDataConfiguration plotDataConfiguration)
		{
			try
			{
				// Anything created during translation lives until this block ends, which is after
				// CalculateIndexSet has used it.
				using (var objectsToDispose = new DisposableCollection())
				{
					var cxxSession = dataView.Context.GetService<CxxSession>();
					var gmr = dataView.Context.GetService<GlobalMethodRegistry>();
					var registry = dataView.Context.GetService<IDataPropertyRegistry>();

					// normal Where clause => use CXX query executor
					var tcContext = new QualifiedTypeCheckContext(gmr, registry, cxxSession);
					tcContext.Add(dataView);
					tcContext.Add(dataView.GetRootTable());
					var metadata = new MetadataBuilder(registry);
					metadata.Add(dataView);
					metadata.Add(dataView.GetRootTable(), true);

					string whereClauseQuery;
					// Temporary columns produced while translating must be registered in both the
					// type-check context and the query metadata, or the generated query could not
					// resolve them.
					if (TryGetWhereQuery(dataView, plotDataConfiguration, objectsToDispose, delegate(QualifiedName name, DataType dt, CxxColumnId id, ColumnOrigin o)
					{
						tcContext.AddAdditionalColumn(name, dt.DefaultProperties, o);
						metadata.AddAdditionalColumn(name, id, dt.DefaultProperties);
					}, out whereClauseQuery))
					{
						// Select the data for the relevant axes
						var query = new StringBuilder();
						// The query has the form SELECT _InternalRowIndex() FROM <view> WHERE
						// <translated clause>, giving the view row indexes directly.
						query.Append("SELECT _InternalRowIndex()");
						query.Append(" FROM ");
						query.Append(ExpressionUtilities.EscapeIdentifier(dataView.GetName()));
						query.Append(" WHERE ");
						query.Append(whereClauseQuery);

						return QueryExecutionUtilities.CalculateIndexSet(query.ToString(), tcContext, metadata, dataView.Name, dataView.GetRowCount());
					}
				}

				var dataManager = dataView.Context.GetService<DataManager>();
				var dataTable = this.GetDataTable(dataManager);
				// An external table is not queried here; the result is sized to the view's row
				// count.
				if (dataTable.IsExternal)
					return new IndexSet(dataView.GetRowCount(), dataView.ViewType == DataViewType.Outer && plotDataConfiguration.HasInner);

				using (var objectsToDispose = new DisposableCollection())
				{
					// Parses against the plot configuration's table and expands any named
					// selections before building the table query.
					var whereParsed = this.GetParsedWhereQuery(plotDataConfiguration.DataTable, objectsToDispose, null);
					if (!whereParsed.IsValid)
						return new IndexSet(dataView.GetRowCount(), false);

					whereParsed = whereParsed.AddCacheAnnotations();

					var query = new StringBuilder();
					query.Append("SELECT _InternalRowIndex()");
					query.Append(" FROM ");
					query.Append(ExpressionUtilities.EscapeIdentifier(dataTable.Name));
					query.Append(" WHERE ");
					query.Append(whereParsed.PrettyPrint());

					var indexSet = QueryExecutionUtilities.CalculateIndexSet(query.ToString(), dataTable);
					// Row indexes of the defining table are mapped to the view's root table and
					// then restricted to the view's interactive rows.
					var result = Selection.GetDerivedRowIndexes(dataTable, dataView.GetRootTable(), indexSet, dataView);

					return dataView.GetInteractiveRows(result);
				}
			}
			catch (ExpressionException)
			{
				// Something went wrong in the translation, won't just discard the selection here
				return new IndexSet(dataView.GetRowCount(), false);
			}
		}

		/// <summary>
		/// Without named selections the stored text is returned unparsed. Otherwise the expanded
		/// form is printed, and the stored text is the fallback if expansion fails.
		/// </summary>
		public override string GetWhereQuery(DataTable dataTable, DisposableCollection objectsToDispose, Action<QualifiedName, DataType, CxxColumnId, ColumnOrigin> temporaryColumnHandler)
		{
			if (this.namedSelections.Count == 0)
				return this.whereClause;

			var parsed = this.GetParsedWhereQuery(dataTable, objectsToDispose, temporaryColumnHandler);
			if (!parsed.IsValid)
				return this.whereClause;

			return parsed.PrettyPrint();
		}

		/// <summary>
		/// Parses the clause against dataTable and replaces each named reference with that
		/// selection's own parsed query, which may expand its own named selections in turn. Each
		/// replacement works on the result of the previous one.
		/// </summary>
		public override ColumnExpressionParsed GetParsedWhereQuery(DataTable dataTable, DisposableCollection objectsToDispose, Action<QualifiedName, DataType, CxxColumnId, ColumnOrigin> temporaryColumnHandler)
		{
			var result = ColumnExpressionParsed.Create(this.whereClause, dataTable);
			if (!result.IsValid)
			{
				return result;
			}

			foreach (var namedSelection in this.namedSelections)
			{
				var whereClause2Parsed = namedSelection.Value.GetParsedWhereQuery(dataTable, objectsToDispose, temporaryColumnHandler);
				if (!whereClause2Parsed.IsValid)
				{
					// Any sub-selection that fails to parse makes the whole expansion return the
					// parse of an empty clause instead of a partially expanded one.
					return ColumnExpressionParsed.Create(string.Empty, PreprocessorContext.Empty);
				}

				result = result.ReplaceSelection<ColumnExpressionParsed>(namedSelection.Key, dataTable.Name, whereClause2Parsed);
			}

			return result;
		}

		public override void Accept(SelectionVisitor visitor)
		{
			// Double dispatch: the visitor's overload for WhereSelection is chosen at compile time
			// here.
			visitor.Visit(this);
		}

		/// <summary>
		/// Equal when table id, clause text (ordinal string equality) and named selections match;
		/// named selections are compared by key and Equals, independent of order. Complexity is
		/// ignored.
		/// </summary>
		public bool Equals(WhereSelection other)
		{
			if (other == null)
			{
				return false;
			}

			if (ReferenceEquals(this, other))
			{
				return true;
			}

			// For example, two selections on the same table with clauses that differ only in
			// letter case are unequal.
			if (!object.Equals(other.dataTableGuid, this.dataTableGuid) || !object.Equals(other.whereClause, this.whereClause))
				return false;

			if (this.namedSelections.Count != other.namedSelections.Count)
				return false;

			foreach (KeyValuePair<string, Selection> pair in this.namedSelections)
			{
				Selection otherSelection;
				if (!other.namedSelections.TryGetValue(pair.Key, out otherSelection))
					return false;

				if (!object.Equals(pair.Value, otherSelection))
					return false;
			}

			return true;
		}

		/// <summary>
		/// Parses the clause without a table, so only names as written are compared against the
		/// qualified source columns. A clause that does not parse reports false; a clause that
		/// parses but names no columns reports true.
		/// </summary>
		public override bool CanEvaluateUsingOnlyColumnsFrom(List<ColumnExpressionTypeChecked> sourceColumnExpressions)
		{
			var sourceColumns = new HashSet<QualifiedName>();
			foreach (ColumnExpressionTypeChecked expr in sourceColumnExpressions)
			{
				sourceColumns.AddRange(expr.ColumnNamesQualified);
			}

			// Only the top-level clause is examined; the contents of named sub-selections are not
			// parsed here.
			var whereParsed = ColumnExpressionParsed.Create(this.whereClause);
			if (whereParsed.IsValid)
			{
				foreach (QualifiedName columnName in whereParsed.DataViewOrTableColumnNamesQualified)
				{
					if (!sourceColumns.Contains(columnName))
					{
						return false;
					}
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Lazy iterator: the clause is parsed when enumeration starts, and an unparseable clause
		/// yields nothing.
		/// </summary>
		public override IEnumerable<QualifiedName> GetReferredColumns()
		{
			var whereParsed = ColumnExpressionParsed.Create(this.whereClause);
			if (whereParsed.IsValid)
			{
				foreach (QualifiedName name in whereParsed.DataViewOrTableColumnNamesQualified)
				{
					yield return name;
				}
			}
		}

		public WhereSelection ReplaceNamedSelections(IDictionary<string, Selection> newSelections)
		{
			// Immutability means this returns a new selection that shares the clause, table and
			// complexity.
			return new WhereSelection(this.whereClause, this.dataTableGuid, this.selectionComplexity, newSelections);
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as WhereSelection);
		}

		public override int GetHashCode()
		{
			// Uses only fields that Equals also compares, so equal selections always hash equally
			// even though named selections and complexity are left out.
			return this.dataTableGuid.GetHashCode() * 397 + this.whereClause.GetHashCodeOrdinal();
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			var whereClauseToUse = this.whereClause;

			// Only for fragment or persistence serialization, and only when the context supplies a
			// CxxSession, is the clause rewritten. Otherwise it is written as stored.
			if (context.IsFragmentOrPersistenceSerialization())
			{
				var cxxSession = ((SerializationContext)context.Context).GetService<CxxSession>();
				if (cxxSession != null)
				{
					whereClauseToUse = RewriteWhereClauseIfNecessary(this.whereClause, cxxSession);
				}
			}

			info.AddValue("whereClause", whereClauseToUse);
			info.AddValue("dataTableGuid", this.dataTableGuid);
			info.AddValue("selectionComplexity", this.selectionComplexity);
			info.AddValue("namedSelections", this.namedSelections);
		}

		/// <summary>
		/// Returns the clause unchanged unless it contains a low-level query. In that case a
		/// session is required, and each matching IN comparison is replaced by constants before
		/// printing.
		/// </summary>
		private static string RewriteWhereClauseIfNecessary(string whereClause, CxxSession session)
		{
			var newWhereClause = whereClause;
			// Parsed with an empty preprocessor context, so no table is needed just to detect
			// low-level queries.
			var expr = ColumnExpressionParsed.Create(whereClause, PreprocessorContext.Empty);
			if (expr.ContainsLowLevelQuery)
			{
				// Validation sits inside the branch so that callers such as WriteToXml may pass a
				// null session for clauses that need no rewriting.
				Robustness.ValidateArgumentNotNull("session", session);

				var replacer = new InQueryWithRhsLowLevelQueryReplacer(session);
				expr.SyntaxTree.Accept(replacer);

				newWhereClause = replacer.Result.PrettyPrint();
			}

			return newWhereClause;
		}

		/// <summary>
		/// Writes the version 2 layout read by CreateFromXmlCore: attributes, an encoded Expression
		/// holding the rewritten clause, then one NamedSelection per entry whose value is written
		/// recursively.
		/// </summary>
		public override void WriteToXml(XmlWriter writer, CxxSession session)
		{
			writer.WriteStartElement("WhereSelection");
			writer.WriteAttributeString("SerializationVersion", XmlConvert.ToString(2));
			writer.WriteAttributeString("DataTableGuid", XmlConvert.ToString(this.dataTableGuid));
			writer.WriteAttributeString("SelectionComplexity", XmlConvert.ToString(this.selectionComplexity));
			writer.WriteStartElement("Expression");
			var newWhereClause = RewriteWhereClauseIfNecessary(this.whereClause, session);
			writer.WriteValue(XmlStringConvert.Encode(newWhereClause));
			writer.WriteEndElement();

			writer.WriteStartElement("NamedSelections");
			foreach (KeyValuePair<string, Selection> namedSelection in this.namedSelections)
			{
				writer.WriteStartElement("NamedSelection");
				writer.WriteElementString("Key", XmlStringConvert.Encode(namedSelection.Key));
				writer.WriteStartElement("Value");

				namedSelection.Value.WriteToXml(writer, session);

				// Closes Value, then the next line closes NamedSelection; the end elements must
				// mirror the start order or the nesting breaks.
				writer.WriteEndElement();
				writer.WriteEndElement();
			}
			writer.WriteEndElement();

			writer.WriteEndElement();
		}
		#endregion

		#region Implementation
		/// <summary>
		/// Tree rewriter that evaluates a low-level query on the right of an IN comparison and
		/// substitutes the literal values it yields.
		/// </summary>
		private class InQueryWithRhsLowLevelQueryReplacer : ParsedCreator
		{
			private readonly CxxSession session;

			public InQueryWithRhsLowLevelQueryReplacer(CxxSession session)
			{
				this.session = session;
			}

			public override ParsedCreator GetNewCreator()
			{
				// Nested creators made during the walk share the same session.
				return new InQueryWithRhsLowLevelQueryReplacer(this.session);
			}

			protected override ParsedSqlAst Replace(ParsedInComparison old)
			{
				// Only an IN with exactly one right-hand item that is a low-level column
				// expression is rewritten; all other comparisons are kept as they are.
				if (old.RightHandSide.Count != 1 || !(old.RightHandSide[0] is ParsedLowLevelColumnExpression))
					return old;

				var parsedLowLevelExpression = old.RightHandSide[0] as ParsedLowLevelColumnExpression;

				var dataType = parsedLowLevelExpression.ReturnType;
				ImmutableList<ParsedSelectItem> rightParsed;
				// The visitor enumerates the computed values inside this block, so they are
				// consumed before the execution context is disposed.
				using (var executionContext = new CxxQueryExecutionContext(this.session))
				{
					var visitor = new CreateParsedConstantsVisitor(CxxQueryExecutorUtilities.CalculateSingleColumnValues(this.session, new CxxSelectStatement(parsedLowLevelExpression.LowLevelExpression),
						executionContext));
					rightParsed = dataType.Accept(visitor);
				}

				// Rebuilds the comparison with only the right-hand side changed, keeping left
				// side, NOT IN flag, alias and layout.
				return new ParsedInComparison(old.LeftHandSide, rightParsed, old.CheckForNotIn, old.Alias, old.LayoutInformation, old.NotLayout);
			}
		}

		/// <summary>
		/// Turns raw values into constant select items typed by the visitor's data type, one item
		/// per value in input order.
		/// </summary>
		private class CreateParsedConstantsVisitor : DataTypeVisitorAdapter<ImmutableList<ParsedSelectItem>>
		{
			private readonly IEnumerable<object> values;

			public CreateParsedConstantsVisitor(IEnumerable<object> values)
			{
				this.values = values;
			}

			protected override ImmutableList<ParsedSelectItem> Visit<T>(DataType dataType)
			{
				var builder = new ImmutableListBuilder<ParsedSelectItem>();

				foreach (var value in this.values)
				{
					// Each value is cast to T; a value of another type throws
					// InvalidCastException.
					builder.Add(ParsedSelectItem.Constant((T)value, dataType));
				}

				return builder.Build();
			}
		}

		[DoNotUseOutsideAssembly, Protected]
		internal override IndexSet GetIndexSetWithoutTranslating(DataTable dataTable)
		{
			try
			{
				var dataManager = dataTable.Context.GetService<DataManager>();
				var dataTableToUse = this.GetDataTable(dataManager);
				using (var objectsToDispose = new DisposableCollection())
				{
					// Select the matching rows
					var query = new StringBuilder();
					query.Append("SELECT _InternalRowIndex()");
					query.Append(" FROM ");
					query.Append(ExpressionUtilities.EscapeIdentifier(dataTableToUse.Name));
					query.Append(" WHERE ");
					query.Append(this.GetWhereQuery(dataTableToUse, objectsToDispose));

					return QueryExecutionUtilities.CalculateIndexSet(query.ToString(), dataTableToUse);
				}
			}
			catch (ExpressionException)
			{
				// Something went wrong in the translation, won't just discard the selection here
				return new IndexSet(dataTable.RowCount, false);
			}
		}

		[DoNotUseOutsideAssembly, Protected]
		internal override string GetWhereQueryWithoutTranslating(DataTable dataTable, DisposableCollection objectsToDispose)
		{
			var dataManager = dataTable.Context.GetService<DataManager>();
			var dataTableToUse = this.GetDataTable(dataManager);
			return this.GetWhereQuery(dataTableToUse, objectsToDispose);
		}

		[DoNotUseOutsideAssembly, Protected]
		internal override bool ContainsWhereSelection()
		{
			// Always true: this selection kind is itself a where selection.
			return true;
		}

		[DoNotUseOutsideAssembly, Protected]
		internal override DataTable GetDefinedForTable(DataTableCollection dataTableCollection)
		{
			var dataManager = dataTableCollection.Context.GetService<DataManager>();
			return this.GetDataTable(dataManager);
		}

		[DoNotUseOutsideAssembly, Protected]
		internal override bool TryGetWhereQueryInternal(DataView2 dataView, PlotDataConfiguration plotDataConfiguration, DisposableCollection objectsToDispose, Action<QualifiedName, DataType, CxxColumnId, ColumnOrigin> temporaryColumnHandler, out string whereQuery)
		{
			// Multiple non-aggregating expressions are not supported by this translation.
			if (plotDataConfiguration.ContainsMultipleNonAggregatingExpressions)
			{
				whereQuery = null;
				return false;
			}

			// Only the four inner and outer view kinds listed are translated; any other view type
			// falls back.
			switch (dataView.ViewType)
			{
				case DataViewType.Outer:
				case DataViewType.Inner:
				case DataViewType.ExternalOuterView:
				case DataViewType.ExternalInnerView:
					break;
				default:
					whereQuery = null;
					return false;
			}

			// Make sure all named selections are full
			foreach (KeyValuePair<string, Selection> namedSelection in this.namedSelections)
			{
				if (!namedSelection.Value.IsFull())
				{
					whereQuery = null;
					return false;
				}
			}

			var isAnyAggregation = plotDataConfiguration.IsTrulyAggregating(dataView.ViewType);

			var objectsToDisposeLocal = objectsToDispose;
			// These disposables go into the caller's collection, so anything created while parsing
			// here is released when the caller disposes it.
			var whereParsed = GetParsedWhereQuery(plotDataConfiguration.DataTable, objectsToDisposeLocal, null);

			// Invalid clauses and those containing low-level queries cannot be translated.
			if (!whereParsed.IsValid)
			{
				whereQuery = null;
				return false;
			}
			else if (whereParsed.ContainsLowLevelQuery)
			{
				// Cannot do this so easily since we would have to replace the query with the actual filter,
				// but inside the query again is the query (by design) which means that we need to search for the cxxtable as well...
				whereQuery = null;
				return false;
			}

			// Strips a key wrapper if present. The flag decides later whether axis levels with key
			// expressions can be mapped.
			var whereParsedContainedKey = whereParsed.TryRemoveKeyOf(out whereParsed);
			var foundRowIndex = whereParsed.MethodNames.Contains("_InternalRowIndex");

			// Can't do aggregating query with Marking() since the expression for _InternalRowIndex() doesn't work with aggregation
			if (isAnyAggregation && foundRowIndex)
			{
				whereQuery = null;
				return false;
			}

			// Optimize the query if possible
			var dataTable = plotDataConfiguration.DataTable;
			// Fast path: a single internal table with no distinct columns, no aggregation and no
			// additional configurations lets the clause stay in table terms inside a subquery.
			if (dataTable != null && !dataTable.IsExternal && !plotDataConfiguration.HasMultipleTables && plotDataConfiguration.DistinctColumns.Count == 0
				&& plotDataConfiguration.IsUnaggregated(dataView.ViewType) && plotDataConfiguration.AdditionalDataConfigurations.Count == 0)
			{
				var whereParsedToUse = whereParsed;
				try
				{
					var queryContext = new QualifiedTypeCheckContext(dataTable, null);
					queryContext.Add(dataTable.TableGroup);
					// The type-check result is discarded; it only confirms that the clause is
					// valid for the table, and a type error means no translation.
					whereParsedToUse.CreateTypecheckedExpression(queryContext, dataTable.Name);
				}
				catch (ExpressionTypeException)
				{
					whereQuery = null;
					return false;
				}

				// Generate a new where clause with internal row indexes for faster processing
				var rowId = ExpressionUtilities.EscapeQualifiedName("__RowId__", dataView.GetName());
				var newWhereClauseBuilder = new StringBuilder();
				newWhereClauseBuilder.Append(rowId);
				newWhereClauseBuilder.Append(" IN ((SELECT _InternalRowIndex() FROM ");
				newWhereClauseBuilder.AppendIdentifier(dataTable.Name);
				newWhereClauseBuilder.Append(" WHERE (");
				newWhereClauseBuilder.Append(whereParsedToUse.Expression);
				newWhereClauseBuilder.Append(")))");

				whereQuery = newWhereClauseBuilder.ToString();

				return true;
			}

			// Maps unqualified source column names to view column names. Later loops overwrite
			// earlier entries with the same key, so expression columns win over continuous axes,
			// which win over categorical ones.
			var columnMap = new Dictionary<string, string>();

			// Create a map from the original to the new columns
			foreach (var axisOriginalConfiguration in plotDataConfiguration.CategoricalNonEmptyAxisConfigurationsIncludingContinuousBinning)
			{
				// Inner axes exist only in inner views, so they are skipped for outer views.
				if (axisOriginalConfiguration.IsInner && dataView.ViewType != DataViewType.Inner && dataView.ViewType != DataViewType.ExternalInnerView)
					continue;

				// Starts at -1 and is incremented before use, so the first level is 0. Non-simple
				// levels also advance it, which keeps it aligned with KeyExpressions.
				var levelIndex = -1;
				foreach (var expr in axisOriginalConfiguration.HierarchyExpression.LevelExpressions)
				{
					levelIndex++;
					if (expr.IsSimpleColumn)
					{
						var key = expr.FirstColumnName;

						var value = PlotDataModelNames.GetAxisLevelColumnName(axisOriginalConfiguration.Name, levelIndex);

						// A level with a key expression maps to its key column, which is valid
						// only if the clause itself was keyed; otherwise translation fails.
						if (axisOriginalConfiguration.KeyExpressions[levelIndex] != null)
						{
							value = PlotDataModelNames.GetAxisKeyColumnName(axisOriginalConfiguration.Name, levelIndex);
							if (!whereParsedContainedKey)
							{
								whereQuery = null;
								return false;
							}
						}

						columnMap[key] = value;
					}
				}
			}

			foreach (var axisOriginalConfiguration in plotDataConfiguration.ContinuousNonEmptyAxisConfigurations)
			{
				if (axisOriginalConfiguration.IsInner && dataView.ViewType != DataViewType.Inner && dataView.ViewType != DataViewType.ExternalInnerView)
					continue;

				// Only plain continuous axes are mapped. Each simple, non-unpivot expression that
				// is not itself aggregating on an aggregating axis maps to the axis column.
				if (!axisOriginalConfiguration.IsContinuousBinning && string.IsNullOrEmpty(axisOriginalConfiguration.AnnotatesAxis))
				{
					var dataIndex = -1;
					foreach (var expr in axisOriginalConfiguration.Expressions)
					{
						dataIndex++;
						if (expr.IsSimpleColumn && expr.FirstColumnNameQualified.Name != "__UnpivotId__"
							&& axisOriginalConfiguration.ShouldAggregate && !axisOriginalConfiguration.IsAggregating[dataIndex])
						{
							var key = expr.FirstColumnNameQualified.Name;
							var value = axisOriginalConfiguration.Name;

							columnMap[key] = value;
						}
					}
				}
			}

			foreach (var expressionColumn in plotDataConfiguration.ValidExpressionColumns)
			{
				if (expressionColumn.IsInner && dataView.ViewType != DataViewType.Inner && dataView.ViewType != DataViewType.ExternalInnerView)
					continue;

				if (expressionColumn.Expression.IsSimpleColumn && expressionColumn.Expression.FirstColumnNameQualified.Name != "__UnpivotId__")
				{
					var key = expressionColumn.Expression.FirstColumnNameQualified.Name;
					var value = expressionColumn.ColumnName.Name;
					columnMap[key] = value;
				}
			}

			var whereParsedTemp = whereParsed;
			// Every column in the clause must have a mapping. Iteration uses the unrenamed parse
			// while renames build up in a separate variable.
			foreach (var name in whereParsed.ColumnNamesQualified)
			{
				string newColumnName;
				if (!columnMap.TryGetValue(name.Name, out newColumnName))
				{
					whereQuery = null;
					return false;
				}

				whereParsedTemp = whereParsedTemp.RenameColumn(name, new QualifiedName(newColumnName, dataView.GetName()));
			}
			whereParsed = whereParsedTemp;

			// Replace __RowId__ with _InternalRowIndex()
			whereParsed = whereParsed.ConvertRowIdToColumnReference(new QualifiedName("__RowId__", dataView.GetName()));

			// Verify that the parsed query only contains row methods
			var queryContext2 = dataView.CreateContextForMarking();
			try
			{
				// A type error, or any row method other than the allowed one, means the rewritten
				// clause cannot run on the view.
				var tcQuery = whereParsed.CreateTypecheckedExpression(queryContext2, dataView.Name);
				if (!tcQuery.ContainsOnlyRowMethods("_InternalRowIndex"))
				{
					whereQuery = null;
					return false;
				}
			}
			catch (ExpressionTypeException)
			{
				whereQuery = null;
				return false;
			}

			// The caller receives the expression text in view terms.
			whereQuery = whereParsed.Expression;

			return true;
		}

		[DoNotUseOutsideAssembly]
		internal void PopulateNameMapper(QualifiedNameMapper nameMapper)
		{
			var dataManager = nameMapper.Context.GetService<DataManager>();

			var whereClauseParsed = ColumnExpressionParsed.Create(this.whereClause, dataManager);
			nameMapper.Add(whereClauseParsed, dataManager.Tables, null);

			foreach (KeyValuePair<string, Selection> pair in this.namedSelections)
			{
				WhereQueryNamesSelectionVisitor visitor = new WhereQueryNamesSelectionVisitor(nameMapper);
				pair.Value.Accept(visitor);
			}
		}

		/// <summary>
		/// Hashes the clause text, then every referred column that resolves, so changes to those
		/// columns change the hash, then each named selection against its own defining table.
		/// </summary>
		protected override void AddToHashValueCore(HashValueBuilder builder, DataTable dataTable)
		{
			var tableCollection = dataTable.Context.GetService<DataManager>().Tables;
			builder.Add(this.whereClause);

			var referredColumns = this.GetReferredColumns();
			foreach (QualifiedName referred in referredColumns)
			{
				DataTable dataTableToCheck;
				// Unqualified names, or names whose table is not found, are looked up in the
				// passed table; names that resolve to no column are skipped.
				if (!referred.HasTableName || !tableCollection.TryGetValue(referred.TableName, out dataTableToCheck))
				{
					dataTableToCheck = dataTable;
				}

				DataColumn column;
				if (dataTableToCheck.Columns.TryGetValue(referred.Name, out column))
				{
					builder.Add(column);
				}
			}

			foreach (Selection selection in this.namedSelections.Values)
			{
				DataTable selectionDataTable = selection.GetDefinedForTable(tableCollection);
				selection.AddToHashValue(builder, selectionDataTable);
			}
		}

		/// <summary>
		/// Applies the removal to each named selection under the same key and always returns a new
		/// instance, even when nothing changed.
		/// </summary>
		protected override Selection RemoveSubSelectionCore(Selection selection)
		{
			var result = new Dictionary<string, Selection>();

			foreach (var pair in this.namedSelections)
			{
				result.Add(pair.Key, pair.Value.RemoveSubSelection(selection));
			}

			return new WhereSelection(this.whereClause, this.dataTableGuid, this.selectionComplexity, result);
		}

		private DataTable GetDataTable(DataManager dataManager)
		{
			// ReferringToNonExistingTable reports whether this lookup has a table to find.
			return dataManager.Tables[this.dataTableGuid];
		}
		#endregion
	}
}
