using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.ExternalFunctions
{
	/// <summary>
	/// Base for controls to use to set an output
	/// </summary>
	[DoNotUseOutsideAssemblyAttribute]
	internal class BaseOutputHandlerControl : UserControl
	{
		private readonly DataFunctionOutputType outputType;
		private readonly OutputParameter outputParameter;
		private readonly DataFunctionActionLogContext logContext;
		private System.ComponentModel.IContainer components;

		#region Constructors

		/// <summary>
		/// Create a new instance of a BaseOutputHandlerControl
		/// </summary>
		/// <param name="outputType">The type of the output</param>
		/// <param name="outputParameter">The output which should be handled by the user interface.</param>
		/// <param name="logContext">The action log context used when logging actions done by the user while editing the function's parameter handler(s).</param>
		protected BaseOutputHandlerControl(DataFunctionOutputType outputType, OutputParameter outputParameter, DataFunctionActionLogContext logContext)
			: this()
		{
			this.outputType = outputType;
			this.outputParameter = outputParameter;
			this.logContext = logContext;
		}

		/// <summary>
		/// Create a new instance of a BaseOutputHandlerControl
		/// </summary>
		protected BaseOutputHandlerControl()
		{
			InitializeComponent();
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the callback to be evoked when UI control has changed.
		/// </summary>
		internal event EventHandler UIChanged;

		/// <summary>
		/// Get the output type
		/// </summary>
		internal DataFunctionOutputType OutputType
		{
			get { return outputType; }
		}

		/// <summary>
		/// Get the output parameter being set
		/// </summary>
		internal OutputParameter OutputParameter
		{
			get { return outputParameter; }
		}

		/// <summary>
		/// Gets the action log context.
		/// </summary>
		public DataFunctionActionLogContext LogContext
		{
			get { return logContext; }
		}
		#endregion

		#region Methods

		/// <summary>
		/// Disable the general UI
		/// </summary>
		internal virtual void DisableUI()
		{
			// Disabling this control also disables all of its child controls. Subclasses can
			// override this to do more.
			this.Enabled = false;
		}

		/// <summary>
		/// Make it possible set output from outside the class.
		/// </summary>
		internal void SetOutput()
		{
			// This only raises UIChanged. Listeners read whatever values they need from the
			// control.
			NotifyChange();
		}

		/// <summary>
		/// Creates the mapping of this output in <paramref name="outputCollection"/>, replacing an earlier one.
		/// </summary>
		/// <param name="outputCollection">The outputs of the data function.</param>
		/// <returns>True if the mapping was made; this base handles no output type and makes none.</returns>
		internal virtual bool TryCreateOrReplaceDataFunctionOutputMapping(DataFunctionOutputCollection outputCollection)
		{
			return false;
		}
		#endregion

		#region Protected implementation
		/// <summary>
		/// Get a collection of <see cref="DataProperty"/> for columns or rows
		/// </summary>
		/// <param name="registry">The <see cref="DataPropertyRegistry"/> to pull the data properties from</param>
		/// <param name="propertyClass">The class of the properties to list</param>
		/// <returns>A collection of all custom properties for the given property class</returns>
		protected static List<DataProperty> GetAvailableProperties(DataPropertyRegistry registry, DataPropertyClass propertyClass)
		{
			List<DataProperty> availableProperties = new List<DataProperty>();

			foreach (DataProperty prop in registry.GetProperties(propertyClass))
			{
				//data type is null for certain invalid data properties
				if (prop.IsUserEditable && prop.IsUserVisible && prop.DataType != null)
				{
					availableProperties.Add(prop);
				}

			}

			return availableProperties;
		}

		/// <summary>
		/// Notify any listener that a change has happened
		/// </summary>
		protected void NotifyChange()
		{
			// The event is raised synchronously, with this control as sender and EventArgs.Empty.
			if (this.UIChanged != null)
			{
				UIChanged(this, EventArgs.Empty);
			}
		}

		#endregion

		#region Overrides

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BaseOutputHandlerControl));
			this.SuspendLayout();
			// 
			// $this
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Name = "BaseOutputHandlerControl";
			this.ResumeLayout(false);

        }
		#endregion
	}
}
