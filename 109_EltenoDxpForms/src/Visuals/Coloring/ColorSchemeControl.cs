/*
 * Edits a conditional coloring's color scheme in a Windows Forms user control that hosts a scheme
 * builder, a scheme picker, three drop-downs and buttons for points, rules and reset. Initialize
 * binds the control to a Coloring, wires the picker's save events and registers UpdateControl on
 * external triggers, so document changes refresh the controls. UpdateControl rebuilds enabled
 * states and drop-down contents while isUpdating is set, and the selection handlers check that
 * flag so refilling a list does not write back to the coloring. User edits go back through
 * coloring transactions or CommandHistory.ExecuteWhenIdle, and Uninitialize, also called from
 * Dispose, releases the picker and the trigger subscriptions.
 */
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Forms.Framework;
using Elteno.Dxp.Forms.Application.Library.LibraryOpenSave;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization;
using System.Windows.Forms;
using Panel = System.Windows.Forms.Panel;


namespace Elteno.Dxp.Forms.Visuals.Coloring
{
	using Coloring = Elteno.Dxp.Application.Visuals.ConditionalColoring.Coloring;

	/// <summary>
	/// Control for ColorScheme edition.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class ColorSchemeControl : UserControl, ColoringPropertyControl.IStreamingSnapshotComputer
	{
		/// <summary>
		/// Holds the trigger subscriptions made in Initialize; Uninitialize disposes it and sets it
		/// to null, so a later Initialize starts without the old triggers.
		/// </summary>
		private ExternalEventManager eventManager;
		/// <summary>
		/// Answers host questions for currentColoring, such as axis or table host, supported modes
		/// and evaluate-by options; it is null after Initialize(null), which UpdateControl treats
		/// as having no data table.
		/// </summary>
		private ColoringAdapter coloringAdapter;
		private Coloring currentColoring;
		/// <summary>
		/// Set while UpdateControl refills the drop-downs; the selection handlers do not write to
		/// the coloring while it is true.
		/// </summary>
		private bool isUpdating;
		/// <summary>
		/// Makes a nested call to Initialize return at once while one is already running.
		/// </summary>
		private bool isInitializing;
		/// <summary>
		/// Set when a mode selection is accepted and cleared only after the deferred change has
		/// run, so further selection changes in between are ignored.
		/// </summary>
		private bool isHandlingSelectedIndexChangedHACK;
		private bool isHandlingEvaluatedComboBoxSelectedIndexChangedHACK;
		/// <summary>
		/// Controls whether the evaluate-by drop-down and its label are shown; it is true in design
		/// mode and otherwise comes from the IColorRuleVisualization service.
		/// </summary>
		private bool supportsMultipleColorScales;
		private bool supportsSetColorOnText;

		private IContainer components;
		private Button addPointButton;
		private Button deletePointButton;
		private Button addRuleButton;
		private ColorSchemeBuilderControl colorSchemeBuilderControl;
		private Button resetButton;
		private ComboBox colorModeComboBox;
		private Label modeLabel;
		private ComboBox evaluateByComboBox;
		private Label oneScalePerLabel;
		private ColorSchemePicker colorSchemePicker;
		private ComboBox setColorOnComboBox;
		private Label setColorOnLabel;
		private TableLayoutPanel dropDowntableLayoutPanel;
		private Panel panel1;
		private Panel panel2;
		private Panel panel3;
		
		/// <summary>
		/// Creates a new instance of the <see cref="ColorSchemeControl"/> class.
		/// </summary>
		public ColorSchemeControl()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Uninitialize runs first so the picker and the triggers from an earlier call are released
		/// before the new coloring is bound.
		/// </summary>
		internal void Initialize(Coloring coloring)
		{
			if (isInitializing)
			{
				return;
			}

			// When coloring is null, we are in design mode. Simulate that all coloring modes are supported.
			supportsMultipleColorScales = coloring == null;

			isInitializing = true;

			try
			{
				Uninitialize();

				if (coloring != null)
				{
					this.currentColoring = coloring;
					this.coloringAdapter = new ColoringAdapter(coloring);

					this.colorSchemeBuilderControl.Initialize(coloring);
					AnalysisApplication analysisApplication = coloring.Context.GetService<AnalysisApplication>();
					this.colorSchemePicker.Initialize(analysisApplication, coloring, coloringAdapter.SupportedColorModes);
					// The picker calls back through this delegate when a scheme is chosen, and
					// ColorPicker_SchemeSelected applies that scheme to the coloring.
					this.colorSchemePicker.SetSelectedSchemeDelegateImplementation = ColorPicker_SchemeSelected;
					this.colorSchemePicker.SaveToLibrary += ColorSchemePicker_SaveToLibrary;
					this.colorSchemePicker.SaveToFile += ColorSchemePicker_SaveToFile;
					this.colorSchemePicker.SaveToDocument += ColorSchemePicker_SaveToDocument;

					IColorRuleVisualization colorRuleVisualization = coloring.Context.GetService<IColorRuleVisualization>();
					this.supportsSetColorOnText = colorRuleVisualization.SupportsSetColorOnText;
					this.supportsMultipleColorScales = colorRuleVisualization.SupportsMultipleColorScales;

					this.eventManager = new ExternalEventManager();
					// UpdateControl reruns whenever the coloring's property page appearance
					// trigger fires.
					this.eventManager.AddEventHandler(UpdateControl, coloring.PropertyPageAppearanceTrigger);

					if (this.coloringAdapter.HasAxisHost)
					{
						// With an axis host, a change of the axis mode or of the coloring's data
						// table also refreshes the control, since the categorical label and the
						// rule button depend on both.
						this.eventManager.AddEventHandler(UpdateControl, Trigger.CreatePropertyTrigger((DocumentNode)this.coloringAdapter.AxisHost, Axis.PropertyNames.AxisMode), ColoringPropertyPage.CreateDataTableTrigger(this.currentColoring));
					}

					this.colorSchemeBuilderControl.GradientControlMarkingChanged += GradientControl_MarkingChanged;

					// Index 1 is the Text entry and index 0 the Background entry added by
					// UpdateControl; the write is skipped while UpdateControl is refilling lists.
					this.setColorOnComboBox.SelectedIndexChanged += delegate
					{
						if (!isUpdating)
						{
							this.currentColoring.SetColorOnText = this.setColorOnComboBox.SelectedIndex == 1;
						}
					};
				}
				else
				{
					this.coloringAdapter = null;
					this.colorSchemeBuilderControl.Initialize((Coloring)null);
				}

				// Visibility is fixed here for each Initialize call; UpdateControl only changes
				// enabled states and list contents.
				this.oneScalePerLabel.Visible = this.supportsMultipleColorScales;
				this.evaluateByComboBox.Visible = this.supportsMultipleColorScales;

				this.setColorOnLabel.Visible = this.supportsSetColorOnText;
				this.setColorOnComboBox.Visible = this.supportsSetColorOnText;

				// With a null coloring this disables the editing controls, because no data table
				// is available.
				UpdateControl();
			}
			finally
			{
				isInitializing = false;
			}
		}

		/// <summary>
		/// Releases the unmanaged resources used by the <see cref="T:Elteno.Dxp.Forms.Visuals.Coloring.ColorSchemeControl"/> and its child controls and optionally releases the managed resources.
		/// </summary>
		/// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}

				// Releases the picker and the trigger subscriptions so external triggers stop
				// calling UpdateControl after disposal.
				Uninitialize();
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Adds the color scheme result to the node for streaming data.
		/// This method should be called from the computation phase of a controlled node.
		/// </summary>
		/// <param name="node">The controlled node.</param>
		/// <param name="result">The computed result from the controlled node.</param>
		public static void OnCompute(DocumentNode node, ColoringComputerResult result)
		{
			ColorSchemeBuilderControl.OnCompute(node, result);
		}

		/// <summary>
		/// Informs the control that a new result is available and should be displayed.
		/// </summary>
		public void OnNewResult()
		{
			colorSchemeBuilderControl.OnNewResult();
		}

		/// <summary>
		/// Informs the control that a result computation is in progress.
		/// </summary>
		public void OnEnterProgress()
		{
			colorSchemeBuilderControl.OnEnterProgress();
		}

		/// <summary>
		/// Can run more than once: the event manager is disposed only when present and the field is
		/// cleared afterwards.
		/// </summary>
		private void Uninitialize()
		{
			colorSchemePicker.Uninitialize();

			if (this.eventManager != null)
			{
				this.eventManager.Dispose();
				this.eventManager = null;
			}
		}

		/// <summary>
		/// Rebuilds the control from currentColoring with layout suspended, so the children are
		/// laid out once at the end. Without an adapter or a data table it disables every editing
		/// control and returns early. Otherwise it refreshes the picker, enables the point buttons,
		/// fills the mode list from the adapter's supported modes, and reloads the evaluate-by and
		/// set-color-on lists.
		/// </summary>
		private void UpdateControl()
		{
			this.SuspendLayout();
			isUpdating = true;

			colorSchemeBuilderControl.UpdateControl();

			bool dataTableAvailable = this.coloringAdapter != null && ColoringPropertyPage.HasDataTable(this.currentColoring);
			// Adding a rule needs a data table, and when the coloring sits on an axis the axis
			// must also allow new rules; table hosts have no extra check.
			bool allowAddException = dataTableAvailable && (!this.coloringAdapter.HasAxisHost || this.coloringAdapter.AxisHost.CanAddRules());

			// The list is cleared before the early return as well, so a coloring without a data
			// table shows an empty mode list.
			this.colorModeComboBox.Items.Clear();

			this.addRuleButton.Enabled = allowAddException;
			this.resetButton.Enabled = dataTableAvailable;
			this.colorSchemePicker.Enabled = dataTableAvailable;

			if (!dataTableAvailable)
			{
				this.addPointButton.Enabled = false;
				this.deletePointButton.Enabled = false;
				this.colorModeComboBox.Enabled = false;
				this.evaluateByComboBox.Enabled = false;
				this.ResumeLayout();
				return;
			}

			bool continuousExceptions = this.currentColoring.HasContinuousRuleMode;
			bool isCategoricalAxis = this.coloringAdapter.HasAxisHost && ((Axis)this.coloringAdapter.AxisHost).AxisMode == AxisMode.Categorical;

			this.colorSchemePicker.UpdateControl(this.coloringAdapter.SupportedColorModes);

			// Point editing is enabled only for a coloring in a continuous rule mode whose adapter
			// supports continuous modes; deleting also needs a point that the gradient builder can
			// delete.
			this.addPointButton.Enabled = continuousExceptions && this.coloringAdapter.SupportsContinuousColorModes;
			this.deletePointButton.Enabled = this.addPointButton.Enabled && this.colorSchemeBuilderControl.GradientBuilderHasDeletablePoints();
	
			this.colorModeComboBox.Enabled = true;
			foreach (RuleMode supportedRulemode in coloringAdapter.SupportedColorModes)
			{
				string labelForRuleMode;
				switch (supportedRulemode)
				{
					case RuleMode.Categorical:
						// Change first item to unique if not relevant.
						labelForRuleMode = isCategoricalAxis ? Properties.Resources.ColorCategoricalMode : Properties.Resources.ColorUniqueMode;
						break;
					case RuleMode.Gradient:
						labelForRuleMode = Properties.Resources.ColorGradientMode;
						break;
					case RuleMode.Fixed:
						labelForRuleMode = Properties.Resources.ColorSolidMode;
						break;
					case RuleMode.Segment:
						labelForRuleMode = Properties.Resources.ColorFixedMode;
						break;
					default:
						// An unlisted rule mode throws, so each RuleMode value that an adapter can
						// report needs a label here.
						throw new EnumNotImplementedException<RuleMode>(supportedRulemode);
				}

				// A mode whose resource label is empty is left out of the list; the entry matching
				// the coloring's current RuleMode becomes the selection.
				if (labelForRuleMode.Length > 0)
				{
					this.colorModeComboBox.Items.Add(labelForRuleMode);
					if (this.currentColoring.RuleMode == supportedRulemode)
					{
						this.colorModeComboBox.SelectedItem = labelForRuleMode;
					}
				}
			}

			List<ColoringAdapter.EvaluateColorByOption> evaluateColorByOptions = this.coloringAdapter.GetEvaluateColorByOption();
			this.evaluateByComboBox.Enabled = evaluateColorByOptions.Count > 0;
			this.evaluateByComboBox.DataSource = evaluateColorByOptions;
			// FindIndex returns -1 when no option is marked Selected, which leaves the combo box
			// with no selection.
			this.evaluateByComboBox.SelectedIndex = evaluateColorByOptions.FindIndex(i => i.Selected);

			this.isUpdating = false;

			this.setColorOnComboBox.Items.Clear();
			this.setColorOnComboBox.Items.Add(Resources.ColorSchemeControl_SetColorOn_Background);
			this.setColorOnComboBox.Items.Add(Resources.ColorSchemeControl_SetColorOn_Text);
			// Index 0 is Background and index 1 is Text, the same order that the handler added in
			// Initialize reads back.
			this.setColorOnComboBox.SelectedIndex = this.currentColoring.SetColorOnText ? 1 : 0;

			this.ResumeLayout();
		}

		/// <summary>
		/// Applies a scheme chosen in the picker. A categorical rule with no categories is imported
		/// as a palette at once; otherwise a dialog asks for the import method, and cancelling it
		/// aborts. The scheme is then checked against the host: a continuous rule is rejected for a
		/// categorical axis, or for a table host whose rule type does not support the scheme's
		/// mode.
		/// </summary>
		private void ColorPicker_SchemeSelected(ColorSchemeDefinition colorSchemeDefinition, object sender)
		{
			if (colorSchemeDefinition != null && this.coloringAdapter != null && this.currentColoring != null)
			{
				bool importCategoricalAsPalette = false;
				Coloring colorScheme = colorSchemeDefinition.ColorScheme;
				CategoricalColorRule categorySet = colorScheme.GetCategoricalColorRule();
				
				if (categorySet != null)
				{
					int currentCategoryCount;
					using (new DataViewEvaluationOnApplicationThreadSuppression())
					{
						currentCategoryCount = categorySet.Count;
					}

					if (currentCategoryCount == 0)
					{
						importCategoricalAsPalette = true;
					}
					else
					{
						using (var importMethodDialog = new CategoricalColoringImportMethodDialog())
						{
							if (importMethodDialog.ShowDialog(this) != DialogResult.OK)
							{
								return;
							}

							importCategoricalAsPalette = importMethodDialog.ImportAsPalette;
						}
					}
				}

				bool isInvalidScheme = false;
				bool hasContinuosRuleSet = colorScheme.GetContinuousColorRule() != null;

				if (this.coloringAdapter.HasAxisHost)
				{
					isInvalidScheme = hasContinuosRuleSet && ((Axis)this.coloringAdapter.AxisHost).AxisMode == AxisMode.Categorical;
				}
				else if (this.coloringAdapter.HasTableHost)
				{
					isInvalidScheme = hasContinuosRuleSet && !Coloring.SupportsRuleMode(colorScheme.RuleMode, this.currentColoring.RuleType);
				}

				// The import is abandoned only when the message box returns OK; any other result
				// goes on with the import.
				if (isInvalidScheme && MessageBoxUtilities.ShowLocalized(this, MessageBoxIcon.None, Resources.ColorSchemeControlInvalidScheme) == DialogResult.OK)
				{
					return;
				}

				this.currentColoring.Transactions.ExecuteTransaction(() =>
				{
					// The name is read before SetColoring and written back after it, inside one
					// transaction, so the coloring keeps its display name.
					string displayName = this.currentColoring.DisplayName;
					this.currentColoring.SetColoring(colorSchemeDefinition.ColorScheme, importCategoricalAsPalette);
					this.currentColoring.DisplayName = displayName;
				});
			}
		}

		/// <summary>
		/// Maps the selected label back to a RuleMode and applies it once the command history is
		/// idle. Switching between Gradient and Fixed only changes the continuous rule's
		/// IntervalMode; for example, going from Gradient to the solid entry sets Segments. Any
		/// other change of mode resets the background coloring to the new mode through
		/// IColoringHost, and a label not compared here falls back to RuleMode.Fixed.
		/// </summary>
		private void ColorModeComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (this.isUpdating || this.isHandlingSelectedIndexChangedHACK)
			{
				return;
			}

			// Set before the work is deferred and cleared in the executor's finally block, so
			// selections made before the deferred work runs are dropped.
			this.isHandlingSelectedIndexChangedHACK = true;

			Executor exe = () =>
							{
								try
								{
									RuleMode ruleMode = RuleMode.Fixed;
									string selected = (string)this.colorModeComboBox.SelectedItem;
									if (selected == Resources.ColorCategoricalMode
										|| selected == Resources.ColorUniqueMode)
									{
										ruleMode = RuleMode.Categorical;
									}
									else if (selected == Resources.ColorGradientMode)
									{
										ruleMode = RuleMode.Gradient;
									}
									else if (selected == Resources.ColorSolidMode)
									{
										ruleMode = RuleMode.Fixed;
									}

									// We want to handle these cases with IntervalMode instead
									if (this.currentColoring.RuleMode == RuleMode.Gradient && ruleMode == RuleMode.Fixed)
									{
										this.currentColoring.GetContinuousColorRule().IntervalMode = IntervalMode.Segments;
									}
									else if (this.currentColoring.RuleMode == RuleMode.Fixed && ruleMode == RuleMode.Gradient)
									{
										this.currentColoring.GetContinuousColorRule().IntervalMode = IntervalMode.Gradient;
									}
									else if (this.currentColoring.RuleMode != ruleMode)
									{
										this.currentColoring.Context.GetService<IColoringHost>().ResetBackgroundColoring(this.currentColoring, ruleMode);
									}
								}
								finally
								{
									this.isHandlingSelectedIndexChangedHACK = false;
								}
							};

			// The change runs when the command history is idle rather than inside the combo box
			// event.
			this.currentColoring.CommandHistory.ExecuteWhenIdle(() => exe());
		}

		/// <summary>
		/// Copies the chosen option's PerColumn and PerTrellis flags to the coloring, deferred and
		/// guarded the same way as the mode drop-down.
		/// </summary>
		private void EvaluateByComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (this.isUpdating || this.isHandlingEvaluatedComboBoxSelectedIndexChangedHACK)
			{
				return;
			}

			this.isHandlingEvaluatedComboBoxSelectedIndexChangedHACK = true;

			Executor exe = () =>
			{
				try
				{
					ColoringAdapter.EvaluateColorByOption option = (ColoringAdapter.EvaluateColorByOption)evaluateByComboBox.SelectedItem;
					this.currentColoring.EvaluatePerColumn = option.PerColumn;
					this.currentColoring.EvaluatePerTrellis = option.PerTrellis;
				}
				finally
				{
					this.isHandlingEvaluatedComboBoxSelectedIndexChangedHACK = false;
				}
			};

			this.currentColoring.CommandHistory.ExecuteWhenIdle(() => exe());
		}

		private void AddRuleButton_Click(object sender, EventArgs e)
		{
			this.colorSchemeBuilderControl.AddException();
		}

		private void AddPointButton_Click(object sender, EventArgs e)
		{
			// Point edits run inside a coloring transaction, so each builder change is committed
			// as one step.
			this.currentColoring.Transactions.ExecuteTransaction(colorSchemeBuilderControl.AddPoint);
		}

		private void DeletePointButton_Click(object sender, EventArgs e)
		{
			this.currentColoring.Transactions.ExecuteTransaction(colorSchemeBuilderControl.DeletePoint);
		}

		private void ResetButton_Click(object sender, EventArgs e)
		{
			if (this.currentColoring != null)
			{
				// The reset is handed to the IColoringHost service; nothing happens when no
				// coloring is bound.
				this.currentColoring.Context.GetService<IColoringHost>().ResetColoring(this.currentColoring, true);
			}
		}

		/// <summary>
		/// Saves an exportable copy of the coloring, titled after the chosen library entry.
		/// Keywords are overwritten only when the dialog returns non-empty text. A cancellation
		/// during the save returns without a message, while library errors are shown to the user,
		/// including offline cases.
		/// </summary>
		private void ColorSchemePicker_SaveToLibrary(object sender)
		{
			if (this.coloringAdapter == null || this.currentColoring == null)
			{
				return;
			}

			using (SaveLibraryEntryDialog dialog = new SaveLibraryEntryDialog(this.currentColoring.Context.GetService<AnalysisApplication>(), InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.ColorScheme), String.Empty))
			{
				if (dialog.ShowDialog(this) == DialogResult.OK)
				{
					LibraryEntry selectedLibraryEntry = dialog.SelectedLibraryEntry;
					if (selectedLibraryEntry != null)
					{
						string keywordsText = dialog.Keywords;
						if (!string.IsNullOrEmpty(keywordsText))
						{
							selectedLibraryEntry.Properties.Keywords = LibraryPropertyCollection.MakeKeywordList(keywordsText);
						}
			
						InternalLibraryManager libraryManager = this.currentColoring.Context.GetService<InternalLibraryManager>();
						try
						{
							Coloring exportableColoring = this.currentColoring.GetExportableColoring(selectedLibraryEntry.Title);
							libraryManager.Save(selectedLibraryEntry, stream => exportableColoring.SaveAs(stream), LibraryEntry.Fields.None, true);
						}
						catch (CanceledException)
						{
							return;
						}
						catch (LibraryException ex)
						{
							Elteno.Dxp.Forms.Application.Library.LibraryUtilities.ShowErrorMessageIncludingOffline(ex);
						}
					}
				}
			}
		}

		private void ColorSchemePicker_SaveToFile(object sender)
		{
			// Opens a save dialog that defaults to ColorScheme.dxpcolor; SaveFileAsCallback does
			// the actual writing.
			SaveFileHelper.SaveFileAs(Resources.ColorSchemeSaveTitle, Resources.FileTypeDescription_ColorSchemeFile, "dxpcolor", null, "ColorScheme.dxpcolor", true, SaveFileAsCallback);
		}

		private void ColorSchemePicker_SaveToDocument(object sender)
		{
			// Opens the add-to-templates dialog for the current coloring; its dialog result is not
			// checked.
			using (AddToTemplatesDialog dialog = new AddToTemplatesDialog())
			{
				dialog.Initialize(this.currentColoring);
				dialog.ShowDialog(this);
			}
		}

		/// <summary>
		/// Re-evaluated whenever the gradient marking changes; a hidden delete button stays
		/// disabled.
		/// </summary>
		private void GradientControl_MarkingChanged(object sender, EventArgs e)
		{
			this.deletePointButton.Enabled = this.deletePointButton.Visible && this.colorSchemeBuilderControl.GradientBuilderHasDeletablePoints();
		}

		private void SaveFileAsCallback(SaveFileHelper.SaveCallbackParameters parameters)
		{
			// Tells the save helper whether PerformSave wrote the file.
			parameters.Success = this.PerformSave(parameters.Filename);
		}

		/// <summary>
		/// Creates or truncates the file, then saves an exportable coloring titled with the file
		/// name without its extension, so Reds.dxpcolor gives the title Reds. Only a
		/// SerializationException is caught: it shows an error dialog and returns false, and the
		/// file has already been created by then. Other exceptions propagate to the caller.
		/// </summary>
		private bool PerformSave(string filename)
		{
			using (Stream stream = File.Open(filename, FileMode.Create, FileAccess.Write))
			{
				try
				{
					string title = Path.GetFileNameWithoutExtension(filename);
					this.currentColoring.GetExportableColoring(title).SaveAs(stream);
				}
				catch (SerializationException ex)
				{
					Elteno.Dxp.Forms.Framework.ErrorDialog.ShowDialog(Resources.ColorSchemeSaveTitle, Localization.Format(Resources.SaveFileUnknownError, filename), ex);
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Builds the child controls and applies their layout from resources. A one-row table holds
		/// three panels with the mode, evaluate-by and set-color-on label and combo box pairs. Each
		/// button and combo box gets its handler here, except setColorOnComboBox, whose handler is
		/// added in Initialize.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(ColorSchemeControl));
			this.addPointButton = new Button();
			this.deletePointButton = new Button();
			this.addRuleButton = new Button();
			this.resetButton = new Button();
			this.colorModeComboBox = new ComboBox();
			this.modeLabel = new Label();
			this.evaluateByComboBox = new ComboBox();
			this.oneScalePerLabel = new Label();
			this.setColorOnComboBox = new ComboBox();
			this.setColorOnLabel = new Label();
			this.colorSchemePicker = new ColorSchemePicker();
			this.colorSchemeBuilderControl = new ColorSchemeBuilderControl();
			this.dropDowntableLayoutPanel = new TableLayoutPanel();
			this.panel1 = new Panel();
			this.panel2 = new Panel();
			this.panel3 = new Panel();
			this.dropDowntableLayoutPanel.SuspendLayout();
			this.panel1.SuspendLayout();
			this.panel2.SuspendLayout();
			this.panel3.SuspendLayout();
			this.SuspendLayout();

			// addPointButton
			resources.ApplyResources(this.addPointButton, "addPointButton");
			this.addPointButton.Name = "addPointButton";
			this.addPointButton.UseVisualStyleBackColor = true;
			this.addPointButton.Click += AddPointButton_Click;

			// deletePointButton
			resources.ApplyResources(this.deletePointButton, "deletePointButton");
			this.deletePointButton.Name = "deletePointButton";
			this.deletePointButton.UseVisualStyleBackColor = true;
			this.deletePointButton.Click += DeletePointButton_Click;

			// addRuleButton
			resources.ApplyResources(this.addRuleButton, "addRuleButton");
			this.addRuleButton.Name = "addRuleButton";
			this.addRuleButton.UseVisualStyleBackColor = true;
			this.addRuleButton.Click += AddRuleButton_Click;

			// resetButton
			resources.ApplyResources(this.resetButton, "resetButton");
			this.resetButton.Name = "resetButton";
			this.resetButton.UseVisualStyleBackColor = true;
			this.resetButton.Click += ResetButton_Click;

			// colorModeComboBox
			resources.ApplyResources(this.colorModeComboBox, "colorModeComboBox");
			this.colorModeComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			this.colorModeComboBox.FormattingEnabled = true;
			this.colorModeComboBox.Name = "colorModeComboBox";
			this.colorModeComboBox.SelectedIndexChanged += ColorModeComboBox_SelectedIndexChanged;

			// modeLabel
			resources.ApplyResources(this.modeLabel, "modeLabel");
			this.modeLabel.Name = "modeLabel";

			// evaluateByComboBox
			resources.ApplyResources(this.evaluateByComboBox, "evaluateByComboBox");
			this.evaluateByComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			this.evaluateByComboBox.FormattingEnabled = true;
			this.evaluateByComboBox.Name = "evaluateByComboBox";
			this.evaluateByComboBox.SelectedIndexChanged += EvaluateByComboBox_SelectedIndexChanged;

			// oneScalePerLabel
			resources.ApplyResources(this.oneScalePerLabel, "oneScalePerLabel");
			this.oneScalePerLabel.Name = "oneScalePerLabel";

			// setColorOnComboBox
			resources.ApplyResources(this.setColorOnComboBox, "setColorOnComboBox");
			this.setColorOnComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			this.setColorOnComboBox.FormattingEnabled = true;
			this.setColorOnComboBox.Name = "setColorOnComboBox";

			// setColorOnLabel
			resources.ApplyResources(this.setColorOnLabel, "setColorOnLabel");
			this.setColorOnLabel.Name = "setColorOnLabel";

			// colorSchemePicker
			resources.ApplyResources(this.colorSchemePicker, "colorSchemePicker");
			this.colorSchemePicker.Name = "colorSchemePicker";

			// colorSchemeBuilderControl
			resources.ApplyResources(this.colorSchemeBuilderControl, "colorSchemeBuilderControl");
			this.colorSchemeBuilderControl.BackColor = SystemColors.Window;
			this.colorSchemeBuilderControl.Name = "colorSchemeBuilderControl";

			// dropDowntableLayoutPanel
			resources.ApplyResources(this.dropDowntableLayoutPanel, "dropDowntableLayoutPanel");
			this.dropDowntableLayoutPanel.Controls.Add(this.panel1, 0, 0);
			this.dropDowntableLayoutPanel.Controls.Add(this.panel2, 1, 0);
			this.dropDowntableLayoutPanel.Controls.Add(this.panel3, 2, 0);
			this.dropDowntableLayoutPanel.Name = "dropDowntableLayoutPanel";

			// panel1
			this.panel1.Controls.Add(this.modeLabel);
			this.panel1.Controls.Add(this.colorModeComboBox);
			resources.ApplyResources(this.panel1, "panel1");
			this.panel1.Name = "panel1";

			// panel2
			this.panel2.Controls.Add(this.oneScalePerLabel);
			this.panel2.Controls.Add(this.evaluateByComboBox);
			resources.ApplyResources(this.panel2, "panel2");
			this.panel2.Name = "panel2";

			// panel3
			this.panel3.Controls.Add(this.setColorOnLabel);
			this.panel3.Controls.Add(this.setColorOnComboBox);
			resources.ApplyResources(this.panel3, "panel3");
			this.panel3.Name = "panel3";

			// ColorSchemeControl
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.dropDowntableLayoutPanel);
			this.Controls.Add(this.colorSchemePicker);
			this.Controls.Add(this.resetButton);
			this.Controls.Add(this.colorSchemeBuilderControl);
			this.Controls.Add(this.addRuleButton);
			this.Controls.Add(this.deletePointButton);
			this.Controls.Add(this.addPointButton);
			this.Name = "ColorSchemeControl";
			this.dropDowntableLayoutPanel.ResumeLayout(false);
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			this.panel2.ResumeLayout(false);
			this.panel2.PerformLayout();
			this.panel3.ResumeLayout(false);
			this.panel3.PerformLayout();
			this.ResumeLayout(false);
		}
	}
}
