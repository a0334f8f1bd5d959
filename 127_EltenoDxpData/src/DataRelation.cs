using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.SyntaxTree;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Data.NameMappers;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Data.Access.QueryExecution;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Selections;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Internal;

using System.Collections.Immutable;

using System.Globalization;
using log4net;
using Elteno.Dxp.Data.Access;


namespace Elteno.Dxp.Data {
	/// <summary> Defines a relation between two tables. </summary>
	/// <remarks>
	/// <see cref="DataRelation"/> objects are useful for table cross examination in visualizations and for data drill down in tables.
	/// With the help of <see cref="DataRelation"/> you can set up how data should be related between two tables. The relation
	/// is expressed in the <see cref="DataRelation.Expression"/> property
	/// and connects two <see cref="DataTable"/> objects. The wanted tables are specified in the 
	/// <see cref="DataRelation.LeftTable"/> and <see cref="DataRelation.RightTable"/> properties.
	/// <para>
	/// You typically use a relation by setting various <em>filter columns</em> in one 
	/// <see cref="DataTable"/> with the help of <see cref="DataRelation.Expression"/>. The 
	/// filter columns are typically foreign keys in the table. You then use the relation with the
	/// help of
	/// <see cref="DataRelation.GetLeftSelection(Selection, bool)"/> or <see cref="DataRelation.GetRightSelection(Selection, bool)"/> to translate
	/// a selection that is applied to one of the tables to the other table. You typically apply
	/// a selection onto the <em>target table</em>, that is the <see cref="DataTable"/> whose rows
	/// you want to inspect, i.e. the table containing the primary keys. The purpose of the relation
	/// is then to translate this selection into an equivalent selection on the <em>foreign key table</em>,
	/// i.e. the <see cref="DataTable"/> containing the <em>keys</em> used as the filter columns in
	/// the relation.
	/// </para>
	/// </remarks>
	[Serializable]
	[ApiVersion("2.0")]
	[PersistenceVersion(12, 0)]
	public sealed class DataRelation : DocumentNode
	{
		private static readonly StatelessPropertyComputer<RelationExpressionParsed> ParsedExpressionCompute =
			delegate(DocumentNode node) {
			var relation = (DataRelation)node;
			return RelationExpressionParsed.Create(relation.expression.Value);
		};

		private static readonly StatelessPropertyComputer<ExpressionOrException<RelationExpressionTypeChecked, ExpressionException>> TypeCheckedExpressionCompute =
			delegate(DocumentNode node) {
			var relation = (DataRelation)node;
			// A parse failure is returned as the stored exception rather than thrown, so the
			// runtime property can hold it. TypecheckedExpression rethrows it when accessed.
			RelationExpressionParsed parsed = relation.ParsedExpression;
			if (!parsed.IsValid) {
				return new ExpressionOrException<RelationExpressionTypeChecked, ExpressionException>((ExpressionException)parsed.ParseException);
			}

			try {
				// Type checking uses the expression reprinted through the current mappers, so
				// columns and tables renamed since the text was stored still resolve.
				parsed = RelationExpressionParsed.Create(
					parsed.PrettyPrint(relation.LeftTableName, relation.leftMapper, relation.RightTableName, relation.rightMapper, relation.tableMapper));
				var methodRegistry = relation.Context.GetService<GlobalMethodRegistry>();
				var propertyRegistry = relation.Context.GetService<IDataPropertyRegistry>();
				var typeCheckContext = new QualifiedTypeCheckContext(methodRegistry, propertyRegistry, relation.Context.GetService<CxxSession>());
				typeCheckContext.Add(relation.LeftMapper, relation.LeftTableName);
				typeCheckContext.Add(relation.RightMapper, relation.RightTableName);
				return new ExpressionOrException<RelationExpressionTypeChecked, ExpressionException>(
					parsed.CreateTypecheckedExpression(typeCheckContext, relation.LeftTableName));
			}
			catch (ExpressionException e) {
				return new ExpressionOrException<RelationExpressionTypeChecked, ExpressionException>(e);
			}
		};

		/// <summary>
		/// Defines a set of string constants that can be used to identify properties in the <see cref="DataRelation"/> instance.
		/// </summary>
		[ApiVersion("2.0")]
		public abstract class PropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>Protected constructor preventing creation of instances of the <see cref="PropertyNames"/> class.</summary>
			protected PropertyNames() { }

			/// <summary>
			/// The <see cref="PropertyName"/> of the <see cref="Expression"/> property.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName Expression = DocumentNode.PropertyNames.CreatePropertyName("Expression");

			/// <summary>
			/// The <see cref="PropertyName"/> of the <see cref="IsValid"/> property.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName IsValid = DocumentNode.PropertyNames.CreatePropertyName("HasFilteringTranslationIssue");

			/// <summary>
			/// The <see cref="PropertyName"/> of the <see cref="LeftTable"/> property.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName LeftTable = DocumentNode.PropertyNames.CreatePropertyName("LeftTable");

			/// <summary>
			/// The <see cref="PropertyName"/> of the <see cref="RelationMap"/> property.
			/// </summary>
			[Obsolete("This no longer exists and was never public in the first place")]
			[ApiVersion("2.0")]
			public static readonly PropertyName RelationMap = DocumentNode.PropertyNames.CreatePropertyName("RelationMap");

			/// <summary>
			/// The <see cref="PropertyName"/> of the <see cref="RightTable"/> property.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName RightTable = DocumentNode.PropertyNames.CreatePropertyName("RightTable");


			/// <summary>
			/// The <see cref="PropertyName"/> of the <see cref="LeftMapper"/> property.
			/// </summary>
			[DoNotUseOutsideAssembly]
			internal static readonly PropertyName LeftMapper =  DocumentNode.PropertyNames.CreatePropertyName("LeftMapper");

			/// <summary>
			/// The <see cref="PropertyName"/> of the <see cref="ParsedExpression"/> property.
			/// </summary>
			[DoNotUseOutsideAssembly]
			internal static readonly PropertyName ParsedExpression = DocumentNode.PropertyNames.CreatePropertyName("ParsedExpression");

			/// <summary>
			/// The <see cref="PropertyName"/> of the <see cref="RightMapper"/> property.
			/// </summary>
			[DoNotUseOutsideAssembly]
			internal static readonly PropertyName RightMapper =  DocumentNode.PropertyNames.CreatePropertyName("RightMapper");

			/// <summary>
			/// The <see cref="PropertyName"/> of the <see cref="TypeCheckedExpression"/> property.
			/// </summary>
			[DoNotUseOutsideAssembly]
			internal static readonly PropertyName TypeCheckedExpression =  DocumentNode.PropertyNames.CreatePropertyName("TypeCheckedExpression");

			internal static readonly PropertyName IsValidImpl =  DocumentNode.PropertyNames.CreatePropertyName("IsValidImpl");
		}

		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames {
			protected PrivatePropertyNames() { }
			public static readonly PropertyName LeftTableName = DocumentNode.PropertyNames.CreatePropertyName("LeftTableName");
			public static readonly PropertyName RightTableName = DocumentNode.PropertyNames.CreatePropertyName("RightTableName");
			public static readonly PropertyName TableMapper = DocumentNode.PropertyNames.CreatePropertyName("TableMapper");
			internal static readonly PropertyName UpdateValidity =  DocumentNode.PropertyNames.CreatePropertyName("UpdateValidity");
		}

		private readonly UndoableProperty<string> expression;
		private readonly UndoableProperty<bool> isValid;
		private readonly NameMapper leftMapper;
		private readonly UndoableProperty<string> leftTableName;
		[NonSerialized]
		private readonly RuntimeProperty<RelationExpressionParsed> parsedExpression;
		private readonly NameMapper rightMapper;
		private readonly UndoableProperty<string> rightTableName;
		private readonly TableMapper tableMapper;
		[NonSerialized]
		private readonly RuntimeProperty<ExpressionOrException<RelationExpressionTypeChecked, ExpressionException>> typecheckedExpression;


		/// <summary>
		/// Initializes a new instance of the <see cref="DataRelation"/> class.
		/// </summary>
		/// <param name="leftTable">The left table.</param>
		/// <param name="rightTable">The right table.</param>
		/// <param name="expression">
		/// Expression specifying how the data rows of the tables <paramref name="leftTable"/> and <paramref name="rightTable"/>
		/// are related, in term of pairs of columns in the two tables that take equal value.
		/// </param>
		/// <exception cref="ArgumentException">
		/// - If <paramref name="leftTable"/> is null
		/// - If <paramref name="rightTable"/> is null
		/// - If <paramref name="expression"/> is null or empty
		/// - If <paramref name="leftTable"/> is the same as <paramref name="rightTable"/>
		/// </exception>
		[DoNotUseOutsideAssembly]
		internal DataRelation(DataTable leftTable, DataTable rightTable, string expression) {
			Elteno.Dxp.Internal.Utilities.Robustness.ValidateArgumentNotNull("leftTable", leftTable);
			Elteno.Dxp.Internal.Utilities.Robustness.ValidateArgumentNotNull("rightTable", rightTable);
			Elteno.Dxp.Internal.Utilities.Robustness.ValidateArgumentNotNullOrEmptyString("expression", expression);
			
			if (leftTable == rightTable)
			{
				throw new ArgumentException("Left table is same as right table.");
			}

			CreateProperty(PrivatePropertyNames.LeftTableName, out leftTableName, leftTable.Name);
			CreateProperty(PrivatePropertyNames.RightTableName, out rightTableName, rightTable.Name);

			CreateProperty(PropertyNames.Expression, out this.expression, expression);
			CreateReadOnlyProperty(PropertyNames.LeftMapper, new NameMapper(), out leftMapper);
			CreateReadOnlyProperty(PropertyNames.RightMapper, new NameMapper(), out rightMapper);
			CreateReadOnlyProperty(PrivatePropertyNames.TableMapper, new TableMapper(), out tableMapper);

			CreateProperty(PropertyNames.IsValid, out isValid, true);

			InitRuntimeProperties(out parsedExpression, out typecheckedExpression);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DataRelation"/> class from the specified <see cref="SerializationInfo"/> and
		/// <see cref="StreamingContext"/>.
		/// </summary>
		/// <param name="info">Serialization data.</param>
		/// <param name="context">Streaming context.</param>
		private DataRelation(SerializationInfo info, StreamingContext context) : base(info, context) {
			DeserializeProperty(info, context, PropertyNames.Expression, out expression);
			DeserializeProperty(info, context, PrivatePropertyNames.LeftTableName, out leftTableName);
			DeserializeProperty(info, context, PrivatePropertyNames.RightTableName, out rightTableName);
			DeserializeReadOnlyProperty(info, context, PropertyNames.LeftMapper, out leftMapper);
			DeserializeReadOnlyProperty(info, context, PropertyNames.RightMapper, out rightMapper);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.TableMapper, out tableMapper);

			// Validity is not persisted. Documents being loaded start as valid, and the invariant
			// keeper recomputes the real value.
			if (context.IsPersistenceSerialization()) {
				CreateProperty(PropertyNames.IsValid, out isValid, true);
			} else {
				DeserializeProperty(info, context, PropertyNames.IsValid, out isValid);
			}

			// Mappers can be missing in older serialized data, so empty ones are created here.
			if (leftMapper == null) {
				CreateReadOnlyProperty(PropertyNames.LeftMapper, new NameMapper(), out leftMapper);
			}

			if (rightMapper == null) {
				CreateReadOnlyProperty(PropertyNames.RightMapper, new NameMapper(), out rightMapper);
			}

			InitRuntimeProperties(out parsedExpression, out typecheckedExpression);
		}

		/// <summary>
		/// Gets or sets the expression specifying how the data rows of the two tables in this <see cref="DataRelation"/> instance
		/// are related, in terms of pairs of columns in the tables.
		/// </summary>
		/// <exception cref="ArgumentException">If value is null or empty.</exception>
		[ApiVersion("2.0")]
		public string Expression {
			[ApiVersion("2.0")]
			get { return expression.Value; }
			[ApiVersion("2.0")]
			set {
				Elteno.Dxp.Internal.Utilities.Robustness.ValidateArgumentNotNullOrEmptyString("value", value);
				var cxxSession = Context.GetService<CxxSession>();
				string thisTableName;
				string otherTableName;
				var typeCheckContext = CreateTypeCheckContext(LeftTable, RightTable, tableMapper, out thisTableName, out otherTableName);
				// Expressions written for earlier formats are rewritten to make implicit casts
				// explicit. Text that does not parse is passed on unchanged, and Expression2 then
				// rejects it.
				var convertedExpression = CompabilityConvertImplicitCastsFromBefore50(value, typeCheckContext, Context.GetService<GlobalMethodRegistry>(),
				                                       Context.GetService<IDataPropertyRegistry>(), cxxSession);
				Expression2 = convertedExpression;
			}
		}

		/// <summary>
		/// Indicates whether the <see cref="DataRelation"/> instance can be used for relation translation. Use this property to check whether a
		/// relation is valid as some relations may not be able to operate, in regards to how complex selection translation would be needed.
		/// </summary>
		[ApiVersion("2.0")]
		public bool IsValid {
			[ApiVersion("2.0")]
			get {
				EnsureInvariantHolds(PrivatePropertyNames.UpdateValidity);
				return isValid.Value;
			}
		}

		/// <summary>
		/// Gets the <see cref="DataTable"/> instance from the left side of the relation.
		/// </summary>
		[ApiVersion("2.0")]
		public DataTable LeftTable {
			[ApiVersion("2.0")]
			get { return LeftTableCompute(); }
		}

		/// <summary>
		/// Gets the <see cref="DataTable"/> instance from the right side of the relation.
		/// </summary>
		[ApiVersion("2.0")]
		public DataTable RightTable {
			[ApiVersion("2.0")]
			get { return RightTableCompute(); }
		}

		[DoNotUseOutsideAssembly]
		internal string Expression2 {
			get { return expression.Value; }
			set {
				Elteno.Dxp.Internal.Utilities.Robustness.ValidateArgumentNotNullOrEmptyString("value", value);

				InternalTransaction(
					delegate {
						expression.Value = value;



						// The assignment above invalidates the runtime property, so this read
						// parses the new text. Any throw inside the transaction is meant to undo
						// the assignment.
						RelationExpressionParsed newParsedExpression = ParsedExpression;
						if (!newParsedExpression.IsValid) {
							throw new ArgumentException("The relation is not valid.");
						}

						Set<string> tableNames = newParsedExpression.GetTableNames();
						// Both related tables must still be named in the expression. Otherwise the
						// stored table names and mappers would not match the relation's tables.
						if (!tableNames.Contains(LeftTable.Name) || !tableNames.Contains(RightTable.Name)) {
							throw new ArgumentException("The relation is not valid.");
						}

						leftTableName.Value = LeftTable.Name;
						rightTableName.Value = RightTable.Name;
						BuildNameMappers();

						// IsValid is checked after the mappers are rebuilt, because validity
						// depends on the type check against them.
						if (!IsValid) {
							throw new ArgumentException("The relation is not valid.");
						}
					});
			}
		}

		[DoNotUseOutsideAssembly]
		internal NameMapper LeftMapper {
			get { return leftMapper; }
		}

		internal string LeftTableName {
			get { return leftTableName.Value; }
		}

		internal RelationExpressionParsed ParsedExpression {
			get { return parsedExpression.Value; }
		}

		[DoNotUseOutsideAssembly]
		internal NameMapper RightMapper {
			get { return rightMapper; }
		}

		internal string RightTableName {
			get { return rightTableName.Value; }
		}

		internal RelationExpressionTypeChecked TypecheckedExpression {
			get {
				var expressionOrException = typecheckedExpression.Value;

				if (expressionOrException.Exception != null) {
					throw expressionOrException.Exception;
				}

				return expressionOrException.Expression;
			}
		}

		/// <summary>
		/// Determines if the specified data table is connected to this relation.
		/// </summary>
		/// <param name="dataTable">Data table</param>
		/// <returns> Value indicating whether the data table is connected to this relation.</returns>
		/// <exception cref="ArgumentNullException"> If <paramref name="dataTable"/> is null.</exception>
		[ApiVersion("2.0")]
		public bool ConnectsTable(DataTable dataTable) {
			Elteno.Dxp.Internal.Utilities.Robustness.ValidateArgumentNotNull("dataTable", dataTable);
			return IsLeftTable(dataTable) || IsRightTable(dataTable);
		}

		/// <summary>
		/// Returns (if possible) the <see cref="DataTable"/> instance in this relation that is connected to the specified data table.
		/// If the table is the left table the right table is returned otherwise the left table is returned.
		/// </summary>
		/// <param name="dataTable">Data table.</param>
		/// <returns>Related data table.</returns>
		/// <exception cref="ArgumentNullException"> If <paramref name="dataTable"/> is null.</exception>
		/// <exception cref="ArgumentException"> If the <paramref name="dataTable"/> is not used as part of the relation.</exception>
		[ApiVersion("2.0")]
		public DataTable GetRelatedTable(DataTable dataTable) {
			Elteno.Dxp.Internal.Utilities.Robustness.ValidateArgumentNotNull("dataTable", dataTable);

			if (IsLeftTable(dataTable)) {
				return RightTable;
			}

			if (IsRightTable(dataTable)) {
				return LeftTable;
			}

			throw new ArgumentException("The data table is not part of the relation");
		}

		internal static string CompabilityConvertImplicitCastsFromBefore50(string expression, QualifiedTypeCheckContext typeCheckContext, GlobalMethodRegistry methodRegistry, IDataPropertyRegistry propertyRegistry, CxxSession session)
		{
		    var parsed = RelationExpressionParsed.Create(expression);
		    if (parsed.IsValid)
			{
				return parsed.CompatibilityRewriteImplicitCastsFromBefore50(methodRegistry, propertyRegistry, session, typeCheckContext).PrettyPrint();
			}

			return expression;
		}

		internal RelationExpressionParsed ParsedExpressionWithRenamedLeftAndRightTableNames(string newLeftTableName, string newRightTableName) {
			RelationExpressionParsed expressionHandle = ParsedExpression;
			// The expression may list tables in either order, so the new names are matched against
			// whichever table comes first.
			if (expressionHandle.FirstTableName == LeftTableName) {
				return expressionHandle.RenameTables(newLeftTableName, newRightTableName);
			}
			return expressionHandle.RenameTables(newRightTableName, newLeftTableName);
		}

		/// <summary>
		/// Gets the selection on the <see cref="DataRelation.LeftTable"/> that corresponds to the given <paramref name="rightSelection"/>.
		/// </summary>
		/// <remarks>Set <paramref name="includeNonMatching"/> to true to include import rows even if they do not match any row
		/// in the left table.
		/// </remarks>
		/// <param name="rightSelection"> The <see cref="Selection"/> to translate from. </param>
		/// <param name="includeNonMatching">Flag controlling whether non matching should be included.</param>
		/// <returns>A selection on the <see cref="DataRelation.LeftTable"/>.</returns>
		/// <exception cref="InvalidOperationException"> If the relation is not valid.</exception>
		internal Selection GetLeftSelection(Selection rightSelection, bool includeNonMatching) {
			return TranslateSelection(rightSelection, includeNonMatching, LeftTable, RightTable);
		}

		/// <summary>
		/// Gets the selection on the <see cref="DataRelation.RightTable"/> that corresponds to the given <paramref name="leftSelection"/>.
		/// </summary>
		/// <remarks>Set <paramref name="includeNonMatching"/> to true to include import rows even if they do not match any row
		/// in the left table.
		/// </remarks>
		/// <param name="leftSelection"> The <see cref="Selection"/> to translate from. </param>
		/// <param name="includeNonMatching"> Flag controlling whether non matching should be included.</param>
		/// <returns>A selection on the <see cref="DataRelation.RightTable"/>.</returns>
		/// <exception cref="InvalidOperationException"> If the relation is not valid.</exception>
		internal Selection GetRightSelection(Selection leftSelection, bool includeNonMatching) {
			return TranslateSelection(leftSelection, includeNonMatching, RightTable, LeftTable);
		}

		[DoNotUseOutsideAssembly]
		internal void EnsureConsistency() {
			EnsureInvariantHolds(PrivatePropertyNames.UpdateValidity);
		}

		internal bool IsLeftTable(DataTable dataTable) {
			return LeftTable == dataTable;
		}

		internal bool IsRightTable(DataTable dataTable) {
			return RightTable == dataTable;
		}

		internal IEnumerable<ColumnRelation> AsColumnRelations() {
			var leftExpressions = new List<string>();
			var rightExpressions = new List<string>();
			// Reference table LeftTableName with the lists swapped, so that leftExpressions are
			// the left table's parts. Both lists are paired by index.
			ParsedExpression.GetExpressionParts(LeftTableName, rightExpressions, leftExpressions, true);

			int index = 0;
			foreach (string leftExpression in leftExpressions) {
				string rightExpression = rightExpressions[index];
				yield return new ColumnRelation(leftExpression, rightExpression);
				index++;
			}
		}

		internal void ForceComputation() {
			if (!IsValid) {
				return;
			}

			// The warm-up relies on internal query caches, so it is skipped whenever either side
			// is external.
			if (LeftTable.IsExternal || RightTable.IsExternal) {
				return;
			}

			// Warm-up is skipped when a table has no rows, because a row-0 selection would be
			// meaningless there. Both join modes are run because they produce different cached
			// queries.
			if (LeftTable.RowCount > 0) {
				ForceComputation(false, RightTable, LeftTable);
				ForceComputation(true, RightTable, LeftTable);
			}

			if (RightTable.RowCount > 0) {
				ForceComputation(false, LeftTable, RightTable);
				ForceComputation(true, LeftTable, RightTable);
			}
		}

		protected override void DeclareInternalEventHandlers(InternalEventManager eventManager) {
			base.DeclareInternalEventHandlers(eventManager);

			// When a mapped column is renamed, the expression text is rewritten with the new names
			// so that it stays parseable.
			Trigger columnNameTrigger = Trigger.CreateSubTreeTrigger(this, typeof(MapperReference), MapperReference.PropertyNames.Name);
			eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteWithoutView, ResetExpression, columnNameTrigger);

			eventManager.AddInvariantKeeper(UpdateValidity, PrivatePropertyNames.UpdateValidity, TypeCheckedExpressionTrigger(this));

			eventManager.AddEventHandler(
				InternalEventExecutionMode.ExecuteWithoutView,
				delegate {
					// Mappers are rebuilt only while the relation is invalid, so a column that
					// reappears can make it valid again.
					if (!IsValid) {
						BuildColumnNameMappers();
					}
				},
				Trigger.CreateSubTreeTrigger(tableMapper, typeof(NameMappers.DataTableReference), NameMappers.DataTableReference.PropertyNames.Columns));
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context) {
			base.GetObjectData(info, context);
			SerializeProperty(info, context, expression);
			SerializeProperty(info, context, leftTableName);
			SerializeProperty(info, context, rightTableName);
			SerializeReadOnlyProperty(info, context, PropertyNames.LeftMapper, leftMapper);
			SerializeReadOnlyProperty(info, context, PropertyNames.RightMapper, rightMapper);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.TableMapper, tableMapper);

			if (!context.IsPersistenceSerialization()) {
				SerializeProperty(info, context, isValid);
			}
		}

		protected override void OnConfigure() {
			base.OnConfigure();

			// Configuration parses the stored text directly, so an invalid expression fails loudly
			// here instead of just marking the relation invalid.
			RelationExpressionParsed parsed = ExpressionParser.ParseRelationExpression(expression.Value);
			if (!parsed.IsValid) {
				throw new ExpressionException(Elteno.Dxp.Internal.Utilities.Localization.FormatInvariant(
					"The relation with expression \"{0}\" could not be created. {1}", expression.Value, parsed.ErrorMessage));
			}

			BuildNameMappers(parsed);
			UpdateValidity();
		}

		private static QualifiedTypeCheckContext CreateTypeCheckContext(DataTable thisTable, DataTable otherTable, TableMapper tableMapper, out string thisTableName, out string otherTableName) {
			var methodRegistry = thisTable.Context.GetService<GlobalMethodRegistry>();
			var propertyRegistry = thisTable.Context.GetService<IDataPropertyRegistry>();
			var session = thisTable.Context.GetService<CxxSession>();
			var typeCheckContext = new QualifiedTypeCheckContext(methodRegistry, propertyRegistry, session);

			Dictionary<DataTable, string> tableToOldNameMap = tableMapper.GetReverseDictionary();
			thisTableName = AddTableToTypeCheckContext(typeCheckContext, thisTable, tableToOldNameMap);
			otherTableName = AddTableToTypeCheckContext(typeCheckContext, otherTable, tableToOldNameMap);
			return typeCheckContext;
		}

		internal QualifiedTypeCheckContext CreateTypeCheckContext(DataTable thisTable, DataTable otherTable, out string thisTableName, out string otherTableName) {
			return CreateTypeCheckContext(thisTable, otherTable, tableMapper, out thisTableName, out otherTableName);
		}

		private static string AddTableToTypeCheckContext(QualifiedTypeCheckContext typecheckContext, DataTable table, Dictionary<DataTable, string> tableToOldNameMap) {
			// The indexer throws if a table is not in the mapper, so both tables must be mapped
			// before translation.
			string tableName = tableToOldNameMap[table];
			typecheckContext.Add(table, tableName);
			return tableName;
		}

		private static readonly StatelessDependencyDeclarer LeftTableTrigger =
			delegate(DocumentNode node) {
			var relation = (DataRelation)node;
			return Trigger.CreateCompositeTrigger(
				Trigger.CreatePropertyTrigger(relation, PrivatePropertyNames.LeftTableName),
				Trigger.CreatePropertyTrigger(relation.tableMapper, TableMapper.PropertyNames.Items),
				Trigger.CreateSubTreeTrigger(relation.tableMapper, typeof(NameMappers.DataTableReference), MapperReference.PropertyNames.Reference));
		};
		
		private static readonly StatelessDependencyDeclarer ParsedExpressionTrigger =
			delegate(DocumentNode node) {
			return Trigger.CreatePropertyTrigger(node, PropertyNames.Expression);
		};

		private static readonly StatelessDependencyDeclarer RightTableTrigger =
			delegate(DocumentNode node) {
			var relation = (DataRelation)node;
			return Trigger.CreateCompositeTrigger(
				Trigger.CreatePropertyTrigger(relation, PrivatePropertyNames.RightTableName),
				Trigger.CreatePropertyTrigger(relation.tableMapper, TableMapper.PropertyNames.Items),
				Trigger.CreateSubTreeTrigger(relation.tableMapper, typeof(NameMappers.DataTableReference), MapperReference.PropertyNames.Reference));
		};

		private static readonly StatelessDependencyDeclarer TypeCheckedExpressionTrigger =
			delegate (DocumentNode node) {
			var relation = (DataRelation)node;
			var typechecksTrigger = Trigger.CreateSubTreeTrigger(relation,
				                                                 typeof(MapperReference),
				                                                 MapperReference.PropertyNames.Reference,
				                                                 MapperReference.PropertyNames.Properties);
			var leftTrigger = Trigger.CreatePropertyTrigger(relation.LeftMapper, NameMapper.PropertyNames.Items);
			var rightTrigger = Trigger.CreatePropertyTrigger(relation.RightMapper, NameMapper.PropertyNames.Items);

			return Trigger.CreateCompositeTrigger(
				Trigger.CreatePropertyTrigger(relation, PropertyNames.Expression),
				leftTrigger, rightTrigger, typechecksTrigger);
		};

		/// <summary>
		/// Builds a query returning target RowIds: target keys are joined to the source's key
		/// groups. Each group carries Max of SN(selection, False), which is true when any row of
		/// the group is selected. SN supplies the fallback for a null selection value. With LEFT
		/// OUTER, unmatched target rows get a null SelectionExpression, and the outer SN(..., True)
		/// then keeps them. With INNER they are dropped.
		/// </summary>
		private static string CreateQueryForRelationTranslation(RelationExpressionTypeChecked relationExpression, bool includeNonMatching, string selectionExpression, DataTable sourceTable, DataTable targetTable)
		{
			var sourceTableName = sourceTable.Name;
			var targetTableName = targetTable.Name;

			List<ColumnExpressionTypeChecked> leftEquiKeys;
			List<ColumnExpressionTypeChecked> rightEquiKeys;
			// The split uses the target table name, so rightEquiKeys are the target side and
			// leftEquiKeys the source side.
			relationExpression.GetExpressionParts(targetTableName, out leftEquiKeys, out rightEquiKeys);

			var keyIndex = 0;

			var creator = new StringBuilder("SELECT CACHED ");
			Utilities.AppendIdentifier(creator, "RowId", "TargetJoinTable");
			Utilities.AppendAlias(creator, "RowId");

			creator.Append(" FROM ((SELECT ");
			creator.Append("_InternalRowIndex()");
			Utilities.AppendAlias(creator, "RowId");

			var targetColumnAliases = new List<string>();

			foreach (ColumnExpressionTypeChecked checkedExpr in rightEquiKeys) {
				creator.Append(", ");
				creator.Append(checkedExpr.Parsed.PrettyPrint());
				// Aliases key0..keyN-1 are used for target keys and keyN..key2N-1 for source keys.
				// Both lists come from the same split, so index i of each list forms one equality
				// pair in the ON clause.
				string alias = "key" + (keyIndex++);
				Utilities.AppendAlias(creator, alias);
				targetColumnAliases.Add(alias);
			}

			creator.Append(" FROM ");
			Utilities.AppendIdentifier(creator, targetTableName);
			creator.Append(')');
			Utilities.AppendAlias(creator, "TargetJoinTable");

			creator.Append(includeNonMatching ? " LEFT OUTER" : " INNER");
			creator.Append(@" JOIN (SELECT Max#Cache#(SN(");

			Utilities.AppendIdentifier(creator, "SelectionExpression", sourceTableName);
			creator.Append(", False))");
			Utilities.AppendAlias(creator, "SelectionExpression");

			//Expressions of the left side must be selected to be usable in the join
			var inner = new StringBuilder("SELECT ");
			inner.Append(selectionExpression);
			Utilities.AppendAlias(inner, "SelectionExpression");

			var joinColumnAliases = new List<string>();
			foreach (ColumnExpressionTypeChecked checkedExpr in leftEquiKeys) {
				var alias = "key" + (keyIndex++);
				joinColumnAliases.Add(alias);
				inner.Append(", ");
				inner.Append(checkedExpr.Parsed.PrettyPrint());
				Utilities.AppendAlias(inner, alias);
				creator.Append(", ");
				Utilities.AppendIdentifier(creator, alias, sourceTableName);
				Utilities.AppendAlias(creator, alias);
			}

			inner.Append(" FROM ");
			Utilities.AppendIdentifier(inner, sourceTableName);

			creator.Append(" FROM (");
			creator.Append(inner);
			creator.Append(") AS ");
			Utilities.AppendIdentifier(creator, sourceTableName);
			creator.Append(" GROUP BY ");

			var first = true;
			foreach (string alias in joinColumnAliases) {
				if (first) {
					first = false;
				}
				else {
					creator.Append(", ");
				}

				Utilities.AppendIdentifier(creator, alias, sourceTableName);
			}

			creator.Append(')');
			Utilities.AppendAlias(creator, "SourceJoinTable");

			creator.Append(" ON ");
			first = true;
			for (int i = 0; i < targetColumnAliases.Count; ++i) {
				if (first) {
					first = false;
				}
				else {
					creator.Append(" AND ");
				}

				Utilities.AppendIdentifier(creator, joinColumnAliases[i], "SourceJoinTable");
				creator.Append('=');
				Utilities.AppendIdentifier(creator, targetColumnAliases[i], "TargetJoinTable");
			}
			creator.Append(')');
			creator.Append(" WHERE SN(");
			Utilities.AppendIdentifier(creator, "SelectionExpression", "SourceJoinTable");
			creator.Append(", True)");

			return creator.ToString();
		}

		private void ForceComputation(bool includeNonMatching, DataTable targetTable, DataTable sourceTable) {
			// This is a throwaway selection of row 0, used only to drive a translation and
			// enumerate its cursor. Running it warms the caches that the CACHED queries and the
			// Max#Cache# aggregates create.
			Selection fakeSelectionOnThis = Selection.CreateFromQuery("_InternalRowIndex()=0", sourceTable, 1);
			Selection selectionOnOtherTable = TranslateSelection(fakeSelectionOnThis, includeNonMatching,
			                                                     targetTable, sourceTable);

			var whereQueryBuilder = new DataRowCursorBuilder(targetTable);
			using (var collection = new DisposableCollection()) {
				whereQueryBuilder.Where(selectionOnOtherTable, targetTable, collection);
				whereQueryBuilder.CreateRowIndex();
				using (DataRowCursor2 cursor = whereQueryBuilder.Build()) {
					// ReSharper disable once UnusedVariable
					foreach (CursorRow row in cursor) {
					}
				}
			}
		}

		private static IEnumerable<IList<DataValue>> CreateAndExecuteQueryForInternalTable(string query, DataTable dataTable, QualifiedTypeCheckContext typeCheckContext, Metadata metadata) {
			var checkedExpression = QueryExpressionParsed.Create(query).CreateTypecheckedExpression(typeCheckContext, dataTable.Name);

			var session = dataTable.Context.GetService<CxxSession>();
			var tracker = new CxxQueryExecutionContext(session);
			using (tracker) {
				var code = checkedExpression.CreateLowLevelQuery(session, metadata, tracker);
				foreach (DataValue[] result in CxxQueryExecutorUtilities.CalculateMultipleRowsMultipleColumns(session, code, tracker)) {
					yield return result;
				}
			}
		}

		/// <summary>
		/// Creates a query on the target table that should be used to translate an expression that
		/// is evaluated on the source table by the given relation. The returned query returns a column
		/// with the alias RowId, which contains the row ids of the target table.
		/// </summary>
		/// <param name="includeNonMatching">If set to true, outer join will be performed. Otherwise inner join is performed.</param>
		/// <param name="selectionExpression">An expression that is evaluated on the source table and can be used in a WHERE clause
		/// or similar.</param>
		/// <param name="sourceTable">The source table, where <paramref name="selectionExpression"/> is evaluated.</param>
		/// <param name="targetTable">The target table, where the query should be executed.</param>
		/// <returns>A query for translating the given expression.</returns>
		[DoNotUseOutsideAssembly]
		internal string CreateQueryForRelationTranslation(bool includeNonMatching, string selectionExpression, DataTable sourceTable, DataTable targetTable) 
		{
			return CreateQueryForRelationTranslation(TypecheckedExpression, includeNonMatching, selectionExpression, sourceTable, targetTable);
		}

		private void UpdateValidity() {
			isValid.Value = IsValidExpression(typecheckedExpression.Value);
		}

		private void BuildNameMappers() {
			BuildNameMappers(parsedExpression.Value);
		}

		private void BuildNameMappers(RelationExpressionParsed expressionHandle) {
			BuildTableMapper(expressionHandle.GetTableNames());
			BuildColumnNameMappers(expressionHandle);
		}

		private void BuildColumnNameMappers() {
			BuildColumnNameMappers(parsedExpression.Value);
		}

		private void BuildColumnNameMappers(RelationExpressionParsed expressionHandle) {
			BuildNameMapper(expressionHandle.GetColumnNames(LeftTableName), leftMapper, LeftTable);
			BuildNameMapper(expressionHandle.GetColumnNames(RightTableName), rightMapper, RightTable);
		}

		private void BuildTableMapper(IEnumerable<string> tableNames) {
			// Every table named in the expression must exist in the data manager. A missing one
			// aborts with ArgumentException, and within a transaction that rolls back the change.
			if (!tableMapper.IsEmpty) {
				tableMapper.Clear();
			}
			var tableStore = Context.GetAncestor<DataManager>();
			foreach (string name in tableNames) {
				DataTable table;
				if (tableStore.Tables.TryGetValue(name, out table)) {
					tableMapper.Add(name, table);
				} else {
					throw new ArgumentException(Elteno.Dxp.Internal.Utilities.Localization.FormatInvariant("Invalid relation, could not find table {0}.", name));
				}
			}
		}

		
		private static void BuildNameMapper(IEnumerable<QualifiedName> usedColumns, NameMapper mapper, DataTable dataTable) {
			if(!mapper.IsEmpty) {
				mapper.Clear();
			}
			mapper.Build(usedColumns, new List<QualifiedName>(), dataTable);
		}


		private bool IsValidExpression(ExpressionOrException<RelationExpressionTypeChecked, ExpressionException> expressionOrException) {
			if (!expressionOrException.IsValid) {
				return false;
			}

			var firstTable = LeftTable;
			var secondTable = RightTable;

			// Check that the expression does not reference any cube measures.
			foreach (QualifiedName columnName in expressionOrException.Expression.ColumnNamesQualified) {
				var table = firstTable.Name.EqualsOrdinal(columnName.TableName) ? firstTable : secondTable;
				DataColumn column;
				if (table.Columns.TryGetValue(columnName.Name, out column) && column.Values.IsCubeMeasure) {
					return false;
				}
			}

			// Validate cube expression.
			if (!ValidateCubeKeyOfUsage(expressionOrException.Expression)) {
				return false;
			}

			return true;
		}

		/// <summary>
		/// For a side whose table aggregates implicitly, every key must be either a plain column or
		/// a KeyOf call, and the two kinds must not be mixed. Sides of tables that do not aggregate
		/// are not checked.
		/// </summary>
		private bool ValidateCubeKeyOfUsage(RelationExpressionTypeChecked relation)
		{
			var leftIsCube = LeftTable.Capabilites.PerformsImplicitAggregation;
			var rightIsCube = RightTable.Capabilites.PerformsImplicitAggregation;
			if (!leftIsCube && !rightIsCube)
			{
				return true;
			}

			List<ColumnExpressionTypeChecked> leftExpressions, rightExpressions;
			relation.GetExpressionParts(RightTableName, out leftExpressions, out rightExpressions);

			Func<List<ColumnExpressionTypeChecked>, bool> checkIfKeyOf = expressions =>
				{
					var seenKeyOf = false;
					var seenColumnName = false;
					foreach (var expression in expressions)
					{
						var keyOf = expression.Parsed.FunctionName.Equals("KeyOf", StringComparison.OrdinalIgnoreCase);
						var isColumn = expression.Parsed.IsSimpleColumn;

						// Mixed usage. Error.
						if (!keyOf && !isColumn)
						{
							return false;
						}

						seenKeyOf |= keyOf;
						seenColumnName |= isColumn;

						// Reject expressions containing both KeyOf and direct column usage, i.e. [A]=[B], KeyOf([A])=KeyOf([B])
						if (seenKeyOf && seenColumnName)
						{
							return false;
						}
					}

					return true;
				};

			// Check the usage expressions of each cube side.
			if ((leftIsCube && !checkIfKeyOf(leftExpressions))
				|| (rightIsCube && !checkIfKeyOf(rightExpressions)))
			{
				return false;
			}

			return true;
		}

		private void InitRuntimeProperties(out RuntimeProperty<RelationExpressionParsed> parsedExpression, out RuntimeProperty<ExpressionOrException<RelationExpressionTypeChecked, ExpressionException>> typecheckedExpression) {

			CreateEventRelay(PropertyNames.LeftTable, LeftTableTrigger, EventRelayMode.PropagateEventsInAffectedViews);
			CreateEventRelay(PropertyNames.RightTable, RightTableTrigger, EventRelayMode.PropagateEventsInAffectedViews);
			CreateEventRelay(PropertyNames.IsValidImpl, TypeCheckedExpressionTrigger, EventRelayMode.PropagateEventsInAffectedViews);

			CreateRuntimeProperty(PropertyNames.TypeCheckedExpression, out typecheckedExpression,
				 TypeCheckedExpressionTrigger, TypeCheckedExpressionCompute);

			CreateRuntimeProperty(PropertyNames.ParsedExpression, out parsedExpression,
				ParsedExpressionTrigger, ParsedExpressionCompute);



		}

		private DataTable LeftTableCompute() {
			string leftName = LeftTableName;
			return tableMapper[leftName];
		}


		private void ResetExpression(DocumentNode changedNode, PropertyName propertyName) {
			if(ParsedExpression.IsValid) {
				string rewrittenExpression =
					parsedExpression.Value.PrettyPrint(
						LeftTableName, leftMapper,
						RightTableName, rightMapper, tableMapper);

                    InternalTransaction(delegate {
                            expression.Value = rewrittenExpression;

                            Set<string> tableNames = ParsedExpression.GetTableNames();
                            if (!tableNames.Contains(LeftTable.Name)
                                || !tableNames.Contains(RightTable.Name)) {
                                throw new ArgumentException("The relation is not valid.");
                            }

                            leftTableName.Value = LeftTable.Name;
                            rightTableName.Value = RightTable.Name;
                            BuildNameMappers();
                        });
            }
        }


		private DataTable RightTableCompute() {
			string rightName = RightTableName;
			return tableMapper[rightName];
		}

		private Selection TranslateSelection(Selection sourceSelection, bool includeNonMatching, DataTable targetTable, DataTable sourceTable) {
			if (!IsValid) {
				throw Elteno.Dxp.Internal.Utilities.ExceptionHelper.InvalidOperation("The relation needs to be valid to use it to translate rows");
			}

			return TranslateSelectionForRelatedTable(sourceSelection, TypecheckedExpression, includeNonMatching, targetTable, sourceTable, tableMapper);
		}



		private static Selection TranslateSelectionForRelatedTable(Selection sourceSelection, RelationExpressionTypeChecked relationExpressionTypechecked, bool includeNonMatching, 
			DataTable targetTable, DataTable sourceTable, TableMapper tableMapper) {
			// If both tables are internal, the translation is done with a single query on the target table.
			// Otherwise, we are selecting all the rows of the targetTable that have keys matching the
			// keys of rows selected by sourceSelection.

			// Check early out conditions
			if (sourceSelection.IsEmpty() && !includeNonMatching) {
				return Selection.CreateEmpty();
			}

			if (sourceSelection.IsFull() && includeNonMatching) {
				return Selection.CreateFull();
			}

			// Generate selection and query
			if (DoAllTablesOriginateFromSameEnvironment(sourceTable, targetTable) && !sourceTable.IsExternal) {
				using (var temp = new DisposableCollection()) {
					var marked = CreateQueryForRelationTranslation(
						relationExpressionTypechecked, includeNonMatching, sourceSelection.GetWhereQuery(sourceTable, temp), sourceTable, targetTable);
					var selection = "_InternalRowIndex() IN ((" + marked + "))";
					if (sourceSelection.IsRowIndexBased()) {
						return Selection.CreateFromIndexSet(QueryExecutionUtilities.CalculateIndexSet(marked, targetTable), targetTable);
					}
					return Selection.CreateFromQuery(selection, targetTable, sourceSelection.SelectionComplexity);
				}
			}

			//Expression is of the form: Expr1(A) = Expr2(B), Expr3(C) = Expr4(D) ...
			string rightTableName;
			string leftTableName;
			var typeCheckContext = CreateTypeCheckContext(targetTable, sourceTable, tableMapper, out leftTableName, out rightTableName);

			// The source table group is added so that columns of the source selection's where
			// query can be type checked.
			typeCheckContext.Add(sourceTable.TableGroup);

			//The right and left hand part of the equations are as above are placed in
			//two lists:
			List<ColumnExpressionTypeChecked> leftEquiKeys;
			List<ColumnExpressionTypeChecked> rightEquiKeys;
			// Parts are split with rightTableName (the source side) as reference. After the swap,
			// leftEquiKeys are source expressions and rightEquiKeys are target expressions.
			relationExpressionTypechecked.GetExpressionParts(rightTableName, out rightEquiKeys, out leftEquiKeys);

			var query = new StringBuilder("SELECT ");
			bool supportsSelectDistinct = sourceTable.Capabilites.SupportsSelectDistinct;
			if (supportsSelectDistinct) {
				query.Append("DISTINCT ");
			}

			bool first = true;
			var uselessAliases = new List<string>();
			foreach (ColumnExpressionTypeChecked checkedExpr in leftEquiKeys) {
				if (first) {
					first = false;
				}
				else {
					query.Append(", ");
				}
				query.Append(checkedExpr.Parsed.PrettyPrint());

				// GUID aliases cannot clash with any column name. The anti-join refers to them by
				// index, so their order must match leftEquiKeys.
				var alias = Guid.NewGuid().ToString();
				uselessAliases.Add(alias);
				Utilities.AppendAlias(query, alias);
			}

			query.AppendFormat(" FROM {0}", ExpressionUtilities.EscapeIdentifier(rightTableName));

			var needAggregation = false;
			// With includeNonMatching, the result is built as "key NOT IN (keys of unselected
			// source rows)". When the selection only reads key columns, negating it gives those
			// keys directly. Otherwise the unselected keys are computed by an anti-join further
			// down, which needs DISTINCT.
			if (includeNonMatching) {
				//If the selection only can be evaluated using columns that are a part of leftEquiKeys, we can evaluate the complement
				if (sourceSelection.CanEvaluateUsingOnlyColumnsFrom(leftEquiKeys) && !sourceSelection.IsRowIndexBased()) {
					sourceSelection = new NotSelection(sourceSelection);
				}
				else {
					//We can't evaluate the complement directly, so select all values that are not selected by the selection
					//Requires that we can perform select distinct
					if (supportsSelectDistinct) {
						needAggregation = true;
					}
					else {
						return Selection.CreateInvalid(SelectionValidity.TooComplex, Selection.CreateEmpty());
					}
				}
			}

			using (var collection = new DisposableCollection()) {

				var metadataBuilder = new MetadataBuilder(sourceTable.Context.GetService<IDataPropertyRegistry>());
				metadataBuilder.Add(sourceTable.TableGroup);

				var wherePredicate = sourceSelection.GetWhereQuery(sourceTable, collection, delegate (QualifiedName name, DataType dataType, CxxColumnId colId, ColumnOrigin origin) {
					typeCheckContext.AddAdditionalColumn(name, dataType.DefaultProperties, origin);
					metadataBuilder.AddAdditionalColumn(name, colId, dataType.DefaultProperties);
				});

				query.Append(" WHERE ");
				query.Append(wherePredicate);

				string keyIncludedCheck;
				if (needAggregation) {
                    StringBuilder leftJoinCondition = new StringBuilder();
                    StringBuilder displayColumns = new StringBuilder();
                    string joinSeparator = string.Empty;
                    string columnsSeparator = string.Empty;
                    StringBuilder notNullConditions = new StringBuilder();
                    for (int i = 0; i < leftEquiKeys.Count; i++) {
                        leftJoinCondition.Append(joinSeparator);
                        joinSeparator = " AND ";
                        var leftEquiKeyExpression = leftEquiKeys[i].Parsed.RenameTable(rightTableName, "LEFTTABLE").PrettyPrint();
                        leftJoinCondition.Append(leftEquiKeyExpression);
                        leftJoinCondition.Append(" = ");
                        Utilities.AppendIdentifier(leftJoinCondition, uselessAliases[i], "RIGHTTABLE");

                        displayColumns.Append(columnsSeparator);
                        columnsSeparator = ", ";
                        displayColumns.Append(leftEquiKeyExpression);
                        string displayAlias = "key" + i;
                        Utilities.AppendAlias(displayColumns, displayAlias);

                        notNullConditions.Append(" AND ");
                        notNullConditions.Append(leftEquiKeyExpression);
                        notNullConditions.Append(" IS NOT NULL");
                    }
                    // This is an anti-join that yields the distinct non-null source keys which no
                    // selected row produces. It is a LEFT OUTER JOIN of the whole table against
                    // the selected-key query, kept where the first joined alias is null. Testing
                    // the first alias is enough, because every joined alias is null together when
                    // there is no match.
                    var outerQueryString =
                        string.Format(CultureInfo.InvariantCulture,
                            "SELECT DISTINCT {0} " +
                            "FROM ([{1}] AS [{2}] LEFT OUTER JOIN ({3}) AS [{4}] ON {5}) " +
                            "WHERE {6} IS NULL",
                            displayColumns, rightTableName, "LEFTTABLE", query, "RIGHTTABLE",
                            leftJoinCondition,
                            ExpressionUtilities.EscapeQualifiedName(uselessAliases[0], "RIGHTTABLE"));
                    // The appended conditions each start with " AND ", so they chain onto the
                    // WHERE clause above. Null keys are excluded here, as on the non-aggregated
                    // path.
                    outerQueryString +=  notNullConditions;
                    keyIncludedCheck = outerQueryString;
                } else {
					var separator = string.IsNullOrEmpty(wherePredicate) ? string.Empty : " AND ";
					foreach (ColumnExpressionTypeChecked checkedExpr in leftEquiKeys) {
						query.Append(separator);
						separator = " AND ";
						query.Append(checkedExpr.Parsed.PrettyPrint());
						query.Append(" IS NOT NULL ");
					}

					// Without DISTINCT support, GROUP BY over the key expressions is used to get
					// unique key tuples instead.
					separator = "GROUP BY ";
					if (!supportsSelectDistinct) {
						foreach (ColumnExpressionTypeChecked checkedExpr in leftEquiKeys) {
							query.Append(separator);
							separator = ", ";
							query.Append(checkedExpr.Parsed.PrettyPrint());
						}
					}

					keyIncludedCheck = query.ToString();
				}

				IEnumerable<IList<DataValue>> queryResults;
				// External sources run the key query remotely under a uniquely named temporary
				// identifier. Internal sources run it in the in-process engine, using the metadata
				// gathered from the where query.
				if (sourceTable.IsExternal) {
					var dataManager = targetTable.Context.GetService<DataManager>();
					var scriptingInfo = string.Format("{0}->{1}", rightTableName, leftTableName);
					var queryLogContext = LogHelper.CreateQueryLogContextFromDocument(
						Elteno.Dxp.Internal.Utilities.Localization.FormatInvariant("Calculating Selection Translation Tuples for {0}", scriptingInfo),
						DataManager.GetDocumentPath(dataManager));

					var sanitizedGuid = Guid.NewGuid().ToString();
					var tableName = "__SelectionTranslationValues__" + sanitizedGuid;

					queryResults =
						ExternalQueryExecutionUtilities.CreateAndExecuteQueryForExternalTable(
							ExpressionUtilities.EscapeIdentifier(tableName),
							keyIncludedCheck, sourceTable, dataManager, typeCheckContext, queryLogContext);
				}
				else {
					queryResults = CreateAndExecuteQueryForInternalTable(keyIncludedCheck, sourceTable, typeCheckContext, metadataBuilder.Build());
				}
				
				var query2 = new StringBuilder();

				query2.Append('{');
				string separator2 = string.Empty;

				int totalSelectionComplexity;
				// The limit counts values, not tuples: each matching tuple adds its width, so
				// three two-column key tuples cost 6. External targets with multi-column keys use
				// the where-clause limit, because the result is a tuple IN list; all other cases
				// use the IN-query limit.
				int markingWhereClauseLimit = ((rightEquiKeys.Count > 1) && targetTable.IsExternal)
					? targetTable.Capabilites.MarkingWhereClauseLimit
					: targetTable.Capabilites.MarkingInQueryLimit;
				var supportsKeyMethod = targetTable.Capabilites.SupportsKeyMethod;
				var needValueListing = supportsKeyMethod;
				var keyColumns = new List<DistinctKeys>();
				var hasKeyOfExpression = false;

				foreach (ColumnExpressionTypeChecked checkedExpr in rightEquiKeys) {
					query2.Append(separator2);
					separator2 = ", ";

					// With key-method support, simple columns are compared through the target's
					// key expression, using the column's distinct-key snapshot. KeyOf expressions
					// are used as written. Any other expression, or a plain column that comes
					// after a KeyOf, returns null (no translation). This is consistent with
					// ValidateCubeKeyOfUsage, which rejects mixed sides.
					if (supportsKeyMethod) {
						if (!checkedExpr.Parsed.IsSimpleColumn) {
							if (checkedExpr.Parsed.SimpleMethod.Equals("KeyOf", StringComparison.OrdinalIgnoreCase)) {
								// This is a system defined expression that we should just use directly.
								query2.Append(checkedExpr.Parsed.PrettyPrint());
								hasKeyOfExpression = true;
								// KeyOf values are compared directly, so the results go through
								// TryBuildValueTuples and not through the key-to-value remapping.
								needValueListing = false; // KeyOf differs from direct key comparison.
								continue;
							}
							return null;
						}

						if (hasKeyOfExpression) {
							return null;
						}

						var colName = checkedExpr.Parsed.FirstColumnNameQualified;
						// The column is looked up by name only. The key expression is built from
						// the qualified name.
						var column = targetTable.Columns[colName.Name].Values;
						keyColumns.Add(column.DistinctKeysSnapshot);
						query2.Append(targetTable.GetKeyExpression(colName));
					}
					else {
						query2.Append(checkedExpr.Parsed.PrettyPrint());
					}
				}

				query2.Append("} ");
				if (includeNonMatching) {
					query2.Append("NOT ");
				}
				query2.Append("IN (");

				if (needValueListing) {
					if (!TryBuildKeyOfTuples(queryResults, keyColumns, markingWhereClauseLimit, query2, out totalSelectionComplexity, out separator2)) {
						return Selection.CreateInvalid(SelectionValidity.TooComplex, Selection.CreateEmpty());
					}
				}
				else {
					if (!TryBuildValueTuples(queryResults, markingWhereClauseLimit, query2, out totalSelectionComplexity, out separator2)) {
						return Selection.CreateInvalid(SelectionValidity.TooComplex, Selection.CreateEmpty());
					}
				}

				// An empty separator means no tuple was appended, so no source key survived the
				// null filter. With includeNonMatching the NOT IN would exclude nothing, giving a
				// full selection; without it nothing matches, giving an empty one.
				if (string.IsNullOrEmpty(separator2)) {
					// This case applies where there are no matches given the selection that we are dealing with.
					if (includeNonMatching) {
						return Selection.CreateFull();
					}
					else {
						return Selection.CreateEmpty();
					}
				}

				query2.Append(')');

				return Selection.CreateFromQuery(query2.ToString(), targetTable, totalSelectionComplexity);
			}
		}

		/// <summary>
		/// Builds where query expression based on the list of known value list tuples. To be used when translating selection on the source
		/// data table.
		/// </summary>
		/// <param name="otherRelationKeyResults">Results querying keys on the source data table.</param>
		/// <param name="markingWhereClauseLimit">Allowed complexity of the new selection.</param>
		/// <param name="targetQuery">Target query string builder. All data tuples will be added at the end of this string builder.</param>
		/// <param name="selectionComplexity">Created query selection complexity.</param>
		/// <param name="separator">Separator to be used if more queries are appended to target query.</param>
		/// <returns>True if query has been successfully built, False if complexity is too high (maximum complexity is specified via markingWhereClauseLimit parameter).</returns>
		[DoNotUseOutsideAssembly]
		internal static bool TryBuildValueTuples(IEnumerable<IList<DataValue>> otherRelationKeyResults, int markingWhereClauseLimit,
			StringBuilder targetQuery, out int selectionComplexity, out string separator) {
			selectionComplexity = 0;
			separator = string.Empty;
			foreach (IList<DataValue> values in otherRelationKeyResults) {
				var sb = new StringBuilder();
				string separator2 = string.Empty;
				bool allNonNull = true;

				foreach (DataValue value in values) {
					sb.Append(separator2);
					separator2 = ", ";

					DataType type = value.DataType;

					// A tuple that has any null value is skipped as a whole, because a null key
					// can never equal anything in the IN list.
					if (value.ValidValue != null) {
						sb.Append(type.Accept(new FormatConstantVisitor(value.ValidValue)));
					}
					else {
						allNonNull = false;
						break;
					}
				}

				if (allNonNull) {
					selectionComplexity += values.Count;
					// The check uses >=, so reaching the limit exactly already counts as too
					// complex. The tuple that hits the limit is never appended.
					if (selectionComplexity >= markingWhereClauseLimit) {
						return false;
					}
					targetQuery.Append(separator);
					separator = ", ";
					targetQuery.Append('{');
					targetQuery.Append(sb);
					targetQuery.Append('}');
				}
			}

			return true;
		}

		/// <summary>
		/// Builds where query expression based on the list of known value list tuples. To be used in translating selection on the source
		/// data table. This method also needs to know key columns to be able to build the query.
		/// </summary>
		/// <param name="otherRelationKeyResults">Results querying keys on the source data table.</param>
		/// <param name="targetColumns">Key columns on the target data table.</param>
		/// <param name="markingWhereClauseLimit">Allowed complexity of the new selection.</param>
		/// <param name="targetQuery">Target query string builder. All data tuples will be added at the end of this string builder.</param>
		/// <param name="selectionComplexity">Created query selection complexity.</param>
		/// <param name="separator">Separator to be used if more queries are appended to target query.</param>
		/// <returns>True if query has been successfully built, False if complexity is too high (maximum complexity is specified via markingWhereClauseLimit parameter).</returns>
		[DoNotUseOutsideAssembly]
		internal static bool TryBuildKeyOfTuples(IEnumerable<IList<DataValue>> otherRelationKeyResults, List<DistinctKeys> targetColumns,
			int markingWhereClauseLimit, StringBuilder targetQuery, out int selectionComplexity, out string separator) {
			selectionComplexity = 0;
			separator = string.Empty;

			// relatedValues holds, for each key position, the set of distinct source values seen.
			// These sets are used to fetch the matching target keys once per column instead of
			// once per tuple. This indexing assumes each result row has no more values than
			// targetColumns.
			List<HashSet<object>> relatedValues = new List<HashSet<object>>();
			for (int i = 0; i < targetColumns.Count; i++) {
				relatedValues.Add(new HashSet<object>());
			}
			List<List<object>> distinctKeyKeys = new List<List<object>>();

			foreach (IList<DataValue> values in otherRelationKeyResults) {
				int counter = 0;
				List<object> objects = new List<object>(values.Count);
				bool allNonNull = true;
				foreach (DataValue value in values) {
					var validValue = value.ValidValue;
					if (validValue == null) {
						allNonNull = false;
						break;
					}
					objects.Add(validValue);
					relatedValues[counter].Add(validValue);
					counter++;
				}

				if (allNonNull) {
					distinctKeyKeys.Add(objects);
				}
			}

			List<Dictionary<object, List<object>>> targetIndexLists = new List<Dictionary<object, List<object>>>();
			for (int columnIndex = 0; columnIndex < targetColumns.Count; columnIndex++) {
				var relatedKeyValues = relatedValues[columnIndex];
				DistinctKeys sortedColumn = targetColumns[columnIndex];

				var data = new Dictionary<object, List<object>>();
				targetIndexLists.Add(data);

				// Pairs map a target key (Key) to the source value (Value). They are inverted here
				// into value -> list of keys, because one value can correspond to several keys.
				foreach (KeyValuePair<object, object> pair in sortedColumn.GetKeyValuePairsForValues(relatedKeyValues)) {

					List<object> ids;
					if (!data.TryGetValue(pair.Value, out ids)) {
						ids = new List<object>();
						data[pair.Value] = ids;
					}

					ids.Add(pair.Key);
				}
			}

			// A key tuple is dropped when any of its values has no entry among the target keys.
			// Otherwise each position can map to several target keys, and every combination is
			// emitted. For example, 2 keys in the first position and 3 in the second give 6
			// candidates, costing 6 times the tuple width.
			foreach (List<object> keyKeys in distinctKeyKeys) {
				var targetIndices = new List<List<object>>();
				var counter = 0;
				var allNonNull = true;
				foreach (object keyKey in keyKeys) {
					List<object> output;
					if (!targetIndexLists[counter].TryGetValue(keyKey, out output) || output.Count == 0) {
						allNonNull = false;
						break;
					}
					else {
						targetIndices.Add(output);
					}

					counter++;
				}

				if (allNonNull) {
					var candidates = new List<IList<object>>(targetIndices.CartesianProduct());
					// The whole Cartesian product is charged before anything is appended, so a
					// tuple that goes over the limit leaves no partial output behind.
					selectionComplexity += candidates.Count * keyKeys.Count;
					if (selectionComplexity >= markingWhereClauseLimit) {
						return false;
					}

					foreach (IList<object> tuple in candidates) {
						counter = 0;
						var stringBuilder = new StringBuilder();
						var propagatorSeparator = string.Empty;
						foreach (object o in tuple) {
							stringBuilder.Append(propagatorSeparator);
							propagatorSeparator = ", ";

							DataType type = targetColumns[counter].KeyDataType;
							stringBuilder.Append(type.Accept(new FormatConstantVisitor(o)));
							counter++;
						}

						targetQuery.Append(separator);
						separator = ", ";
						targetQuery.Append('{');
						targetQuery.Append(stringBuilder);
						targetQuery.Append('}');
					}
				}
			}

			return true;
		}

		/// <summary>
		/// "Same environment" here only means that none of the tables is external.
		/// </summary>
		private static bool DoAllTablesOriginateFromSameEnvironment(params DataTable[] dataTables) {
			return dataTables.All(dataTable => !dataTable.IsExternal);
		}
	}
}
