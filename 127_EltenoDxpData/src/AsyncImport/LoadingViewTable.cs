/*
 * Presents a LoadingView's metadata view as an IDataTable. The constructor indexes the columns of
 * metaView once. Name lookups go through nameMap to an index, and index lookups return the
 * matching cached column wrapper. CreatePreviewTable is the only member that reads rows: it asks
 * the loading view for a limited number of rows and wraps that view in a PreviewTable with its own
 * type-check context, metadata and view handle. Column-name validation is checked against the same
 * name map.
 */
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Transformations;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.AsyncImport {
	internal sealed class LoadingViewTable : IDataTable {
		private readonly LoadingView loadingView;
		private readonly GlobalMethodRegistry globalMethodRegistry;
		private readonly IDataPropertyRegistry propertyRegistry;
		private readonly IMethodRegistry methodRegistry;
		private readonly CxxSession session;

		private readonly CxxViewResult metaView;
		/// <summary>
		/// Maps a column name to its position in metaView.Columns. The constructor fills this map
		/// and cachedDataColumns in one loop, so their indices match.
		/// </summary>
		private readonly Dictionary<string, int> nameMap;

		private readonly ImmutableList<CachedDataColumn> cachedDataColumns;
		private readonly PromptService promptService;

		public LoadingViewTable(LoadingView loadingView, CxxViewResult metaView, GlobalMethodRegistry globalMethodRegistry, IDataPropertyRegistry propertyRegistry, IMethodRegistry methodRegistry, CxxSession session, PromptService promptService) {
			this.loadingView = loadingView;
			this.globalMethodRegistry = globalMethodRegistry;
			this.propertyRegistry = propertyRegistry;
			this.methodRegistry = methodRegistry;
			this.session = session;
			this.promptService = promptService;
			this.metaView = metaView;
			nameMap = new Dictionary<string, int>();
			var cachedColumnsBuilder = new ImmutableListBuilder<CachedDataColumn>();
			for (int i = 0; i < this.metaView.Columns.Count; i++) {
				CxxDataColumn column = this.metaView.Columns[i];
				// Dictionary.Add throws ArgumentException on a repeated key, so a meta view with
				// two columns of the same name cannot be wrapped.
				nameMap.Add(column.Properties.Name, i);
				cachedColumnsBuilder.Add(new CachedDataColumn(column));
			}
			cachedDataColumns = cachedColumnsBuilder.Build();
		}

		public string Name {
			get { return metaView.View.ViewName; }
		}

		public int ColumnCount {
			get { return metaView.Columns.Count; }
		}

		public IMethodRegistry MethodRegistry {
			get { return methodRegistry; }
		}

		public GlobalMethodRegistry GlobalMethodRegistry {
			get { return globalMethodRegistry; }
		}

		public IDataPropertyRegistry PropertyRegistry {
			get { return propertyRegistry; }
		}

		public bool SupportsUnaggregatedQueries {
			get { return true; }
		}

		public CxxSession CxxSession {
			get { return session; }
		}

		public IDataColumn this[string name] {
			// An unknown name throws KeyNotFoundException. TryGetColumn and Contains are the
			// non-throwing checks.
			get { return this[nameMap[name]]; }
		}

		public IDataColumn this[int index] {
			get { return cachedDataColumns[index]; }
		}

		public bool Contains(string name) {
			return nameMap.ContainsKey(name);
		}

		public IEnumerable<IDataColumn> FindAll(string searchString) {
			var result = new List<IDataColumn>();

			foreach (var c in SearchableCollection.FindAll<CxxDataColumn>(searchString, metaView.Columns)) {
				// Each match is mapped back through the name indexer, so callers get the cached
				// wrappers rather than the raw columns.
				result.Add(this[c.Properties.Name]);
			}

			return result;
		}

		public PreviewTable CreatePreviewTable(int requestedRowCountHint) {
			// The request limits itself to the hinted row count and allows arbitrary row values.
			// For example, a hint of 50 asks for at least 50 rows. The returned view is cloned and
			// used for everything below; metaView is not used here.
			var view = AsyncExecutor.Execute(promptService, (t) => loadingView.GetAtLeastFirstNRowsView(t, (ulong)requestedRowCountHint, LoadingViewRequestOptions.LimitToRequestedRowCount | LoadingViewRequestOptions.AllowArbitraryRowValues)).CloneUnderlyingView();
			var tableMetadataMap = new Dictionary<string, TableMetadata>();
			var columnProperties = new List<IDataPropertiesAccessor>();
			foreach (var c in view.Columns) {
				columnProperties.Add(c.Properties);
			}

			// One snapshot feeds both the type-check context and the metadata builder, so they see
			// the same properties.
			var dataPropertyRegistry = propertyRegistry.CreateSnapshotSafe();

			var context = new QualifiedTypeCheckContext(globalMethodRegistry, dataPropertyRegistry, session);
			context.Add(view.View, Name);

			// The metadata is keyed by the same Name that was registered with the context, so the
			// cursor builder resolves the view under one name.
			tableMetadataMap.Add(Name, new TableMetadata(dataPropertyRegistry, view.ResultProperties, view.View.ViewId, columnProperties, view.View.ColumnIds));

			var metadataBuilder = new MetadataBuilder(dataPropertyRegistry, tableMetadataMap);
			var rowCursorBuilderContext = new DataRowCursorBuilderContext(context, Name, metadataBuilder);

			var handles = new DisposableCollection();
			// The handle for the cloned view is handed to the PreviewTable together with the
			// cursor context.
			handles.Add(new ViewHandle(view.View, session, globalMethodRegistry));

			var table = new PreviewTable(rowCursorBuilderContext, handles);
			return table;
		}

		public bool TryGetColumn(string name, out IDataColumn column) {
			if (!nameMap.TryGetValue(name, out int index)) {
				column = null;
				return false;
			}

			column = this[index];
			return true;
		}

		/// <summary>
		/// Rejects null or blank names, names longer than NameString.MaxLength, and names with
		/// leading or trailing whitespace. For example, " Sales" fails because trimming changes it.
		/// </summary>
		public bool IsValidColumnName(string name) {
			if (string.IsNullOrWhiteSpace(name) ||
				name.Length > NameString.MaxLength ||
				name.Trim() != name) {
				return false;
			}

			// nameMap uses the default case-sensitive comparer. This set compares ignoring case in
			// the current culture, so "sales" is rejected when "Sales" already exists.
			var existingColumnNames = new HashSet<string>(System.StringComparer.CurrentCultureIgnoreCase);
			existingColumnNames.AddRange(nameMap.Keys);
			return !existingColumnNames.Contains(name);
		}
	}
}
