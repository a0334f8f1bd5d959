/*
 * Edits the HTML source of an HtmlTextArea model in a Scintilla text box and writes the text back
 * to the model's HtmlContent on save, then redraws sanitizer annotations. Toolbar actions insert
 * images, configurable controls and, when licensed, custom JavaScripts, or set the background
 * color and image, with model changes wrapped in transactions. A side list shows the scripts
 * first, then the controls in the order their tokens appear in the editor text; the buttons below
 * it act on the selected row. An event manager rebuilds that list whenever the model's controls,
 * scripts or HTML change. A timer keeps the save button enabled only while the editor text differs
 * from the model.
 */
namespace Elteno.Dxp.Forms.WebView.Plots
{
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.IO;
	using System.Linq;
	using System.Windows.Forms;
	using Panel = System.Windows.Forms.Panel;
	using Elteno.Dxp.Application.Extension;
	using Elteno.Dxp.Application.Filters;
	using Elteno.Dxp.Application.HtmlTextAreaControls;
	using Elteno.Dxp.Application.UserPreferences;
	using Elteno.Dxp.Application.Visuals.Miniatures;
	using Elteno.Dxp.Application.Visuals;
	using Elteno.Dxp.Application;
	using Elteno.Dxp.Drawing;
	using Elteno.Dxp.Forms.Properties;
	using Elteno.Dxp.Forms.Scintilla;
	using Elteno.Dxp.Forms.Visuals.HtmlTextAreaSupport;
	using Elteno.Dxp.Forms.Visuals;
	using Elteno.Dxp.Framework.ApplicationModel;
	using Elteno.Dxp.Framework.DocumentModel;
	using Elteno.Dxp.Framework.Drawing;
	using Elteno.Dxp.Framework.Html;
	using Elteno.Dxp.Framework.Preferences;
	using Elteno.Dxp.Internal;
	using ScintillaNET;
	using LicenseManager = Elteno.Dxp.Framework.License.LicenseManager;

	[DoNotUseOutsideAssembly]
	internal class HtmlTextAreaSourceEditor : HtmlTextAreaEditor
	{
		private const int AnnotationStyleIndex = 30; // The last available index.
		private const int IndicatorIndex = 5; //Temporarily using this as all color indicators exist for it.
		private const string JavaScriptImageKey = "JavaScript";
		private const string PropertyControlImageKey = "PropertyControl";
		/// <summary>
		/// Used by the timer tick to skip work when it runs off the application thread.
		/// </summary>
		private readonly ApplicationThread applicationThread;
		/// <summary>
		/// Read once from the license manager in the model constructor. It gates the JavaScript
		/// toolbar button and every edit, move and delete of a script.
		/// </summary>
		private readonly bool isAuthorScriptsEnabled;
		private readonly ScintillaTextBox scintilla;
		private ColorPicker colorPicker;
		private IContainer components;
		private ToolStrip editToolStrip;
		private ToolStripButton saveButton;
		private ToolStripButton addImageButton;
		private OpenFileDialog openFileDialog;
		private ToolStripDropDownButton backgroundImageDropDownButton;
		private ToolStripMenuItem browseBackgroundImageButton;
		private ToolStripMenuItem removeBackgroundImageButton;
		private ToolStripButton backgroundColorButton;
		private Panel editPanel;
		private Panel editControlPanel;
		private Button formatControlButton;
		private Button editControlButton;
		private ListView controlListView;
		private ImageList iconImageList;
		private ToolStripSeparator toolStripSeparator1;
		private ToolStripMenuItem settingsBackgroundImageButton;
		private Timer toolstripTimer;
		private Button moveDownButton;
		private Button moveUpButton;

		/// <summary>
		/// Holds the model triggers that rebuild the list. Dispose disposes it and sets it to null.
		/// </summary>
		private ExternalEventManager eventManager = new ExternalEventManager();


		/// <summary>
		/// Initializes a new instance of the <see cref="HtmlTextAreaSourceEditor"/> class.
		/// Used by the designer.
		/// </summary>
		public HtmlTextAreaSourceEditor()
		{
			// Only builds the designer layout. The scintilla box, the service lookups and the
			// event wiring happen only in the model constructor.
			InitializeComponent();
		}

		public HtmlTextAreaSourceEditor(Form owner, HtmlTextArea model)
		: base(owner, model)
		{
			this.applicationThread = model.Context.GetService<ApplicationThread>();

			// The designer code must run first because it creates the image list, tool strip and
			// list view that the following steps fill and wire.
			this.InitializeComponent();
			this.SetupIconImageList();

			// Each control type in the registry becomes a tool strip item, appended after the
			// designer's four buttons. Clicking one calls AddControl with its factory.
			foreach (ToolStripItem item in HtmlTextAreaFormsExtensions.CreateControlButtons(model.Context.GetService<HtmlTextAreaControlRegistry>(), new Action<HtmlTextAreaControlFactory>(this.AddControl)))
			{
				this.editToolStrip.Items.Add(item);
			}

			LicenseManager licenseManager = model.Context.GetService<LicenseManager>();
			this.isAuthorScriptsEnabled = licenseManager.IsEnabled(CustomLicense.Functions.AuthorScripts);
			if (this.isAuthorScriptsEnabled)
			{
				var addJavaScriptButton = new ToolStripButton
				{
					DisplayStyle = ToolStripItemDisplayStyle.Image,
					Text = Resources.HtmlTextAreaSourceEditorInsertJavaScript,
					Image = Resources.HtmlTextAreaInsertJavaScript
				};
				addJavaScriptButton.Click += (sender, args) => this.AddNewCustomJavaScript();
				this.editToolStrip.Items.Add(addJavaScriptButton);
			}

			this.editControlButton.Click += (sender, args) => this.EditSelectedItem();
			this.controlListView.DoubleClick += (sender, args) => this.EditSelectedItem();
			this.moveUpButton.Click += (sender, args) => this.MoveSelectedJavaScript(-1);
			this.moveDownButton.Click += (sender, args) => this.MoveSelectedJavaScript(1);

			// The editor starts with the model's current HTML, so IsModified is false until the
			// user types.
			this.scintilla = new ScintillaTextBox
			{
				Dock = DockStyle.Fill,
				SyntaxHighlightLanguage = ScintillaTextBox.Language.Html,
				ShowLineNumbers = false,
				WordWrap = true,
				Text = this.Model.HtmlContent
			};
			// Ctrl+S saves the same way as the save button.
			this.scintilla.KeyDown += (sender, e) =>
			{
				if (e.Control && e.KeyCode == Keys.S)
				{
					this.SaveModel();
				}
			};
			// Delete only removes script rows. RemoveSelectedJavaScript does nothing when a
			// control row is selected.
			this.controlListView.KeyDown += (sender, e) =>
			{
				if (e.KeyCode == Keys.Delete)
				{
					this.RemoveSelectedJavaScript();
				}
			};

			var styles = this.scintilla.ScintillaStyles;
			if (styles != null)
			{
				// Style 30 formats the sanitizer annotations added in UpdateAnnotations.
				Style styleAnnotation = styles[HtmlTextAreaSourceEditor.AnnotationStyleIndex];
				styleAnnotation.ForeColor = Color.DarkRed;
				styleAnnotation.BackColor = Color.FromArgb(245, 245, 245);
			}

			var indicators = this.scintilla.Scintillaindicators;
			if (indicators != null)
			{
				// Indicator 5 marks the span of each sanitizer message that has a position within
				// its line. UpdateAnnotations clears it before redrawing.
				Indicator indicator = indicators[HtmlTextAreaSourceEditor.IndicatorIndex];
				indicator.Color = Color.DarkRed;
				indicator.Style = IndicatorStyle.TT;
			}

			this.editPanel.Controls.Add(this.scintilla);

			// Any of these four triggers rebuilds the list: the controls list, the HTML content,
			// the scripts list, or the script text inside any script.
			this.eventManager.AddEventHandler(this.UpdateControlsListView, Trigger.CreatePropertyTrigger(this.Model.Controls, DocumentNodeListBase<HtmlTextAreaControl>.PropertyNames.Items),
				Trigger.CreatePropertyTrigger(this.Model, HtmlTextArea.PropertyNames.HtmlContent),
				Trigger.CreatePropertyTrigger(this.Model.CustomJavaScripts, DocumentNodeListBase<ManagedJavaScript>.PropertyNames.Items),
				Trigger.CreateSubTreeTrigger(this.Model.CustomJavaScripts, typeof(ManagedJavaScript), ManagedJavaScript.PropertyNames.ManagedScript));
			// The list and annotations are built once here because the triggers only fire on later
			// changes.
			this.UpdateControlsListView();
			this.UpdateAnnotations();
		}

		protected override string HelpKeyword
		{
			get { return "306019"; }
		}

		private ColorPicker ColorPicker
		{
			// Created on first use and reused after that. Picking a color sets the model's
			// background color, and reset clears it through the model.
			get
			{
				if (this.colorPicker == null)
				{
					this.colorPicker = new ColorPicker
					{
						Colors = ColorPalette.PaletteColors,
						ShowResetButton = true
					};
					this.colorPicker.ItemChanged += (sender, args) => this.Model.BackgroundColor = this.ColorPicker.Color;
					this.colorPicker.ColorReset += (sender, e) => this.Model.ResetBackgroundColor();
					this.colorPicker.Initialize();
				}

				return this.colorPicker;
			}
		}

		/// <summary>
		/// Control rows carry the control's FormattedId string as their Tag, and script rows carry
		/// the ManagedJavaScript object. So this returns null for a script row, for no selection,
		/// or when the id no longer resolves in the model.
		/// </summary>
		private HtmlTextAreaControl SelectedControl
		{
			get
			{
				if (this.controlListView.SelectedItems.Count < 1)
				{
					return null;
				}

				string formattedId = this.controlListView.SelectedItems[0].Tag as string;
				if (string.IsNullOrEmpty(formattedId))
				{
					return null;
				}

				HtmlTextAreaControl control;
				if (!this.Model.Controls.TryGetControl(formattedId, out control))
				{
					return null;
				}

				return control;
			}
		}

		/// <summary>
		/// Returns null for control rows, because their Tag is a string and the as-cast fails.
		/// </summary>
		private ManagedJavaScript SelectedJavaScript
		{
			get
			{
				if (this.controlListView.SelectedItems.Count < 1)
				{
					return null;
				}

				return this.controlListView.SelectedItems[0].Tag as ManagedJavaScript;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (this.components != null)
				{
					this.components.Dispose();
				}

				// Setting the field to null makes a second Dispose call skip the event manager.
				if (this.eventManager != null)
				{
					this.eventManager.Dispose();
					this.eventManager = null;
				}
			}

			base.Dispose(disposing);
		}

		protected override bool IsModified()
		{
			// Compares the live editor text with the last saved model content, so edits that
			// restore the saved text count as unmodified.
			return !IsEqualNullNormalized(this.scintilla.Text, this.Model.HtmlContent);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			// Polling starts only once the form is loaded, which means the save button state is
			// never updated before then.
			this.toolstripTimer.Start();
		}

		/// <summary>
		/// The order matters: UpdateAnnotations sanitizes Model.HtmlContent, not the editor text,
		/// so the model must be updated first. The HtmlContent trigger also rebuilds the list.
		/// </summary>
		protected override void SaveModel()
		{
			this.Model.HtmlContent = this.scintilla.Text;
			this.UpdateAnnotations();
		}

		/// <summary>
		/// Returns null when the action has no view mode, and UpdateControlsListView then leaves
		/// that control out. For example, label "Run" with view mode "Table" gives "Run (Table)".
		/// </summary>
		private static ListViewItem CreateListViewItemFor(ActionControl actionControl)
		{
			var viewMode = actionControl.ViewMode;
			if (viewMode == null)
			{
				return null;
			}

			var viewModeName = viewMode.DisplayName;
			var label = actionControl.Label + " (" + viewModeName + ")";
			var iconKey = HtmlTextAreaControlTypeIdentifiers.Action.Name;

			return new ListViewItem(label, iconKey);
		}

		private static ListViewItem CreateListViewItemFor(ManagedJavaScript control)
		{
			// Only script rows get their Tag set here. Control rows are tagged later with their
			// FormattedId.
			return new ListViewItem(control.DisplayName, JavaScriptImageKey) { Tag = control };
		}

		private static ListViewItem CreateListViewItemFor(PropertyControl propertyControl)
		{
			string typename = string.Empty;
			// The render type's display name is appended in parentheses when one is known;
			// otherwise only the property name is shown. A control without a data property gets no
			// row.
			TypeIdentifier typeId = HtmlTextAreaControlTypeIdentifiers.RenderTypeToTypeIdentifier(propertyControl.RenderType);
			if (typeId != null)
			{
				typename = " (" + typeId.DisplayName + ")";
			}

			return propertyControl.DataProperty == null ? null : new ListViewItem(propertyControl.DataProperty.Metadata.Name + typename, PropertyControlImageKey);
		}

		private static ListViewItem CreateListViewItemFor(MiniatureVisualizationControl miniVisControl)
		{
			// Takes the display name of the first axis expression only, or the "none" resource
			// text when the axis has no expressions.
			Func<global::Elteno.Dxp.Data.Expressions.PlotExpressionParsed, string> getDisplayname = parsed =>
			{
				foreach (var expr in parsed.AxisExpressions)
				{
					return expr.GetDisplayName(null, false, false, null);
				}

				return Resources.AxisSelectorMenuNone;
			};

			if (miniVisControl.Visual.TypeId == VisualTypeIdentifiers.BulletGraphMiniatureVisualization)
			{
				var visual = miniVisControl.Visual.As<BulletGraphMiniatureVisualization>();
				var label = getDisplayname(visual.ValueAxis.PlotExpression);
				var iconKey = HtmlTextAreaControlTypeIdentifiers.BulletGraphControl.Name;

				return new ListViewItem(label, iconKey);
			}
			if (miniVisControl.Visual.TypeId == VisualTypeIdentifiers.CalculatedValueMiniatureVisualization)
			{
				var visual = miniVisControl.Visual.As<CalculatedValueMiniatureVisualization>();
				var label = getDisplayname(visual.ValueAxis.PlotExpression);
				var iconKey = HtmlTextAreaControlTypeIdentifiers.CalculatedValueControl.Name;

				return new ListViewItem(label, iconKey);
			}
			if (miniVisControl.Visual.TypeId == VisualTypeIdentifiers.SparklineMiniatureVisualization)
			{
				var visual = miniVisControl.Visual.As<SparklineMiniatureVisualization>();

				// The X expressions are joined with no separator. For example, Y "Sales" with X
				// expressions "Year" and "Month" gives "Y: Sales , X:YearMonth".
				var label = "Y: " + getDisplayname(visual.YAxis.PlotExpression) + " , X:";
				foreach (var expr in visual.XAxis.PlotExpression.AxisExpressions)
				{
					label += expr.GetDisplayName(null, false, false, null);
				}

				var iconKey = HtmlTextAreaControlTypeIdentifiers.SparklineControl.Name;

				return new ListViewItem(label, iconKey);
			}
			if (miniVisControl.Visual.TypeId == VisualTypeIdentifiers.IconMiniatureVisualization)
			{
				var visual = miniVisControl.Visual.As<IconMiniatureVisualization>();
				var label = getDisplayname(visual.IconAxis.PlotExpression);
				var iconKey = HtmlTextAreaControlTypeIdentifiers.IconControl.Name;

				return new ListViewItem(label, iconKey);
			}
			// Any other miniature type gets no row.
			return null;
		}

		private static ListViewItem CreateListViewItemFor(FilterControl filterControl)
		{
			var filterReference = filterControl.FilterReference;
			if (filterReference == null)
			{
				return null;
			}

			var label = filterReference.DataColumnReference.Properties.Name;
			// The filter type name is also the image key registered for that filter in
			// SetupIconImageList.
			var iconKey = filterReference.TypeId.Name;

			return new ListViewItem(label, iconKey);
		}

		/// <summary>
		/// The control is added to the model before its dialog opens, inside one aggregated
		/// transaction. OK pastes the control's token at the caret, saves and commits. Ignore
		/// commits without inserting a token. Any other result disposes the transaction without a
		/// commit.
		/// </summary>
		private void AddControl(HtmlTextAreaControlFactory factory)
		{
			using (AggregatedTransactionHandle transaction = this.Model.Transactions.BeginAggregatedTransaction())
			{
				HtmlTextAreaControl control = this.Model.Controls.AddAndConfigure(factory, string.Empty);
				DialogResult result = control.Configure(this);
				if (result == DialogResult.OK)
				{
					this.scintilla.Paste(control.GetToken());
					this.SaveModel();
					transaction.Commit();
				}
				else if (result == DialogResult.Ignore)
				{
					transaction.Commit();
				}
			}
		}

		private void AddImageButtonClick(object sender, EventArgs e)
		{
			this.ShowFileDialog(stream =>
			{
				using (SfImage image = SfImage.FromStream(stream))
				{
					string imageKey = this.Model.Images.AddFromImage(image);
					// The img tag points at the key returned by the model's image store and fixes
					// the size to the image's own pixels. For example, a 200 by 100 image gets
					// width: 200px and height: 100px.
					this.scintilla.PasteFormat("<img src=\"{0}\" style=\"border: 0; width: {1}px; height: {2}px;\"/>", imageKey, image.Width, image.Height);
				}

				// Saving inside the callback puts the new image and the updated HTML in the same
				// transaction that ShowFileDialog opens.
				this.SaveModel();
			});
		}

		private void AddNewCustomJavaScript()
		{
			using (AggregatedTransactionHandle transaction = this.Model.Transactions.BeginAggregatedTransaction())
			{
				// The script is added before its dialog opens. Only OK commits the transaction.
				// The true argument marks a new script, while EditSelectedItem passes false.
				var newManagedJavaScript = new ManagedJavaScript();
				this.Model.CustomJavaScripts.Add(newManagedJavaScript);
				if (newManagedJavaScript.Configure(this, true) == DialogResult.OK)
				{
					transaction.Commit();
				}
			}
		}

		private void BackgroundColorButtonClick(object sender, EventArgs e)
		{
			// The popup opens just below the button: its left edge and bottom edge, converted to
			// screen coordinates.
			int x = this.backgroundColorButton.Bounds.Location.X;
			int y = this.backgroundColorButton.Bounds.Location.Y + this.backgroundColorButton.Bounds.Height;
			this.ColorPicker.Show(this.PointToScreen(new Point(x, y)));
		}

		private void BackgroundImageDropDownButtonOpening(object sender, EventArgs e)
		{
			// Remove is offered only while the model has a background image key.
			this.removeBackgroundImageButton.Enabled = !string.IsNullOrEmpty(this.Model.BackgroundImageKey);
		}

		private void BrowseBackgroundImageButtonClick(object sender, EventArgs e)
		{
			this.ShowFileDialog(stream =>
			{
				using (SfImage image = SfImage.FromStream(stream))
				{
					this.Model.BackgroundImage = image;
				}
			});
		}

		private void ControlListViewSelectedIndexChanged(object sender, EventArgs e)
		{
			this.UpdateControlsListViewButtons();

			HtmlTextAreaControl control = this.SelectedControl;
			if (control == null)
			{
				return;
			}

			string token = control.GetToken();
			string scintillaText = this.scintilla.Text;
			// Only the first occurrence of the token is selected. Scintilla positions are byte
			// offsets, so the text before the token is converted to a byte count in the editor's
			// encoding. For example, with UTF-8, a single "é" before the token is one character
			// but two bytes, so the selection starts at 2.
			int charPosition = scintillaText.IndexOf(token, StringComparison.Ordinal);

			if (charPosition >= 0)
			{
				string substring = scintillaText.Substring(0, charPosition);
				int bytePosition = this.scintilla.Encoding.GetByteCount(substring);
				this.scintilla.SelectionStart = bytePosition;
				// The length is the token's character count, used as is.
				this.scintilla.SelectionLength = token.Length;
				this.scintilla.Focus();
			}
		}

		private void EditSelectedItem()
		{
			// Controls take precedence over scripts. A script can be edited only when the
			// author-scripts license was enabled at construction.
			var control = this.SelectedControl;
			if (control != null)
			{
				using (AggregatedTransactionHandle transaction = this.Model.Transactions.BeginAggregatedTransaction())
				{
					if (control.Configure(this) == DialogResult.OK)
					{
						transaction.Commit();
						// Rebuilds the list after the commit so the row label matches the new
						// configuration.
						this.UpdateControlsListView();
					}
				}
			}
			else
			{
				var javaScript = this.SelectedJavaScript;
				if (javaScript != null && this.isAuthorScriptsEnabled)
				{
					using (AggregatedTransactionHandle transaction = this.Model.Transactions.BeginAggregatedTransaction())
					{
						if (javaScript.Configure(this, false) == DialogResult.OK)
						{
							transaction.Commit();
						}
					}
				}
			}
		}

		private void FormatControlButtonClick(object sender, EventArgs e)
		{
			using (AggregatedTransactionHandle transaction = this.Model.Transactions.BeginAggregatedTransaction())
			{
				// Opens for the selected control. UpdateControlsListViewButtons enables this
				// button only when a control row is selected.
				using (var controlLayoutDialog = new HtmlTextAreaControlLayoutDialog(this.SelectedControl))
				{
					var result = controlLayoutDialog.ShowDialog(this);
					if (result == DialogResult.OK)
					{
						transaction.Commit();
					}
				}
			}
		}

		private void MoveSelectedJavaScript(int delta)
		{
			var javaScript = this.SelectedJavaScript;
			if (javaScript != null && this.isAuthorScriptsEnabled)
			{
				int sourceIndex = this.Model.CustomJavaScripts.IndexOf(javaScript);
				// The target index is clamped to the list bounds, so moving past an end stays put.
				// For example, with 3 scripts, moving index 2 down gives min(max(3, 0), 2) = 2,
				// which is Move(2, 2).
				int destinationIndex = Math.Min(Math.Max(sourceIndex + delta, 0), this.Model.CustomJavaScripts.Count - 1);
				this.Model.CustomJavaScripts.Move(sourceIndex, destinationIndex);
			}
		}

		private void RemoveBackgroundImageButtonClick(object sender, EventArgs e)
		{
			this.Model.BackgroundImage = null;
		}

		private void RemoveSelectedJavaScript()
		{
			var javaScript = this.SelectedJavaScript;
			if (javaScript != null && this.isAuthorScriptsEnabled)
			{
				// The scripts-list trigger then rebuilds the list view, which drops the row.
				this.Model.CustomJavaScripts.Remove(javaScript);
			}
		}

		private void SaveButtonClick(object sender, EventArgs e)
		{
			this.SaveModel();
		}

		private void SettingsBackgroundImageButtonClick(object sender, EventArgs e)
		{
			var dialog = new HtmlTextAreaBackgroundImageSettingsDialog(this.Model);
			dialog.ShowDialog(MainForm.Current);
		}

		private void SetupIconImageList()
		{
			// The keys must match the keys that the CreateListViewItemFor overloads pass as image
			// keys. A row whose key has no image here shows no icon.
			this.iconImageList.Images.Add(HtmlTextAreaControlTypeIdentifiers.Action.Name, Resources.ActionControlIcon16x16);
			this.iconImageList.Images.Add(HtmlTextAreaControlTypeIdentifiers.BulletGraphControl.Name, Resources.BulletGraphIcon16x16);
			this.iconImageList.Images.Add(HtmlTextAreaControlTypeIdentifiers.CalculatedValueControl.Name, Resources.CalculatedValueColumn16x16);
			this.iconImageList.Images.Add(HtmlTextAreaControlTypeIdentifiers.SparklineControl.Name, Resources.SparklineIcon16x16);
			this.iconImageList.Images.Add(PropertyControlImageKey, Resources.PropertyControlIcon16x16);
			this.iconImageList.Images.Add(HtmlTextAreaControlTypeIdentifiers.IconControl.Name, Resources.IconControlIcon16x16);

			this.iconImageList.Images.Add(FilterTypeIdentifiers.ListBoxFilter.Name, Resources.ListBoxFilter);
			this.iconImageList.Images.Add(FilterTypeIdentifiers.CheckBoxHierarchyFilter.Name, Resources.HierarchyFilter);
			this.iconImageList.Images.Add(FilterTypeIdentifiers.CheckBoxFilter.Name, Resources.CheckBoxFilter);
			this.iconImageList.Images.Add(FilterTypeIdentifiers.ItemFilter.Name, Resources.ItemFilter);
			this.iconImageList.Images.Add(FilterTypeIdentifiers.RadioButtonFilter.Name, Resources.RadioButtonFilter);
			this.iconImageList.Images.Add(FilterTypeIdentifiers.RangeFilter.Name, Resources.RangeFilter);
			this.iconImageList.Images.Add(FilterTypeIdentifiers.TextFilter.Name, Resources.TextFilter);

			this.iconImageList.Images.Add(JavaScriptImageKey, Resources.JavaScriptIcon16x16);
		}

		private void ShowFileDialog(Action<Stream> handleFile)
		{
			try
			{
				DialogResult result = this.openFileDialog.ShowDialog(this);
				if (result != DialogResult.OK)
				{
					return;
				}

				using (FileStream stream = File.OpenRead(this.openFileDialog.FileName))
				{
					// The file stream is open only while the handler runs, and the handler runs
					// inside one model transaction.
					this.Model.Transactions.ExecuteTransaction(() => handleFile(stream));
				}
			}
			catch (ArgumentException)
			{
				// No actions - will result in empty file name
			}
		}

		private void ToolstripTimerTick(object sender, EventArgs e)
		{
			// The designer sets the timer to 300 ms, so the save button's enabled state follows
			// IsModified at that rate.
			if (!this.applicationThread.IsCurrentThreadApplicationThread)
			{
				return;
			}

			this.saveButton.Enabled = this.IsModified();
		}

		private void UpdateAnnotations()
		{
			// Old marks are cleared first, so turning off the sanitation preference leaves the
			// editor with no annotations.
			this.scintilla.ClearAnnotations();
			this.scintilla.ClearIndicators(IndicatorIndex);

			var textAreaPreferences = this.Model.Context.GetService<PreferenceManager>().GetPreference<TextAreaPreferences>();
			if (textAreaPreferences.PerformHtmlSanitation)
			{
				var sanitizeResult = HtmlSanitizer.SanitizeHtml(this.Model.HtmlContent);
				foreach (var msg in sanitizeResult.GetMessages())
				{
					// Each message adds an annotation under its line. An underline is drawn only
					// when the message gives a position within the line; -1 means it has none.
					this.scintilla.AddAnnotation(msg.LineIndex, msg.Message, AnnotationStyleIndex);
					if (msg.IndexInLine > -1)
					{
						this.scintilla.AddIndicator(msg.LineIndex, msg.IndexInLine, msg.Length, IndicatorIndex);
					}
				}
			}
		}

		private void UpdateControlsListView()
		{
			// The selected row's tag is saved first, because Clear below drops the selection along
			// with every item.
			object selectedTag = this.controlListView.SelectedItems.Count > 0 ? this.controlListView.SelectedItems[0].Tag : null;

			this.controlListView.Clear();

			var collection = this.controlListView.Items;

			// item is reset per control, so a control that matches none of the four types, or
			// whose builder returns null, gets no row of its own. No earlier item is retagged or
			// added a second time.
			ListViewItem item = null;

			// Scripts always come first, in the model's order, and are never filtered by the
			// editor text.
			foreach (ManagedJavaScript managedJavaScript in this.Model.CustomJavaScripts)
			{
				item = HtmlTextAreaSourceEditor.CreateListViewItemFor(managedJavaScript);
				collection.Add(item);
			}

			var items = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<ListViewItem, int>>();

			foreach (HtmlTextAreaControl control in this.Model.Controls)
			{
				item = null;
				var actionControl = control as ActionControl;
				if (actionControl != null)
				{
					item = HtmlTextAreaSourceEditor.CreateListViewItemFor(actionControl);
				}

				var propertyControl = control as PropertyControl;
				if (propertyControl != null)
				{
					item = HtmlTextAreaSourceEditor.CreateListViewItemFor(propertyControl);
				}

				var miniVisControl = control as MiniatureVisualizationControl;
				if (miniVisControl != null)
				{
					item = HtmlTextAreaSourceEditor.CreateListViewItemFor(miniVisControl);
				}

				var filterControl = control as FilterControl;
				if (filterControl != null)
				{
					item = HtmlTextAreaSourceEditor.CreateListViewItemFor(filterControl);
				}

				//Insert in a temporary List at the right index
				if (item != null)
				{
					item.Tag = control.FormattedId;
					// A control whose token is not in the editor text gets no row. The rest are
					// ordered by where their token first appears. The editor text is used here, so
					// unsaved edits affect both order and visibility.
					int indexInText = this.scintilla.Text.IndexOf(control.GetToken(), StringComparison.Ordinal);
					if (indexInText >= 0)
					{
						items.Add(new System.Collections.Generic.KeyValuePair<ListViewItem, int>(item, indexInText));
					}
				}
			}

			//Add the items to the lists Item-property.
			items.Sort((a, b) => a.Value.CompareTo(b.Value));
			collection.AddRange(items.Select(kvp => kvp.Key).ToArray());


			if (selectedTag != null)
			{
				for (int i = 0; i < collection.Count; i++)
				{
					// Selection is restored by Equals on the tag: by string value for controls and
					// by object equality for scripts. A row that disappeared simply stays
					// unselected.
					if (selectedTag.Equals(collection[i].Tag))
					{
						this.controlListView.SelectedIndices.Add(i);
						break;
					}
				}
			}

			// The whole side panel is hidden when there are no scripts and no listed controls.
			this.editControlPanel.Visible = collection.Count > 0;

			this.UpdateControlsListViewButtons();
		}

		private void UpdateControlsListViewButtons()
		{
			// With a control selected, edit follows the control's EnableEditMode, format is
			// available, and the move buttons are hidden.
			if (this.SelectedControl != null)
			{
				this.editControlButton.Enabled = this.SelectedControl.EnableEditMode;
				this.formatControlButton.Enabled = true;
				this.formatControlButton.Visible = true;
				this.moveDownButton.Visible = false;
				this.moveUpButton.Visible = false;
			}
			else
			{
				var javaScript = this.SelectedJavaScript;
				if (javaScript != null)
				{
					// Move up is disabled for the first script and move down for the last. All
					// script buttons also require the author-scripts license.
					int index = this.Model.CustomJavaScripts.IndexOf(javaScript);
					bool isFirstScript = index == 0;
					bool isLastScript = index == this.Model.CustomJavaScripts.Count - 1;
					this.editControlButton.Enabled = this.isAuthorScriptsEnabled;
					this.formatControlButton.Enabled = false;
					this.formatControlButton.Visible = false;
					this.moveDownButton.Visible = true;
					this.moveDownButton.Enabled = !isLastScript && this.isAuthorScriptsEnabled; ;
					this.moveUpButton.Visible = true;
					this.moveUpButton.Enabled = !isFirstScript && this.isAuthorScriptsEnabled;
				}
				else
				{
					// With nothing selected, format stays visible but disabled, and the move
					// buttons are hidden.
					this.editControlButton.Enabled = false;
					this.formatControlButton.Enabled = false;
					this.formatControlButton.Visible = true;
					this.moveDownButton.Visible = false;
					this.moveUpButton.Visible = false;
				}
			}
		}

		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(HtmlTextAreaSourceEditor));
			this.editToolStrip = new ToolStrip();
			this.saveButton = new ToolStripButton();
			this.addImageButton = new ToolStripButton();
			this.backgroundColorButton = new ToolStripButton();
			this.backgroundImageDropDownButton = new ToolStripDropDownButton();
			this.browseBackgroundImageButton = new ToolStripMenuItem();
			this.removeBackgroundImageButton = new ToolStripMenuItem();
			this.toolStripSeparator1 = new ToolStripSeparator();
			this.settingsBackgroundImageButton = new ToolStripMenuItem();
			this.openFileDialog = new OpenFileDialog();
			this.editPanel = new Panel();
			this.editControlPanel = new Panel();
			this.moveDownButton = new Button();
			this.moveUpButton = new Button();
			this.controlListView = new ListView();
			this.iconImageList = new ImageList(this.components);
			this.formatControlButton = new Button();
			this.editControlButton = new Button();
			this.toolstripTimer = new Timer(this.components);
			this.editToolStrip.SuspendLayout();
			this.editControlPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// editToolStrip
			// 
			this.editToolStrip.GripStyle = ToolStripGripStyle.Hidden;
			this.editToolStrip.Items.AddRange(new ToolStripItem[] {
            this.saveButton,
            this.addImageButton,
            this.backgroundColorButton,
            this.backgroundImageDropDownButton});
			resources.ApplyResources(this.editToolStrip, "editToolStrip");
			this.editToolStrip.Name = "editToolStrip";
			this.editToolStrip.RenderMode = ToolStripRenderMode.System;
			// 
			// saveButton
			// 
			this.saveButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
			resources.ApplyResources(this.saveButton, "saveButton");
			this.saveButton.Image = global::Elteno.Dxp.Forms.Properties.Resources.Save;
			this.saveButton.Name = "saveButton";
			this.saveButton.Click += new EventHandler(this.SaveButtonClick);
			// 
			// addImageButton
			// 
			this.addImageButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
			this.addImageButton.Image = global::Elteno.Dxp.Forms.Properties.Resources.InsertImage;
			resources.ApplyResources(this.addImageButton, "addImageButton");
			this.addImageButton.Name = "addImageButton";
			this.addImageButton.Click += new EventHandler(this.AddImageButtonClick);
			// 
			// backgroundColorButton
			// 
			this.backgroundColorButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
			this.backgroundColorButton.Image = global::Elteno.Dxp.Forms.Properties.Resources.BackgroundColor16x16;
			resources.ApplyResources(this.backgroundColorButton, "backgroundColorButton");
			this.backgroundColorButton.Name = "backgroundColorButton";
			this.backgroundColorButton.Click += new EventHandler(this.BackgroundColorButtonClick);
			// 
			// backgroundImageDropDownButton
			// 
			this.backgroundImageDropDownButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
			this.backgroundImageDropDownButton.DropDownItems.AddRange(new ToolStripItem[] {
            this.browseBackgroundImageButton,
            this.removeBackgroundImageButton,
            this.toolStripSeparator1,
            this.settingsBackgroundImageButton});
			this.backgroundImageDropDownButton.Image = global::Elteno.Dxp.Forms.Properties.Resources.BackgroundImage16x16;
			resources.ApplyResources(this.backgroundImageDropDownButton, "backgroundImageDropDownButton");
			this.backgroundImageDropDownButton.Name = "backgroundImageDropDownButton";
			this.backgroundImageDropDownButton.DropDownOpening += new EventHandler(this.BackgroundImageDropDownButtonOpening);
			// 
			// browseBackgroundImageButton
			// 
			this.browseBackgroundImageButton.Name = "browseBackgroundImageButton";
			resources.ApplyResources(this.browseBackgroundImageButton, "browseBackgroundImageButton");
			this.browseBackgroundImageButton.Click += new EventHandler(this.BrowseBackgroundImageButtonClick);
			// 
			// removeBackgroundImageButton
			// 
			this.removeBackgroundImageButton.Name = "removeBackgroundImageButton";
			resources.ApplyResources(this.removeBackgroundImageButton, "removeBackgroundImageButton");
			this.removeBackgroundImageButton.Click += new EventHandler(this.RemoveBackgroundImageButtonClick);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
			// 
			// settingsBackgroundImageButton
			// 
			this.settingsBackgroundImageButton.Name = "settingsBackgroundImageButton";
			resources.ApplyResources(this.settingsBackgroundImageButton, "settingsBackgroundImageButton");
			this.settingsBackgroundImageButton.Click += new EventHandler(this.SettingsBackgroundImageButtonClick);
			// 
			// openFileDialog
			// 
			resources.ApplyResources(this.openFileDialog, "openFileDialog");
			// 
			// editPanel
			// 
			resources.ApplyResources(this.editPanel, "editPanel");
			this.editPanel.Name = "editPanel";
			// 
			// editControlPanel
			// 
			this.editControlPanel.BackColor = SystemColors.Window;
			this.editControlPanel.Controls.Add(this.moveDownButton);
			this.editControlPanel.Controls.Add(this.moveUpButton);
			this.editControlPanel.Controls.Add(this.controlListView);
			this.editControlPanel.Controls.Add(this.formatControlButton);
			this.editControlPanel.Controls.Add(this.editControlButton);
			resources.ApplyResources(this.editControlPanel, "editControlPanel");
			this.editControlPanel.Name = "editControlPanel";
			// 
			// moveDownButton
			// 
			resources.ApplyResources(this.moveDownButton, "moveDownButton");
			this.moveDownButton.Image = global::Elteno.Dxp.Forms.Properties.Resources.PanDown2D_hover;
			this.moveDownButton.Name = "moveDownButton";
			this.moveDownButton.UseVisualStyleBackColor = true;
			// 
			// moveUpButton
			// 
			resources.ApplyResources(this.moveUpButton, "moveUpButton");
			this.moveUpButton.Image = global::Elteno.Dxp.Forms.Properties.Resources.PanUp2D_hover;
			this.moveUpButton.Name = "moveUpButton";
			this.moveUpButton.UseVisualStyleBackColor = true;
			// 
			// controlListView
			// 
			resources.ApplyResources(this.controlListView, "controlListView");
			this.controlListView.HideSelection = false;
			this.controlListView.MultiSelect = false;
			this.controlListView.Name = "controlListView";
			this.controlListView.ShowItemToolTips = true;
			this.controlListView.SmallImageList = this.iconImageList;
			this.controlListView.UseCompatibleStateImageBehavior = false;
			this.controlListView.View = View.List;
			this.controlListView.SelectedIndexChanged += new EventHandler(this.ControlListViewSelectedIndexChanged);
			// 
			// iconImageList
			// 
			this.iconImageList.ColorDepth = ColorDepth.Depth8Bit;
			resources.ApplyResources(this.iconImageList, "iconImageList");
			this.iconImageList.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// formatControlButton
			// 
			resources.ApplyResources(this.formatControlButton, "formatControlButton");
			this.formatControlButton.Name = "formatControlButton";
			this.formatControlButton.UseVisualStyleBackColor = true;
			this.formatControlButton.Click += new EventHandler(this.FormatControlButtonClick);
			// 
			// editControlButton
			// 
			resources.ApplyResources(this.editControlButton, "editControlButton");
			this.editControlButton.Name = "editControlButton";
			this.editControlButton.UseVisualStyleBackColor = true;
			// 
			// toolstripTimer
			// 
			this.toolstripTimer.Interval = 300;
			this.toolstripTimer.Tick += new EventHandler(this.ToolstripTimerTick);
			// 
			// HtmlTextAreaSourceEditor
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.BackColor = SystemColors.Window;
			this.Controls.Add(this.editPanel);
			this.Controls.Add(this.editControlPanel);
			this.Controls.Add(this.editToolStrip);
			this.FormBorderStyle = FormBorderStyle.Sizable;
			this.MaximizeBox = true;
			this.Name = "HtmlTextAreaSourceEditor";
			this.editToolStrip.ResumeLayout(false);
			this.editToolStrip.PerformLayout();
			this.editControlPanel.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
