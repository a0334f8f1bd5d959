using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.Preprocessing;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Internal.Search;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Forms.Properties;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Elteno.Dxp.Framework.Preferences;

namespace Elteno.Dxp.Forms.Data.Ncfe
{
	/// <summary>
	/// Base class for different kinds of expression editors. Contains all basic information for providing an expression editor. 
	/// </summary>
	internal abstract class ExpressionBase
	{
		#region private fields

		private bool editMode = false;

		private string resultName = string.Empty;
		private string renamedResultName;
		private readonly string resultNameLabel;
		private string expression = string.Empty;
		private string sampleValue = string.Empty;
		private IDataTable sourceTable;
		private HashSet<string> columnNames;
		private IDataFormatter previousFormatter;
		private DataType previousDataType;
		private bool allowChangeDataTable = true;
		private MethodSections methodSections;

		private bool allowEmptyExpression;
		private QualifiedTypeCheckContext typeCheckContext;

		#endregion private fields

		#region protected internal

		/// <summary>
		/// Initializes a new instance of the ExpressionBase class. Protected internal since building editors should derive from this class and thus have the possibility to create derived instances.
		/// </summary>
		/// <param name="sourceTable">The table the expression is based on</param>
		/// <param name="allowChangeDataTable">Sets if it should be possible to change the data table the expression is based on. In some editors like The RenameColumn editor it should not be possible to change it.</param>
		/// <param name="resultNameLabel">The text to use as column name label.</param>
		/// <exception cref="ArgumentNullException">If the source table is <code>null</code>.</exception>
		protected internal ExpressionBase(IDataTable sourceTable, bool allowChangeDataTable, string resultNameLabel)
		{
			Internal.Utilities.Robustness.ValidateArgumentNotNull("sourceTable", sourceTable);
			Internal.Utilities.Robustness.ValidateArgumentNotNull("resultNameLabel", resultNameLabel);

			this.sourceTable = sourceTable;
			// The column names are taken once, here and whenever SourceTable changes. Columns
			// added to the table later do not show up until then.
			columnNames = GetAllColumnNames();
			this.allowChangeDataTable = allowChangeDataTable;
			AllowColumnName = true;
			UseQualifiedColumnNames = false;
			this.resultNameLabel = resultNameLabel;
		}

		#endregion protected internal

		/// <summary>
		/// Puts the editor in edit mode for an existing result.
		/// </summary>
		/// <param name="resultName">The result name if the editor is to be updated.</param>
		/// <param name="previousDataType">The data type of the existing result.</param>
		/// <param name="previousFormatter">The formatter of the existing result.</param>
		public void SetEditMode(string resultName, DataType previousDataType, IDataFormatter previousFormatter)
		{
			// Edit mode is never cleared. Once it is set, RenamedResultName can be assigned and
			// Validate treats a missing rename as "keep the name".
			editMode = true;
			this.resultName = resultName;
			this.previousDataType = previousDataType;
			this.previousFormatter = previousFormatter;
		}

		/// <summary>
		/// Event raised when the Sample Value of the expression was changed.
		/// </summary>
		public event EventHandler SampleValueChanged;

		/// <summary>
		/// The sample value is the part of the sample that has been provided (not the part of the sample the user has entered manually).
		/// The text might not be what is used as the sample value. For example the editor may need to add special characters or omit some characters.
		/// </summary>
		public string SampleValue
		{
			get { return sampleValue; }
			set
			{
				Internal.Utilities.Robustness.ValidateArgumentNotNull("value", value);
				sampleValue = value;
				//Raise event
				if (SampleValueChanged != null)
				{
					SampleValueChanged(this, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// DatePartFormattingEnabled is <code>true</code> if the editor should add extended formattings to an expression to append specific date parts to a date-time column.
		/// </summary>
		public virtual bool DatePartFormattingEnabled
		{
			get { return false; }
		}

		/// <summary>
		/// Flag indicating if the editor should allow preprocessor syntax in the expressions or if the editor should only allow basic editor like syntax.
		/// An editor like the 'rename column' dialog should not allow preprocessor syntax.
		/// </summary>
		public virtual bool AllowsPreProcessorSyntax
		{
			get { return true; }
		}

		/// <summary>
		/// ShowColumnProperties is <code>true</code> if the UI for editing column properties should be visible.
		/// <para><value>True</value> is the default value.</para>
		/// </summary>
		public virtual bool ShowColumnProperties
		{
			get { return true; }
		}

		/// <summary>
		/// ShowTableProperties is <code>true</code> if the UI for editing table properties should be visible.
		/// <para><value>True</value> is the default value.</para>
		/// </summary>
		public virtual bool ShowTableProperties
		{
			get { return true; }
		}

		/// <summary>
		/// ShowDocumentProperties is <code>true</code> if the UI for editing document properties should be visible.
		/// </summary>
		public virtual bool ShowDocumentProperties
		{
			get { return true; }
		}

		/// <summary>
		/// A HashSet containing available columns in the source table.
		/// </summary>
		public HashSet<string> AvailableColumns
		{
			get { return columnNames; }
		}

		/// <summary>
		/// Returns the table that is used when creating the expression.
		/// </summary>
		public IDataTable SourceTable
		{
			get { return sourceTable; }
			set
			{
				Internal.Utilities.Robustness.ValidateArgumentNotNull("value", value);
				if (sourceTable == value)
					return;

				if (!AllowChangeDataTable)
				{
					throw new InvalidOperationException("It is not allowed to change the data table.");
				}

				sourceTable = value;

				// Set current as available
				columnNames = GetAllColumnNames();
				typeCheckContext = null;
				methodSections = null;
			}
		}

		/// <summary>
		/// The data type of the source column expression. This property will only have a value in edit mode.
		/// </summary>
		public DataType PreviousDataType
		{
			get { return previousDataType; }
		}

		/// <summary>
		/// The formatter of the source column expression. This property will only have a value in edit mode.
		/// </summary>
		public IDataFormatter PreviousFormatter
		{
			get { return previousFormatter; }
		}

		/// <summary>
		/// Is it allowed to change the data table providing data?
		/// <para><value>True</value> is default</para>
		/// </summary>
		public bool AllowChangeDataTable
		{
			get { return allowChangeDataTable; }
			set { allowChangeDataTable = value; }
		}

		/// <summary>
		/// Gets or sets whether a column name is required or not.
		/// </summary>
		public bool AllowColumnName { get; set; }

		/// <summary>
		/// Gets or sets if the expression should be on the form [BaseDataTable].[ColumnName] or [ColumnName]
		/// </summary>
		public bool UseQualifiedColumnNames { get; set; }
		/// <summary>
		/// Triggers when the expression is changed. Will be triggered on each key input from the user.
		/// </summary>
		public event EventHandler ExpressionChanged;

		/// <summary>
		/// The expression entered by the user.
		/// </summary>
		public string Expression
		{
			get { return expression; }
			set
			{
				// value.Length may == 0
				Internal.Utilities.Robustness.ValidateArgumentNotNull("value", value);
				// OnExpressionChanged runs before the event, so a subclass can update its state
				// before subscribers read it.
				expression = value;
				OnExpressionChanged();
				if (ExpressionChanged != null)
				{
					ExpressionChanged(this, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Gets all the method sections that make up the editor, includes binned etc
		/// </summary>
		protected MethodSections AllMethodSections
		{
			get
			{
				if (methodSections == null)
				{
					methodSections = GetMethodSections();
				}
				return methodSections;
			}
		}

		/// <summary>
		/// Returns the expression editor's specified font in System.Drawing.Font.
		/// </summary>
		/// <param name="prefManager">The preference manager.</param>
		public Font GetExpressionFont(PreferenceManager prefManager)
		{
			return prefManager.GetPreference<ExpressionPreferences>().FontInfo.ToCachedFont().ConvertToSystemDrawing();
		}

		/// <summary>
		/// Expression format for converting a list valued property to a value, where {0} is replaced by the property name.
		/// </summary>
		public virtual string ListValuedPropertyFormatting
		{
			// The {0} placeholder is filled with string.Format, so any literal brace added to this
			// text must be doubled.
			get { return "$map(\"sum([{0}])\", \",\")"; }
		}

		/// <summary>
		/// Gets a flag determining if property editing is available
		/// </summary>
		public virtual bool AllowPropertyEditing
		{
			get { return true; }
		}

		/// <summary>
		/// Create a preprocessor context for the expression editor.
		/// </summary>
		/// <returns>The created context</returns>
		/// <remarks>Override this to add custom base tables or data functions</remarks>
		public virtual PreprocessorContext CreatePreprocessorContext()
		{
			return PreprocessorContext.FromTable(SourceTable);
		}

		#region protected virtual

		/// <summary>
		/// Perform operations needed when the expression changes.
		/// </summary>
		protected virtual void OnExpressionChanged()
		{
		}

		#endregion protected virtual

		#region Public methods from dialog

		/// <summary>
		/// Get the available method sections.
		/// </summary>
		public IList<string> Sections
		{
			get { return AllMethodSections.Sections; }
		}

		/// <summary>
		/// Gets all possible methods that fit the search expression.
		/// </summary>
		/// <param name="sectionName">The method section.</param>
		/// <param name="searchExpression">The search expression.</param>
		/// <returns>Returns a list of all methods in the selected method section that was specified is fit the search expression.</returns>
		public IList<string> GetMethods(string sectionName, string searchExpression)
		{
			string fixedSearchExpression = ExpressionParser.FixColumnSearchExpression(searchExpression);
			SearchExpression expression = null;
			try
			{
				expression = ExpressionParser.ParseColumnSearchExpression(fixedSearchExpression);
			}
			catch (ExpressionException)
			{ }

			// A search text that cannot be parsed counts as no search at all, so the section shows
			// its full method list and no parse error reaches the user.
			bool searchExpressionIsEmpty = string.IsNullOrEmpty(searchExpression) || expression == null;

			List<string> methodNames = new List<string>();
			//Use description for search instead of method name.
			IList<SearchableMethod> allMethodsAvailable = new List<SearchableMethod>();

			// When the source table is a DataTable, methods its own registry does not hold are
			// hidden. Other table types show every method in the section.
			Predicate<IPublicMethod> predicate = obj => true;
			DataTable mutableDataTable = sourceTable as DataTable;
			if (mutableDataTable != null)
			{
				predicate = method => mutableDataTable.Capabilites.MethodRegistry.HasMethod(method.Name);
			}

			// Throws KeyNotFoundException if sectionName is not one of the names in Sections.
			foreach (IPublicMethod method in AllMethodSections.SectionsDictionary[sectionName])
			{
				if (!predicate(method))
				{
					continue;
				}
				if (searchExpressionIsEmpty)
				{
					methodNames.Add(method.Name);
				}
				else
				{
					allMethodsAvailable.Add(new SearchableMethod(method, false));
				}
			}

			if (searchExpressionIsEmpty)
			{
				return methodNames;
			}

			//We show the search of all sections containing the method name first.
			Set<string> foundMethods = new Set<string>();//I need this since having a method in multiple sections will cause duplicates.
			foreach (SearchableMethod method in SearchableCollection.FindAll(expression, allMethodsAvailable))
			{
				methodNames.Add(method.Method.Name);
				foundMethods.Add(method.Method.Name);
			}

			//Search all sections sections with the description now. Don't include methods that was already used for search of method name.
			allMethodsAvailable = new List<SearchableMethod>();
			foreach (IPublicMethod method in AllMethodSections.SectionsDictionary[sectionName])
			{
				if (predicate(method) && !foundMethods.Contains(method.Name))
				{
					allMethodsAvailable.Add(new SearchableMethod(method, true));
				}
			}

			foreach (SearchableMethod method in SearchableCollection.FindAll(expression, allMethodsAvailable))
			{
				methodNames.Add(method.Method.Name);
			}

			return methodNames;
		}

		/// <summary>
		/// Get a description for a specific method
		/// </summary>
		/// <param name="sectionName">Section name</param>
		/// <param name="methodName">Method name</param>
		/// <returns>Method description</returns>
		public string GetDescription(string sectionName, string methodName)
		{
			foreach (IPublicMethod method in AllMethodSections.SectionsDictionary[sectionName])
			{
				if (method.Name.Equals(methodName))
				{
					return method.Description;
				}
			}
			return string.Empty;
		}

		/// <summary>
		/// Get a specific method
		/// </summary>
		/// <param name="sectionName">Section name</param>
		/// <param name="methodName">Method name</param>
		/// <returns>The Method</returns>
		public IPublicMethod GetMethod(string sectionName, string methodName)
		{
			foreach (IPublicMethod method in AllMethodSections.SectionsDictionary[sectionName])
			{
				if (method.Name.Equals(methodName))
				{
					return method;
				}
			}
			return null;
		}

		/// <summary>
		/// EditMode is true if the user is editing an existing column
		/// </summary>
		public bool EditMode
		{
			get { return editMode; }
		}

		/// <summary>
		/// The text to use as column name label.
		/// </summary>
		public string ResultNameLabel
		{
			get { return resultNameLabel; }
		}

		/// <summary>
		/// The name of the result column.
		/// </summary>
		public string ResultName
		{
			get { return resultName; }
			set
			{
				// value.Length may == 0
				Internal.Utilities.Robustness.ValidateArgumentNotNull("value", value);
				resultName = value;
			}
		}

		/// <summary>
		/// If EditMode, RenamedResultName is the new name of the column.
		/// </summary>
		public string RenamedResultName
		{
			get { return renamedResultName; }
			set
			{
				if (!EditMode)
				{
					// Renaming only makes sense for an existing column, so this is rejected
					// outside edit mode.
					throw new InvalidOperationException(Internal.Utilities.Localization.FormatInvariant("Invalid operation when '{0}' is not in edit mode.", typeof(ExpressionBase).Name));
				}
				Internal.Utilities.Robustness.ValidateArgumentNotNull("value", value);
				renamedResultName = value;
			}
		}

		/// <summary>
		/// Set if an empty expression is allowed or not.  Empty expressions make the column blank.
		/// </summary>
		public bool AllowEmptyExpression
		{
			get { return allowEmptyExpression; }
			set
			{
				allowEmptyExpression = value;
			}
		}

		/// <summary>
		/// If not set, the type checker will be created from SourceTable.
		/// </summary>
		public QualifiedTypeCheckContext TypeCheckContext
		{
			get
			{
				if (typeCheckContext != null)
				{
					return typeCheckContext;
				}

				// The context is built lazily and only for a DataTable. For other table types this
				// returns null unless a context was set from outside.
				var table = sourceTable as DataTable;
				if (table != null)
				{
					typeCheckContext = new QualifiedTypeCheckContext(table, null);
					return typeCheckContext;
				}

				return typeCheckContext;
			}
			set
			{
				typeCheckContext = value;
			}
		}

		/// <summary>
		/// Create a new column definition from the state of the dialog. This will raise an exception if the dialog
		/// state is not set up to create a valid column.
		/// </summary>
		public void Commit()
		{
			// Validate runs first so Execute never sees a bad column name. Validate reports a
			// problem by throwing, which stops Execute from running.
			Validate();
			Execute();
		}

		/// <summary>
		/// Check if the new result name is ok
		/// </summary>
		public virtual bool IsValidResultName(string testName)
		{
			Internal.Utilities.Robustness.ValidateArgumentNotNull("testName", testName);

			if (!NameString.IsValidName(testName))
			{
				return false;
			}

			// The table makes the final decision, for example it can refuse a name that another
			// column already uses.
			return SourceTable.IsValidColumnName(testName);
		}

		/// <summary>
		/// Returns the names of all columns in the source table.
		/// </summary>
		private HashSet<string> GetAllColumnNames()
		{
			return new HashSet<string>(sourceTable.FindAll("*").Select(column => column.Properties.Name));
		}

		/// <summary>
		/// When binning graph etc should remove aggregations.
		/// </summary>
		protected virtual bool ShouldRemoveAggregations
		{
			get { return false; }
		}

		/// <summary>
		/// Returns the sections and the method in the sections.
		/// </summary>
		protected virtual MethodSections GetMethodSections()
		{
			MethodSections sections = new MethodSections();

			// Methods are filtered first and then reduced to one per name, so the filter decides
			// which of several methods with the same name can survive.
			foreach (IPublicMethod method in RemoveDuplicates(SourceTable.MethodRegistry.GetPublicMethods().Where(FilterPredicate)).Values)
			{
				sections.AddSection(method.Section);
				sections.AddMethod(method.Section, method);
			}

			sections.Sort();
			return sections;
		}

		/// <summary>
		/// Removes methods with duplicate names, keeping the last occurring method based on method iteration ordering.
		/// </summary>
		protected static Dictionary<string, IPublicMethod> RemoveDuplicates(IEnumerable<IPublicMethod> allPublicMethods)
		{
			Dictionary<string, IPublicMethod> allPublicMethodsDictionary = new Dictionary<string, IPublicMethod>();

			foreach (IPublicMethod method in allPublicMethods)
			{
				// Assigning by key overwrites, so the last method with a given name wins. For
				// example, with methods A1, B and A2, where A1 and A2 share a name, the result is
				// A2 and B.
				allPublicMethodsDictionary[method.Name] = method;
			}

			return allPublicMethodsDictionary;
		}

		/// <summary>
		/// A predicate which can be used to filter some methods
		/// </summary>
		public virtual bool FilterPredicate(IPublicMethod method)
		{
			// Binning editors leave aggregation methods out of the list.
			if (ShouldRemoveAggregations && method.MethodCategory == DataMethodCategory.AggregationMethod)
			{
				return false;
			}

			var dataTable = sourceTable as DataTable;
			if (dataTable != null && dataTable.IsExternal && method.Section == DataAdapterMethodSections.BinningFunctions)
			{
				// Remove binning methods
				return false;
			}

			// Preprocessor methods show only in editors that accept preprocessor syntax.
			return AllowsPreProcessorSyntax || !method.IsPreprocessorMethod();
		}

		/// <summary>
		/// Validate the editor. Should throw an exception in case of validation error.
		/// </summary>
		protected virtual void Validate()
		{
			// In edit mode with no rename, the existing name is kept, so there is nothing to
			// check.
			if (EditMode && RenamedResultName == null)
				return;

			string columnName = ResultName;

			if (RenamedResultName != null)
			{
				columnName = RenamedResultName;
				// A rename that only changes case is allowed without checking. The old name
				// already exists in the table, so the table check would reject it.
				if (columnName.ToUpper(Internal.Utilities.Localization.CurrentUICulture) == ResultName.ToUpper(Internal.Utilities.Localization.CurrentUICulture))
					return;
			}

			if (!IsValidResultName(columnName))
			{
				throw new ArgumentException(Internal.Utilities.Localization.FormatInvariant("Invalid column name found: '{0}'.", columnName));
			}
		}

		/// <summary>
		/// Execute this editor's expression on the shaping using the <see cref="Commit"/> method.
		/// </summary>
		/// <remarks>
		///	The editor state (any <see cref="Commit"/> arguments, for instance, the formatter, datatype and expression) is used
		/// to specify how to manipulate the data.
		/// </remarks>
		protected abstract void Execute();

		/// <summary>
		/// Checks if preprocessor entities are used in properties of the editor.
		/// </summary>
		internal abstract bool IsPreprocessorEntitiesUsed();

		/// <summary>
		/// Used to generate a new column name if it's not specified.
		/// </summary>
		internal virtual string GetSuggestedNewColumnName()
		{
			return null;
		}
		#endregion Public methods from dialog

		/// <summary>
		/// Wraps a method so that it can be searched by name or by description.
		/// </summary>
		public class SearchableMethod : INamable, ISearchablePropertyContainer
		{
			private readonly IPublicMethod method;
			private readonly string searchName;

			/// <summary>
			/// Creates a searchable method that is searched by its description or by its name.
			/// </summary>
			public SearchableMethod(IPublicMethod method, bool useDescription)
			{
				this.method = method;
				if (useDescription)
				{
					searchName = method.Description;
					return;
				}
				searchName = method.Name;
			}

			/// <summary>
			/// The wrapped method.
			/// </summary>
			public IPublicMethod Method
			{
				get { return method; }
			}

			/// <summary>
			/// The name so this container can be used in searches.
			/// </summary>
			public string Name
			{
				get { return searchName; }
			}

			/// <summary>
			/// Gets the value of a searchable property.
			/// </summary>
			/// <param name="propertyName">the name of the property.</param>
			/// <returns>The property value, or <code>null</code> if the property is unknown.</returns>
			public object GetPropertyValue(string propertyName)
			{
				if (propertyName.Equals("name", StringComparison.OrdinalIgnoreCase))
				{
					return method.Name;
				}

				if (propertyName.Equals("description", StringComparison.OrdinalIgnoreCase))
				{
					return method.Description;
				}

				if (propertyName.Equals("section", StringComparison.OrdinalIgnoreCase))
				{
					return method.Section;
				}

				return null;
			}

			/// <summary>
			/// Checks if a searchable property is available.
			/// </summary>
			/// <param name="propertyName">the name of the property.</param>
			/// <returns><code>true</code> if the property is known.</returns>
			public bool HasPropertyValue(string propertyName)
			{
				if (propertyName.Equals("name", StringComparison.OrdinalIgnoreCase))
				{
					return true;
				}

				if (propertyName.Equals("description", StringComparison.OrdinalIgnoreCase))
				{
					return true;
				}

				if (propertyName.Equals("section", StringComparison.OrdinalIgnoreCase))
				{
					return true;
				}

				return false;
			}
		}

		/// <summary>
		/// An internal class that holds the method sections
		/// </summary>
		protected sealed class MethodSections
		{
			private readonly List<string> sections;
			private readonly Dictionary<string, List<IPublicMethod>> sectionsDictionary;

			public MethodSections()
			{
				sections = new List<string>();
				sectionsDictionary = new Dictionary<string, List<IPublicMethod>>();

				// The all-methods section is created first so AddMethod can always add to it.
				AddSection(Resources.AllMethods_DisplayName);
			}

			/// <summary>
			/// The names of the sections
			/// </summary>
			public IList<string> Sections
			{
				get { return sections; }
			}

			/// <summary>
			/// A dictionary from section name to the method section.
			/// </summary>
			public Dictionary<string, List<IPublicMethod>> SectionsDictionary
			{
				get { return sectionsDictionary; }
			}

			/// <summary>
			/// Sort the sections and methods.
			/// </summary>
			public void Sort()
			{
				// Sort sections
				IComparer<string> sectionOrder = new OrderedListComparer<string>(new[] { Resources.AllMethods_DisplayName });
				sections.Sort(sectionOrder);

				// Sort methods
				IComparer<IPublicMethod> methodOrder = new ConvertingOrderedListComparer<IPublicMethod, string>(new OrderedListComparer<string>(new[] { "+", "-", "*", "/", "&", "%" }),
					method => method.Name);
				foreach (var list in sectionsDictionary.Values)
				{
					list.Sort(methodOrder);
				}
			}

			/// <summary>
			/// Add a section if it is not already there. 
			/// </summary>
			/// <param name="sectionName">The name of the new section.</param>
			public void AddSection(string sectionName)
			{
				if (!sectionsDictionary.ContainsKey(sectionName))
				{
					sections.Add(sectionName);
					sectionsDictionary.Add(sectionName, new List<IPublicMethod>());
				}
			}

			/// <summary>
			/// Add a method to a specified section.
			/// </summary>
			public void AddMethod(string sectionName, IPublicMethod method)
			{
				// Add to AllMethods
				sectionsDictionary[Resources.AllMethods_DisplayName].Add(method);

				// Add to section
				sectionsDictionary[sectionName].Add(method);
			}
		}
	}
}
