using System.Collections.Generic;
using System.Windows.Forms;

using Elteno.Dxp.Application;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.ExternalFunctions
{
	/// <summary>
	/// Base for controls to use to set an input
	/// </summary>
	[DoNotUseOutsideAssemblyAttribute]
	internal class BaseInputHandlerControl : UserControl
	{
		private readonly DataFunction dataFunction;
		private readonly Document document;
		private readonly InputParameter inputParameter;
		private readonly DataFunctionActionLogContext logContext;

		private ExternalEventManager eventManager;
		private bool isUpdating;
		private System.ComponentModel.IContainer components;

		#region Constructors

		/// <summary>
		/// Create a new instance of a BaseInputHandlerControl
		/// </summary>
		/// <param name="dataFunction">The data function being edited</param>
		/// <param name="inputParameter">The input parameter being added to</param>
		/// <param name="logContext">A DataFunctionActionLog logging context</param>
		protected BaseInputHandlerControl(DataFunction dataFunction, InputParameter inputParameter, DataFunctionActionLogContext logContext)
			: this()
		{
			this.logContext = logContext;

			this.inputParameter = inputParameter;
			this.dataFunction = dataFunction;
			this.document = dataFunction.Context.GetService<Document>();
			this.isUpdating = false;
		}

		/// <summary>
		/// Create a new instance of a BaseInputHandlerControl
		/// </summary>
		protected BaseInputHandlerControl()
		{
			InitializeComponent();
		}
		#endregion

		#region Properties

		/// <summary>
		/// Get the data function being edited
		/// </summary>
		protected DataFunction DataFunction
		{
			get { return dataFunction; }
		}

		/// <summary>
		/// Get the document
		/// </summary>
		public Document Document
		{
			get { return document; }
		}

		/// <summary>
		/// Get the input parameter being added to
		/// </summary>
		public InputParameter InputParameter
		{
			get { return inputParameter; }
		}

		/// <summary>
		/// Get or set if the UI is setting values and will trigger events because of this
		/// </summary>
		protected bool IsUpdating
		{
			get { return isUpdating; }
			set { isUpdating = value; }
		}

		/// <summary>
		/// Get the manager for external event handler events that should be removed when the control is disposed
		/// </summary>
		protected ExternalEventManager EventManager
		{
			get
			{
				// Created on first use. Dispose disposes it and resets the field to null.
				if (this.eventManager == null)
				{
					this.eventManager = new ExternalEventManager();
				}
				return this.eventManager;
			}
		}

		/// <summary>
		/// Get the log context to use
		/// </summary>
		public DataFunctionActionLogContext LogContext
		{
			get { return this.logContext; }
		}

		#endregion

		#region Methods

		/// <summary>
		/// Make it possible set input from outside the class.
		/// </summary>
		internal void SetInput()
		{
			// Re-entrancy guard: a nested call made while SetInputCore runs, for example from
			// events raised by setting control values, is skipped. The finally block clears the
			// flag even if SetInputCore throws.
			if (!isUpdating)
			{
				try
				{
					isUpdating = true;
					SetInputCore();
				}
				finally
				{
					isUpdating = false;
				}
			}
		}

		/// <summary>
		/// Get the available data tables
		/// </summary>
		protected IEnumerable<DataTable> GetValidInputTables()
		{
			return ExecuteFunctionParametersDialog.GetValidInputTables(this.Document);
		}

		/// <summary>
		/// Get the current tables if it is valid
		/// </summary>
		/// <returns></returns>
		protected DataTable GetValidActiveTable()
		{
			DataTable currentTable = this.Document.ActiveDataTableReference;
			// With the toggle on, the active table is returned as is, even if it is external or
			// null. With the toggle off, external tables give null.
			if (FeatureToggles.InDbDataFunctions)
			{
				return currentTable;
			}
			if (currentTable != null && !currentTable.IsExternal)
			{
				return currentTable;
			}
			return null;
		}

		/// <summary>
		/// Make it possible to set a specific input from outside the class.
		/// Should be overridden in subclasses.
		/// </summary>
		protected virtual void SetInputCore()
		{
		}
		#endregion

		#region Overrides

		/// <summary>
		/// Dispose the control
		/// </summary>
		/// <param name="disposing">if disposing a real dispose should be executsed</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}

				if (this.eventManager != null)
				{
					this.eventManager.Dispose();
					// The field is reset so that a second Dispose does not dispose the manager
					// again.
					this.eventManager = null;
				}
			}

			base.Dispose(disposing);
		}
		#endregion

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        }
		#endregion
	}
}
