/*
 * Acts as the root node of the data tab and holds three fixed sub-canvases: the table overview,
 * the tables canvas and the functions canvas. It also keeps a cross-reference to whichever one is
 * the active view. Public setters wrap changes in invisible transactions. Three internal event
 * handlers keep the active view and the selected table or function consistent: choosing a table or
 * function switches the view to its canvas and clears the other selection. Switching to a view
 * that has nothing selected picks a default item. A runtime event relay re-raises SideNavItems
 * changes from any view under this node as this node's own SideNavItems property.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Scripting;

using Elteno.Dxp.Data.DataFunctions;
namespace Elteno.Dxp.Data.Canvas
{
    /// <summary>
    /// Root item in data tab.
    /// </summary>
    [NotPersisted]
    [Serializable]
    internal sealed class DataCanvas : DocumentNode
    {
        /// <summary>
        /// The declarer is static and stateless and builds a trigger per node through
        /// SideNavItemsTrigger_; InitRuntimeNodes uses it to relay SideNavItems changes from any
        /// DataCanvasView in the subtree.
        /// </summary>
        private static readonly StatelessDependencyDeclarer SideNavItemsTrigger = new StatelessDependencyDeclarer(SideNavItemsTrigger_);
        private static Trigger SideNavItemsTrigger_(DocumentNode node)
        {
            return Trigger.CreateSubTreeTrigger(node, typeof(DataCanvasView), DataCanvasView.PropertyNames.SideNavItems);
        }

        /// <summary>
        /// The three sub-canvases are created once as read-only properties; activeView only ever
        /// refers to one of them.
        /// </summary>
        private readonly DataTableOverviewCanvas dataTableOverviewCanvas;
        private readonly DataTablesCanvas dataTablesCanvas;
        private readonly DataFunctionsCanvas dataFunctionsCanvas;
        /// <summary>
        /// Undoable cross-reference, so the active view points at a sub-canvas owned here rather
        /// than owning one itself.
        /// </summary>
        private readonly UndoableCrossReferenceProperty<DataCanvasView> activeView;

        public abstract class PropertyNames : DocumentNode.PropertyNames
        {
            protected PropertyNames() { }

            public static readonly PropertyName ActiveView = CreatePropertyName("ActiveView");
            public static readonly PropertyName DataTableOverviewCanvas = CreatePropertyName("DataTableOverviewCanvas");
            public static readonly PropertyName DataTablesCanvas = CreatePropertyName("DataTablesCanvas");
            public static readonly PropertyName DataFunctionsCanvas = CreatePropertyName("DataFunctionsCanvas");
            public static readonly PropertyName SideNavItems = CreatePropertyName("SideNavItems");
        }

        /// <summary>
        /// activeTable goes to the tables canvas, and that canvas becomes the initial active view.
        /// </summary>
        public DataCanvas(DataTable activeTable)
        {
            //init read only properties
            CreateReadOnlyProperty(PropertyNames.DataTableOverviewCanvas, new DataTableOverviewCanvas(), out this.dataTableOverviewCanvas);
            CreateReadOnlyProperty(PropertyNames.DataTablesCanvas, new DataTablesCanvas(activeTable), out this.dataTablesCanvas);
            CreateReadOnlyProperty(PropertyNames.DataFunctionsCanvas, new DataFunctionsCanvas(), out this.dataFunctionsCanvas);

            //init mutable properties
            CreateProperty(PropertyNames.ActiveView, out this.activeView, (DataCanvasView)dataTablesCanvas);

            // Called from both constructors, so the SideNavItems relay exists for new and for
            // deserialized nodes alike.
            InitRuntimeNodes();
        }
        /// <summary>
        /// Reads the same property names that GetObjectData writes; the two must stay in step.
        /// </summary>
        private DataCanvas(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            //deserialize read only properties
            DeserializeReadOnlyProperty(info, context, PropertyNames.DataTableOverviewCanvas, out this.dataTableOverviewCanvas);
            DeserializeReadOnlyProperty(info, context, PropertyNames.DataTablesCanvas, out this.dataTablesCanvas);
            DeserializeReadOnlyProperty(info, context, PropertyNames.DataFunctionsCanvas, out this.dataFunctionsCanvas);

            //deserialize mutable properties
            DeserializeProperty(info, context, PropertyNames.ActiveView, out this.activeView);

            InitRuntimeNodes();
        }

        public DataFunctionsCanvas DataFunctions { get { return this.dataFunctionsCanvas; } }
        public DataTablesCanvas DataTables { get { return this.dataTablesCanvas; } }

        public DataCanvasView ActiveView
        {
            get { return this.activeView.Value; }
            // Private, so outside code changes the view only through SetDataTableOverviewActive or
            // by selecting a table or function, which the handlers turn into a view switch.
            private set
            {
                Transactions.ExecuteInvisibleTransaction(delegate
                                  {
                                      this.activeView.Value = value;
                                  });
            }
        }

        public Elteno.Dxp.Data.DataFunctions.DataFunction ActiveDataFunction
        {
            get { return DataFunctions.ActiveDataFunction; }
            set
            {
                // Setting a function here fires the third handler, which moves the view to the
                // functions canvas and clears the active table.
                Transactions.ExecuteInvisibleTransaction(delegate
                {
                    DataFunctions.ActiveDataFunction = value;
                });
            }
        }

        public DataTable ActiveTable
        {
            get { return DataTables.ActiveTable; }
            set
            {
                // Setting a table here fires the second handler, which moves the view to the
                // tables canvas and clears the active function; null does not move the view.
                Transactions.ExecuteInvisibleTransaction(delegate
                {
                    DataTables.ActiveTable = value;
                });
            }
        }

        /// <summary>
        /// Selects the overview and clears both selections in one transaction. The null checks in
        /// the second and third handlers stop these clears from switching the view back.
        /// </summary>
        public void SetDataTableOverviewActive()
        {
            Transactions.ExecuteInvisibleTransaction(delegate
            {
                ActiveView = (DataCanvasView)this.dataTableOverviewCanvas;
                DataTables.ActiveTable = null;
                DataFunctions.ActiveDataFunction = null;
            });
        }

        /// <summary>
        /// The first handler uses this value to decide which kind of item the current view needs.
        /// </summary>
        public DataCanvasItemType ActiveType
        {
            get { return this.ActiveView.CanvasType; }
        }

        #region DocumentNode Members

        /// <summary>
        /// Declares internal event handlers.
        /// </summary>
        /// <param name="eventManager">The event manager.</param>
        /// <remarks>
        /// <para>This method must be implemented by all subclasses that wish to declare internal event handlers.</para>
        /// <para>It is invoked from the constructor.</para>
        /// </remarks>
        protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
        {
            base.DeclareInternalEventHandlers(eventManager);

            // Runs when the active view changes or when the active view's SideNavItems change. It
            // makes sure a table or function view never shows with nothing selected.
            eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteInCurrentView,
                delegate(DocumentNode sender, PropertyName name)
                {
                    // Assumes the node sits under a DataManager, because the tables and functions
                    // come from there.
                    DataManager mgr = Context.GetAncestor<DataManager>();

                    DataTableCollection tables = mgr.Tables;
                    
                    //switch to default table if no table is mapped
                    if (ActiveType == DataCanvasItemType.DataTable && ActiveTable == null)
                    {
                        SwitchToDefaultTable(tables);
                    }
                    //switch to first function if no function is mapped
                    else if (ActiveType == DataCanvasItemType.DataFunction && ActiveDataFunction == null)
                    {
                        // With no functions to show, the view falls back to a table, which through
                        // the second handler also switches the view to the tables canvas.
                        if (mgr.DataFunctions.Count > 0)
                        {
                            ActiveDataFunction = mgr.DataFunctions.First();
                        }
                        else
                        {
                            SwitchToDefaultTable(tables);
                        }
                    }
                },
                    Trigger.CreateMutablePropertyTrigger<DataCanvasView>(this, PropertyNames.ActiveView, DataCanvasView.PropertyNames.SideNavItems)
                );
            // Selecting a table switches the view to the tables canvas and drops any function
            // selection; a null table is ignored so clearing does not force a switch.
            eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteInCurrentView,
                delegate(DocumentNode sender, PropertyName name)
                {
                    if (DataTables.ActiveTable != null)
                    {
                        ActiveView = this.DataTables;
                        DataFunctions.ActiveDataFunction = null;
                    }
                },
                    Trigger.CreatePropertyTrigger(DataTables, DataTablesCanvas.PropertyNames.ActiveTable)
                );
            // Mirrors the previous handler for functions: a non-null function takes over the view
            // and clears the table.
            eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteInCurrentView,
                delegate(DocumentNode sender, PropertyName name)
                {
                    if (DataFunctions.ActiveDataFunction != null)
                    {
                        ActiveView = this.DataFunctions;
                        DataTables.ActiveTable = null;
                    }
                },
                    Trigger.CreatePropertyTrigger(this.DataFunctions, DataFunctionsCanvas.PropertyNames.ActiveDataFunction)
                );
        }

        private void SwitchToDefaultTable(DataTableCollection tables)
        {
            // Prefers the collection's default table, then the first table. With an empty
            // collection FirstOrDefault gives null, so the active table stays null and the view
            // does not change.
            ActiveTable = tables.DefaultTableReference ?? tables.FirstOrDefault();
        }

        /// <summary>
        /// Writes the same names that the deserialization constructor reads; the active view is
        /// serialized as a mutable property.
        /// </summary>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            //serialize read only properties
            SerializeReadOnlyProperty(info, context, PropertyNames.DataTableOverviewCanvas, this.dataTableOverviewCanvas);
            SerializeReadOnlyProperty(info, context, PropertyNames.DataTablesCanvas, this.dataTablesCanvas);
            SerializeReadOnlyProperty(info, context, PropertyNames.DataFunctionsCanvas, this.dataFunctionsCanvas);

            //serialize mutable properties
            SerializeProperty(info, context, this.activeView);
        }
        #endregion

        #region Running

        /// <summary>
        /// Runtime nodes are stored in the transacted properties....
        /// </summary>
        private void InitRuntimeNodes()
        {
            // Registers the relay that exposes SideNavItems changes of the views as this node's
            // SideNavItems property.
            CreateEventRelay(DataCanvas.PropertyNames.SideNavItems, SideNavItemsTrigger);            
        }

        #endregion
    }
}
