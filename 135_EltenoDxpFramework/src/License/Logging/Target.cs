using System.Linq;

namespace Elteno.Dxp.Framework.License.Logging
{
	/// <summary>
	/// Numbered by declaration order, like Operation. Add new targets only at the end, or stored
	/// numbers will change meaning.
	/// </summary>
	enum Target
	{
		/// <summary>
		/// model of a visualization built with some mathematics and statistics
		/// </summary>
		FittingModel,
		/// <summary>
		/// object that performs drawing on a page
		/// </summary>
		Renderer,
		/// <summary>
		/// object that performs drawing to be used in a page
		/// </summary>
		Visualization,
		/// <summary>
		/// modification added after installation from the Client or Admin UI
		/// </summary>
		Mod,
		/// <summary>
		/// main entity of the app, a collection of visualizations
		/// </summary>
		Analysis,
		/// <summary>
		/// 'tool' simply refers to a generic event entity that is interacted with.
		/// If there is not a more specific term to describe it, then use tool
		/// </summary>
		Tool,
		/// <summary>
		/// a block of data inside an analysis
		/// </summary>
		Data,
		/// <summary>
		/// method that acquires data from sources and helps structure it into tables
		/// </summary>
		Connector,
		/// <summary>
		/// network in the form of tree nodes
		/// </summary>
		Hierarchy,
		/// <summary>
		/// text that gets run, may be useful to know for back-end code that is executed
		/// </summary>
		Script,
		/// <summary>
		/// structure inside the Analysis that embeds visualization and maybe some actions
		/// </summary>
		Panel,
		/// <summary>
		/// stated that refers to the use of an action that is not in the product, like opening a web page somewhere outside
		/// </summary>
		ExternalAction,
		/// <summary>
		/// code that refers to what a button might execute onClick
		/// </summary>
		Value,
		/// <summary>
		/// network in the form of a tree graph
		/// </summary>
		Dendrogram,
		/// <summary>
		/// statistical whisker-like graphic that specifies variance in data
		/// </summary>
		ErrorBars,
		/// <summary>
		/// advanced versions of calculation, statistical models are executed on data and a behavior or action is suggested
		/// </summary>
		Recommendation,
		/// <summary>
		/// a linking or relationship between data, usually for specific but similar columns
		/// </summary>
		DataRelationship,
		/// <summary>
		/// templated use of a method, often defined by registering a method for a specific task
		/// </summary>
		Command,
		/// <summary>
		/// minimalistic user interface inside the app
		/// </summary>
		WebUI,
		/// <summary>
		/// refers to all types of properties, config parameters or any aspect where a user can set any val
		/// </summary>
		Property,
		/// <summary>
		/// modal menu inside the product with configuration settings
		/// </summary>
		ToolsOptions,
		/// <summary>
		/// forms other than the ones in Web or Web.UI, refers to the UI of the client presumably
		/// </summary>
		FormsUI,
		/// <summary>
		/// filtering of a display, any type of visualization
		/// </summary>
		Filter,
		/// <summary>
		/// selection within any menu of the product, like a context menu, refers to a choice within a menu
		/// </summary>
		MenuItem,
		/// <summary>
		/// general refinement of a goal or objective, at current, not much use, probably remove or add to a general concept of Tool
		/// </summary>
		Task,
		/// <summary>
		/// used particularly with "filtering", refers to a change being done to some existing filter in the best practices of our documentation
		/// </summary>
		FilterTransformation,
		/// <summary>
		/// a block of data, refers to columns in a column list or other block of data, likely to remove as it is redundant to Data
		/// </summary>
		Columns,
		/// <summary>
		/// a block of data, refers to rows that are marked or flagged
		/// </summary>
		MarkedRows,
		/// <summary>
		/// a script that performs some data function, likely to be removed as near Script
		/// </summary>
		DataFunction,
		/// <summary>
		/// a user form within the product to insert multiple lines of text into user interface
		/// </summary>
		TextArea,
		/// <summary>
		/// a method that performs actions externally, where the triggering is done by a method defined in the product
		/// </summary>
		ActionTrigger,
		/// <summary>
		/// a link between data columns likely used sometimes for specific connectors and importorsthat are unknown
		/// </summary>
		ColumnRelation,
		/// <summary>
		/// older technology and user interface / graphical canvas concept, likely not relevant
		/// </summary>
		DataCanvas,
		/// <summary>
		/// setting in the product that helps generate reports or export reports into a different file type
		/// </summary>
		Producer,
		/// <summary>
		/// an older implementation of what would be a connector, likely not relevant anymore
		/// </summary>
		DataAdapterProperties,
		/// <summary>
		/// relates to all data table products and methods in the product that helps definedata and show data after load
		/// </summary>
		DataTable,
		/// <summary>
		/// Marks a folder in the Library, it for instance contains a DataTable product
		/// </summary>
		DataTableGroup,
		/// <summary>
		/// Marks an information link file, a file containing a query used to fetch data using the IL as a data source.
		/// 
		/// Used both for existing IL + query, and for configuring new ones (both for isInDocumentContext false and true).
		/// </summary>
		InformationLink,
		/// <summary>
		/// a set of shapes used to populate a map chart
		/// </summary>
		ShapeCollection,
		/// <summary>
		/// the filtering that is applied to the entire Analysis, data and visualizations
		/// </summary>
		FilteringScheme ,
		/// <summary>
		/// a menu that typically appears when right clicking over some element of built in visualization
		/// </summary>
		ContextMenu,
		/// <summary>
		/// a method for connecting and persisting analyses into another data medium or moving data into third party file types
		/// </summary>
		DataWriter,
		/// <summary>
		/// a block of data that has been cleaned up and then is allowed to be used like a Data table
		/// </summary>
		DataSource,
		/// <summary>
		/// refers to any product that opens files as a way to connect to data
		/// </summary>
		FileDataSource,
		/// <summary>
		/// while not very used, the concept of different layers in a map chart
		/// </summary>
		MapChartLayer,
		/// <summary>
		/// when looking at the Tools>Add-Ons pane inside the app
		/// </summary>
		AddOnsFlyout,
		/// <summary>
		/// the latest user interface user action
		/// </summary>
		WelcomeScreen,
		/// <summary>
		/// the concept of a reference data source in the documentation of the product, could be a new data concept for Elteno
		/// </summary>
		ReferenceLayer,
		/// <summary>
		/// the flyout that has samples and GenAI bundle and other content to learn
		/// </summary>
		LearnAndDiscoverFlyout,
	}
}
