/*
 * Hosts the coloring property UI in a two-row table: the top row holds a column selector for a
 * color axis, or a master-details control for conditional colorings, and the bottom row holds a
 * color scheme control. One of the Initialize overloads fills the rows and builds a
 * StreamingSnapshotComputer over the live node, which is the page's selected coloring, else the
 * color axis, else the collection. The computer is rebuilt when coloring items change or the
 * page's view state changes. OnCompute fills a ColoringComputerResult through the child controls'
 * static OnCompute methods, and each finished result replaces ComputedResult and notifies the
 * children. The ancestor ColoringPropertyPage must be reachable when Initialize runs, because its
 * SelectedColoring is read without a null check.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Framework.Services;

namespace Elteno.Dxp.Forms.Visuals.Coloring
{
	using Coloring = Elteno.Dxp.Application.Visuals.ConditionalColoring.Coloring;

	[DoNotUseOutsideAssemblyAttribute]
	internal sealed class ColoringPropertyControl : UserControl
	{
		#region Fields and Properties

		private ColumnControl colorColumnControl;
		private ColorSchemeControl colorSchemeControl;
		private CrossTableMasterDetailsControl crossTableMasterDetailsControl;

		ColoringPropertyPage propertyPage;
		/// <summary>
		/// Replaced on every rebuild; the previous computer is disposed first.
		/// </summary>
		StreamingSnapshotComputer<DocumentNode, ColoringComputerResult> computer;
		/// <summary>
		/// Latest finished result, owned by this control and disposed when it is replaced or on
		/// Dispose.
		/// </summary>
		StreamingSnapshotResult<DocumentNode, ColoringComputerResult> computedResult;
		ColorAxis colorAxis;
		ColoringCollection colorings;
		ExternalEventManager eventManager;
		/// <summary>
		/// Both fields are typed object, so the checks in PropertyPage_ViewStateChanged compare
		/// them by reference.
		/// </summary>
		object previousColoring;
		object previousCategoryKey;

		private IContainer components;
		private TableLayoutPanel tableLayoutPanel;

		#endregion

		#region Public methods

		/// <summary>
		/// Constructs a new color mapping control.
		/// </summary>
		public ColoringPropertyControl()
			: base()
		{
			InitializeComponent();
			this.eventManager = new ExternalEventManager();
		}

		#endregion

		#region Internal methods

		/// <summary>
		/// Initializes the control to display the coloring options for a color axis.
		/// </summary>
		/// <param name="colorAxis">The color axis whose coloring options should be displayed.</param>
		internal void Initialize(ColorAxis colorAxis)
		{
			this.propertyPage = ControlHelper.GetAncestor<ColoringPropertyPage>(this);

			this.colorAxis = colorAxis;
			// Repeated calls clear the panel and dispose the old column control, so only the new
			// controls remain.
			this.tableLayoutPanel.Controls.Clear();

			if (this.colorColumnControl != null)
			{
				Controls.Remove(this.colorColumnControl);
				this.colorColumnControl.Dispose();
				this.colorColumnControl = null;
			}

			// The top row sizes to the column control and the bottom row takes all remaining
			// height.
			tableLayoutPanel.RowStyles[0].SizeType = SizeType.AutoSize;
			tableLayoutPanel.RowStyles[1].SizeType = SizeType.Percent;
			tableLayoutPanel.RowStyles[1].Height = 100f;

			this.colorColumnControl = new ColumnControl();
			this.colorColumnControl.Dock = DockStyle.Fill;
			this.colorColumnControl.Name = "colorColumnControl";
			this.colorColumnControl.Dock = DockStyle.Fill;

			tableLayoutPanel.Controls.Add(this.colorColumnControl, 0, 0);
			this.colorColumnControl.Initialize(colorAxis);
			CreateColorSchemeControl();
			tableLayoutPanel.Controls.Add(this.colorSchemeControl, 0, 1);
			// A null axis hands the scheme control a null coloring.
			this.colorSchemeControl.Initialize(colorAxis == null ? (Coloring)null : colorAxis.Coloring);
			// The computer is built once here and then rebuilt whenever the Items property of the
			// axis coloring changes.
			this.UpdateStreamingSnapshotComputer();


			if (colorAxis != null)
			{
				this.eventManager.AddEventHandler(
					() =>
					{
						this.UpdateStreamingSnapshotComputer();
					},
					Trigger.CreatePropertyTrigger(colorAxis.Coloring, Coloring.PropertyNames.Items));
			}
		}

		/// <summary>
		/// Initializes the control to display the conditional coloring mappings for a visualization.
		/// </summary>
		/// <param name="colorings">The color mappings to display.</param>
		internal void Initialize(ColoringCollection colorings)
		{
			this.colorings = colorings;

			this.propertyPage = ControlHelper.GetAncestor<ColoringPropertyPage>(this);
			// Unsubscribed in Dispose. ViewStateChanged later hands the scheme control the
			// selected coloring, so it starts here with none.
			this.propertyPage.ViewStateChanged += PropertyPage_ViewStateChanged;

			CreateColorSchemeControl();
			tableLayoutPanel.Controls.Add(this.colorSchemeControl, 0, 1);
			colorSchemeControl.Initialize(null);

			// Both rows use percentages, split per visualization type: a table plot gets 40/60, a
			// cross-table plot 50/50.
			tableLayoutPanel.RowStyles[0].SizeType = SizeType.Percent;
			tableLayoutPanel.RowStyles[1].SizeType = SizeType.Percent;

			Visualization viz = colorings.Context.GetAncestor<Visualization>();
			TablePlot tablePlot = viz as TablePlot;
			CrossTablePlot crossTablePlot = viz as CrossTablePlot;
			if (tablePlot != null)
			{
				var control = new TableMasterDetailsControl();
				control.Dock = DockStyle.Fill;

				tableLayoutPanel.RowStyles[0].Height = 40;
				tableLayoutPanel.RowStyles[1].Height = 60;

				tableLayoutPanel.Controls.Add(control, 0, 0);
				control.Initialize(colorings, tablePlot);
			}
			else if (crossTablePlot != null)
			{
				this.crossTableMasterDetailsControl = new CrossTableMasterDetailsControl();
				this.crossTableMasterDetailsControl.Dock = DockStyle.Fill;

				tableLayoutPanel.RowStyles[0].Height = 50;
				tableLayoutPanel.RowStyles[1].Height = 50;

				tableLayoutPanel.Controls.Add(this.crossTableMasterDetailsControl, 0, 0);
				this.crossTableMasterDetailsControl.Initialize(colorings);
			}
			else
			{
				this.crossTableMasterDetailsControl = new CrossTableMasterDetailsControl();
				this.crossTableMasterDetailsControl.Dock = DockStyle.Fill;

				tableLayoutPanel.RowStyles[0].Height = 40;
				tableLayoutPanel.RowStyles[1].Height = 60;

				tableLayoutPanel.Controls.Add(this.crossTableMasterDetailsControl, 0, 0);
				this.crossTableMasterDetailsControl.HideColorByOther();

				this.crossTableMasterDetailsControl.Initialize(colorings);
			}

			this.UpdateStreamingSnapshotComputer();
			// The subtree trigger fires on an Items change of any Coloring under the collection.
			eventManager.AddEventHandler(
				() =>
				{
					this.UpdateStreamingSnapshotComputer();
				},
				Trigger.CreateSubTreeTrigger(colorings, typeof(Coloring), Coloring.PropertyNames.Items));
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// The computer is disposed before its last result, and each reference is nulled so
				// a later Dispose call skips it.
				if (this.computer != null)
				{
					this.computer.Dispose();
					this.computer = null;
				}
				if (this.computedResult != null)
				{
					this.computedResult.Dispose();
					this.computedResult = null;
				}

				if (components != null)
				{
					components.Dispose();
				}

				if (this.propertyPage != null)
				{
					this.propertyPage.ViewStateChanged -= PropertyPage_ViewStateChanged;
				}

				if (this.eventManager != null)
				{
					this.eventManager.Dispose();
					this.eventManager = null;
				}
			}

			base.Dispose(disposing);
		}
		#endregion



		#region IPropertyPageSupport Members

		internal StreamingSnapshotResult<DocumentNode, ColoringComputerResult> ComputedResult
		{
			get { return this.computedResult; }
		}
		#endregion

		#region private methods

		private void CreateColorSchemeControl()
		{
			if (colorSchemeControl != null)
			{
				Controls.Remove(this.colorSchemeControl);
				this.colorSchemeControl.Dispose();
				this.colorSchemeControl = null;
			}

			this.colorSchemeControl = new ColorSchemeControl();
			this.colorSchemeControl.Dock = DockStyle.Fill;
			this.colorSchemeControl.Name = "colorSchemeControl";
		}

		private void PropertyPage_ViewStateChanged(object sender, EventArgs e)
		{
			Coloring coloring = this.propertyPage.SelectedColoring;

			// The scheme control is reinitialized on every view-state change, even when the
			// computer is kept.
			this.colorSchemeControl.Initialize(coloring);

			// only update if the computations/events update is gonna depend on a new coloring
			if (this.propertyPage.SelectedColoring != this.previousColoring || this.propertyPage.CategoryKey != this.previousCategoryKey)
			{
				// The computer is rebuilt only when the selected coloring or category key differs
				// from the last one used.
				this.previousColoring = this.propertyPage.SelectedColoring;
				this.previousCategoryKey = this.propertyPage.CategoryKey;
				this.UpdateStreamingSnapshotComputer();
			}
		}

		private void UpdateStreamingSnapshotComputer()
		{
			if (this.computer != null)
			{
				this.computer.Dispose();
				this.computer = null;
			}

			// The fallback runs through the selected coloring, then the color axis, then the
			// collection. If all three are null, the Context access throws.
			DocumentNode liveNode = this.propertyPage.SelectedColoring ?? (DocumentNode)this.colorAxis ?? this.colorings;

			ApplicationThread applicationThread = liveNode.Context.GetService<ApplicationThread>();

			// The cross-table trigger part is included only when a cross-table master-details
			// control exists.
			this.computer = StreamingSnapshotComputer<DocumentNode, ColoringComputerResult>.Create(applicationThread, liveNode, GetComputerTrigger(liveNode, this.crossTableMasterDetailsControl != null), OnCompute, this.OnNewResult, this.OnEnterProgress);
		}

		private static Trigger GetComputerTrigger(DocumentNode liveNode, bool isCrossTableMasterDetailsControl)
		{
			// A collection is used directly and a Coloring yields its ancestor collection. For a
			// ColorAxis, colorings stays null.
			ColoringCollection colorings = liveNode as ColoringCollection;
			if (colorings == null)
			{
				Coloring coloring = liveNode as Coloring;
				if (coloring != null)
				{
					colorings = coloring.GetAncestor<ColoringCollection>();
				}
			}

			Trigger crossTableMasterDetailsTrigger = isCrossTableMasterDetailsControl ? CrossTableMasterDetailsControl.GetComputerTrigger(colorings) : Trigger.NeverTrigger;
			// Both triggers are combined, and the never trigger stands in when there is no
			// cross-table control.
			Trigger colorSchemeTrigger = ColorSchemeBuilderControl.GetComputerTrigger(ColoringComputerResult.GetColoring(liveNode));
			return Trigger.CreateCompositeTrigger(crossTableMasterDetailsTrigger, colorSchemeTrigger);
		}

		private static ColoringComputerResult OnCompute(DocumentNode node)
		{
			ColoringComputerResult result = new ColoringComputerResult();
			Visualization viz = node.Context.GetAncestor<Visualization>();
			// Only cross-table plots and heat maps get cross-table results. The scheme part always
			// runs, on the background computation.
			if (viz is CrossTablePlot || viz is HeatMap)
			{
				CrossTableMasterDetailsControl.OnCompute(node, result);
			}
			ColorSchemeControl.OnCompute(node, result);
			return result;
		}

		private void OnNewResult(StreamingSnapshotResult<DocumentNode, ColoringComputerResult> newResult)
		{
			// A result still waiting for streaming data is thrown away, and the previous result
			// stays current.
			if (newResult.Value.IsAwaitingStreamingData)
			{
				newResult.Dispose();
			}
			else 
			using (this.computedResult)
			{
				// The using statement captured the old result before this assignment, so the old
				// one is disposed only after both children have been notified of the new one. A
				// null old result is skipped.
				this.computedResult = newResult;
				if (this.crossTableMasterDetailsControl != null)
				{
					this.crossTableMasterDetailsControl.OnNewResult();
				}
				this.colorSchemeControl.OnNewResult();
			}
		}

		private void OnEnterProgress()
		{
			// Progress is forwarded in the same order as new results: cross-table control first,
			// then the scheme control.
			if (this.crossTableMasterDetailsControl != null)
			{
				this.crossTableMasterDetailsControl.OnEnterProgress();
			}
			this.colorSchemeControl.OnEnterProgress();
		}

        #endregion

		#region Component Designer generated code

		/// <summary>
		/// Starts both rows at 50%; Initialize overrides the size types and heights by index, so
		/// exactly two rows must exist.
		/// </summary>
		private void InitializeComponent()
		{
			this.tableLayoutPanel = new TableLayoutPanel();
			this.SuspendLayout();
			// 
			// tableLayoutPanel
			// 
			this.tableLayoutPanel.ColumnCount = 1;
			this.tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
			this.tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 20F));
			this.tableLayoutPanel.Dock = DockStyle.Fill;
			this.tableLayoutPanel.Location = new Point(0, 0);
			this.tableLayoutPanel.Name = "tableLayoutPanel";
			this.tableLayoutPanel.RowCount = 2;
			this.tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
			this.tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
			this.tableLayoutPanel.Size = new Size(676, 545);
			this.tableLayoutPanel.TabIndex = 0;
			// 
			// ColoringPropertyControl
			// 
			this.AutoScaleDimensions = new SizeF(9F, 20F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.tableLayoutPanel);
			this.Margin = new Padding(4, 5, 4, 5);
			this.MinimumSize = new Size(570, 431);
			this.Name = "ColoringPropertyControl";
			this.Size = new Size(676, 545);
			this.ResumeLayout(false);
		}

		#endregion

        #region nested types
        /// <summary>
        /// Declares the two notifications this control sends to its child controls when a
        /// computation starts and when it finishes.
        /// </summary>
        public interface IStreamingSnapshotComputer
        {
            void OnNewResult();
            void OnEnterProgress();
        }
        #endregion nested types
    }
}
