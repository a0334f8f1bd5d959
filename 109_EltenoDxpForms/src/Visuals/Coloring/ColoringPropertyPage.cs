using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;

namespace Elteno.Dxp.Forms.Visuals.Coloring
{
	using Coloring = Elteno.Dxp.Application.Visuals.ConditionalColoring.Coloring;

	/// <summary>
	/// Property page for a color axis or a coloring collection; child controls read the selected
	/// coloring and category key from it and hear of changes through ViewStateChanged.
	/// </summary>
	[DoNotUseOutsideAssemblyAttribute]
	internal class ColoringPropertyPage : PropertyPage
	{
		#region Fields and Properties

		private readonly AxisChange axisChange;
		private Coloring coloring;
		private CategoryKey categoryKey;
		private readonly ColoringCollection colorings;

		/// <summary>
		/// Below this height the scrollable page stops shrinking its content and scrolls instead.
		/// </summary>
		private const int ScrollableMinHeight = 450;
		private bool scrollable = false;

		private IContainer components;
		private ColoringPropertyControl colorPropertyControl;

		/// <summary>
		/// Event invoked when the view state of the property page has changed.
		/// </summary>
		internal event EventHandler ViewStateChanged;

		#endregion

		#region Public methods

		/// <summary>
		/// Constructs a new color mapping property page.
		/// </summary>
		/// <param name="colorAxis">The color axis whose coloring options should be displayed.</param>
		/// <param name="topicId">The help id of the page.</param>
		public ColoringPropertyPage(ColorAxis colorAxis, string topicId)
			: base(topicId)
		{
			InitializeComponent();
			this.colorPropertyControl.Initialize(colorAxis);
		}

		/// <summary>
		/// Constructs a new conditional coloring property page.
		/// </summary>
		/// <param name="colorings">The color mappings to display.</param>
		/// <param name="topicId">The help id of the page.</param>
		public ColoringPropertyPage(ColoringCollection colorings, string topicId)
			: base(topicId)
		{
			InitializeComponent();
			this.colorings = colorings;
			// Registered before the control is initialized, so removing the selected coloring
			// clears the selection from the first change on.
			EventManager.AddEventHandler(this.OnMappingsChange, Trigger.CreatePropertyTrigger(colorings, ColoringCollection.PropertyNames.Items));
			this.colorPropertyControl.Initialize(colorings);

		}

		/// <summary>
		/// Creates a resizable ColoringPropertyPage
		/// </summary>
		/// <param name="colorings">The color mappings to display.</param>		
		/// <param name="topicId">The help id of the page.</param>
		public static ColoringPropertyPage CreateScrollablePage(ColoringCollection colorings, string topicId) 
		{
			var ret = new ColoringPropertyPage(colorings, topicId);
			// No bottom anchor: the height is set by OnSizeChanged instead of following the page.
			ret.colorPropertyControl.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			ret.scrollable = true;
			ret.colorPropertyControl.Height = ScrollableMinHeight;
			// Toggling AutoScroll off and on with horizontal scrolling disabled leaves only
			// vertical scrolling.
			ret.AutoScroll = false;		// this is required to correctly recalculate the scroll area after we have populated the Control tree.
			ret.HorizontalScroll.Enabled = false;
			ret.HorizontalScroll.Visible = false;
			ret.HorizontalScroll.Maximum = 0;
			ret.AutoScroll = true;
			return ret;
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			if (this.scrollable)
			{
				// Height left from the control's top to the page's bottom, with a 3 pixel margin;
				// a 500 pixel page with the control at 20 gives 477.
				int spaceBelow = this.Size.Height - this.colorPropertyControl.Location.Y - 3;
				if (spaceBelow < ScrollableMinHeight)
				{
					this.colorPropertyControl.Width = this.ClientSize.Width;
					// With 477 or more the control fills the page; with less it keeps its height
					// and the page scrolls.
					this.AutoScroll = true;
				}
				else
				{
					this.AutoScroll = false;		// this is required to correctly recalculate the scroll area after we have changed the size.
					this.colorPropertyControl.Width = this.ClientSize.Width;
					this.colorPropertyControl.Height = spaceBelow;
				}
			}
			base.OnSizeChanged(e);
		}

		/// <summary>
		/// Constructs a new color mapping property page.
		/// </summary>
		/// <param name="axisChangeTrigger">A trigger that installs a handler which will be called when the color axis has changed and the parent page should ask for a new color axis.</param>
		/// <param name="axisChange">A delegate which supplies a new color axis and the topic id of the page.</param>
		public ColoringPropertyPage(Trigger axisChangeTrigger, AxisChange axisChange)
		{
			Robustness.ValidateArgumentNotNull("axisChangeTrigger", axisChangeTrigger);
			Robustness.ValidateArgumentNotNull("axisChange", axisChange);

			InitializeComponent();
			this.axisChange = axisChange;
			EventManager.AddEventHandler(this.OnColorAxisChange, axisChangeTrigger);
			// The handler is also run once at construction so the page shows the current axis.
			OnColorAxisChange();
		}

		private ColoringPropertyPage()
		{
			InitializeComponent();
		}

		internal Coloring SelectedColoring
		{
			get { return this.coloring; }
			set { this.coloring = value; }
		}

		internal StreamingSnapshotResult<DocumentNode, ColoringComputerResult> ComputedResult
		{
			get { return this.colorPropertyControl.ComputedResult; }
		}

		internal CategoryKey CategoryKey
		{
			get { return categoryKey; }
			set { categoryKey = value; }
		}

		internal void InvokeViewStateChanged(object sender)
		{
			if (this.ViewStateChanged != null)
			{
				this.ViewStateChanged(sender, EventArgs.Empty);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Gradient controls are disposed here explicitly, before the base disposes the
				// rest of the child controls.
				foreach (GradientControl gradientControl in this.GetChildrenOfType<GradientControl>())
				{
					gradientControl.Dispose();
				}

				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#endregion

		#region Private methods

		private void OnColorAxisChange()
		{
			Pair<ColorAxis, string> colorAxisAndTopicId = this.axisChange();
			SetupColorControl(colorAxisAndTopicId.First, colorAxisAndTopicId.Second);
		}

		private void OnMappingsChange()
		{
			// Removing the selected coloring from the collection clears both the selection and the
			// category and notifies listeners.
			if (this.SelectedColoring != null && !this.colorings.Contains(this.SelectedColoring))
			{
				this.SelectedColoring = null;
				this.CategoryKey = null;
				InvokeViewStateChanged(this);
			}
		}

		private void SetupColorControl(ColorAxis colorAxis, string topicId)
		{
			colorPropertyControl.Initialize(colorAxis);
			TopicId = topicId;
		}

		#endregion

		#region Internal static methods

		/// <summary>
		/// Fires when the visualization's data table reference changes; the coloring must have a
		/// context with VisualizationData.
		/// </summary>
		internal static Trigger CreateDataTableTrigger(Coloring coloring)
		{
			return Trigger.CreatePropertyTrigger(coloring.Context.GetService<VisualizationData>(), VisualizationData.PropertyNames.DataTableReference);
		}

		internal static bool HasDataTable(Coloring coloring)
		{
			return coloring.Context.GetService<VisualizationData>().DataTableReference != null;
		}

		#endregion

		#region Component Designer generated code

		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// colorPropertyControl
			// 
			this.colorPropertyControl = new ColoringPropertyControl();
			this.colorPropertyControl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			// 
			// ConditionalColoringPropertyPage
			// 
			this.Controls.Add(this.colorPropertyControl);
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Name = "ConditionalColoringPropertyPage";
			this.Size = new Size(570, 431);
			this.ResumeLayout(false);
		}

		#endregion

		#region Nested types

		public delegate Pair<ColorAxis, string> AxisChange();

		#endregion
	}
}
